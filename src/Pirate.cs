/*
 * Models one crew member as its PirateData plus three optional gear slots, each with its own XP,
 * and derives levels and combat stats from these on every read. Levels come from XP tables. Stats
 * start from the base data and the gear at those levels, then add percentage boosts computed
 * against the unboosted totals. Recruit and Upgrade spend craft items through the player info
 * singleton, and CanBePurchased checks whether the next of those steps is affordable. Serialize
 * stores only the data ID, while the bonus stage pair round-trips gear, XP and flags.
 */
using System;
using System.Text;
using System.Collections.Generic;
using MiniJSON;

public class Pirate : object
{
	private PirateData _Data;

	private GearData _Weapon;

	private GearData _Armor;

	private GearData _Accessory;

	private int _XP;

	private int _WeaponXP;

	private int _ArmorXP;

	private int _AccessoryXP;

	private bool _Unveiled;

	private bool _Recruited;

	private bool _WeaponTutorialShown;

	private bool _IsBoss;

	public PirateData Data
	{
		get
		{
			return this._Data;
		}
		set
		{
			this._Data = value;
		}
	}

	public GearData Weapon
	{
		get
		{
			return this._Weapon;
		}
		set
		{
			this._Weapon = value;
		}
	}

	public GearData Armor
	{
		get
		{
			return this._Armor;
		}
		set
		{
			this._Armor = value;
		}
	}

	public GearData Accessory
	{
		get
		{
			return this._Accessory;
		}
		set
		{
			this._Accessory = value;
		}
	}

	public int XP
	{
		get
		{
			return this._XP;
		}
		set
		{
			this._XP = value;
		}
	}

	public int WeaponXP
	{
		get
		{
			return this._WeaponXP;
		}
		set
		{
			this._WeaponXP = value;
		}
	}

	public int ArmorXP
	{
		get
		{
			return this._ArmorXP;
		}
		set
		{
			this._ArmorXP = value;
		}
	}

	public int AccessoryXP
	{
		get
		{
			return this._AccessoryXP;
		}
		set
		{
			this._AccessoryXP = value;
		}
	}

	public bool Unveiled
	{
		get
		{
			return this._Unveiled;
		}
		set
		{
			this._Unveiled = value;
		}
	}

	public bool Recruited
	{
		get
		{
			return this._Recruited;
		}
		set
		{
			this._Recruited = value;
		}
	}

	public bool WeaponTutorialShown
	{
		get
		{
			return this._WeaponTutorialShown;
		}
		set
		{
			this._WeaponTutorialShown = value;
		}
	}

	public bool IsBoss
	{
		get
		{
			return this._IsBoss;
		}
		set
		{
			this._IsBoss = value;
		}
	}

	/// <summary>
	/// Computed from the XP table on every read rather than stored, so setting XP changes Level and
	/// every stat derived from it at once.
	/// </summary>
	public int Level
	{
		get
		{
			XPLevelData levelData = PirateXPTable.Instance.GetLevelData(this.XP, 0);
			return levelData.mCurrentLevel;
		}
	}

	/// <summary>
	/// Each gear slot levels on its own XP through the gear table, independent of the pirate's
	/// level. The level is computed even when the slot is empty.
	/// </summary>
	public int WeaponLevel
	{
		get
		{
			XPLevelData levelData = GearXPTable.Instance.GetLevelData(this.WeaponXP, 0);
			return levelData.mCurrentLevel;
		}
	}

	public int ArmorLevel
	{
		get
		{
			XPLevelData levelData = GearXPTable.Instance.GetLevelData(this.ArmorXP, 0);
			return levelData.mCurrentLevel;
		}
	}

	public int AccessoryLevel
	{
		get
		{
			XPLevelData levelData = GearXPTable.Instance.GetLevelData(this.AccessoryXP, 0);
			return levelData.mCurrentLevel;
		}
	}

