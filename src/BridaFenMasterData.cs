/*
 * Downloads three JSON files in a fixed order from a versioned build folder on the game server. It
 * then splits the last file into named JSON texts, writes them to persistent storage and reports
 * the outcome to callers that poll for it. RequestServerData starts the chain, and each download
 * goes through ThreadManager and lands in assetsCB2. That callback stores the text and clears
 * inProgress, then Update on a later frame starts the next download or ends the chain, with
 * mAssetsState as the only hand-off between them. Lost connectivity raises a popup whose callback
 * restarts the chain from the manifest, and small helpers keep debug flags as files under the
 * persistent data path.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using MiniJSON;
using CyreRia;

public class BridaFenMasterData : MonoBehaviour
{
	public delegate void AssetsCallback(string response, bool error);

	private const string MARK_READ = "assets/markread";

    private const string BLUEPRINTS_FOLDER	= "Blueprints";
    private const string MANIFEST			= "manifest.json";
    private const string ASSETS_MANIFEST	= "asset_manifest.json";
    private const string CLIENT_MASTER		= "client_master.json";
    private const string JSONEXTENTION	= ".json";
    public const string LOG_FOLDER = "Log";

	public enum States
	{
		STATE_NONE				= 0,
		GETTING_MANIFEST		= 1,
		GETTING_ASSETS_MANIFEST	= 2,
		GETTING_CLIENT_MASTER	= 3,
		
        STATE_FINISH            = 4,
        STATE_DONE              = 5,
	};

	/// <summary>
	/// inProgress is true while the download for currentState is outstanding. proceedToNext is read
	/// only once inProgress is false and says whether that download returned text. The zeroed
	/// default is STATE_NONE with both flags false.
	/// </summary>
	private struct AssetsState
	{
		public States			currentState;
		public bool				inProgress;
		public bool				proceedToNext;
	};

	private BridaFenMasterData.AssetsState	mAssetsState;
    private BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;

	private string	mUri		= string.Empty;
	private string	mManifest	= string.Empty;
	private string	mAssetsManifest	= string.Empty;
	private string	mClientMaster	= string.Empty;
	/// <summary>
	/// Filled by processDone with one entry per split JSON, keyed by the name used for its file. It
	/// stays null until the first successful run, which GetTargetJsonFile checks for.
	/// </summary>
	Dictionary<string, string> mDevidedJsonsD  = null;

    /// <summary>
    /// Only a non-zero version argument replaces this, so a retry through RequestServerData()
    /// reuses the last build number. Before any such call it is 0.
    /// </summary>
    private int mMasterVersion = 0;

	private static BridaFenMasterData _assetsObject 	= null;

	public static BridaFenMasterData BridaFenMasterDataObject
	{
		get
		{
			// Created lazily on first access. DontDestroyOnLoad keeps the component across scene
			// loads, so a running download chain continues.
			if (_assetsObject == null)
			{
				// New GameObject
				GameObject	semaphoreObject = new GameObject("BridaFenMasterDataObject");
				_assetsObject				= semaphoreObject.AddComponent<BridaFenMasterData>();
				// Keep alive
				DontDestroyOnLoad(_assetsObject);
			}

			return _assetsObject;
		}
	}

	/// <summary>
	/// Same state hand-off as assetsCB2, but it takes the response text and error flag directly, in
	/// the AssetsCallback shape that DoRequest invokes.
	/// </summary>
	private void assetsCB(string response, bool error)
	{
		switch(mAssetsState.currentState)
		{
			case States.GETTING_MANIFEST:
				mManifest	= response;
				mAssetsState.proceedToNext	= !error;
				mAssetsState.inProgress		= false;
				break;
			case States.GETTING_ASSETS_MANIFEST:
				mAssetsManifest	= response;
				mAssetsState.proceedToNext	= !error;
				mAssetsState.inProgress		= false;
				break;
			case States.GETTING_CLIENT_MASTER:
				mClientMaster	= response;
				mAssetsState.proceedToNext	= !error;
				mAssetsState.inProgress		= false;
				break;
			case States.STATE_DONE:
				break;
		}
	}

	/// <summary>
	/// ThreadManager callback in which an empty AccessResult counts as failure. It stores the text
	/// in the field for the current step and clears inProgress, and Update decides the next step on
	/// a later frame.
	/// </summary>
	private void assetsCB2(object res)
	{
		ThreadManager.AccessJob job = res as ThreadManager.AccessJob;
		string response = job.AccessResult;

		bool	error	= false;
		if(response.Length == 0) {
			error = true;
		}
		switch(mAssetsState.currentState)
		{
			case States.GETTING_MANIFEST:
				mManifest	= response;
				mAssetsState.proceedToNext	= !error;
				mAssetsState.inProgress		= false;
				break;
			case States.GETTING_ASSETS_MANIFEST:
				mAssetsManifest	= response;
				mAssetsState.proceedToNext	= !error;
				mAssetsState.inProgress		= false;
				break;
			case States.GETTING_CLIENT_MASTER:
				mClientMaster	= response;
				mAssetsState.proceedToNext	= !error;
				mAssetsState.inProgress		= false;
				break;
			case States.STATE_DONE:
				break;
		}
	}

	// Use this for initialization
	void Start()
	{
        okToInitialRetry = false;
	}

    /// <summary>
    /// True while waiting for connectivity to return after a failed reachability check.
    /// </summary>
    bool okToInitialRetry = false;
	// Update is called once per frame
	void Update()
	{
        // Raises the popup again at most once per setting of the flag. OnNotConnectionCB sets the
        // flag again if the popup is dismissed while still offline, so the popup is not shown
        // every frame.
        if (okToInitialRetry && !BridaFenLogin.IsNetworkReachable())
        {
            Singleton<SimplePopupController>.Instance.ShowMessage(
                "ERROR",
                "No Internet Connection.",
                OnNotConnectionCB,
                SimplePopupController.PopupPriority.Normal,
                false);

            okToInitialRetry = false;
        }
		// A download step advances only after its callback has cleared inProgress. Example: when
		// the manifest arrives with text, the next frame calls requestAssetManifest, and with
		// empty text it calls processError instead. STATE_FINISH becomes STATE_DONE one frame
		// later, and only then does ReadingStatus return the stored result.
		switch(mAssetsState.currentState)
		{
			case States.STATE_NONE:
				break;
			case States.GETTING_MANIFEST:
				if(!mAssetsState.inProgress) {
					if(mAssetsState.proceedToNext) {
						requestAssetManifest();
					}
					else {
						processError();
					}
				}
				break;
			case States.GETTING_ASSETS_MANIFEST:
				if(!mAssetsState.inProgress) {
					if(mAssetsState.proceedToNext) {
						requestClientMaster();
					}
					else {
						processError();
					}
				}
				break;
			case States.GETTING_CLIENT_MASTER:
				if(!mAssetsState.inProgress) {
					if(mAssetsState.proceedToNext) {
						processDone();
					}
					else {
						processError();
					}
				}
				break;

			case States.STATE_FINISH:
				mAssetsState.currentState = States.STATE_DONE;
				break;
		}
	}
    // 通信が出来ない場合
    public void OnNotConnectionCB()
    {
        // If the network is back, the whole chain restarts from the manifest with the stored build
        // number. If still offline, the flag makes Update raise the popup once more.
        if (BridaFenLogin.IsNetworkReachable())
        {
            RestartCMSProcess();
        }
        else
        {
            okToInitialRetry = true;
        }
    }
    // CMS情報のリトライ
    private void RestartCMSProcess()
    {
        RequestServerData();
    }

	public BridaFenManager.StatusCode ReadingStatus()
	{
		// Before any request the state is STATE_NONE, so this also reports IN_PROGRESS. After a
		// finished run it returns SUCCESS or ERROR_NETWORK.
		if(!mAssetsState.inProgress && mAssetsState.currentState == States.STATE_DONE) {
			return mLastError;
		}
		return BridaFenManager.StatusCode.IN_PROGRESS;
	}

	public void RequestServerData(int version = 0)
	{
        // The reachability check is made only when a version is passed. A call with 0, as from a
        // retry, goes straight to the request.
        if (version != 0)
        {
            mMasterVersion = version;
            if (!BridaFenLogin.IsNetworkReachable())
            {
                Singleton<SimplePopupController>.Instance.ShowMessage(
                    "ERROR",
                    "No Internet Connection.",
                    OnNotConnectionCB,
                    SimplePopupController.PopupPriority.Normal,
                    false);
                okToInitialRetry = true;
                return;
            }
        }
		mAssetsState.currentState	= States.GETTING_MANIFEST;
		mAssetsState.inProgress		= true;
		mAssetsState.proceedToNext	= false;
        
        // The base is the GAME_SERVER_URL environment variable or a fixed fallback, followed by
        // the build folder. For version 12 the manifest is read from
        // <base>files/client/build_12_client/manifest.json.
        mUri = (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://files.cdn.example/") + "files/client/build_VERSION_client/".Replace("VERSION", mMasterVersion.ToString());

		string uri = mUri + BridaFenMasterData.MANIFEST;

		ThreadManager.ThreadManagerObject.RequestAccess(assetsCB2, uri, "WWW2");
	}

	private void requestAssetManifest()
	{
        // Without network the step is held as in progress, so Update waits until a retry
        // restarts the sequence.
        if (!BridaFenLogin.IsNetworkReachable())
        {
            Singleton<SimplePopupController>.Instance.ShowMessage(
                "ERROR",
                "No Internet Connection.",
                OnNotConnectionCB,
                SimplePopupController.PopupPriority.Normal,
                false);

            okToInitialRetry = true;
            mAssetsState.inProgress = true;
            return;
        }
		mAssetsState.currentState	= States.GETTING_ASSETS_MANIFEST;
		mAssetsState.inProgress		= true;
		mAssetsState.proceedToNext	= false;

		string uri = mUri + BridaFenMasterData.ASSETS_MANIFEST;

		ThreadManager.ThreadManagerObject.RequestAccess(assetsCB2, uri, "WWW2");
	}

	private void requestClientMaster()
	{
        // Same offline handling as requestAssetManifest: the state stays GETTING_ASSETS_MANIFEST
        // with inProgress held true until a retry restarts the chain.
        if (!BridaFenLogin.IsNetworkReachable())
        {
            Singleton<SimplePopupController>.Instance.ShowMessage(
                "ERROR",
                "No Internet Connection.",
                OnNotConnectionCB,
                SimplePopupController.PopupPriority.Normal,
                false);

            okToInitialRetry = true;
            mAssetsState.inProgress = true;
            return;
        }
		mAssetsState.currentState	= States.GETTING_CLIENT_MASTER;
		mAssetsState.inProgress		= true;
		mAssetsState.proceedToNext	= false;

		string uri = mUri + BridaFenMasterData.CLIENT_MASTER;

		ThreadManager.ThreadManagerObject.RequestAccess(assetsCB2, uri, "WWW2");
	}

	/// <summary>
	/// Runs from Update on the main thread once the client master text has arrived. mDevidedJsonsD
	/// is replaced on each run, so older entries are dropped from memory.
	/// </summary>
	private void processDone()
	{
		mDevidedJsonsD = new Dictionary<string, string>();
		// The master version returned by the split is stored on BridaFenLogin, and the later
		// version dictionary reads it through BridaFenManager.
		int MasterVersionNo = CyreRia.Utils.DevideToIndividualJsons(mClientMaster, mDevidedJsonsD);
        BridaFenLogin.MasterVersionNo = MasterVersionNo;
		//save all json files to external area
		string streamingAssetsPath = TFUtils.GetStreamingAssetsPath() + Path.DirectorySeparatorChar + BridaFenMasterData.BLUEPRINTS_FOLDER;
		Dictionary<string,int> versionDictionary = new Dictionary<string, int>();
		versionDictionary.Add("version", BridaFenManager.GetInstance().GetMasterVersionNo());
		string version = Json.Serialize(versionDictionary);
		string taiga_version = TFUtils.GetPersistentAssetsPath() + Path.DirectorySeparatorChar + "Version.json";

		// Writes one file per split entry, named after its key. For example, a key Units becomes
		// Blueprints/Units.json under the persistent assets path.
		foreach(KeyValuePair<string,string> jsonPair in mDevidedJsonsD) {
			string path = TFUtils.GetPersistentAssetsPath() + Path.DirectorySeparatorChar + BridaFenMasterData.BLUEPRINTS_FOLDER 
					+ Path.DirectorySeparatorChar + jsonPair.Key + BridaFenMasterData.JSONEXTENTION;
			CyreRia.Utils.SaveFile(path, jsonPair.Value);
		}

		// STATE_FINISH with inProgress false lets Update move to STATE_DONE on the next frame,
		// after which ReadingStatus returns SUCCESS.
		mAssetsState.currentState	= States.STATE_FINISH;

		mAssetsState.inProgress		= false;
		mAssetsState.proceedToNext	= false;

		mLastError					= BridaFenManager.StatusCode.SUCCESS;
	}

	/// <summary>
	/// Any failed step ends the chain like processDone does, but with ERROR_NETWORK. Texts already
	/// downloaded stay in their fields.
	/// </summary>
	private void processError()
	{
		mAssetsState.currentState	= States.STATE_FINISH;

		mAssetsState.inProgress		= false;
		mAssetsState.proceedToNext	= false;

		mLastError					= BridaFenManager.StatusCode.ERROR_NETWORK;
	}

	/// <summary>
	/// A debug flag is a single file named flagName directly under Application.persistentDataPath.
	/// The flag counts as set while that file exists, and this writes value as the file's text.
	/// </summary>
	public void SaveDebugFlag(string flagName, string value)
	{
        string saveFilePath = Application.persistentDataPath + Path.DirectorySeparatorChar + flagName;
        CyreRia.Utils.SaveFile(saveFilePath, value);
	}

	public void ClearDebugFlag(string flagName)
	{
        string saveFilePath = Application.persistentDataPath + Path.DirectorySeparatorChar + flagName;
        CyreRia.Utils.DeleteFile(saveFilePath);
	}

	public bool CheckDebugFlag(string flagName)
	{
        string saveFilePath = Application.persistentDataPath + Path.DirectorySeparatorChar + flagName;
        return CyreRia.Utils.IsExist(saveFilePath);
	}
	public int ReadDebugFlag(string flagName)
	{
        string saveFilePath = Application.persistentDataPath + Path.DirectorySeparatorChar + flagName;
        string value = CyreRia.Utils.ReadToJson(saveFilePath);
		// Convert.ToInt32 turns a null string into 0 and throws FormatException on text that is
		// not an integer.
		return Convert.ToInt32(value);
	}

	public string GetTargetJsonFile(string key)
	{
		string result;
		// Returns null until processDone has run at least once, and also for a key the split did
		// not produce.
		if(mDevidedJsonsD != null && mDevidedJsonsD.TryGetValue(key, out result)){
			return result;
		}

		return null;
	}

	/// <summary>
	/// Accepts a certificate only when the problem code is zero.
	/// </summary>
	public class TrustAllCertificatePolicy : ICertificatePolicy
	{
		public bool CheckValidationResult (ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
		{
			return problem == 0;
		}
	}

	private IEnumerator DoRequest(BridaFenMasterData.AssetsCallback callBack, string uri)
	{
		// Both settings are static on ServicePointManager, so they apply to every later HTTPS
		// request in the process, not just this one. The callback accepts only certificates with
		// no SSL policy errors.
		ServicePointManager.CertificatePolicy = (ICertificatePolicy) new TrustAllCertificatePolicy ();
		ServicePointManager.ServerCertificateValidationCallback = (object obj, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) => {
			return errors == SslPolicyErrors.None;
		};

		WWW	www = new WWW(uri);
		// Waits at most 32 seconds of game time; an unfinished WWW then counts as a network
		// error.
		yield return BridaFenMasterDataObject.StartCoroutine(CheckTimeout (www, 32));

		// A download still unfinished after the wait is judged by CheckWWWResult like any other.
		// On anything but SUCCESS the callback gets an empty string and error true.
		mLastError = BridaFenManager.GetInstance().CheckWWWResult(www);
		if(mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack(www.text, false);
		}
		else {
			callBack(string.Empty, true);
		}
	}
	
	/// <summary>
	/// Polls once per frame against Time.time, which follows the time scale, so a zero time scale
	/// keeps it waiting. It always yields one more frame after the loop ends.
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
