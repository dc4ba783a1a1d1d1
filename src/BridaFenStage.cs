/*
 * Sends stage info, start, clear and fail requests to the game server from one persistent
 * component, tracking the current operation and an in-progress flag. Info and fail run as
 * DoRequest coroutines with a 32-second timeout, and stageCB routes each reply by currentState to
 * a handler that resets the state. Start and clear go through BridaFenWebApi and publish parsed
 * results to its shared globals under lock. StageStatus reports IN_PROGRESS until a callback
 * clears the flag, and after that the last status code.
 */
using UnityEngine;
using System.Collections;
using CyreRia;
using System;
using System.Collections.Generic;

public class BridaFenStage : MonoBehaviour {
	/// <summary>
	/// Relative paths appended to BridaFenManager's ServerURL.
	/// </summary>
	private const string STAGE_INFO = "stage/info";
	private const string STAGE_START = "stage/start";
	private const string STAGE_CLEAR = "stage/end";
	private const string STAGE_FAIL = "stage/fail";
	
	/// <summary>
	/// Field names for request bodies; StageFail sends the stage id under STAGE_ENTITY_STAGEID.
	/// </summary>
	private const string STAGE_ENTITY_STAGEID = "stageId";
	private const string STAGE_ENTITY_SHIPID = "shipId";
	private const string STAGE_ENTITY_CHARACTERID = "characterIds";
	private const string STAGE_ENTITY_LOOTS = "loots";
	
	private int mStageID;
	
	public enum	States	{
		STATE_NONE = 0,
		GETTING_INFO,
		STARTING,
		CLEARING,
		FAILING
	};

	/// <summary>
	/// DoRequest calls this with the body text, or with an empty string and error true.
	/// </summary>
	public delegate void StageCallback(string response, bool error);
	
	private struct StageState	{
		public States	currentState;
		public bool inProgress;
	};
	
	/// <summary>
	/// stageCB reads currentState when the reply arrives to choose the handler.
	/// </summary>
	private StageState mStageState;
	
	/// <summary>
	/// Set to UNDEFINED when each request starts; DoRequest overwrites it with the result of
	/// CheckWWWResult.
	/// </summary>
	private BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;
	
	//===============================================
	#region Accessors
	private static BridaFenStage _stageObject = null;
	public static BridaFenStage BridaFenStageObject {
		get	{
			// Created lazily on first access and kept across scene loads, so coroutines started on
			// it survive scene changes.
			if( _stageObject == null )	{
				GameObject singletonObj = new GameObject("BridaFenStageObject");
				_stageObject = singletonObj.AddComponent<BridaFenStage>();
				DontDestroyOnLoad(_stageObject);
			}
			
			return _stageObject;
		}
	}
	#endregion


