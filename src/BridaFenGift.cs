/*
 * Sends gift claim, claim-all and history requests to the server and keeps their outcome in static
 * state that callers poll. Claim and history go through CyreRia.BridaFenWebApi.GetResponseSimple.
 * Their instance callbacks store the raw reply, clear mGiftState and publish a result object under
 * the gResultObj lock. Claim-all posts a WWWForm from a coroutine on a lazily created persistent
 * GameObject and reports through giftCB. GiftStatus returns IN_PROGRESS while a request is
 * outstanding and the last stored status otherwise; there is only one state slot, so starting a
 * request overwrites the state of any still pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BridaFenGift : MonoBehaviour
{
    /// <summary>
    /// Id of the most recent single claim, set by GiftClaim just before its request is sent.
    /// </summary>
    static private int mGiftId;
	/// <summary>
	/// Raw reply bodies, set to an empty string when the request fails.
	/// </summary>
	static private string mGiftClaimResult = null;
	static private string mGiftHistoryResult = null;
	/// <summary>
	/// Shared by every request: currentState selects the branch in giftCB and inProgress drives
	/// GiftStatus.
	/// </summary>
	static private BridaFenGift.GiftState mGiftState;

	private const string GIFT_CLAIM = "gift/claim";
	private const string GIFT_CLAIM_ALL = "gift/claimall";
	private const string GIFT_HISTORY = "gift/history";

    private const string AP_CLAIM_ID     = "claimId";

    /// <summary>
    /// UNDEFINED until a request sets it; GiftStatus returns it whenever no request is in progress.
    /// </summary>
    private static BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;

    private static BridaFenGift _giftObject = null;
    /// <summary>
    /// On first access this creates a GameObject kept across scene loads and adds this component to
    /// it, giving static code a MonoBehaviour to run coroutines on. Later reads return the same
    /// instance.
    /// </summary>
    public static BridaFenGift BridaFenGiftObject
    {
        get
        {
            if (_giftObject == null)
            { 
                GameObject giftContainer = new GameObject("BridaFenGiftObject");
                _giftObject             = giftContainer.AddComponent<BridaFenGift>();
                DontDestroyOnLoad(_giftObject);
            }
            return  _giftObject;
        }
    }

    public enum States
    {
        STATE_NONE,
        CLAIMING,
        CLAIMING_ALL,
		GETTING_HISTORY,
    }
    
    private struct GiftState
    {
        public States               currentState;
        public bool                 inProgress;
    }
    
    public delegate void GiftCallback(string response, bool error);


    /**
    @param response result json
    @param error
    */
    private static void giftCB(string response, bool error)
    {
        // Only CLAIMING and CLAIMING_ALL are handled; for any other state the reply is dropped and
        // mGiftState is left unchanged.
        switch(mGiftState.currentState)
        {
            case States.CLAIMING:
                processClaim(response);
                break;
            case States.CLAIMING_ALL:
                processClaimAll(response);
                break;
        }
    }
    
    void Start()
    {        
    }

    void Update()
    {        
    }
    
	/// <summary>
    /// Current status of BridaFenGift
	/// </summary>
	/// <returns>current status of BridaFenGift</returns>
	static public BridaFenManager.StatusCode GiftStatus()
	{
        if (mGiftState.inProgress == false)
        {
			return mLastError;
        }
        return BridaFenManager.StatusCode.IN_PROGRESS;
	}

	/// <summary>
	/// Claims the gift with the given id.
	/// Request body: { claimId: int }
	/// </summary>
    public void GiftClaim(int id)
    {
        mGiftId = id;
        string jsonStr;
        Dictionary<string,int> data = new Dictionary<string,int>();
        data.Add(AP_CLAIM_ID, mGiftId);
        jsonStr = MiniJSON.Json.Serialize(data);
        
        // State is set before the call so GiftStatus reports IN_PROGRESS until GiftClaimCB clears
        // it. For id 7 the posted body is {"claimId":7}.
        mGiftState.currentState = States.CLAIMING;
        mGiftState.inProgress = true;
        CyreRia.BridaFenWebApi.GetResponseSimple(
            new CyreRia.BridaFenWebApi.resultCallback(GiftClaimCB),
            "giftclaim",
            BridaFenManager.GetInstance().ServerURL + GIFT_CLAIM,
            "POST", jsonStr);
    }

    public void GiftClaimCB(string ret)
    {
		BridaFenInterface.ClaimGiftResult cr = new BridaFenInterface.ClaimGiftResult();

        // An empty body or a non-success access code from the web layer both count as failure and
        // give ERROR_NETWORK.
        if (ret.Length == 0 ||
            CyreRia.BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Success) {
            mLastError       = BridaFenManager.StatusCode.ERROR_NETWORK;
            mGiftClaimResult = string.Empty;
        } else {
            mGiftClaimResult = ret;
            mLastError       = BridaFenManager.StatusCode.SUCCESS;
        }
        mGiftState.currentState = States.STATE_NONE;
        mGiftState.inProgress = false;

		BridaFenInterface.UpdatedUserData = string.Empty;
		// cr.mResult depends only on whether a body arrived, so a nonempty reply with a failed
		// access code is still marked Success here.
		if (ret.Length > 0) {
			BridaFenInterface.UpdatedUserData = ret;
			cr.mResult = BridaFenInterface.ServerResultCode.Success;
		} else {
			cr.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}

        lock (CyreRia.BridaFenWebApi.gResultObj) {
            CyreRia.BridaFenWebApi.gResultData = cr;
            // gResultCode is overwritten only when the access succeeded, so an error code already
            // set by the web layer is kept.
            if(CyreRia.BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success) {
				CyreRia.BridaFenWebApi.gResultCode = cr.mResult;
			}
		}
    }

	public void GiftHistory()
	{
		mGiftState.currentState = States.GETTING_HISTORY;
		mGiftState.inProgress   = true;
		mLastError              = BridaFenManager.StatusCode.UNDEFINED;

		CyreRia.BridaFenWebApi.GetResponseSimple(new CyreRia.BridaFenWebApi.resultCallback(RequestGiftHistoryCB), 
				"gifthistory", 
				BridaFenManager.GetInstance().ServerURL + GIFT_HISTORY, 
				"POST", null);
	}

	public void RequestGiftHistoryCB(string ret)
	{
		BridaFenInterface.GiftHistoryResult gh = new BridaFenInterface.GiftHistoryResult();

        if (ret.Length == 0 ||
                CyreRia.BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Success) {
            mLastError              = BridaFenManager.StatusCode.ERROR_NETWORK;
            mGiftHistoryResult      = string.Empty;
        } else {
            // On success mLastError keeps the UNDEFINED set by GiftHistory, so GiftStatus never
            // reports SUCCESS for a history request.
            mGiftHistoryResult = ret;
        }
        mGiftState.currentState = States.STATE_NONE;
        mGiftState.inProgress   = false;

		BridaFenInterface.UpdatedUserData = string.Empty;
		if (ret.Length > 0) {
			BridaFenInterface.UpdatedUserData = ret;
			// If the parser returns null, the result is reported as ConnectionError even though a
			// body arrived.
			gh.mEntries = BridaFenInterfaceList.ProcessGiftHistoryList(mGiftHistoryResult);
			if(gh.mEntries != null) {
				gh.mResult = BridaFenInterface.ServerResultCode.Success;
			}
			else {
				gh.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		} else {
			gh.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}

        lock ( CyreRia.BridaFenWebApi.gResultObj ) {
            CyreRia.BridaFenWebApi.gResultData = gh;
            if (CyreRia.BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success) {
				CyreRia.BridaFenWebApi.gResultCode = gh.mResult;
			}
		}
    }

    /**
    @param data holds the gift type under "giftType"
    */
    public static void GiftClaimAll(Dictionary<string,int> data)
    {
        GiftCallback callback = new GiftCallback(giftCB);

        // The state set here is CLAIMING, so giftCB routes the claim-all reply to processClaim.
        mGiftState.currentState = States.CLAIMING;
        mGiftState.inProgress = true;
        mLastError              = BridaFenManager.StatusCode.UNDEFINED;

		string uri = BridaFenManager.GetInstance().ServerURL + GIFT_CLAIM_ALL;
		WWWForm form = new WWWForm();
		// data must contain giftType; otherwise the indexer throws KeyNotFoundException.
		form.AddField("giftType",data["giftType"]);

		// The coroutine runs on the shared persistent object, so it keeps running across scene
		// loads.
		BridaFenGiftObject.StartCoroutine(DoRequest(callback,uri,form));
    }

    private static void processClaim(string response)
    {
        mGiftState.currentState         = States.STATE_NONE;
        mGiftState.inProgress           = false;
    }

    private static void processClaimAll(string response)
    {
        mGiftState.currentState         = States.STATE_NONE;
        mGiftState.inProgress           = false;
    }

    private static IEnumerator DoRequest(GiftCallback callBack, string uri, WWWForm form)
    {
        WWW www = new WWW(uri,form);
        // Waits until the request finishes or 32 seconds pass; www may still be unfinished when
        // CheckWWWResult reads it.
        yield return BridaFenGiftObject.StartCoroutine(CheckTimeout(www, 32f));

		// This status is also what GiftStatus reports once inProgress is cleared. Only SUCCESS
		// passes the body on; otherwise the callback gets an empty string and error set.
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);

		if (mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack(www.text, false);
		} else {
			callBack(string.Empty, true);
		}
    }
    
    private static IEnumerator CheckTimeout (WWW www, float timeout)
    {
        // Example: a request started at Time.time 10 is polled once per frame until it finishes or
        // Time.time reaches 42, when the loop breaks.
        float requested = Time.time;
        while (!www.isDone) {
            if (Time.time - requested < timeout) {
                yield return null;
            } else {
                break;
            }
        }
        // Waits one more frame after completion or timeout before DoRequest continues.
        yield return null;
    }

}
