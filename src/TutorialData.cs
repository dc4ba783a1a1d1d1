/*
 * Describes tutorial popups keyed by a state name, with position and text. A lazily created
 * singleton bound to Blueprints/Tutorial.json serves them.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class TutorialData : ILoadableData {
	private string _KFFID;
	private int _DeNAID;
	private float _PopupX;
	private float _PopupY;
	private string _PopupText;
	
	public TutorialData() {}
	
	public string KFFID {
		get {return _KFFID;}
	}
	
	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public float PopupX {
		get {return _PopupX;}
	}
	
	public float PopupY {
		get {return _PopupY;}
	}
	
	public string PopupText {
		get {return _PopupText;}
	}
	
	public void Populate(Dictionary<string, object> dict) {
		// The KFFID comes from the row's "State" value, so entries are identified by that state
		// name.
		_KFFID = TFUtils.LoadString(dict, "State", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "DeNAID", 0);
		_PopupX = TFUtils.LoadFloat(dict, "PopupX", 0.0f);
		// PopupY is loaded with 0.3 as the value passed in, while PopupX uses 0. A row that omits
		// one axis is handled differently from a row that omits the other.
		_PopupY = TFUtils.LoadFloat(dict, "PopupY", 0.3f);
		_PopupText = TFUtils.LoadString(dict, "PopupText", string.Empty);
	}
}

public class TutorialDataManager : DataManager<TutorialData> {
	public TutorialDataManager(string path) {
		FilePath = path;
	}
	
	private static  TutorialDataManager _instance = null;
	public static TutorialDataManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "Tutorial.json");
				_instance = new TutorialDataManager(path);
			}
			return _instance;
		}
	}		
	
}
