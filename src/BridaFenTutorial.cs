/*
 * Saves the player's tutorial progress to the game server. RequestSaveTutorial packs the save data
 * into three integers and posts them to tutorial/store, and TutorialCB then publishes a
 * SaveTutorialResult through CyreRia.BridaFenWebApi's shared result fields. TutorialStatus reports
 * IN_PROGRESS between the two and the last outcome afterwards. The component is a lazily created
 * singleton that persists across scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BridaFenTutorial : MonoBehaviour
{
	private const string TUTORIAL_SAVE = "tutorial/store";
	private const string TUTORIAL_STATES = "states";
	private const string TUTORIAL_RESULT = "result";
	private int mTutorialID;
	private string mTutorialResult;
	private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mCallback;
	
	public enum States
	{
		STATE_NONE,
		SAVING,
	};
	
	private struct TutorialState
	{
		public States currentState;
		public bool inProgress;
	}
	
	private TutorialState mTutorialState;
	private BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;
	
	public delegate void TutorialCallback(string response, bool error);
	void tutorialCB(string response, bool error)
	{
		switch(mTutorialState.currentState)
		{
		case States.SAVING:
			processConsume(response);
			break;
		}
	}	

	//--------------------------------------------------------------------
	
	private static BridaFenTutorial _tutorialObject = null;
	public static BridaFenTutorial BridaFenTutorialObject
	{
		get 
		{
			if (_tutorialObject == null)
			{
				GameObject go = new GameObject("BridaFenTutorialObject");
				_tutorialObject = go.AddComponent<BridaFenTutorial>();
				DontDestroyOnLoad(_tutorialObject);
			}
			return _tutorialObject;
		}
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Returns UNDEFINED before the first save has finished.
	/// </summary>
	public BridaFenManager.StatusCode TutorialStatus()
	{
		if(mTutorialState.inProgress == false)
		{
			return mLastError;
		}
		else
		{
			return BridaFenManager.StatusCode.IN_PROGRESS;
		}
	}

	public void RequestSaveTutorial()
	{
		// states[0] is the main tutorial state, states[1] holds three flags and states[2] holds
		// one flag per pirate.
		int[] states = new int[3];

		states[0] = PlayerInfoScript.GetInstance().SaveData.TutorialState;
		
		int otherBits = 0;
		// Example: ability shown and blacksmith finished, with PvP not finished, give 1 | 4 = 5.
		if(PlayerInfoScript.GetInstance().SaveData.AbilityTutorialShown) otherBits |= (1 << 0);
		if(PlayerInfoScript.GetInstance().SaveData.PvpTutorialFinished) otherBits |= (1 << 1);
		if(PlayerInfoScript.GetInstance().SaveData.BlacksmithTutorialFinished) otherBits |= (1 << 2);
		states[1] = otherBits;

		Debug.Assert(PlayerInfoScript.GetInstance().SaveData.Pirates.Count <= 32); // if fails, avoid memory allocation
		int weaponBits = 0;
		// Only the first 32 pirates fit; i & 31 keeps the shift inside an int, and pirate 31 sets
		// the sign bit. Example: pirates 0 and 2 shown give 5.
		for (int i = 0; i < PlayerInfoScript.GetInstance().SaveData.Pirates.Count && i < 32; ++i)
		{
			Pirate pirate = PlayerInfoScript.GetInstance().SaveData.Pirates[i];
			if(pirate.WeaponTutorialShown) weaponBits |= (1 << (i & 31));
		}
		states[2] = weaponBits;

		
		Dictionary<string, object> data = new Dictionary<string, object>();
		// 9999 is a placeholder: after serializing, it is replaced by the joined array text, which
		// then stands unquoted in the body where MiniJSON would have quoted a string value.
		data.Add(TUTORIAL_STATES, 9999);
		
		string str = MiniJSON.Json.Serialize(data);

		string elementTutorialState = str.Replace("9999", BridaFenInterfaceUtil.ConvertIntArrayToStringJoin(states));

		
		mTutorialState.currentState = States.SAVING;
		mTutorialState.inProgress = true;
		
		CyreRia.BridaFenWebApi.GetResponseSimple(new CyreRia.BridaFenWebApi.resultCallback(TutorialCB), "tutorialstate", BridaFenManager.GetInstance().ServerURL + TUTORIAL_SAVE, "POST", elementTutorialState);


	}
	
	/// <summary>
	/// Unlike the store callbacks, this writes gResultCode without checking gAccessResultCode.
	/// mResult is set to Success only when a response arrives, so an empty response publishes
	/// ConnectionError and mLastError carries the network error.
	/// </summary>
	public void TutorialCB (string ret)
	{

		BridaFenInterface.SaveTutorialResult result = new BridaFenInterface.SaveTutorialResult();
		if(ret.Length == 0)
		{
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			result.mResult= BridaFenInterface.ServerResultCode.ConnectionError;
			mTutorialResult = string.Empty;
		}
		else
		{
			mLastError = BridaFenManager.StatusCode.SUCCESS;
			mTutorialResult = ret;
		}
		
		mTutorialState.currentState = States.STATE_NONE;
		mTutorialState.inProgress = false;
		
		if(ret.Length != 0) result.mResult = BridaFenInterface.ServerResultCode.Success;
		lock (CyreRia.BridaFenWebApi.gResultObj)
		{
			CyreRia.BridaFenWebApi.gResultData = result;
			CyreRia.BridaFenWebApi.gResultCode = result.mResult;
		}
	}
	
	void processConsume(string response)
	{
		mTutorialState.currentState = States.STATE_NONE;
		mTutorialState.inProgress = false;
	}
	
	IEnumerator DoRequest(TutorialCallback callBack, string uri, WWWForm form)
	{
		WWW www = new WWW(uri, form);
		// The request runs on the singleton's coroutine, with a 32 second limit.
		yield return BridaFenTutorialObject.StartCoroutine(CheckTimeout(www, 32f));
		
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);
		if(mLastError == BridaFenManager.StatusCode.SUCCESS)
		{
			callBack(www.text, false);
		}
		else
		{
			callBack(string.Empty, true);
		}
	}
	
    /// <summary>
    /// Time.time follows the time scale, so with a time scale of zero the timeout never fires and
    /// the wait lasts until the request finishes.
    /// </summary>
    IEnumerator CheckTimeout(WWW www, float timeout) {
		float requested = Time.time;
		while(!www.isDone) {
			if(Time.time - requested > timeout) break;
			yield return null;
		}
		yield return null;
	}

}