	/// <summary>
	/// An empty slot contributes 0, so the totals for a partly equipped pirate simply leave that
	/// slot out.
	/// </summary>
	public int WeaponHP
	{
		get
		{
			if (this.Weapon != null)
			{
				return this.Weapon.GetHPAtLevel(this.WeaponLevel);
			}
			return 0;
		}
	}

	public int WeaponHPAdd
	{
		get
		{
			if (this.Weapon != null)
			{
				// Percentage boosts scale FlatMaxHP, the HP total before any boosts. For example,
				// FlatMaxHP 200 with a 0.1 boost adds 20 HP, and the int cast drops any fraction.
				return (int)((float)this.FlatMaxHP * this.Weapon.GetHPBoostAtLevel(this.WeaponLevel));
			}
			return 0;
		}
	}

	public int ArmorHP
	{
		get
		{
			if (this.Armor != null)
			{
				return this.Armor.GetHPAtLevel(this.ArmorLevel);
			}
			return 0;
		}
	}

	public int ArmorHPAdd
	{
		get
		{
			if (this.Armor != null)
			{
				return (int)((float)this.FlatMaxHP * this.Armor.GetHPBoostAtLevel(this.ArmorLevel));
			}
			return 0;
		}
	}

	public int AccessoryHP
	{
		get
		{
			if (this.Accessory != null)
			{
				return this.Accessory.GetHPAtLevel(this.AccessoryLevel);
			}
			return 0;
		}
	}

	public int AccessoryHPAdd
	{
		get
		{
			if (this.Accessory != null)
			{
				return (int)((float)this.FlatMaxHP * this.Accessory.GetHPBoostAtLevel(this.AccessoryLevel));
			}
			return 0;
		}
	}

	public int WeaponAttack
	{
		get
		{
			if (this.Weapon != null)
			{
				return this.Weapon.GetAttackAtLevel(this.WeaponLevel);
			}
			return 0;
		}
	}

	public int WeaponAttackAdd
	{
		get
		{
			if (this.Weapon != null)
			{
				// Attack boosts mirror the HP ones but scale FlatAttack. For example, FlatAttack
				// 50 with a 0.25 boost adds 12, since 12.5 is truncated.
				return (int)((float)this.FlatAttack * this.Weapon.GetAttackBoostAtLevel(this.WeaponLevel));
			}
			return 0;
		}
	}

	public int ArmorAttack
	{
		get
		{
			if (this.Armor != null)
			{
				return this.Armor.GetAttackAtLevel(this.ArmorLevel);
			}
			return 0;
		}
	}

	public int ArmorAttackAdd
	{
		get
		{
			if (this.Armor != null)
			{
				return (int)((float)this.FlatAttack * this.Armor.GetAttackBoostAtLevel(this.ArmorLevel));
			}
			return 0;
		}
	}

	public int AccessoryAttack
	{
		get
		{
			if (this.Accessory != null)
			{
				return this.Accessory.GetAttackAtLevel(this.AccessoryLevel);
			}
			return 0;
		}
	}

	public int AccessoryAttackAdd
	{
		get
		{
			if (this.Accessory != null)
			{
				return (int)((float)this.FlatAttack * this.Accessory.GetAttackBoostAtLevel(this.AccessoryLevel));
			}
			return 0;
		}
	}

	/// <summary>
	/// Defense has no percentage boost counterpart, so the Defense total is a flat sum only.
	/// </summary>
	public int WeaponDefense
	{
		get
		{
			if (this.Weapon != null)
			{
				return this.Weapon.GetDefenseAtLevel(this.WeaponLevel);
			}
			return 0;
		}
	}

	public int ArmorDefense
	{
		get
		{
			if (this.Armor != null)
			{
				return this.Armor.GetDefenseAtLevel(this.ArmorLevel);
			}
			return 0;
		}
	}

	public int AccessoryDefense
	{
		get
		{
			if (this.Accessory != null)
			{
				return this.Accessory.GetDefenseAtLevel(this.AccessoryLevel);
			}
			return 0;
		}
	}

