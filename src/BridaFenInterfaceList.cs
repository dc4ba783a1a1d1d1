/*
 * Turns server response strings into client-side lists: gacha chests, store offers, matchmaking
 * opponents, leaderboards, duel history, gift history, friends and the friend activity feed. Each
 * parser first screens the raw text with Utils.CheckTheResult and Utils.GetResult, then
 * deserializes the result text with MiniJSON and walks its lists of dictionaries. The server
 * timestamp read from the raw response is the reference point for turning absolute times into
 * seconds or minutes relative to now. An exception while walking the JSON, such as a missing key
 * or a bad cast, discards the result: lists come back null, duel history leaves mEntries null, and
 * the rank comes back -1.
 */
using UnityEngine;
using System.Collections.Generic;
using static BridaFenInterface;
using CyreRia;

/// <summary>
/// Handler for BridaFenInterface.Lists
/// </summary>
public class BridaFenInterfaceList
{  
	/// <summary>
	/// Payment type value that sets mPaidCurrency on gacha and store offers; any other value leaves
	/// it false.
	/// </summary>
	private const int PayGoldCoins = 1;
	private const int PaySilverKeys = 2;
	/// <summary>
	/// Chest ids that route gacha offers into fixed slots of GachaList.mEntries: the silver chest
	/// goes to index 0 and the premium chest to 1. Any id from SpecialGachaChestIdStart to
	/// SpecialGachaChestIdEnd inclusive goes to 2. Offers of any other chest are ignored.
	/// </summary>
	private const int SilverGachaChestId = 1000;
	private const int PremiumGachaChestId = 2000;
	private const int SpecialGachaChestIdStart = 5000;
	private const int SpecialGachaChestIdEnd = 5999;
	
    /// <summary>
    /// Builds a GachaList holding at most one offer in each of three fixed slots, chosen by chest
    /// id and payment type. Returns null when the response is empty, fails Utils.CheckTheResult,
    /// has an empty result or data part, or throws while being parsed.
    /// </summary>
    public static GachaList ProcessGachaList(string gachaListJson)
    {
		// The caller must pass a non-null string: Length is read before any check and outside the
		// try block, so a null argument throws to the caller instead of returning null.
		if (gachaListJson.Length == 0)
        {
            return null;
        }
		
        // A failing Utils.CheckTheResult means null, not an empty list, so callers cannot tell a
        // rejected response from a malformed one.
        if (!Utils.CheckTheResult(gachaListJson))
        {
            return null;
        }
		
        string result = Utils.GetResult(gachaListJson);
		if (result.Length == 0)
		{
			return null;
		}

        // Only the emptiness of the data part is tested here. The JSON that gets deserialized
        // below is the whole result text, and its "data" key is then read.
        string data = Utils.GetData(result);
        if (data.Length == 0)
        {
            return null;
        }

        GachaList listData = new GachaList();
        // Clears every slot, so a slot with no qualifying offer stays null and callers can tell it
        // apart from a filled one.
        for (int i = 0; i < listData.mEntries.Length; i++)
            listData.mEntries[i] = null;
		
		// Server time used to turn each chest's absolute end time into seconds remaining. It is
		// converted outside the try block, so a failure here reaches the caller rather than
		// returning null.
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(gachaListJson));
        try
        {
            Dictionary<string, object> theResultsDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            List<object> dataList = (List<object>)theResultsDictionary["data"];

            foreach (object thisDataEntry in dataList)
            {
                Dictionary<string, object> datum = (Dictionary<string, object>)thisDataEntry;
				int chestId = System.Convert.ToInt32(datum["id"]);
				string name = System.Convert.ToString(datum["name"]);
				string description = System.Convert.ToString(datum["description"]);
				int expireAt = System.Convert.ToInt32(datum["endAt"]);
				bool eventActive = false;
				int numSeconds = 0;
				string eventName = string.Empty;
				// An endAt of 0 means no timed event. Otherwise the remaining time is endAt minus
				// server time: endAt 5000 with server time 4400 gives 600 seconds. The difference
				// is not clamped, so a chest whose end has passed yields a negative count.
				if (expireAt != 0)
				{
					eventActive = true;
					numSeconds = expireAt - timestamp;
				}
				
                // Each chest carries several offers. Every offer copies the chest's name,
                // description and event timing and adds its own name, id and price.
                List<object> gachaOffers = (List<object>)datum["gachaOffers"];
                foreach (object thisGachaOffer in gachaOffers)
                {
					Dictionary<string, object> gachaOffer = (Dictionary<string, object>)thisGachaOffer;
					GachaListEntry entry = new GachaListEntry();
					entry.mName = name;
					entry.mDescription = description;
					entry.mEventActive = eventActive;
					entry.mEventTimeRemaining = numSeconds;
					entry.mEventName = System.Convert.ToString(gachaOffer["name"]);
					entry.mOfferId = System.Convert.ToInt32(gachaOffer["id"]);
					entry.mCost = System.Convert.ToInt32(gachaOffer["price"]);
					int paymentType = System.Convert.ToInt32(gachaOffer["paymentType"]);
					if (paymentType == PayGoldCoins)
					{
						entry.mPaidCurrency = true;
					}
					
					// Any offer of the silver chest goes to index 0, whatever its payment type.
					// Premium and special chests only place offers paid with PayGoldCoins, so an
					// offer of special chest 5123 with payment type 2 is dropped. When several
					// offers qualify for one slot, the last one read overwrites the earlier ones.
					if (chestId == SilverGachaChestId)
					{
						listData.mEntries[0] = entry;
					}
					else if (chestId == PremiumGachaChestId)
					{
						if (entry.mPaidCurrency)
							listData.mEntries[1] = entry;
					}
					else if ((chestId >= SpecialGachaChestIdStart) && (chestId <= SpecialGachaChestIdEnd))
					{
						if (entry.mPaidCurrency)
							listData.mEntries[2] = entry;
					}
				}
			}
        }
        catch (System.Exception)
        {
            // A missing key, wrong type or bad index anywhere in the JSON discards the whole list,
            // even slots already filled.
            return null;
        }
        finally
        {
        }
		
