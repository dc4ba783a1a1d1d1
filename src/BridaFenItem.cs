/*
 * Sends item consumption, gear blacksmith, character unlock and character upgrade requests to the
 * game server as JSON POST bodies, then records how each one turned out. Each Request method
 * stores its id, serializes a dictionary of ints, marks the shared mItemState as in progress, and
 * passes its matching callback to BridaFenWebApi.GetResponseSimple. Each callback sets mLastError,
 * clears the in-progress flag, publishes the raw response as BridaFenInterface.UpdatedUserData,
 * builds a typed result with Utils.CheckTheResult, and writes it into the BridaFenWebApi globals
 * under the gResultObj lock. Callers poll ItemStatus. All four operations share one state struct
 * and one mLastError, so starting a new request before the previous callback runs overwrites the
 * pending state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyreRia;

public class BridaFenItem : MonoBehaviour {

	/// <summary>
	/// Signature shared by itemCB and DoRequest: the response body plus an error flag; DoRequest
	/// passes an empty string with true on failure.
	/// </summary>
	public delegate void ItemCallback(string response, bool error);

	public enum States {
		STATE_NONE, BLACKSMITHING, UNLOCKING, UPGRADING, CONSUMING
	}
	/// <summary>
	/// Pairs the operation started last with whether its reply is still pending; ItemStatus reads
	/// only inProgress.
	/// </summary>
	private struct ItemState {
		public States currentState;
		public bool inProgress;
	}

	/// <summary>
	/// Relative paths appended to BridaFenManager's ServerURL, so consumption posts to ServerURL +
	/// "item/consume".
	/// </summary>
	private const string ITEM_CONSUME = "item/consume";
	private const string GEAR_BLACKSMITH = "gear/blacksmith";
	private const string CHAR_UNLOCK = "character/unlock";
	private const string CHAR_UPGRADE = "character/upgrade";

	private const string ITEM_ENTITY_QUANTITY = "quantity";

	/// <summary>
	/// JSON keys for the request bodies; the blacksmith "count" key is written inline instead.
	/// </summary>
	private const string ITEM_ENTITY_ITEMID		= "itemId";
	private const string GEAR_ENTITY_ITEMID		= "gearId";
	private const string CHAR_ID				= "characterId";

	private const string ITEM_RESULT = "result";

	private int mItemID;
	private int mCharID;
	private int mItemQuanity;
	/// <summary>
	/// Each holds the raw response body after a successful callback, or an empty string after a
	/// failed one.
	/// </summary>
	private string mConsumeResult;
	private string mBlacksmithResult;
	private string mCharacterUnlockResult;
	private string mCharacterUpgradeResult;

	private ItemState mItemState;
	/// <summary>
	/// Stays UNDEFINED until the first callback or DoRequest completes, so ItemStatus reports
	/// UNDEFINED before any request.
	/// </summary>
	private BridaFenManager.StatusCode mLastError = BridaFenManager.StatusCode.UNDEFINED;

	private static BridaFenItem _itemObject = null;
	/// <summary>
	/// Created on first access as a new GameObject carrying this component and kept across scene
	/// loads; later accesses return the same component unless Unity has destroyed it, in which case
	/// the null comparison is true and a fresh one is made.
	/// </summary>
	public static BridaFenItem BridaFenItemObject
	{
		get
		{
			if( _itemObject == null )
			{
				GameObject gObj = new GameObject("BridaFenItemObject");
				_itemObject = gObj.AddComponent<BridaFenItem>();
				DontDestroyOnLoad( _itemObject );
			}
			return _itemObject;
		}
	}

	/// <summary>
	/// Dispatches on the current state; only CONSUMING has a case, so in any other state the
	/// response is dropped.
	/// </summary>
	private void itemCB( string response, bool error ) {

		switch (mItemState.currentState) {
			case States.CONSUMING:
			processConsume(response);
			break;
		}
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public BridaFenManager.StatusCode ItemStatus() {
		// A pending request takes precedence: after a failed consume followed by a started
		// blacksmith, this returns IN_PROGRESS rather than ERROR_NETWORK.
		return ((mItemState.inProgress) ? (BridaFenManager.StatusCode.IN_PROGRESS) : (mLastError));
	}

	public void RequestItemConsume( int id, int quantity )
	{
		mItemID = id;
		mItemQuanity = quantity;

		// For id 5 and quantity 2 the body is a JSON object with itemId 5 and quantity 2.
		Dictionary<string, int> entity = new Dictionary<string, int>();
		entity.Add(ITEM_ENTITY_ITEMID, mItemID);
		entity.Add(ITEM_ENTITY_QUANTITY, mItemQuanity);

		string json = MiniJSON.Json.Serialize( entity );
		
		// Set before handing off, so the callback's reset to STATE_NONE is always the later write.
		mItemState.currentState = States.CONSUMING;
		mItemState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(new BridaFenWebApi.resultCallback(RequestItemConsumeCB), "ItemConsume", BridaFenManager.GetInstance().ServerURL + ITEM_CONSUME, "POST", json );
	}

    /// <summary>
    /// アイテム消費のコールバック
    /// </summary>
    /// <param name="ret">レスポンス文字列</param>
	public void RequestItemConsumeCB( string ret )
	{
        // Either an empty body or a non-Success access code counts as a network error; mLastError
        // is set to ERROR_NETWORK on failure and to SUCCESS on success.
        if ((ret.Length == 0) || (BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Success))
        {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mConsumeResult = string.Empty;
		} else {
			mConsumeResult = ret;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}

		// Cleared whatever the outcome, so ItemStatus falls back to mLastError from here on.
		mItemState.currentState = States.STATE_NONE;
		mItemState.inProgress = false;
		
        BridaFenInterface.ItemConsumedResult consumedResult = new BridaFenInterface.ItemConsumedResult();
		
		// Published even when empty or failed, so consumers see an empty string after a failure.
		BridaFenInterface.UpdatedUserData = ret;

        // 応答からの結果を取得する
        if (ret.Length > 0)
        {
            // mResult depends only on the body passing CheckTheResult; the access code was already
            // used above for mLastError and is checked again below.
            if (!Utils.CheckTheResult(ret))
            {
                consumedResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
            }
            else
            {
                consumedResult.mResult = BridaFenInterface.ServerResultCode.Success;
            }
        }
        else
        {
            consumedResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
        }

        // 結果を返す
        lock (BridaFenWebApi.gResultObj)
        {
            // gResultData is always replaced, but gResultCode changes only when the access
            // succeeded; otherwise the value already there is kept.
            BridaFenWebApi.gResultData = consumedResult;
            if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
            {
                BridaFenWebApi.gResultCode = consumedResult.mResult;
            }
        }
    }

    /// <summary>
    /// ギアのブラックスミスを実行する
    /// </summary>
    /// <param name="id">ギアのID</param>
	public void RequestBlacksmith( int id , int count)
	{
		// count goes into the body only and is not kept in a field.
		mItemID = id;

		Dictionary<string, int> entity = new Dictionary<string, int>();
		entity.Add(GEAR_ENTITY_ITEMID, mItemID);
		// For gear 7 and count 3 the body carries gearId 7 and count 3.
		entity.Add("count", count);

		string json = MiniJSON.Json.Serialize( entity );
		
		mItemState.currentState = States.BLACKSMITHING;
		mItemState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(new BridaFenWebApi.resultCallback(RequestBlacksmithCB), "Blacksmith", BridaFenManager.GetInstance().ServerURL + GEAR_BLACKSMITH, "POST", json );
	}

    /// <summary>
    /// ブラックスミスのコールバック
    /// </summary>
    /// <param name="ret">応答文字列</param>
	private void RequestBlacksmithCB(string ret)
	{
        // 応答をチェックする
        if ((ret.Length == 0) || (BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Success))
        {
			// Same success rule as consumption: an empty body or a non-Success access code yields
			// ERROR_NETWORK.
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mBlacksmithResult = string.Empty;
		} else {
			mBlacksmithResult = ret;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}
		
		mItemState.currentState = States.STATE_NONE;
		mItemState.inProgress = false;
		
		BridaFenInterface.BlacksmithResult blacksmithResult = new BridaFenInterface.BlacksmithResult();
		
		BridaFenInterface.UpdatedUserData = ret;

        // 応答からの結果を取得する
        if (ret.Length > 0)
        {
            if (!Utils.CheckTheResult(ret))
            {
                blacksmithResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
            }
            else
            {
                blacksmithResult.mResult = BridaFenInterface.ServerResultCode.Success;
            }
        }
        else
        {
            blacksmithResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
        }

        // 結果を返す
        lock (BridaFenWebApi.gResultObj)
        {
            // Published to the same shared globals as the other callbacks, so whichever callback
            // finishes last determines gResultData.
            BridaFenWebApi.gResultData = blacksmithResult;
            if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
            {
                BridaFenWebApi.gResultCode = blacksmithResult.mResult;
            }
        }
    }

    /// <summary>
    /// キャラクターアンロックリクエスト
    /// </summary>
    /// <param name="id">キャラクターのID</param>
	public void RequestCharacterUnlock( int id )
	{
		mCharID = id;

		Dictionary<string, int> entity = new Dictionary<string, int>();
		// The body carries only characterId; unlock and upgrade send identical bodies and differ
		// only in path.
		entity.Add(CHAR_ID, mCharID);

		string json = MiniJSON.Json.Serialize( entity );
		
		mItemState.currentState = States.UNLOCKING;
		mItemState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(new BridaFenWebApi.resultCallback(RequestCharacterUnlockCB), "CharacterUnlock", BridaFenManager.GetInstance().ServerURL + CHAR_UNLOCK, "POST", json );
	}

    /// <summary>
    /// キャラクターのアンロック
    /// </summary>
    /// <param name="ret">応答文字列</param>
	public void RequestCharacterUnlockCB(string ret)
	{
        // 応答をチェックする
        if ((ret.Length == 0) || (BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Success))
        {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mCharacterUnlockResult = string.Empty;
		} else {
			mCharacterUnlockResult = ret;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}
		
		mItemState.currentState = States.STATE_NONE;
		mItemState.inProgress = false;
		
		// Built the same way as the consumption result: Success only for a non-empty body that
		// passes CheckTheResult.
		BridaFenInterface.CharacterUnlockResult unlockResult = new BridaFenInterface.CharacterUnlockResult();
		
		BridaFenInterface.UpdatedUserData = ret;
		
        // 応答からの結果を取得する
        if (ret.Length > 0)
        {
            if (!Utils.CheckTheResult(ret))
            {
                unlockResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
            }
            else
            {
                unlockResult.mResult = BridaFenInterface.ServerResultCode.Success;
            }
        }
        else
        {
            unlockResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
        }

        // 結果を返す
        lock (BridaFenWebApi.gResultObj)
        {
            BridaFenWebApi.gResultData = unlockResult;
            if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
            {
                BridaFenWebApi.gResultCode = unlockResult.mResult;
            }
        }
    }

	public void RequestCharacterUpgrade( int id )
	{
		// Overwrites the id stored by an unlock, since both character requests share mCharID.
		mCharID = id;

		Dictionary<string, int> entity = new Dictionary<string, int>();
		entity.Add(CHAR_ID, mCharID);

		string json = MiniJSON.Json.Serialize( entity );
		
		mItemState.currentState = States.UPGRADING;
		mItemState.inProgress = true;
		
		BridaFenWebApi.GetResponseSimple(new BridaFenWebApi.resultCallback(RequestCharacterUpgradeCB), "CharacterUpgrade", BridaFenManager.GetInstance().ServerURL + CHAR_UPGRADE, "POST", json );
	}

    /// <summary>
    /// キャラクターのアップグレードのコールバック
    /// </summary>
    /// <param name="ret">応答文字列</param>
	private void RequestCharacterUpgradeCB(string ret)
	{
        // 応答をチェックする
        if ((ret.Length == 0) || (BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Success))
        {
			mLastError = BridaFenManager.StatusCode.ERROR_NETWORK;
			mCharacterUpgradeResult = string.Empty;
		} else {
			mCharacterUpgradeResult = ret;
			mLastError = BridaFenManager.StatusCode.SUCCESS;
		}
		
		mItemState.currentState = States.STATE_NONE;
		mItemState.inProgress = false;
		
		// Result classification matches the other callbacks; only the publishing step below
		// differs.
		BridaFenInterface.CharacterUpgradeResult upgradeResult = new BridaFenInterface.CharacterUpgradeResult();
		
		BridaFenInterface.UpdatedUserData = ret;

        // 応答からの結果を取得する
        if (ret.Length > 0)
        {
            if (!Utils.CheckTheResult(ret))
            {
                upgradeResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
            }
            else
            {
                upgradeResult.mResult = BridaFenInterface.ServerResultCode.Success;
            }
        }
        else
        {
            upgradeResult.mResult = BridaFenInterface.ServerResultCode.ConnectionError;
        }

        // 結果を返す
        lock (BridaFenWebApi.gResultObj)
        {
            // Unlike the other three callbacks, gResultData is replaced only when the access
            // succeeded; on failure both globals keep their previous values.
            if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
            {
                BridaFenWebApi.gResultData = upgradeResult;
                if (BridaFenWebApi.gAccessResultCode == BridaFenInterface.ServerResultCode.Success)
                {
                    BridaFenWebApi.gResultCode = upgradeResult.mResult;
                }
            }
        }
    }
	
	/// <summary>
	/// Returns the state to idle without touching mLastError or storing the response.
	/// </summary>
	private void processConsume(string response) {
		mItemState.currentState = States.STATE_NONE;
		mItemState.inProgress = false;
	}

	/// <summary>
	/// Posts the form with WWW and waits until it finishes or times out, then lets CheckWWWResult
	/// set mLastError. The callback receives the body on SUCCESS, otherwise an empty string with
	/// the error flag.
	/// </summary>
	private IEnumerator DoRequest( ItemCallback callBack, string uri, WWWForm form ) {
		WWW www = new WWW(uri, form);

		// Runs the wait on the shared object's coroutine runner; yielding the Coroutine suspends
		// here until CheckTimeout ends.
		yield return BridaFenItemObject.StartCoroutine(CheckTimeout( www, 32f ));
		
		mLastError = BridaFenManager.GetInstance().CheckWWWResult( www );
		
		if (mLastError == BridaFenManager.StatusCode.SUCCESS) {
			callBack( www.text, false );
		} else {
			callBack( string.Empty, true );
		}
	}

	/// <summary>
	/// Polls once per frame until the request is done or timeout seconds of Time.time have passed.
	/// With 32f, a request started at time 10 stops waiting once Time.time reaches 42.
	/// </summary>
	private IEnumerator CheckTimeout (WWW www, float timeout) {
		float requestTime = Time.time;
		while (!www.isDone)
			if (Time.time - requestTime < timeout)
				yield return null;
			else
				break;
		// Waits one more frame after the loop ends, whether it ended by completion or by timeout.
		yield return null;
	}

}
