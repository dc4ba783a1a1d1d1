/*
 * Holds one ability row as read-only values. Populate copies each row entry into a private field
 * through the TFUtils loaders, and each call names a key and a fallback value. The public
 * properties only return those fields. Nothing else writes the fields, so an instance read before
 * Populate yields null strings, zeros, false and value zero of each enum. Populate assigns every
 * field, so a second call replaces all of them.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One ability blueprint (Blueprints/Ability.json): what it does to its targets, how long, how it
/// is aimed and shown. Percent fields are fractions (0.25 is 25%).
/// </summary>
public class AbilityData : ILoadableData
{
	/// <summary>
	/// How the computer picks the target of a single-target ability.
	/// </summary>
	public enum AIRuleType
	{
		/// <summary>
		/// Member order makes Random the zero value, which is also what AIRule holds before
		/// Populate runs.
		/// </summary>
		Random,
		LowestHealth,
		HighestHealth
	}

	/// <summary>
	/// KFFID and DeNAID are both read from the row under separate keys; DeNAID comes from the key
	/// "id", not from a key of its own name.
	/// </summary>
	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	public string Name { get { return _Name; } }
	public string Description { get { return _Description; } }
	public string DisplayText { get { return _DisplayText; } }
	public string IconSpriteName { get { return _IconSpriteName; } }
	public string BasePropertyName { get { return _BasePropertyName; } }
	/// <summary>"r,g,b" or "r,g,b,a", 0 to 255.</summary>
	public string BasePropertyColor { get { return _BasePropertyColor; } }
	/// <summary>
	/// The three enum properties are filled by parsing member names, not by casting numbers, so
	/// reordering an enum's members does not change which value a row gets.
	/// </summary>
	public AbilityTarget TargetType { get { return _TargetType; } }
	public AbilityFXType FXType { get { return _FXType; } }
	public AIRuleType AIRule { get { return _AIRule; } }
	public string AbilityFX { get { return _AbilityFX; } }
	public string AbilitySFX { get { return _AbilitySFX; } }
	public string Prefab { get { return _Prefab; } }
	public int AnimTrigger { get { return _AnimTrigger; } }
	public int Duration { get { return _Duration; } }
	public int Heal { get { return _Heal; } }
	public float HealPct { get { return _HealPct; } }
	public int Damage { get { return _Damage; } }
	public float DamagePct { get { return _DamagePct; } }
	public int AttackBonus { get { return _AttackBonus; } }
	public float AttackBonusPct { get { return _AttackBonusPct; } }
	public int AttackPenalty { get { return _AttackPenalty; } }
	public float AttackPenaltyPct { get { return _AttackPenaltyPct; } }
	public int DefenseBonus { get { return _DefenseBonus; } }
	public float DefenseBonusPct { get { return _DefenseBonusPct; } }
	public int DefensePenalty { get { return _DefensePenalty; } }
	public float DefensePenaltyPct { get { return _DefensePenaltyPct; } }
	public float RangeBonus { get { return _RangeBonus; } }
	public float RangePenalty { get { return _RangePenalty; } }
	public int IndicatorRangeBonus { get { return _IndicatorRangeBonus; } }
	public float MassScaleUp { get { return _MassScaleUp; } }
	public float MassScaleDown { get { return _MassScaleDown; } }
	public int TurnBump { get { return _TurnBump; } }
	public bool NullifyNextAttack { get { return _NullifyNextAttack; } }
	public float ShieldRadius { get { return _ShieldRadius; } }
	public int RainAmount { get { return _RainAmount; } }
	public bool BonusStageUsable { get { return _BonusStageUsable; } }

	/// <summary>
	/// Written only in Populate; the properties above expose them without setters.
	/// </summary>
	private string _KFFID;
	private int _DeNAID;
	private string _Name;
	private string _Description;
	private string _DisplayText;
	private string _IconSpriteName;
	private string _BasePropertyName;
	private string _BasePropertyColor;
	private AbilityTarget _TargetType;
	private AbilityFXType _FXType;
	private AIRuleType _AIRule;
	private string _AbilityFX;
	private string _AbilitySFX;
	private string _Prefab;
	private int _AnimTrigger;
	private int _Duration;
	private int _Heal;
	private float _HealPct;
	private int _Damage;
	private float _DamagePct;
	private int _AttackBonus;
	private float _AttackBonusPct;
	private int _AttackPenalty;
	private float _AttackPenaltyPct;
	private int _DefenseBonus;
	private float _DefenseBonusPct;
	private int _DefensePenalty;
	private float _DefensePenaltyPct;
	private float _RangeBonus;
	private float _RangePenalty;
	private int _IndicatorRangeBonus;
	private float _MassScaleUp;
	private float _MassScaleDown;
	private int _TurnBump;
	private bool _NullifyNextAttack;
	private float _ShieldRadius;
	private int _RainAmount;
	private bool _BonusStageUsable;

	/// <summary>
	/// Reads all fields from one row dictionary, one key per field, with the fallback passed beside
	/// each key. Keys are spelled as given here, mostly capitalised, with "id", "name" and
	/// "description" in lower case.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		_Name = TFUtils.LoadString(dict, "name", string.Empty);
		_Description = TFUtils.LoadString(dict, "description", string.Empty);
		_DisplayText = TFUtils.LoadString(dict, "DisplayText", string.Empty);
		_IconSpriteName = TFUtils.LoadString(dict, "IconSpriteName", string.Empty);
		_BasePropertyName = TFUtils.LoadString(dict, "BasePropertyName", string.Empty);
		// The colour fallback is the three-part form, white: "255,255,255".
		_BasePropertyColor = TFUtils.LoadString(dict, "BasePropertyColor", "255,255,255");
		// Enum names as written in the row; a name the enum does not define throws.
		_TargetType = (AbilityTarget)Enum.Parse(typeof(AbilityTarget), TFUtils.LoadString(dict, "TargetType", "None"));
		_FXType = (AbilityFXType)Enum.Parse(typeof(AbilityFXType), TFUtils.LoadString(dict, "FXType", "Crew"));
		_AIRule = (AIRuleType)Enum.Parse(typeof(AIRuleType), TFUtils.LoadString(dict, "AIRule", "Random"));
		_AbilityFX = TFUtils.LoadString(dict, "AbilityFX", string.Empty);
		_AbilitySFX = TFUtils.LoadString(dict, "AbilitySFX", string.Empty);
		_Prefab = TFUtils.LoadString(dict, "Prefab", string.Empty);
		_AnimTrigger = TFUtils.LoadInt(dict, "AnimTrigger", 0);
		_Duration = TFUtils.LoadInt(dict, "Duration", 0);
		_Heal = TFUtils.LoadInt(dict, "Heal", 0);
		// Each effect has an int amount and a float fraction under separate keys, both kept. For
		// example, Heal 50 and HealPct 0.25 are stored side by side; how they combine is left to
		// the code that reads them.
		_HealPct = TFUtils.LoadFloat(dict, "HealPct", 0f);
		_Damage = TFUtils.LoadInt(dict, "Damage", 0);
		_DamagePct = TFUtils.LoadFloat(dict, "DamagePct", 0f);
		_AttackBonus = TFUtils.LoadInt(dict, "AttackBonus", 0);
		_AttackBonusPct = TFUtils.LoadFloat(dict, "AttackBonusPct", 0f);
		_AttackPenalty = TFUtils.LoadInt(dict, "AttackPenalty", 0);
		_AttackPenaltyPct = TFUtils.LoadFloat(dict, "AttackPenaltyPct", 0f);
		_DefenseBonus = TFUtils.LoadInt(dict, "DefenseBonus", 0);
		_DefenseBonusPct = TFUtils.LoadFloat(dict, "DefenseBonusPct", 0f);
		_DefensePenalty = TFUtils.LoadInt(dict, "DefensePenalty", 0);
		_DefensePenaltyPct = TFUtils.LoadFloat(dict, "DefensePenaltyPct", 0f);
		// Range bonus and penalty are floats, unlike the int attack and defense bonuses, while
		// IndicatorRangeBonus is read as an int.
		_RangeBonus = TFUtils.LoadFloat(dict, "RangeBonus", 0f);
		_RangePenalty = TFUtils.LoadFloat(dict, "RangePenalty", 0f);
		_IndicatorRangeBonus = TFUtils.LoadInt(dict, "IndicatorRangeBonus", 0);
		_MassScaleUp = TFUtils.LoadFloat(dict, "MassScaleUp", 0f);
		_MassScaleDown = TFUtils.LoadFloat(dict, "MassScaleDown", 0f);
		_TurnBump = TFUtils.LoadInt(dict, "TurnBump", 0);
		// Both flags fall back to false, so a row must set them to turn them on.
		_NullifyNextAttack = TFUtils.LoadBool(dict, "NullifyNextAttack", false);
		_ShieldRadius = TFUtils.LoadFloat(dict, "ShieldRadius", 0f);
		_RainAmount = TFUtils.LoadInt(dict, "RainAmount", 0);
		_BonusStageUsable = TFUtils.LoadBool(dict, "BonusStageUsable", false);
	}
}
