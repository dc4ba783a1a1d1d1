/*
 * Holds one ship definition per loaded row, plus a store offer that other code attaches later.
 * ShipDataManager is a lazily created singleton bound to Blueprints/Ship.json. It registers the
 * crew data manager as a dependency when it is constructed. PurchaseCost depends on
 * FoundStoreOffer being set, because Populate never fills it.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class ShipData : ILoadableData {
	private string _KFFID;
	private string _Name;
	private bool _PurchasedByDefault;
	private int _UnveilLevel;
	private string _UITexture;
	private string _UIPrefabName;
	private string _Prefab;
	private int _DeNAID;
	private int _RequiredFriendInvites;
	private int _SortOrder;
	private bool _HideUntilOwned;
	
	/// <summary>
	/// Not read from the row. It stays null until something assigns it through FoundStoreOffer.
	/// </summary>
	private BridaFenInterface.StoreOffer _FoundStoreOffer;
	
	public ShipData() {}
	
	public string KFFID {
		get {return _KFFID;}
	}
	
	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public string Name {
		get {return _Name;}
	}
	
	public bool PurchasedByDefault {
		get {return _PurchasedByDefault;}
	}
	
	public int UnveilLevel {
		get {return _UnveilLevel;}
	}
	
	public string UITexture {
		get {return _UITexture;}
	}
	
	public string UIPrefabName
	{
		get{return _UIPrefabName;}
	}
	
	public string Prefab {
		get {return _Prefab;}
	}
	
	public int SortOrder {
		get {return _SortOrder;}
	}
	
	public bool HideUntilOwned {
		get {return _HideUntilOwned;}
	}

	public void Populate(Dictionary<string, object> dict) {
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		// The DeNAID comes from the row's "id" key, while KFFID has its own key.
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);

		_Name = TFUtils.LoadString(dict, "name", string.Empty);
		_UITexture = TFUtils.LoadString(dict, "UITexture", string.Empty);
		_UIPrefabName = TFUtils.LoadString(dict, "UIPrefabName", string.Empty);
		_Prefab = TFUtils.LoadString(dict, "PrefabName", string.Empty);
		_PurchasedByDefault = TFUtils.LoadBool(dict, "PurchasedByDefault", false);
		// Unlike the other integers here, the unveil level is loaded with 1 rather than 0 as the
		// value passed in.
		_UnveilLevel = TFUtils.LoadInt(dict, "unveilLevel", 1);
		_SortOrder = TFUtils.LoadInt(dict, "SortOrder", 0);
		_HideUntilOwned = TFUtils.LoadBool(dict, "HideUntilOwned", false);
		_RequiredFriendInvites = TFUtils.LoadInt(dict, "requiredFriendInvites", 0);
	}
	
	public BridaFenInterface.StoreOffer FoundStoreOffer {
		get { return _FoundStoreOffer; }
		set { _FoundStoreOffer = value; }
	}
	
	/// <summary>
	/// Returns -1 while no store offer is attached, and otherwise returns the offer's mCost.
	/// </summary>
	public int PurchaseCost {
		get {
			if (_FoundStoreOffer != null) {
				return _FoundStoreOffer.mCost;
			}
			return -1;
		}
	}
}

public class ShipDataManager : DataManager<ShipData> {
	public ShipDataManager(string path) {
		FilePath = path;
		// Building the ship manager also touches CrewDataManager.Instance, which creates that
		// singleton if it does not exist yet.
		AddDependency(CrewDataManager.Instance);
	}
	
	private static  ShipDataManager _instance = null;
	public static ShipDataManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "Ship.json");
				_instance = new ShipDataManager(path);
			}
			return _instance;
		}
	}		
	
}		
