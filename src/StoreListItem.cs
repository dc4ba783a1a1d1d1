/*
 * One store list entry, filled by one of three Populate methods that records a ship, a battle
 * energy offer or a bank item and shows the matching widget group. OnClick checks those three
 * fields in that order, so whichever was set decides the action. Ship and battle energy purchases
 * go through a confirmation prompt before the server call, while bank items call the server
 * directly. Each callback hides the load icon and calls OkToUpdateUserData, then on success either
 * rebuilds the store through StoreScreenController.PopulateList or shows the new gold balance.
 */
using UnityEngine;
using System;
using DeNAInterface = BridaFenInterface;
using DeNAManager = BridaFenManager;

public class StoreListItem : MonoBehaviour 
{	
	public UILabel ItemName;
	public GameObject CostObject;
	public UILabel CostLabel;
	public GameObject LockIcon;
	public GameObject OwnedTag;
	public UISprite BackgroundSprite;
	public Transform ShipSpawnNode;
	public GameObject BattleEnergyIcon;
    public GameObject ShipOnlyGroup;
    public GameObject BankOnlyGroup;
    public UITexture BankItemTexture;
    public UILabel BankItemAmount;
    public UILabel BankItemCost;
	
	/// <summary>
	/// Looked up on the player by KFFID rather than taken from the passed ShipData; its Purchased
	/// and Unveiled flags choose both the display here and the action in OnClick.
	/// </summary>
	private Ship mShipObject;
	private DeNAInterface.StoreOffer mOfferEntry;
    private DeNAInterface.ASCItem mBankItem;
	
    public void PopulateShip(ShipData shipData)
	{
		mShipObject = PlayerInfoScript.GetInstance().GetShip(shipData.KFFID);
		
		GameObject newShipModel = (GameObject)SLOTGameSingleton<SLOTResourceManager>.
			GetInstance().LoadResource("UI/" + mShipObject.Data.UIPrefabName);
		// The prefab is loaded from "UI/" plus the ship's UIPrefabName and placed under
		// ShipSpawnNode.
		GameObject newShip = ShipSpawnNode.InstantiateAsChild(newShipModel) as GameObject;
		
		BoxCollider[] shipColliders = newShip.GetComponentsInChildren<BoxCollider>(true);
		// The true argument includes inactive children, so every box collider on the model is
		// turned off and the model cannot catch touches over the entry.
		foreach(BoxCollider collider in shipColliders) {
			collider.enabled = false;
		}
		
		BattleEnergyIcon.SetActive(false);
        ShipOnlyGroup.SetActive(true);
        BankOnlyGroup.SetActive(false);

		ItemName.text = mShipObject.Data.Name;
		// Three display states: purchased shows the Owned tag, unveiled shows the cost, and
		// anything else is locked.
		if (mShipObject.Purchased) {
			CostObject.SetActive(false);
			LockIcon.SetActive(false);
			OwnedTag.SetActive(true);
		} else if (mShipObject.Unveiled) {
			CostObject.SetActive(true);
			CostLabel.text = mShipObject.Data.PurchaseCost.ToString();
			LockIcon.SetActive(false);
			OwnedTag.SetActive(false);
		} else {
			// A locked ship still shows its cost unless UnveilLevel is 999, in which case the cost
			// is hidden and the name becomes "???".
			if (mShipObject.Data.UnveilLevel != 999) {
				CostObject.SetActive(true);
				CostLabel.text = mShipObject.Data.PurchaseCost.ToString();
			} 
			else {
				CostObject.SetActive(false);
				ItemName.text = "???";
			}
			LockIcon.SetActive(true);
			OwnedTag.SetActive(false);
			
			// Requires a child named Texture_Ship on the spawned model; its colour is set to
			// opaque black so a locked ship shows as a silhouette.
			UITexture shipTexture = newShip.transform.FindChild("Texture_Ship").GetComponent<UITexture>();
			
			shipTexture.color = new Color(0f, 0f, 0f, 1f);
		}
	}
	
    public void PopulateBattleEnergy(DeNAInterface.StoreOffer offerEntry)
	{
		mOfferEntry = offerEntry;
		
		BattleEnergyIcon.SetActive(true);
        ShipOnlyGroup.SetActive(false);
        BankOnlyGroup.SetActive(false);
		CostObject.SetActive(true);
		CostLabel.text = mOfferEntry.mCost.ToString();
		ItemName.text = "Battle Energy";
	}

    public void PopulateBankItem(DeNAInterface.ASCItem item)
    {
        mBankItem = item;

        BattleEnergyIcon.SetActive(false);
        ShipOnlyGroup.SetActive(false);
        BankOnlyGroup.SetActive(true);
        // Bank items use their own cost and amount labels, so the shared CostObject is hidden.
        CostObject.SetActive(false);
        BankItemCost.text = mBankItem.originPriceLabel;
        ItemName.text = mBankItem.name;
        BankItemAmount.text = mBankItem.price.ToString();

        // The 1x1 size is only a placeholder, because LoadImage resizes the texture to the decoded
        // image bytes.
        Texture2D tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
        tex.LoadImage(mBankItem.image);
        BankItemTexture.mainTexture = tex;
    }
	
