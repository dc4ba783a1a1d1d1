using System.Collections.Generic;
using System.IO;
using MiniJSON;

/// <summary>
/// The untyped side of every blueprint table: its file, the tables it needs loaded first, and
/// loading. The file is Blueprints/&lt;Table&gt;.json under the persistent assets folder, as the master
/// data download writes it: a JSON array of flat rows.
/// </summary>
public abstract class DataManager
{
	/// <summary>
	/// Relative to TFUtils.GetPersistentAssetsPath(), e.g. Blueprints/Stage.json.
	/// </summary>
	protected string FilePath;

	private List<DataManager> mDependencies = new List<DataManager>();

	private bool mIsLoaded = false;

	public bool IsLoaded
	{
		get { return mIsLoaded; }
	}

	/// <summary>
	/// The given table is loaded before this one whenever it is not loaded yet.
	/// </summary>
	protected void AddDependency(DataManager manager)
	{
		mDependencies.Add(manager);
	}

	/// <summary>
	/// Loads the missing dependencies, then replaces the rows with those of the file. A file that
	/// is not there gives an empty table.
	/// </summary>
	public void Load()
	{
		foreach (DataManager dependency in mDependencies)
		{
			if (!dependency.IsLoaded)
			{
				dependency.Load();
			}
		}

		string path = Path.Combine(TFUtils.GetPersistentAssetsPath(), FilePath);
		List<object> rows = File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as List<object> : null;
		LoadRows((rows != null) ? rows : new List<object>());
		mIsLoaded = true;
	}

	protected abstract void LoadRows(List<object> rows);

	/// <summary>
	/// Loads, or reloads, every table after a master data download. Weapon physics comes first
	/// because gear rows read it without declaring it; the stage counts restart so stages take
	/// their places in their worlds again.
	/// </summary>
	public static void LoadAll()
	{
		DataManager[] managers = new DataManager[]
		{
			WeaponPhysicsDataManager.Instance, AbilityDataManager.Instance, GearDataManager.Instance,
			GearDescriptionDataManager.Instance, CraftItemDataManager.Instance, ItemDataManager.Instance,
			PirateDataManager.Instance, CrewDataManager.Instance, LootTableManager.Instance,
			KeyValuesDataManager.Instance, MiscParamsDataManager.Instance, WorldDataManager.Instance,
			QuestDataManager.Instance, ShipDataManager.Instance, DestructibleDataManager.Instance,
			UserXPTable.Instance, PirateXPTable.Instance, GearXPTable.Instance, PvpClassDataManager.Instance,
			TipsDataManager.Instance, TutorialDataManager.Instance, TutorialAnalyticsDataManager.Instance,
			StoreSetProductDataManager.Instance, WeeklyLeaderboardRewardDataManager.Instance,
			RankRewardSetDataManager.Instance
		};

		foreach (DataManager manager in managers)
		{
			manager.mIsLoaded = false;
		}
		QuestDataManager.Instance.ResetQuestCounts();
		foreach (DataManager manager in managers)
		{
			if (!manager.IsLoaded)
			{
				manager.Load();
			}
		}
	}
}
