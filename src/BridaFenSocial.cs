/*
 * Wraps the game's social features in one persistent component: Mobage SocialService calls for the
 * community and bank UI, the gem balance, and ASC item listing and purchase; server web calls for
 * leaderboards, friends, friend activity and rank; and a Facebook app request followed by a server
 * invite. Each request method sets mSocialState to its state with inProgress true, and its
 * callback clears inProgress and records mLastError. Server callbacks build a BridaFenInterface
 * result object and publish it to BridaFenWebApi.gResultData under lock. They copy its code to
 * gResultCode only when gAccessResultCode is Success. Update polls each frame and moves the ASC
 * item list to ASC_RESULTREADY by fetching item images one step at a time. Callers poll InProcess,
 * IsResultReady or IsASCResultREady.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using static ThreadManager;
using CyreRia;
using Facebook;
using MiniJSON;
using Mobage;

public class BridaFenSocial : MonoBehaviour {
	/// <summary>
	/// Relative paths appended to BridaFenManager's ServerURL; LEADERBOARD_PAGE takes the page
	/// number at its end.
	/// </summary>
	private const string LEADERBOARD_MINE = "pvp/leaderboard/mypage";
	private const string LEADERBOARD_PAGE = "pvp/leaderboard/page/";
	private const string LEADERBOARD_FRIENDS = "pvp/leaderboard/friends";
	private const string FACEBOOK_INVITE = "fb/invite";
	private const string FACEBOOK_FRIENDSLIST = "fb/friendslist";
	private const string FEED_ACTIVITY = "feed/friendactivity";
	private const string GET_MYRANK = "pvp/leaderboard/myrank";

	/// <summary>
	/// JSON key that carries the invitee id array in the body InviteFriendsWebAPI builds.
	/// </summary>
	private const string INVITE_TO = "to";

	/// <summary>
	/// Shared by every request: currentState says which operation ran last, and inProgress is true
	/// from the request until its callback runs.
	/// </summary>
	private SocialState mSocialState;
	/// <summary>
	/// Item list from the last successful getASCItems callback; PurchaseASCItem and
	/// GetASCResultItemData index into it.
	/// </summary>
	private List<ItemData> mItems;
	/// <summary>
	/// Image bytes appended in item order by Update, so entry i belongs to mItems[i].
	/// </summary>
	private List<byte[]> mItemImages;
	private string mLBResult;
	private int mCurrentBalance;
	/// <summary>
	/// Set true when this class opens a UI, and otherwise follows the Mobage visibility
	/// notifications wired in Awake.
	/// </summary>
	private bool mUIVisible = false;
	/// <summary>
	/// Ids kept across the Facebook dialog so FBInviteCallback can pass them to
	/// InviteFriendsWebAPI.
	/// </summary>
	private List<string> mInvitees;
	/// <summary>
	/// Handshake between Update and requestImageFileCB: Requested means a fetch or reuse was
	/// started for the current index, Ready means mImageData holds its bytes.
	/// </summary>
	private byte[] mImageData;
	private bool mImageDataReady = false;
	private bool mImageDataRequested = false;
	/// <summary>
	/// Progress of the image loop; Update finishes once mItemsCurrentIndex reaches mItemsCount.
	/// </summary>
	private int mItemsCount;
	private int mItemsCurrentIndex;
	/// <summary>
	/// Outcome of the most recent callback; it stays UNDEFINED until the first one runs.
	/// </summary>
	private BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;

	//===============================================
	public enum	States	{
		STATE_NONE = 0,
		SHOWING_COMMUNITY_UI,
		GETTINGLEADERBOARD,
		GETTING_CURRENT_BALANCE,
		GETTING_ASC_ITEMS,
		PURCHASING_ASC_ITEM,
		INVITING,
		RESULTREADY,
		ASC_RESULTALMOSTREADY,
		ASC_RESULTREADY
	};
	//===============================================
	#region Properties
	private static BridaFenSocial _socialObject = null;
	public bool UIVisible {
		get {
			return mUIVisible;
		}
	}
	public string LeaderboardResult {
		get {
			return mLBResult;
		}
	}
	public int CurrentBalance {
		get {
			return mCurrentBalance;
		}
	}
	public BridaFenManager.StatusCode GetSocialStatus {
		get { return mLastError; }
	}
	#endregion
	private struct SocialState {
		public States	currentState;
		public bool inProgress;
	}
	//===============================================
	private void getCurrentBalanceCB(SimpleAPIStatus status, Error error, string currencyName, string currencyIconUri, int balance)
	{
		// The balance is stored before the error check.
		mCurrentBalance = balance;

		// On error the state drops to STATE_NONE, which IsResultReady also counts as done. On
		// success it stays GETTING_CURRENT_BALANCE, and Update turns it into RESULTREADY once
		// inProgress is false.
		if(error != null) {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mSocialState.currentState = States.STATE_NONE;
		} else {
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}
		mSocialState.inProgress = false;
	}
	//===============================================
	private void getASCItemsCB(SimpleAPIStatus status, Error error, List<ItemData> items)
	{
		if(error != null) {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
		} else {
			mItems = items;
			mItemsCount = items.Count;
			mItemsCurrentIndex = 0;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}
		// Either branch moves to ASC_RESULTALMOSTREADY, so Update's image loop decides when
		// ASC_RESULTREADY is reached, not this callback.
		mSocialState.currentState = States.ASC_RESULTALMOSTREADY;
		mSocialState.inProgress = false;
	}
	//===============================================
	private void purchaseASCItemCB(CancelableAPIStatus status, Error error)
	{
		// Maps Mobage's three outcomes to one status: OK gives SUCCESS, Cancel gives CANCEL, and
		// anything else gives ERROR_NETWORK. GetASCResult returns it once IsASCResultREady is
		// true.
		if(status == CancelableAPIStatus.CancelableAPIStatusOK) {
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		} else if(status == CancelableAPIStatus.CancelableAPIStatusCancel) {
			mLastError = BridaFenManager.StatusCode.CANCEL;
		} else {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
		}
		mSocialState.currentState = States.ASC_RESULTREADY;
		mSocialState.inProgress = false;
	}
	//===============================================
	#region Unity standard functions
	public static BridaFenSocial BridaFenSocialObject {
		get	{
			// The component is created lazily on first access and kept across scene loads; every
			// later access returns the same instance.
			if( _socialObject == null )	{
				GameObject socialObj = new GameObject("DeNAsocialObject");
				_socialObject = socialObj.AddComponent<BridaFenSocial>();
				DontDestroyOnLoad(_socialObject);
			}
			
			return _socialObject;
		}
	}
	//===============================================
	private void Awake()
	{
		// Keeps mUIVisible in step with Mobage's own UI, so it returns to false when the community
		// or bank UI closes.
		Mobage.Mobage.MobageUIVisible += delegate(Mobage.Mobage.MobageUIVisibleNotification notification)
		{
			mUIVisible = notification.visible;
		};
	}
	//===============================================
	private void Start ()
	{
	}
	//===============================================
	private void Update ()
	{
		// Only the balance and ASC image states do work here; the other states wait for their
		// callbacks.
		switch(mSocialState.currentState) {
		case States.STATE_NONE:
			break;
		case States.SHOWING_COMMUNITY_UI:
			break;
		case States.GETTING_CURRENT_BALANCE:
			// Reads the singleton's state, which is this instance when the component was made
			// through BridaFenSocialObject.
			if(!BridaFenSocial.BridaFenSocialObject.mSocialState.inProgress) {
				BridaFenSocial.BridaFenSocialObject.mSocialState.currentState = States.RESULTREADY;
			}
			break;
		case States.ASC_RESULTALMOSTREADY:
			// Each frame takes at most one step for the current item: finish the loop, store a
			// finished image, or start the next fetch.
			if(mItemsCurrentIndex >= mItemsCount) {
				mSocialState.currentState = States.ASC_RESULTREADY;
				break;
			} else if(mImageDataRequested && mImageDataReady) {
				// Appending and then advancing keeps mItemImages aligned with mItems by index.
				mItemImages.Add(mImageData);
				mImageDataReady = false;
				mImageDataRequested = false;
				mItemsCurrentIndex++;
			} else if(!mImageDataRequested){
				//同じ画像をリクエストしない為の措置
				//一個前の画像と上限画像が同じならリクエストせずに
				//フラグを立てる。
				if(mItemsCurrentIndex != 0) {
					// Example: for URLs A, A, B, image A is fetched for item 0, mImageData is
					// reused for item 1 without a request, and B is fetched for item 2.
					if(mItems[mItemsCurrentIndex-1].imageUrl == mItems[mItemsCurrentIndex].imageUrl) {
						mImageDataReady = true;		//過去の画像利用
					} else {
						RequestImageFile(mItems[mItemsCurrentIndex].imageUrl);
						// Cleared after the request so the loop waits until requestImageFileCB
						// sets it.
						mImageDataReady = false;
					}
				} else {
					RequestImageFile(mItems[mItemsCurrentIndex].imageUrl);
					mImageDataReady = false;
				}
				mImageDataRequested = true;
			}
			break;
		}
	}
	#endregion

	//===============================================
	#region Bussiness logic
	//----------------------------------------------------
	// 処理中か
	//----------------------------------------------------
	public bool InProcess()
	{
		return mSocialState.inProgress;
	}
	//----------------------------------------------------
	// コミュニティーUI表示
	//----------------------------------------------------
	public void ShowCommunityUI()
	{
		mUIVisible = true;
		mSocialState.currentState = States.SHOWING_COMMUNITY_UI;
		// The two UI states have no callback in this class, so inProgress stays true until a later
		// request's callback clears it.
		mSocialState.inProgress = true;
		SocialService.showCommunityUI();
	}
	//----------------------------------------------------
	// C&Cの銀行UI表示
	//----------------------------------------------------
	public void ShowBankUI()
	{
		mUIVisible = true;
		mSocialState.currentState = States.SHOWING_COMMUNITY_UI;
		mSocialState.inProgress = true;
		SocialService.openBankDialog();
	}
	//----------------------------------------------------
	// BridaFen Leader board (my page)
	// parameter : page - GetLeaderboard( 3 ) =>
	//  Get page 3 that contains users' infomation.
	//  Defalut parameter is -1, it means get my page.
	//----------------------------------------------------
	public void GetLeaderboard(int page = -1)
	{
		// Example: page -1 requests LEADERBOARD_MINE, and page 3 requests
		// "pvp/leaderboard/page/3".
		string uriStr;
		
		if(page == -1) {
			uriStr = LEADERBOARD_MINE;
		} else {
			uriStr = LEADERBOARD_PAGE + page.ToString();
		}
		
		mSocialState.currentState = States.GETTINGLEADERBOARD;
		mSocialState.inProgress = true;
		BridaFenWebApi.GetResponseSimple(
				new BridaFenWebApi.resultCallback(GetLeaderboardCB),
				"GetLeaderboard",
				BridaFenManager.GetInstance().ServerURL + uriStr,
				"GET",
				null);
	}
	//-----------------------------------------------
	private void GetLeaderboardCB(string res) {
		// mLastError reports SUCCESS whatever the content; the real outcome goes into
		// result.mResult.
		mLastError = BridaFenManager.StatusCode.SUCCESS;
		Utils.DLog("H: Get leaderboard result : " + res);

		mLBResult = res;
		mSocialState.inProgress = false;

		BridaFenInterface.FetchLeaderboardsResult  result
			= new BridaFenInterface.FetchLeaderboardsResult();

		// The raw response goes to BridaFenInterface.UpdatedUserData before it is parsed.
		BridaFenInterface.UpdatedUserData = res;
		// 正常に帰ってきたときの処理
		if( res.Length > 0 ) {
			// リーダボード情報を取得
			result.mEntries
				= BridaFenInterfaceList.ProcessLeaderboard( res, false );
			
			// A null list from ProcessLeaderboard is reported as ConnectionError, the same as an
			// empty response.
			if( result.mEntries != null ) {
				result.mResult = BridaFenInterface.ServerResultCode.Success;
			} else {
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		} else {
			// 取得データなし
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		// The result object is always published. gResultCode is overwritten only when the
		// transport itself succeeded; otherwise it is left as it is.
		lock( BridaFenWebApi.gResultObj )
		{
			BridaFenWebApi.gResultData = result;
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode = result.mResult;
			}
		}
	}
	
	//----------------------------------------------------
	// BridaFen 現在所有していGemの量を取得
	//----------------------------------------------------
	public void GetCurrentBlanance()
	{
		mSocialState.currentState = States.GETTING_CURRENT_BALANCE;
		mSocialState.inProgress = true;
			// The delegate is bound to the singleton, so the callback updates that instance's
			// fields.
			var callBack = new SocialService.getCurrentBalance_onCompleteCallback(BridaFenSocialObject.getCurrentBalanceCB);
			SocialService.getCurrentBalance(callBack);
	}
	//----------------------------------------------------
	// 処理が終了しているか
	//----------------------------------------------------
	public bool IsResultReady()
	{
		if(mSocialState.currentState == States.RESULTREADY ||
			mSocialState.currentState == States.STATE_NONE) {
			return true;
		}
		return false;
	}
	//----------------------------------------------------
	// ASC処理が終了しているか
	//----------------------------------------------------
	public bool IsASCResultREady()
	{
		if(mSocialState.currentState == States.ASC_RESULTREADY) {
			return true;
		}
		return false;
	}
	//----------------------------------------------------
	// ASC処理結果取得
	//----------------------------------------------------
	public BridaFenManager.StatusCode GetASCResult()
	{
		// A single field shared by all operations, so read it before starting another request.
		return mLastError;
	}
	//----------------------------------------------------
	// ASC処理商品データ取得
	//----------------------------------------------------
	public List<BridaFenInterface.ASCItem> GetASCResultItemData()
	{
		List<BridaFenInterface.ASCItem> res = new List<BridaFenInterface.ASCItem>();
		int counter = 0;

		// Call only after IsASCResultREady, so mItemImages has one entry per item. Each ASCItem
		// gets index equal to its list position.
		foreach(ItemData item in mItems) {
			BridaFenInterface.ASCItem buffer = new BridaFenInterface.ASCItem();
			buffer.itemId = item.itemId;
			buffer.name = item.name;
			buffer.price = item.price;
			buffer.longDescription = item.longDescription;
			buffer.image = mItemImages[counter++];
			buffer.originPriceLabel = item.originPriceLabel;
			buffer.originCurrencyLabel = item.originCurrencyLabel;
			buffer.itemForCash = item.itemForCash;
			buffer.originPrice = item.originPrice;
			buffer.currency = item.currency;
			buffer.index = res.Count;
			res.Add(buffer);
		}

		return res;
	}
	//----------------------------------------------------
	// ASCアイテム情報リクエスト
	//----------------------------------------------------
	public void GetASCItems()
	{
		mSocialState.currentState = States.GETTING_ASC_ITEMS;
		mSocialState.inProgress = true;
		// A new image list for each listing, so images from an earlier call are not mixed in.
		mItemImages = new List<byte[]>();
			var callBack = new SocialService.getASCItems_onCompleteCallback(BridaFenSocialObject.getASCItemsCB);
			SocialService.getASCItems(callBack);
	}
	//----------------------------------------------------
	// ASCアイテム購入リクエスト
	//----------------------------------------------------
	public void PurchaseASCItem (int index)
	{
		// index is a position in mItems, matching the index field that GetASCResultItemData
		// returns.
		ItemData purchaseItem = mItems[index];
		mSocialState.currentState = States.PURCHASING_ASC_ITEM;
		mSocialState.inProgress = true;
			var callBack = new SocialService.purchaseASCItem_onCompleteCallback(BridaFenSocialObject.purchaseASCItemCB);
		SocialService.purchaseASCItem(purchaseItem, callBack);
	}

	//----------------------------------------------------
	// FBフレンドのみリーダーボード取得
	//----------------------------------------------------
	public void GetLeaderboardFriends()
	{
		// The token comes from the login singleton and is passed as a form-style body.
		string body = "fbtoken=" + BridaFenLogin.BridaFenLoginObject.FBToken;
		
		// GetFriendsList, FeedFriendActivity and GetMyRanking use GETTINGLEADERBOARD as well, so
		// currentState does not tell these requests apart.
		mSocialState.currentState = States.GETTINGLEADERBOARD;
		mSocialState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(
				new BridaFenWebApi.resultCallback(GetLeaderboardFriendsCB),
				"GetLeaderboardFriends",
				BridaFenManager.GetInstance().ServerURL + LEADERBOARD_FRIENDS,
				"GET",
				body);
	}
	//-----------------------------------------------
	private void GetLeaderboardFriendsCB(string res) {
		mLastError = BridaFenManager.StatusCode.SUCCESS;
		mSocialState.inProgress = false;
		
		// Passing true to ProcessLeaderboard selects its friends parsing; otherwise the flow
		// matches GetLeaderboardCB.
		BridaFenInterface.FBFindLeaderboardFriendsResult  result
			= new BridaFenInterface.FBFindLeaderboardFriendsResult();
		
		BridaFenInterface.UpdatedUserData = res;
		// 正常に帰ってきたときの処理
		if( res.Length > 0 ) {
			// リーダボード情報を取得
			result.mLeaderboardList
				= BridaFenInterfaceList.ProcessLeaderboard( res, true );
			
			if( result.mLeaderboardList != null ) {
				result.mResult = BridaFenInterface.ServerResultCode.Success;
			} else {
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		} else {
			// 取得データなし
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock( BridaFenWebApi.gResultObj )
		{
			BridaFenWebApi.gResultData = result;
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode = result.mResult;
			}
		}
	}
	//----------------------------------------------------
	// FB招待（FB API）
	//----------------------------------------------------
	private void FBInviteCallback(FBResult response)
	{ 
		// Classifies the dialog reply. Null JSON, cancelled true, an error_code key, or an error
		// message with both markers counts as failure, and anything else goes on to the server
		// invite.
		Dictionary<string, object> res
			= Json.Deserialize(response.Text) as Dictionary<string, object>;

		var isError = false;
		// リクエスト送信前、キャンセル時	
		if (res == null)
		{
			isError = true;
		}
		else if (res.ContainsKey("cancelled"))
		{
			var cancelled = Convert.ToBoolean(res["cancelled"]);

			if (cancelled)
			{
				isError = true;
			}
		}
		// エラー時	
		else if (res.ContainsKey("error_code"))
		{
			isError = true;
		}
		else if (res.ContainsKey("error"))
		{
			string errorMsg = Convert.ToString(res["error"]);
			// Example: an error text containing both "httpResponseCode" and "-1" anywhere is a
			// failure; an error lacking either falls through as success.
			int httpindex = errorMsg.IndexOf("httpResponseCode");
			int negative1index = errorMsg.IndexOf("-1");

			if (httpindex >= 0 && negative1index >= 0) {
				isError = true;
			}
		}
		
		// The failure path makes no server call. It publishes a FriendInviteResult with
		// ConnectionError and sets gResultCode to Success, so the caller reads the failure from
		// the result object.
		if( isError ) {
			mLastError = BridaFenManager.StatusCode.SUCCESS;
			mSocialState.inProgress = false;

			BridaFenInterface.FriendInviteResult  result
				= new BridaFenInterface.FriendInviteResult();
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			
			lock( BridaFenWebApi.gResultObj )
			{
				BridaFenWebApi.gResultData = result;
				BridaFenWebApi.gResultCode = BridaFenInterface.ServerResultCode.Success;
			}
		}
		else {
			// Forwards the ids stored by InviteFriend or InviteFriends; calling InviteFriendsFBs
			// directly leaves mInvitees as it was.
			InviteFriendsWebAPI( mInvitees );
		}
	}
	public void InviteFriend( string playerId )
	{
		// Wraps the single id in a list so both entry points share InviteFriendsFBs.
		List<string> ids = new List<string>();
		ids.Add( playerId );
		List<string> playerIds = ids;
		
		mInvitees = playerIds;
		InviteFriendsFBs( playerIds );
	}	
	public void InviteFriends( List<string> playerIds )
	{
		mInvitees = playerIds;
		InviteFriendsFBs( playerIds );
	}
	public void InviteFriendsFBs( List<string> playerIds )
	{
		string[]            fb_id = playerIds.ToArray();
		
		FacebookDelegate fb_delegate = new FacebookDelegate(FBInviteCallback);


		// Opens the Facebook request dialog to the given ids with empty data and title;
		// FBInviteCallback handles the reply.
		FB.AppRequest(
			"Come play Pirate Bash!",
			fb_id,
			string.Empty,
			null,
			null,
			string.Empty,
			string.Empty,
			fb_delegate);

	}
	//----------------------------------------------------
	// FB招待（BridaFenWebAPI）
	//----------------------------------------------------
	public void InviteFriendsWebAPI( List<string> playerIds )
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		// Json.Serialize writes this integer as the text 9999, and the Replace below swaps that
		// text for the quoted id array.
		param.Add( INVITE_TO, (int)9999 );
		param.Add( "fbtoken", BridaFenLogin.BridaFenLoginObject.FBToken );
		string body = Json.Serialize( param );
		
		// Example: ids a and b build "[\"a\", \"b\", "; removing the last two characters and
		// adding "]" gives ["a", "b"], so the body becomes {"to":["a", "b"],"fbtoken":...}.
		string fb_ids = "[";
		foreach( string elem in playerIds ) {
			fb_ids += "\"" + elem + "\", ";
		}
		int endIndex = fb_ids.Length;
		string tmp = fb_ids.Remove( endIndex - 2, 2);
		tmp += "]";

		
		string body_send = body.Replace( "9999", tmp );

		mSocialState.currentState = States.INVITING;
		mSocialState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(
				new BridaFenWebApi.resultCallback(InviteFriendsCB),
				"InviteFriends",
				BridaFenManager.GetInstance().ServerURL + FACEBOOK_INVITE,
				"POST",
				body_send);
	}
	//-----------------------------------------------
	private void InviteFriendsCB(string res) {
		// Success needs a non-empty body that CheckReturnResult accepts; && skips the check when
		// the body is empty.
		mLastError = BridaFenManager.StatusCode.SUCCESS;
		mSocialState.inProgress = false;

		BridaFenInterface.FriendInviteResult  result
			= new BridaFenInterface.FriendInviteResult();
		
		BridaFenInterface.UpdatedUserData = res;
		// 正常に帰ってきたときの処理
		if( res.Length > 0 &&
			BridaFenInterfaceList.CheckReturnResult( res ) ) {
			result.mResult = BridaFenInterface.ServerResultCode.Success;
		}
		else {
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock( BridaFenWebApi.gResultObj )
		{
			BridaFenWebApi.gResultData = result;
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode = result.mResult;
			}
		}
	}
	//----------------------------------------------------
	// FB招待リスト取得
	//----------------------------------------------------
	public void GetFriendsList( int startindex, int count )
	{
		string body = "fbtoken=" + BridaFenLogin.BridaFenLoginObject.FBToken;

		mSocialState.currentState = States.GETTINGLEADERBOARD;
		mSocialState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(
				new BridaFenWebApi.resultCallback(GetFriendsListCB),
				"GetFriendsList",
				BridaFenManager.GetInstance().ServerURL + FACEBOOK_FRIENDSLIST,
				"GET",
				body);
	}
	//-----------------------------------------------
	private void GetFriendsListCB(string res) {
		// Same publish pattern as the leaderboard callbacks, with ProcessFriendsList doing the
		// parsing.
		mLastError = BridaFenManager.StatusCode.SUCCESS;
		mSocialState.inProgress = false;
		
		BridaFenInterface.FetchFriendsListResult  result
			= new BridaFenInterface.FetchFriendsListResult();
		
		BridaFenInterface.UpdatedUserData = res;
		// 正常に帰ってきたときの処理
		if( res.Length > 0 ) {
			// フレンドリスト情報を取得
			result.mEntries
				= BridaFenInterfaceList.ProcessFriendsList( res );
			
			if( result.mEntries != null ) {
				result.mResult = BridaFenInterface.ServerResultCode.Success;
			} else {
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		} else {
			// 取得データなし
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock( BridaFenWebApi.gResultObj )
		{
			BridaFenWebApi.gResultData = result;
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode = result.mResult;
			}
		}
	}
	//----------------------------------------------------
	// FB活動履歴表示
	//----------------------------------------------------
	public void FeedFriendActivity()
	{
		mSocialState.currentState = States.GETTINGLEADERBOARD;
		mSocialState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(
				new BridaFenWebApi.resultCallback(FeedFriendActivityCB),
				"FeedFriendActivity",
				BridaFenManager.GetInstance().ServerURL + FEED_ACTIVITY,
				"GET",
				null);
	}
	//-----------------------------------------------
	private void FeedFriendActivityCB(string res) {
		mLastError = BridaFenManager.StatusCode.SUCCESS;
		mSocialState.inProgress = false;
		
		BridaFenInterface.FetchFriendActivityHistoryResult  result
			= new BridaFenInterface.FetchFriendActivityHistoryResult();
		
		BridaFenInterface.UpdatedUserData = res;
		// 正常に帰ってきたときの処理
		if( res.Length > 0 ) {
			// 最終確認時刻を保存
			result.mLastBonusHelpRequestedCheckedTime = Convert.ToInt32(Utils.GetTimestamp( res ));
			PlayerInfoScript.GetInstance().SaveData.LastTimeBonusHelpRequestedChecked = result.mLastBonusHelpRequestedCheckedTime;
			PlayerInfoScript.GetInstance().Save();
			
			// フレンド活動履歴情報を取得
			result.mEntries
				= BridaFenInterfaceList.ProcessFeedFriendActivity( res );
			
			if( result.mEntries != null ) {
				result.mResult = BridaFenInterface.ServerResultCode.Success;
			} else {
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		} else {
			// 取得データなし
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock( BridaFenWebApi.gResultObj )
		{
			BridaFenWebApi.gResultData = result;
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode = result.mResult;
			}
		}
	}
	//----------------------------------------------------
	// 自分の順位を表示
	//----------------------------------------------------
	public void GetMyRanking()
	{
		mSocialState.currentState = States.GETTINGLEADERBOARD;
		mSocialState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(
				new BridaFenWebApi.resultCallback(GetMyRankingCB),
				"getmyrank",
				BridaFenManager.GetInstance().ServerURL + GET_MYRANK,
				"GET",
				null);
	}
	//-----------------------------------------------
	private void GetMyRankingCB(string res) {
		mLastError = BridaFenManager.StatusCode.SUCCESS;
		mSocialState.inProgress = false;
		
		BridaFenInterface.GetMyRankResult  result
			= new BridaFenInterface.GetMyRankResult();
		
		BridaFenInterface.UpdatedUserData = res;
		// 正常に帰ってきたときの処理
		if( res.Length > 0 ) {
			// 順位を取得
			result.mMyRanking
				= BridaFenInterfaceList.ProcessMyRanking( res );
			
			// ProcessMyRanking returns -1 when no rank could be read, and that is reported as
			// ConnectionError.
			if( result.mMyRanking != -1 ) {
				result.mResult = BridaFenInterface.ServerResultCode.Success;
			} else {
				result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
			}
		} else {
			// 取得データなし
			result.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
		}
		
		lock( BridaFenWebApi.gResultObj )
		{
			BridaFenWebApi.gResultData = result;
			if(BridaFenWebApi.gAccessResultCode
				== BridaFenInterface.ServerResultCode.Success) {
				BridaFenWebApi.gResultCode = result.mResult;
			}
		}
	}

	//===============================================
	public void RequestImageFile(string uri) {
		// Fetches the URI as a WWW job through ThreadManager; requestImageFileCB receives the
		// finished AccessJob.
		ThreadManagerObject.RequestAccess(
			new Action<AccessJob>(requestImageFileCB),
			uri,
			"WWW",
			null
		);
	}
	private void requestImageFileCB(object res)	{
		AccessJob job=res as AccessJob;
		// Only stores the bytes and sets Ready; Update appends them on its next pass.
		mImageData = job.AccessResultObj;
		mImageDataReady = true;
	}
	#endregion
}
