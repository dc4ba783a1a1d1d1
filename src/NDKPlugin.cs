/*
 * Bridges a native plugin library and the Unity scene. A static constructor initialises the native
 * side and, if that succeeds, creates one persistent GameObject that carries this component. Each
 * private ...Ping method takes a string token, converts it with Mobage.Convert.toC and hands the
 * resulting pointer to a matching native ...PingBack export, so the token travels from whatever
 * delivers it back into native code. EnsureInstantiated exists only to trigger the static
 * constructor, and Destroy tears the component down through Dispose and Unity's Object.Destroy.
 * Diagnostics go through the optional static reporter.
 */
using UnityEngine;
using Mobage;
using System.Runtime.InteropServices;
using LitJson;
using System;


/// <summary>
/// Derives from MonoBehaviour so it can live on a GameObject; the ping handlers are instance
/// methods and so are reachable only through the component the static constructor attaches.
/// </summary>
public class NDKPlugin : MonoBehaviour {
	/// <summary>
	/// Delegate shape for a native callback that receives a single pointer to result data, matching
	/// the IntPtr-only parameter lists of the externs below.
	/// </summary>
	public delegate void unityCallbackDelegate(IntPtr resultData);
	/// <summary>
	/// Every extern here takes only an IntPtr token and returns nothing. The runtime resolves each
	/// one by its exact name in the NDKPlugin library on its first call, so a renamed or absent
	/// native export shows up as an EntryPointNotFoundException at that call, not at startup.
	/// </summary>
	[DllImport ("NDKPlugin")]
	private static extern void MBCAppdata_deleteEntriesForKeysCallbackPingBack(IntPtr token);
	[DllImport ("NDKPlugin")]
	private static extern void MBCAppdata_getEntriesForKeysCallbackPingBack(IntPtr token);
	[DllImport ("NDKPlugin")]
	private static extern void MBCAppdata_updateEntriesCallbackPingBack(IntPtr token);

    /// <summary>
    /// The first three auth exports are per-call callback ping-backs with the MBC prefix, while the
    /// MB...NotificationPingBack ones below serve the session, login, logout and grade-upgrade
    /// notifications relayed by the AuthProxies_ handlers.
    /// </summary>
    [DllImport ("NDKPlugin")]
    private static extern void MBCAuth_authorizeTokenCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCAuth_executeUserUpgradeCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCAuth_executeUserUpgradeWithParamsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBUserSessionReestablishedNotificationPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBUserLoginNotificationPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBUserLogoutNotificationPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBUserGradeUpgradeNotificationPingBack(IntPtr token);

    /// <summary>
    /// Each debit step has its own export, so which native function receives a token is decided
    /// purely by which C# handler was invoked.
    /// </summary>
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankDebit_createTransactionForItemCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankDebit_openTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankDebit_closeTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankDebit_continueTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankDebit_cancelTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankDebit_getTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankDebit_authorizeTransactionCallbackPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCBankInventory_getItemForIdCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankInventory_getItemsForIdsCallbackPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCBankPurchase_createTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankPurchase_closeTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankPurchase_continueTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankPurchase_cancelTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankPurchase_getTransactionCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCBankPurchase_getUnfinishedItemTransactionsCallbackPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCGameLeaderboard_getLeaderboardForIdCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCGameLeaderboard_getLeaderboardsForIdsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCGameLeaderboard_getAllLeaderboardsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCGameLeaderboard_getScoresForLeaderboardCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCGameLeaderboard_getScoreForLeaderboardCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCGameLeaderboard_updateCurrentUserScoreForLeaderboardCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCGameLeaderboard_deleteCurrentUserScoreForLeaderboardCallbackPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCMobage_getMobageVendorIdCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCMobage_getSDKVersionCallbackPingBack(IntPtr token);
    /// <summary>
    /// Like the other notification ping-backs, these two use the MB prefix without the C, and their
    /// handlers carry a Proxies_ group name instead of a plain one.
    /// </summary>
    [DllImport ("NDKPlugin")]
    private static extern void MBMobageUIVisibleNotificationPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBRemoteMessageNotificationPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCPeople_getCurrentUserCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCPeople_getUserForIdCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCPeople_getUsersForIdsCallbackPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCProfanity_checkProfanityCallbackPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCRemoteNotification_sendToUserCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCRemoteNotification_getRemoteNotificationsEnabledCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCRemoteNotification_setRemoteNotificationsEnabledCallbackPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_executeLoginCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_executeLoginWithParamsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_executeLogoutCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_showBalanceButtonCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_getCurrentBalanceCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_getCurrentBalanceDetailsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_showPromotionsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_checkFacebookStatusCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_syncSocialAccountWithParamsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_getFacebookIdCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_getSocialAccountCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_getASCItemsCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_purchaseASCItemCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCSocialService_giftASCCallbackPingBack(IntPtr token);
    /// <summary>
    /// Notification ping-back for balance updates, reached from
    /// SocialServiceProxies_MBBalanceUpdateNotificationPing rather than from a SocialService_
    /// handler.
    /// </summary>
    [DllImport ("NDKPlugin")]
    private static extern void MBBalanceUpdateNotificationPingBack(IntPtr token);

