/*
 * Posts bonus-stage start, end, help-request and pending-help-request payloads to the game server
 * and turns each reply into shared result data. Each public request records a state, marks a
 * request outstanding and passes ServerURL plus a fixed path to BridaFenWebApi.GetResponseSimple,
 * together with a matching private callback. Each callback clears the outstanding flag and copies
 * a non-empty reply into UpdatedUserData. Then, under a lock on gResultObj, it stores a result
 * object in gResultData and, when gAccessResultCode is Success, that object's code in gResultCode.
 * Callers poll BonusStageStatus between sending a request and reading those shared fields.
 */
using UnityEngine;
using Boomlagoon.JSON;
using MiniJSON;
using CyreRia;
using static BridaFenInterface;
using DeNAInterface = BridaFenInterface;
using DeNAManager = BridaFenManager;
using DeNAWebApi = CyreRia.BridaFenWebApi;
using DeNAInterfaceUtil = BridaFenInterfaceUtil;
using AOTModelBridge;

public class DeNABonusStage : MonoBehaviour
{
	/// <summary>
	/// Each path is appended straight to ServerURL with no separator added, so ServerURL must end
	/// where a path can follow directly.
	/// </summary>
	private const string BONUS_START = "bonusstage/start";
	private const string BONUS_END = "bonusstage/end";
	private const string BONUS_HELPREQUEST = "bonusstage/sendhelprequest";
	private const string BONUS_PENDINGHELPREQUEST = "bonusstage/sendpendinghelprequest";

	//************************************
	// DeNABonusStage specific things
	//************************************
	
	//DeNA INTERNALS!!! Specifically dealing with the Internal State of the DeNASDK

	private struct BonusStageState
	{
		public States currentState;
		/// <summary>
		/// True from a request until its callback runs; BonusStageStatus reads it.
		/// </summary>
		public bool inProgress;

	}

	public enum States
	{
		STATE_NONE = 0,
		STARTING,
		ENDING,
		HELPREQUESTING,
		PENDINGHELPREQUESTING
	}

	private BonusStageState mBonusStageState;

	/// <summary>
	/// Shared by all four request types, so the status reflects only the most recent reply.
	/// </summary>
	private DeNAManager.StatusCode mLastError = DeNAManager.StatusCode.UNDEFINED;

	private static DeNABonusStage _bonusObject = null;
	
	/// <summary>
	/// On first access this creates a GameObject carrying this component, and later accesses return
	/// the same instance. DontDestroyOnLoad keeps it across scene loads.
	/// </summary>
	public static DeNABonusStage DeNABonusObject
	{
		get
		{
			if (_bonusObject == null)
			{
				GameObject aux = new GameObject("DeNABonusObject");
				
				_bonusObject = aux.AddComponent<DeNABonusStage>();
				
				DontDestroyOnLoad(_bonusObject);
			}									

			return _bonusObject;
		}		
	}
	

	// Use this for initialization
	void Start ()
	{	
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// Returns IN_PROGRESS while a request is outstanding, otherwise the last recorded code.
	/// mLastError is set to SUCCESS on a reply; a failed reply resets it to UNDEFINED.
	/// </summary>
	public DeNAManager.StatusCode BonusStageStatus()
	{
		if (!mBonusStageState.inProgress)
		{
			return mLastError;
		}
		
		return DeNAManager.StatusCode.IN_PROGRESS;
	}	


	public void BonusStageStart(string startJson)
	{
		// Only one request is tracked at a time. Starting another before this reply arrives
		// overwrites currentState, and whichever reply arrives first clears inProgress for both.
		mBonusStageState.currentState = States.STARTING;
		mBonusStageState.inProgress = true;
		
		// The JSON body is posted unchanged, and the reply arrives in BonusStageStartCB.
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(BonusStageStartCB), "BonusStageStart", DeNAManager.GetInstance().ServerURL + BONUS_START, "POST", startJson);
	}
	
	/// <summary>
	/// An empty reply leaves UpdatedUserData empty and mLastError UNDEFINED. The parsed result is
	/// still published under the shared lock so the waiting side sees this call's data.
	/// </summary>
	private void BonusStageStartCB(string res)
	{
		mBonusStageState.inProgress = false;
		mLastError = DeNAManager.StatusCode.UNDEFINED;

		DeNAInterface.UpdatedUserData = string.Empty;

		if ((res.Length) > 0)
		{
			mLastError = DeNAManager.StatusCode.SUCCESS;

			DeNAInterface.UpdatedUserData = res;
		}

		lock(DeNAWebApi.gResultObj)
		{
			// ProcessBeginBonusStageData is called even for an empty reply. Its mResult is read
			// back through a cast to BonusStageBeginResult only when gAccessResultCode is Success.
			DeNAWebApi.gResultData = DeNAInterfaceUtil.ProcessBeginBonusStageData(res);
			if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
			{
				DeNAWebApi.gResultCode = ((BonusStageBeginResult)DeNAWebApi.gResultData).mResult;
			}
			else {
				// A failed access forces the start result to BonusStageNotAvailable.
				DeNAWebApi.gResultCode = ServerResultCode.BonusStageNotAvailable;	

			}
		}

	}
	
