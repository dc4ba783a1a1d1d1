/*
 * Describes one piece of gear loaded from a key/value record and derives its stats at a given
 * level. Populate fills the fields and looks up the Ability and WeaponPhysics names through the
 * AbilityDataManager and WeaponPhysicsDataManager singletons. It then registers the gear with
 * GearGroupManager under its Group. The level methods interpolate each stat linearly from its min
 * at level 1 to its max at MaxLevel. GearDataManager is a lazily created singleton pointed at
 * Blueprints/Gear.json that registers AbilityDataManager as a dependency.
 */
using UnityEngine;
using System.Collections.Generic;

public class GearData : ILoadableData {
    string _KFFID;
    string _Name;
    string _Group;

    int _Rarity;
    int _SellPrice;
    int _FuseXP;

    string _UITexture;

    AbilityData _Ability;

    int _MaxLevel;
    int _MinHP;
    int _MaxHP;
    int _MinAttack;
    int _MaxAttack;
    int _MinDefense;
    int _MaxDefense;
    
    float _MinHPBoost;
    float _MaxHPBoost;
    float _MinAttackBoost;
    float _MaxAttackBoost;

    string _Prefab;
    string _PrefabTextureName;
    string _ProjectileTrailColor;
    string _ProjectileTextureName;
    string _ProjectilePrefabOption;
    string _ProjectilePrefabOptionTexture;
    
    WeaponPhysicsData _WeaponPhysics;

    int _DeNAID;
    int _CharacterID;

    string _Description;
    /// <summary>
    /// Unlike the other fields, _Type is protected, so a subclass can set it. Its value decides
    /// what GetItemTypeName returns.
    /// </summary>
    protected RewardType _Type;
    
    public string KFFID
    {
        get
        {
            return _KFFID;
        }
    }
    
    public int DeNAID
    {
        get
        {
            return _DeNAID;
        }
    }
    
    public string Name
    {
        get
        {
            return _Name;
        }
    }
    
    public string Description
    {
        get
        {
            return _Description;
        }
    }
    public int Rarity
    {
        get
        {
            return _Rarity;
        }
    }
    
    public string Group
    {
        get
        {
            return _Group;
        }
    }
    
    public int SellPrice
    {
        get {
            return _SellPrice;
        }
    }
    
    public int FuseXP
    {
        get {
            return _FuseXP;
        }
    }
    
    public string UITexture
    {
        get {
            return _UITexture;
        }
    }
    
    public AbilityData Ability
    {
        get
        {
            return _Ability;
        }
    }
    
    public int MaxLevel
    {
        get
        {
            return _MaxLevel;
        }
    }
    
    public int MinHP
    {
        get
        {
            return _MinHP;
        }
    }
    
    public int MaxHP
    {
        get
        {
            return _MaxHP;
        }
    }
    
    public int MinAttack
    {
        get
        {
            return _MinAttack;
        }
    }
    
    public int MaxAttack
    {
        get
        {
            return _MaxAttack;
        }
    }
    
    public int MinDefense
    {
        get
        {
            return _MinDefense;
        }
    }
    
    public int MaxDefense
    {
        get
        {
            return _MaxDefense;
        }
    }
    
    public float MinHPBoost
    {
        get
        {
            return _MinHPBoost;
        }
    }
    
    public float MaxHPBoost
    {
        get
        {
            return _MaxHPBoost;
        }
    }
    
    public float MinAttackBoost
    {
        get
        {
            return _MinAttackBoost;
        }
    }
    
    public float MaxAttackBoost
    {
        get
        {
            return _MaxAttackBoost;
        }
    }
    
    public RewardType Type
    {
        get {
            return _Type;
        }
    }

	public string Prefab 
	{
		get
		{
			return _Prefab;
		}
	}

	public string PrefabTextureName 
	{
		get
		{
			return _PrefabTextureName;
		}
	}
	
	public string ProjectileTrailColor 
	{
		get
		{
			return _ProjectileTrailColor;
		}
	}

	public string ProjectileTextureName 
	{
		get
		{
			return _ProjectileTextureName;
		}
	}
	
