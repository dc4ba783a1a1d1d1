using UnityEngine;

/// <summary>
/// The info popup's gift inbox: claims a gift on the server and, once claimed, drops it from the
/// player's gifts.
/// </summary>
public class InfoPopupController : Singleton<InfoPopupController>
{
	private BridaFenInterface.UnclaimedGift mClaimingGift;

	public void ClaimGift(BridaFenInterface.UnclaimedGift gift)
	{
		mClaimingGift = gift;
		LoadIconController.Show();
		BridaFenManager.GetInstance().GiftClaim(ClaimGiftCallback, gift.mGiftId);
	}

	private void ClaimGiftCallback(object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.TransactionResult result = resultObj as BridaFenInterface.TransactionResult;
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			PlayerInfoScript.GetInstance().SaveData.Gifts.Remove(mClaimingGift);
		}
		BridaFenInterface.OkToUpdateUserData();
	}
}