	/// <summary>
	/// Base stats read the pirate's data at its current Level. With no data assigned they are 0,
	/// which zeroes the base part of every total.
	/// </summary>
	public int BaseHP
	{
		get
		{
			if (this.Data != null)
			{
				return this.Data.GetHPAtLevel(this.Level);
			}
			return 0;
		}
	}

	public int BaseAttack
	{
		get
		{
			if (this.Data != null)
			{
				return this.Data.GetAttackAtLevel(this.Level);
			}
			return 0;
		}
	}

	public int BaseDefense
	{
		get
		{
			if (this.Data != null)
			{
				return this.Data.GetDefenseAtLevel(this.Level);
			}
			return 0;
		}
	}

	public int FlatMaxHP
	{
		get
		{
			// This sum has no percentage boosts in it. The *HPAdd properties read FlatMaxHP, so
			// this must stay free of them to avoid recursion.
			return this.BaseHP + this.WeaponHP + this.ArmorHP + this.AccessoryHP;
		}
	}

	public int MaxHP
	{
		get
		{
			// Each boost is taken from the same flat total, so boosts add rather than compound.
			// Example: BaseHP 150 plus gear HP of 30, 20 and 0 gives 200. Boosts of 0.1 and 0.05
			// then add 20 and 10, for 230.
			return this.FlatMaxHP + this.WeaponHPAdd + this.ArmorHPAdd + this.AccessoryHPAdd;
		}
	}

	public int FlatAttack
	{
		get
		{
			// Same layout as FlatMaxHP: the *AttackAdd properties read this sum, so it must not
			// include them.
			return this.BaseAttack + this.WeaponAttack + this.ArmorAttack + this.AccessoryAttack;
		}
	}

	public int Attack
	{
		get
		{
			return this.FlatAttack + this.WeaponAttackAdd + this.ArmorAttackAdd + this.AccessoryAttackAdd;
		}
	}

	public int Defense
	{
		get
		{
			return this.BaseDefense + this.WeaponDefense + this.ArmorDefense + this.AccessoryDefense;
		}
	}

	/// <summary>
	/// Only the data ID is written, so gear, XP and flags do not survive this form, and Deserialize
	/// restores only the data.
	/// </summary>
	public string Serialize()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("{");
		stringBuilder.Append(PlayerInfoScript.MakeJS("DataID", this.Data.KFFID) + ",");
		stringBuilder.Append("}");
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Sets nothing but Data, so gear, XP and flags keep whatever values the object already had.
	/// </summary>
	public void InitializeNew(PirateData data)
	{
		this.Data = data;
	}

	/// <summary>
	/// A missing DataID key throws, and a non-string value fails the cast. An ID the manager does
	/// not resolve returns false and leaves Data null.
	/// </summary>
	public bool Deserialize(Dictionary<string, object> dict)
	{
		string kffid = (string)dict["DataID"];
		this.Data = PirateDataManager.Instance.GetData(kffid);
		if (this.Data == null)
		{
			return false;
		}
		this.InitializeNew(this.Data);
		return true;
	}

	/// <summary>
	/// Both overloads map the three gear kinds to their slots. Any other enum value yields null
	/// instead of throwing.
	/// </summary>
	public GearData GetGearItem(RewardType type)
	{
		if (type == RewardType.Weapon)
		{
			return this.Weapon;
		}
		if (type == RewardType.Armor)
		{
			return this.Armor;
		}
		if (type == RewardType.Accessory)
		{
			return this.Accessory;
		}
		return null;
	}

	public GearData GetGearItem(GearType type)
	{
		if (type == GearType.Weapon)
		{
			return this.Weapon;
		}
		if (type == GearType.Armor)
		{
			return this.Armor;
		}
		if (type == GearType.Accessory)
		{
			return this.Accessory;
		}
		return null;
	}

