/*
 * Turns rows of store set contents into entries tagged with a RewardType, and finds all entries
 * that belong to a given set. IDs come from a per-process counter rather than from the row.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class StoreSetProductData : ILoadableData {
	private string _KFFID;
	private int _DeNAID;
	private int _SetID;
	private int _ProductID;
	private RewardType _ProductType;
	private int _Quantity;
	
	public StoreSetProductData() {}
	
	public string KFFID {
		get {return _KFFID;}
	}
	
	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public int SetID {
		get {return _SetID;}
	}
	
	public int ProductID {
		get {return _ProductID;}
	}
	
	public RewardType ProductType {
		get {return _ProductType;}
	}
	
	public int Quantity {
		get {return _Quantity;}
	}
	
	private static int mEntryCount = 0;
	
	public void Populate(Dictionary<string, object> dict) {
		// Both IDs come from the shared static counter. The first entry loaded gets 0 and "0", the
		// next gets 1 and "1".
		_DeNAID = mEntryCount;
		_KFFID = mEntryCount.ToString();
		mEntryCount++;
		
		_SetID = TFUtils.LoadInt(dict, "setId", 0);
		_ProductID = TFUtils.LoadInt(dict, "productId", 0);
		_Quantity = TFUtils.LoadInt(dict, "quantity", 0);
		int productType = TFUtils.LoadInt(dict, "productType", 0);
		
		// Example: productType 1 with productId 4100 becomes CraftItem. A productType 1 with an id
		// outside 1001, 2001 and 4000 to 4999, or any productType other than 1, 3 and 7, leaves
		// _ProductType at the enum's default value.
		if (productType == 1){
			if (_ProductID == 1001){
				_ProductType = RewardType.Coins;
			}	
			else if (_ProductID == 2001){
				_ProductType = RewardType.SilverKeys;
			}
			else if (_ProductID >= 4000 && _ProductID <= 4999) {
				_ProductType = RewardType.CraftItem;
			}
		}
		else if (productType == 3){
			_ProductType = RewardType.Ship;
		} 
		else if (productType == 7){
			_ProductType = RewardType.PremiumCoins;
		}
	}
}

public class StoreSetProductDataManager : DataManager<StoreSetProductData> {
	public StoreSetProductDataManager(string path) {
		FilePath = path;
	}
	
	private static  StoreSetProductDataManager _instance = null;
	public static StoreSetProductDataManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "StoreSetProduct.json");
				_instance = new StoreSetProductDataManager(path);
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Given a setId, find all the reward data entries specific to it.
	/// </summary>
	/// <returns>The reward list.</returns>
	/// <param name="setId">Set identifier.</param>
	public List<StoreSetProductData> GetSetRewards(int setId) {
		// FindAll returns a new list, which is empty when no entry carries setId.
		return GetDatabase().FindAll(delegate(StoreSetProductData entry){
			return (entry.SetID == setId);	
		});
	}
}		
