/*
 * Loads the schedule of weekly leaderboard reward periods, each with a start time, a reward set id
 * and up to three recommended pirates. The manager finds the entry that is in effect at a given
 * timestamp.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class WeeklyLeaderboardRewardData : ILoadableData {
	private string _KFFID;
	private int _DeNAID;
	private int _StartTime;
	private int _RewardSetId;
	/// <summary>
	/// Always three slots, filled from the keys RecommendedPirate1 to RecommendedPirate3. A missing
	/// key leaves an empty string rather than a shorter array.
	/// </summary>
	private string[] _RecommendedPirates = new string[3];
	
	public WeeklyLeaderboardRewardData() {}
	
	public string KFFID {
		get {return _KFFID;}
	}
	
	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public int StartTime {
		get {return _StartTime;}
	}
	
	public int RewardSetId {
		get {return _RewardSetId; }
	}
	
	private static int mEntryCount = 0;
	
	public void Populate(Dictionary<string, object> dict) {
		// Both IDs come from the shared static counter in load order. The first row loaded gets 0
		// and "0".
		_DeNAID = mEntryCount;
		_KFFID = mEntryCount.ToString();
		mEntryCount++;
		
		_StartTime = TFUtils.LoadInt(dict, "startAt", 0);
		_RewardSetId = TFUtils.LoadInt(dict, "rankRewardSetId", 0);
		
		for (int i = 0; i < 3; i++) {
			_RecommendedPirates[i] = TFUtils.LoadString(dict, "RecommendedPirate" + (i + 1).ToString(), string.Empty);
		}
	}
	
	public string[] RecommendedPirates {
		get { return _RecommendedPirates; }	
	}
}

public class WeeklyLeaderboardRewardDataManager : DataManager<WeeklyLeaderboardRewardData> {
	public WeeklyLeaderboardRewardDataManager(string path) {
		FilePath = path;
	}
	
	private static  WeeklyLeaderboardRewardDataManager _instance = null;
	public static WeeklyLeaderboardRewardDataManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "WeeklyLeaderboardReward.json");
				_instance = new WeeklyLeaderboardRewardDataManager(path);
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Gets the current reward set identifier, the one that immediately precedes the supplied timestamp
	/// </summary>
	/// <returns>The current reward set identifier.</returns>
	/// <param name="timestamp">Timestamp.</param>
	public int GetCurrentRewardSetId(int timestamp) {
		// Scans from the last entry backward and returns the first one whose start is strictly
		// before timestamp. This gives the latest started period only when the list is in
		// ascending StartTime order. Example: with starts 100, 200 and 300 and a timestamp of 250,
		// it returns the reward set of the entry starting at 200. With a timestamp of exactly 200,
		// it returns the entry starting at 100. Returns -1 when no start precedes the timestamp.
		List<WeeklyLeaderboardRewardData> database = GetDatabase();
		for (int i = database.Count - 1; i >= 0; i--) {
			if (database[i].StartTime < timestamp) {
				
				return database[i].RewardSetId;
			}
		}
		
		return -1;
	}
	
	/// <returns>The current reward set.</returns>
	/// <param name="timestamp">Timestamp.</param>
	public WeeklyLeaderboardRewardData GetCurrentRewardSet(int timestamp) {
		// Uses the same backward scan and strict comparison as GetCurrentRewardSetId, but returns
		// the whole entry, or null when none qualifies.
		List<WeeklyLeaderboardRewardData> database = GetDatabase();
		for (int i = database.Count - 1; i >= 0; i--) {
			if (database[i].StartTime < timestamp) {
				
				return database[i];
			}
		}
		
		return null;
	}
}
