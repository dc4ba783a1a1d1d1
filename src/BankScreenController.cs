/*
 * Drives the bank screen. Show puts up the loading spinner and requests the item list. The
 * callback hides the spinner, stores the list on success, plays the show tween and rebuilds the
 * grid rows from that stored list. Update keeps the coin label in step with the saved premium
 * coins while the label is active, and OnClose clears the rows.
 */
using UnityEngine;

public class BankScreenController : Singleton<BankScreenController> {
	
	public Transform ListItemPrefab;

	public UIGrid BankGrid;
	
	public UILabel GoldCoinCount;

	public UIPlayTween ShowTween;

	private void Update ()
	{
		if (GoldCoinCount.gameObject.activeInHierarchy)
			GoldCoinCount.text = PlayerInfoScript.GetInstance().SaveData.PremiumCoins.ToString();
	}

	public void Show()
	{
		LoadIconController.Show();

		BridaFenInterface.CallFetchASCItemList( BankListResultCallback );
	}

	private void BankListResultCallback(object objResult)
	{
		LoadIconController.Hide();
		
		BridaFenInterface.OkToUpdateUserData();

		BridaFenInterface.FetchASCItemListResult scoreData = objResult as BridaFenInterface.FetchASCItemListResult;

		// On a non-success result the spinner is hidden but the screen is neither shown nor
		// filled.
		if (scoreData.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			BridaFenInterface.SetASCList( scoreData.mItemList );
			ShowTween.SendClick();			
			PopulateList();
		}
	}
	
	public void PopulateList()
	{
		Transform parentTransform = BankGrid.transform;
		
		parentTransform.DestroyAllChildren();
		
		int key = 0;

		foreach (BridaFenInterface.ASCItem entry in BridaFenInterface.mASCItemList)
		{
			Transform theListItem = parentTransform.InstantiateAsChild( ListItemPrefab );
			StoreListItem storeItem = theListItem.GetComponent<StoreListItem>();
			
			// Get our list item and fill it
			storeItem.PopulateBankItem(entry);
			
			// Rows get zero-padded names in list order, e.g. the first is 001 and the tenth 010.
			theListItem.name = (key+1).ToString("D3");
			++key;
		}

		BankGrid.Reposition();
	}
	
	public void OnTabChanged()
	{
		BankGrid.Reposition();
	}
	
	public void OnClose()
	{
		BankGrid.transform.DestroyAllChildren();

		Resources.UnloadUnusedAssets();
	}

	private void OnDestroy()
	{
		// Clears the shared instance only when it refers to this object.
		if (Singleton<BankScreenController>.m_Instance == this)
			Singleton<BankScreenController>.m_Instance = null;
	}
}
