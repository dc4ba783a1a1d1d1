/*
 * Serves QuestData entries from Blueprints/Stage.json through a lazily created singleton. It also
 * keeps a per-world counter that QuestData.Populate uses to number stages within each world;
 * reloading without ResetQuestCounts continues from the old counts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Our data container for the Blueprints/Stage.json
/// </summary>
public class QuestDataManager : DataManager<QuestData>
{
	private List<int> mQuestsInWorlds = new List<int>();

	public QuestDataManager(string path)
	{
		FilePath = path;
		// These are the managers that QuestData.Populate looks up.
		AddDependency(CrewDataManager.Instance);
		AddDependency(LootTableManager.Instance);
		AddDependency(KeyValuesDataManager.Instance);
	}

	private static QuestDataManager _instance = null;

	public void ResetQuestCounts()
	{
		mQuestsInWorlds = new List<int>();
	}
	public static QuestDataManager Instance
	{
		get
		{	
			if (_instance == null)
			{
				var filePath = Path.Combine("Blueprints", "Stage.json");
				_instance = new QuestDataManager(filePath);
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Returns how many stages were already counted for the world, then increments that count. On
	/// an empty list, world 2 pads the list to [0,0,0], returns 0 and leaves [0,0,1]; the next call
	/// for world 2 returns 1. World -1 is not counted.
	/// </summary>
	public int AddQuestToWorld(int world)
	{
		if (world == -1)
		{
			return -1;
		}
		
		while (mQuestsInWorlds.Count < (world + 1))
		{
			mQuestsInWorlds.Add(0);
		}

		int retVal = mQuestsInWorlds[world];
		mQuestsInWorlds[world]++;
		return retVal;
	}

	public QuestData GetPVPStage(int world)
	{
		return DatabaseArray.Find(data => (data.IsPvp && data.World == world));
	}
}
