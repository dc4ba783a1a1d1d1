/*
 * Fronts the platform service objects (login, master data, gacha, store, social, gifts, stages,
 * PvP, bonus stages, news, analytics) for the rest of the game as one scene-persistent singleton.
 * Nearly every public method checks mUseBridaFen and forwards to a service object; when the switch
 * is off it returns a fixed default such as SUCCESS, true, 0 or null. Requests that report through
 * the shared BridaFenWebApi result globals park their callback in mFinalCallback. Update calls
 * that callback once on success, or routes the result through an error popup. Gacha, store,
 * balance, ASC, platform-UI and image requests instead set an mIn...Process flag plus their own
 * callback, and Update polls the matching service each frame until it reports done. Successful
 * purchases and closed platform dialogs chain into a balance fetch, so PremiumCoins is updated
 * before the caller's callback runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CyreRia;
using BridaFenDeck = DeNADeck;

/// <summary>
/// Most state lives in instance fields, but the_instance and mThreadManager are static.
/// CanWeUseBridaFen, UseDummyServerData and UseLocalData go through GetInstance(), so they read and
/// write the singleton's fields even when called on another instance.
/// </summary>
public class BridaFenManager : MonoBehaviour 
{
    /// <summary>
    /// Passed to Login: LOGIN_FACEBOOK goes to FBLogin(false) and every other value goes to
    /// BridaFenLogin's Login. GetLoginType answers LOGIN_MOBAGE when the platform switch is off.
    /// </summary>
    public enum LoginType
    {
        LOGIN_NONE = 0,
        LOGIN_MOBAGE,
        LOGIN_FACEBOOK,
        LOGIN_GUEST,
        LOGIN_UPGRADE
    }

    /// <summary>
    /// Update only tells SUCCESS and CANCEL apart. Every other value, IN_PROGRESS included, becomes
    /// ConnectionError there, and CANCEL is only singled out for ASC purchases.
    /// </summary>
    public enum StatusCode
    {
        SUCCESS = 0,
        CANCEL,             // Operation Cancelled
        IN_PROGRESS,        
        ERROR_LOGIN_OFFLINE,// Error with reason of off-line <Internet Connection> may need retry for licensing validation
        ERROR_LOGIN_FAIL,   // Login failed, can't get user id
        ERROR_LOGIN_CANCEL, // Login Cancelled<Maybe already login as Mobage for facebook>
        ERROR_LOGIN_BUSY,   // Status is in Login progress or Log out in progress
        ERROR_NETWORK,      // Connection Error with retry
        ERROR_TRANSACTION_CANCEL,
        ERROR_TRANSACTION_ERROR,
        UNDEFINED, // Add prior to this line
    }

    /// <summary>
    /// One pending image request, held in mQueuedImageFetches until CheckImageFetchQueue starts it.
    /// mUri goes to RequestBinaryFile, and mCallback becomes mImageFetchCallback.
    /// </summary>
    private class QueuedImageFetch
    {
        public BridaFenInterface.BridaFenInterfaceOnCompleteCallback mCallback = null;
        public string mUri = null;
    }

    /// <summary>
    /// A ServerManager.ServerIndex equal to this value tells Awake to take the server from the
    /// saved MasterServerURL flag. SERVERINDEX+1, which is 1, is also the default num that
    /// SaveDebugFlag stores.
    /// </summary>
    public const int     SERVERINDEX    = 0;

    /// <summary>
    /// Entry 0 of mServerList.
    /// </summary>
    private const string POP_URL_ENTRY_DEV  = "https://ap-dev.game-server.example/";

    /// <summary>
    /// Entry 1 of mServerList.
    /// </summary>
    private const string POP_URL_ENTRY_QA   = "https://ap-stage.game-server.example/";

    /// <summary>
    /// Entry 2 of mServerList.
    /// </summary>
    private const string POP_URL_ENTRY_PREPROD = "https://ap-pre-prod.game-server.example/";

    /// <summary>
    /// Entry 3 of mServerList. Update compares ServerURL with it to choose between the
    /// player-facing error text and SimplePopupController.SERVER_ERROR.
    /// </summary>
    private const string POP_URL_ENTRY_PROD = "https://ap-live.game-server.example/";

    /// <summary>
    /// The path holds the same text as KEYWORD_VERSION as one of its segments.
    /// </summary>
    public const string POP_URL_CMS = "https://files.game-cdn.example/files/angrypirates/build_VERSION_client/"; 

    public  const string KEYWORD_VERSION = "VERSION";

    public const string POP_NAME         = "Pirate-Bash-Android";

    public const string POP_CONSUMER_KEY = "YOUR_CONSUMER_KEY";

    public const string POP_CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";

    public const string POP_PLATFORM  = "android";

    /// <summary>
    /// Default for mPoPStoreLink. Awake resets the field to it, and OnNewVersionErrorClicked opens
    /// whatever Pop_Store_Link holds at that moment.
    /// </summary>
    public const string POP_STORE_LINK = "market://details?id=com.example.game.Pirate_Bash_Android";

    public const string POP_TERMOFUSE_URL = "https://app.game-portal.example/terms";

    public const string POP_PRIVACY_URL = "https://app.game-portal.example/privacy";

    public const string POP_SIGNATURE= "HMAC-SHA1";

    public const float  WWW_TIMEOUT_LIMIT = 32.0f;
    
	public const string POP_CONTENT_JSON = "application/json"; // Header string to specify for json api.

    public const string POP_VERSION = "1.0.0";
    
    /// <summary>
    /// The order must stay dev, QA, pre-prod, prod. mServerUrlIndex comes straight from
    /// ServerManager.ServerIndex or from the MasterServerURL flag and indexes this list directly,
    /// so any index outside 0 to 3 makes ServerURL throw.
    /// </summary>
    private static List<string> mServerList = new List<string>()
    {
        POP_URL_ENTRY_DEV,
        POP_URL_ENTRY_QA,
        POP_URL_ENTRY_PREPROD,
        POP_URL_ENTRY_PROD
    };

    /// <summary>
    /// The GAME_SERVER_URL setting when given, else mServerList indexed with the value chosen in
    /// Awake: 0 dev, 1 QA, 2 pre-prod, 3 prod.
    /// </summary>
    public string ServerURL
    {
        // The environment variable is read on every access, so setting it changes the very next
        // ServerURL value, including the production check in Update's error popups.
        get{return System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? mServerList[mServerUrlIndex];}
    }
    
    /// <summary>
    /// Master switch. When it is false, request methods neither store nor call their callback, and
    /// query methods return fixed defaults. The exception is GetCurrentBalanceRequest, which
    /// answers at once with a zero balance.
    /// </summary>
    private bool mUseBridaFen = true;

    /// <summary>
    /// Set by CancelFetchImages and cleared only by the next GetBinaryData. While it is set, Update
    /// still finishes the running fetch and starts the next queued one, but skips its callback.
    /// </summary>
    private bool mCancelCallbacks = false;

    /// <summary>
    /// Chosen once in Awake and used only through ServerURL.
    /// </summary>
    private int mServerUrlIndex;

    /// <summary>
    /// Mirror of DebugFlagsScript's dummy-data switch. Update compares the two each frame and saves
    /// or clears the UseDummyServerData flag when they differ.
    /// </summary>
    private bool mUseDummyData = false;

    /// <summary>
    /// In this class only Awake writes it, to false, and UseLocalData reads it back through the
    /// singleton.
    /// </summary>
    private bool mUseLocalData = false;

    /// <summary>
    /// Set by GachaTransaction or through GachaProcessFlag. While it is true, Update polls
    /// IsGachaSpinEnd each frame, and it clears the flag after handling the result.
    /// </summary>
    private bool mInGachaProcess = false;

    /// <summary>
    /// Set by StoreTransaction or through StoreProcessFlag. Update polls IsStoreTransactionEnd
    /// while it is true.
    /// </summary>
    private bool mInStoreProcess = false;

    /// <summary>
    /// Armed by GetCurrentBalanceRequestC one frame after the request, not by
    /// GetCurrentBalanceRequest itself. Update polls IsGetBalanceEnd while it is set.
    /// </summary>
    private bool mInGetBalanceProcess = false;

    /// <summary>
    /// Set when a community or bank dialog opens. Update treats the dialog as finished once
    /// BridaFenSocial reports its UI no longer visible.
    /// </summary>
    private bool mInDeNAUIProcess = false;

    /// <summary>
    /// Allows only one image request at a time. CheckImageFetchQueue will not start another while
    /// this flag is true.
    /// </summary>
    private bool mInImageFetchProcess = false;

    /// <summary>
    /// Shares IsASCEnd and ASCTransactionResult with the purchase flag below. Update handles the
    /// purchase block first and then the get-items block within the same frame.
    /// </summary>
    private bool mInASCGetItemsProcess = false;

    /// <summary>
    /// Armed one frame after PurchaseASCItemRequest by its coroutine. It is cleared after Update
    /// calls mASCItemPurchaseCallback or chains the call through the balance fetch.
    /// </summary>
    private bool mInASCPurchaseProcess = false;

    /// <summary>
    /// Write-only. While it is true, Update still saves and clears a failed result but shows no
    /// popup, so no button handler runs mFinalCallback or a retry for it.
    /// </summary>
    public bool NoPopup
    {
        set{mNoPopup = value;}
    }

    /// <summary>
    /// Set true when Update meets ServerVersionMismatch or the forced CMS-update debug switch, and
    /// by FacebookUpgrade. Cleared by InitializeC and Login.
    /// </summary>
    public bool WasVersionMismatch
    {
        get{return mInVersionMismatch;}
        set{mInVersionMismatch = value;}
    }

    /// <summary>
    /// First in, first out: GetBinaryData appends, and CheckImageFetchQueue removes index 0.
    /// </summary>
    private List<QueuedImageFetch> mQueuedImageFetches = new List<QueuedImageFetch>();

    /// <summary>
    /// On a failed spin Update calls it directly with ConnectionError. On success it becomes
    /// mDeNAfterBalanceCallback, so it runs only after the balance refresh.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mGachaSpinCallback = null;

    /// <summary>
    /// Used the same way as the gacha callback, but for store purchases. Its result type depends on
    /// mStoreType.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mStoreCallback = null;

    /// <summary>
    /// Taken from the queued entry that is currently running; it is replaced each time
    /// CheckImageFetchQueue starts the next one.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mImageFetchCallback = null;

    /// <summary>
    /// Set by GetCurrentBalanceRequestC, then called by Update with a GetBalanceResult. For chained
    /// purchases it is StandardCurrentBalanceCallback.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mGetBalanceCallback = null;

    /// <summary>
    /// Caller's callback for the community and bank dialogs. It is reached through the balance
    /// chain rather than called directly.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mDeNAUIDoneCallback = null;

    /// <summary>
    /// Receives a FetchASCItemListResult whose mItemList is filled only on success.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mASCGetItemsCallback = null;

    /// <summary>
    /// Receives a TransactionResult with Success (after the balance fetch), UserCancelled or
    /// ConnectionError.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mASCItemPurchaseCallback = null;

    /// <summary>
    /// Run by StandardCurrentBalanceCallback after a successful balance fetch, and given mResultObj
    /// rather than the balance. Update points it at the gacha, ASC, store or dialog callback before
    /// chaining, AfterBalanceCallback lets callers set it, and nothing clears it after use.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mDeNAfterBalanceCallback = null;

    /// <summary>
    /// Update reads 4 as a coin purchase; any other value takes the ship-purchase path.
    /// </summary>
    private int mStoreType = 0;

    /// <summary>
    /// The result prepared before a balance fetch and handed to mDeNAfterBalanceCallback once the
    /// fetch succeeds. The next GetCurrentBalanceRequest with the platform on overwrites it.
    /// </summary>
    private object mResultObj = null;

    private string mPoPStoreLink = POP_STORE_LINK;

    public string Pop_Store_Link
    {
        get{return mPoPStoreLink;}
        set{mPoPStoreLink = value;}
    }

    public int StoreType
    {
        get{return mStoreType;}
        set{mStoreType = value;}
    }

    public bool GachaProcessFlag
    {
        get{return mInGachaProcess;}
        set{mInGachaProcess = value;}
    }

    public bool StoreProcessFlag
    {
        get{return mInStoreProcess;}
        set{mInStoreProcess = value;}
    }

    /// <summary>
    /// Lets a caller decide what runs after the next successful StandardCurrentBalanceCallback.
    /// Update overwrites it whenever it chains a purchase or dialog.
    /// </summary>
    public BridaFenInterface.BridaFenInterfaceOnCompleteCallback AfterBalanceCallback
    {
        get{return mDeNAfterBalanceCallback;}
        set{mDeNAfterBalanceCallback = value;}
    }

    /// <summary>
    /// Because it goes through GetInstance, this reads and writes the singleton's switch. The
    /// request methods below check the mUseBridaFen of the instance they are called on.
    /// </summary>
    public bool CanWeUseBridaFen
    {
        get{return GetInstance().mUseBridaFen;}
        set{GetInstance().mUseBridaFen = value;}
    }

    public bool UseDummyServerData
    {
        get{return GetInstance().mUseDummyData;}
    }

    public bool UseLocalData
    {
        get{return GetInstance().mUseLocalData;}
    }

    private bool mInVersionMismatch = false;

    private bool mNoPopup            = false;

    /// <summary>
    /// A plain stored flag that CHeckBridaFenDialog reports only when the platform is on. No code
    /// in this class sets it.
    /// </summary>
    public bool BridaFenDialogVisibility
    {
        get{return mBridaFenDialogVisible;}
        set{mBridaFenDialogVisible = value;}
    }

    public ThreadManager AccessThread
    {
        get{return mThreadManager;}
    }

    /// <summary>
    /// Until this is set true, Update leaves any result sitting in the BridaFenWebApi globals
    /// untouched rather than handling or clearing it.
    /// </summary>
    public bool ReadyToCheckErrors
    {
        set{mReadyToCheckErrors = value;}
    }
    
    /// <summary>
    /// One slot shared by every request that reports through BridaFenWebApi's globals. A new
    /// request overwrites any earlier pending callback, and both Update and OnErrorFailQuitClicked
    /// clear it just before calling it.
    /// </summary>
    private BridaFenInterface.BridaFenInterfaceOnCompleteCallback mFinalCallback = null;

    /// <summary>
    /// Lets only one analytics coroutine be pending at a time. Events reported while it is set are
    /// dropped, not queued.
    /// </summary>
    private bool mInAnalyticsSaving = false;

    private bool mBridaFenDialogVisible = false;

    private static ThreadManager mThreadManager = null;

    private bool mReadyToCheckErrors = false; 

    /// <summary>
    /// Cached by GetInstance. Nothing in this class clears it, but Unity's overloaded null check
    /// treats a destroyed component as null, so the lookup runs again.
    /// </summary>
    private static BridaFenManager the_instance = null;
    
    /// <summary>
    /// Lazy singleton. It reuses any instance in the scene, otherwise (in play mode only) it
    /// instantiates the "BridaFenManager" prefab from Resources, and falls back to an empty
    /// GameObject with the component added. Outside play mode it may return null.
    /// </summary>
    public static BridaFenManager GetInstance()
    {
        if (the_instance == null)
        {
            // FindObjectOfType is used only while the cached reference is null, and it finds any
            // active instance in the loaded scenes.
            the_instance = FindObjectOfType(typeof (BridaFenManager)) as BridaFenManager;
        }
        
        if(Application.isPlaying)
        {
            // Prepopulate GameObject
            if(!the_instance)
            {
                // Resources.Load returns the prefab asset itself. It has to be instantiated before
                // use, and DontDestroyOnLoad is applied to the copy.
                GameObject gameObject = Resources.Load("BridaFenManager") as GameObject;
                
                if(gameObject != null)
                {
                    gameObject = GameObject.Instantiate(gameObject) as GameObject;
                    
                    if(gameObject != null)
                    {
                        the_instance = gameObject.GetComponent( typeof(BridaFenManager) ) as BridaFenManager;
                        
                        // A prefab without the component is destroyed and the reference cleared,
                        // so the empty-object fallback below builds the manager instead.
                        if(!the_instance)
                        {
                            GameObject.Destroy(gameObject);
                            gameObject = null;
                        }
                    }
                }
                
                // Reached when the prefab is missing from Resources or lacked the component.
                if(!gameObject)
                {
                    gameObject = new GameObject();
                    
                    if(gameObject)
                    {
                        the_instance = gameObject.AddComponent( typeof(BridaFenManager) ) as BridaFenManager;
                    }
                }
                
                if(gameObject)
                {
                    gameObject.transform.position = new Vector3(999999.0f,999999.0f,999999.0f);
                    
                    gameObject.name = "AutomaticallyCreatedGame";
                    
                    // Keeps the manager, its pending callbacks and its polling flags alive across
                    // scene loads. An instance found in the scene never reaches this line, because
                    // this block runs only when nothing was found.
                    DontDestroyOnLoad(gameObject);
                }
            }
        }
                
        return the_instance;
    }

        
//// Monobehaviour methods
//////////////////////

    void Awake()
    {
        mUseDummyData = false;

        mUseLocalData = false;

        mInGachaProcess = false;

        mInAnalyticsSaving = false;

        mPoPStoreLink = POP_STORE_LINK;

        mCancelCallbacks = false;

        // A ServerIndex equal to SERVERINDEX (0) defers to the saved MasterServerURL flag, and any
        // other value is used directly. For example, ServerIndex 2 selects the pre-prod entry,
        // while ServerIndex 0 with a saved flag of 3 selects prod.
        int master_option = ServerManager.ServerIndex;

        if(master_option == SERVERINDEX)
        {
            mServerUrlIndex = ReadDebugFlag("MasterServerURL");
        }
        else
        {
            mServerUrlIndex = master_option;
        }
    }

    // Use this for initialization
    void Start ()
    {
        LocalNotificationManager.LocalNotificationManagerObject.Active = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Log entries are handed over from BridaFenWebApi through gLogInfo, which holds one entry.
        // mRequest marks it as waiting and is cleared under gLogSyncObj after the entry has been
        // passed to KeepToLog.
        if(BridaFenWebApi.gLogInfo!=null)
        {
            lock(BridaFenWebApi.gLogSyncObj)
            {
                if(BridaFenWebApi.gLogInfo.mRequest)
                {
                    BridaFenInterface.KeepToLog(BridaFenWebApi.gLogInfo.mCaller,BridaFenWebApi.gLogInfo.mJson,BridaFenWebApi.gLogInfo.mType);
                    BridaFenWebApi.gLogInfo.mRequest=false;
                }
            }
        }

        // Results come in through the shared BridaFenWebApi globals, so they are read under
        // gResultObj's lock. Uninitialized means nothing is pending, and nothing is handled until
        // ReadyToCheckErrors has been set.
        lock(BridaFenWebApi.gResultObj)
        {
            if(mReadyToCheckErrors && BridaFenWebApi.gResultCode != BridaFenInterface.ServerResultCode.Uninitialized)
            {
                // A debug switch that fakes a version mismatch. It fires once, since it is cleared
                // here, and it takes priority over the real result code, which is then discarded
                // without a callback.
                if(DebugFlagsScript.GetInstance()._ServerSwitch_ForceCMSVersionUpdateError)
                {
                    DebugFlagsScript.GetInstance()._ServerSwitch_ForceCMSVersionUpdateError = false;
                    LoadIconController.Hide();
                    WasVersionMismatch = true;
                    Singleton<SimplePopupController>.Instance.ShowMessage("Game Updated", "The game server has been updated. Returning to the home screen.", OnErrorFailConfirmed,
                        SimplePopupController.PopupPriority.ServerError);
                }
                else if(BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.Success)
                {
                    // Three success result types get their side effects applied before the
                    // caller's callback: the store list, the gacha list, or the last attack time,
                    // which is saved. Any other result type goes straight to the callback.
                    if(BridaFenWebApi.gResultData is BridaFenInterface.FetchStoreListResult)
                    {
                        BridaFenInterface.FetchStoreListResult result = BridaFenWebApi.gResultData as BridaFenInterface.FetchStoreListResult;
                        BridaFenInterface.SetStoreList(result.mStoreList);
                    }
                    else if(BridaFenWebApi.gResultData is BridaFenInterface.FetchGachaListResult)
                    {
                        BridaFenInterface.FetchGachaListResult result = BridaFenWebApi.gResultData as BridaFenInterface.FetchGachaListResult;
                        BridaFenInterface.SetGachaList(result.mGachaList);
                    }
                    else if(BridaFenWebApi.gResultData is BridaFenInterface.FetchMyDuelHistoryResult)
                    {
                        BridaFenInterface.FetchMyDuelHistoryResult result = BridaFenWebApi.gResultData as BridaFenInterface.FetchMyDuelHistoryResult;
                        PlayerInfoScript.GetInstance().SaveData.LastTimeAttackChecked = result.mLastAttackCheckedTime;
                        PlayerInfoScript.GetInstance().Save();
                    }
                    
                    if(mFinalCallback != null)
                    {
                        // The slot is copied and cleared before the call, so a callback that
                        // starts a new request can set mFinalCallback again without this code
                        // wiping it.
                        BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback = mFinalCallback;
                        mFinalCallback = null;
                        callback(BridaFenWebApi.gResultData);
                    }
                }
                else
                {
                    // Kept so that OnErrorFailQuitClicked can still hand the failed result to
                    // mFinalCallback after the globals are reset below.
                    BridaFenWebApi.gResultDataSave = BridaFenWebApi.gResultData;
                    
                    LoadIconController.Hide();

                    if(!mNoPopup)
                    {
                        // Popup by code: NewPatchToDownload sends the player to the store,
                        // ServerVersionMismatch goes home, and UnrecoverableError retries.
                        // DontGoBack and MaintenanceMode hand the saved result to the callback.
                        // BonusStageNotAvailable only informs and leaves mFinalCallback pending.
                        // Any other code offers Retry or Quit.
                        if(BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.NewPatchToDownload)
                        {
                            Singleton<SimplePopupController>.Instance.ShowMessage("Game Updated", "A new version of the game is available. Please download the new version and restart the game.", OnNewVersionErrorClicked,
                                SimplePopupController.PopupPriority.ServerError);
                        }
                        else if(BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.ServerVersionMismatch)
                        {
                            WasVersionMismatch = true;

                            Singleton<SimplePopupController>.Instance.ShowMessage("Game Updated", "The game server has been updated. Returning to the home screen.", OnErrorFailConfirmed,
                                SimplePopupController.PopupPriority.ServerError);
                        }
                        else if(BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.UnrecoverableError)
                        {
                            Singleton<SimplePopupController>.Instance.ShowMessage("Fatal Error", "The account has been used in another device.", OnUnrecoverableErrorClicked,
                                SimplePopupController.PopupPriority.ServerError);

                        }
                        else if(BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.DontGoBack)
                        {
                            // Any ServerURL other than the production entry, including an address
                            // from GAME_SERVER_URL, shows SimplePopupController.SERVER_ERROR
                            // instead of the player-facing text.
                            string msg = ServerURL != POP_URL_ENTRY_PROD ? SimplePopupController.SERVER_ERROR : "A server error has occurred. Please ensure that your device has a stable network connection.";

                            Singleton<SimplePopupController>.Instance.ShowMessage("Server Error", msg,
                                OnErrorFailQuitClicked);
                        }
                        else if (BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.MaintenanceMode)
                        {
                            Singleton<SimplePopupController>.Instance.ShowMessage("Under Mainenance", "Service is under maintenance mode.  Please retry in later.",
                                OnErrorFailQuitClicked);
                        }
                        else if(BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.BonusStageNotAvailable)
                        {
                            Singleton<SimplePopupController>.Instance.ShowMessage("Error", "The bonus stage is not available.");
                        }
                        else
                        {
                            string msg = ServerURL != POP_URL_ENTRY_PROD ? SimplePopupController.SERVER_ERROR : "A server error has occurred. Please ensure that your device has a stable network connection.";

                            Singleton<SimplePopupController>.Instance.ShowPrompt("Server Error", msg, OnErrorRetryClicked, OnErrorFailClicked, "Retry", "Quit",
                                SimplePopupController.PopupPriority.ServerError);
                        }
                    }
                }
                
                // Reset after every handled result, success or failure, so the same result is
                // never handled twice. Handling resumes only when BridaFenWebApi sets gResultCode
                // to something other than Uninitialized.
                BridaFenWebApi.gResultCode = BridaFenInterface.ServerResultCode.Uninitialized;
                BridaFenWebApi.gResultData = null;
                BridaFenWebApi.gErrorMsg   = string.Empty;
            }
        }
        
        if(DebugFlagsScript.GetInstance() != null)
        {
            // Edge-triggered: flag storage is written only on the frame the debug switch and
            // mUseDummyData disagree. For example, when the switch turns on, SaveDebugFlag stores
            // UseDummyServerData with the default value 1 and mUseDummyData becomes true; when it
            // turns off, the flag is cleared.
            if(DebugFlagsScript.GetInstance()._ServerSwitch_UseDummyServerData && mUseDummyData != DebugFlagsScript.GetInstance()._ServerSwitch_UseDummyServerData)
            {
                SaveDebugFlag("UseDummyServerData");
                mUseDummyData = DebugFlagsScript.GetInstance()._ServerSwitch_UseDummyServerData;
            }
            else if(!DebugFlagsScript.GetInstance()._ServerSwitch_UseDummyServerData && mUseDummyData != DebugFlagsScript.GetInstance()._ServerSwitch_UseDummyServerData)
            {
                ClearDebugFlag("UseDummyServerData");
                mUseDummyData = DebugFlagsScript.GetInstance()._ServerSwitch_UseDummyServerData;
            }
        }
        
        if(mInImageFetchProcess && IsImageFetchProcessEnd())
        {
            mInImageFetchProcess = false;
            
            // The result always reports Success with whatever BridaFenNews currently holds in
            // mBinaryData, so callers must check the data itself.
            BridaFenInterface.BridaFenBinaryResult foo = new BridaFenInterface.BridaFenBinaryResult();
            foo.mResult     = BridaFenInterface.ServerResultCode.Success;
            foo.mBinarydata = BridaFenNews.BridaFenNewsObject.mBinaryData;

            if(!mCancelCallbacks)
            {
                mImageFetchCallback(foo);
            }

            // Starts the next queued URL within the same frame, after the previous callback has
            // run.
            CheckImageFetchQueue();
        }
        
        // On success the spin text is parsed now but delivered only after the balance fetch,
        // through mDeNAfterBalanceCallback. On failure the caller gets ConnectionError at once and
        // no balance is fetched. GachaTransaction also put the same callback in mFinalCallback, so
        // it can also be reached through the shared result path.
        if(mInGachaProcess && IsGachaSpinEnd())
        {
            BridaFenManager.StatusCode gachaStatus = GachaTransactionResult();

            if(gachaStatus == BridaFenManager.StatusCode.SUCCESS)
            {   
                BridaFenInterface.GachaSpinResult foo = BridaFenInterfaceUtil.ProcessSpinResult(GetSpinResult());
                mDeNAfterBalanceCallback = mGachaSpinCallback;
                GetCurrentBalanceRequest(StandardCurrentBalanceCallback, foo);
            }
            else
            {
                BridaFenInterface.GachaSpinResult foo = new BridaFenInterface.GachaSpinResult();
                foo.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
                mGachaSpinCallback(foo);
            }

            mInGachaProcess = false;
        }
        
        // Three outcomes: SUCCESS chains a Success TransactionResult through the balance fetch,
        // CANCEL reports UserCancelled at once, and anything else reports ConnectionError at once.
        if(mInASCPurchaseProcess && IsASCEnd())
        {
            BridaFenManager.StatusCode statusCode = ASCTransactionResult();
            
            if(statusCode == BridaFenManager.StatusCode.SUCCESS)
            {   
                BridaFenInterface.TransactionResult foo = new BridaFenInterface.TransactionResult();
                foo.mResult = BridaFenInterface.ServerResultCode.Success;
                mDeNAfterBalanceCallback = mASCItemPurchaseCallback;
                GetCurrentBalanceRequest(StandardCurrentBalanceCallback, foo);
            }
            else if(statusCode == BridaFenManager.StatusCode.CANCEL)
            {
                BridaFenInterface.TransactionResult foo = new BridaFenInterface.TransactionResult();
                foo.mResult = BridaFenInterface.ServerResultCode.UserCancelled;
                mASCItemPurchaseCallback(foo);
            }
            else
            {
                BridaFenInterface.TransactionResult foo = new BridaFenInterface.TransactionResult();
                foo.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
                mASCItemPurchaseCallback(foo);
            }

            mInASCPurchaseProcess = false;
        }
        
        // Runs after the purchase block, against the same IsASCEnd and ASCTransactionResult. On
        // failure mItemList is left unset.
        if(mInASCGetItemsProcess && IsASCEnd())
        {
            BridaFenInterface.FetchASCItemListResult result = new BridaFenInterface.FetchASCItemListResult();
            
            BridaFenManager.StatusCode statusCode = ASCTransactionResult();
            
            if(statusCode == BridaFenManager.StatusCode.SUCCESS)
            {   
                result.mResult   = BridaFenInterface.ServerResultCode.Success;
                result.mItemList = GetASCItems();
            }
            else
            {   
                result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
            }
            
            mASCGetItemsCallback(result);

            mInASCGetItemsProcess = false;
        }
        
        if(mInStoreProcess && IsStoreTransactionEnd())
        {
            BridaFenManager.StatusCode storeStatus = StoreTransactionResult();

            // A mStoreType of 4 produces a plain TransactionResult, while any other type parses
            // PurchaseResult into a PurchaseShipResult. For example, StoreTransaction(cb, 4, id,
            // 1) ends with cb getting a Success TransactionResult after PremiumCoins is refreshed.
            // Both failure paths report ConnectionError without a balance fetch.
            if(mStoreType == 4) // Coin purchase
            {
                if(storeStatus == BridaFenManager.StatusCode.SUCCESS)
                {   
                    BridaFenInterface.TransactionResult foo = new BridaFenInterface.TransactionResult();
                    foo.mResult = BridaFenInterface.ServerResultCode.Success;
                    mDeNAfterBalanceCallback = mStoreCallback;
                    GetCurrentBalanceRequest(StandardCurrentBalanceCallback, foo);
                }
                else
                {
                    BridaFenInterface.TransactionResult foo = new BridaFenInterface.TransactionResult();
                    foo.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
                    mStoreCallback(foo);
                }
            }
            else
            {
                if(storeStatus == BridaFenManager.StatusCode.SUCCESS)
                {   
                    BridaFenInterface.PurchaseShipResult foo = BridaFenInterfaceUtil.ProcessShipTransactionResult(GetTransactionResult());
                    mDeNAfterBalanceCallback = mStoreCallback;
                    GetCurrentBalanceRequest(StandardCurrentBalanceCallback, foo);
                }
                else
                {
                    BridaFenInterface.PurchaseShipResult foo = new BridaFenInterface.PurchaseShipResult();
                    foo.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
                    mStoreCallback(foo);
                }
            }

            mInStoreProcess = false;
        }
        
        // On failure mGetBalanceCallback gets ConnectionError. When that callback is
        // StandardCurrentBalanceCallback it acts only on Success, so the chained caller callback
        // does not run in that case.
        if(mInGetBalanceProcess && IsGetBalanceEnd())
        {
            BridaFenManager.StatusCode getBalanceStatus = GetBalanceResultStatus();

            if(getBalanceStatus == BridaFenManager.StatusCode.SUCCESS)
            {   
                BridaFenInterface.GetBalanceResult foo = new BridaFenInterface.GetBalanceResult();
                foo.mBalance = GetBalance();
                foo.mResult  = BridaFenInterface.ServerResultCode.Success;
                mGetBalanceCallback(foo);
            }
            else
            {
                BridaFenInterface.GetBalanceResult foo = new BridaFenInterface.GetBalanceResult();
                foo.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
                mGetBalanceCallback(foo);
            }

            mInGetBalanceProcess = false;
        }
        
        // Done means the platform UI is no longer visible. The result is always Success, and the
        // balance is refreshed before mDeNAUIDoneCallback receives it.
        if(mInDeNAUIProcess && IsDeNAUIEnd())
        {
            BridaFenInterface.DeNAUIDialogResult foo = new BridaFenInterface.DeNAUIDialogResult();
            foo.mResult  = BridaFenInterface.ServerResultCode.Success;
            mDeNAfterBalanceCallback = mDeNAUIDoneCallback;
            GetCurrentBalanceRequest(StandardCurrentBalanceCallback, foo);

            mInDeNAUIProcess = false;
        }
    }

    /// <summary>
    /// Resends through BridaFenWebApi. mFinalCallback was not cleared on failure, so the new result
    /// lands in the globals and Update handles it with the same callback.
    /// </summary>
    private void OnErrorRetryClicked()
    {
        LoadIconController.Show();
        BridaFenWebApi.RetryResponseSimple();
    }

    /// <summary>
    /// During Battle a second prompt asks for confirmation; choosing Retry there goes back to
    /// OnErrorRetryClicked.
    /// </summary>
    private void OnErrorFailClicked()
    {
        if(Singleton<SceneFlowManager>.Instance.CurrentScene == SceneFlowManager.Scene.Battle)
        {
            Singleton<SimplePopupController>.Instance.ShowPrompt("Server Error", "Are you sure you want to quit? You will lose your progress in the current battle.",
                OnErrorRetryClicked, OnErrorFailConfirmed, "Retry", "Quit", SimplePopupController.PopupPriority.ServerError);
        }
        else
        {
            OnErrorFailConfirmed();
        }
    }

    /// <summary>
    /// Hands the saved failed result to the pending callback instead of retrying or leaving, so
    /// that callback has to inspect the result code itself.
    /// </summary>
    private void OnErrorFailQuitClicked()
    {
        if(mFinalCallback != null)
        {
            BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback = mFinalCallback;
            mFinalCallback = null;
            callback(BridaFenWebApi.gResultDataSave);
        }
    }

    private void OnErrorFailConfirmed()
    {
        Singleton<SceneFlowManager>.Instance.ReturnToHomeScreen();
    }
    
    /// <summary>
    /// Takes the same action as OnErrorRetryClicked: show the load icon and resend the request.
    /// </summary>
    private void OnUnrecoverableErrorClicked()
    {
        LoadIconController.Show();
        BridaFenWebApi.RetryResponseSimple();
    }

    /// <summary>
    /// Shows the same popup again with itself as the handler, so every tap opens the store link and
    /// brings the message back.
    /// </summary>
    private void OnNewVersionErrorClicked()
    {
        Singleton<SimplePopupController>.Instance.ShowMessage("Game Updated", "A new version of the game is available. Please download the new version and restart the game.", OnNewVersionErrorClicked,
            SimplePopupController.PopupPriority.ServerError);
        Application.OpenURL(mPoPStoreLink);
    }

    public void ConfirmLoginError()
    {
        BridaFenLogin.BridaFenLoginObject.ConfirmLoginError();
    }

    /// <summary>
    /// With the platform off this answers true without checking anything. TestInternetConnection
    /// checks Unity's reachability instead.
    /// </summary>
    public bool IsOnline()
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.IsNetworkReachable();
        }

        return true;
    }

    public void OkToInitialRetry()
    {
        BridaFenLogin.BridaFenLoginObject.OkToInitialRetry();
    }

    /// <summary>
    /// The re-establish queries all forward to BridaFenLogin. With the platform off they answer as
    /// if no reconnect is needed: CanCheckReEstablish gives true and the rest give false.
    /// </summary>
    public bool IsReEstablished()
    {           
        if (mUseBridaFen)
            return BridaFenLogin.BridaFenLoginObject.ReEstablished();

        return false;
    }

    public bool CanCheckReEstablish()
    {
        if (mUseBridaFen)
            return BridaFenLogin.BridaFenLoginObject.CanCheckReEstablish();

        return true;
    }

    public bool CanNotReEstablished()
    {
        if (mUseBridaFen)
            return BridaFenLogin.BridaFenLoginObject.CanNotReEstablished();

        return false;
    }

    public bool IsReEstablishing()
    {           
        if (mUseBridaFen)
            return BridaFenLogin.BridaFenLoginObject.ReEstablishing();

        return false;
    }

    public bool IsFBLoginCanceledByPause()
    {
        if (mUseBridaFen)
            return BridaFenLogin.BridaFenLoginObject.FBLoginCanceledByPause;

        return false;
    }

    /// <summary>
    /// True while a reconnect is running or after it has succeeded. It is always false with the
    /// platform off.
    /// </summary>
    public bool DoingReconnect()
    {
        return (IsReEstablished() || IsReEstablishing());
    }

    public bool DoingLogout()
    {           
        if(mUseBridaFen)
            return BridaFenLogin.BridaFenLoginObject.DoingLogout();

        return false;
    }

    /// <summary>
    /// Answers true with the platform off, so a logout counts as successful.
    /// </summary>
    public bool LogoutSuccess()
    {           
        if(mUseBridaFen)
            return BridaFenLogin.BridaFenLoginObject.LogoutSuccess();

        return true;
    }

    /// <summary>
    /// With the platform off, the callback is never called.
    /// </summary>
    public void Initialize(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {
            StartCoroutine(InitializeC(callback));
        }
    }

    /// <summary>
    /// Waits one frame before starting the login object. The callback gets a fixed text message
    /// rather than a status; the outcome comes from CheckInitializeStatus.
    /// </summary>
    public IEnumerator InitializeC(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        yield return null;

        BridaFenLogin.BridaFenLoginObject.StartBridaFen();
        WasVersionMismatch = false;

        callback("H: Exit from Initialize Coroutine.");
    }

    public BridaFenManager.StatusCode CheckInitializeStatus()
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.InitializeStatus();
        }

        return BridaFenManager.StatusCode.SUCCESS;
    }

    public bool CheckUserDataLoadStatus()
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.IsGettingUserstatusDone();
        }

        return true;
    }

    /// <summary>
    /// The value is stored as its decimal string, and num defaults to 1. Update uses that default
    /// to mark UseDummyServerData as on.
    /// </summary>
    public void SaveDebugFlag(string flag, int num = SERVERINDEX+1) 
    {
        BridaFenMasterData.BridaFenMasterDataObject.SaveDebugFlag(flag, System.Convert.ToString(num));
    }

    public void ClearDebugFlag(string flag) 
    {
        BridaFenMasterData.BridaFenMasterDataObject.ClearDebugFlag(flag);
    }

    public bool CheckDebugFlag(string flag) 
    {
        return BridaFenMasterData.BridaFenMasterDataObject.CheckDebugFlag(flag);
    }

    public int ReadDebugFlag(string flag) 
    {
        return BridaFenMasterData.BridaFenMasterDataObject.ReadDebugFlag(flag);
    }

    /// <summary>
    /// Copies saved flags into DebugFlagsScript, the reverse of Update's sync. Afterwards Update
    /// sees the switch differ from mUseDummyData, brings the field in line and rewrites the same
    /// flag.
    /// </summary>
    public void CheckDebugFlags()
    {
        DebugFlagsScript.GetInstance()._ServerSwitch_UseDummyServerData = CheckDebugFlag("UseDummyServerData");
        DebugFlagsScript.GetInstance()._Online_Server                   = ReadDebugFlag("MasterServerURL");

    }

    /// <summary>
    /// Facebook goes through FBLogin(false), while FacebookUpgrade uses FBLogin(true).
    /// WasVersionMismatch is cleared before either call.
    /// </summary>
    public void Login(LoginType type)
    {
        if (mUseBridaFen)
        {
            WasVersionMismatch = false;
            
            if(type == LoginType.LOGIN_FACEBOOK)
            {
                BridaFenLogin.BridaFenLoginObject.FBLogin(false);
            }
            else
            {
                BridaFenLogin.BridaFenLoginObject.Login(type);
            }
        }
    }

    /// <summary>
    /// Sets WasVersionMismatch to true, where Login clears it.
    /// </summary>
    public void FacebookUpgrade()
    {
        if (mUseBridaFen)
        {
            WasVersionMismatch = true;
            BridaFenLogin.BridaFenLoginObject.FBLogin(true);
        }
    }
    
    /// <summary>
    /// Maps checkLogin's result to SUCCESS or IN_PROGRESS, so it never returns an error code.
    /// </summary>
    public BridaFenManager.StatusCode checkLoginReconnect()
    {
        if (mUseBridaFen)
        {
            if(BridaFenLogin.BridaFenLoginObject.checkLogin())
            {
                return BridaFenManager.StatusCode.SUCCESS;
            }
            else
            {
                return BridaFenManager.StatusCode.IN_PROGRESS;
            }
        }

        return BridaFenManager.StatusCode.SUCCESS;
    }

    public void SetLogout() 
    {
        if (mUseBridaFen)
        {
            BridaFenLogin.BridaFenLoginObject.SetLogout();
        }
    }

    public void Logout() 
    {
        if (mUseBridaFen)
        {
            BridaFenLogin.BridaFenLoginObject.Logout();
        }
    }

    public bool IsLogin() 
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.checkLogin();
        }

        return true;
    }

    public BridaFenManager.LoginType GetLoginType() 
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.CurrentLoginType;
        }

        return BridaFenManager.LoginType.LOGIN_MOBAGE;
    }
    
    public BridaFenManager.StatusCode CheckLoginCompleteStatus() 
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.AuthCompleted(); 
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }
    
    /// <summary>
    /// This method and the two upgrade checks call BridaFenLogin without checking mUseBridaFen.
    /// </summary>
    public BridaFenManager.StatusCode CheckLoginError() 
    {
        return BridaFenLogin.BridaFenLoginObject.LoginStatus();
    }
    
    public bool CheckUpgrade() 
    {
        return BridaFenLogin.BridaFenLoginObject.checkUpgraded();
    }

    public bool CheckUpgradeError() 
    {
        return BridaFenLogin.BridaFenLoginObject.checkUpgradeError();
    }

    public int GetMasterVersionNo() 
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.MasterVersionNo;
        }
        
        return 0;
    }

    public void FetchFullUserData()
    {
        if(mUseBridaFen)
        {
            BridaFenLogin.BridaFenLoginObject.RequestGamerStatus();
        }
    }

    public string GetUserData()
    {
        if(mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.UserData;
        }

        return string.Empty;
    }

    /// <summary>
    /// Opens the page only when the device is reachable; otherwise TestInternetConnection shows the
    /// no-connection alert.
    /// </summary>
    public void OpenTermOfUse()
    {
        if(TestInternetConnection())
        {
            CyreRia.Utils.OpenURL(POP_TERMOFUSE_URL);
        }
    }

    public void OpenPrivacyPlicy()
    {
        if(TestInternetConnection())
        {
            CyreRia.Utils.OpenURL(POP_PRIVACY_URL);
        }
    }

    /// <summary>
    /// Only carrier data and local-area reachability count. NotReachable returns false and shows
    /// the alert unless displayWarning is false.
    /// </summary>
    public bool TestInternetConnection(bool displayWarning = true) 
    {           
        bool isconnected = false;

        isconnected = (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork);

        if(!isconnected)
        {
            if(displayWarning)
            {
                showInternetAlert();
            }

            return false;
        }

        return true;
    }


    private void showInternetAlert()
    {
        Singleton<SimplePopupController>.Instance.ShowMessage("ERROR", "No Internet Connection.");
    }


    public System.Net.CookieCollection GetCookie() 
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.Cookie;
        }
        
        return null;
    }

    public string GetParams() 
    {
        if (mUseBridaFen)
        {
            return BridaFenLogin.BridaFenLoginObject.CommonWebApiPrameter;
        }
        
        return null;
    }

    /// <summary>
    /// This is always the same as mUseBridaFen, so with the platform on the master data is
    /// requested every time.
    /// </summary>
    public bool NeedToUpdateCache() 
    {
        if (mUseBridaFen)
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// The request goes out whenever the platform is on, and versionNo is passed through unchanged.
    /// CheckMasterDataStatus reports progress, and GetJson reads the data once it has loaded.
    /// </summary>
    public void CheckMasterData(int versionNo) 
    {
        if (mUseBridaFen && NeedToUpdateCache())
        {
            BridaFenMasterData.BridaFenMasterDataObject.RequestServerData(versionNo);
        }
    }
    
    public BridaFenManager.StatusCode CheckMasterDataStatus() 
    {
        if (mUseBridaFen)
        {
            if (NeedToUpdateCache())
            {
                return BridaFenMasterData.BridaFenMasterDataObject.ReadingStatus();
            }
            
            return BridaFenManager.StatusCode.SUCCESS;
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }
    
    public string GetJson(string key) 
    {
        if (mUseBridaFen)
        {
            return BridaFenMasterData.BridaFenMasterDataObject.GetTargetJsonFile(key);
        }
        
        return null;
    }

    /// <summary>
    /// The pattern most request methods below follow: store the callback in mFinalCallback and send
    /// the service request. Update calls the callback when BridaFenWebApi posts a success;
    /// otherwise the error popups take over.
    /// </summary>
    public void SaveTutorialProgress(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {
            mFinalCallback = callback;
            BridaFenTutorial.BridaFenTutorialObject.RequestSaveTutorial();
        }
    }

    public void GachaList(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {
            mFinalCallback = callback;
            DeNAGacha.DeNAGachaObject.RequestGachaList();
        }
    }

    /// <summary>
    /// Sets both mGachaSpinCallback, for Update's polling path, and mFinalCallback, for the shared
    /// result path, to the same callback.
    /// </summary>
    public void GachaTransaction(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int id, int count)
    {
        if (mUseBridaFen)
        {   
            mGachaSpinCallback = callback;
            mInGachaProcess = true;
            mFinalCallback = callback;
            DeNAGacha.DeNAGachaObject.CreateTransaction(id, count);
        }
    }

    public bool IsGachaSpinEnd() 
    {
        if (mUseBridaFen)
        {
            return DeNAGacha.DeNAGachaObject.IsResultReady();
        }
        
        return true;
    }

    public BridaFenManager.StatusCode GachaTransactionResult() 
    {
        if (mUseBridaFen)
        {
            return DeNAGacha.DeNAGachaObject.GachaTransactionStatus;
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }

    public string GetSpinResult() 
    {
        if (mUseBridaFen)
        {
            return DeNAGacha.DeNAGachaObject.SpinResult;
        }
        
        return null;
    }

    /// <summary>
    /// Unlike GachaTransaction, this sets no polling flag, so only the shared result path reports
    /// back and no balance refresh follows.
    /// </summary>
    public void GachaNonCostSpin(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int id, int count)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            DeNAGacha.DeNAGachaObject.NonCostSpin(id, count);
        }
    }

    /// <summary>
    /// With the platform off the callback runs at once with balance 0 and Success, and resultObj is
    /// not stored. With it on, resultObj waits in mResultObj for mDeNAfterBalanceCallback.
    /// </summary>
    public void GetCurrentBalanceRequest(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, object resultObj = null)
    {
        if(mUseBridaFen)
        {
            mResultObj = resultObj;
            StartCoroutine(GetCurrentBalanceRequestC(callback));
        }
        else
        {
            BridaFenInterface.GetBalanceResult foo = new BridaFenInterface.GetBalanceResult();
            foo.mBalance = 0;
            foo.mResult  = BridaFenInterface.ServerResultCode.Success;
            callback(foo);
        }
    }

    /// <summary>
    /// Waits one frame, then arms the polling flag and callback before asking BridaFenSocial for
    /// the balance. Update finishes the request once IsGetBalanceEnd is true.
    /// </summary>
    public IEnumerator GetCurrentBalanceRequestC(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        yield return null;

        mGetBalanceCallback = callback;
        mInGetBalanceProcess = true;

        BridaFenSocial.BridaFenSocialObject.GetCurrentBlanance();
    }

    public void GetASCItemsRequest(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if(mUseBridaFen)
        {
            StartCoroutine(GetASCItemsRequestC(callback));
        }
    }

    public IEnumerator GetASCItemsRequestC(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        yield return null;

        mASCGetItemsCallback = callback;
        mInASCGetItemsProcess = true;

        BridaFenSocial.BridaFenSocialObject.GetASCItems();
    }

    public void PurchaseASCItemRequest(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int index)
    {
        if(mUseBridaFen)
        {
            StartCoroutine(PurchaseASCItemRequestC(callback, index));
        }
    }

    public IEnumerator PurchaseASCItemRequestC(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int index)
    {
        yield return null;

        mASCItemPurchaseCallback = callback;
        mInASCPurchaseProcess = true;

        BridaFenSocial.BridaFenSocialObject.PurchaseASCItem(index);
    }

    /// <summary>
    /// A balance higher than the saved PremiumCoins marks mCoinsJustPurchased. For example, saved
    /// 100 and server 150 sets the flag and stores 150, while server 80 stores 80 without the flag.
    /// A failure changes nothing and skips the after-balance callback.
    /// </summary>
    private void StandardCurrentBalanceCallback(object resultObj)
    {
        BridaFenInterface.GetBalanceResult foo = resultObj as BridaFenInterface.GetBalanceResult;
        
        if(foo.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            if(foo.mBalance > PlayerInfoScript.GetInstance().SaveData.PremiumCoins)
            {
                PlayerInfoScript.GetInstance().StateData.mCoinsJustPurchased = true;
            }
            
            PlayerInfoScript.GetInstance().SaveData.PremiumCoins = foo.mBalance;
            if(mDeNAfterBalanceCallback != null)
            {
                mDeNAfterBalanceCallback(mResultObj);
            }
        }
    }

    public void GetStoreList(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {
            mFinalCallback = callback;
            BridaFenStore.BridaFenStoreObject.RequestStoreList();
        }
    }

    /// <summary>
    /// type only shapes the result Update builds, with 4 meaning a coin purchase; the service
    /// itself receives only id and quantity.
    /// </summary>
    public void StoreTransaction(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int type, int id, int quantity)
    {
        if (mUseBridaFen)
        {   
            mStoreType = type;
            mStoreCallback = callback;
            mFinalCallback = callback;
            mInStoreProcess = true;
            BridaFenStore.BridaFenStoreObject.CreateTransaction(id, quantity);
        }
    }

    public bool IsStoreTransactionEnd() 
    {
        if (mUseBridaFen)
        {
            return BridaFenStore.BridaFenStoreObject.IsResultReady();
        }
        
        return true;
    }

    public BridaFenManager.StatusCode StoreTransactionResult() 
    {
        if (mUseBridaFen)
        {
            return BridaFenStore.BridaFenStoreObject.StoreTransactionStatus;
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }

    public bool IsGetBalanceEnd() 
    {
        if (mUseBridaFen)
        {
            return BridaFenSocial.BridaFenSocialObject.IsResultReady();
        }
        
        return true;
    }

    public BridaFenManager.StatusCode GetBalanceResultStatus() 
    {
        if (mUseBridaFen)
        {
            return BridaFenSocial.BridaFenSocialObject.GetSocialStatus;
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }

    public int GetBalance() 
    {
        if (mUseBridaFen)
        {
            return BridaFenSocial.BridaFenSocialObject.CurrentBalance;
        }
        
        return 0;
    }

    public string GetTransactionResult() 
    {
        if (mUseBridaFen)
        {
            return BridaFenStore.BridaFenStoreObject.PurchaseResult;
        }
        
        return null;
    }

    public void ItemConsume(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int id, int quantity)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenItem.BridaFenItemObject.RequestItemConsume(id, quantity);
        }
    }

    public void Blacksmith(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int id, int count)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenItem.BridaFenItemObject.RequestBlacksmith(id, count);
        }
    }

    public void CharacterUnlock(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int id)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenItem.BridaFenItemObject.RequestCharacterUnlock(id);
        }
    }

    public void CharacterUpgrade(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int id)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenItem.BridaFenItemObject.RequestCharacterUpgrade(id);
        }
    }

    public void GiftClaim(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int id)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenGift.BridaFenGiftObject.GiftClaim(id);
        }
    }

    /// <summary>
    /// No callback is stored, and the call goes to a static BridaFenGift method.
    /// CheckGiftRequestStatus reads the status.
    /// </summary>
    public void RequestGiftClaimAll(Dictionary<string,int> itemID)
    {
        if (mUseBridaFen)
        {   
            BridaFenGift.GiftClaimAll(itemID);
        }
    }

    public void RequestGiftHistory(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenGift.BridaFenGiftObject.GiftHistory();
        }
    }

    public BridaFenManager.StatusCode CheckGiftRequestStatus() 
    {
        if (mUseBridaFen)
        {
            return BridaFenGift.GiftStatus();
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }

    /// <summary>
    /// No callback is stored; CheckStageRequestStatus reads the status.
    /// </summary>
    public void RequestStageInfo(int id)
    {
        if (mUseBridaFen)
        {   
            BridaFenStage.BridaFenStageObject.RequestStageInfo(id);
        }
    }

    public void RequestStageStart(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string startJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenStage.BridaFenStageObject.StageStart(startJson);
        }
    }

    public void RequestStageClear(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string clearJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenStage.BridaFenStageObject.StageClear(clearJson);
        }
    }

    public void RequestStageFail(int failJson)
    {
        if (mUseBridaFen)
        {   
            BridaFenStage.BridaFenStageObject.StageFail(failJson);
        }
    }

    public BridaFenManager.StatusCode CheckStageRequestStatus() 
    {
        if (mUseBridaFen)
        {
            return BridaFenStage.BridaFenStageObject.StageStatus();
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }

    public void FindOpponent(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string ffoJson)
    {
        if (mUseBridaFen)
        {
            mFinalCallback = callback;
            BridaFenPvP.BridaFenPvPObject.PvPFindOpponent(ffoJson);
        }
    }

    public void DuelHisotry(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {
            mFinalCallback = callback;
            BridaFenPvP.BridaFenPvPObject.PvPDuelHistory();
        }
    }

    public void RequestPVPStageStart(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string startJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenPvP.BridaFenPvPObject.PvPStart(startJson);
        }
    }

    public void RequestPVPStageClear(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string clearJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenPvP.BridaFenPvPObject.PvPClear(clearJson);
        }
    }

    /// <summary>
    /// Goes to BridaFenStage's StageFail, the same call that RequestStageFail makes.
    /// </summary>
    public void RequestPVPStageFail(int failJson)
    {
        if (mUseBridaFen)
        {   
            BridaFenStage.BridaFenStageObject.StageFail(failJson);
        }
    }

    public void RequestBonusStageStart(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string startJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            DeNABonusStage.DeNABonusObject.BonusStageStart(startJson);
        }
    }

    public void RequestBonusStageEnd(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string endJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            DeNABonusStage.DeNABonusObject.BonusStageEnd(endJson);
        }
    }

    public void RequestBonusStageHelp(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string helpJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            DeNABonusStage.DeNABonusObject.SendHelpRequest(helpJson);
        }
    }

    public void RequestBonusStagePendingHelp(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string helpJson)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            DeNABonusStage.DeNABonusObject.SendPendingHelpRequest(helpJson);
        }
    }


    public BridaFenInterface.BonusStageInfo CheckBonusStage()
    {
        if(mUseBridaFen)
        {
            return BridaFenInterfaceUser.ProcessBonusStageInfo();
        }

        return null;
    }

    public void FindOpponentFriends(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenPvP.BridaFenPvPObject.PvPFindOpponentFriends();
        }
    }

    public void FetchLeaderboardFriends(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenSocial.BridaFenSocialObject.GetLeaderboardFriends();
        }
    }

    public void InviteFriends(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string playerId)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenSocial.BridaFenSocialObject.InviteFriend(playerId);
        }
    }

    public void InviteMultiFriends(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, List<string> playerIds)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenSocial.BridaFenSocialObject.InviteFriends(playerIds);
        }
    }

    public void FetchFriendsList(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int startindex, int count)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenSocial.BridaFenSocialObject.GetFriendsList(startindex, count);
        }
    }

    public void FeedFriendActivity(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenSocial.BridaFenSocialObject.FeedFriendActivity();
        }
    }

    public void GetMyRanking(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenSocial.BridaFenSocialObject.GetMyRanking();
        }
    }

    /// <summary>
    /// Deck calls go through the BridaFenDeck alias without a callback, and CheckDeckRequestStatus
    /// reads their status.
    /// </summary>
    public void RequestDeckAssignCards(Dictionary<string, int> cards)
    {
        if (mUseBridaFen)
        {
            BridaFenDeck.RequestDeckAssignCards(cards);
        }
    }

    public void RequestDeckEquip(Dictionary<string, int> deckId)
    {
        if (mUseBridaFen)
        {
            BridaFenDeck.RequestDeckEquip(deckId);
        }
    }

    public BridaFenManager.StatusCode CheckDeckRequestStatus() 
    {
        if (mUseBridaFen)
        {
            return BridaFenDeck.DeckStatus();
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }

    /// <summary>
    /// Update waits for the platform UI to close, refreshes the balance, and then calls the
    /// callback with a Success DeNAUIDialogResult.
    /// </summary>
    public void OpenBridaFenCommunityDialog(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if(mUseBridaFen)
        {
            mInDeNAUIProcess = true;
            mDeNAUIDoneCallback = callback;
            BridaFenSocial.BridaFenSocialObject.ShowCommunityUI();
        }
    }

    public void OpenBridaFenBankDialog(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback)
    {
        if(mUseBridaFen)
        {
            mInDeNAUIProcess = true;
            mDeNAUIDoneCallback = callback;
            BridaFenSocial.BridaFenSocialObject.ShowBankUI();
        }
    }

    /// <summary>
    /// Answers false with the platform off, where the other *End checks answer true.
    /// </summary>
    public bool IsDeNAUIEnd() 
    {
        if (mUseBridaFen)
        {
            return (BridaFenSocial.BridaFenSocialObject.UIVisible == false);
        }
        
        return false;
    }

    public bool CHeckBridaFenDialog()
    {
        if (mUseBridaFen)
        {
            return BridaFenDialogVisibility;
        }
        
        return false;
    }

    public void GetLeaderboard(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int page)
    {
        if (mUseBridaFen)
        {   
            mFinalCallback = callback;
            BridaFenSocial.BridaFenSocialObject.GetLeaderboard(page);
        }
    }

    public void NewsRead(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, int index)
    {
        if (mUseBridaFen)
        {
            // RequestNewsRead takes an array, so the single index is wrapped in a one-element
            // array.
            int[] temp = new int[1];
            temp[0] = index;

            mFinalCallback = callback;
            BridaFenNews.BridaFenNewsObject.RequestNewsRead(temp);
        }
    }

    /// <summary>
    /// Clears any earlier cancel, queues the request, then starts it at once if no fetch is
    /// running. Otherwise it waits until Update finishes the current fetch.
    /// </summary>
    public void GetBinaryData(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string uri)
    {
        if(mUseBridaFen)
        {
            mCancelCallbacks = false;

            QueuedImageFetch foo = new QueuedImageFetch();
            foo.mCallback = callback;
            foo.mUri      = uri;
            mQueuedImageFetches.Add(foo);

            CheckImageFetchQueue();
        }
    }

    public void FetchFacebookIconByUri(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string uri)
    {
        if(mUseBridaFen)
        {
            GetBinaryData(callback, uri);
        }
    }

    /// <summary>
    /// The URL is built by plain concatenation, so facebookId must not be null.
    /// </summary>
    public void FetchFacebookIconById(BridaFenInterface.BridaFenInterfaceOnCompleteCallback callback, string facebookId)
    {
        if(mUseBridaFen)
        {
            string fooUri = "http://graph.facebook.com/" + facebookId.ToString() + "/picture";

            GetBinaryData(callback, fooUri);
        }
    }

    /// <summary>
    /// Does not empty the queue. The remaining URLs are still fetched, and only their callbacks are
    /// skipped until GetBinaryData is called again.
    /// </summary>
    public void CancelFetchImages()
    {
        mCancelCallbacks = true;
    }

    /// <summary>
    /// Returns without doing anything when the queue is empty or a fetch is already running.
    /// Otherwise it takes the oldest entry, makes its callback current and arms the flag before
    /// sending the request.
    /// </summary>
    private void CheckImageFetchQueue()
    {
        if(mQueuedImageFetches.Count == 0)
        {
            return;
        }

        if(mInImageFetchProcess)
        {
            return;
        }

        QueuedImageFetch foo = mQueuedImageFetches[0];
        mQueuedImageFetches.RemoveAt(0);
        
        mImageFetchCallback = foo.mCallback;
        mInImageFetchProcess = true;

        BridaFenNews.BridaFenNewsObject.RequestBinaryFile(foo.mUri);
    }

    public bool IsImageFetchProcessEnd() 
    {
        if (mUseBridaFen)
        {
            return BridaFenNews.BridaFenNewsObject.IsResultReady();
        }
        
        return true;
    }

    public bool IsASCEnd()
    {
        if (mUseBridaFen)
        {
            return BridaFenSocial.BridaFenSocialObject.IsASCResultREady();
        }
        
        return true;
    }

    public BridaFenManager.StatusCode ASCTransactionResult() 
    {
        if (mUseBridaFen)
        {
            return BridaFenSocial.BridaFenSocialObject.GetASCResult();
        }
        
        return BridaFenManager.StatusCode.SUCCESS;
    }

    public List<BridaFenInterface.ASCItem> GetASCItems() 
    {
        if (mUseBridaFen)
        {
            return BridaFenSocial.BridaFenSocialObject.GetASCResultItemData();
        }
        
        return null;
    }

    /// <summary>
    /// Also requires BridaFenLogin to be initialized. An event that arrives before the previous
    /// coroutine has run is dropped.
    /// </summary>
    public void ReportGameEvent(string eventId, string payload, string playerState)
    {
        if (mUseBridaFen && (mInAnalyticsSaving == false) && BridaFenLogin.BridaFenLoginObject.Initialized)
        {
            StartCoroutine(ReportGameEventC(eventId, payload, playerState));
        }
    }
    
    /// <summary>
    /// The flag is set before the yield, so further events are rejected for that frame.
    /// </summary>
    public IEnumerator ReportGameEventC(string eventId, string payload, string playerState)
    {
        mInAnalyticsSaving = true;
        yield return null;
        
        BridaFenAnalytics.BridaFenAnalyticsObject.ReportGameEvent(eventId, payload, playerState);
        
        mInAnalyticsSaving = false;
    }

    public void ReportErrorEvent(string error)
    {
        if (mUseBridaFen)
        {
            BridaFenAnalytics.BridaFenAnalyticsObject.ReportErrorEvent(error);
        }
    }

    /// <summary>
    /// A request still unfinished when its wait timed out is a network error; a finished one is
    /// checked by its text and error.
    /// </summary>
    public BridaFenManager.StatusCode CheckWWWResult(WWW www)
    {
        if(!www.isDone)
        {
            return BridaFenManager.StatusCode.ERROR_NETWORK;
        }

        return CheckWWWResult(www.text, www.error);
    }

    public BridaFenManager.StatusCode CheckWWWResult(string resultText, string errorText )
    {
        // An error whose body contains "not verified" still counts as SUCCESS, and a null or empty
        // error is SUCCESS. resultText must not be null when errorText is non-empty.
        if(errorText != null && errorText.Length > 0)
        {
            if( resultText.Contains("not verified") )
            {
                return BridaFenManager.StatusCode.SUCCESS;
            }

            return BridaFenManager.StatusCode.ERROR_NETWORK;
        }

        return BridaFenManager.StatusCode.SUCCESS;
    }

    public bool IsfocusOut()
    {
        return BridaFenWebApi.gFocusOut;
    }

    public IEnumerator WasteTimeAndCallbackCR(float sec, BridaFenInterface.BridaFenInterfaceOnCompleteCallback cb, System.Object retStructure)
    {
        // Forces timescale 1 so that WaitForSeconds, which uses scaled time, lasts sec real
        // seconds even while the game is paused. The old value is restored afterwards. For
        // example, with timescale 0 and sec 2 it waits 2 seconds and then sets timescale back to
        // 0, dropping any change made during the wait.
        float previousTimescale = Time.timeScale;
        Time.timeScale = 1;

        yield return new WaitForSeconds(sec);

        Time.timeScale = previousTimescale;

        LoadIconController.Hide();

        cb(retStructure);
    }

    public void WasteTimeAndCallback(float sec, BridaFenInterface.BridaFenInterfaceOnCompleteCallback cb, System.Object retStructure)
    {
        StartCoroutine(WasteTimeAndCallbackCR(sec, cb, retStructure));
    }
}