	public string ProjectilePrefabOption 
	{
		get
		{
			return _ProjectilePrefabOption;
		}
	}

	public string ProjectilePrefabOptionTexture 
	{
		get
		{
			return _ProjectilePrefabOptionTexture;
		}
	}

    public WeaponPhysicsData WeaponPhysics
    {
        get
        {
            return _WeaponPhysics;
        }
    }
    /// <summary>
    /// The keys here mix casings (id, maxHp, SellPrice, Prefab), so each key must match the record
    /// exactly. DeNAID is read from id, not from a DeNAID key as in DestructibleData.
    /// </summary>
    public virtual void Populate(Dictionary<string, object> dict)
    {
        _DeNAID = TFUtils.LoadInt(dict, "id", 0);
        _KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
        _Name = TFUtils.LoadString(dict,"name", string.Empty);
        _Description = TFUtils.LoadString(dict,"description", string.Empty);
        _Group = TFUtils.LoadString(dict,"Group", string.Empty);
        _UITexture = TFUtils.LoadString(dict,"UITexture", string.Empty);
        
        _Rarity = TFUtils.LoadInt(dict,"rarity", 1);
        // The int is cast to RewardType without a range check. An int outside the enum still
        // loads, and GetItemTypeName then reports it as UNKNOWN ITEM.
        _Type = (RewardType)TFUtils.LoadInt(dict,"gearType", 0);
        _CharacterID = TFUtils.LoadInt(dict,"characterId", 0);

        // The fallback of 2 makes the level formulas' divisor MaxLevel-1 equal to 1. With that
        // fallback, level 1 yields each Min and level 2 each Max.
        _MaxLevel = TFUtils.LoadInt(dict,"maxLevel", 2);
        _MinHP = TFUtils.LoadInt(dict,"minHp", 0);
        _MaxHP = TFUtils.LoadInt(dict,"maxHp", 0);
        _MinAttack = TFUtils.LoadInt(dict,"minAtk", 0);
        _MaxAttack = TFUtils.LoadInt(dict,"maxAtk", 0);
        _MinDefense = TFUtils.LoadInt(dict,"minDef", 0);
        _MaxDefense = TFUtils.LoadInt(dict,"maxDef", 0);
        _MinHPBoost = TFUtils.LoadFloat(dict,"minHpBoost", 0f);
        _MaxHPBoost = TFUtils.LoadFloat(dict,"maxHpBoost", 0f);
        _MinAttackBoost = TFUtils.LoadFloat(dict,"minAtkBoost", 0f);
        _MaxAttackBoost = TFUtils.LoadFloat(dict,"maxAtkBoost", 0f);
        
        _SellPrice = TFUtils.LoadInt(dict,"SellPrice", 0);
        _FuseXP = TFUtils.LoadInt(dict,"FuseXP", 0);

        // Ability and WeaponPhysics are stored as the objects the managers return for the named
        // keys, not as strings. What gets stored depends on each manager's state at the moment
        // Populate runs.
        _Ability = AbilityDataManager.Instance.GetData(TFUtils.LoadString(dict,"Ability", string.Empty));
        
        string data = TFUtils.LoadString(dict,"WeaponPhysics", string.Empty);
        _WeaponPhysics = WeaponPhysicsDataManager.Instance.GetData(data);

		_Prefab = TFUtils.LoadString(dict,"Prefab", string.Empty);

		_PrefabTextureName = TFUtils.LoadString(dict,"PrefabTextureName", string.Empty);
		_ProjectileTrailColor = TFUtils.LoadString(dict,"ProjectileTrailColor", string.Empty);
		_ProjectileTextureName = TFUtils.LoadString(dict,"ProjectileTextureName", string.Empty);
		_ProjectilePrefabOption = TFUtils.LoadString(dict,"ProjectilePrefabOption", string.Empty);
		_ProjectilePrefabOptionTexture = TFUtils.LoadString(dict,"ProjectilePrefabOptionTexture", string.Empty);

		// This runs after _Group has been assigned, so the gear is filed under the group value
		// just loaded from the record.
		GearGroupManager.Instance.AddItem(Group,this);
    }