	void OnClick()
	{
        // PopulateList creates a fresh entry for each item and calls one Populate method on it, so
        // only one of these three fields is non-null.
        if (mShipObject != null)
        {
		    if(mShipObject.Purchased)
		    {
			    return;
		    } else if (!mShipObject.Unveiled) {
				SimplePopupController.Instance.ShowMessage("Ship Locked",
														   "You have not yet unlocked this ship.");
			} else {
			    SimplePopupController.Instance.ShowPurchasePrompt(
				    "purchase " + mShipObject.Data.Name, 
				    mShipObject.Data.PurchaseCost, 
				    ConfirmShipPurchase);
			}
        } 
		else if (mOfferEntry != null) {
			// At or above the maximum, only a message is shown; for example, with a maximum of 5
			// and 5 energy, no purchase prompt appears.
			if(PlayerInfoScript.GetInstance().SaveData.BattleEnergy >= KeyValuesDataManager.Instance.GetMaxBattleEnergy()) {
				SimplePopupController.Instance.ShowMessage("Battle Energy",
														   "You are already at maximum Battle Energy.");
				return;
			}
			SimplePopupController.Instance.ShowPurchasePrompt(
				"refill your Battle Energy", 
				mOfferEntry.mCost, 
				ConfirmBattleEnergyPurchase);
		} else if (mBankItem != null) {
            LoadIconController.Show();
            // Bank items skip the confirmation prompt and send the item's index straight to the
            // server.
            DeNAInterface.CallPurchaseASCItem(PurchaseBankItemCallback, mBankItem.index);
        }
	}
	
	private void ConfirmShipPurchase()
	{
		// This analytics task is ended in PurchaseShipCallback.
		SLOTGame.GetInstance().StartAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_IAP);
		DeNAInterface.PurchaseShipRequest request = new DeNAInterface.PurchaseShipRequest();
        request.mOffer = mShipObject.Data.FoundStoreOffer;
		LoadIconController.Show();
		DeNAInterface.CallPurchaseShip(PurchaseShipCallback, request);
	}

	private void ConfirmBattleEnergyPurchase() {
		SLOTGame.GetInstance().StartAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_IAP);
		LoadIconController.Show();
		DeNAInterface.RefillBattleEnergyRequest request = new DeNAInterface.RefillBattleEnergyRequest();
		DeNAInterface.CallRefillBattleEnergy(PurchaseBattleEnergyCallback, request);
	}
	
	private void PurchaseShipCallback(System.Object resultObj)
	{
		SLOTGame.GetInstance().EndAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_IAP);
		LoadIconController.Hide();
		DeNAInterface.OkToUpdateUserData();
		DeNAInterface.PurchaseShipResult results = resultObj as DeNAInterface.PurchaseShipResult;
		// On failure the load icon is still hidden, but the ship stays unpurchased and the list is
		// not rebuilt.
		if(results.mResult == DeNAInterface.ServerResultCode.Success)
		{
			// The ship is flagged before the rebuild so that its new entry shows the Owned tag.
			mShipObject.Purchased = true;
			StoreScreenController.Instance.PopulateList();
		}
	}

	private void PurchaseBattleEnergyCallback(System.Object obj) {
		SLOTGame.GetInstance().EndAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_IAP);
		LoadIconController.Hide();
		DeNAInterface.OkToUpdateUserData();
		DeNAInterface.TransactionResult results = obj as DeNAInterface.TransactionResult;
		if(results.mResult == DeNAInterface.ServerResultCode.Success)
		{
            StoreScreenController.Instance.PopulateList();
		}
	}

    private void PurchaseBankItemCallback(System.Object obj)
    {
        LoadIconController.Hide();
        DeNAInterface.OkToUpdateUserData();
        DeNAInterface.TransactionResult results = obj as DeNAInterface.TransactionResult;
		if (results.mResult == DeNAInterface.ServerResultCode.Success)
		{
            // The balance is read from SaveData after OkToUpdateUserData, and closing the popup
            // leads to the account upgrade offer.
            SimplePopupController.Instance.ShowMessage("Thank You!", "Your balance is now " + PlayerInfoScript.GetInstance().SaveData.PremiumCoins.ToString() + " Gold Coins.", 
                PurchaseBankItemCallbackPopupClosed);
 		}
    }

    private void PurchaseBankItemCallbackPopupClosed()
    {
        // If this account is not facebook do we have a treasure ship to offer.
        if (DeNAManager.GetInstance().GetLoginType() != DeNAManager.LoginType.LOGIN_FACEBOOK)
        {
            // Only non-Facebook logins see this prompt; declining passes a null callback, so
            // nothing further happens.
            SimplePopupController.Instance.ShowPrompt("Upgrade Account?", "Do you want to upgrade your account and receive a free ship?",
                AcceptUpgradeAccount,
                null);
        }       
    }

    private void AcceptUpgradeAccount()
    {
        PlayerInfoScript.GetInstance().AcceptUpgradeAccount();
    }
}
