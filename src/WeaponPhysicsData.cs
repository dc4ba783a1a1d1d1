/*
 * Holds the tuning values for one weapon type's launch, forces, bounces, explosions and spawned
 * children, read from one row of Blueprints/WeaponPhysics.json. It also holds a per-material
 * damage multiplier table. Populate fills every field from the row and rebuilds the multiplier
 * array. GetMaterialDamageMultiplier then reads that array by material. WeaponPhysicsDataManager
 * is a lazily created singleton that holds these entries.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Populate is virtual, so a subclass can extend how a row is read. The field initializers below
/// hold only until Populate runs.
/// </summary>
[System.Serializable]
public class WeaponPhysicsData : ILoadableData {
	private string _KFFID;
	private int _DeNAID;
	private string _Type;
	private float _LaunchRange;
	private int _LaunchNum;
	private float _LaunchMass;
	private float _DamagePercent;
	private float _NonProjectileCollisionDamagePercent;
	private float _MinForce;
	private float _MaxForce;
	private float _ForceDuration;
	private float _ForceAngle;
	private float _ForceAngleRange;
	private float _MinLaunchAngularVelocity;
	private float _MaxLaunchAngularVelocity;
	private float _MinDamageVelocity;
	private float _NextTurnVelocity;
	private int _MaxActivations;
	private float _MinActivationVelocity;
	private float _LaunchAngle;
	private float _LaunchAngleRange;
	private float _Friction;
	private float _Bounciness;
	/// <summary>
	/// Starts at 1 and ExplosionTimer at -1 before any row is read. Populate later passes the same
	/// values for rows that lack these keys.
	/// </summary>
	private float _ScaleOnTap = 1;
	private int _BounceCount;
	private float _ExplosionMinRadius;
	private float _ExplosionMaxRadius;
	private float _ExplosionDuration;
	private float _ExplosionConcussiveForce;
	private float _ExplosionKnockBackForce;
	private float _ExplosionTimer = -1;
	private float _ExplosionDamageInterval;
	private float _SpreadAngle;
	private float _ChildRange;
	private int _ChildNum;
	private float _ChildMass;
	private float _ChildTimeOffset;
	private float _ChildExplosionMinRadius;
	private float _ChildExplosionMaxRadius;
	private float _ChildExplosionDuration;
	private float _ChildDamagePercent;
	private float _ChildExplosionConcussiveForce;
	
	/// <summary>
	/// Indexed by the integer value of SeldeTorObject.ObjectMaterial. Null until Populate has run.
	/// </summary>
	private float[] materialDamageMultipliers;

	public WeaponPhysicsData() {}

	public string KFFID {
		get {return _KFFID;}
	}

	public int DeNAID {
		get {return _DeNAID;}
	}
	
	public string Type {
		get {return _Type;}
	}

	public float LaunchRange
	{
		get {return _LaunchRange;}
	}

	public int LaunchNum
	{
		get {return _LaunchNum;}
	}

	public float LaunchMass
	{
		get {return _LaunchMass;}
	}

	public float DamagePercent
	{
		get {return _DamagePercent;}
	}

	public float NonProjectileCollisionDamagePercent
	{
		get {return _NonProjectileCollisionDamagePercent;}
	}

	public float MinForce
	{
		get {return _MinForce;}
	}

	public float MaxForce
	{
		get {return _MaxForce;}
	}

	public float ForceDuration
	{
		get {return _ForceDuration;}
	}

	public float ForceAngle
	{
		get {return _ForceAngle;}
	}

	public float ForceAngleRange
	{
		get {return _ForceAngleRange;}
	}

	public float MinLaunchAngularVelocity
	{
		get {return _MinLaunchAngularVelocity;}
	}

	public float MaxLaunchAngularVelocity
	{
		get {return _MaxLaunchAngularVelocity;}
	}

	public float MinDamageVelocity
	{
		get {return _MinDamageVelocity;}
	}

	public float NextTurnVelocity
	{
		get {return _NextTurnVelocity;}
	}

	public int MaxActivations
	{
		get {return _MaxActivations;}
	}

	public float MinActivationVelocity
	{
		get {return _MinActivationVelocity;}
	}

	public float LaunchAngle
	{
		get {return _LaunchAngle;}
	}

	public float LaunchAngleRange
	{
		get {return _LaunchAngleRange;}
	}

	public float Friction
	{
		get {return _Friction;}
	}

	public float Bounciness
	{
		get {return _Bounciness;}
	}

	public float ScaleOnTap
	{
		get {return _ScaleOnTap;}
	}
	
	public int BounceCount
	{
		get {return _BounceCount;}
	}

	public float ExplosionMinRadius
	{
		get {return _ExplosionMinRadius;}
	}

	public float ExplosionMaxRadius
	{
		get {return _ExplosionMaxRadius;}
	}

	public float ExplosionDuration
	{
		get {return _ExplosionDuration;}
	}

	public float ExplosionConcussiveForce
	{
		get {return _ExplosionConcussiveForce;}
	}

	public float ExplosionKnockBackForce {
		get {return _ExplosionKnockBackForce;}
	}
	
	public float ExplosionTimer {
		get {return _ExplosionTimer;}
	}

	public float ExplosionDamageInterval
	{
		get {return _ExplosionDamageInterval;}
	}

	public float SpreadAngle
	{
		get {return _SpreadAngle;}
	}

	public float ChildRange
	{
		get {return _ChildRange;}
	}

	public int ChildNum
	{
		get {return _ChildNum;}
	}

	public float ChildMass
	{
		get {return _ChildMass;}
	}

	public float ChildTimeOffset
	{
		get {return _ChildTimeOffset;}
	}

	public float ChildExplosionMinRadius
	{
		get {return _ChildExplosionMinRadius;}
	}

	public float ChildExplosionMaxRadius
	{
		get {return _ChildExplosionMaxRadius;}
	}

	public float ChildExplosionDuration
	{
		get {return _ChildExplosionDuration;}
	}
	
	public float ChildDamagePercent
	{
		get {return _ChildDamagePercent;}
	}

	public float ChildExplosionConcussiveForce
	{
		get {return _ChildExplosionConcussiveForce;}
	}

	/// <summary>
	/// Returns 0 when Populate has not run or when the material's integer value falls outside the
	/// array. A loaded table yields 1 for a material whose key was absent, so a 0 result is
	/// distinct from a missing key in a populated entry.
	/// </summary>
	public float GetMaterialDamageMultiplier(SeldeTorObject.ObjectMaterial material) {
		
		int materialIndex = (int) material;
		// The range check matters because an enum value need not lie between 0 and the member
		// count minus 1.
		if(materialDamageMultipliers != null && materialIndex >= 0 && materialIndex < materialDamageMultipliers.Length) {
			return materialDamageMultipliers[(int) material];
		}
		
		return 0.0f;
	}
	
	public virtual void Populate(Dictionary<string, object> dict) {
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "DeNAID", 0);
		_Type = TFUtils.LoadString(dict, "Type", string.Empty);
		// Several values are passed in as non-zero: LaunchRange 10, LaunchNum 1, LaunchMass 1,
		// DamagePercent 100 and NonProjectileCollisionDamagePercent 100. A row that omits these
		// keys therefore still gets those numbers.
		_LaunchRange = TFUtils.LoadFloat(dict, "LaunchRange", 10f);
		_LaunchNum = TFUtils.LoadInt(dict, "LaunchNum", 1);
		_LaunchMass = TFUtils.LoadFloat(dict, "LaunchMass", 1f);
		_DamagePercent = TFUtils.LoadFloat(dict, "DamagePercent", 100f);
		_NonProjectileCollisionDamagePercent = TFUtils.LoadFloat(dict, "NonProjectileCollisionDamagePercent", 100f);
		_MinForce = TFUtils.LoadFloat(dict, "MinForce", 0f);
		_MaxForce = TFUtils.LoadFloat(dict, "MaxForce", 0f);
		_ForceDuration = TFUtils.LoadFloat(dict, "ForceDuration", 0f);
		_ForceAngle = TFUtils.LoadFloat(dict, "ForceAngle", 0f);
		_ForceAngleRange = TFUtils.LoadFloat(dict, "ForceAngleRange", 0f);
		_MinLaunchAngularVelocity = TFUtils.LoadFloat(dict, "MinLaunchAngularVelocity", 0f);
		_MaxLaunchAngularVelocity = TFUtils.LoadFloat(dict, "MaxLaunchAngularVelocity", 0f);
		_MinDamageVelocity = TFUtils.LoadFloat(dict, "MinDamageVelocity", 0f);
		_NextTurnVelocity = TFUtils.LoadFloat(dict, "NextTurnVelocity", 0f);
		// MaxActivations is given 1. MinActivationVelocity, LaunchAngle and LaunchAngleRange are
		// given -1, not 0, so code using them can tell these -1 values apart from a configured 0.
		_MaxActivations = TFUtils.LoadInt(dict, "MaxActivations", 1);
		_MinActivationVelocity = TFUtils.LoadFloat(dict, "MinActivationVelocity", -1f);
		_LaunchAngle = TFUtils.LoadFloat(dict, "LaunchAngle", -1f);
		_LaunchAngleRange = TFUtils.LoadFloat(dict, "LaunchAngleRange", -1f);
		// Friction 1, Bounciness 0.1 and ScaleOnTap 1 are passed for rows that leave these keys
		// out.
		_Friction = TFUtils.LoadFloat(dict, "Friction", 1f);
		_Bounciness = TFUtils.LoadFloat(dict, "Bounciness", .1f);
		_ScaleOnTap = TFUtils.LoadFloat(dict, "ScaleOnTap", 1f);
		
		// BounceCount uses -1 as its passed value, the same negative convention as ExplosionTimer
		// below.
		_BounceCount = TFUtils.LoadInt(dict, "BounceCount", -1);
		
		_ExplosionMinRadius = TFUtils.LoadFloat(dict, "ExplosionMinRadius", 0f);
		_ExplosionMaxRadius = TFUtils.LoadFloat(dict, "ExplosionMaxRadius", 0f);
		_ExplosionDuration = TFUtils.LoadFloat(dict, "ExplosionDuration", 0f);
		_ExplosionConcussiveForce = TFUtils.LoadFloat(dict, "ExplosionConcussiveForce", 0f);
		_ExplosionKnockBackForce = TFUtils.LoadFloat(dict, "ExplosionKnockBackForce", 0f);
		// ExplosionTimer is passed -1, matching the field's initializer, so the value is the same
		// before and after loading a row without this key.
		_ExplosionTimer = TFUtils.LoadFloat(dict, "ExplosionTimer", -1f);
		_ExplosionDamageInterval = TFUtils.LoadFloat(dict, "ExplosionDamageInterval", 0f);
		_SpreadAngle = TFUtils.LoadFloat(dict, "SpreadAngle", 0f);
		
		_ChildRange = TFUtils.LoadFloat(dict, "ChildRange", 0f);
		_ChildNum = TFUtils.LoadInt(dict, "ChildNum", 0);
		// ChildMass 1 and ChildDamagePercent 100 mirror the non-zero values passed for the parent
		// projectile's mass and damage.
		_ChildMass = TFUtils.LoadFloat(dict, "ChildMass", 1f);
		_ChildTimeOffset = TFUtils.LoadFloat(dict, "ChildTimeOffset", 0f);
		
		_ChildExplosionMinRadius = TFUtils.LoadFloat(dict, "ChildExplosionMinRadius", 0f);
		_ChildExplosionMaxRadius = TFUtils.LoadFloat(dict, "ChildExplosionMaxRadius", 0f);
		_ChildExplosionDuration = TFUtils.LoadFloat(dict, "ChildExplosionDuration", 0f);
		_ChildDamagePercent = TFUtils.LoadFloat(dict, "ChildDamagePercent", 100f);
		_ChildExplosionConcussiveForce = TFUtils.LoadFloat(dict, "ChildExplosionConcussiveForce", 0f);
		
		//Load in damageMultipliers... we don't like harcoded, and since we have the means to set it through
		//json, let's loop through all potential ObjectMaterials and load in any that exist
		
		//Create a array with size of ObjectMaterials
		int numOM = Enum.GetValues(typeof(SeldeTorObject.ObjectMaterial)).Length;
		// The array is rebuilt on every Populate call, so values from a previous row do not carry
		// over.
		materialDamageMultipliers = new float[numOM];
		
		// Example: for an enum with values 0, 1 and 5, the array length is 3. Members 0 and 1 are
		// loaded, and the member at 5 is skipped by the bounds check. If two members share a
		// value, the later one in iteration order overwrites the slot.
		foreach (SeldeTorObject.ObjectMaterial val in Enum.GetValues(typeof(SeldeTorObject.ObjectMaterial))) {
			int index = (int) val;
			
			if(index >= 0 && index < materialDamageMultipliers.Length) {
				// A member named X is read from the key "vsX", with 1 passed in, so unlisted
				// materials get full damage in a loaded entry.
				materialDamageMultipliers[index] = TFUtils.LoadFloat(dict, 
                                                    "vs" + val.ToString(),
                                                    1f);
			}
		}
	}
}

public class WeaponPhysicsDataManager : DataManager<WeaponPhysicsData> {
	public WeaponPhysicsDataManager(string path) {
		FilePath = path;
	}
	
	private static  WeaponPhysicsDataManager _instance = null;
	public static WeaponPhysicsDataManager Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "WeaponPhysics.json");
				_instance = new WeaponPhysicsDataManager(path);
			}
			return _instance;
		}
	}
}
