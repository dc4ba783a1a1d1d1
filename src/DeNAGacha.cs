/*
 * Runs three gacha flows against the game server and the Mobage bank: fetching the offer list, a
 * paid spin that goes through a bank transaction, and a spin without cost. A paid spin is a chain
 * that Update advances once per frame. CreateTransaction posts the offer and spin count, the bank
 * transaction is fetched and then authorized through Mobage.BankDebit, and Spin posts the final
 * request. Each step sets currentState and inProgress, and its callback clears inProgress and sets
 * proceedToNext. Update then starts the next step or drops to STATE_NONE. Results reach callers
 * through SpinResult, GachaTransactionStatus, UpdatedUserData and the shared gResultData and
 * gResultCode, which are written under a lock on gResultObj.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using CyreRia;
using static BridaFenInterface;
using DeNAInterface = BridaFenInterface;
using DeNAManager = BridaFenManager;
using DeNAWebApi = CyreRia.BridaFenWebApi;
using DeNAInterfaceUtil = BridaFenInterfaceUtil;
using DeNAInterfaceList = BridaFenInterfaceList;
using AOTModelBridge;

public class DeNAGacha : MonoBehaviour
{
	public delegate void GachaCallback(string response, bool error);
	
	private const string GACHA_LIST = "gacha/list";
	private const string GACHA_TRANS = "gacha/createTransaction";
	private const string GACHA_SPIN = "gacha/spin";
	
	private const string GaCHA_ENTITY_SPINCOUNT = "spinCount";
	private const string GACHA_ENTITY_OFFERID = "offerId";
	private const string GACHA_ENTITY_TRANSACTIONID = "transactionId";
	private const string STORE_RESULT = "result";
	
	//************************************
	// DeNAGacha specific things
	//************************************
	
	//DeNA INTERNALS!!! Specifically dealing with the Internal State of the DeNASDK
	
	private struct GachaState
	{
		public States currentState;
		public bool inProgress;
		/// <summary>
		/// Set by a callback to tell Update whether the finished step may start the next one.
		/// Update reads it only once inProgress is false.
		/// </summary>
		public bool proceedToNext;
	}
	
	public enum States
	{
		STATE_NONE = 0,
		GETTING_LIST,
		CREATING_TRANSACTION,
		GETTING_TRANSACTION,
		CONFIRMING_TRANSACTION,
		CONTINUING_TRANSACTION,
		SPINNING,
		RESULTREADY
	}
	
	private GachaState mGachaState;
	
	private static DeNAGacha _gachaObject = null;
	private Dictionary<string, string> mGachaListD;
	private string mGachaList;
	private OAuth.OAuthResponse mGachaTransaction;
	/// <summary>
	/// Taken from the createTransaction reply; both getTransaction and Spin send it.
	/// </summary>
	private string mTransactionID;
	/// <summary>
	/// The bank transaction returned by getTransaction. AuthorizeTransaction, CancelTransaction and
	/// continueTransaction all pass it back to the bank.
	/// </summary>
	private Mobage.Transaction mTransaction;
	/// <summary>
	/// mItemID and mSpinCount are kept from CreateTransaction or NonCostSpin so that Spin resends
	/// the same offer and count.
	/// </summary>
	private int mItemID;
	private int mSpinCount;
	private string mSpinResult;
	
	/// <summary>
	/// One code covers all gacha calls. DoRequest, the transaction callbacks and the spin callbacks
	/// each overwrite it.
	/// </summary>
	private DeNAManager.StatusCode mLastError = DeNAManager.StatusCode.UNDEFINED;
	
	/// <summary>
	/// proceedToNext is set before the null check, so a present transaction lets Update call
	/// confirmTransaction. A null transaction records ERROR_TRANSACTION_ERROR and ends the flow.
	/// inProgress is cleared last, so Update acts only on settled flags.
	/// </summary>
	private void getTransactionCB(Mobage.SimpleAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		mTransaction = transaction;
		
		mGachaState.proceedToNext = true;
		if(transaction == null)
		{
			mLastError = DeNAManager.StatusCode.ERROR_TRANSACTION_ERROR;
			mGachaState.currentState = States.STATE_NONE;
			mGachaState.proceedToNext = false;
		}
		
		mGachaState.inProgress = false;
	}
	
	/// <summary>
	/// Leaves currentState at CONFIRMING_TRANSACTION and mLastError unchanged. On a null
	/// transaction Update resets the state to STATE_NONE; otherwise Update calls Spin.
	/// </summary>
	private void authorizeTransactionCB(Mobage.SimpleAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		Utils.DLog("H: CB Gacha authorizeTransaction_onComplete (status : " + status + ", error : " + error + ", transaction : " + transaction + ")");
		
		mGachaState.inProgress = false;
		if (transaction == null)
		{
			mGachaState.proceedToNext = false;
		}
		else
		{
			mGachaState.proceedToNext = true;
		}
	}
	
	/// <summary>
	/// Because proceedToNext is false, Update ends whichever transaction step is current at
	/// STATE_NONE once inProgress is clear.
	/// </summary>
	private void cancelTransactionCB(Mobage.SimpleAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		Utils.DLog("H: CB Gacha cancelTransaction_onComplete (status : " + status + ", error : " + error + ", transaction : " + transaction + ")");
		mGachaState.inProgress = false;
		mGachaState.proceedToNext = false;
	}
	
	/// <summary>
	/// A null transaction records ERROR_TRANSACTION_CANCEL and ends the flow here. Otherwise Update
	/// calls Spin from CONTINUING_TRANSACTION.
	/// </summary>
	private void continueTransactionCB(Mobage.CancelableAPIStatus status, Mobage.Error error, Mobage.Transaction transaction)
	{
		Utils.DLog("H: CB Gacha continueTransaction_onComplete (status : " + status + ", error : " + error + ", transaction : " + transaction + ")");
		mGachaState.inProgress = false;
		if(transaction == null)
		{
			mLastError = DeNAManager.StatusCode.ERROR_TRANSACTION_CANCEL;
			mGachaState.currentState = States.STATE_NONE;
			mGachaState.proceedToNext = false;
		}
		else
		{
			mGachaState.proceedToNext = true;
		}
	}
	
	public string GachaList
	{
		get
		{
			return mGachaList;
		}
		set{
			mGachaList = value;
		}
	}
	
	public string SpinResult
	{
		get
		{
			return mSpinResult;
		}
	}

	public DeNAManager.StatusCode GachaTransactionStatus
	{
		get
		{
			return mLastError;
		}
	}
	
	/// <summary>
	/// Routes a reply by currentState. Each process method only resets the state, so the response
	/// text goes unused.
	/// </summary>
	private void storeCB(string response, bool error)
	{
		switch(mGachaState.currentState)
		{
		case States.GETTING_LIST:
			processGettingList(response);
			break;
		case States.CREATING_TRANSACTION:
			processTransaction(response);
			break;
		case States.SPINNING:
			processSpinning(response);
			break;
		default:
			break;
		}
	}

	public static DeNAGacha DeNAGachaObject
	{
		get
		{
			if (_gachaObject == null)
			{
				GameObject aux = new GameObject("DeNAGachaObject");
				
				_gachaObject = aux.AddComponent<DeNAGacha>();
				
				DontDestroyOnLoad(_gachaObject);
			}									
			
			return _gachaObject;
		}		
	}
	
	void Awake()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Each transaction case waits for inProgress to clear. It then either starts the next
		// step, which sets its own state and inProgress, or ends at STATE_NONE. For example, after
		// CreateTransactionCB stores an id, the next frame calls getTransaction, which moves the
		// state to GETTING_TRANSACTION.
		switch(DeNAGachaObject.mGachaState.currentState)
		{
		case States.STATE_NONE:
			break;			
			
		case States.CREATING_TRANSACTION:
			if(!DeNAGachaObject.mGachaState.inProgress)
			{
				if(DeNAGachaObject.mGachaState.proceedToNext)
				{
					DeNAGachaObject.getTransaction();
				}
				else
				{
					DeNAGachaObject.mGachaState.currentState = States.STATE_NONE;
				}
			}
			break;
			
		case States.GETTING_TRANSACTION:
			if(!DeNAGachaObject.mGachaState.inProgress)
			{
				if(DeNAGachaObject.mGachaState.proceedToNext)
				{
					DeNAGachaObject.confirmTransaction();
				}
				else
				{
					DeNAGachaObject.mGachaState.currentState = States.STATE_NONE;
				}
			}
			break;
			
		case States.CONFIRMING_TRANSACTION:
			if(!DeNAGachaObject.mGachaState.inProgress)
			{
				if(DeNAGachaObject.mGachaState.proceedToNext)
				{
					DeNAGachaObject.Spin();
				}
				else
				{
					DeNAGachaObject.mGachaState.currentState = States.STATE_NONE;
				}
			}
			break;
			
		case States.CONTINUING_TRANSACTION:
			if(!DeNAGachaObject.mGachaState.inProgress)
			{
				if(DeNAGachaObject.mGachaState.proceedToNext)
				{
					DeNAGachaObject.Spin();
				}
				else
				{
					DeNAGachaObject.mGachaState.currentState = States.STATE_NONE;
				}
			}
			break;
			
		// SPINNING has no branch for a false proceedToNext, so in that case the state stays
		// SPINNING and IsResultReady keeps returning false.
		case States.SPINNING:
			if(!DeNAGachaObject.mGachaState.inProgress)
			{
				if (DeNAGachaObject.mGachaState.proceedToNext)
				{
					DeNAGachaObject.mGachaState.currentState = States.RESULTREADY;
				}
			}
			break;

		// The state stays RESULTREADY until a new request sets another one.
		case States.RESULTREADY:
			break;
            
		}
    }

	/// <summary>
	/// STATE_NONE also counts as ready, so a flow that ended early reads as ready too. Callers must
	/// check GachaTransactionStatus or the published result for the outcome.
	/// </summary>
	public bool IsResultReady()
	{
		if ((mGachaState.currentState == States.RESULTREADY) || (mGachaState.currentState == States.STATE_NONE))
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void RequestGachaList()
	{
		mGachaState.currentState = States.GETTING_LIST;
		mGachaState.inProgress = true;
		mGachaState.proceedToNext = false;
		
		mLastError = DeNAManager.StatusCode.UNDEFINED;
		
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(RequestGachaListCB), "gachalist", DeNAManager.GetInstance().ServerURL + GACHA_LIST, "GET", null);
	}

	/// <summary>
	/// mGachaList keeps the raw reply even on failure. Parsed results are published when the web
	/// layer reported success; otherwise a ConnectionError result is published for the callback.
	/// </summary>
	public void RequestGachaListCB(string res)
	{
		mGachaList = res;

		mGachaState.currentState = States.STATE_NONE;
		mGachaState.inProgress = false;
		mGachaState.proceedToNext = false;
		
		DeNAInterface.UpdatedUserData = string.Empty;

		if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
		{
			FetchGachaListResult tmpObj = new FetchGachaListResult();
			
			tmpObj.mRawJsonData = mGachaList;

			DeNAInterface.UpdatedUserData = tmpObj.mRawJsonData;

			// An empty reply after a successful access gets ConnectionError, and so does a reply
			// that ProcessGachaList cannot turn into a list.
			if((tmpObj.mRawJsonData.Length) > 0)
			{
				DeNAInterface.GachaList tmpObjGachaList = DeNAInterfaceList.ProcessGachaList(tmpObj.mRawJsonData);
				
				if(tmpObjGachaList != null)
				{
					tmpObj.mGachaList = tmpObjGachaList;
					tmpObj.mResult = ServerResultCode.Success;
				}
				else
				{
					tmpObj.mResult = ServerResultCode.ConnectionError;
				}
			}
			else if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
			{
				tmpObj.mResult = ServerResultCode.ConnectionError;
			}

			lock(DeNAWebApi.gResultObj)
			{
				DeNAWebApi.gResultData = tmpObj;
				if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
				{
					DeNAWebApi.gResultCode = ((FetchGachaListResult)tmpObj).mResult;
				}
			}

		}
		else
		{
			// Only gResultData is replaced here; gResultCode keeps its previous value.
			FetchGachaListResult tmpObj = new FetchGachaListResult();
			tmpObj.mResult = ServerResultCode.ConnectionError;
			lock(DeNAWebApi.gResultObj)
			{
				DeNAWebApi.gResultData = tmpObj;
			}
		}
	}
	
	/// <summary>
	/// For example, id 5 and count 10 give the body {"offerId":5,"spinCount":10}. proceedToNext and
	/// mLastError are left for CreateTransactionCB to set.
	/// </summary>
	public void CreateTransaction(int id, int count)
	{
		mItemID = id;
		mSpinCount = count;
		
		Dictionary<string, int> tmpData = new Dictionary<string, int>();
		
		tmpData.Add(GACHA_ENTITY_OFFERID, mItemID);
		tmpData.Add(GaCHA_ENTITY_SPINCOUNT, mSpinCount);

		string tmpJson = Json.Serialize(tmpData);
		
		Utils.DLog("H: Gacha CreateTransaction Json : " + tmpJson);
		
		mGachaState.currentState = States.CREATING_TRANSACTION;
		mGachaState.inProgress = true;
		
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(CreateTransactionCB), "gachaTrans", DeNAManager.GetInstance().ServerURL + GACHA_TRANS, "POST", tmpJson);
	}

	private void CreateTransactionCB(string res)
	{
		// hasError is set true only in the branch that stores a transaction id. The block below
		// therefore runs after an empty reply or a failed access code.
		bool hasError = false;

		if (((res.Length)==0) || (DeNAWebApi.gAccessResultCode != ServerResultCode.Success))
		{
			Utils.DLog("H: No responce length : " + res);
			
			mLastError = DeNAManager.StatusCode.ERROR_TRANSACTION_ERROR;
			
			mGachaState.proceedToNext = false;
			
		}
		else
		{
			mLastError = DeNAManager.StatusCode.UNDEFINED;

			// Reads transactionId nested under result in the reply. Setting proceedToNext then
			// lets Update call getTransaction on the next frame.
			string transaction_id = Utils.GetEntity(res, STORE_RESULT, GACHA_ENTITY_TRANSACTIONID);
			mTransactionID = transaction_id;
			
			Utils.DLog("H: Gacha TransactionID we need to keep : " + mTransactionID);
			
			mGachaState.proceedToNext = true;
			
			hasError = true;
		}

		if (!hasError)
		{
			// This path sets STATE_NONE itself, so Update does nothing further. It publishes a
			// ConnectionError spin result only when access succeeded but the reply was empty.
			DeNAManager.GetInstance().GachaProcessFlag = false;
			
			DeNAInterface.GachaSpinResult tmpObj = new GachaSpinResult();
			
			tmpObj.mResult = ServerResultCode.ConnectionError;
			
			mGachaState.inProgress = false;
			
			mGachaState.currentState = States.STATE_NONE;
			
			if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
			{				
				lock(DeNAWebApi.gResultObj)
				{
					DeNAWebApi.gResultData = tmpObj;
					DeNAWebApi.gResultCode = tmpObj.mResult;
				}
			}

			mGachaState.inProgress = false;

			return;
		}

		mGachaState.inProgress = false;
	}
	
	private IEnumerator ForceDelay()
	{
		yield return new WaitForSeconds(1.0f);
	}
	
	/// <summary>
	/// Moves to CONFIRMING_TRANSACTION and authorizes the fetched transaction at once;
	/// authorizeTransactionCB decides whether Update calls Spin.
	/// </summary>
	private void confirmTransaction()
	{
		mGachaState.currentState = States.CONFIRMING_TRANSACTION;
		mGachaState.inProgress = true;
		mGachaState.proceedToNext = false;
		
		AuthorizeTransaction();
	}

	/// <summary>
	/// ConfirmYes and ConfirmNo hide the popup first, then authorize or cancel the fetched
	/// transaction. Neither changes currentState.
	/// </summary>
	private void ConfirmYes()
	{
		Singleton<SimplePopupController>.Instance.HideImmediately();
		AuthorizeTransaction();
	}
	
	private void ConfirmNo()
	{
		Singleton<SimplePopupController>.Instance.HideImmediately();
		CancelTransaction();
	}
	
	private void getTransaction()
	{
		mGachaState.currentState = States.GETTING_TRANSACTION;
		mGachaState.inProgress = true;
		mGachaState.proceedToNext = false;
		
		// The callback is bound to the singleton instance, so its results land in that instance's
		// fields.
		Mobage.BankDebit.getTransaction_onCompleteCallback cb = (Mobage.BankDebit.getTransaction_onCompleteCallback)DeNAGachaObject.getTransactionCB;
		Utils.DLog("H: Gacha, call getTransaction");
		Mobage.BankDebit.getTransaction(mTransactionID, cb);
	}

	private void AuthorizeTransaction()
	{
		Mobage.BankDebit.authorizeTransaction_onCompleteCallback cb = (Mobage.BankDebit.authorizeTransaction_onCompleteCallback)DeNAGachaObject.authorizeTransactionCB;
		Mobage.BankDebit.authorizeTransaction(mTransaction, cb);
		Utils.DLog("H: END Request authorizeTransaction (NDK).");
	}
	
	private void CancelTransaction()
	{
		Mobage.BankDebit.cancelTransaction_onCompleteCallback cb = (Mobage.BankDebit.cancelTransaction_onCompleteCallback)DeNAGachaObject.cancelTransactionCB;
		Mobage.BankDebit.cancelTransaction(mTransaction, cb);
		Utils.DLog("H: END Request cancelTransaction (NDK).");
	}
	
	private void continueTransaction()
	{
		mGachaState.currentState = States.CONTINUING_TRANSACTION;
		mGachaState.inProgress = true;
		mGachaState.proceedToNext = false;
		
		Mobage.BankDebit.continueTransaction_onCompleteCallback cb = (Mobage.BankDebit.continueTransaction_onCompleteCallback)DeNAGachaObject.continueTransactionCB;
		Mobage.BankDebit.continueTransaction(mTransaction, cb);
		Utils.DLog("H: END Request continueTransaction (NDK).");
	}
	
	private void Spin()
	{
		Dictionary<string, object> tmpData = new Dictionary<string, object>();
		
		tmpData.Add(GACHA_ENTITY_OFFERID, mItemID);
		tmpData.Add(GaCHA_ENTITY_SPINCOUNT, mSpinCount);
		// Unlike CreateTransaction, this body also carries the transaction id. A Dictionary of
		// object lets the string id sit beside the integers.
		tmpData.Add(GACHA_ENTITY_TRANSACTIONID, mTransactionID.ToString());
		
		string tmpJson = Json.Serialize(tmpData);
		
		Utils.DLog("H: Spin Json : " + tmpJson);
		
		mGachaState.currentState = States.SPINNING;
		mGachaState.inProgress = true;
		
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(SpinCB), "Spin", DeNAManager.GetInstance().ServerURL + GACHA_SPIN, "POST", tmpJson);
	}

	/// <summary>
	/// Treats any reply as SUCCESS and publishes nothing to gResultData. The raw reply stays in
	/// SpinResult and UpdatedUserData, and Update then moves to RESULTREADY.
	/// </summary>
	private void SpinCB(string res)
	{
		mLastError = DeNAManager.StatusCode.SUCCESS;
		Utils.DLog("H: Spin result : " + res);
		
		DeNAInterface.UpdatedUserData = res;
		
		mSpinResult = res;
		mGachaState.inProgress = false;
		mGachaState.proceedToNext = true;
	}

	/// <summary>
	/// Skips the bank transaction: the body holds only offerId and spinCount. The SPINNING state
	/// lets Update move to RESULTREADY once NonCostSpinCB runs.
	/// </summary>
	public void NonCostSpin(int id, int count)
	{
		mItemID = id;
		mSpinCount = count;
		
		Dictionary<string, object> tmpData = new Dictionary<string, object>();
		
		tmpData.Add(GACHA_ENTITY_OFFERID, mItemID);
		tmpData.Add(GaCHA_ENTITY_SPINCOUNT, mSpinCount);

		string tmpJson = Json.Serialize(tmpData);
		
		Utils.DLog("H: Non-cost Spin Json : " + tmpJson);
		
		mGachaState.currentState = States.SPINNING;
		mGachaState.inProgress = true;
		
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(NonCostSpinCB), "Noncostspin", DeNAManager.GetInstance().ServerURL + GACHA_SPIN, "POST", tmpJson);
	}

	public void NonCostSpinCB(string res)
	{
		mLastError = DeNAManager.StatusCode.SUCCESS;
		
		Utils.DLog("H: Non-cost Spin result : " + res);
		
		mSpinResult = res;
		
		mGachaState.inProgress = false;
		mGachaState.proceedToNext = true;

		// UpdatedUserData and the parsed spin result are published only when access succeeded.
		// Otherwise UpdatedUserData stays empty, while SpinResult still holds the reply.
		DeNAInterface.UpdatedUserData = string.Empty;
		if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
		{
			DeNAInterface.UpdatedUserData = res;

			GachaSpinResult tmpObj = DeNAInterfaceUtil.ProcessSpinResult(res);
			
			lock (DeNAWebApi.gResultObj)
			{
				DeNAWebApi.gResultData = tmpObj;
				DeNAWebApi.gResultCode = tmpObj.mResult;
			}
		}
	}
	
	private void processGettingList(string response)
	{
		mGachaState.currentState = States.STATE_NONE;
		mGachaState.inProgress = false;
	}
	
	private void processTransaction(string response)
	{
		mGachaState.currentState = States.STATE_NONE;
		mGachaState.inProgress = false;
	}
	
	private void processSpinning(string response)
	{
		mGachaState.currentState = States.STATE_NONE;
		mGachaState.inProgress = false;
	}

	/// <summary>
	/// Both DoRequest overloads wait up to 32 seconds through CheckTimeout and store CheckWWWResult
	/// in mLastError. They then pass the text, or an empty string with the error flag, to the
	/// callback. This overload sends headers but no post data.
	/// </summary>
	private IEnumerator DoRequest(GachaCallback callBack, string uri, Hashtable headers)
	{
		WWW www = new WWW(uri, null, headers);
		
		yield return DeNAGachaObject.StartCoroutine(CheckTimeout(www, 32f));

		mLastError = DeNAManager.GetInstance().CheckWWWResult(www);

		if(mLastError == DeNAManager.StatusCode.SUCCESS)
		{
			callBack(www.text, false);
		}
		else
		{
			callBack(string.Empty, true);
		}
	}	
	private IEnumerator DoRequest(GachaCallback callBack, string uri, WWWForm form)
	{
		WWW www = new WWW(uri, form);
		
		yield return DeNAGachaObject.StartCoroutine(CheckTimeout(www, 32f));

		mLastError = DeNAManager.GetInstance().CheckWWWResult(www);
		
		if(mLastError == DeNAManager.StatusCode.SUCCESS)
		{
			callBack(www.text, false);
		}
		else
		{
			callBack(string.Empty, true);
		}
	}
	
	/// <summary>
	/// Yields once per frame until the download finishes or more than timeout seconds pass, then
	/// yields one extra frame.
	/// </summary>
	private IEnumerator CheckTimeout(WWW www, float timeout) {
		float requested = Time.time;
		while (!www.isDone)
			if (Time.time - requested > timeout)
				break;
			else
				yield return null;
		yield return null;
	}
}
