/*
 * Lazily creates one manager for Blueprints/RankRewardSet.json and lets callers fetch every rank
 * band of a reward set by its id.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RankRewardSetDataManager : DataManager<RankRewardSetData>
{
	public RankRewardSetDataManager(string path)
	{
		FilePath = path;
	}

	private static RankRewardSetDataManager _instance = null;

	public static RankRewardSetDataManager Instance
	{
		get
		{	
			if (_instance == null)
			{
				var filePath = Path.Combine("Blueprints", "RankRewardSet.json");
				_instance = new RankRewardSetDataManager(filePath);
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Returns a new list of all entries with that RewardSetId, empty when none match.
	/// </summary>
	public List<RankRewardSetData> GetRewardSet(int rewardSetId)
	{
		return GetDatabase().FindAll (entry => entry.RewardSetId == rewardSetId);
	}
}
