/*
 * Runs a login state machine that Update polls once per frame. Awake starts Facebook SDK init.
 * Once that finishes and StartBridaFen is called, Update sets up the Mobage SDK and tries to
 * re-establish a session, then rests in READY. A logged-in result starts an OAuth chain: temp
 * credential on a worker job, social account lookup, Facebook status check, token authorization
 * for a verifier, then an authorize request returning user data, ending in LOGGED_IN. SDK and web
 * callbacks only set shared static flags; Update reads them and moves currentState, so each step's
 * callback must clear inProgress before the next step starts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

using Mobage;

using OAuth;
using Ionic.Zlib;

/// <summary>
/// Nearly all state is static, so the SDK callbacks, which are static, write the same fields that
/// Update on the single persistent instance reads.
/// </summary>
public class BridaFenLogin : MonoBehaviour {

	/// <summary>
	/// Endpoint paths are appended directly to the server URL; no separator is inserted here.
	/// </summary>
	private const string AP_LOGIN			= "login";
	private const string AP_AUTHORIZE		= "login/authorize";
	private const string AP_FBCONNECT		= "fb/connect";
	private const string AP_GAMER_INFO		= "gamer/state";

	/// <summary>
	/// Keys read from or written to JSON payloads: the temp credential reply, the authorize reply
	/// and the fb/connect request body.
	/// </summary>
	private const string AP_TOKEN_KEY		= "oauth_token";
	private const string AP_VERSION_KEY		= "masterDataVersion";
	private const string AP_FBID_KEY		= "fbid";
	private const string AP_FBTOKEN_KY		= "fbtoken";

	/// <summary>
	/// Sent as the LOGIN_TYPE value by TryInitialLogin, whereas Login sends one of the three kinds
	/// below.
	/// </summary>
	private const string AP_ESTABLISH		= "establish_session";

	private const string AP_GUEST			= "guest";
	private const string AP_FACEBOOK		= "facebook";
	private const string AP_MOBAGE			= "mobage";

	public const string AP_VERSION_FILE		= "Version.json";
	public const string AP_VERSION_JSON_KEY	= "version";

	bool	mInitialized = false;
	/// <summary>
	/// The post-login chain runs GETTING_TEMP_CREDENTIAL, GETTING_FB_ID, CHECKING_FB_STATUS,
	/// GETTING_VERIFICATION_CODE, GETTING_SESSION_ID, then LOGGED_IN, which is not the declaration
	/// order.
	/// </summary>
	public enum States
	{
		STATE_NONE = 0,
		PRE_INITIALIZING,
		INITIALIZING,
		GETTING_VENDOR_ID,
		WAITING_RESPONCE,
		READY,
		FBSIGNING_IN,
		SIGNING_IN,
		UPGRADING,

		GETTING_FB_ID,
		CHECKING_FB_STATUS,
		GETTING_TEMP_CREDENTIAL,
		GETTING_VERIFICATION_CODE,
		GETTING_SESSION_ID,
		SENDING_FBCONNECT,
		GETTING_USER_STATUS,
		LOGGED_IN,
		LOGGING_OUT,
	};

	/// <summary>
	/// inProgress is true while a step waits for its callback, and proceedToNext is set by that
	/// callback on success; chain states advance only when inProgress is false and proceedToNext is
	/// true.
	/// </summary>
	private struct LoginState
	{
		public States	currentState;
		public bool		inProgress;
		public bool		proceedToNext;
	};

	/**
	 * This callback notify caller to get OAuth temp credential
	 */
	public delegate void TempCredentialCallback( string oauth_token, bool error );

	/// <summary>
	/// Result code reported by InitializeStatus, LoginStatus and AuthCompleted; several web
	/// callbacks and the Update cases overwrite it.
	/// </summary>
	static BridaFenManager.StatusCode	mLastError = BridaFenManager.StatusCode.UNDEFINED;
	static LoginState				mLoginState;
	static string					mServerURL = string.Empty;
	/// <summary>
	/// Filled by requestTempCredentialThread from the oauth_token field and passed to
	/// Mobage.Auth.authorizeToken.
	/// </summary>
	static string					moauth_token = string.Empty;
	/// <summary>
	/// Set by authTokenCB and sent with the authorize request in RequestTakenCredentialThread.
	/// </summary>
	static string					mverifier = string.Empty;
	/// <summary>
	/// An empty value means no Facebook account is linked; checkFacebookStatus then skips the SDK
	/// check and processDone picks LOGIN_GUEST.
	/// </summary>
	static string					mfbid = string.Empty;
	static string					mfbtoken = string.Empty;
	static string					mUserid = string.Empty;
	/// <summary>
	/// Set true only after a successful authorize reply and cleared when that reply is empty.
	/// </summary>
	static bool						mNeedToUpdateData = false;
	static string					mUserData = string.Empty;
	string							mVendorID = string.Empty;
	string							mWebApiCommonParam = string.Empty;
	int								mLocalDataVersion = 0;
	int								mLocalCacheVersion = 0;
	static BridaFenManager.LoginType	mLoginType = BridaFenManager.LoginType.LOGIN_NONE;
	static bool						mErrorLogin = false;
	static bool						mErrorUpgrade = false;
	static bool 					mLogoutSucceeded = false;
	static bool						mUpgraded = false;

	static bool						mSessionUpgrade = false;
	static bool						mInFBLoginProcess = false;
	static bool						mPausedDuringFBLogin = false;
	
	/// <summary>
	/// Starts true, so CanNotReEstablished reports failure until a successful re-establish or
	/// processDone clears it.
	/// </summary>
	static bool						mCanNotEstablish = true;
	
	// for state check only, so don't modify this
	static bool						mReEstablishAttemptDone = false;

	static bool						mReEstablished = false;
	static bool						mLoggedIn = false;
	static bool						mFBLoggedIn = false;
	static bool						mFBLoginDone = false;
	static bool						mFBUpgrade = false;
	static bool						mCancelled = false;
	static bool						mLoggingout = false;
	static bool						mFBinit = false;
	static bool						mAwakeCalled = false;
	static bool						mTriggerStartBridaFen = false;
	static bool						mOKtoInitialRetry = false;
	
	/// <summary>
	/// Cookies captured by the temp credential request and sent again with the authorize request;
	/// mCD holds the same cookies as name/value pairs.
	/// </summary>
	static CookieCollection					mCC = null;
	static Dictionary<string, string>		mCD;
	/// <summary>
	/// Replaced by the masterDataVersion value of each successful authorize reply and sent in
	/// CommonWebApiPrameter.
	/// </summary>
	public static int		MasterVersionNo = 0;

	/// <summary>
	/// Each delegate is created once and reused for every matching SDK call.
	/// </summary>
	static SocialService.executeLoginWithParams_onCompleteCallback	mCB = new SocialService.executeLoginWithParams_onCompleteCallback(executeLoginCB);
	static SocialService.checkFacebookStatus_onCompleteCallback		mFBCB = new SocialService.checkFacebookStatus_onCompleteCallback(checkFBCB);
	static SocialService.executeLogout_onCompleteCallback			mCBLO = new SocialService.executeLogout_onCompleteCallback(executeLogoutCB);
	static SocialService.getFacebookId_onCompleteCallback			mFBIDCB = new SocialService.getFacebookId_onCompleteCallback(getFBIDCB);
	static SocialService.getSocialAccount_onCompleteCallback		mSCIDCB = new SocialService.getSocialAccount_onCompleteCallback(getSCIDCB);

	public bool	Initialized
	{
		get { return mInitialized; }	
	}
	public string	FBToken
	{
		get { return mfbtoken; }
	}
	public bool	FBLoginCanceledByPause
	{
		get { return mPausedDuringFBLogin; }
		// Writing this property sets both the paused flag and the in-FB-login flag to the same
		// value.
		set { mPausedDuringFBLogin = mInFBLoginProcess = value; }
	}
	
	public BridaFenManager.LoginType CurrentLoginType
	{
		get { return mLoginType; }
	}

	public bool NeedToUpdateCache {
		get { return mNeedToUpdateData; }
	}

	public CookieCollection Cookie {
		get { return mCC; }
		set { mCC = value; }
	}
	public Dictionary<string, string> CookieDictionary {
		get { return mCD; }
	}
	public string UserData {
		get { return mUserData; }
	}
	public string CommonWebApiPrameter {
		get {
			// Builds the query string from current values on each read, for example
			// "?clientVersion=X&masterVersion=57&ngserver-platform=android" when MasterVersionNo
			// is 57.
			string api_param = "?clientVersion=" + ServerManager.ClientVersion;
			api_param += "&masterVersion=" + MasterVersionNo;
			api_param += "&ngserver-platform=android";

			return api_param;
		}
	}

 // Mobage SDK ---------- Start
	private static void executeLoginCB(CancelableAPIStatus status, Error error)
	{
		// The same callback serves the initial re-establish and an explicit Login; currentState at
		// callback time decides which branch runs, and any other state leaves the flags as they
		// are.
		mLoginState.inProgress = false;
		switch (mLoginState.currentState)
		{
			case BridaFenLogin.States.INITIALIZING:
				// Lets CanCheckReEstablish report that an attempt has finished.
				mReEstablishAttemptDone = true;

				if (status == CancelableAPIStatus.CancelableAPIStatusOK) {
					mErrorLogin = false;
					mCancelled = false;
					mCanNotEstablish = false;
					mReEstablished = true;
					mLoggedIn = true;
				} else if (status == CancelableAPIStatus.CancelableAPIStatusCancel) {
					mErrorLogin = false;
					mCancelled = false;
					mCanNotEstablish = true;
					mReEstablished = false;
					mLoggedIn = false;
				} else {
					// When the device is offline the attempt is not counted as finished, so
					// CanCheckReEstablish stays false.
					if (!IsNetworkReachable()) {
						mReEstablishAttemptDone = false;
					}

					mErrorLogin = true;
					mCancelled = false;
					mCanNotEstablish = true;
					mReEstablished = false;
					mLoggedIn = false;
				}
				break;
			// A status other than OK, Cancel or Error leaves all flags unchanged, so the
			// SIGNING_IN case keeps waiting.
			case BridaFenLogin.States.SIGNING_IN:
				if (status == CancelableAPIStatus.CancelableAPIStatusOK) {
					mErrorLogin = false;
					mCancelled = false;
					mLoggedIn = true;
				} else if (status == CancelableAPIStatus.CancelableAPIStatusCancel) {
					mErrorLogin = false;
					mCancelled = true;
					mLoggedIn = false;
				} else if (status == CancelableAPIStatus.CancelableAPIStatusError) {
					mErrorLogin = true;
					mCancelled = false;
					mLoggedIn = false;
				}
				break;
		}
	}
 // Mobage SDK ---------- End

 // Mobage SDK ---------- Start
	private static void getFBIDCB(SimpleAPIStatus status, Error error, string userId, string facebookId)
	{
		// Results are cleared first, so a failed call or an empty id leaves them empty rather than
		// stale.
		mfbid = string.Empty;
		mUserid = string.Empty;
		mLoginState.inProgress = false;
		
		if (status == SimpleAPIStatus.SimpleAPIStatusOK) {
			if (facebookId != null && facebookId.Length > 0) {
				mfbid = facebookId;
			}
			if (userId != null && userId.Length > 0) {
				mUserid = userId;
			}
			
			mErrorLogin = false;
			mLoginState.proceedToNext = true;
		} else {
			mErrorLogin = true;
			mLoginState.proceedToNext = false;
		}
	}
 // Mobage SDK ---------- End

 // Mobage DO ---------- Start
	private static void getSCIDCB(SimpleAPIStatus status, Error error, List<string> keys, List<string> values)
	{
		// keys and values are parallel lists matched by index, for example keys
		// ["userId","facebookId"] with values ["u1","f9"] gives mUserid "u1" and mfbid "f9"; a
		// missing key leaves its field empty and a repeated key keeps the last value.
		mfbid = string.Empty;
		mUserid = string.Empty;
		mLoginState.inProgress = false;
		
		if (status == SimpleAPIStatus.SimpleAPIStatusOK) {
			int ii = 0;
			string facebook = string.Empty;
			string user = string.Empty;
			foreach (string key in keys) {
				if (key == "facebookId") {
					facebook = values[ii];
				}
				if (key == "userId") {
					user = values[ii]; 
				}
				++ii;
			}
			
			if (facebook != null && facebook.Length > 0) {
				mfbid = facebook;
			}
			if (user != null && user.Length > 0) {
				mUserid = user;
			}
			
			mErrorLogin = false;
			mLoginState.proceedToNext = true;
		} else {
			mErrorLogin = true;
			mLoginState.proceedToNext = false;
		}
	}
 // Mobage DO ---------- End

 // Mobage SDK ---------- Start
	private static void checkFBCB(SimpleAPIStatus status, Error error, string userId, string facebookId, string accessToken)
	{
		// Shared by FBUpgrade, where the UPGRADING case reads mErrorLogin, and by
		// checkFacebookStatus, where the CHECKING_FB_STATUS case reads proceedToNext.
		mfbid = string.Empty;
		mfbtoken = string.Empty;
		mLoginState.inProgress = false;
		
		if (status == SimpleAPIStatus.SimpleAPIStatusOK) {
			if (facebookId != null && facebookId.Length > 0) {
				mfbid = facebookId;
			}
			if (accessToken != null && accessToken.Length > 0) {
				mfbtoken = accessToken;
			}
			
			mLoginState.proceedToNext = true;
			// A successful check marks the login as Facebook even if the account was reached
			// through another login kind.
			mLoginType = BridaFenManager.LoginType.LOGIN_FACEBOOK;
			mErrorLogin = false;
		} else {
			mErrorLogin = true;
			mLoginState.proceedToNext = false;
		}
	}
 // Mobage SDK ---------- End

 // Mobage SDK ---------- Start
	private static void executeLogoutCB(SimpleAPIStatus status, Error error)
	{
		// A failed logout leaves mLoggedIn and mLogoutSucceeded as they were but still clears
		// mLoggingout, so DoingLogout false with LogoutSuccess false signals the failure.
		mLoginState.inProgress = false;
		if (status == SimpleAPIStatus.SimpleAPIStatusOK) {
			mLoggedIn = false;
			mErrorLogin = false;
			mLogoutSucceeded = true;
		}
		mLoggingout = false;
	}
 // Mobage SDK ---------- End

 // Mobage SDK ---------- Start
	private void authTokenCB(SimpleAPIStatus status, Error error, string verifier)
	{
		// Reached through BridaFenLoginObject in authorizeToken; on success the verifier is kept
		// for the authorize request and the chain may advance.
		if (status == SimpleAPIStatus.SimpleAPIStatusOK ) {
			mverifier = verifier;
			mLoginState.proceedToNext = true;
			mLoginState.inProgress = false;
		} else {
			mErrorLogin = true;
			mLoginState.proceedToNext = false;
		}
	}
 // Mobage SDK ---------- End

 // Mobage SDK ---------- Start
	private void vendorIDCB(SimpleAPIStatus status, Error error, string mvid)
	{
		// The id is stored as returned, and the GETTING_VENDOR_ID case moves to READY with SUCCESS
		// whatever it holds.
		mVendorID = mvid;
		mLoginState.inProgress = false;
	}
 // Mobage SDK ---------- End

	static BridaFenLogin _loginObject = null;
	/// <summary>
	/// Creates the component on a new GameObject on first access and keeps it across scene loads;
	/// Awake runs at AddComponent, and the static mAwakeCalled flag keeps its setup to one run.
	/// </summary>
	public static BridaFenLogin BridaFenLoginObject {
		get {
			if (_loginObject == null) {
				GameObject loginObject = new GameObject("BridaFenLoginObject");
				_loginObject = loginObject.AddComponent<BridaFenLogin>();
				BridaFenLogin.DontDestroyOnLoad(_loginObject);
			}
			return _loginObject;
		}
	}

	void OnApplicationPause(bool pauseStatus) {
		// Only Facebook or upgrade logins are affected; resuming (pauseStatus false) while the
		// Facebook login is open sets the paused flag, which callers read through
		// FBLoginCanceledByPause.
		if (mLoginType == BridaFenManager.LoginType.LOGIN_FACEBOOK || mLoginType == BridaFenManager.LoginType.LOGIN_UPGRADE) {
			if (mInFBLoginProcess && !pauseStatus) {
				mPausedDuringFBLogin = true;
			}
		}
		// Set on every pause and resume, whatever the login type.
		CyreRia.BridaFenWebApi.gFocusOut = true;
	}

	void Awake() {
		if (!mAwakeCalled) {
			// Accepts a server certificate only when there are no SSL policy errors.
			ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) => errors == SslPolicyErrors.None;
			// PRE_INITIALIZING holds until OnInitComplete sets mFBinit and StartBridaFen sets the
			// trigger; then Update calls InitializeBridaFen.
			mLoginState.currentState = BridaFenLogin.States.PRE_INITIALIZING;
			mLoginState.inProgress = true;
			mLoginState.proceedToNext = false;
			mErrorLogin = false;
			mSessionUpgrade = false;
			mTriggerStartBridaFen = false;
			mFBinit = false;
			FB.Init(OnInitComplete, OnHideUnity, null);
			mAwakeCalled = true;
			mReEstablishAttemptDone = false;
			mLoginType = BridaFenManager.LoginType.LOGIN_NONE;
			mfbid = string.Empty;
			mOKtoInitialRetry = false;
		}
	}

	// Use this for initialization
	public void Start () {
	}

	private void OnInitComplete()
	{
		mFBinit = true;
		if (FB.IsLoggedIn) {
			// do nothing
		}
	}

	/// <summary>
	/// mFBLoginDone lets the FBSIGNING_IN case act on the dialog's result on the next frame.
	/// </summary>
	void OnAuthCallback(FBResult result) {
		if (FB.IsLoggedIn) {
			mFBLoggedIn = true;
		} else {
			mFBLoggedIn = false;
		}
		mFBLoginDone = true;
	}

	void OnHideUnity(bool isGameShown) {
		if (!isGameShown) {
			FbDebug.Log ("H: FB OnHideUnity isGameShown false.");
		}
		else {
			FbDebug.Log ("H: FB OnHideUnity isGameShown true.");
		}
	}

	public void StartBridaFen()
	{
		// Only raises a flag; initialization happens in Update once Facebook init has also
		// completed.
		mTriggerStartBridaFen = true;
	}

	public void InitializeBridaFen() {
		// SDK setup and the fresh LoginState run once per instance, but the re-establish attempt
		// below runs on every call.
		if (!mInitialized) {
			mLoginState = new LoginState();
			Initialize();
			mInitialized = true;
		}
		TryInitialLogin();

		mTriggerStartBridaFen = false;
	}
	
	public void OkToInitialRetry()
	{
		mOKtoInitialRetry = true;
	}

	public void TryInitialLogin()
	{
		// The state is set before the SDK call so executeLoginCB takes its INITIALIZING branch.
		mLoginState.currentState = BridaFenLogin.States.INITIALIZING;
		Mobage.SocialService.executeLoginWithParams(new List<string> { "LOGIN_TYPE" },
													new List<string> { AP_ESTABLISH },
													mCB);
		mLoginState.proceedToNext = false;
		mLoginState.inProgress = true;
		mErrorLogin = false;
		mSessionUpgrade = false;
	}

	// Update is called once per frame
	void Update () {
		/**
		 * exceptional
		 */
		if (mLoginState.currentState != BridaFenLogin.States.PRE_INITIALIZING
		 && mLoginState.currentState != BridaFenLogin.States.LOGGED_IN
		 && mLoginState.currentState != BridaFenLogin.States.INITIALIZING
		 && mOKtoInitialRetry
		 && !IsNetworkReachable()) {
			// Shown when the machine is past startup but not logged in; clearing the retry flag
			// stops the popup reopening every frame until OnNotConnectionCB sets it again.
			Singleton<SimplePopupController>.Instance.ShowMessage( "ERROR", "No Internet Connection.", OnNotConnectionCB, SimplePopupController.PopupPriority.Normal, false );
			mOKtoInitialRetry = false;
		}
		switch (mLoginState.currentState) {
		case BridaFenLogin.States.STATE_NONE:
		break;
		
		case BridaFenLogin.States.PRE_INITIALIZING:
			if (mFBinit && mTriggerStartBridaFen) {
				InitializeBridaFen();
			}
			break;
		
		case BridaFenLogin.States.INITIALIZING:
			// On error, the machine waits for retry permission and then shows a popup whose
			// callback retries; without an error it settles in READY with SUCCESS, whether or not
			// a session was restored.
			if (!mLoginState.inProgress) {
				if (mErrorLogin) {
					if (mOKtoInitialRetry) {
						Singleton<SimplePopupController>.Instance.ShowMessage( "ERROR", "No Internet Connection.", OnNotConnectionInitCB, SimplePopupController.PopupPriority.Normal, false );
						mOKtoInitialRetry = false;
					}
				} else {
					mLastError = BridaFenManager.StatusCode.SUCCESS;
					mLoginState.currentState = BridaFenLogin.States.READY;
					mLoginState.inProgress = false;
					mLoginState.proceedToNext = false;
					mUpgraded = false;
					mLogoutSucceeded = false;
					mLoggingout = false;
				}
			}
			break;
		
		case BridaFenLogin.States.GETTING_VENDOR_ID:
			if (!mLoginState.inProgress) {
				mLastError = BridaFenManager.StatusCode.SUCCESS;
				mLoginState.currentState = BridaFenLogin.States.READY;
				mLoginState.inProgress = false;
				mLoginState.proceedToNext = false;
			}
			break;

		case BridaFenLogin.States.WAITING_RESPONCE:
			if (!mLoginState.inProgress) {
				mLoginState.currentState = BridaFenLogin.States.READY;
				mLoginState.inProgress = false;
				mLoginState.proceedToNext = false;
			}
			break;

		case BridaFenLogin.States.READY:
			// An existing session, restored or from Login, starts the credential chain
			// automatically.
			if (checkLogin()) {
				requestTempCredential();
			}
			break;
			
		case BridaFenLogin.States.FBSIGNING_IN:
			// After the Facebook dialog, an upgrade goes to FBUpgrade and a plain sign-in to a
			// Mobage Facebook login; a failed dialog returns to READY as cancelled.
			if (mFBLoginDone) {
				if (mFBUpgrade) {
					FBUpgrade();
				} else if (checkFBLogin()) {
					Login(BridaFenManager.LoginType.LOGIN_FACEBOOK);
				} else {
					mLastError = BridaFenManager.StatusCode.ERROR_LOGIN_CANCEL;
					mLoginState.currentState = BridaFenLogin.States.READY;
					mLoginState.inProgress = false;
					mLoginState.proceedToNext = false;
				}
			}
			// Checked every frame, so setCancel ends the Facebook step even before the dialog
			// reports back.
			if (checkCancel()) {
				if (mFBUpgrade) {
					mErrorUpgrade = true;
					processDone();
				} else {
					mLastError = BridaFenManager.StatusCode.ERROR_LOGIN_CANCEL;
					mLoginState.currentState = BridaFenLogin.States.READY;
					mLoginState.inProgress = false;
					mLoginState.proceedToNext = false;
				}
			}
			break;

		case BridaFenLogin.States.SIGNING_IN:
			// Checks run in the order login, cancel, error, after executeLoginCB has set the
			// flags.
			if (checkLogin()) {
				requestTempCredential();
			} else if (checkCancel()) {
				mLastError = BridaFenManager.StatusCode.ERROR_LOGIN_CANCEL;
				mLoginState.currentState = BridaFenLogin.States.READY;
				mLoginState.inProgress = false;
				mLoginState.proceedToNext = false;
			} else if (checkError()) {
				mLastError = BridaFenManager.StatusCode.ERROR_LOGIN_FAIL;
				mLoginState.currentState = BridaFenLogin.States.READY;
				mLoginState.inProgress = false;
				mLoginState.proceedToNext = false;
			}
			break;
		
		case BridaFenLogin.States.GETTING_TEMP_CREDENTIAL:
			// A failed step leaves proceedToNext false, so the machine stays in that state.
			if (!mLoginState.inProgress && mLoginState.proceedToNext) {
				getFacebookId();
			}
			break;
			
		case BridaFenLogin.States.GETTING_FB_ID:
			if (!mLoginState.inProgress && mLoginState.proceedToNext) {
				checkFacebookStatus();
			}
			break;
			
		case BridaFenLogin.States.CHECKING_FB_STATUS:
			if (!mLoginState.inProgress && mLoginState.proceedToNext) {
				authorizeToken();
			}
			break;

		case BridaFenLogin.States.GETTING_VERIFICATION_CODE:
			if (!mLoginState.inProgress && mLoginState.proceedToNext) {
				RequestTakenCredential();
			}
			break;

		case BridaFenLogin.States.GETTING_SESSION_ID:
			if (!mLoginState.inProgress) {
				// A failed authorize request parks the machine in WAITING_RESPONCE with inProgress
				// true; ConfirmLoginError clears it and sends the machine back to READY. The popup
				// appears only after a restored session.
				if (CyreRia.BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Success) {
					mLastError = BridaFenManager.StatusCode.ERROR_LOGIN_FAIL;
					mLoginState.currentState = BridaFenLogin.States.WAITING_RESPONCE;
					mLoginState.proceedToNext = false;
					mLoginState.inProgress = true;
					if (mReEstablished) {
						Singleton<SimplePopupController>.Instance.ShowMessage( "ERROR", "Unable to log in. Please try again.", ConfirmLoginError, SimplePopupController.PopupPriority.Normal, false );
					}
				} else {
					processDone();
				}
			}
			break;

		case BridaFenLogin.States.LOGGED_IN:
			break;
		
		case BridaFenLogin.States.UPGRADING:
			// Waits for checkFBCB; a failed status check ends the upgrade through processDone with
			// the upgrade error flag set.
			if (!mLoginState.inProgress) {
				if (checkError()) {
					mErrorUpgrade = true;
					processDone();
				} else {
					SendFBConnect();
				}
			}
			break;
			
		// On a network error the upgrade is marked failed and the flow returns to LOGGED_IN.
		case BridaFenLogin.States.SENDING_FBCONNECT:
			if (!mLoginState.inProgress && mLastError == BridaFenManager.StatusCode.SUCCESS) {
				mUpgraded = true;
				ProcessDoneFB();
			} else if (!mLoginState.inProgress) {
				mErrorUpgrade = true;
				processDone();
			}
			break;
			
		case BridaFenLogin.States.GETTING_USER_STATUS:
			if (!mLoginState.inProgress) {
				// Only ERROR_NETWORK returns to READY; any other code, including UNDEFINED,
				// finishes as LOGGED_IN.
				if (mLastError == BridaFenManager.StatusCode.ERROR_NETWORK) {
					mLoginState.currentState = BridaFenLogin.States.READY;
					mLoginState.inProgress = false;
					mLoginState.proceedToNext = false;
				} else {
					ProcessDoneFB();
				}
			}
			break;

		case BridaFenLogin.States.LOGGING_OUT:
			// SetLogout only switches to this state; the reset happens after Logout's callback
			// clears mLoggedIn.
			if (!checkLogin()) {
				mLoginState.currentState = BridaFenLogin.States.READY;
				mReEstablished = false;
				mUpgraded = false;
				mCancelled = false;
				mCanNotEstablish = true;
				mLoggedIn = false;

				mLoginType = BridaFenManager.LoginType.LOGIN_NONE;
				mfbid = string.Empty;
			}
			break;
		}
	}

	public void OnNotConnectionInitCB()
	{
		// Retries only when the network is back, but re-enables the popup either way so the
		// INITIALIZING case can offer it again.
		if(IsNetworkReachable()) {
			TryInitialLogin();
		}
		mOKtoInitialRetry = true;
	}
	
	public void OnNotConnectionCB()
	{
		if(IsNetworkReachable())
		{
			// Returns to READY only when reachable; otherwise the state is kept and the popup can
			// reappear.
			mLoginState.currentState = BridaFenLogin.States.READY;
			mLoginState.proceedToNext = false;
			mLoginState.inProgress = false;
			mErrorLogin = false;
			mSessionUpgrade = false;
		}
		mOKtoInitialRetry = true;
	}

	public void ConfirmLoginError()
	{
		// Releases WAITING_RESPONCE, which then moves to READY on the next frame.
		mLoginState.inProgress = false;
		mLoginState.proceedToNext = true;
	}
	
	public bool	IsGettingUserstatusDone()
	{
		return (mLoginState.currentState != BridaFenLogin.States.GETTING_USER_STATUS);
	}

	public bool InProcess() {
		return mLoginState.inProgress;
	}
	public bool ReEstablished() {
		return mReEstablished;
	}

	public bool CanCheckReEstablish() {
		return mReEstablishAttemptDone;
	}

	public bool CanNotReEstablished() {
		// Reports false while a re-establish is running, even though the flag starts true.
		return (mLoginState.currentState != BridaFenLogin.States.INITIALIZING && mCanNotEstablish);
	}
	public void ClearCanNotReEstablished() {
		mCanNotEstablish = false;
	}

	public bool ReEstablishing() {
		bool check = true;
		return (mLoginState.currentState == BridaFenLogin.States.INITIALIZING && mLoginState.inProgress == check);
	}
	public bool DoingLogout() {
		return mLoggingout;
	}
	public bool LogoutSuccess() {
		return mLogoutSucceeded;
	}

	private void Initialize() {
		// Server indexes 2 and above use the production environment; lower ones use the sandbox.
		if (ServerManager.ServerIndex >= 2) {
			Mobage.Mobage.initializeMobageWithStandardParameters(ServerEnvironment.Production, "YOUR_MOBAGE_APP_ID", "1.0.0",
				"YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");
		}
		else {
			Mobage.Mobage.initializeMobageWithStandardParameters(ServerEnvironment.Sandbox, "YOUR_MOBAGE_APP_ID", "1.0.0",
				"YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");
		}
	}

	public void GetVendorID() {
 // Mobage SDK ---------- Start
		Mobage.Mobage.getMobageVendorId_onCompleteCallback cbMVID = new Mobage.Mobage.getMobageVendorId_onCompleteCallback(vendorIDCB);
		// The GETTING_VENDOR_ID case returns to READY once vendorIDCB clears inProgress.
		mLoginState.currentState = BridaFenLogin.States.GETTING_VENDOR_ID;
		mLoginState.inProgress = true;
		Mobage.Mobage.getMobageVendorId(cbMVID);
 // Mobage SDK ---------- End
	}

	public static bool IsNetworkReachable() {
		// Only NotReachable counts as offline; carrier and local-network reachability both give
		// true.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			return false;
		} else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
		} else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
		}
		return true;
	}

	public void FBLogin(bool upgrade = false) {
		// Resets the Facebook and error flags before the dialog so stale results from an earlier
		// attempt cannot trigger the FBSIGNING_IN case.
		mLoginState.currentState = BridaFenLogin.States.FBSIGNING_IN;
		mFBLoginDone = false;
		mFBLoggedIn = false;
		mFBUpgrade = upgrade;

		mErrorLogin = false;
		mErrorUpgrade = false;

		mCancelled = false;
		mfbid = string.Empty;
		FB.Login("email", OnAuthCallback);
	}

	public void Login(BridaFenManager.LoginType type) {
		mLoginType = type;
		mLastError = BridaFenManager.StatusCode.IN_PROGRESS;
		mLoginState.inProgress = true;
		mLoginState.proceedToNext = false;
		string loginType = string.Empty;
		mUpgraded = false;
		mErrorLogin = false;
		mCancelled = false;
		mCanNotEstablish = true;
		mReEstablished = false;
		mLoggedIn = false;
		mLogoutSucceeded = false;
		mLoggingout = false;
		
		mLoginState.currentState = BridaFenLogin.States.SIGNING_IN;
		mSessionUpgrade = false;

		// A type not listed here sends an empty LOGIN_TYPE value.
		switch (type) {
		case BridaFenManager.LoginType.LOGIN_MOBAGE:
			loginType = AP_MOBAGE;
			break;
		case BridaFenManager.LoginType.LOGIN_FACEBOOK:
			loginType = AP_FACEBOOK;
			break;
		case BridaFenManager.LoginType.LOGIN_GUEST:
			loginType = AP_GUEST;
			break;
		default:
			break;
		}
 // Mobage SDK ---------- Start
		Mobage.SocialService.executeLoginWithParams(new List<string> { "LOGIN_TYPE" },
													new List<string> { loginType },
													mCB);
 // Mobage SDK ---------- End
	}

	public void FBUpgrade() {
		// The Facebook status check result is handled by the UPGRADING case, which sends
		// fb/connect on success.
		mUpgraded = false;
		mErrorLogin = false;
		mCancelled = false;

		mLoginState.inProgress = true;
		mLoginState.proceedToNext = false;
		mLoginState.currentState = BridaFenLogin.States.UPGRADING;
		
 // Mobage SDK ---------- Start
		Mobage.SocialService.checkFacebookStatus(mFBCB);
 // Mobage SDK ---------- End
	}
	
	public void SetLogout() {
		// Only switches state and marks the result in progress; Logout makes the SDK call that
		// completes it.
		mLoginState.currentState = BridaFenLogin.States.LOGGING_OUT;
		mLastError = BridaFenManager.StatusCode.IN_PROGRESS;
		mSessionUpgrade = false;
	}
	
	public void Logout() {
		mLoggingout = true;
 // Mobage SDK ---------- Start
		Mobage.SocialService.executeLogout(mCBLO);
 // Mobage SDK ---------- End
	}

	public void RequestGamerStatus() {
		mLoginState.currentState = BridaFenLogin.States.GETTING_USER_STATUS;
		mLoginState.inProgress = true;
		mLoginState.proceedToNext = false;
		// UNDEFINED until RequestGamerStatusCB sets SUCCESS or ERROR_NETWORK.
		mLastError = BridaFenManager.StatusCode.UNDEFINED;

		string url = BridaFenManager.GetInstance().ServerURL + AP_GAMER_INFO;
		
		CyreRia.BridaFenWebApi.GetResponseSimple(RequestGamerStatusCB, "gamerStatus", url , "GET", null);
	}

	public void RequestGamerStatusCB(string res) {
		mLoginState.inProgress = false;
		mLoginState.proceedToNext = false;
		// An empty response counts as a network error and keeps the earlier user data.
		if (res.Length > 0) {
			mUserData = res;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		} else {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
		}
	}

	public bool checkLogin() {
		return mLoggedIn;
	}

	public bool checkFBLogin() {
		return mFBLoggedIn;
	}

	public bool checkCancel() {
		return mCancelled;
	}

	public bool checkUpgraded() {
		return mUpgraded;
	}

	public void setCancel() {
		mCancelled = true;
	}
	public bool checkError() {
		return mErrorLogin;
	}

	public bool checkUpgradeError() {
		return mErrorUpgrade;
	}

	public BridaFenManager.StatusCode InitializeStatus() {
		// IN_PROGRESS is returned until the machine reaches READY, then the stored result.
		if (mLoginState.currentState == BridaFenLogin.States.READY)
			return mLastError;
		return BridaFenManager.StatusCode.IN_PROGRESS;
	}

	public BridaFenManager.StatusCode LoginStatus() {
		return mLastError;
	}

	public BridaFenManager.StatusCode AuthCompleted() {
		// Same pattern as InitializeStatus, but it waits for LOGGED_IN.
		if (mLoginState.currentState == BridaFenLogin.States.LOGGED_IN)
			return mLastError;
		return BridaFenManager.StatusCode.IN_PROGRESS;
	}

	public bool IsReady() {
		if (mLoginState.currentState == BridaFenLogin.States.READY)
			return true;
		return false;
	}

	private void requestTempCredential() {
		/**
		 * delete log directory to reduce disk usage.
		 */
		CyreRia.Utils.DeleteDirectory( Path.Combine( Application.persistentDataPath, "Log" ) );

		mLoginState.currentState = BridaFenLogin.States.GETTING_TEMP_CREDENTIAL;
		mLoginState.inProgress = true;
		mLoginState.proceedToNext = false;
		// requestTempCredentialThread reads mServerURL, so it is refreshed here before the job is
		// queued.
		mServerURL = BridaFenManager.GetInstance().ServerURL;
		ThreadManager.ThreadManagerObject.RequestAccess( requestTempCredentialCallback, null, "TEMPTOKEN" );
	}

	public static string requestTempCredentialThread() {
		// Starts as Uninitialized so the job callback can tell a finished request from a failed
		// one.
		CyreRia.BridaFenWebApi.gAccessResultCode = BridaFenInterface.ServerResultCode.Uninitialized;
		OAuth.Manager oauth = new OAuth.Manager();

		string url = mServerURL + AP_LOGIN;

		oauth [ "consumer_key" ]		= "YOUR_CONSUMER_KEY";
		oauth [ "consumer_secret" ]		= "YOUR_CONSUMER_SECRET";
		oauth [ "signature_method" ]	= "HMAC-SHA1";

		string json = oauth.AcquireRequestToken( url, "GET" );
		// An empty reply marks UnknownError; a non-empty reply is parsed and must contain
		// oauth_token.
		if ( json.Length > 0 ) {
			var dic = (Dictionary<string, object>)Json.Deserialize( json );
			moauth_token = Convert.ToString( dic[ AP_TOKEN_KEY ] );

			mCC = oauth.GetCookies();
			mCD = new Dictionary<string, string>();
			// Dictionary.Add throws if two cookies share a name.
			foreach (Cookie c in mCC) {
				mCD.Add(c.Name, c.Value);
			}
			CyreRia.BridaFenWebApi.gAccessResultCode = BridaFenInterface.ServerResultCode.Success;
		} else {
			CyreRia.BridaFenWebApi.gAccessResultCode = BridaFenInterface.ServerResultCode.UnknownError;
		}

		return json;
	}
	public void requestTempCredentialCallback(ThreadManager.AccessJob job) {
		// Any code other than UnknownError counts as success, Uninitialized included.
		if (CyreRia.BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.UnknownError) {
			mLoginState.proceedToNext = true;
		}
		mLoginState.inProgress = false;
	}

	private void getFacebookId() {
		// Guests skip the SDK lookup and jump to CHECKING_FB_STATUS with proceedToNext set, so
		// authorizeToken runs next frame.
		if (mLoginType != BridaFenManager.LoginType.LOGIN_GUEST) {
		// Mobage SDK ---------- Start
			mLoginState.inProgress = true;
			mLoginState.proceedToNext = false;
			mLoginState.currentState = BridaFenLogin.States.GETTING_FB_ID;
			SocialService.getSocialAccount(mSCIDCB);

		// Mobage SDK ---------- End
		} else {
			mLoginState.currentState = BridaFenLogin.States.CHECKING_FB_STATUS;
			mfbid = string.Empty;
			mLoginState.inProgress = false;
			mLoginState.proceedToNext = true;
		}
	}

	private void checkFacebookStatus() {
		mLoginState.currentState = BridaFenLogin.States.CHECKING_FB_STATUS;
		// With no linked Facebook id the status check is skipped and the chain moves on at once.
		if (mfbid.Length == 0) {
			mLoginState.inProgress = false;
			mLoginState.proceedToNext = true;
		}
		else {
		// Mobage SDK ---------- Start
			mLoginState.inProgress = true;
			mLoginState.proceedToNext = false;
			SocialService.checkFacebookStatus(mFBCB);
		// Mobage SDK ---------- End
		}
	}

	private void authorizeToken() {
 // Mobage SDK ---------- Start
		Mobage.Auth.authorizeToken_onCompleteCallback tOTP = new Mobage.Auth.authorizeToken_onCompleteCallback(BridaFenLoginObject.authTokenCB);
		mLoginState.currentState = BridaFenLogin.States.GETTING_VERIFICATION_CODE;
		mLoginState.inProgress = true;
		mLoginState.proceedToNext = false;
		Mobage.Auth.authorizeToken(moauth_token, tOTP);
 // Mobage SDK ---------- End
	}

	private void RequestTakenCredential() {
		mLoginState.currentState = BridaFenLogin.States.GETTING_SESSION_ID;
		mLoginState.inProgress = true;
		mLoginState.proceedToNext = false;
		ThreadManager.ThreadManagerObject.RequestAccess( requestTokenCredentialCallback, null, "TOKEN" );
	}

	public static string RequestTakenCredentialThread() {
		string res = CyreRia.BridaFenWebApi.GetResponse(
										mServerURL + AP_AUTHORIZE,
										"GET",
										mCC,
										mverifier,
										mfbid,
										mfbtoken );
		// An empty reply clears the update flag and marks UnknownError, which the
		// GETTING_SESSION_ID case treats as failure.
		if (res.Length == 0) {
			mNeedToUpdateData = false;
			mLoginState.inProgress = false;
			mLoginState.proceedToNext = false;
			CyreRia.BridaFenWebApi.gAccessResultCode = BridaFenInterface.ServerResultCode.UnknownError;
			return res;
		}

		mUserData = res;
		
		var dic = (Dictionary<string, object>)Json.Deserialize( res );
		// Convert.ToInt32 accepts a number or a numeric string, for example "57" gives 57.
		MasterVersionNo = Convert.ToInt32( dic[ AP_VERSION_KEY ] );
		mNeedToUpdateData = true;
		CyreRia.BridaFenWebApi.gAccessResultCode = BridaFenInterface.ServerResultCode.Success;
		return res;
	}
	public void requestTokenCredentialCallback(ThreadManager.AccessJob job) {
		// Same rule as the temp credential callback: only UnknownError blocks the chain.
		if (CyreRia.BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.UnknownError) {
			mLoginState.proceedToNext = true;
		}
		mLoginState.inProgress = false;
	}

	private void processDone() {
		// The login type comes from mfbid alone: a guest login cleared it in getFacebookId, so it
		// ends as LOGIN_GUEST.
		mLoginType = ( mfbid.Length > 0  ? BridaFenManager.LoginType.LOGIN_FACEBOOK : BridaFenManager.LoginType.LOGIN_GUEST );

		// Upgrade failures also end here with SUCCESS; their failure is read through
		// checkUpgradeError.
		mLastError = BridaFenManager.StatusCode.SUCCESS;
		mLoginState.inProgress = false;
		mLoginState.currentState = BridaFenLogin.States.LOGGED_IN;
		mLoginState.proceedToNext = false;

		ClearCanNotReEstablished();
	}

	public void SendFBConnect() {
		// The body is a JSON object with the fbid and fbtoken keys filled from the last Facebook
		// status check.
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add(AP_FBID_KEY, mfbid);
		json.Add(AP_FBTOKEN_KY, mfbtoken);
		string res = Json.Serialize(json);

		mLoginState.currentState = BridaFenLogin.States.SENDING_FBCONNECT;
		mLoginState.inProgress = true;
		mLoginState.proceedToNext = false;

		string url = BridaFenManager.GetInstance().ServerURL + AP_FBCONNECT;
		
		CyreRia.BridaFenWebApi.GetResponseSimple(SendFBConnectCB, "SendFBConnect", url , "POST", res);
	}
	void SendFBConnectCB(string res) {
		// An empty response is the only failure signal; the SENDING_FBCONNECT case reads
		// mLastError once inProgress clears.
		if (res.Length == 0) {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
		} else {
			mLastError = BridaFenManager.StatusCode.SUCCESS;
			mLoginState.proceedToNext = true;
		}
		mLoginState.inProgress = false;
	}
	
	void ProcessDoneFB() {
		// Unlike processDone, mLoginType and mLastError are left as they are.
		mLoginState.inProgress = false;
		mLoginState.currentState = BridaFenLogin.States.LOGGED_IN;
		mLoginState.proceedToNext = false;
	}

	IEnumerator DoRequest(TempCredentialCallback callBack, string uri) {
		// Assigns the certificate callback outright, replacing any handler added earlier,
		// including the one from Awake.
		ServicePointManager.ServerCertificateValidationCallback = (obj, certificate, chain, errors) => {
			return errors == SslPolicyErrors.None;
		};

		WWW www = new WWW( uri );

		yield return BridaFenLoginObject.StartCoroutine( CheckTimeout( www, 32f ) );

		// After at most 32 seconds of waiting, CheckWWWResult decides the code; the callback gets
		// the body on SUCCESS, or an empty string with the error flag.
		mLastError = BridaFenManager.GetInstance().CheckWWWResult( www );
		if ( mLastError == BridaFenManager.StatusCode.SUCCESS ) {
			callBack( www.text, false );
		} else {
			callBack( string.Empty, true );
		}
	}

	IEnumerator DoRequest(TempCredentialCallback callBack, string uri, WWWForm form) {
		ServicePointManager.ServerCertificateValidationCallback = (obj, certificate, chain, errors) => {
			return errors == SslPolicyErrors.None;
		};
		// Same flow as the overload above, but the form makes the request a POST.
		WWW www = new WWW( uri, form );

		yield return BridaFenLoginObject.StartCoroutine( CheckTimeout( www, 32f ) );

		mLastError = BridaFenManager.GetInstance().CheckWWWResult( www );
		if ( mLastError == BridaFenManager.StatusCode.SUCCESS ) {
			callBack( www.text, false );
		} else {
			callBack( string.Empty, true );
		}
	}
	
	/// <summary>
	/// Waits up to the given number of seconds of game time, one frame at a time; on timeout the
	/// request is not aborted, and the caller counts an unfinished WWW as a network error.
	/// </summary>
	IEnumerator CheckTimeout( WWW www, float timeout ) {
		float requested = Time.time;
		while ( !www.isDone ) {
			// Time.time is scaled game time and stops advancing while Time.timeScale is 0, so the
			// limit does not run out then.
			if ( Time.time - requested < timeout ) {
			  	yield return null;
			} else {
			  	break;
			}
		}
		
		yield return null;
	}
}
