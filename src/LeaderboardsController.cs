using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The leaderboards screen's lists, as the duel screen last fetched them: the weekly reward history
/// and the friends leaderboard.
/// </summary>
public class LeaderboardsController : MonoBehaviour
{
	public static List<BridaFenInterface.GiftHistoryEntry> RewardHistory;

	public static List<BridaFenInterface.LeaderboardEntry> FriendsLeaderboard;
}