	//Posts ending results
	public void BonusStageEnd(string endJson)
	{
		mBonusStageState.currentState = States.ENDING;
		mBonusStageState.inProgress = true;
		
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(BonusStageEndCB), "BonusStageEnd", DeNAManager.GetInstance().ServerURL + BONUS_END, "POST", endJson);
	}
	
	/// <summary>
	/// Works like BonusStageStartCB, except that gResultData comes from ProcessEndBonusStageData
	/// and a failed access leaves gResultCode holding whatever an earlier call stored.
	/// </summary>
	private void BonusStageEndCB(string res)
	{
		mBonusStageState.inProgress = false;
		mLastError = DeNAManager.StatusCode.UNDEFINED;
		
		DeNAInterface.UpdatedUserData = string.Empty;

		if ((res.Length) > 0)
		{
			DeNAInterface.UpdatedUserData = res;

			mLastError = DeNAManager.StatusCode.SUCCESS;
		}
		
		lock(DeNAWebApi.gResultObj)
		{
			DeNAWebApi.gResultData = DeNAInterfaceUtil.ProcessEndBonusStageData(res);
			if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
			{
				DeNAWebApi.gResultCode = ((BonusStageEndResult)DeNAWebApi.gResultData).mResult;
			}
		}
		

	}


	public void SendHelpRequest(string helpJson)
	{
		mBonusStageState.currentState = States.HELPREQUESTING;
		mBonusStageState.inProgress = true;
		
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(BonusStageSendHelpRequestCB), "BonusStageHelp", DeNAManager.GetInstance().ServerURL + BONUS_HELPREQUEST, "POST", helpJson);		

	}

	private void BonusStageSendHelpRequestCB(string res)
	{
		mBonusStageState.inProgress = false;
		mLastError = DeNAManager.StatusCode.UNDEFINED;
		
		DeNAInterface.UpdatedUserData = string.Empty;

		// The help result is built here rather than parsed. It is ConnectionError for an empty
		// reply or for one that Utils.CheckTheResult rejects, and Success otherwise.
		BonusStageHelpResult tmpObj = new BonusStageHelpResult();

		if ((res.Length) > 0)
		{
			DeNAInterface.UpdatedUserData = res;

			// mLastError becomes SUCCESS for any non-empty reply, even one that CheckTheResult
			// rejects, so the server's verdict appears only in the published mResult.
			mLastError = DeNAManager.StatusCode.SUCCESS;

			if(!Utils.CheckTheResult(res))
			{
				tmpObj.mResult = ServerResultCode.ConnectionError;	
			}
			else
			{
				tmpObj.mResult = ServerResultCode.Success;
			}		
		}
		else
		{
			tmpObj.mResult = ServerResultCode.ConnectionError;
		}
		
		lock(DeNAWebApi.gResultObj)
		{
			DeNAWebApi.gResultData = tmpObj;
			if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
			{
				DeNAWebApi.gResultCode = ((BonusStageHelpResult)DeNAWebApi.gResultData).mResult;
			}
		}

	}

	public void SendPendingHelpRequest(string helpJson)
	{
		mBonusStageState.currentState = States.PENDINGHELPREQUESTING;
		mBonusStageState.inProgress = true;
		
		DeNAWebApi.GetResponseSimple(new DeNAWebApi.resultCallback(BonusStageSendPendingHelpRequestCB), "BonusStagePendingHelp", DeNAManager.GetInstance().ServerURL + BONUS_PENDINGHELPREQUEST, "POST", helpJson);		
	}

	/// <summary>
	/// Same handling as BonusStageSendHelpRequestCB, but it publishes a
	/// BonusStagePendingHelpResult.
	/// </summary>
	private void BonusStageSendPendingHelpRequestCB(string res)
	{
		mBonusStageState.inProgress = false;
		mLastError = DeNAManager.StatusCode.UNDEFINED;
		
		DeNAInterface.UpdatedUserData = string.Empty;
		
		BonusStagePendingHelpResult tmpObj = new BonusStagePendingHelpResult();
		
		if ((res.Length) > 0)
		{
			DeNAInterface.UpdatedUserData = res;
			
			mLastError = DeNAManager.StatusCode.SUCCESS;
			
			if(!Utils.CheckTheResult(res))
			{
				tmpObj.mResult = ServerResultCode.ConnectionError;	
			}
			else
			{
				tmpObj.mResult = ServerResultCode.Success;
			}		
		}
		else
		{
			tmpObj.mResult = ServerResultCode.ConnectionError;
		}
		
		lock(DeNAWebApi.gResultObj)
		{
			DeNAWebApi.gResultData = tmpObj;
			if(DeNAWebApi.gAccessResultCode == ServerResultCode.Success)
			{
				DeNAWebApi.gResultCode = ((BonusStagePendingHelpResult)DeNAWebApi.gResultData).mResult;
			}
		}
	}
}