    [DllImport ("NDKPlugin")]
    private static extern void MBCTextdata_createEntryForGroupNameCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCTextdata_getEntriesForGroupNameCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCTextdata_updateEntryForGroupNameCallbackPingBack(IntPtr token);
    [DllImport ("NDKPlugin")]
    private static extern void MBCTextdata_deleteEntryForGroupNameCallbackPingBack(IntPtr token);

    /// <summary>
    /// Set only when NDK_Init succeeds inside the static constructor, and cleared by Destroy; it
    /// stays null when native initialisation fails, so code reading it has to handle null.
    /// </summary>
    public static NDKPlugin instance;
    /// <summary>
    /// Optional diagnostic sink used by report; messages are dropped while it is null.
    /// </summary>
    public static Reporter reporter;
    /// <summary>
    /// Guards Dispose so its body runs at most once even though both Destroy and OnDestroy call it.
    /// </summary>
    bool _disposed = false;

	/// <summary>
	/// Parameterless constructor used when AddComponent creates the component; it does no work,
	/// since all setup lives in the static constructor.
	/// </summary>
	public NDKPlugin() {}

    /// <summary>
    /// Runs once per application domain, before the first static member access or first instance.
    /// The instance == null test is therefore true on its single run. When NDK_Init returns false,
    /// no GameObject is made and instance stays null, and the type never retries, because a static
    /// constructor does not run a second time.
    /// </summary>
    static NDKPlugin() {
        if (instance == null)
        {
            report ("Instantiate called");
			// NDK_Init is the first call into the native library. A missing library surfaces here
			// as DllNotFoundException, and because it is thrown from a static constructor, it
			// becomes a TypeInitializationException on every later use of the type.
			if (NDK_Init ())
			{
                // Names the GameObject after the class, "NDKPlugin", which is the handle that
                // by-name lookups such as GameObject.Find rely on.
                var go=new GameObject(typeof(NDKPlugin).Name);
                instance=go.AddComponent<NDKPlugin>();
                // Keeps the object alive across scene loads so the ping handlers stay reachable
                // for the whole session.
                DontDestroyOnLoad(go);
            } else
            {
				// On failure only a message is reported and nothing throws, so callers can tell
				// only from instance being null.
				report ("NDK_Init failed");
            }
        }   
    }

    /// <summary>
    /// Declared bool with default marshalling, so the native return is read as a 4-byte Win32-style
    /// BOOL, where any nonzero value counts as success.
    /// </summary>
    [DllImport ("NDKPlugin")]
    private static extern bool NDK_Init();

    /// <summary>
    /// Every ...Ping handler below follows this pattern: convert the managed token with
    /// Mobage.Convert.toC, then pass the pointer to the export named after the handler with an MBC
    /// prefix and a Back suffix. For example, Appdata_getEntriesForKeysCallbackPing forwards to
    /// MBCAppdata_getEntriesForKeysCallbackPingBack. Nothing in this class calls them; they are
    /// private, take one string and sit on the named persistent GameObject, the shape that by-name
    /// message dispatch needs, so a rename is invisible to the compiler if they are reached by
    /// name.
    /// </summary>
    void Appdata_deleteEntriesForKeysCallbackPing(string token) {
        // The conversion result goes straight to native code and is neither kept nor released
        // here, so its lifetime is whatever toC and the native side arrange.
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCAppdata_deleteEntriesForKeysCallbackPingBack(unmanagedToken);
    }
    
