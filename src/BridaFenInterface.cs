/*
 * Each Call* method turns a typed request into arguments for the matching BridaFenManager
 * singleton method, passing the caller's callback along unchanged. Stage, PvP, bonus stage and
 * help calls first build a JSON body with MiniJSON; the others pass plain ids or nothing. Static
 * fields cache the store, gacha, bank and friends lists between calls, and ResetServerLists drops
 * them together. SetStoreList must run before CallContinue or CallRefillBattleEnergy, and
 * SetGachaList before CallGachaSpin, because those calls look up the cached offer. The nested
 * result, request and entry classes are plain field holders, apart from the helpers that build and
 * read the bonus stage payload and check the daily bonus stage limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using CyreRia;

/// <summary>
/// Client facade of the game server: each Call* hands its request to the BridaFenManager method
/// that serves it, and BridaFenManager.Update later passes the result to the callback. It also
/// keeps the store, gacha, bank and friends lists the screens read.
/// </summary>
public static class BridaFenInterface
{
	/// <summary>
	/// One callback shape serves every Call*, whatever the request; the result arrives untyped as
	/// object.
	/// </summary>
	public delegate void BridaFenInterfaceOnCompleteCallback(object result);

	/// <summary>
	/// Success is the first member and so has the value 0.
	/// </summary>
	public enum ServerResultCode
	{
		Success,
		UnknownError,
		ConnectionError,
		Uninitialized,
		ServerVersionMismatch,
		NewPatchToDownload,
		UnrecoverableError,
		DontGoBack,
		MaintenanceMode,
		BonusStageNotAvailable,
		UserCancelled
	}

	/// <summary>
	/// Chest kinds; the values index GachaList.mEntries.
	/// </summary>
	public enum GachaType { Standard, PremiumCoins, SpecialCoins, Count }

	public enum GiftType { CurrencyGift, ShipGift, TreasurePackGift, PirateGift, PremiumCurrencyGift }

	/// <summary>
	/// The friends list names a friend not yet invited CanInvite; the screens that invite check NotInvited.
	/// </summary>
	public enum FriendInviteState { NotInvited, CanInvite = NotInvited, AlreadyInvited, AlreadyPlaying }

	/// <summary>
	/// The stage end calls send the outcome by ToString, so renaming a member changes the text the
	/// server receives.
	/// </summary>
	public enum StageOutcome { Cleared, Quit, Restart, OutOfTurns, PlayerCrewDied, PvP_win, PvP_lose, PvP_draw, Bonus_Cleared, Bonus_Incomplete }

	/// <summary>
	/// Store productType of a ship offer (its productId is the ship's DeNAID), of the continue
	/// offer and of the battle energy refill offer.
	/// </summary>
	private const int PRODUCT_TYPE_SHIP = 3;
	/// <summary>
	/// GetStoreOffer returns the first offer of a given type, so each of these two constants
	/// selects exactly one store entry.
	/// </summary>
	private const int PRODUCT_TYPE_CONTINUE = 2;
	private const int PRODUCT_TYPE_BATTLE_ENERGY = 4;

	/// <summary>
	/// BridaFenManager.StoreTransaction type whose result is a plain TransactionResult.
	/// </summary>
	private const int STORE_TYPE_COINS = 4;

	/// <summary>
	/// A bonus stage can be started at most this many times within any window of SECONDS_PER_DAY
	/// seconds; see IsUnderDailyBonusLimit.
	/// </summary>
	private const int BONUS_STAGES_PER_DAY = 3;
	private const int SECONDS_PER_DAY = 24 * 60 * 60;
	/// <summary>
	/// 512 * 1024 = 524288, passed as the size argument of Utils.AppendFile for network.log.
	/// </summary>
	private const int LOG_FILE_SIZE = 512 * 1024;

	//************************************
	// Results
	//************************************

	public class TransactionResult
	{
		/// <summary>
		/// Set explicitly because an int-backed enum defaults to 0, which is Success; a result that
		/// no reply fills in therefore never reads as a success.
		/// </summary>
		public ServerResultCode mResult = ServerResultCode.Uninitialized;
	}

	public class BridaFenBinaryResult : TransactionResult { public byte[] mBinarydata; }
	public class GetBalanceResult : TransactionResult { public int mBalance; }
	public class DeNAUIDialogResult : TransactionResult {}
	public class SaveTutorialResult : TransactionResult {}
	public class ItemConsumedResult : TransactionResult {}
	public class BlacksmithResult : TransactionResult {}
	public class CharacterUnlockResult : TransactionResult {}
	public class CharacterUpgradeResult : TransactionResult {}
	public class ClaimGiftResult : TransactionResult {}
	public class FriendInviteResult : TransactionResult {}
	public class BonusStageHelpResult : TransactionResult {}
	public class BonusStagePendingHelpResult : TransactionResult {}
	public class GetMyRankResult : TransactionResult { public int mMyRanking; }
	public class GiftHistoryResult : TransactionResult { public List<GiftHistoryEntry> mEntries; }
	public class FetchLeaderboardsResult : TransactionResult { public List<LeaderboardEntry> mEntries; }
	public class FBFindLeaderboardFriendsResult : TransactionResult { public List<LeaderboardEntry> mLeaderboardList; }
	public class FBFindOpponentFriendsResult : TransactionResult { public List<MatchmakingResult> mOpponentList; }
	public class StartMatchmakingResult : TransactionResult { public List<MatchmakingResult> mResults; }
	public class FetchFriendsListResult : TransactionResult { public List<FriendEntry> mEntries; }
	public class FetchASCItemListResult : TransactionResult { public List<ASCItem> mItemList; }
	public class GachaSpinResult : TransactionResult { public ReceivedItem mReceivedGear; public ReceivedItem mReceivedTreasure; }

	public class FetchFriendActivityHistoryResult : TransactionResult
	{
		public List<FriendActivityEntry> mEntries;
		public int mLastBonusHelpRequestedCheckedTime;
	}

	public class FetchStoreListResult : TransactionResult
	{
		public string mRawJsonData;
		public StoreList mStoreList;
	}

	public class FetchGachaListResult : TransactionResult
	{
		public string mRawJsonData;
		public GachaList mGachaList;
	}

	public class FetchMyDuelHistoryResult : TransactionResult
	{
		public List<DuelHistoryEntry> mEntries;
		public int mLastAttackCheckedTime;
		public int TotalPVPWins;
		public int TotalPVPLosses;
		public int CurrentPVPWinStreak;
		public int BestPVPWinStreak;
	}

	public class PurchaseShipResult : TransactionResult
	{
		public int mitemId;
		public int mtype;
		public int mquantity;
	}

	public class PurchasePirateResult : TransactionResult
	{
		public int mitemId;
		public int mtype;
		public int mquantity;
	}

	public class StageBeginResult : TransactionResult
	{
		/// <summary>
		/// Three entries, matching the three pirate slots used by every request and result here.
		/// </summary>
		public bool[] mPirateDropsLoot = new bool[3];
		public EnemyPirate[] mPvpEnemyPirates = new EnemyPirate[3];
		public int mPvpWorld;
	}

	public class StageEndResult : TransactionResult
	{
		public int mPlayerAndPirateExpChange;
		public int mSilverCoinsChange;
		public int mStageStars;
		public int mRankPointsChange;
		public List<ReceivedItem> mReceivedLoot = new List<ReceivedItem>();
		public List<ReceivedItem> mReceivedQuestRewards = new List<ReceivedItem>();
		public ReceivedItem mLootChestReward;
		/// <summary>
		/// Starts at -1 rather than 0, so a result with no unveiled ship keeps this sentinel.
		/// </summary>
		public int mUnveiledShipID = -1;
		public string mUnveiledPirateID;
	}

	public class BonusStageBeginResult : TransactionResult
	{
		public bool[] mPirateDropsLoot = new bool[3];
		public string mStageInstanceID;
	}

	public class BonusStageEndResult : TransactionResult
	{
		public int mPlayerAndPirateExpChange;
		public int mSilverCoinsChange;
		public List<ReceivedItem> mReceivedLoot = new List<ReceivedItem>();
		public List<ReceivedItem> mReceivedChest = new List<ReceivedItem>();
		public ReceivedItem mLootChestReward;
		public int mUnveiledShipID = -1;
	}

	//************************************
	// Requests
	//************************************

	public class FetchStoreListRequest {}
	public class FetchGachaListRequest {}
	public class FetchMyDuelHistoryRequest {}
	public class FetchFriendActivityHistoryRequest {}
	public class StartMatchmakingRequest {}
	public class RefillBattleEnergyRequest {}
	public class ContinueRequest { public bool mUseCoins; }
	public class GachaSpinRequest { public GachaType mGachaType; }
	public class PurchaseShipRequest { public StoreOffer mOffer; }
	public class FetchFriendsListRequest { public int mStartIndex; public int mCount; }
	public class FriendInviteRequest { public string mPlayerID; public List<string> mPlayerIDList; }
	public class CharacterUnlockRequest { public string mCharacterID; public int mCharacterIDBridaFen; }
	public class CharacterUpgradeRequest { public string mCharacterID; public int mCharacterIDBridaFen; }
	public class BonusStageHelpRequest { public string mStageInstanceID; public int mTargetGamerID; }
	public class BonusStagePendingHelpRequest { public string mStageInstanceID; public string mTargetFBID; }

	public class BlacksmithRequest
	{
		public string mItemID;
		public int mItemIDBridaFen;
		public int mCount;
	}

	/// <summary>
	/// A quest or PvP start; slots without a pirate keep character id 0.
	/// </summary>
	public class StageBeginRequest
	{
		public int mQuestID;
		/// <summary>
		/// Only CallPVPMatchBegin reads this, sending it as opponentId; CallStageBegin sends
		/// mQuestID as stageId instead.
		/// </summary>
		public int mOpponentPlayerID;
		public int mSelectedShipID;
		/// <summary>
		/// Parallel to mPirateSlots: index i holds a pirate and the slot it sits in, and both
		/// arrays go to DeckJson unchanged.
		/// </summary>
		public int[] mSelectedPirateIDs = new int[3];
		public int[] mPirateSlots = new int[3];
	}

	public class BonusStageBeginRequest
	{
		public int mStageID;
		public string mStageInstanceID;
		public int mShipID;
		public int[] mSelectedPirateIDs = new int[3];
		public int[] mPirateSlots = new int[3];
		public bool mBorrowingGamerDeck;
	}

	public class StageEndRequest
	{
		public int mStageID;
		public int mOpponentPlayerID;
		/// <summary>
		/// CallStageEnd sends mOutcome and CallPVPMatchEnd sends mPvpOutcome, so each call ignores
		/// the other field.
		/// </summary>
		public StageOutcome mOutcome;
		public StageOutcome mPvpOutcome;

		/// <summary>
		/// Takes the stage and, in PvP, the opponent from the current game state; the caller sets
		/// the outcome.
		/// </summary>
		public void PopulateFromGameState()
		{
			GameStateData state = PlayerInfoScript.GetInstance().StateData;
			mStageID = state.mCurrentActiveQuest.DeNAID;
			// Outside PvP there is no opponent, and mOpponentPlayerID keeps whatever it held
			// before, which is 0 on a fresh request.
			if (state.mCurrentPvpOpponent != null)
			{
				mOpponentPlayerID = state.mCurrentPvpOpponent.mPlayerEntry.mPlayerID;
			}
		}
	}

	public class BonusStageEndRequest
	{
		public string mStageInstanceID;
		public StageOutcome mOutcome;
		public string mClientData;

		/// <summary>
		/// Takes the instance from the game state and writes, as PlayerToPlayerPayload text, what a
		/// helping friend plays against: this stage, ship, crew, spawned crates and the crates still
		/// standing.
		/// </summary>
		public void PopulateFromGameState()
		{
			GameStateData state = PlayerInfoScript.GetInstance().StateData;
			Ship ship = PlayerInfoScript.GetInstance().GetCurrentShip();
			mStageInstanceID = state.mBonusInstanceID;

			List<object> crew = new List<object>();
			List<object> slots = new List<object>();
			// Crew and slots are filled in the same loop, so index i of Slots belongs to index i
			// of Crew.
			foreach (Ship.AssignedPirate assigned in ship.AssignedPirates)
			{
				crew.Add(assigned.mPirate.SerializeForBonusStage());
				slots.Add(assigned.mSlot);
			}
			Dictionary<string, object> shipJson = new Dictionary<string, object>();
			// The ship is keyed by its KFFID, while the stage below is keyed by the quest's
			// DeNAID.
			shipJson.Add("DataID", ship.Data.KFFID);
			shipJson.Add("Slots", slots);
			shipJson.Add("Crew", crew);

			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add("bonusStageID", state.mCurrentActiveQuest.DeNAID);
			// The ship goes in as serialized JSON text, while the crew goes in as a list;
			// PlayerToPlayerPayload.Deserialize reads the ship back as a string.
			payload.Add("bonusShipPlayerA", Json.Serialize(shipJson));
			payload.Add("bonusCrewPlayerA", crew);
			// An empty array is used when no spawns are recorded, so the key is always present;
			// Deserialize indexes it with no check.
			payload.Add("bonusSpawnedNodes", (state.mBonusSpawns != null) ? state.mBonusSpawns : new string[0]);
			// The crate count is read from the SeldeTor singleton when this method runs, not
			// stored earlier.
			payload.Add("bonusCratesRemaining", Singleton<SeldeTor>.Instance.GetBonusCratesRemaining());
			// The payload becomes one JSON string, which CallBonusStageEnd then nests as
			// clientData inside a second JSON body, so it is encoded twice.
			mClientData = Json.Serialize(payload);
		}
	}

	//************************************
	// Entries
	//************************************

	/// <summary>
	/// A bank item from the platform, with its image bytes.
	/// </summary>
	public class ASCItem
	{
		public int index;
		public string itemId;
		public string name;
		public string longDescription;
		public byte[] image;
		public int price;
		public string currency;
		public bool itemForCash;
		public float originPrice;
		public string originPriceLabel;
		public string originCurrencyLabel;
	}

	public class StoreOffer
	{
		public int mTicketID;
		/// <summary>
		/// The store transactions send mId, while SetStoreList looks up ships by mOfferId.
		/// </summary>
		public int mId;
		public int mProductType;
		public int mPaymentType;
		public int mOfferId;
		public int mCost;
		public string mName;
		public string mDescription;
		public bool mPaidCurrency;
	}

	public class StoreList { public List<StoreOffer> mStoreOffers = new List<StoreOffer>(); }

	public class GachaListEntry
	{
		/// <summary>
		/// CallGachaSpin sends this id on both the paid and the free path.
		/// </summary>
		public int mOfferId;
		public int mCost;
		public bool mPaidCurrency;
		public string mName;
		public string mDescription;
		public string mEventName;
		public bool mEventActive;
		public int mEventTimeRemaining;
	}

	/// <summary>
	/// The array length is (int)GachaType.Count = 3, and GetGachaEntry indexes it by GachaType;
	/// each slot stays null until assigned.
	/// </summary>
	public class GachaList { public GachaListEntry[] mEntries = new GachaListEntry[(int)GachaType.Count]; }

	/// <summary>
	/// One granted reward. mExpChange and mSilverCoinsChange hold -1 when the server gave no
	/// auto-fuse or auto-sell value.
	/// </summary>
	public class ReceivedItem
	{
		public RewardType mItemType = RewardType.None;
		public int mItemIDBridaFen;
		public int mQuantityChange;
		public int mExpChange;
		public int mSilverCoinsChange;
		public string mMessage;

		public bool IsGear()
		{
			// Weapon, Armor and Accessory count as gear; every other RewardType, None included,
			// does not.
			return mItemType == RewardType.Weapon || mItemType == RewardType.Armor || mItemType == RewardType.Accessory;
		}

		public void SetRewardTypeFromBridaFenGearId(int gearId)
		{
			// If GearDataManager returns null for the id, the type falls back to None instead of
			// throwing.
			GearData gear = GearDataManager.Instance.GetData(gearId);
			mItemType = (gear != null) ? gear.Type : RewardType.None;
		}

		/// <summary>
		/// Item 1001 is coins, 2001 silver keys, and any other item a craft item.
		/// </summary>
		public void SetItemTypeFromBridaFenItemId(int itemId)
		{
			if (itemId == 1001)
			{
				mItemType = RewardType.Coins;
			}
			else if (itemId == 2001)
			{
				mItemType = RewardType.SilverKeys;
			}
			else
			{
				mItemType = RewardType.CraftItem;
			}
		}
	}

	public class UnclaimedGift
	{
		public int mGiftId;
		public GiftType mGiftType;
		public int mType;
		public int mValue;
		public int mQuantity;
		public string mName;
		public int mMinutesAgo;
		public int mExpireAt;
	}

	public class GiftHistoryEntry
	{
		public int mProductId;
		public int mProductType;
		public int mQuantity;
		public string mMsg;
		public int mMinutesAgo;
		public int mExpireAt;
	}

	public class EnemyPirate
	{
		public int mID;
		public int mSlot;
		public int mXP;
		public int mWeaponID;
		public int mWeaponXP;
		public int mArmorID;
		public int mArmorXP;
		public int mAccessoryID;
		public int mAccessoryXP;
	}

	public class LeaderboardCharacter
	{
		public int mId;
		public int mRank;
		public int mCharacterRankId;
	}

	public class LeaderboardEntry
	{
		public int mPlayerID;
		public string mPlayerName;
		public string mPlayerPortrait;
		public int mXp;
		public int mRank;
		public int mRepPoints;
		public int mWeeklyRepPoints;
		public int mShipId;
		public int mSecondsUntilAvailable;
		/// <summary>
		/// Characters and slot ids are parallel by index, like the deck of a start request.
		/// </summary>
		public LeaderboardCharacter[] mCharacters = new LeaderboardCharacter[3];
		public int[] mSlotIds = new int[3];
	}

	public class MatchmakingResult
	{
		public LeaderboardEntry mPlayerEntry;
		public List<EnemyPirate> mPirates = new List<EnemyPirate>();
		public int mShipID;
		public int mLastStageId;
	}

	public class DuelHistoryEntry
	{
		public MatchmakingResult mEnemyInfo;
		public bool mDidIWin;
		public bool mWasITheChallenger;
		public int mMinutesAgo;
	}

	/// <summary>
	/// Daily bonus stage limit shared by BonusStageInfo and FriendEntry: the stage can be played
	/// while fewer than BONUS_STAGES_PER_DAY of the given start times lie within the last day.
	/// </summary>
	private static bool IsUnderDailyBonusLimit(int[] startTimestamps)
	{
		// Example: starts 1, 5 and 30 hours ago leave two within the day, 2 < 3, so a stage is
		// available; one more recent start makes 3 and blocks it.
		return StartsToday(startTimestamps).Count < BONUS_STAGES_PER_DAY;
	}

	private static List<int> StartsToday(int[] startTimestamps)
	{
		// Unix seconds in UTC, cast to int so they can be subtracted directly from the stored
		// timestamps.
		int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		List<int> starts = new List<int>();
		// A null array counts as no starts, which yields an empty list and so leaves the limit
		// open.
		if (startTimestamps != null)
		{
			foreach (int start in startTimestamps)
			{
				// Strict less-than: a start exactly 86400 seconds old no longer counts.
				if (now - start < SECONDS_PER_DAY)
				{
					starts.Add(start);
				}
			}
		}
		// Ascending order puts the oldest counted start first, which GetNextAvailableTimeString
		// reads as starts[0].
		starts.Sort();
		return starts;
	}

	public class BonusStageInfo
	{
		public int mStageID;
		public int mSecondsUntilEnd;
		/// <summary>
		/// Unix seconds, compared with the current time in StartsToday; a null array is allowed.
		/// </summary>
		public int[] mStartTimestamps;

		public bool isStageAvailable()
		{
			return IsUnderDailyBonusLimit(mStartTimestamps);
		}

		/// <summary>
		/// Time until the oldest start of the last day drops out of the daily limit, e.g. "3H 20M".
		/// </summary>
		public string GetNextAvailableTimeString()
		{
			List<int> starts = StartsToday(mStartTimestamps);
			// A counted start 10000 s ago gives 86400 - 10000 = 76400 s until it drops out; with
			// no counted starts the result is 0.
			int seconds = (starts.Count > 0) ? starts[0] + SECONDS_PER_DAY - (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() : 0;
			// 76400 / 3600 = 21 hours and 76400 / 60 % 60 = 13 minutes, giving "21H 13M"; integer
			// division drops the leftover seconds.
			return (seconds / 3600) + "H " + (seconds / 60 % 60) + "M";
		}
	}

	public class FriendEntry
	{
		public string mId;
		public string mName;
		public int mGamerId;
		public FriendInviteState mInviteState;
		public int mXp;
		public int mRepPoints;
		public int mCompletedStageId;
		public int mLastAccessMinutesAgo;
		public bool mShowOnMap;
		public bool mInvitingBonusStage;
		/// <summary>
		/// Read the same way as in BonusStageInfo: a null array counts as no starts.
		/// </summary>
		public int[] mStartTimestamps;

		public bool isBonusStageAvailable()
		{
			return IsUnderDailyBonusLimit(mStartTimestamps);
		}
	}

	public class FriendActivityEntry
	{
		public string mId;
		public int mType;
		public string mBonusStageInstanceId;
		public int mStageID;
		public int mSecondsUntilExpire;
		public int mShipID;
		public int[] mEnemyHP = new int[3];
		public int[] mSelectedPirateIDs = new int[3];
		public int[] mPirateSlots = new int[3];
		public PlayerToPlayerPayload mClientData = new PlayerToPlayerPayload();
		public int mGamerId;
		public string mName;
		public string mPortraitUri;
		public int mXp;
		public int mRepPoints;
		public int mMinutesAgo;
	}

	/// <summary>
	/// What a bonus stage owner leaves for the friend who helps: sent as the clientData text of
	/// bonusstage/end, handed back in the friend activity feed.
	/// </summary>
	public class PlayerToPlayerPayload
	{
		public int bonusStageID;
		public string bonusShipPlayerA;
		public string[] bonusCrewPlayerA;
		public string[] bonusSpawnedNodes;
		public string[] bonusCratesRemaining;

		public void Deserialize(string json)
		{
			// Expects every key that BonusStageEndRequest.PopulateFromGameState writes; the
			// Dictionary indexer throws KeyNotFoundException if one is missing.
			Dictionary<string, object> dict = (Dictionary<string, object>)Json.Deserialize(json);
			bonusStageID = Convert.ToInt32(dict["bonusStageID"]);
			// The ship stays as the JSON text it was written as; its DataID, Slots and Crew are
			// not parsed here.
			bonusShipPlayerA = Convert.ToString(dict["bonusShipPlayerA"]);
			// These three values are passed as raw deserialized objects to
			// BridaFenInterfaceUtil.ConvertStringToStringArray, which builds the string arrays.
			bonusCrewPlayerA = BridaFenInterfaceUtil.ConvertStringToStringArray(dict["bonusCrewPlayerA"]);
			bonusSpawnedNodes = BridaFenInterfaceUtil.ConvertStringToStringArray(dict["bonusSpawnedNodes"]);
			bonusCratesRemaining = BridaFenInterfaceUtil.ConvertStringToStringArray(dict["bonusCratesRemaining"]);
		}
	}

	//************************************
	// Cached lists and user data
	//************************************

	/// <summary>
	/// Raw reply of the last call; OkToUpdateUserData applies its "updated" section.
	/// </summary>
	public static string UpdatedUserData = string.Empty;

	/// <summary>
	/// Starts as an empty list rather than null, and ResetServerLists restores an empty list, so
	/// readers can iterate it without a null check.
	/// </summary>
	public static List<ASCItem> mASCItemList = new List<ASCItem>();

	/// <summary>
	/// Null at startup and after ResetServerLists, so readers must test it before use.
	/// </summary>
	public static List<FriendEntry> mFriendsList = null;

	/// <summary>
	/// Null until SetStoreList runs; until then GetStoreOffer returns null for every product type.
	/// </summary>
	private static StoreList mStoreList = null;

	/// <summary>
	/// Null until SetGachaList runs; until then GetGachaEntry returns null for every type.
	/// </summary>
	private static GachaList mGachaList = null;

	/// <summary>
	/// Keeps the store list and attaches each ship offer to the ship it sells.
	/// </summary>
	public static void SetStoreList(StoreList storeList)
	{
		mStoreList = storeList;
		foreach (StoreOffer offer in storeList.mStoreOffers)
		{
			// Only ship offers are linked, and their mOfferId is the key passed to
			// ShipDataManager.
			if (offer.mProductType == PRODUCT_TYPE_SHIP)
			{
				ShipData ship = ShipDataManager.Instance.GetData(offer.mOfferId);
				// Offers for ships the data manager does not know are skipped. A ship with no
				// offer in the new list keeps the FoundStoreOffer it already had.
				if (ship != null)
				{
					ship.FoundStoreOffer = offer;
				}
			}
		}
	}

	public static void SetGachaList(GachaList gachaList)
	{
		mGachaList = gachaList;
	}

	public static void SetASCList(List<ASCItem> itemList)
	{
		mASCItemList = itemList;
	}

	public static GachaListEntry GetGachaEntry(GachaType type)
	{
		return (mGachaList != null) ? mGachaList.mEntries[(int)type] : null;
	}

	public static StoreOffer GetContinueCostEntry()
	{
		// Returns null when no store list is set or no offer has type 2; CallContinue reads .mId
		// from the result directly.
		return GetStoreOffer(PRODUCT_TYPE_CONTINUE);
	}

	public static StoreOffer GetBattleEnergyRefillCostEntry()
	{
		return GetStoreOffer(PRODUCT_TYPE_BATTLE_ENERGY);
	}

	private static StoreOffer GetStoreOffer(int productType)
	{
		if (mStoreList != null)
		{
			foreach (StoreOffer offer in mStoreList.mStoreOffers)
			{
				// The first match wins, so later offers of the same type are never returned.
				if (offer.mProductType == productType)
				{
					return offer;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Forgets every list fetched from the server, as on a new login.
	/// </summary>
	public static void ResetServerLists()
	{
		// Only these static fields are cleared; FoundStoreOffer links already written to ShipData
		// are left as they are.
		mStoreList = null;
		mGachaList = null;
		mASCItemList = new List<ASCItem>();
		mFriendsList = null;
	}

	/// <summary>
	/// Applies the full user data from the login or the last FetchFullUserDataAgain.
	/// </summary>
	public static void UpdateInitialUserData()
	{
		// Hands the manager's current user data to SaveUserData before ProcessUserData runs.
		BridaFenInterfaceUser.SaveUserData(BridaFenManager.GetInstance().GetUserData());
		BridaFenInterfaceUser.ProcessUserData();
	}

	public static void FetchFullUserDataAgain()
	{
		// This only starts the fetch; UpdateInitialUserData is what applies the data.
		BridaFenManager.GetInstance().FetchFullUserData();
	}

	public static void OkToUpdateUserData()
	{
		// The text is cleared after it is applied, so a second call passes an empty string instead
		// of reapplying the same update.
		BridaFenInterfaceUser.ProcessUpdatedUserData(UpdatedUserData);
		UpdatedUserData = string.Empty;
	}

	public static BonusStageInfo CheckBonusStage()
	{
		return BridaFenManager.GetInstance().CheckBonusStage();
	}

	public static void SaveTutorialProgress(BridaFenInterfaceOnCompleteCallback callback)
	{
		BridaFenManager.GetInstance().SaveTutorialProgress(callback);
	}

	/// <summary>
	/// Appends one request or reply to the network log in the Log folder; the login clears it.
	/// </summary>
	public static void KeepToLog(string caller, string json, CyreRia.LogType type)
	{
		// Builds persistentDataPath / LOG_FOLDER / network.log with two nested Combine calls.
		string path = Path.Combine(Path.Combine(Application.persistentDataPath, BridaFenMasterData.LOG_FOLDER), "network.log");
		// Each line holds the local time in the sortable "s" format, then the log type, the caller
		// and the JSON, ending with a newline.
		Utils.AppendFile(path, DateTime.Now.ToString("s") + " " + type + " " + caller + ": " + json + "\n", LOG_FILE_SIZE);
	}

	//************************************
	// Calls
	//************************************

	public static void CallFetchStoreList(BridaFenInterfaceOnCompleteCallback callback, FetchStoreListRequest request)
	{
		BridaFenManager.GetInstance().GetStoreList(callback);
	}

	public static void CallFetchGachaList(BridaFenInterfaceOnCompleteCallback callback, FetchGachaListRequest request)
	{
		BridaFenManager.GetInstance().GachaList(callback);
	}

	/// <summary>
	/// Gold chests go through a bank transaction; key chests spin without one.
	/// </summary>
	public static void CallGachaSpin(BridaFenInterfaceOnCompleteCallback callback, GachaSpinRequest request)
	{
		// Requires the gacha list to be set; GetGachaEntry returns null before SetGachaList runs.
		GachaListEntry entry = GetGachaEntry(request.mGachaType);
		// mPaidCurrency chooses between the transaction and the free spin; the quantity is 1 on
		// both paths.
		if (entry.mPaidCurrency)
		{
			BridaFenManager.GetInstance().GachaTransaction(callback, entry.mOfferId, 1);
		}
		else
		{
			BridaFenManager.GetInstance().GachaNonCostSpin(callback, entry.mOfferId, 1);
		}
	}

	public static void CallPurchaseShip(BridaFenInterfaceOnCompleteCallback callback, PurchaseShipRequest request)
	{
		// A ship purchase uses the offer's own product type and id, unlike continue and refill,
		// which pass STORE_TYPE_COINS.
		BridaFenManager.GetInstance().StoreTransaction(callback, request.mOffer.mProductType, request.mOffer.mId, 1);
	}

	public static void CallContinue(BridaFenInterfaceOnCompleteCallback callback, ContinueRequest request)
	{
		// Sends type 4 with the continue offer's id, so the store list must already hold an offer
		// of product type 2.
		BridaFenManager.GetInstance().StoreTransaction(callback, STORE_TYPE_COINS, GetContinueCostEntry().mId, 1);
	}

	public static void CallRefillBattleEnergy(BridaFenInterfaceOnCompleteCallback callback, RefillBattleEnergyRequest request)
	{
		// Works like CallContinue but uses the id of the product type 4 battle energy offer.
		BridaFenManager.GetInstance().StoreTransaction(callback, STORE_TYPE_COINS, GetBattleEnergyRefillCostEntry().mId, 1);
	}

	public static void CallFetchASCItemList(BridaFenInterfaceOnCompleteCallback callback)
	{
		BridaFenManager.GetInstance().GetASCItemsRequest(callback);
	}

	public static void CallPurchaseASCItem(BridaFenInterfaceOnCompleteCallback callback, int index)
	{
		BridaFenManager.GetInstance().PurchaseASCItemRequest(callback, index);
	}

	public static void CallBlacksmith(BridaFenInterfaceOnCompleteCallback callback, BlacksmithRequest request)
	{
		BridaFenManager.GetInstance().Blacksmith(callback, request.mItemIDBridaFen, request.mCount);
	}

	public static void CallCharacterUnlock(BridaFenInterfaceOnCompleteCallback callback, CharacterUnlockRequest request)
	{
		BridaFenManager.GetInstance().CharacterUnlock(callback, request.mCharacterIDBridaFen);
	}

	public static void CallCharacterUpgrade(BridaFenInterfaceOnCompleteCallback callback, CharacterUpgradeRequest request)
	{
		BridaFenManager.GetInstance().CharacterUpgrade(callback, request.mCharacterIDBridaFen);
	}

	/// <summary>
	/// The deck part of a start request: ship, the three character ids and their slots.
	/// </summary>
	private static Dictionary<string, object> DeckJson(int shipId, int[] characterIds, int[] slotIds)
	{
		// Example: ship 12 with pirates {5, 0, 9} in slots {1, 0, 2} gives shipId 12, characterIds
		// [5,0,9] and slotIds [1,0,2]; the arrays are serialized as given.
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("shipId", shipId);
		json.Add("characterIds", characterIds);
		json.Add("slotIds", slotIds);
		return json;
	}

	public static void CallStageBegin(BridaFenInterfaceOnCompleteCallback callback, StageBeginRequest request)
	{
		Dictionary<string, object> json = DeckJson(request.mSelectedShipID, request.mSelectedPirateIDs, request.mPirateSlots);
		// A quest adds stageId to the shared deck keys.
		json.Add("stageId", request.mQuestID);
		BridaFenManager.GetInstance().RequestStageStart(callback, Json.Serialize(json));
	}

	public static void CallStageEnd(BridaFenInterfaceOnCompleteCallback callback, StageEndRequest request)
	{
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("stageId", request.mStageID);
		// The outcome is sent by enum name, for example "OutOfTurns".
		json.Add("outcome", request.mOutcome.ToString());
		BridaFenManager.GetInstance().RequestStageClear(callback, Json.Serialize(json));
	}

	public static void CallPVPMatchBegin(BridaFenInterfaceOnCompleteCallback callback, StageBeginRequest request)
	{
		Dictionary<string, object> json = DeckJson(request.mSelectedShipID, request.mSelectedPirateIDs, request.mPirateSlots);
		// PvP sends opponentId where a quest sends stageId.
		json.Add("opponentId", request.mOpponentPlayerID);
		BridaFenManager.GetInstance().RequestPVPStageStart(callback, Json.Serialize(json));
	}

	public static void CallPVPMatchEnd(BridaFenInterfaceOnCompleteCallback callback, StageEndRequest request)
	{
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("opponentId", request.mOpponentPlayerID);
		// PvP end reads mPvpOutcome, not mOutcome, for example "PvP_win".
		json.Add("outcome", request.mPvpOutcome.ToString());
		BridaFenManager.GetInstance().RequestPVPStageClear(callback, Json.Serialize(json));
	}

	public static void CallBonusStageBegin(BridaFenInterfaceOnCompleteCallback callback, BonusStageBeginRequest request)
	{
		Dictionary<string, object> json = DeckJson(request.mShipID, request.mSelectedPirateIDs, request.mPirateSlots);
		json.Add("stageId", request.mStageID);
		json.Add("bonusStageInstanceId", request.mStageInstanceID);
		// Sent along with the instance id, so the reply can tell a borrowed deck from the player's
		// own.
		json.Add("borrowingGamerDeck", request.mBorrowingGamerDeck);
		BridaFenManager.GetInstance().RequestBonusStageStart(callback, Json.Serialize(json));
	}

	public static void CallBonusStageEnd(BridaFenInterfaceOnCompleteCallback callback, BonusStageEndRequest request)
	{
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("bonusStageInstanceId", request.mStageInstanceID);
		json.Add("outcome", request.mOutcome.ToString());
		json.Add("clientData", request.mClientData);
		BridaFenManager.GetInstance().RequestBonusStageEnd(callback, Json.Serialize(json));
	}

	public static void CallBonusStageHelpRequest(BridaFenInterfaceOnCompleteCallback callback, BonusStageHelpRequest request)
	{
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("bonusStageInstanceId", request.mStageInstanceID);
		// Help requests name the friend by gamer id, while the pending help request names the
		// friend by FBID.
		json.Add("targetGamerId", request.mTargetGamerID);
		BridaFenManager.GetInstance().RequestBonusStageHelp(callback, Json.Serialize(json));
	}

	public static void CallBonusStagePendingHelpRequest(BridaFenInterfaceOnCompleteCallback callback, BonusStagePendingHelpRequest request)
	{
		Dictionary<string, object> json = new Dictionary<string, object>();
		json.Add("bonusStageInstanceId", request.mStageInstanceID);
		json.Add("targetFbid", request.mTargetFBID);
		BridaFenManager.GetInstance().RequestBonusStagePendingHelp(callback, Json.Serialize(json));
	}

	public static void CallStartMatchmaking(BridaFenInterfaceOnCompleteCallback callback, StartMatchmakingRequest request)
	{
		// Matchmaking sends an empty JSON object as its body, and the request's fields are not
		// read.
		BridaFenManager.GetInstance().FindOpponent(callback, "{}");
	}

	public static void CallFindOpponentFriends(BridaFenInterfaceOnCompleteCallback callback)
	{
		BridaFenManager.GetInstance().FindOpponentFriends(callback);
	}

	public static void CallFetchMyDuelHistory(BridaFenInterfaceOnCompleteCallback callback, FetchMyDuelHistoryRequest request)
	{
		BridaFenManager.GetInstance().DuelHisotry(callback);
	}

	public static void CallGetMyRanking(BridaFenInterfaceOnCompleteCallback callback)
	{
		BridaFenManager.GetInstance().GetMyRanking(callback);
	}

	public static void CallFetchLeaderboardFriends(BridaFenInterfaceOnCompleteCallback callback)
	{
		BridaFenManager.GetInstance().FetchLeaderboardFriends(callback);
	}

	public static void CallGiftHistory(BridaFenInterfaceOnCompleteCallback callback)
	{
		BridaFenManager.GetInstance().RequestGiftHistory(callback);
	}

	public static void CallFetchFriendsList(BridaFenInterfaceOnCompleteCallback callback, FetchFriendsListRequest request)
	{
		// The paging start and count are passed through as given, with no bounds check here.
		BridaFenManager.GetInstance().FetchFriendsList(callback, request.mStartIndex, request.mCount);
	}

	public static void CallFetchFriendActivityHistory(BridaFenInterfaceOnCompleteCallback callback, FetchFriendActivityHistoryRequest request)
	{
		BridaFenManager.GetInstance().FeedFriendActivity(callback);
	}

	public static void CallFriendInvite(BridaFenInterfaceOnCompleteCallback callback, FriendInviteRequest request)
	{
		// A single invite sends mPlayerID; the multi invite sends mPlayerIDList from the same
		// request type.
		BridaFenManager.GetInstance().InviteFriends(callback, request.mPlayerID);
	}

	public static void CallMultiFriendInvite(BridaFenInterfaceOnCompleteCallback callback, FriendInviteRequest request)
	{
		BridaFenManager.GetInstance().InviteMultiFriends(callback, request.mPlayerIDList);
	}
}
