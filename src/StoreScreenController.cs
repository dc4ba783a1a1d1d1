/*
 * Singleton store screen that builds three grids of StoreListItem entries from one prefab: battle
 * energy, ships and bank items. Show marks ship purchases as viewed, plays the show tween and
 * calls PopulateList. StoreListItem also calls PopulateList after a successful purchase, so each
 * grid is emptied before it is rebuilt. OnClose empties the grids and unloads unused assets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StoreScreenController : Singleton<StoreScreenController> 
{
	public Transform ListItemPrefab;
	public UIGrid BattleEnergyGrid;
	public UIGrid ShipGrid;
    public UIGrid BankGrid;
	public UILabel GoldCoinCount;
    public UIToggle BankTab;

	public UIPlayTween ShowTween;

	void Update()
	{
		// Refreshed every frame while the label is active, so gold changes from purchases show up
		// without a rebuild.
		if (GoldCoinCount.gameObject.activeInHierarchy) {
			GoldCoinCount.text = PlayerInfoScript.GetInstance().SaveData.PremiumCoins.ToString();
		}
	}
	
    public void Show()
	{		
		PlayerInfoScript.GetInstance().OnShipPurchasesViewed();
		ShowTween.SendClick();
		PopulateList();
	}
	
	public void PopulateList()
	{
		// Rebuild battle energy
		{
			UnityExtensions.DestroyAllChildren(BattleEnergyGrid.transform);

			BridaFenInterface.StoreOffer entry = BridaFenInterface.GetBattleEnergyRefillCostEntry();
			Transform gridItem = BattleEnergyGrid.transform.InstantiateAsChild(ListItemPrefab) as Transform;
			StoreListItem newItem = gridItem.GetComponent<StoreListItem>();
			newItem.PopulateBattleEnergy(entry);
			BattleEnergyGrid.Reposition();
		}
		
        // Rebuild the ship list.
		UnityExtensions.DestroyAllChildren(ShipGrid.transform);

		// Certain ships are hidden until owned
		List<Ship> validShips = new List<Ship>();
		// Ships flagged HideUntilOwned appear only once purchased.
		foreach (Ship item in PlayerInfoScript.GetInstance().SaveData.Ships) {
			if (item.Purchased || item.Data.HideUntilOwned == false) {
				validShips.Add(item);
			}
		}

        // Sort by sort order
        validShips.Sort((Ship x, Ship y) => {
            // Sorts by ascending SortOrder; List.Sort is not stable, so ships with equal SortOrder
            // can come out in any order.
            return x.Data.SortOrder.CompareTo(y.Data.SortOrder);
        });
		
		foreach (Ship shipItem in validShips)
		{			
			Transform gridItem = ShipGrid.transform.InstantiateAsChild(ListItemPrefab) as Transform;
			StoreListItem newItem = gridItem.GetComponent<StoreListItem>();
			newItem.PopulateShip(shipItem.Data);
			
			// A four-digit zero-padded suffix, for example SortOrder 7 gives "0007", so that the
			// name sort enabled below keeps ships in SortOrder order.
			string gridItemIndex = string.Format("{0:0000}", shipItem.Data.SortOrder);
			
			gridItem.name += gridItemIndex;
		}
		ShipGrid.sorted = true;
		ShipGrid.Reposition();

        // And the bank...
        UnityExtensions.DestroyAllChildren(BankGrid.transform);
        int itemIndex = 0;
        foreach (BridaFenInterface.ASCItem item in BridaFenInterface.mASCItemList)
        {
            Transform gridItem = BankGrid.transform.InstantiateAsChild(ListItemPrefab) as Transform;
            StoreListItem newItem = gridItem.GetComponent<StoreListItem>();
            newItem.PopulateBankItem(item);
            // Names are one-based and three digits, so the third item becomes "003".
            gridItem.name = (itemIndex + 1).ToString("D3");
            itemIndex++;
        }

        BankGrid.Reposition();
    }

	public void OnTabChanged()
	{
		// The grids are repositioned after a tab switch so their layout is recalculated.
		BattleEnergyGrid.Reposition();
		ShipGrid.Reposition();
        BankGrid.Reposition();
    }

    public void ShowBank()
    {
        // Simulates a click on the bank tab toggle to switch tabs.
        BankTab.SendMessage("OnClick");
    }

	/// <summary>
	/// This allows the popup to receive signals from popup action UIButtons, and execute the needed commands.
	/// </summary>
	public void OnClose()
	{
		UnityExtensions.DestroyAllChildren(ShipGrid.transform);
		UnityExtensions.DestroyAllChildren(BattleEnergyGrid.transform);
        UnityExtensions.DestroyAllChildren(BankGrid.transform);
		Resources.UnloadUnusedAssets();
	}

    void OnDestroy()
    {
        // Clears the singleton reference only when it still points to this instance.
        if (m_Instance == this)
            m_Instance = null;
    }

    public bool IsShowing()
    {
        // Uses the bank tab's active state as the test for whether the store is open.
        return BankTab.gameObject.activeInHierarchy;
    }

    public void SwitchToBankTab()
    {
        BankTab.SendMessage("OnClick");
    }
}
