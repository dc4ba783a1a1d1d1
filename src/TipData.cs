/*
 * Loads tip texts and their context strings. It numbers the tips in load order and serves them
 * through a lazily created singleton bound to Blueprints/Tips.json.
 */
using System.IO;
using UnityEngine;

using System.Collections.Generic;

public class TipData : ILoadableData 
{
	private int _DeNAID;
	private string _KFFID;
	
	private string _Tip;
	
	private string _TipContext;
	
	public TipData() 
	{
	}
	
	public string KFFID 
	{
		get {return _KFFID;}
	}
	
	public int DeNAID 
	{
		get {return _DeNAID;}
	}	
	
	public string Tip 
	{
		get { return _Tip; } 
	}	
	
	public string TipContext 
	{
		get { return _TipContext; } 
	}	
	
	private static int mEntryCount = 0;
	
	public void Populate(Dictionary<string, object> dict) 
	{
		// The static counter is shared by all TipData objects, so the first tip loaded gets DeNAID
		// 0 and KFFID "0". The counter is incremented only after both strings have been read.
		_DeNAID = mEntryCount;
		_KFFID = mEntryCount.ToString();

		_Tip = TFUtils.LoadString(dict, "Tip", string.Empty);
		_TipContext = TFUtils.LoadString(dict, "TipContext", string.Empty);

		mEntryCount++;
	}
}

public class TipsDataManager : DataManager<TipData> 
{
	public TipsDataManager(string path) 
	{
		FilePath = path;
	}
	
	private static  TipsDataManager _instance = null;
	public static TipsDataManager Instance 
	{
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "Tips.json");
				_instance = new TipsDataManager(path);
			}
			return _instance;
		}
	}		
	
}