        return listData;
    }

    /// <summary>
    /// Turns the store response into a StoreList, adding one StoreOffer per "data" entry in server
    /// order. It uses the same screening as ProcessGachaList and returns null on any failure,
    /// including a parse error partway through the list.
    /// </summary>
    public static StoreList ProcessStoreList(string storeListJson)
    {
		if (storeListJson.Length == 0)
        {
            return null;
        }
		
        if (!Utils.CheckTheResult(storeListJson))
        {
            return null;
        }
		
        string result = Utils.GetResult(storeListJson);
		if (result.Length == 0)
		{
			return null;
		}

        string data = Utils.GetData(result);
        if (data.Length == 0)
        {
            return null;
        }

        StoreList listData = new StoreList();
		
        try
        {
            Dictionary<string, object> theResultsDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            List<object> dataList = (List<object>)theResultsDictionary["data"];

            foreach (object thisDataEntry in dataList)
            {
				Dictionary<string, object> datum = (Dictionary<string, object>)thisDataEntry;
				StoreOffer offer = new StoreOffer();
				offer.mTicketID = System.Convert.ToInt32(datum["ticketId"]);
				offer.mId = System.Convert.ToInt32(datum["id"]);
				offer.mProductType = System.Convert.ToInt32(datum["productType"]);
				offer.mPaymentType = System.Convert.ToInt32(datum["paymentType"]);
				offer.mOfferId = System.Convert.ToInt32(datum["productId"]);
				offer.mCost = System.Convert.ToInt32(datum["price"]);
				offer.mName = System.Convert.ToString(datum["name"]);
				offer.mDescription = System.Convert.ToString(datum["description"]);
				// paymentType is read a second time only to derive mPaidCurrency; mPaymentType
				// above keeps the raw value.
				int paymentType = System.Convert.ToInt32(datum["paymentType"]);
				if (paymentType == PayGoldCoins)
				{
					offer.mPaidCurrency = true;
				}
				listData.mStoreOffers.Add(offer);
			}
        }
        catch (System.Exception)
        {
            return null;
        }
        finally
        {
        }
		
        return listData;
    }
	
	/// <summary>
	/// Builds one MatchmakingResult per entry of "opponentDatas", pairing a LeaderboardEntry for
	/// the opponent with the EnemyPirate lineup used to fight them. Returns null on an empty or
	/// failed response and on any parse error.
	/// </summary>
	public static List<MatchmakingResult> ProcessOpponenList(string opponentListJson)
	{
		if (opponentListJson.Length == 0)
        {
            return null;
        }
		
        if (!Utils.CheckTheResult(opponentListJson))
        {
            return null;
        }
		
        string result = Utils.GetResult(opponentListJson);
		if (result.Length == 0)
		{
			return null;
		}
		
		List<MatchmakingResult> listData = new List<MatchmakingResult>();
		
		// Server time, the reference for shield time remaining; like the other timestamp reads, it
		// is converted outside the try block.
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(opponentListJson));
		// Running rank given to opponents whose pvpRank is 0. It starts at 1 and advances only
		// when used, so ranks 0, 7, 0 become 1, 7, 2.
		int autoIncrementRanking = 1;
        try
        {
            Dictionary<string, object> theResultsDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            List<object> dataList = (List<object>)theResultsDictionary["opponentDatas"];

            foreach (object thisDataEntry in dataList)
            {
				Dictionary<string, object> datum = (Dictionary<string, object>)thisDataEntry;
				MatchmakingResult matchmakingResult = new MatchmakingResult();
				LeaderboardEntry entry = new LeaderboardEntry();
				entry.mPlayerID = System.Convert.ToInt32(datum["opponentId"]);
				entry.mPlayerName = System.Convert.ToString(datum["nickname"]);
				entry.mXp = System.Convert.ToInt32(datum["xp"]);
				entry.mPlayerPortrait = System.Convert.ToString(datum["playerPortrait"]);
				entry.mRank = System.Convert.ToInt32(datum["pvpRank"]);
				if (entry.mRank == 0)
				{
					entry.mRank = autoIncrementRanking++;
				}
				entry.mRepPoints = System.Convert.ToInt32(datum["repPoints"]);
				entry.mWeeklyRepPoints = System.Convert.ToInt32(datum["weeklyRepPoints"]);
				entry.mShipId = System.Convert.ToInt32(datum["shipId"]);
				// The ship id is kept both on the player entry and on the matchmaking result.
				matchmakingResult.mShipID = entry.mShipId;
				
				// A shield time turns into seconds until the opponent can be attacked, clamped at
				// 0 once it has passed. Shield 1200 at server time 1000 gives 200; at server time
				// 1500 it gives 0. No shield key means the opponent is available now.
				if (datum.ContainsKey("pvpShieldTimestamp") == true)
				{
					entry.mSecondsUntilAvailable = System.Convert.ToInt32(datum["pvpShieldTimestamp"]) - timestamp;
					if (entry.mSecondsUntilAvailable < 0)
						entry.mSecondsUntilAvailable = 0;
				}
				else
				{
					entry.mSecondsUntilAvailable = 0;
				}
				
				// Holds at most three slot ids. A fourth slot id raises IndexOutOfRangeException,
				// which the catch turns into a null list; slots missing from the response stay 0.
				int[] pirateSlots = new int[3]{0,0,0};
				List<object> slotIds = (List<object>)datum["slotIds"];
				int pirateIndex = 0;
                foreach (object thisSlot in slotIds)
                {
					pirateSlots[pirateIndex++] = System.Convert.ToInt32(thisSlot);
				}
				
				matchmakingResult.mLastStageId = System.Convert.ToInt32(datum["lastStageId"]);
				List<object> pirates = (List<object>)datum["characters"];
				pirateIndex = 0;
                // Characters are matched to slot ids by position, so the n-th character takes the
                // n-th slot id. More than three characters overflows pirateSlots and discards the
                // whole list.
                foreach (object thisPirate in pirates)
                {
					Dictionary<string, object> pirateData = (Dictionary<string, object>)thisPirate;
					EnemyPirate p = new EnemyPirate();
					p.mID = System.Convert.ToInt32(pirateData["characterRankId"]);
					p.mSlot = pirateSlots[pirateIndex];
					p.mXP = System.Convert.ToInt32(pirateData["xp"]);
					
					// weapon, armor and accessory must each be present as objects; a missing one
					// throws and discards the list.
					Dictionary<string, object> weaponData = (Dictionary<string, object>)pirateData["weapon"];
					p.mWeaponID = System.Convert.ToInt32(weaponData["id"]);
					p.mWeaponXP = System.Convert.ToInt32(weaponData["xp"]);
					
					Dictionary<string, object> armorData = (Dictionary<string, object>)pirateData["armor"];
					p.mArmorID = System.Convert.ToInt32(armorData["id"]);
					p.mArmorXP = System.Convert.ToInt32(armorData["xp"]);
					
					Dictionary<string, object> accessoryData = (Dictionary<string, object>)pirateData["accessory"];
					p.mAccessoryID = System.Convert.ToInt32(accessoryData["id"]);
					p.mAccessoryXP = System.Convert.ToInt32(accessoryData["xp"]);
					
					matchmakingResult.mPirates.Add(p);
					pirateIndex++;
				}
			
				matchmakingResult.mPlayerEntry = entry;
				listData.Add(matchmakingResult);
			}
        }
        catch (System.Exception)
        {
            return null;
        }
        finally
        {
        }
				
        return listData;
	}

    /// <summary>
    /// Parses a leaderboard response into LeaderboardEntry objects. It reads the same
    /// "opponentDatas" list as the opponent parser, but uses the "rank" key and per-character rank
    /// data instead of an EnemyPirate lineup. When friends is true the finished list is reversed.
    /// Returns null on an empty or failed response or any parse error.
    /// </summary>
    public static List<LeaderboardEntry> ProcessLeaderboard(string leaderboardJson, bool friends = false)
    {
		if (leaderboardJson.Length == 0)
        {
            return null;
        }
		
        if (!Utils.CheckTheResult(leaderboardJson))
        {
            return null;
        }
		
        string result = Utils.GetResult(leaderboardJson);
		if (result.Length == 0)
		{
			return null;
		}
		
		List<LeaderboardEntry> listData = new List<LeaderboardEntry>();
		
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(leaderboardJson));
		// Same zero-rank numbering as in ProcessOpponenList: only entries whose rank is 0 draw
		// from this counter, in server order.
		int autoIncrementRanking = 1;
        try
        {
			Dictionary<string, object> theResultsDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            List<object> dataList = (List<object>)theResultsDictionary["opponentDatas"];

            foreach (object thisDataEntry in dataList)
            {
				Dictionary<string, object> datum = (Dictionary<string, object>)thisDataEntry;
				LeaderboardEntry entry = new LeaderboardEntry();
				entry.mPlayerID = System.Convert.ToInt32(datum["opponentId"]);
				entry.mPlayerName = System.Convert.ToString(datum["nickname"]);
				entry.mXp = System.Convert.ToInt32(datum["xp"]);
				entry.mPlayerPortrait = System.Convert.ToString(datum["playerPortrait"]);
				entry.mRank = System.Convert.ToInt32(datum["rank"]);
				if (entry.mRank == 0)
				{
					entry.mRank = autoIncrementRanking++;
				}
				entry.mRepPoints = System.Convert.ToInt32(datum["repPoints"]);
				entry.mWeeklyRepPoints = System.Convert.ToInt32(datum["weeklyRepPoints"]);
				entry.mShipId = System.Convert.ToInt32(datum["shipId"]);
				
				if (datum.ContainsKey("pvpShieldTimestamp") == true)
				{
					entry.mSecondsUntilAvailable = System.Convert.ToInt32(datum["pvpShieldTimestamp"]) - timestamp;
					if (entry.mSecondsUntilAvailable < 0)
						entry.mSecondsUntilAvailable = 0;
				}
				else
				{
					entry.mSecondsUntilAvailable = 0;
				}
				
				// get the pirates
				List<object> pirates = (List<object>)datum["characters"];
				int characterIndex = 0;
                foreach (object thisPirate in pirates)
                {
					Dictionary<string, object> pirateData = (Dictionary<string, object>)thisPirate;
					LeaderboardCharacter p = new LeaderboardCharacter();
					p.mId = System.Convert.ToInt32(pirateData["id"]);
					p.mRank = System.Convert.ToInt32(pirateData["rank"]);
					p.mCharacterRankId = System.Convert.ToInt32(pirateData["characterRankId"]);
					// Characters fill entry.mCharacters by position. An entry with more characters
					// than that array holds throws, which discards the list.
					entry.mCharacters[characterIndex++] = p;
				}
				
				List<object> slotIds = (List<object>)datum["slotIds"];
				int slot = 0;
                foreach (object thisSlot in slotIds)
                {
					// Slot ids fill entry.mSlotIds by position in the same way, with the same
					// overflow outcome.
					entry.mSlotIds[slot++] = System.Convert.ToInt32(thisSlot);
				}
				listData.Add(entry);
			}
        }
        catch (System.Exception)
        {
            return null;
        }
        finally
        {
        }
		
		// Reversal happens after ranks have been assigned. Each entry keeps its server-order rank,
		// including the auto-numbered ones; only the order of the list flips.
		if (friends)
		{
			listData.Reverse();
		}
		
        return listData;
    }
	
	/// <summary>
	/// Fills resultData from a duel history response: one DuelHistoryEntry per opponent record plus
	/// the player's PvP totals. Results are written into resultData rather than returned. On
	/// failure mEntries is left null, while other fields may already have been set.
	/// </summary>
	public static void ProcessDuelHistory(string duelHistoryJson, ref FetchMyDuelHistoryResult resultData)
    {
		// Cleared first so every early return below leaves mEntries null, which is how callers see
		// failure.
		resultData.mEntries = null;
		
		if (duelHistoryJson.Length == 0)
        {
            return;
        }
		
        if (!Utils.CheckTheResult(duelHistoryJson))
        {
            return;
        }
		
        string result = Utils.GetResult(duelHistoryJson);
		if (result.Length == 0)
		{
			return;
		}
		
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(duelHistoryJson));
		// Recorded before parsing, so it is set even when parsing later fails.
		resultData.mLastAttackCheckedTime = timestamp;
		
		resultData.mEntries = new List<DuelHistoryEntry>();
        try
        {
			Dictionary<string, object> theResultsDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            List<object> dataList = (List<object>)theResultsDictionary["opponentDatas"];

            foreach (object thisDataEntry in dataList)
            {
				MatchmakingResult matchmakingResult = new MatchmakingResult();
				
				Dictionary<string, object> datum = (Dictionary<string, object>)thisDataEntry;
				// Records whose gamerId is 0 are skipped; a record without a gamerId key is kept.
				if (datum.ContainsKey("gamerId"))
				{
					int gamerId = System.Convert.ToInt32(datum["gamerId"]);
					if (gamerId == 0)
						continue; // ignore this entry! we want to treat the list as all enemies
				}
				
				// Unlike the leaderboard parsers, rank and weekly rep points are not read here, so
				// they are left as LeaderboardEntry creates them.
				LeaderboardEntry entry = new LeaderboardEntry();
				entry.mPlayerID = System.Convert.ToInt32(datum["opponentId"]);
				entry.mPlayerName = System.Convert.ToString(datum["nickname"]);
				entry.mXp = System.Convert.ToInt32(datum["xp"]);
				entry.mPlayerPortrait = System.Convert.ToString(datum["playerPortrait"]);
				entry.mRepPoints = System.Convert.ToInt32(datum["repPoints"]);
				entry.mShipId = System.Convert.ToInt32(datum["shipId"]);
				matchmakingResult.mShipID = entry.mShipId;
				
				if (datum.ContainsKey("pvpShieldTimestamp") == true)
				{
					entry.mSecondsUntilAvailable = System.Convert.ToInt32(datum["pvpShieldTimestamp"]) - timestamp;
					if (entry.mSecondsUntilAvailable < 0)
						entry.mSecondsUntilAvailable = 0;
				}
				else
				{
					entry.mSecondsUntilAvailable = 0;
				}
				
				// load pirates
				int[] pirateSlots = new int[3]{0,0,0};
				List<object> slotIds = (List<object>)datum["slotIds"];
				int s = 0;
                foreach (object thisSlot in slotIds)
                {
					pirateSlots[s++] = System.Convert.ToInt32(thisSlot);
				}
				
				List<object> pirates = (List<object>)datum["characters"];
				s = 0;
                foreach (object thisPirate in pirates)
                {
					Dictionary<string, object> pirateData = (Dictionary<string, object>)thisPirate;
					EnemyPirate p = new EnemyPirate();
					p.mID = System.Convert.ToInt32(pirateData["characterRankId"]);
					p.mSlot = pirateSlots[s];
					p.mXP = System.Convert.ToInt32(pirateData["xp"]);
					
					Dictionary<string, object> weaponData = (Dictionary<string, object>)pirateData["weapon"];
					p.mWeaponID = System.Convert.ToInt32(weaponData["id"]);
					p.mWeaponXP = System.Convert.ToInt32(weaponData["xp"]);
					
					Dictionary<string, object> armorData = (Dictionary<string, object>)pirateData["armor"];
					p.mArmorID = System.Convert.ToInt32(armorData["id"]);
					p.mArmorXP = System.Convert.ToInt32(armorData["xp"]);
					
					Dictionary<string, object> accessoryData = (Dictionary<string, object>)pirateData["accessory"];
					p.mAccessoryID = System.Convert.ToInt32(accessoryData["id"]);
					p.mAccessoryXP = System.Convert.ToInt32(accessoryData["xp"]);
					
					matchmakingResult.mPirates.Add(p);
					s++;
				}
				
				// add the Duel History Entry!
				DuelHistoryEntry d = new DuelHistoryEntry();
				
				d.mDidIWin = System.Convert.ToBoolean(datum["isWon"]);
				d.mWasITheChallenger = System.Convert.ToBoolean(datum["isChallenger"]);
				int battleTime = System.Convert.ToInt32(datum["timestamp"]);
				// Whole minutes since the battle, truncated by integer division: 150 seconds ago
				// gives 2. It is not clamped, so a battle time later than the server time can
				// yield a negative value.
				d.mMinutesAgo = (timestamp - battleTime)/60;
				
				// add it!
				matchmakingResult.mPlayerEntry = entry;
				d.mEnemyInfo = matchmakingResult;
				resultData.mEntries.Add(d);
			}
			
			// pvpStats must exist as a key. If it is missing, the lookup throws and the catch
			// clears mEntries even though every entry parsed. A JSON null value is tolerated and
			// leaves the totals untouched.
			Dictionary<string, object> theResultPVPStats = (Dictionary<string, object>)theResultsDictionary["pvpStats"];
			if (theResultPVPStats != null)
			{
				if (theResultPVPStats.Count > 0)
				{
					// Each total is overwritten only when its key is present, so absent keys keep
					// the values resultData already had.
					if (theResultPVPStats.ContainsKey("pvpWins"))
					{
						resultData.TotalPVPWins = System.Convert.ToInt32(theResultPVPStats["pvpWins"]);
					}
					if (theResultPVPStats.ContainsKey("pvpLosses"))
					{
						resultData.TotalPVPLosses = System.Convert.ToInt32(theResultPVPStats["pvpLosses"]);
					}
					if (theResultPVPStats.ContainsKey("pvpCurrWinStreak"))
					{
						resultData.CurrentPVPWinStreak = System.Convert.ToInt32(theResultPVPStats["pvpCurrWinStreak"]);
					}
					if (theResultPVPStats.ContainsKey("pvpLongestWinStreak"))
					{
						resultData.BestPVPWinStreak = System.Convert.ToInt32(theResultPVPStats["pvpLongestWinStreak"]);
					}
				}
			}
        }
        catch (System.Exception)
        {
			// Only mEntries is reset; mLastAttackCheckedTime and any totals written before the
			// failure stay as set.
			resultData.mEntries = null;
        }
        finally
        {
        }
    }
	
	/// <summary>
	/// Converts the gift history into GiftHistoryEntry objects, with times expressed in whole
	/// minutes relative to server time. Returns null on an empty or failed response or any parse
	/// error.
	/// </summary>
	public static List<GiftHistoryEntry> ProcessGiftHistoryList(string giftHisotryListJson)
    {
		if (giftHisotryListJson.Length == 0)
        {
            return null;
        }
		
        if (!Utils.CheckTheResult(giftHisotryListJson))
        {
            return null;
        }
		
        string result = Utils.GetResult(giftHisotryListJson);
		if (result.Length == 0)
		{
			return null;
		}
		
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(giftHisotryListJson));
		
		List<GiftHistoryEntry> listData = new List<GiftHistoryEntry>();
        try
        {
            Dictionary<string, object> theResultsDictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            List<object> giftHistory = (List<object>)theResultsDictionary["giftHistory"];

            foreach (object entry in giftHistory)
            {
				Dictionary<string, object> gift = (Dictionary<string, object>)entry;
				GiftHistoryEntry historyEntry = new GiftHistoryEntry();
				
				historyEntry.mQuantity = System.Convert.ToInt32(gift["quantity"]);
				historyEntry.mProductType = System.Convert.ToInt32(gift["productType"]);
				historyEntry.mProductId = System.Convert.ToInt32(gift["productId"]);
				int expireAt = System.Convert.ToInt32(gift["expireAt"]);
				// Minutes until the gift expires, clamped at 0: an expireAt 3599 seconds after
				// server time gives 59, and an already expired gift gives 0.
				historyEntry.mExpireAt = (expireAt - timestamp) / 60;// convert to minutes instead of seconds
				if (historyEntry.mExpireAt < 0)
					historyEntry.mExpireAt = 0;
				// Minutes since receipt, clamped at 0 so a receivedAt later than server time shows
				// 0.
				int receivedAt = System.Convert.ToInt32(gift["receivedAt"]);
				historyEntry.mMinutesAgo = (timestamp - receivedAt) / 60;// convert to minutes instead of seconds
				if (historyEntry.mMinutesAgo < 0)
					historyEntry.mMinutesAgo = 0;
				historyEntry.mMsg = System.Convert.ToString(gift["msg"]);
				
				listData.Add(historyEntry);
			}
        }
        catch (System.Exception)
        {
            return null;
        }
        finally
        {
        }
		
        return listData;
    }
	
	/// <summary>
	/// Builds the friend list from two sections of the response: friends who do not have the game,
	/// then friends who do, so not-installed friends always come first. Installed friends carry PvP
	/// data from their pvpInfo object; not-installed ones get placeholder values. Returns null on
	/// an empty or failed response or any parse error.
	/// </summary>
	public static List<FriendEntry> ProcessFriendsList(string flist)
	{
		if (flist.Length == 0)
        {
            return null;
        }
		
        if (!Utils.CheckTheResult(flist))
        {
            return null;
        }
		
		string result = Utils.GetResult(flist);
		if (result.Length == 0)
		{
			return null;
		}
		
		List<FriendEntry> listData = new List<FriendEntry>();
		
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(flist));
		try
		{
			Dictionary<string, object> theResultsDictionary = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
			
			// grab the not installed friends
			List<object> dataList = (List<object>)theResultsDictionary["notInstalled"];
            foreach (object thisFriend in dataList)
            {
				Dictionary<string, object> friendData = (Dictionary<string, object>)thisFriend;
				FriendEntry entry = new FriendEntry();
				entry.mId = System.Convert.ToString(friendData["fbid"]);
				entry.mName = System.Convert.ToString(friendData["fbname"]);
				
				// The invited flag picks between AlreadyInvited and CanInvite.
				bool invited = (bool)System.Convert.ToBoolean(friendData["invited"]);
				if (invited == true)
				{
					entry.mInviteState = FriendInviteState.AlreadyInvited;
				}
				else
				{
					entry.mInviteState = FriendInviteState.CanInvite;
				}
				
					
				entry.mXp = 0;
				entry.mRepPoints = 0;
				// -1 marks a friend with no login data. Installed friends get a value clamped at
				// 0, so a negative value only appears for not-installed friends.
				entry.mLastAccessMinutesAgo = -1;
				listData.Add(entry);
			}
			
			// grab the installed friends
			dataList = (List<object>)theResultsDictionary["installed"];
            foreach (object thisFriend in dataList)
            {
				Dictionary<string, object> friendData = (Dictionary<string, object>)thisFriend;
				FriendEntry entry = new FriendEntry();
				entry.mId = System.Convert.ToString(friendData["fbid"]);
				entry.mName = System.Convert.ToString(friendData["fbname"]);
				// isShownOnMap, isInvitingBonusStage and pvpInfo are required for every installed
				// friend; a missing one throws and discards the whole list.
				entry.mShowOnMap = System.Convert.ToBoolean(friendData["isShownOnMap"]);
				entry.mInvitingBonusStage = System.Convert.ToBoolean(friendData["isInvitingBonusStage"]);
				Dictionary<string, object> pvpInfoData = (Dictionary<string, object>)friendData["pvpInfo"];
				
				// get the pvp data
				entry.mInviteState = FriendInviteState.AlreadyPlaying;
				entry.mGamerId = System.Convert.ToInt32(pvpInfoData["opponentId"]);
				entry.mXp = System.Convert.ToInt32(pvpInfoData["xp"]);
				entry.mRepPoints = System.Convert.ToInt32(pvpInfoData["repPoints"]);
				entry.mCompletedStageId = System.Convert.ToInt32(pvpInfoData["lastStageId"]);
				// Minutes since last login, truncated and clamped at 0; a login 125 seconds before
				// server time gives 2.
				entry.mLastAccessMinutesAgo = (timestamp - System.Convert.ToInt32(pvpInfoData["lastLogin"]))/60;
				if (entry.mLastAccessMinutesAgo < 0)
					entry.mLastAccessMinutesAgo = 0;
				
				// is there an island?
				if (pvpInfoData.ContainsKey("bonusStageStartTimestamps"))
				{
					List<object> theTimestamps = (List<object>)pvpInfoData["bonusStageStartTimestamps"];
					if (theTimestamps != null)
					{
						string s = "\nFriendList Timestamp Count: "+theTimestamps.Count;
						int[] times = new int[theTimestamps.Count];
						for (int i=0; i<theTimestamps.Count; i++)
						{
							object o = (object)theTimestamps[i];
							s += "\nTimestamp "+i+": "+((o != null) ? o.ToString() : "null");
							times[i] = System.Convert.ToInt32(o);
						}
						entry.mStartTimestamps = times;
					}
				}
				
                int testValue = System.Convert.ToInt32(pvpInfoData["opponentId"]);
				
                string nickname = System.Convert.ToString(pvpInfoData["nickname"]);
				
				listData.Add(entry);
			}
		}
		catch (System.Exception)
        {
            return null;
        }
        finally
        {
        }
		
        return listData;
	}
	
	/// <summary>
	/// Parses the friend activity feed into FriendActivityEntry objects. Each feed item may carry a
	/// "data" object whose type decides which extra fields are read, and the sender's PvP info is
	/// read for every item. Returns null on an empty or failed response or any parse error.
	/// </summary>
	public static List<FriendActivityEntry> ProcessFeedFriendActivity(string flist)
	{
		if (flist.Length == 0)
        {
            return null;
        }
		
        if (!Utils.CheckTheResult(flist))
        {
            return null;
        }
		
		string result = Utils.GetResult(flist);
		if (result.Length == 0)
		{
			return null;
		}
		
		List<FriendActivityEntry> listData = new List<FriendActivityEntry>();
		
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(flist));
		try
		{
			Dictionary<string, object> theResultsDictionary = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
			
			// grab the feed
			List<object> dataList = (List<object>)theResultsDictionary["feed"];
			
			foreach (object thisEntry in dataList)
            {
				Dictionary<string, object> datum = (Dictionary<string, object>)thisEntry;
				FriendActivityEntry entry = new FriendActivityEntry();
				// Items without data keep the entry's default type and fields, and still get their
				// id and PvP info below.
				if (datum.ContainsKey("data"))
				{
					Dictionary<string, object> dataData = (Dictionary<string, object>)datum["data"];
					entry.mType = System.Convert.ToInt32(dataData["type"]);
					// Types 2 and 3 both carry a bonus stage instance, a stage id and enemy HP
					// values. Type 2 also carries an expiry, the sender's deck and client data.
					if ((entry.mType == 2) || (entry.mType == 3))
					{
						entry.mBonusStageInstanceId = System.Convert.ToString(dataData["bonusStageInstanceId"]);
						entry.mStageID = System.Convert.ToInt32(dataData["stageId"]);
						List<object> enemyHps = (List<object>)dataData["enemyHps"];
						
						int index = 0;
						int value = 0;
						foreach (object thisValue in enemyHps)
						{
							value = System.Convert.ToInt32(thisValue);
							// HP values fill mEnemyHP by position; more values than the array
							// holds throw and discard the list.
							entry.mEnemyHP[index++] = value;
						}
					}
					if (entry.mType == 2)
					{
						// Seconds until the item expires, clamped at 0 once the end time has
						// passed.
						entry.mSecondsUntilExpire = System.Convert.ToInt32(dataData["end"]) - timestamp;
						if (entry.mSecondsUntilExpire < 0)
						{
							entry.mSecondsUntilExpire = 0;
						}
						Dictionary<string, object> gamerDeck = (Dictionary<string, object>)dataData["gamerDeck"];
						entry.mShipID = System.Convert.ToInt32(gamerDeck["shipId"]);
						List<object> characterIds = (List<object>)gamerDeck["characterIds"];
						
						int index = 0;
						int value = 0;
						foreach (object thisValue in characterIds)
						{
							value = System.Convert.ToInt32(thisValue);
							entry.mSelectedPirateIDs[index++] = value;
						}
						
						List<object> slotIds = (List<object>)gamerDeck["slotIds"];
						
						index = 0;
						value = 0;
						foreach (object thisValue in slotIds)
						{
							value = System.Convert.ToInt32(thisValue);
							entry.mPirateSlots[index++] = value;
						}
						// The clientData string is handed to mClientData.Deserialize; any
						// exception it throws is caught below and discards the list too.
						entry.mClientData.Deserialize(System.Convert.ToString(dataData["clientData"]));
					}
				}
                    
				// id and pvpInfo are required for every item, with or without data.
				entry.mId = System.Convert.ToString(datum["id"]);
				Dictionary<string, object> pvpInfoData = (Dictionary<string, object>)datum["pvpInfo"];
				entry.mRepPoints = System.Convert.ToInt32(pvpInfoData["repPoints"]);
				entry.mName = System.Convert.ToString(pvpInfoData["nickname"]);
				
				entry.mGamerId = System.Convert.ToInt32(pvpInfoData["opponentId"]);
				entry.mPortraitUri = System.Convert.ToString(pvpInfoData["playerPortrait"]);
				entry.mXp = System.Convert.ToInt32(pvpInfoData["xp"]);
				// Minutes since the sender's last login, truncated and clamped at 0.
				entry.mMinutesAgo = (timestamp - System.Convert.ToInt32(pvpInfoData["lastLogin"])) / 60;
				if (entry.mMinutesAgo < 0)
					entry.mMinutesAgo = 0;
				
				listData.Add(entry);
			}
		}
		catch (System.Exception)
        {
            return null;
        }
        finally
        {
        }
		
        return listData;
	}
	
	/// <summary>
	/// Extracts the player's own rank from the "rank" key of the result. Returns -1 when the
	/// response is empty, fails screening or has an empty result, or when the rank cannot be read
	/// or converted.
	/// </summary>
	public static int ProcessMyRanking(string responce)
	{
		int myRank = -1;
		
		if (responce.Length == 0)
        {
            return myRank;
        }
		
        if (!Utils.CheckTheResult(responce))
        {
            return myRank;
        }
		
		string result = Utils.GetResult(responce);
		if (result.Length == 0)
		{
			return myRank;
		}
		
		int timestamp = System.Convert.ToInt32(CyreRia.Utils.GetTimestamp(responce));
		try
		{
			Dictionary<string, object> theResultsDictionary = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
			myRank = System.Convert.ToInt32(theResultsDictionary["rank"]);
		}
		catch (System.Exception)
		{
			return myRank;
		}
		finally
		{
		}
        return myRank;
	}
	
	/// <summary>
	/// Reports whether a response is non-empty and passes Utils.CheckTheResult, without extracting
	/// or parsing anything. A null string throws rather than returning false.
	/// </summary>
	public static bool CheckReturnResult(string flist)
	{
		if (flist.Length == 0)
	    {
	        return false;
	    }
		
	    if (!Utils.CheckTheResult(flist))
	    {
	        return false;
	    }
		return true;
	}
}