	/// <summary>
	/// Values other than the three gear kinds are ignored, and every slot stays unchanged.
	/// </summary>
	public void SetGearItem(RewardType type, GearData item)
	{
		if (type == RewardType.Weapon)
		{
			this.Weapon = item;
			return;
		}
		if (type == RewardType.Armor)
		{
			this.Armor = item;
			return;
		}
		if (type == RewardType.Accessory)
		{
			this.Accessory = item;
		}
	}

	/// <summary>
	/// Returns -1 for a non-gear type, which callers can tell apart from a slot with 0 XP.
	/// </summary>
	public int GetGearXP(RewardType type)
	{
		if (type == RewardType.Weapon)
		{
			return this.WeaponXP;
		}
		if (type == RewardType.Armor)
		{
			return this.ArmorXP;
		}
		if (type == RewardType.Accessory)
		{
			return this.AccessoryXP;
		}
		return -1;
	}

	public void SetGearXP(RewardType type, int value)
	{
		if (type == RewardType.Weapon)
		{
			this.WeaponXP = value;
			return;
		}
		if (type == RewardType.Armor)
		{
			this.ArmorXP = value;
			return;
		}
		if (type == RewardType.Accessory)
		{
			this.AccessoryXP = value;
		}
	}

	/// <summary>
	/// Deducts the recipe without checking ownership here; CanBePurchased is where that check
	/// lives. Recruited is set before the change notification, so listeners see the new state.
	/// </summary>
	public void Recruit()
	{
		PlayerInfoScript.GetInstance().DeductCraftItems(this.Data.Recipe);
		this.Recruited = true;
		PlayerInfoScript.GetInstance().OnCrewPurchasesChanged();
	}

	/// <summary>
	/// With no upgrade target this does nothing and spends nothing. Otherwise it spends the
	/// target's recipe, not the current one, and XP, gear and flags carry over unchanged.
	/// </summary>
	public void Upgrade()
	{
		if (this.Data.UpgradesToPirate == null)
		{
			return;
		}
		PlayerInfoScript.GetInstance().DeductCraftItems(this.Data.UpgradesToPirate.Recipe);
		// Must come after the deduction, because from this line on Data.UpgradesToPirate refers to
		// the next target instead.
		this.Data = this.Data.UpgradesToPirate;
		PlayerInfoScript.GetInstance().OnCrewPurchasesChanged();
	}