    /// <summary>
    /// Returns a display word for Weapon, Armor or Accessory. Every other RewardType value returns
    /// UNKNOWN ITEM.
    /// </summary>
    public virtual string GetItemTypeName()
    {
        if (Type == RewardType.Weapon)
        {
            return "Weapon";
        }
        else if (Type == RewardType.Armor)
        {
            return "Armor";
        }
        else if (Type == RewardType.Accessory)
        {
            return "Accessory";
        }
        return "UNKNOWN ITEM";
    }
    
    /// <summary>
    /// Rarities 1 to 5 map to Frame_Rarity_01 through Frame_Rarity_05. Any other value, including 0
    /// or 6, yields an empty string.
    /// </summary>
    public string GetRarityFrameTexture()
    {
        if (Rarity == 1)
        {
            return "Frame_Rarity_01";    
        }
        else if (Rarity == 2)
        {
            return "Frame_Rarity_02";
        }
        else if (Rarity == 3)
        {
            return "Frame_Rarity_03";
        }
        else if (Rarity == 4)
        {
            return "Frame_Rarity_04";
        }
        else if (Rarity == 5)
        {
            return "Frame_Rarity_05";
        }
        return string.Empty;
    }

    /// <summary>
    /// Interpolates in integer math: multiplying before dividing keeps precision, and the quotient
    /// then truncates toward zero. Example: MinAttack 10, MaxAttack 20, MaxLevel 4. Level 2 gives
    /// 10 + 1*10/3 = 13, and level 4 gives 10 + 30/3 = 20. Level is not clamped, so levels above
    /// MaxLevel go past MaxAttack. MaxLevel must be above 1 because MaxLevel-1 is the divisor.
    /// </summary>
    public int GetAttackAtLevel(int level)
    {
    	return MinAttack + (level-1) * (MaxAttack - MinAttack)/(MaxLevel-1);
    }
    
    /// <summary>
    /// Uses the same formula, but multiplying (level-1) by a float makes the division floating
    /// point, so nothing truncates. Example: MinAttackBoost 0, MaxAttackBoost 1, MaxLevel 5, level
    /// 3 gives 2*1/4 = 0.5.
    /// </summary>
    public float GetAttackBoostAtLevel(int level)
    {
    	return MinAttackBoost + (level-1) * (MaxAttackBoost - MinAttackBoost)/(MaxLevel-1);
    }
    
    /// <summary>
    /// Also integer math, and a falling range shrinks with level. Example: MinDefense 20,
    /// MaxDefense 10, MaxLevel 4. Level 2 gives 20 + (-10)/3 = 20 - 3 = 17, since integer division
    /// truncates toward zero.
    /// </summary>
    public int GetDefenseAtLevel(int level)
    {
    	return MinDefense + (level-1) * (MaxDefense - MinDefense)/(MaxLevel-1);
    }
    
    /// <summary>
    /// Whenever MaxLevel is above 1, level 1 returns MinHP exactly, because the added term is then
    /// 0.
    /// </summary>
    public int GetHPAtLevel(int level)
    {
    	return MinHP + (level-1) * (MaxHP - MinHP)/(MaxLevel-1);
    }
    
    /// <summary>
    /// Float interpolation like GetAttackBoostAtLevel. Level MaxLevel returns exactly MaxHPBoost
    /// only up to float rounding.
    /// </summary>
    public float GetHPBoostAtLevel(int level)
    {
    	return MinHPBoost + (level-1) * (MaxHPBoost - MinHPBoost)/(MaxLevel-1);
    }

}



public class GearDataManager : DataManager<GearData>
{
    static GearDataManager _instance = null;
    public static GearDataManager Instance
    {
        get
        {
            // The instance is created on first access and then reused, with Blueprints and
            // Gear.json joined by Path.Combine.
            if (_instance == null)
            {
                string path = System.IO.Path.Combine("Blueprints", "Gear.json");
                _instance = new GearDataManager(path);
            }
            return _instance;
        }
    }

    public GearDataManager(string path)
    {
        FilePath = path;
        // Registers AbilityDataManager as a dependency of this manager. GearData.Populate calls
        // that manager's GetData for each gear record.
        AddDependency(AbilityDataManager.Instance);
    }
}
