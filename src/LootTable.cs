/*
 * Builds named, weighted loot tables from loaded rows. Each LootTableElement's Populate reads one
 * row and then passes itself to the shared LootTableManager under the row's TableName. The manager
 * creates that LootTable the first time the name appears. LootTable keeps a running total of drop
 * chances, so a roll picks each entry with probability proportional to its DropChance. Lookups by
 * an unknown table name return null.
 */
using System;
using System.IO;
using UnityEngine;

using System.Collections.Generic;

public class LootTable {
	private string _Name;
	private List<LootTableElement> Entries = new List<LootTableElement>();
	/// <summary>
	/// Running totals of DropChance, kept in step with Entries. Index i holds the sum of the
	/// chances of entries 0 through i.
	/// </summary>
	private List<float> Chances = new List<float>();
	
	public LootTable(string name) {
		_Name = name;
	}
	
	public string Name {
		get { return _Name; }
	}
	
	/// <summary>
	/// Example: adding chances 0.2, 0.5 and 0.3 gives Chances of 0.2, 0.7 and 1.0. The last value
	/// is the total that GenerateLoot rolls against.
	/// </summary>
	public void Add(LootTableElement element) {
		float Chance = 0.0f;
		if (Chances.Count > 0) {
			Chance = Chances[Chances.Count - 1];
		}
		
		Entries.Add(element);
		Chance += element.DropChance;
		Chances.Add(Chance);
	}
	
	/// <summary>
	/// A num other than -1 is used directly as an index into Entries, so it must lie within 0 to
	/// Count-1. With -1, a roll in the range 0 to the total picks the first entry whose running
	/// total exceeds the roll. With the example totals, a roll of 0.65 skips 0.2 and returns the
	/// second entry. An empty table returns null.
	/// </summary>
	public LootTableElement GenerateLoot(int num) {
		LootTableElement element = null;
		if (Entries.Count > 0) {
			if (num != -1) {
				element = Entries[num];
			}
			else {
				float maxRand = Chances[Chances.Count-1];
				float randNum = UnityEngine.Random.Range(0f, maxRand);
				for (int i = 0; i < Entries.Count && element == null; i++) {
					if (randNum < Chances[i]) {
						element = Entries[i];
					}
				}
			}
		}
		
		return element;
	}
	
	public LootTableElement GenerateLoot() {
		return GenerateLoot(-1);
	}
}

public class LootTableElement : ILoadableData {
	private int _ID;
	private RewardType _Type;
	private string _ItemID;
	private int _DeNAID;
	private int _MinAmount;
	private int _MaxAmount;
	private float _DropChance;
	
	public LootTableElement() {}
	
	
	public string KFFID {
		get {return _ID.ToString();}
	}
	
	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public RewardType Type {
		get {return _Type;}
	}
	
	public string ItemID {
		get {return _ItemID;}
	}
	
	public int MinAmount {
		get {return _MinAmount;}
	}
	
	public int MaxAmount {
		get {return _MaxAmount;}
	}
	
	public float DropChance {
		get {return _DropChance;}
	}
	
	/// <summary>
	/// Shared by every element in the process, so IDs run 0, 1, 2 across all tables rather than per
	/// table.
	/// </summary>
	private static int counter = 0;
	public void Populate(Dictionary<string, object> dict) {
		_ID = counter;
		string table = TFUtils.LoadString(dict, "TableName", string.Empty);
		_Type = (RewardType)Enum.Parse(typeof(RewardType), TFUtils.LoadString(dict, "RewardType", "None"));
		_ItemID = TFUtils.LoadString(dict, "ItemID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "DeNAID", 0);
		_MinAmount = TFUtils.LoadInt(dict, "MinAmount", 0);
		_MaxAmount = TFUtils.LoadInt(dict, "MaxAmount", 0);
		_DropChance = TFUtils.LoadFloat(dict, "DropChance", 0.0f);
		counter++;
		// Registration happens here, so a table exists only after at least one of its rows has
		// been populated.
		LootTableManager.Instance.AddLootElement(table, this);
	}
}

public class LootTableManager : DataManager<LootTableElement> {
	private Dictionary<string, LootTable> LootTables = new Dictionary<string, LootTable>();
	
	public LootTableManager(string path) {
		FilePath = path;
	}
	
	private static  LootTableManager _instance = null;
	public static LootTableManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "LootTables.json");
				_instance = new LootTableManager(path);
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// The first element with a new name creates its table; later ones append to it in load order.
	/// </summary>
	public void AddLootElement(string tableName, LootTableElement element) {
		if (LootTables.ContainsKey(tableName)) {
			LootTables[tableName].Add(element);
		}
		else {
			LootTable table = new LootTable(tableName);
			table.Add(element);
			LootTables.Add(tableName, table);
		}
	}
	
	public LootTableElement GenerateLoot(string tableName) {
		LootTableElement element = null;
		if (LootTables.ContainsKey(tableName)) {
			LootTable table = LootTables[tableName];
			element = table.GenerateLoot();
		}
		
		return element;
	}
	
	public LootTable GetLootTable(string tableName) {
		LootTable table = null;
		if (LootTables.ContainsKey(tableName)) {
			table = LootTables[tableName];
		}
		
		return table;
	}
}