	/// <summary>
	/// Checks the step that Recruit or Upgrade would take next: the pirate's own recipe while
	/// unrecruited, the upgrade recipe once recruited. Pirates that are not unveiled, and recruited
	/// ones with no upgrade target, return false.
	/// </summary>
	public bool CanBePurchased()
	{
		if (!this.Unveiled)
		{
			return false;
		}
		IList<CraftQuantity> list = null;
		if (!this.Recruited)
		{
			list = this.Data.Recipe;
		}
		else if (this.Data.UpgradesToPirate != null)
		{
			list = this.Data.UpgradesToPirate.Recipe;
		}
		if (list == null)
		{
			return false;
		}
		IEnumerator<CraftQuantity> enumerator = list.GetEnumerator();
		try
		{
			// Every entry must be owned in at least its Amount, and a recruited pirate must also
			// be at max level. The level lookup does not depend on the entry and sits inside the
			// loop, so an empty recipe returns true without it.
			while (enumerator.MoveNext())
			{
				CraftQuantity craftQuantity = enumerator.Current;
				int ownedCraftItemQuantity = PlayerInfoScript.GetInstance().GetOwnedCraftItemQuantity(craftQuantity.CraftItem.KFFID);
				XPLevelData levelData = PirateXPTable.Instance.GetLevelData(this.XP, 0);
				if (ownedCraftItemQuantity < craftQuantity.Amount || (!levelData.mIsAtMaxLevel && this.Recruited))
				{
					bool result = false;
					return result;
				}
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
		return true;
	}

	/// <summary>
	/// Data and all three gear slots must be set, since each KFFID is read directly. IsBoss is not
	/// written.
	/// </summary>
	public string SerializeForBonusStage()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("{");
		stringBuilder.Append(PlayerInfoScript.MakeJS("DataID", this.Data.KFFID) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("WeaponID", this.Weapon.KFFID) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("ArmorID", this.Armor.KFFID) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("AccessoryID", this.Accessory.KFFID) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("XP", this.XP) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("WeaponXP", this.WeaponXP) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("ArmorXP", this.ArmorXP) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("AccessoryXP", this.AccessoryXP) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("Unveiled", this.Unveiled) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("Recruited", this.Recruited) + ",");
		stringBuilder.Append(PlayerInfoScript.MakeJS("WeaponTutorialShown", this.WeaponTutorialShown));
		stringBuilder.Append("}");
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Null or empty text returns false. Text that parses to anything other than a JSON object
	/// becomes a null dictionary, which the overload below also rejects.
	/// </summary>
	public bool DeserializeForBonusStage(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return false;
		}
		Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
		return this.DeserializeForBonusStage(dict);
	}

	/// <summary>
	/// DataID is required. Every other key is optional, and an absent one leaves the current value
	/// in place. An unresolved DataID returns false once Data has been set to null, with nothing
	/// else changed.
	/// </summary>
	public bool DeserializeForBonusStage(Dictionary<string, object> dict)
	{
		if (dict != null)
		{
			if (dict.ContainsKey("DataID"))
			{
				string kffid = (string)dict["DataID"];
				this.Data = PirateDataManager.Instance.GetData(kffid);
				if (this.Data == null)
				{
					return false;
				}
				this.InitializeNew(this.Data);
				if (dict.ContainsKey("WeaponID"))
				{
					string kffid2 = (string)dict["WeaponID"];
					// The lookup result is stored as returned, so an unknown gear ID puts in the
					// slot whatever the manager gives back.
					this.Weapon = GearDataManager.Instance.GetData(kffid2);
				}
				if (dict.ContainsKey("ArmorID"))
				{
					string kffid3 = (string)dict["ArmorID"];
					this.Armor = GearDataManager.Instance.GetData(kffid3);
				}
				if (dict.ContainsKey("AccessoryID"))
				{
					string kffid4 = (string)dict["AccessoryID"];
					this.Accessory = GearDataManager.Instance.GetData(kffid4);
				}
				if (dict.ContainsKey("XP"))
				{
					object value = dict["XP"];
					// Convert.ToInt32 accepts the numeric types a JSON parser produces. A
					// fractional value is rounded, not truncated.
					this.XP = Convert.ToInt32(value);
				}
				if (dict.ContainsKey("WeaponXP"))
				{
					object value2 = dict["WeaponXP"];
					this.WeaponXP = Convert.ToInt32(value2);
				}
				if (dict.ContainsKey("ArmorXP"))
				{
					object value3 = dict["ArmorXP"];
					this.ArmorXP = Convert.ToInt32(value3);
				}
				if (dict.ContainsKey("AccessoryXP"))
				{
					object value4 = dict["AccessoryXP"];
					this.AccessoryXP = Convert.ToInt32(value4);
				}
				if (dict.ContainsKey("Unveiled"))
				{
					object value5 = dict["Unveiled"];
					// A flag is true only for a value that converts to 1, so 1 and true both give
					// true while 0 or 2 give false. A non-numeric string throws.
					this.Unveiled = (Convert.ToInt32(value5) == 1);
				}
				if (dict.ContainsKey("Recruited"))
				{
					object value6 = dict["Recruited"];
					this.Recruited = (Convert.ToInt32(value6) == 1);
				}
				if (dict.ContainsKey("WeaponTutorialShown"))
				{
					object value7 = dict["WeaponTutorialShown"];
					this.WeaponTutorialShown = (Convert.ToInt32(value7) == 1);
				}
				return true;
			}
		}
		return false;
	}
}
