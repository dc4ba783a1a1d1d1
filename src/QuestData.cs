/*
 * Holds one stage's settings, read from a dictionary of JSON values into private fields that are
 * exposed through read-only properties. Populate fills everything in one pass, passing a default
 * to most lookups. Along the way it asks other singletons for data: QuestDataManager numbers the
 * stage within its world, CrewDataManager resolves the enemy crew, KeyValuesDataManager supplies
 * the PvP round count and LootTableManager supplies the loot table. Star rewards are decoded into
 * three QuestRewardData slots, read through RewardData, and IsBossBattle inspects the resolved
 * crew afterwards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A structure to hold all the data that describes a stage (maps to the Blueprints/Stage.json).
/// </summary>
public class QuestData : ILoadableData
{
	/// <summary>
	/// Pairs a reward with the value read from its skull key; Populate writes each field of the
	/// array elements directly.
	/// </summary>
	public struct QuestRewardData
	{
		public int mRoundsLeft;
		public Reward mReward;
	}

	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	public string[] RequiredPirates { get { return _RequiredPirates; } }
	public string[] RecommendedPirates { get { return _RecommendedPirates; } }
	public string Name { get { return _Name; } }
	public int World { get { return _World; } }
	public string NodeTexture { get { return _NodeTexture; }}
	public string PrepBG { get { return _PrepBG; } }
	public string PrepBGWave { get { return _PrepBGWave; } }
	public string PrepEnemyTerrain { get { return _PrepEnemyTerrain; } }
	public string BattleScene { get { return _BattleScene; } }
	public string StageScene { get { return _StageScene; } }
	public bool IsPvp { get { return _IsPvp; } }
	public string ObjectiveText { get { return _ObjectiveText; } }
	public int QuestIndex { get { return _QuestIndex; } }
	public int QuestIndexInWorld { get { return _QuestIndexInWorld; } }
	public CrewData EnemyCrew { get { return _EnemyCrew; } }
	/// <summary>
	/// Wraps the array in a read-only view, so callers can read each slot's level but cannot
	/// replace entries.
	/// </summary>
	public IList EnemyLevels { get { return Array.AsReadOnly(_EnemyLevels); } }
	public IList EnemyGearRarities { get { return Array.AsReadOnly(_GearRarities); } }
	public string P1LevelPrefab { get { return _P1LevelPrefab; } }
	public string P2LevelPrefab { get { return _P2LevelPrefab; } }
	public string EnvPrefab { get { return _EnvPrefab; } }
	public LootTable LootTable { get { return _LootTable; } }
	public string UnveilPirate { get { return _UnveilPirate; } }
	public float DestructibleAttackMult { get { return _DestructibleAttackMult; } }
	public float RoundLimit { get { return _RoundLimit; } }
	public string TutorialButtonState { get { return _TutorialButtonState; } }
	public bool LootDuringTutorial { get { return _LootDuringTutorial; } }
	public int CoinCoefficient { get { return _CoinCoefficient; } }
	public int XPCoefficient { get { return _XPCoefficient; } }
	public string BattleMusic { get { return _BattleMusic; } }
	public string[] WindDirections { get { return _WindDirections; } }
	public float MinWindForce { get { return _MinWindForce; } }
	public float MaxWindForce { get { return _MaxWindForce; } }
	public string AmbientAudioClipName { get { return _AmbientAudioClipName; } }
	public string SplashFX { get { return _SplashFX; } }
	public bool DisplayWheels { get { return _DisplayWheels; } }
	public int AIHitChance { get { return _AIHitChance; } }
	
	private string 	    _KFFID = null;
	private int 	    _DeNAID = 0;
    /// <summary>
    /// Three slots, filled from RequiredPirate1..3 and RecommendedPirate1..3 in Populate.
    /// </summary>
    private string[] 	_RequiredPirates = new string[3];
    private string[] 	_RecommendedPirates = new string[3];
	private string 		_Name = null;
	private int 		_World = 0;
	private string		_NodeTexture = null;
	private string 		_PrepBG = null;
	private string 		_PrepBGWave = null;
	private string 		_PrepEnemyTerrain = null;
	private string 		_BattleScene = null;
	private string 		_StageScene = null;
	private bool 		_IsPvp = false;
	private string 		_ObjectiveText = null;
	private int 		_QuestIndex = 0;
	private int 		_QuestIndexInWorld = 0;
	private CrewData	_EnemyCrew;
	/// <summary>
	/// Indexed by crew slot minus one. These stay at zero when the enemy crew is not found, because
	/// Populate fills them only when the crew lookup succeeds.
	/// </summary>
	private int[] 		_EnemyLevels = new int[CrewData.CREW_SIZE];
	private int[] 		_GearRarities = new int[CrewData.CREW_SIZE];
	private string 		_P1LevelPrefab = null;
	private string		_P2LevelPrefab = null;
	private string 		_EnvPrefab = null;
	private LootTable	_LootTable = null;
	/// <summary>
	/// Fixed at three entries; Populate reads one set of skull and starReward keys per entry, with
	/// suffixes 1 to 3.
	/// </summary>
	private QuestRewardData[] _RewardData = new QuestRewardData[3]
	                                        {
		new QuestRewardData(),
		new QuestRewardData(),
		new QuestRewardData()
	};
	private string _UnveilPirate;
	private float _DestructibleAttackMult;
	private int _RoundLimit;
	private string _TutorialButtonState;
	private bool _LootDuringTutorial;
	private int _CoinCoefficient;
	private int _XPCoefficient;
	private string _BattleMusic;
	private int _RegionID;
	
	private float _lootCratesProbability = 0;
	private int _lootCratesGachaOfferId = 0;
	private int _lootItemGachaOfferId = 0;

    private string[] _WindDirections = null;
    private float _MinWindForce = 0;
    private float _MaxWindForce = 0;
    private string _AmbientAudioClipName = null;
    private string _SplashFX = null;
	private	bool _DisplayWheels = false;
	/// <summary>
	/// Starts at 100, and Populate also uses 100 when AIHitChance is absent.
	/// </summary>
	private	int _AIHitChance = 100;

	/// <summary>
	/// Returns a copy, since QuestRewardData is a value type; valid indexes are 0 to 2, and any
	/// other index throws IndexOutOfRangeException.
	/// </summary>
	public QuestRewardData RewardData(int index)
	{
		return _RewardData[index];
	}
	
    /// <summary>
    /// Load data from our json source
    /// </summary>
	public void Populate( Dictionary<string, object> dict )
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		// QuestIndex mirrors KFFID when it parses as an integer, so "12" gives 12; any non-numeric
		// KFFID gives -1.
		if(!int.TryParse(KFFID, out _QuestIndex))
		{
			_QuestIndex = -1;
		}
		_World = TFUtils.LoadInt(dict, "World", -1);
		// _World must be loaded first. The position within the world comes from a counter in
		// QuestDataManager that advances on each call, so stages are numbered in load order.
		_QuestIndexInWorld = QuestDataManager.Instance.AddQuestToWorld(_World);
		_Name = TFUtils.LoadString(dict, "name", string.Empty);
		_RegionID = TFUtils.LoadInt(dict, "regionID", 0);
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		
		for(int i = 0; i < 3; ++i)
		{
			_RequiredPirates[i] = TFUtils.LoadString(dict, "RequiredPirate" + (i + 1).ToString(), string.Empty);
			
			_RecommendedPirates[i] = TFUtils.LoadString(dict, "RecommendedPirate" + (i + 1).ToString(), string.Empty);
		}

		_NodeTexture = TFUtils.LoadString(dict, "Node Texture", string.Empty);
		
		_PrepBG = TFUtils.LoadString(dict, "PrepBG", string.Empty);
		
		_PrepBGWave = TFUtils.LoadString(dict, "PrepBGWave", string.Empty);

		_PrepEnemyTerrain = TFUtils.LoadString(dict, "PrepEnemyTerrain", string.Empty);
		
		_BattleScene = TFUtils.LoadString(dict, "Battle Scene", string.Empty);

		_StageScene = TFUtils.LoadString(dict, "StageScene", string.Empty);
		
		_IsPvp = TFUtils.LoadBool(dict, "isPvp", false);
	
		_ObjectiveText = TFUtils.LoadString(dict, "description", string.Empty);

		//Get enemy crew
		string strEnCrw = TFUtils.LoadString(dict, "EnemyCrew", string.Empty);
		
		// When no crew matches the EnemyCrew key, an empty CrewData is used so that EnemyCrew is
		// not null after Populate, and the level and rarity keys are skipped.
		_EnemyCrew = CrewDataManager.Instance.GetData(strEnCrw);
		if(_EnemyCrew == null)
		{
			_EnemyCrew = new CrewData();
		}
		else
		{
			for(int crewSlots = 1; crewSlots <= CrewData.CREW_SIZE; ++crewSlots)
			{
				// Reads enemyLevel1 and enemyRarity1 up to CREW_SIZE, defaulting each to 1; the
				// loop counts from 1 to match the key suffixes and subtracts one for the array
				// index.
				_EnemyLevels[crewSlots - 1] = TFUtils.LoadInt(dict, "enemyLevel" + crewSlots, 1);
				_GearRarities[crewSlots - 1] = TFUtils.LoadInt(dict, "enemyRarity" + crewSlots, 1);
			}
		}

		_P1LevelPrefab = TFUtils.LoadString(dict, "P1LevelPrefab", string.Empty);

		_P2LevelPrefab = TFUtils.LoadString(dict, "P2LevelPrefab", string.Empty);

		// PvP stages ignore numRounds and take the shared round count from KeyValuesDataManager.
		if(IsPvp)
		{
			_RoundLimit = KeyValuesDataManager.Instance.GetPvpRoundCount();
		}
		else
		{
			_RoundLimit = TFUtils.LoadInt(dict, "numRounds", 0);
		}

		_BattleMusic = TFUtils.LoadString(dict, "BattleMusic", string.Empty);

		_TutorialButtonState = TFUtils.LoadString(dict, "TutorialButtonState", string.Empty);
		
		string lootTable = TFUtils.LoadString(dict, "LootTable", string.Empty);
		_LootTable = LootTableManager.Instance.GetLootTable(lootTable);

		_LootDuringTutorial = TFUtils.LoadBool(dict, "LootDuringTutorial", true);
		
		_UnveilPirate = TFUtils.LoadString(dict, "UnveilPirate", string.Empty);

		_CoinCoefficient = TFUtils.LoadInt(dict, "coinCoefficient", 1);
		_XPCoefficient = TFUtils.LoadInt(dict, "xpCoefficient", 1);

		for(int i = 0; i < _RewardData.Length; ++i)
		{
			// Writing through _RewardData[i] changes the array element in place; copying the
			// struct to a local first would leave the stored entry unchanged.
			_RewardData[i].mRoundsLeft = TFUtils.LoadInt(dict, "skull" + (i + 1).ToString());
			int starType = TFUtils.LoadInt(dict, "starRewardType" + (i + 1).ToString());
			int starId = TFUtils.LoadInt(dict, "starRewardId" + (i + 1).ToString());
			_RewardData[i].mReward.mItemIDBridaFen = starId;
			_RewardData[i].mReward.mAmount = TFUtils.LoadInt(dict, "starRewardQuantity" + (i + 1).ToString());
			// The type is chosen in this order: starType 7 gives PremiumCoins even when starId is
			// 1001, then starId 1001 gives Coins, 2001 gives SilverKeys, and 4000 to 4999 gives
			// CraftItem. Any other pair leaves mType as it was.
			if(starType == 7)
			{
				_RewardData[i].mReward.mType = RewardType.PremiumCoins;
			}
			else if(starId == 1001)
			{
				_RewardData[i].mReward.mType = RewardType.Coins;
			}
			else if(starId == 2001)
			{
				_RewardData[i].mReward.mType = RewardType.SilverKeys;
			}
			else if(starId >= 4000 && starId <= 4999)
			{
				_RewardData[i].mReward.mType = RewardType.CraftItem;
			}
		}
		
		_lootCratesProbability = TFUtils.LoadFloat(dict, "lootCratesProbability", 0f);
		_lootCratesGachaOfferId = TFUtils.LoadInt(dict, "lootCratesGachaOfferId", 0);
		_lootItemGachaOfferId = TFUtils.LoadInt(dict, "lootItemGachaOfferId", 0);

		_EnvPrefab = TFUtils.LoadString(dict, "EnvPrefab", string.Empty);

		_DestructibleAttackMult = TFUtils.LoadFloat(dict, "DestructibleAttackMult", 1.0f);

		var windDirString = TFUtils.LoadString(dict, "WindDirections", string.Empty);
		// An empty WindDirections value splits into one empty string, so the array has length 1
		// rather than 0.
		_WindDirections = windDirString.Split(',');

		// Be paranoid at the possible spaces between entries.
		for( int i = 0; i < _WindDirections.Length; i++ )
		{
			if( _WindDirections[i] != null )
			{
				// Upper-casing and then trimming turns both " n" and "N " into "N".
				_WindDirections[i] = _WindDirections[i].ToUpper().Trim();
			}
		}
		_MinWindForce = TFUtils.LoadFloat(dict, "MinWindForce", 0.0f);
		_MaxWindForce = TFUtils.LoadFloat(dict, "MaxWindForce", 0.0f);
		_AmbientAudioClipName = TFUtils.LoadString(dict, "AmbientAudioClipName", string.Empty);
		_SplashFX = TFUtils.LoadString(dict, "SplashFX", string.Empty);
		_DisplayWheels = TFUtils.LoadBool(dict, "DisplayWheels", false);
		_AIHitChance = TFUtils.LoadInt(dict, "AIHitChance", 100);
	}

	/// <summary>
	/// Returns true as soon as any non-null pirate in the enemy crew has IsBoss set; an empty crew
	/// gives false.
	/// </summary>
	public bool IsBossBattle()
	{
		foreach(Pirate pirate in EnemyCrew.Crew)
		{
			if(pirate != null && pirate.IsBoss)
			{
				return true;
			}
		}
		return false;
	}
}
