/*
 * Sends PvP requests to the game server through BridaFenWebApi.GetResponseSimple, each at
 * ServerURL plus a fixed path: opponent search, friend opponent search, duel history, match start
 * and match end. A public method marks mPvPState as in progress, and the matching callback parses
 * the text with BridaFenInterfaceList or BridaFenInterfaceUtil. PvPStatus is the polled view,
 * returning IN_PROGRESS until a callback runs and then mLastError. The web callbacks leave
 * currentState at its request value, and only the helpers reached through stageCB reset it to
 * STATE_NONE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;
using CyreRia;

/// <summary>
/// Component for PvP server calls. Each callback sets inProgress false and then places its parsed
/// result in the shared BridaFenWebApi result slot under gResultObj.
/// </summary>
public class BridaFenPvP : MonoBehaviour
{
	public delegate void PvPCallback(string response, bool error);
	
	private const string	PVP_FINDOPPONENT = "pvp/findOpponent";
	private const string	PVP_START = "pvp/start";
	private const string	PVP_END = "pvp/end";
	private const string	PVP_RIVALS = "pvp/rivals";
	private const string	PVP_FINDOPPONENTFRIENDS = "pvp/findOpponent/friends";
	public const string		PVP_ENTITY_FBTOKEN = "fbtoken";
	
	public enum States
	{
		STATE_NONE			= 0,
		GETTING_LIST		= 1,
		STARTING			= 2,
		CLEARING			= 3,
		FAILING				= 4
	};
	
	private struct PvPState
	{
		public States				currentState;
		public bool					inProgress;
	};
	
	private BridaFenPvP.PvPState	mPvPState;
	private BridaFenManager.StatusCode	mLastError			= BridaFenManager.StatusCode.UNDEFINED;
	
	private static BridaFenPvP _pvpObject = null;

	public static BridaFenPvP BridaFenPvPObject
	{
		get
		{
			if (_pvpObject == null)
			{
				// New GameObject
				GameObject	semaphoreObject = new GameObject("BridaFenPvPObject");
				_pvpObject				= semaphoreObject.AddComponent<BridaFenPvP>();
				// Keep alive
				DontDestroyOnLoad(_pvpObject);
			}

			return _pvpObject;
		}
	}

	/// <summary>
	/// Routes a response by the current state to a helper that returns the state to STATE_NONE.
	/// None of the helpers reads the response text.
	/// </summary>
	private void stageCB(string response, bool error)
	{
		switch(mPvPState.currentState)
		{
		case States.STARTING:
			processStarting(response);
			break;
		case States.CLEARING:
			processCleaning(response);
			break;
		case States.FAILING:
			processFailing(response);
			break;
		}
	}
	
	// Use this for initialization
	void Start()
	{
		
	}
	
	
	// Update is called once per frame
	void Update()
	{
		
	}

	public BridaFenManager.StatusCode PvPStatus()
	{
		if(!mPvPState.inProgress) {
			return mLastError;
		}
		return BridaFenManager.StatusCode.IN_PROGRESS;
	}

	/// <summary>
	/// ffoJson is sent unchanged as the POST body.
	/// </summary>
	public void PvPFindOpponent(string ffoJson)
	{
		mPvPState.currentState		= States.GETTING_LIST;
		mPvPState.inProgress		= true;
		
		BridaFenWebApi.GetResponseSimple(PvPFindOpponentCB, "PvPFindOpponent", BridaFenManager.GetInstance().ServerURL + PVP_FINDOPPONENT, "POST", ffoJson);
	}
	
	private void PvPFindOpponentCB(string res)
	{	
		// mLastError becomes SUCCESS even for an empty or unparsable response. That failure shows
		// only as ConnectionError in the shared result.
		mLastError		= BridaFenManager.StatusCode.SUCCESS;
		mPvPState.inProgress		= false;
		
		BridaFenInterface.StartMatchmakingResult result = new BridaFenInterface.StartMatchmakingResult();
		// Cleared first, so it holds the raw response only when the opponent list parsed and stays
		// empty in every other case.
		BridaFenInterface.UpdatedUserData = string.Empty;
		
		if(res.Length > 0)
		{
			result.mResults = BridaFenInterfaceList.ProcessOpponenList(res);
			if (result.mResults != null)
			{	
				result.mResult = BridaFenInterface.ServerResultCode.Success;
				BridaFenInterface.UpdatedUserData = res;
			}
			else
			{
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		}
		else
		{
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock (BridaFenWebApi.gResultObj)
		{
			BridaFenWebApi.gResultData = result;
			
			
			// gResultCode takes the parsed code only when the transport code is Success; otherwise
			// it is left as it was.
			if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success )
			BridaFenWebApi.gResultCode = result.mResult;
		}
	}
	
	public void PvPDuelHistory()
	{					
		mPvPState.currentState	= States.GETTING_LIST;
		mPvPState.inProgress	= true;
		// Set at request time, so PvPDuelHistoryCB leaves SUCCESS in place whatever the response.
		mLastError				= BridaFenManager.StatusCode.SUCCESS;
		
		BridaFenWebApi.GetResponseSimple(PvPDuelHistoryCB, "PvPDuelHistory",  BridaFenManager.GetInstance().ServerURL + PVP_RIVALS, "GET", null);
	}
	
	private void PvPDuelHistoryCB(string res)
	{		
		mPvPState.inProgress	= false;
		
		BridaFenInterface.FetchMyDuelHistoryResult result = new BridaFenInterface.FetchMyDuelHistoryResult();
		
		
		if(res.Length > 0)
		{
			// ProcessDuelHistory fills result by ref, and a null mEntries afterwards counts as a
			// parse failure.
			BridaFenInterfaceList.ProcessDuelHistory(res, ref result);
			if (result.mEntries != null)
			{
				result.mResult = BridaFenInterface.ServerResultCode.Success;
			}
			else
			{
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		}
		else
		{
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock (BridaFenWebApi.gResultObj)
		{
			BridaFenWebApi.gResultData = result;
			
			if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
			BridaFenWebApi.gResultCode = result.mResult;
		}
	}
	
	public void PvPStart(string startJson)
	{
		mPvPState.currentState		= States.STARTING;
		mPvPState.inProgress		= true;
		
		BridaFenWebApi.GetResponseSimple(PvPStartCB, "PvPStart", BridaFenManager.GetInstance().ServerURL + PVP_START, "POST", startJson);
	}
	
	private void PvPStartCB(string res)
	{
		// mLastError is set only when the body is non-empty. An empty body keeps whatever an
		// earlier call left there.
		mPvPState.inProgress	= false;
		
		BridaFenInterface.UpdatedUserData = string.Empty;
		
		if(res.Length > 0)
		{
			mLastError = BridaFenManager.StatusCode.SUCCESS;
			BridaFenInterface.UpdatedUserData = res;
		}
		
		lock (BridaFenWebApi.gResultObj)
		{
			// The begin-stage parser runs even on an empty response. Its own mResult becomes
			// gResultCode when the transport succeeded.
			BridaFenWebApi.gResultData = BridaFenInterfaceUtil.ProcessPVPBeginStageData(res);
			
			if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
			BridaFenWebApi.gResultCode = BridaFenWebApi.gResultData.mResult;
		}
	}
	
	public void PvPClear(string endJson)
	{
		mPvPState.currentState		= States.CLEARING;
		mPvPState.inProgress		= true;
		
		BridaFenWebApi.GetResponseSimple(PvPClearCB, "PvPClear",  BridaFenManager.GetInstance().ServerURL + PVP_END, "POST", endJson);
	}
	
	private void PvPClearCB(string res)
	{		
		mPvPState.inProgress	= false;
		
		BridaFenInterface.UpdatedUserData = string.Empty;
		 
		// Same handling as PvPStartCB, with the end-stage parser in place of the begin-stage one.
		if(res.Length > 0)
		{
			BridaFenInterface.UpdatedUserData = res;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}
			
		lock (BridaFenWebApi.gResultObj)
		{
			BridaFenWebApi.gResultData = BridaFenInterfaceUtil.ProcessPVPEndStageData(res);
			
			if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
				BridaFenWebApi.gResultCode = BridaFenWebApi.gResultData.mResult;
		}
		
	}
	
	/// <summary>
	/// Sends the Facebook token from BridaFenLogin as {"fbtoken": ...} to get friends as opponents.
	/// </summary>
	public void PvPFindOpponentFriends()
	{
		Dictionary<string,string> fbTokenDic = new Dictionary<string, string>();
		fbTokenDic.Add(PVP_ENTITY_FBTOKEN, BridaFenLogin.BridaFenLoginObject.FBToken);
		string jsonBody = Json.Serialize(fbTokenDic);
		
		mPvPState.currentState		= States.GETTING_LIST;
		mPvPState.inProgress		= true;
		
		BridaFenWebApi.GetResponseSimple(PvPFindOpponentFriendsCB, "PvPFindOpponentFriends", BridaFenManager.GetInstance().ServerURL + PVP_FINDOPPONENTFRIENDS, "POST", jsonBody);
	}

	private void PvPFindOpponentFriendsCB(string res)
	{	
		// As in PvPFindOpponentCB, mLastError is SUCCESS whatever the response. This result
		// carries the list in mOpponentList rather than mResults.
		mLastError		= BridaFenManager.StatusCode.SUCCESS;
		mPvPState.inProgress		= false;
		
		BridaFenInterface.FBFindOpponentFriendsResult result = new BridaFenInterface.FBFindOpponentFriendsResult();
		BridaFenInterface.UpdatedUserData = string.Empty;
		
		if(res.Length > 0)
		{
			result.mOpponentList = BridaFenInterfaceList.ProcessOpponenList(res);
			if (result.mOpponentList != null)
			{
				BridaFenInterface.UpdatedUserData = res;
				result.mResult = BridaFenInterface.ServerResultCode.Success;
			}
			else
			{
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		}
		else
		{
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock (BridaFenWebApi.gResultObj)
		{
			BridaFenWebApi.gResultData = result;
			
			if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
			BridaFenWebApi.gResultCode = result.mResult;
		}
	}
	
	/// <summary>
	/// processStarting, processCleaning and processFailing each only reset the state and ignore the
	/// response argument.
	/// </summary>
	private void processStarting(string response)
	{
		mPvPState.currentState		= States.STATE_NONE;
		mPvPState.inProgress		= false;
	}
	
	private void processCleaning(string response)
	{
		mPvPState.currentState		= States.STATE_NONE;
		mPvPState.inProgress		= false;
	}
	
	private void processFailing(string response)
	{
		mPvPState.currentState		= States.STATE_NONE;
		mPvPState.inProgress		= false;
	}
	
	private IEnumerator DoRequest(BridaFenPvP.PvPCallback callBack, string uri)
	{
		WWW	www = new WWW(uri);
		
		yield return BridaFenPvPObject.StartCoroutine(CheckTimeout (www, 32));
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);
		if(mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack(www.text, false);
		}
		else {
			callBack(string.Empty, true);
		}
	}

	private IEnumerator DoRequest(BridaFenPvP.PvPCallback callBack, string uri, WWWForm form)
	{	
		WWW	www = new WWW(uri, form);
		
		yield return BridaFenPvPObject.StartCoroutine(CheckTimeout (www, 32));
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);
		if(mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack(www.text, false);
		}
		else {
			callBack(string.Empty, true);
		}
	}	
	
	/// <summary>
	/// Polls once per frame against Time.time until the download is done or the timeout passes,
	/// then yields one extra frame.
	/// </summary>
	IEnumerator CheckTimeout (WWW www, float timeout)
	{
		float requestTime = Time.time;
		while (!www.isDone) {
			if (Time.time - requestTime < timeout)
				yield return null;
			else
				break;
		}
		yield return null;
	}
}