    void Appdata_getEntriesForKeysCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCAppdata_getEntriesForKeysCallbackPingBack(unmanagedToken);
    }
    
    void Appdata_updateEntriesCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCAppdata_updateEntriesCallbackPingBack(unmanagedToken);
    }
    
    void Auth_authorizeTokenCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCAuth_authorizeTokenCallbackPingBack(unmanagedToken);
    }
    
    void Auth_executeUserUpgradeCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCAuth_executeUserUpgradeCallbackPingBack(unmanagedToken);
    }
    
    void Auth_executeUserUpgradeWithParamsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCAuth_executeUserUpgradeWithParamsCallbackPingBack(unmanagedToken);
    }
    
    /// <summary>
    /// The Proxies_ handlers follow a different mapping: the group prefix is dropped and the target
    /// is the MB...NotificationPingBack name without MBC. For example,
    /// AuthProxies_MBUserLoginNotificationPing forwards to MBUserLoginNotificationPingBack.
    /// </summary>
    void AuthProxies_MBUserSessionReestablishedNotificationPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBUserSessionReestablishedNotificationPingBack(unmanagedToken);
    }
    
    void AuthProxies_MBUserLoginNotificationPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBUserLoginNotificationPingBack(unmanagedToken);
    }
    
    void AuthProxies_MBUserLogoutNotificationPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBUserLogoutNotificationPingBack(unmanagedToken);
    }
    
    void AuthProxies_MBUserGradeUpgradeNotificationPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBUserGradeUpgradeNotificationPingBack(unmanagedToken);
    }
    
    /// <summary>
    /// The debit handlers map one to one onto the seven BankDebit exports; nothing in the token
    /// influences which export runs.
    /// </summary>
    void BankDebit_createTransactionForItemCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankDebit_createTransactionForItemCallbackPingBack(unmanagedToken);
    }
    
    void BankDebit_openTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankDebit_openTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankDebit_closeTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankDebit_closeTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankDebit_continueTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankDebit_continueTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankDebit_cancelTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankDebit_cancelTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankDebit_getTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankDebit_getTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankDebit_authorizeTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankDebit_authorizeTransactionCallbackPingBack(unmanagedToken);
    }

    void BankInventory_getItemForIdCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankInventory_getItemForIdCallbackPingBack(unmanagedToken);
    }
    
    void BankInventory_getItemsForIdsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankInventory_getItemsForIdsCallbackPingBack(unmanagedToken);
    }

    /// <summary>
    /// Purchase has no open or authorize step, unlike debit, but adds
    /// getUnfinishedItemTransactions, giving six handlers for six exports.
    /// </summary>
    void BankPurchase_createTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankPurchase_createTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankPurchase_closeTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankPurchase_closeTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankPurchase_continueTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankPurchase_continueTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankPurchase_cancelTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankPurchase_cancelTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankPurchase_getTransactionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankPurchase_getTransactionCallbackPingBack(unmanagedToken);
    }
    
    void BankPurchase_getUnfinishedItemTransactionsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCBankPurchase_getUnfinishedItemTransactionsCallbackPingBack(unmanagedToken);
    }

    /// <summary>
    /// Seven leaderboard handlers, covering lookups by one id, several ids or all, score reads, and
    /// the current user's score update and delete.
    /// </summary>
    void GameLeaderboard_getLeaderboardForIdCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCGameLeaderboard_getLeaderboardForIdCallbackPingBack(unmanagedToken);
    }
    
    void GameLeaderboard_getLeaderboardsForIdsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCGameLeaderboard_getLeaderboardsForIdsCallbackPingBack(unmanagedToken);
    }
    
    void GameLeaderboard_getAllLeaderboardsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCGameLeaderboard_getAllLeaderboardsCallbackPingBack(unmanagedToken);
    }
    
    void GameLeaderboard_getScoresForLeaderboardCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCGameLeaderboard_getScoresForLeaderboardCallbackPingBack(unmanagedToken);
    }
    
    void GameLeaderboard_getScoreForLeaderboardCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCGameLeaderboard_getScoreForLeaderboardCallbackPingBack(unmanagedToken);
    }
    
    void GameLeaderboard_updateCurrentUserScoreForLeaderboardCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCGameLeaderboard_updateCurrentUserScoreForLeaderboardCallbackPingBack(unmanagedToken);
    }
    
    void GameLeaderboard_deleteCurrentUserScoreForLeaderboardCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCGameLeaderboard_deleteCurrentUserScoreForLeaderboardCallbackPingBack(unmanagedToken);
    }

    void Mobage_getMobageVendorIdCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCMobage_getMobageVendorIdCallbackPingBack(unmanagedToken);
    }
    
    void Mobage_getSDKVersionCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCMobage_getSDKVersionCallbackPingBack(unmanagedToken);
    }
    
    /// <summary>
    /// Same Proxies_ mapping as the auth notifications: these handlers forward to
    /// MBMobageUIVisibleNotificationPingBack and MBRemoteMessageNotificationPingBack.
    /// </summary>
    void MobageProxies_MBMobageUIVisibleNotificationPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBMobageUIVisibleNotificationPingBack(unmanagedToken);
    }
    
    void MobageProxies_MBRemoteMessageNotificationPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBRemoteMessageNotificationPingBack(unmanagedToken);
    }
    
    void People_getCurrentUserCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCPeople_getCurrentUserCallbackPingBack(unmanagedToken);
    }
    
    void People_getUserForIdCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCPeople_getUserForIdCallbackPingBack(unmanagedToken);
    }
    
    void People_getUsersForIdsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCPeople_getUsersForIdsCallbackPingBack(unmanagedToken);
    }

    void Profanity_checkProfanityCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCProfanity_checkProfanityCallbackPingBack(unmanagedToken);
    }

    void RemoteNotification_sendToUserCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCRemoteNotification_sendToUserCallbackPingBack(unmanagedToken);
    }
    
    void RemoteNotification_getRemoteNotificationsEnabledCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCRemoteNotification_getRemoteNotificationsEnabledCallbackPingBack(unmanagedToken);
    }
    
    void RemoteNotification_setRemoteNotificationsEnabledCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCRemoteNotification_setRemoteNotificationsEnabledCallbackPingBack(unmanagedToken);
    }

    /// <summary>
    /// SocialService is the largest group, with fourteen callback handlers followed by one
    /// notification handler; each still forwards only the converted token.
    /// </summary>
    void SocialService_executeLoginCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_executeLoginCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_executeLoginWithParamsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_executeLoginWithParamsCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_executeLogoutCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_executeLogoutCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_showBalanceButtonCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_showBalanceButtonCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_getCurrentBalanceCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_getCurrentBalanceCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_getCurrentBalanceDetailsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_getCurrentBalanceDetailsCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_showPromotionsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_showPromotionsCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_checkFacebookStatusCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_checkFacebookStatusCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_syncSocialAccountWithParamsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_syncSocialAccountWithParamsCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_getFacebookIdCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_getFacebookIdCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_getSocialAccountCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_getSocialAccountCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_getASCItemsCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_getASCItemsCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_purchaseASCItemCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_purchaseASCItemCallbackPingBack(unmanagedToken);
    }
    
    void SocialService_giftASCCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCSocialService_giftASCCallbackPingBack(unmanagedToken);
    }
    
    /// <summary>
    /// Balance-update notification under the SocialServiceProxies_ prefix; it forwards to
    /// MBBalanceUpdateNotificationPingBack without the MBC prefix.
    /// </summary>
    void SocialServiceProxies_MBBalanceUpdateNotificationPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBBalanceUpdateNotificationPingBack(unmanagedToken);
    }

    /// <summary>
    /// The Textdata handlers cover create, get, update and delete for a group name, each with its
    /// own export.
    /// </summary>
    void Textdata_createEntryForGroupNameCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCTextdata_createEntryForGroupNameCallbackPingBack(unmanagedToken);
    }
    
    void Textdata_getEntriesForGroupNameCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCTextdata_getEntriesForGroupNameCallbackPingBack(unmanagedToken);
    }
    
    void Textdata_updateEntryForGroupNameCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCTextdata_updateEntryForGroupNameCallbackPingBack(unmanagedToken);
    }
    
    void Textdata_deleteEntryForGroupNameCallbackPing(string token) {
        var unmanagedToken = Mobage.Convert.toC(token);
        NDKPlugin.MBCTextdata_deleteEntryForGroupNameCallbackPingBack(unmanagedToken);
    }

    /// <summary>
    /// The empty body is enough: calling it is a static member access, which forces the static
    /// constructor to run if it has not already, so callers can create the component and initialise
    /// native code at a moment they choose. Later calls do nothing, and after Destroy or a failed
    /// NDK_Init it does not bring the instance back.
    /// </summary>
    public static void EnsureInstantiated() {
    }

    /// <summary>
    /// Routes diagnostic text to reporter.Say; with no reporter assigned, the message is silently
    /// dropped.
    /// </summary>
    static void report(string what)
    {
        if (reporter != null)
            reporter.Say(what);
    }

    /// <summary>
    /// The Conditional attributes remove calls to this method at compile time unless the calling
    /// build defines UNITY_EDITOR, UNITY_ANDROID or UNITY_IPHONE; the method body itself is still
    /// compiled.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [System.Diagnostics.Conditional("UNITY_ANDROID")]
    [System.Diagnostics.Conditional("UNITY_IPHONE")]
    public static void Destroy() {
        // The null check makes repeated calls harmless.
        if (instance != null) {
            // Dispose runs before Object.Destroy; OnDestroy later calls Dispose again, and the
            // _disposed flag turns that second call into a no-op.
            instance.Dispose ();
            // Resolves to UnityEngine.Object.Destroy(Object) by its argument, not to this
            // parameterless method. It removes the component rather than its GameObject, and Unity
            // carries this out after the current frame's update, which is when OnDestroy fires.
            Destroy(instance);
            // Cleared immediately so callers see no instance even before Unity has finished
            // destroying the component.
            instance = null;
        }
    }

    /// <summary>
    /// Unity calls this when the component is destroyed, whether through Destroy above or at
    /// application shutdown; routing it through Dispose keeps teardown in one place.
    /// </summary>
    private void OnDestroy() {
        Dispose ();
    }

    /// <summary>
    /// Only the first call flips _disposed, so any number of calls from Destroy and OnDestroy leave
    /// the same state.
    /// </summary>
    void Dispose() {
        if (!_disposed) {
            _disposed = true;
        }
    }
	
}