	//===============================================
	#region Call backs
	private void stageCB(string response, bool error)	{
		// The error flag is not read here; every handler returns the state to STATE_NONE and
		// clears inProgress.
		switch(mStageState.currentState) {
		case States.GETTING_INFO:
			processGettingInfo(response);
			break;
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
	#endregion
	//===============================================
	private void Start ()
	{
	}
	//===============================================
	private void Update ()
	{
	}
	//===============================================
	#region Access methods
	public BridaFenManager.StatusCode StageStatus() {
		// Callers poll this: IN_PROGRESS while a request is open, otherwise the code left by the
		// last request.
		if(!mStageState.inProgress) {
			return mLastError;
		} else {
			return BridaFenManager.StatusCode.IN_PROGRESS;
		}
	}
	//===============================================
	public void RequestStageInfo(int stageID)	{
		StageCallback cb = new StageCallback(BridaFenStageObject.stageCB);
		
		mStageState.currentState = States.GETTING_INFO;
		mStageState.inProgress = true;
		mLastError = BridaFenManager.StatusCode.UNDEFINED;
		
		string uri = BridaFenManager.GetInstance().ServerURL + STAGE_INFO;
		// Example: stage 5 gives ServerURL + "stage/info?stageId=5".
		uri = uri + "?stageId=" + stageID;
		
		BridaFenStageObject.StartCoroutine(DoRequest( cb, uri ));
	}

	//===============================================
	public void StageStart(string startJson) {
		mStageState.currentState = States.STARTING;
		mStageState.inProgress = true;
		mLastError = BridaFenManager.StatusCode.UNDEFINED;

		// startJson is sent unchanged as the POST body; StageStartCB parses the reply.
		BridaFenWebApi.GetResponseSimple(
				new BridaFenWebApi.resultCallback(StageStartCB),
				"StageStart",
				BridaFenManager.GetInstance().ServerURL + STAGE_START,
				"POST",
				startJson );
	}
	//-----------------------------------------------
	private void StageStartCB(string res) {
		// StageStart and StageClear go through BridaFenWebApi rather than DoRequest. Their outcome
		// is read from the global result, and mLastError stays UNDEFINED.
		mStageState.inProgress = false;
		
		lock( BridaFenWebApi.gResultObj ) {
			BridaFenWebApi.gResultData
				= BridaFenInterfaceUtil.ProcessBeginStageData( res );
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode =
					BridaFenWebApi.gResultData.mResult;
			}
		}
	}

	//===============================================
	public void StageClear(string endJson) {
		mStageState.currentState = States.CLEARING;
		mStageState.inProgress = true;
		mLastError = BridaFenManager.StatusCode.UNDEFINED;
		
		BridaFenWebApi.GetResponseSimple(
						new BridaFenWebApi.resultCallback(StageClearCB),
						"StageClear",
						BridaFenManager.GetInstance().ServerURL + STAGE_CLEAR,
						"POST",
						endJson );
	}
	//-----------------------------------------------
	private void StageClearCB(string res) {
		mStageState.inProgress = false;

		// Unlike StageStartCB, the raw reply also goes to UpdatedUserData before it is parsed.
		BridaFenInterface.UpdatedUserData = res;

		// gResultData is always replaced; gResultCode takes the parsed code only when the
		// transport reported Success.
		lock( BridaFenWebApi.gResultObj ) {
			BridaFenWebApi.gResultData
				= BridaFenInterfaceUtil.ProcessEndStageData( res );
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode =
					BridaFenWebApi.gResultData.mResult;
			}
		}
	}
	//===============================================
	public void StageFail(int stageID) {
		StageCallback cb = new StageCallback(BridaFenStageObject.stageCB);
		
		mStageState.currentState = States.FAILING;
		mStageState.inProgress = true;
		mLastError = BridaFenManager.StatusCode.UNDEFINED;

		string uri = BridaFenManager.GetInstance().ServerURL + STAGE_FAIL;

		WWWForm form = new WWWForm();
		// A form POST that carries only the stage id.
		form.AddField(STAGE_ENTITY_STAGEID, stageID);
		
		BridaFenStageObject.StartCoroutine(DoRequest( cb, uri, form ));
	}
	#endregion
	//===============================================
	#region serverResponse
	private void processGettingInfo(string response) {
		// All four handlers ignore the body and only end the operation.
		mStageState.currentState = States.STATE_NONE;
		mStageState.inProgress = false;
	}
	//-----------------------------------------------
	private void processStarting(string response) {
		mStageState.currentState = States.STATE_NONE;
		mStageState.inProgress = false;
	}
	//-----------------------------------------------
	private void processCleaning(string response) {
		mStageState.currentState = States.STATE_NONE;
		mStageState.inProgress = false;
	}
	//-----------------------------------------------
	private void processFailing(string response) {
		mStageState.currentState = States.STATE_NONE;
		mStageState.inProgress = false;
	}
	#endregion
	//===============================================
	//===============================================
	private IEnumerator DoRequest(StageCallback callBack, string uri) {
		WWW www = new WWW(uri);
		// The request is abandoned after 32 seconds. CheckWWWResult counts a WWW that is still
		// unfinished then as a network error.
		yield return BridaFenStageObject.StartCoroutine(CheckTimeout(www, 32f)); //タイムアウト設定。設定しない場合、32秒。
		// CheckWWWResult decides the outcome; on failure the callback gets an empty string instead
		// of the text.
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);
		if(mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack(www.text, false);
		} else {
			callBack(String.Empty, true);
		}
	}
	//-----------------------------------------------
	private IEnumerator DoRequest(StageCallback callBack, string uri, WWWForm form) {
		// Same flow as the GET overload, except that the form is posted.
		WWW www = new WWW(uri, form);
		yield return BridaFenStageObject.StartCoroutine(CheckTimeout(www, 32f)); //タイムアウト設定。設定しない場合、32秒。
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);
		if(mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack( www.text, false );
		} else {
			callBack( String.Empty, true );
		}
	}
	
	//-----------------------------------------------
	private IEnumerator CheckTimeout(WWW www, float timeout)
	{
		// Example: with timeout 32, a request that starts at Time.time 10 is checked every frame
		// until it finishes or Time.time reaches 42.
		float requested = Time.time;
		while(!www.isDone) {
			if( Time.time - requested < timeout ) {
				yield return null;
			} else {
				//TimeOut
				break; 
			}
		}
		// One more frame is yielded after the loop, whether it ended by completion or by timeout.
		yield return null;
	}
}
