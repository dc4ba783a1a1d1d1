/*
 * Maps tutorial steps to analytics names and step numbers. A lazily created singleton bound to
 * Blueprints/TutorialAnalytics.json holds them.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class TutorialAnalyticsData : ILoadableData {
	private string _KFFID;
	private int _DeNAID;
	private int _StepNum;
	private string _AnalyticsName;
	
	public TutorialAnalyticsData() {}
	
	public string KFFID {
		get {return _KFFID;}
	}
	
	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public int StepNum {
		get {return _StepNum;}
	}
	
	public string AnalyticsName {
		get {return _AnalyticsName;}
	}

	private static int mEntryCount = 0;

	public void Populate(Dictionary<string, object> dict) {
		_DeNAID = mEntryCount;
		
		// The KFFID is taken from the row's "EnumName" value rather than a "KFFID" key, so lookups
		// by KFFID use that name. Rows without it get an empty string.
		_KFFID = TFUtils.LoadString(dict, "EnumName", string.Empty);
		
		_AnalyticsName = TFUtils.LoadString(dict, "AnalyticsName", string.Empty);
		_StepNum = TFUtils.LoadInt(dict, "StepNum", 0);
	}
}

public class TutorialAnalyticsDataManager : DataManager<TutorialAnalyticsData> {
	public TutorialAnalyticsDataManager(string path) {
		FilePath = path;
	}
	
	private static  TutorialAnalyticsDataManager _instance = null;
	public static TutorialAnalyticsDataManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "TutorialAnalytics.json");
				_instance = new TutorialAnalyticsDataManager(path);
			}
			return _instance;
		}
	}
}
