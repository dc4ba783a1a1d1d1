/*
 * Loads world definitions, each with a name and map texture. A lazily created singleton bound to
 * Blueprints/World.json serves them.
 */
using System.IO;
using UnityEngine;

using System.Collections.Generic;

public class WorldData : ILoadableData {
	private string _KFFID;
	private int _DeNAID;
	private string _Name;
	private string _MapTexture;
	
	public WorldData() {}
	
	public string KFFID {
		get {return _KFFID;}
	}
	
	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public string Name {
		get {return _Name;}
	}
	
	public string MapTexture {
		get {return _MapTexture;}
	}
	
	public void Populate(Dictionary<string, object> dict) {
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		// The DeNAID is read from the row's "id" key, while KFFID uses its own key. Both are taken
		// from the data rather than from a counter.
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		
		_Name = TFUtils.LoadString(dict, "name", string.Empty);
		_MapTexture = TFUtils.LoadString(dict, "MapTexture", string.Empty);
	}
}

public class WorldDataManager : DataManager<WorldData> {
	public WorldDataManager(string path) {
		FilePath = path;
	}
	
	private static  WorldDataManager _instance = null;
	public static WorldDataManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "World.json");
				_instance = new WorldDataManager(path);
			}
			return _instance;
		}
	}		
	
}
