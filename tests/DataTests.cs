using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>The data layer: the master data split into Blueprint files and loaded as tables, lookups, XP and loot rules.</summary>
[Collection("Engine")]
public class DataTests : IDisposable
{
	public DataTests()
	{
		EngineLoop.Reset();
		EngineLoop.PersistentDataPath = Path.Combine(Path.GetTempPath(), "data-tests-" + Guid.NewGuid().ToString("N"));
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}

	/// <summary>The master data file the game server stand-in serves.</summary>
	internal static string MasterDataFile([CallerFilePath] string here = "")
	{
		return Path.Combine(Path.GetDirectoryName(here), "..", "src", "MasterData", "client_master.json");
	}

	/// <summary>Writes one table where the master data download puts it: a JSON array of flat rows of strings.</summary>
	static void WriteTable(string table, string json)
	{
		CyreRia.Utils.SaveFile(Path.Combine(TFUtils.GetPersistentAssetsPath(), "Blueprints", table + ".json"), json);
	}

	[Fact]
	public void TheMasterDataSplitAsTheDownloadDoesLoadsEveryTable()
	{
		// As BridaFenMasterData.processDone: split, then save each table under the persistent assets path.
		Dictionary<string, string> tables = new Dictionary<string, string>();
		int version = CyreRia.Utils.DevideToIndividualJsons(File.ReadAllText(MasterDataFile()), tables);
		foreach (KeyValuePair<string, string> table in tables)
		{
			WriteTable(table.Key, table.Value);
		}
		DataManager.LoadAll();

		Assert.Equal(1, version);
		QuestData first = QuestDataManager.Instance.GetData(1);
		Assert.Equal((1, 0, 1), (first.World, first.QuestIndexInWorld, first.QuestIndex));
		Assert.Same(PirateDataManager.Instance.GetData("Pirate_Gunner"), first.EnemyCrew.Crew[0].Data);
		Assert.True(QuestDataManager.Instance.GetData(6).IsBossBattle());
		Assert.NotNull(first.LootTable);

		// The PvP stage: an empty crew of three slots for the opponent, rounds from the key values.
		QuestData pvp = QuestDataManager.Instance.GetPVPStage(1);
		Assert.Equal((100, CrewData.CREW_SIZE, 10f), (pvp.DeNAID, pvp.EnemyCrew.Crew.Length, pvp.RoundLimit));
		pvp.EnemyCrew.AssignCrewByStats(1, 2, 50, 104, 20, 112, 0, 122, 0, 2);
		Pirate rival = pvp.EnemyCrew.Crew[1];
		Assert.Equal(("Pirate_Gunner", "Weapon_Cannon_2", 2, 50), (rival.Data.KFFID, rival.Weapon.KFFID, rival.Level, rival.XP));

		// Gear found by server id and by KFFID, its ability resolved from the table it depends on, grouped for enemies.
		GearData cannon = GearDataManager.Instance.GetData(104);
		Assert.Same(cannon, GearDataManager.Instance.GetData("Weapon_Cannon_2"));
		Assert.Equal((RewardType.Weapon, "Broadside", "WP_Cannon"), (cannon.Type, cannon.Ability.KFFID, cannon.WeaponPhysics.KFFID));
		Assert.Same(cannon, GearGroupManager.Instance.GetItem("Cannon", gear => gear.Rarity == 2));
		Assert.Equal(RewardType.Armor, GearDataManager.Instance.GetData(112).Type);

		PirateData captain = PirateDataManager.Instance.GetByCharacterId(1);
		Assert.Equal(("Pirate_Captain", "Pirate_Captain_Up"), (captain.KFFID, captain.UpgradesToPirate.KFFID));
		Assert.True(ShipDataManager.Instance.GetData(1).PurchasedByDefault);
		Assert.Equal("Gem_Ruby", CraftItemDataManager.Instance.GetData(4001).KFFID);
		Assert.Equal(5, KeyValuesDataManager.Instance.GetMaxBattleEnergy());
		Assert.Equal(0.2, KeyValuesDataManager.Instance.GetRecommendedCharRepBoost(2), 6);
		Assert.Equal(1.5f, MiscParamsDataManager.Instance.GetFloatValue("DefaultDestructibleMinDamageVelocity", 0f));
		Assert.Equal(7f, MiscParamsDataManager.Instance.GetFloatValue("Missing", 7f));

		// A reload gives the stages the same places in their worlds again.
		DataManager.LoadAll();
		Assert.Equal(0, QuestDataManager.Instance.GetData(1).QuestIndexInWorld);
		Assert.Equal(0, QuestDataManager.Instance.GetData(7).QuestIndexInWorld);

		// An empty table, an empty row and a value that is no table do not cost the tables after them.
		tables.Clear();
		Assert.Equal(2, CyreRia.Utils.DevideToIndividualJsons("{\"News\":[],\"note\":\"x\",\"World\":[{}],\"Gift\":[{\"id\":1}],\"version\":2}", tables));
		Assert.Equal(("[\n\n]", "[\n{}\n]", "[\n{\"id\":\"1\"}\n]"), (tables["News"], tables["World"], tables["Gift"]));
		Assert.False(tables.ContainsKey("note"));
	}

