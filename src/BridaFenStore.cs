/*
 * Runs a purchase as a frame-driven state machine on one persistent singleton. CreateTransaction
 * posts the item and quantity to the game server. Each server or Mobage bank callback then clears
 * inProgress and sets proceedToNext, and Update starts the next step: fetch the transaction,
 * authorize it, post the buy request, then RESULTREADY. A failed step drops the machine to
 * STATE_NONE. Results leave through CyreRia.BridaFenWebApi's shared result fields under
 * gResultObj, BridaFenInterface.UpdatedUserData, StoreTransactionStatus and PurchaseResult, while
 * callers poll IsResultReady to learn when a run has stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BridaFenStore : MonoBehaviour
{
	private const string STORE_LIST = "store/list";
	private const string STORE_TRANS = "store/createTransaction";
	private const string STORE_BUY = "store/buy";
	
	private const string STORE_ENTITY_QUANTITY = "quantity";
	private const string STORE_ENTITY_STOREID = "storeId";
	private const string STORE_ENTITY_TRANSACTIONID = "transactionId";
	private const string STORE_RESULT = "result";
	
	/// <summary>
	/// Update advances CREATING_TRANSACTION, GETTING_TRANSACTION, CONFIRMING_TRANSACTION and BUYING
	/// in that order, then sets RESULTREADY; GETTING_LIST holds only while the store list request
	/// is out and is cleared by its callback.
	/// </summary>
	public enum States
	{
		STATE_NONE,
		GETTING_LIST,
		CREATING_TRANSACTION,
		GETTING_TRANSACTION,
		CONFIRMING_TRANSACTION,
		CONTINUING_TRANSACTION,
		BUYING,
		RESULTREADY,
		DONE
	};
	
	/// <summary>
	/// inProgress is true while a server or Mobage call is outstanding; once it drops,
	/// proceedToNext tells Update whether to start the next step or stop.
	/// </summary>
	private struct StoreState
	{
		public States currentState;
		public bool inProgress;
		public bool proceedToNext;
	}
	
	/// <summary>
	/// Read through StoreTransactionStatus. RequestStoreListCB always sets UNDEFINED,
	/// CreateTransactionCB sets UNDEFINED on a reply, BuyCB sets SUCCESS on a non-empty reply, and
	/// an empty reply in a transaction or buy step gives ERROR_NETWORK.
	/// </summary>
	private BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;
	private StoreState mStoreState;
	private Dictionary<string,string> mStoreListD;
	private string mStoreList;
	private OAuth.OAuthResponse mStoreTransaction;
	/// <summary>
	/// Filled by CreateTransactionCB from the reply using the result and transactionId keys, then
	/// passed to Mobage getTransaction and sent in the buy request.
	/// </summary>
	private string mTransactionID;
	/// <summary>
	/// Set by getTransactionCB and handed to the authorize, cancel and continue calls.
	/// </summary>
	private Mobage.Transaction mTransaction;
	private int mItemID;
	private int mItemQuanity;
	private string mPurchaseResult;
	
	public string StoreList{
		get{ return mStoreList;}
		set{mStoreList = value;}
	}
	public string PurchaseResult{
		get{ return mPurchaseResult;}
	}
	
	public BridaFenManager.StatusCode StoreTransactionStatus {
		get{ return mLastError;}
		
	}


	
	//--------------------------------------------------------------------
	

	public delegate void StoreCallback(string response, bool error);
	
	/// <summary>
	/// A null transaction ends the run here: state goes to STATE_NONE, proceedToNext to false and
	/// mLastError to ERROR_NETWORK. Otherwise Update sees GETTING_TRANSACTION with proceedToNext
	/// true and calls confirmTransaction. status and error are not read.
	/// </summary>
	void getTransactionCB(Mobage.SimpleAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		mTransaction = transaction;
		mStoreState.proceedToNext = true;
		
		if(transaction==null)
		{
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mStoreState.currentState = States.STATE_NONE;
			mStoreState.proceedToNext = false;
		}
		mStoreState.inProgress = false;
	}
	
	void continueTransactionCB(Mobage.CancelableAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		mStoreState.proceedToNext = true;
		
		if(transaction == null)
		{
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mStoreState.currentState = States.STATE_NONE;
			mStoreState.proceedToNext = false;
		}
		mStoreState.inProgress = false;
	}
	
	/// <summary>
	/// On a null transaction only proceedToNext is cleared, so Update in CONFIRMING_TRANSACTION
	/// drops to STATE_NONE while mLastError keeps the UNDEFINED left by CreateTransactionCB.
	/// </summary>
	void authorizeTransactionCB(Mobage.SimpleAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		mStoreState.proceedToNext = true;
		
		if(transaction == null)
		{
			mStoreState.proceedToNext = false;
		}
		mStoreState.inProgress = false;
	}
	
	/// <summary>
	/// currentState is left as it is; in CONFIRMING_TRANSACTION or CONTINUING_TRANSACTION, Update
	/// then resets it to STATE_NONE because proceedToNext is false.
	/// </summary>
	void cancelTransactionCB(Mobage.SimpleAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		mStoreState.proceedToNext = false;
		mStoreState.inProgress = false;
	}
	
	void storeCB(string response, bool error)
	{
		switch(mStoreState.currentState)
		{
		case States.GETTING_LIST:
			processGettingList(response);
			break;
		case States.CREATING_TRANSACTION:
			processTransaction(response);
			break;
		case States.BUYING:
			processBuying(response);
			break;
		}
	}	
	
	//--------------------------------------------------------------------
	
	private static BridaFenStore _storeObject = null;
	/// <summary>
	/// Created on first use as a new GameObject kept across scene loads; the Mobage callbacks are
	/// bound to this instance, so all run state lives here.
	/// </summary>
	public static BridaFenStore BridaFenStoreObject
	{
		get 
		{
			if (_storeObject == null)
			{
				GameObject go = new GameObject("BridaFenStoreObject");
				_storeObject = go.AddComponent<BridaFenStore>();
				DontDestroyOnLoad(_storeObject);
			}
			return _storeObject;
		}
	}
	
	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// This reads the singleton, not this, so state set through BridaFenStoreObject is what
		// drives every step.
		switch(BridaFenStoreObject.mStoreState.currentState)
		{
		case States.STATE_NONE:
			break;
			
		case States.CREATING_TRANSACTION:
			// A failed create leaves the state here with proceedToNext false, so this branch
			// returns the machine to STATE_NONE on the next frame.
			if(BridaFenStoreObject.mStoreState.inProgress == false)
			{
				if(BridaFenStoreObject.mStoreState.proceedToNext == true)
				{
					BridaFenStoreObject.getTransaction();
				}
				else
				{
					BridaFenStoreObject.mStoreState.currentState = States.STATE_NONE;
				}
			}
			break;
			
		case States.GETTING_TRANSACTION:
			// There is no else branch because getTransactionCB itself moves a failed fetch to
			// STATE_NONE.
			if(BridaFenStoreObject.mStoreState.inProgress==false)
			{
				if(BridaFenStoreObject.mStoreState.proceedToNext == true)
				{
					
					BridaFenStoreObject.confirmTransaction();
				}
			}
			break;
		
		case States.CONFIRMING_TRANSACTION:
			if(BridaFenStoreObject.mStoreState.inProgress == false)
			{
				
				if(BridaFenStoreObject.mStoreState.proceedToNext == true)
				{
					BridaFenStoreObject.Buy();
				}
				else
				{
					BridaFenStoreObject.mStoreState.currentState = States.STATE_NONE;
				}
			}
			break;
			
		case States.CONTINUING_TRANSACTION:
			if(BridaFenStoreObject.mStoreState.inProgress==false)
			{
				if(BridaFenStoreObject.mStoreState.proceedToNext == true)
				{
					BridaFenStoreObject.Buy();
				}
				else
				{
					BridaFenStoreObject.mStoreState.currentState = States.STATE_NONE;
				}
			}
			break;
			
		case States.BUYING:
			//waiting result return
			if(BridaFenStoreObject.mStoreState.inProgress==false)
			{
				// BuyCB sets proceedToNext true even for an empty reply, so every finished buy
				// reaches RESULTREADY; StoreTransactionStatus separates success (SUCCESS) from
				// failure (ERROR_NETWORK).
				if(BridaFenStoreObject.mStoreState.proceedToNext == true)
				{
					BridaFenStoreObject.mStoreState.currentState = States.RESULTREADY;
				}
			}
			break;

		}
	}

	/// <summary>
	/// STATE_NONE also counts, which covers both an idle store and a run abandoned after a failed
	/// step, so callers need StoreTransactionStatus to tell them apart.
	/// </summary>
	public bool IsResultReady()
	{
		if(this.mStoreState.currentState == States.RESULTREADY ||
			this.mStoreState.currentState == States.STATE_NONE )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Update has no case for GETTING_LIST, so the state simply holds until RequestStoreListCB
	/// resets it.
	/// </summary>
	public void RequestStoreList()
	{
		mStoreState.currentState = States.GETTING_LIST;
		mStoreState.inProgress = true;
		
		mStoreState.proceedToNext = false;
		
		CyreRia.BridaFenWebApi.GetResponseSimple(new CyreRia.BridaFenWebApi.resultCallback(RequestStoreListCB), "StoreList", BridaFenManager.GetInstance().ServerURL + STORE_LIST, "GET", null);
	}

	/// <summary>
	/// An empty reply, or one that ProcessStoreList turns into null, is published as
	/// ConnectionError; UpdatedUserData is cleared first and filled with the raw JSON only on
	/// success.
	/// </summary>
	void RequestStoreListCB (string ret)
	{
		mStoreList = ret;
		
		mLastError = BridaFenManager.StatusCode.UNDEFINED;
		mStoreState.currentState = States.STATE_NONE;
		mStoreState.inProgress = false;
		mStoreState.proceedToNext = false;
		
		BridaFenInterface.FetchStoreListResult result = new BridaFenInterface.FetchStoreListResult();
		result.mRawJsonData = mStoreList;
		BridaFenInterface.UpdatedUserData = string.Empty;
		
		if (result.mRawJsonData.Length > 0)
		{
			// store list analyze
			BridaFenInterface.StoreList tmpStoreList = BridaFenInterfaceList.ProcessStoreList(result.mRawJsonData);
			if(tmpStoreList != null)
			{
	        	result.mStoreList = tmpStoreList;
				result.mResult = BridaFenInterface.ServerResultCode.Success;
				BridaFenInterface.UpdatedUserData = result.mRawJsonData;
			}
			else
			{
	        	result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		}
		else
		{
			result.mResult= BridaFenInterface.ServerResultCode.ConnectionError;
		}

		// gResultData is always replaced, but gResultCode is written only while gAccessResultCode
		// is Success, so a non-Success access code keeps whatever gResultCode already holds.
		lock (CyreRia.BridaFenWebApi.gResultObj)
		{
			CyreRia.BridaFenWebApi.gResultData = result;
			if (CyreRia.BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
			{
				CyreRia.BridaFenWebApi.gResultCode = result.mResult;
			}
		}
		
	}
	
	//--------------------------------------------------------------------
	
	public void CreateTransaction(int id, int quantity)
	{
		mItemID = id;
		mItemQuanity = quantity;
		
		// Example: id 12 and quantity 3 give the body {"storeId":12,"quantity":3}.
		Dictionary<string, int> data = new Dictionary<string, int>();
		data.Add(STORE_ENTITY_STOREID , mItemID);
		data.Add(STORE_ENTITY_QUANTITY , mItemQuanity);
		
		string byteBuf = MiniJSON.Json.Serialize(data);
		
		// proceedToNext is not reset here; CreateTransactionCB sets it on both paths before
		// clearing inProgress.
		mStoreState.currentState = States.CREATING_TRANSACTION;
		mStoreState.inProgress = true;
		CyreRia.BridaFenWebApi.GetResponseSimple(new CyreRia.BridaFenWebApi.resultCallback(CreateTransactionCB), "CreateTransaction", BridaFenManager.GetInstance().ServerURL + STORE_TRANS, "POST", byteBuf);
	}
	
	/// <summary>
	/// An empty response means the request failed. For store type 4 (a coin purchase) a
	/// TransactionResult is published, otherwise a PurchaseShipResult, so callers can cast by type.
	/// </summary>
	void CreateTransactionCB (string res)
	{
		if (res.Length == 0)
		{
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			// The state stays CREATING_TRANSACTION with proceedToNext false, so Update resets it
			// to STATE_NONE on the next frame.
			mStoreState.proceedToNext = false;
			BridaFenManager.GetInstance().StoreProcessFlag = false;

			if(BridaFenManager.GetInstance().StoreType == 4)
			{
				BridaFenInterface.TransactionResult result = new BridaFenInterface.TransactionResult();
				result.mResult= BridaFenInterface.ServerResultCode.ConnectionError;
				lock (CyreRia.BridaFenWebApi.gResultObj)
				{
					CyreRia.BridaFenWebApi.gResultData = result;
					if (CyreRia.BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
					{
						CyreRia.BridaFenWebApi.gResultCode = result.mResult;
					}
				}
			}
			else
			{
				BridaFenInterface.PurchaseShipResult result = new BridaFenInterface.PurchaseShipResult();
				result.mResult= BridaFenInterface.ServerResultCode.ConnectionError;
				lock (CyreRia.BridaFenWebApi.gResultObj)
				{
					CyreRia.BridaFenWebApi.gResultData = result;
					if (CyreRia.BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
					{
						CyreRia.BridaFenWebApi.gResultCode = result.mResult;
					}
				}

			}
		}
		else
		{
			mLastError = BridaFenManager.StatusCode.UNDEFINED;
			// Setting proceedToNext after the ID is stored lets Update call getTransaction with
			// it.
			string tmp = CyreRia.Utils.GetEntity(res, STORE_RESULT, STORE_ENTITY_TRANSACTIONID);
			mTransactionID = tmp;

			mStoreState.proceedToNext = true;
		}
		mStoreState.inProgress = false;
	}
	
	
	IEnumerator ForceDelay()
	{
		yield return new WaitForSeconds(1.0f);
	}
	
	/// <summary>
	/// Clearing proceedToNext before the call means the step counts as failed unless
	/// getTransactionCB reports a transaction.
	/// </summary>
	void getTransaction()
	{
		mStoreState.currentState = States.GETTING_TRANSACTION;
		mStoreState.inProgress = true;
		mStoreState.proceedToNext = false;
		
		Mobage.BankDebit.getTransaction_onCompleteCallback onCompleteHandler = BridaFenStoreObject.getTransactionCB;
		Mobage.BankDebit.getTransaction(mTransactionID, onCompleteHandler);
	}
	
	/// <summary>
	/// Goes straight to authorization without prompting; authorizeTransactionCB then decides
	/// whether Update calls Buy.
	/// </summary>
	void confirmTransaction()
	{
		mStoreState.currentState = States.CONFIRMING_TRANSACTION;
		mStoreState.inProgress = true;
		mStoreState.proceedToNext = false;
		AuthorizeTransaction();
	}
		
	private void ConfirmYes() {
		Singleton<SimplePopupController>.Instance.HideImmediately();
		AuthorizeTransaction();
	}

	private void ConfirmNo() {
		Singleton<SimplePopupController>.Instance.HideImmediately();
		CancelTransaction();
	}

	void continueTransaction()
	{
		mStoreState.currentState = States.CONTINUING_TRANSACTION;
		mStoreState.inProgress = true;
		mStoreState.proceedToNext = false;
		
		Mobage.BankDebit.continueTransaction_onCompleteCallback onCompleteHandler = BridaFenStoreObject.continueTransactionCB;
		Mobage.BankDebit.continueTransaction(mTransaction, onCompleteHandler);
		
	}
	
	public void AuthorizeTransaction()
	{
		Mobage.BankDebit.authorizeTransaction_onCompleteCallback onCompleteHandler = BridaFenStoreObject.authorizeTransactionCB;
		Mobage.BankDebit.authorizeTransaction(mTransaction, onCompleteHandler);
	}
	
	public void CancelTransaction()
	{
		Mobage.BankDebit.cancelTransaction_onCompleteCallback onCompleteHandler = BridaFenStoreObject.cancelTransactionCB;
		Mobage.BankDebit.cancelTransaction(mTransaction, onCompleteHandler);
	}
	
	
	/// <summary>
	/// Sends the stored item ID, quantity and transaction ID, so it depends on CreateTransactionCB
	/// having filled mTransactionID in the same run.
	/// </summary>
	void Buy()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add(STORE_ENTITY_STOREID, mItemID);
		data.Add(STORE_ENTITY_QUANTITY, mItemQuanity);
		data.Add(STORE_ENTITY_TRANSACTIONID, mTransactionID.ToString());
		
		string byteBuf = MiniJSON.Json.Serialize(data);

		mStoreState.currentState = States.BUYING;
		mStoreState.inProgress = true;
		CyreRia.BridaFenWebApi.GetResponseSimple(new CyreRia.BridaFenWebApi.resultCallback(BuyCB), "Buy", BridaFenManager.GetInstance().ServerURL + STORE_BUY, "POST", byteBuf);
	}
	
	/// <summary>
	/// The raw reply goes to PurchaseResult, and to UpdatedUserData only when it is non-empty.
	/// </summary>
	void BuyCB (string res)
	{
		BridaFenInterface.UpdatedUserData = string.Empty;
		
		if(res.Length > 0)
		{
			mLastError = BridaFenManager.StatusCode.SUCCESS;
			BridaFenInterface.UpdatedUserData = res;
		}
		else
		{
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
		}
		mStoreState.inProgress = false;
		mStoreState.proceedToNext = true;
		mPurchaseResult = res;
	}
	
	void processGettingList(string response)
	{
		mStoreState.currentState = States.STATE_NONE;
		mStoreState.inProgress = false;
	}
	
	void processTransaction(string response)
	{
		mStoreState.currentState = States.STATE_NONE;
		mStoreState.inProgress = false;
	}
	
	void processBuying(string response)
	{
		mStoreState.currentState = States.STATE_NONE;
		mStoreState.inProgress = false;
	}
	
	/// <summary>
	/// Waits up to 32 seconds through CheckTimeout, then lets CheckWWWResult set mLastError; the
	/// callback gets the body with error false, or an empty string with error true.
	/// </summary>
	IEnumerator DoRequest(StoreCallback callBack, string uri, Hashtable headers)
	{
		WWW www = new WWW(uri, null, headers);
		yield return BridaFenStoreObject.StartCoroutine(CheckTimeout(www, 32f));
		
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
	/// Same flow as the header overload, but sends form as the request body.
	/// </summary>
	IEnumerator DoRequest(StoreCallback callBack, string uri, WWWForm form)
	{
		WWW www = new WWW(uri, form);
		yield return BridaFenStoreObject.StartCoroutine(CheckTimeout(www, 32f));
		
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
    /// Gives up after timeout seconds of game time but does not abort the request. The caller then
    /// counts an unfinished WWW as a network error. The final yield adds one extra frame.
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
