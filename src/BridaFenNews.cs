/*
 * Marks news items as read through a POST to the game server and downloads binary files, exposing
 * each outcome through polled status methods. RequestNewsRead goes through BridaFenWebApi, and its
 * callback also fills the shared result slot under gResultObj. RequestBinaryFile goes through
 * ThreadManager and leaves the bytes in mBinaryData. Both share mNewsState, so a new request
 * overwrites the state of one still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;
using CyreRia;

public class BridaFenNews : MonoBehaviour
{
	public delegate void NewsCallback(string response, bool error);

	private const string	MARK_READ = "news/markread";
	private const string	NEWS_IDS = "ids";

	public enum States
	{
		STATE_NONE			= 0,
		MARKING				= 1,
		GETTING_FILE		= 2
	};

	private struct NewsState
	{
		public States			currentState;
		public bool				inProgress;
	};

	/// <summary>
	/// Set by requestBinaryfileCB to the downloaded bytes, or to null when the job result is null.
	/// Read it after IsResultReady returns true.
	/// </summary>
	public byte[]					mBinaryData;

	private BridaFenNews.NewsState		mNewsState;
	private BridaFenManager.StatusCode	mLastError = BridaFenManager.StatusCode.UNDEFINED;

	private string	mUri			= string.Empty;
	private string	mReadResult;

	private static BridaFenNews _newsObject = null;

	public static BridaFenNews BridaFenNewsObject
	{
		get
		{
			if (_newsObject == null)
			{
				// New GameObject
				GameObject	semaphoreObject = new GameObject("BridaFenNewsObject");
				_newsObject				= semaphoreObject.AddComponent<BridaFenNews>();
				// Keep alive
				DontDestroyOnLoad(_newsObject);
			}

			return _newsObject;
		}
	}

	private void newsCB(string response, bool error)
	{
		switch(mNewsState.currentState)
		{
		case States.GETTING_FILE:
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

	/// <summary>
	/// The last call's result: SUCCESS, or ERROR_NETWORK after a failed call until one succeeds.
	/// </summary>
	public BridaFenManager.StatusCode NewsStatus()
	{
		if(!mNewsState.inProgress) {
			return mLastError;
		}
		return BridaFenManager.StatusCode.IN_PROGRESS;
	}

	public void RequestNewsRead(int[] ids)
	{
		// Example: ids {4, 7} give the text "[ 4,7 ]", which is stored as a JSON string, so the
		// body is {"ids":"[ 4,7 ]"}. An empty array gives "[  ]".
		string[] sArrayView = System.Array.ConvertAll<int, string>(ids, element => { return element.ToString(); });
		string strIDs = "[ " + string.Join(",", sArrayView) + " ]";
		Dictionary<string,object> newsIds = new Dictionary<string, object>();
		newsIds.Add(NEWS_IDS, strIDs);

		string jsonBody = Json.Serialize(newsIds);
		
		mNewsState.currentState	= States.MARKING;
		mNewsState.inProgress	= true;
		
		BridaFenWebApi.GetResponseSimple(RequestNewsReadCB, "NewsRead",  BridaFenManager.GetInstance().ServerURL + MARK_READ, "POST", jsonBody);
	}

	private void RequestNewsReadCB(string ret)
	{
		// Success needs both a non-empty body and a Success transport code from BridaFenWebApi.
		if(ret.Length > 0 && BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
		{
			mReadResult = ret;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}
		else
		{
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mReadResult = string.Empty;
		}
		mNewsState.currentState = States.STATE_NONE;
		mNewsState.inProgress = false;
		
		// The result put in the shared slot is marked Success in every case, and the outcome is
		// kept in mLastError. gResultCode is overwritten only when the transport code is Success.
		BridaFenInterface.TransactionResult result = new BridaFenInterface.TransactionResult();		
		result.mResult = BridaFenInterface.ServerResultCode.Success;
		
		lock (BridaFenWebApi.gResultObj)
		{
			BridaFenWebApi.gResultData = result;
			
			if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
			BridaFenWebApi.gResultCode = result.mResult;
		}
	}

	public void RequestBinaryFile(string uri)
	{
		mNewsState.currentState	= States.GETTING_FILE;
		mNewsState.inProgress	= true;

		mUri				= uri;

        ThreadManager.ThreadManagerObject.RequestAccess(requestBinaryfileCB, uri, "WWW");
	}

    private void requestBinaryfileCB(object res)
    {
        if (res != null)
        {
            ThreadManager.AccessJob job = res as ThreadManager.AccessJob;
            mBinaryData = job.AccessResultObj;
        }
        else
        {
            mBinaryData = null;
        }
        mNewsState.inProgress = false;
        mNewsState.currentState = States.STATE_NONE;
    }

	/// <summary>
	/// Also returns true before any request, since the zeroed state is STATE_NONE.
	/// </summary>
	public bool IsResultReady()
	{
		return( mNewsState.currentState == States.STATE_NONE);
	}

	private IEnumerator DoRequest(BridaFenNews.NewsCallback callBack, string uri, WWWForm form)
	{	
		WWW	www = new WWW(uri, form);
		
		yield return BridaFenNewsObject.StartCoroutine(CheckTimeout (www, 32));
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);
		if(mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack(www.data, false);
		}
		else {
			callBack(string.Empty, true);
		}
	}
	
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