	[Fact]
	public void XPAndPvpClassLevelsComeFromTheCumulativeRows()
	{
		string rows = "[\n{\"level\":\"1\",\"xpToLevel\":\"0\",\"blacksmithItemQuantity\":\"0\"},\n" +
			"{\"level\":\"2\",\"xpToLevel\":\"100\",\"blacksmithItemQuantity\":\"10\"},\n" +
			"{\"level\":\"3\",\"xpToLevel\":\"250\",\"blacksmithItemQuantity\":\"30\"}\n]";
		WriteTable("GearLevel", rows);
		GearXPTable.Instance.Load();

		Assert.Equal(1, GearXPTable.Instance.GetCurrentLevel(99));
		Assert.Equal(2, GearXPTable.Instance.GetCurrentLevel(100));
		Assert.Equal(3, GearXPTable.Instance.GetCurrentLevel(5000));
		XPLevelData level = GearXPTable.Instance.GetLevelData(150);
		Assert.Equal((2, 100, 250, 100, false, 3), (level.mCurrentLevel, level.mXPToReachCurrentLevel, level.mXPToPassCurrentLevel, level.mRemainingXPToLevelUp, level.mIsAtMaxLevel, level.mMaxLevel));
		Assert.Equal(20, level.mBlacksmithCostToPassCurrentLevel);
		Assert.True(GearXPTable.Instance.GetLevelData(300).mIsAtMaxLevel);
		Assert.True(GearXPTable.Instance.GetLevelData(150, 2).mIsAtMaxLevel);

		// PvP classes read the same way: rep points are the XP, and each row also carries its class.
		WriteTable("PvpClass", "[\n{\"level\":\"1\",\"xpToLevel\":\"0\",\"title\":\"Deckhand\",\"FlagUISpriteName\":\"Flag1\"},\n" +
			"{\"level\":\"2\",\"xpToLevel\":\"100\",\"title\":\"Corsair\",\"FlagUISpriteName\":\"Flag2\",\"rewardType\":\"6\",\"rewardId\":\"4\"}\n]");
		PvpClassDataManager.Instance.Load();
		Assert.Equal("Flag1", PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints(99));
		Assert.Equal("Flag2", PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints(100));
		PvpClassData corsair = PvpClassDataManager.Instance.GetDataByIndex(PvpClassDataManager.Instance.GetLevelData(120).mCurrentLevel - 1);
		Assert.Equal(("Corsair", (int)ItemTypeEnum.Pirate, 4), (corsair.Title, corsair.Type, corsair.RewardItemID));
	}

	[Fact]
	public void ALootRollPicksOnlyFromItsTableByChance()
	{
		WriteTable("LootTables", "[\n{\"TableName\":\"Wreck\",\"RewardType\":\"Coins\",\"ItemID\":\"1001\",\"DropChance\":\"3\"},\n" +
			"{\"TableName\":\"Wreck\",\"RewardType\":\"CraftItem\",\"ItemID\":\"4001\",\"DropChance\":\"1\"},\n" +
			"{\"TableName\":\"Wreck\",\"RewardType\":\"Ship\",\"ItemID\":\"2\",\"DropChance\":\"0\"},\n" +
			"{\"TableName\":\"Reef\",\"RewardType\":\"Weapon\",\"ItemID\":\"103\",\"DropChance\":\"5\"}\n]");
		LootTableManager.Instance.Load();

		HashSet<RewardType> rolled = new HashSet<RewardType>();
		for (int i = 0; i < 200; i++)
		{
			rolled.Add(LootTableManager.Instance.GenerateLoot("Wreck").Type);
		}
		Assert.Equal(new HashSet<RewardType> { RewardType.Coins, RewardType.CraftItem }, rolled);
		Assert.Null(LootTableManager.Instance.GenerateLoot("Nowhere"));
	}
}
