using System.Collections.Generic;

/// <summary>
/// One pirate blueprint (Blueprints/Character.json). A character (CharacterID, the key of the
/// server's characters map) has a row per rank: DeNAID is the server's characterRankId, and
/// UpgradesToID names the row of the next rank, whose KFFID contains this one.
/// </summary>
public class PirateData : ILoadableData
{
	/// <summary>Recipe slots a row can fill: RecipeItem1..3 (craft item KFFIDs) with RecipeQuantity1..3.</summary>
	private const int RECIPE_SIZE = 3;

	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	public int CharacterID { get { return _CharacterID; } }
	public string Name { get { return _Name; } }
	public string DescriptionText { get { return _DescriptionText; } }
	public string PositionText { get { return _PositionText; } }
	public string HudSprite { get { return _HudSprite; } }
	public string FullBodyTexture { get { return _FullBodyTexture; } }
	public string Prefab { get { return _Prefab; } }
	public string WeaponGroup { get { return _WeaponGroup; } }
	public string ArmorGroup { get { return _ArmorGroup; } }
	public string AccessoryGroup { get { return _AccessoryGroup; } }
	/// <summary>Empty for the last rank.</summary>
	public string UpgradesToID { get { return _UpgradesToID; } }
	public int MaxLevel { get { return _MaxLevel; } }
	public int SortOrder { get { return _SortOrder; } }
	public string TutorialButtonState { get { return _TutorialButtonState; } }
	public float Mass { get { return _Mass; } }
	public float Friction { get { return _Friction; } }
	public float Bounciness { get { return _Bounciness; } }

	public PirateData UpgradesToPirate
	{
		get { return PirateDataManager.Instance.GetData(_UpgradesToID); }
	}

	/// <summary>
	/// The craft items that recruit this rank (or upgrade to it). Built on first use, once the
	/// craft item table is loaded.
	/// </summary>
	public IList<CraftQuantity> Recipe
	{
		get
		{
			if (_Recipe == null)
			{
				// Setting an amount makes the player recheck crew purchases, which reads recipes
				// again: the list is in place and the entry in it first, so the last recheck sees the
				// whole recipe.
				_Recipe = new List<CraftQuantity>();
				for (int i = 0; i < RECIPE_SIZE; ++i)
				{
					if (_RecipeItems[i] != string.Empty)
					{
						CraftQuantity quantity = new CraftQuantity();
						quantity.CraftItem = CraftItemDataManager.Instance.GetData(_RecipeItems[i]);
						_Recipe.Add(quantity);
						quantity.Amount = _RecipeQuantities[i];
					}
				}
			}
			return _Recipe;
		}
	}

	private string _KFFID;
	private int _DeNAID;
	private int _CharacterID;
	private string _Name;
	private string _DescriptionText;
	private string _PositionText;
	private string _HudSprite;
	private string _FullBodyTexture;
	private string _Prefab;
	private string _WeaponGroup;
	private string _ArmorGroup;
	private string _AccessoryGroup;
	private string _UpgradesToID;
	private int _MaxLevel;
	private int _MinHP;
	private int _MaxHP;
	private int _MinAttack;
	private int _MaxAttack;
	private int _MinDefense;
	private int _MaxDefense;
	private int _SortOrder;
	private string _TutorialButtonState;
	private float _Mass;
	private float _Friction;
	private float _Bounciness;
	private string[] _RecipeItems = new string[RECIPE_SIZE];
	private int[] _RecipeQuantities = new int[RECIPE_SIZE];
	private List<CraftQuantity> _Recipe = null;

	public void Populate(Dictionary<string, object> dict)
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		_CharacterID = TFUtils.LoadInt(dict, "characterId", 0);
		_Name = TFUtils.LoadString(dict, "name", string.Empty);
		_DescriptionText = TFUtils.LoadString(dict, "description", string.Empty);
		_PositionText = TFUtils.LoadString(dict, "PositionText", string.Empty);
		_HudSprite = TFUtils.LoadString(dict, "HudSprite", string.Empty);
		_FullBodyTexture = TFUtils.LoadString(dict, "FullBodyTexture", string.Empty);
		_Prefab = TFUtils.LoadString(dict, "Prefab", string.Empty);
		_WeaponGroup = TFUtils.LoadString(dict, "WeaponGroup", string.Empty);
		_ArmorGroup = TFUtils.LoadString(dict, "ArmorGroup", string.Empty);
		_AccessoryGroup = TFUtils.LoadString(dict, "AccessoryGroup", string.Empty);
		_UpgradesToID = TFUtils.LoadString(dict, "UpgradesTo", string.Empty);
		// As for gear, the default of 2 keeps MaxLevel-1 nonzero in the level formulas.
		_MaxLevel = TFUtils.LoadInt(dict, "maxLevel", 2);
		_MinHP = TFUtils.LoadInt(dict, "minHp", 0);
		_MaxHP = TFUtils.LoadInt(dict, "maxHp", 0);
		_MinAttack = TFUtils.LoadInt(dict, "minAtk", 0);
		_MaxAttack = TFUtils.LoadInt(dict, "maxAtk", 0);
		_MinDefense = TFUtils.LoadInt(dict, "minDef", 0);
		_MaxDefense = TFUtils.LoadInt(dict, "maxDef", 0);
		_SortOrder = TFUtils.LoadInt(dict, "SortOrder", 0);
		_TutorialButtonState = TFUtils.LoadString(dict, "TutorialButtonState", string.Empty);
		_Mass = TFUtils.LoadFloat(dict, "Mass", 1f);
		_Friction = TFUtils.LoadFloat(dict, "Friction", 0f);
		_Bounciness = TFUtils.LoadFloat(dict, "Bounciness", 0f);
		for (int i = 0; i < RECIPE_SIZE; ++i)
		{
			_RecipeItems[i] = TFUtils.LoadString(dict, "RecipeItem" + (i + 1), string.Empty);
			_RecipeQuantities[i] = TFUtils.LoadInt(dict, "RecipeQuantity" + (i + 1), 0);
		}
	}

	/// <summary>
	/// Linear from min at level 1 to max at MaxLevel, in integer math as for gear.
	/// </summary>
	public int GetHPAtLevel(int level)
	{
		return _MinHP + (level - 1) * (_MaxHP - _MinHP) / (_MaxLevel - 1);
	}

	public int GetAttackAtLevel(int level)
	{
		return _MinAttack + (level - 1) * (_MaxAttack - _MinAttack) / (_MaxLevel - 1);
	}

	public int GetDefenseAtLevel(int level)
	{
		return _MinDefense + (level - 1) * (_MaxDefense - _MinDefense) / (_MaxLevel - 1);
	}
}
