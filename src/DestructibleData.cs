/*
 * Holds the tuning values of one destructible object read from a key/value record, plus a manager
 * that exposes those records through a single lazily created instance. Populate copies each key
 * into a private field, and each field is exposed only through a getter, so a populated record
 * cannot be changed from outside. DestructibleDataManager sets only FilePath in its constructor
 * and inherits everything else from DataManager<DestructibleData>.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestructibleData : ILoadableData {

	int _DeNAID;
    string _KFFID;
    string _Prefab;
    int _Score;
    float _Mass;
    int _HP;

    float _LinearDrag;
    float _AngularDrag;

    float _vsDestructible;
    float _Attack;
    float _MinDamageVelocity;
    float _Friction;
    float _Bounciness;
    /// <summary>
    /// WeaponPhysics, ExplosionPrefab and ProjectilePrefab stay raw strings here, whereas GearData
    /// turns its WeaponPhysics name into a WeaponPhysicsData object while populating.
    /// </summary>
    string _WeaponPhysics;
    string _ExplosionPrefab;
    string _ProjectilePrefab;
    float _ProjectileLaunchInterval;
    float _ProjectileLaunchAngle;
    bool _IsLootChest;
    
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
    public string Prefab 
    {
    	get
    	{
    		return _Prefab;
    	}
    }
    public int Score 
    {
    	get
    	{
    		return _Score;
    	}
    }
    public float Mass 
    {
    	get
    	{
    		return _Mass;
    	}
    }
    public int HP 
    {
    	get
    	{
    		return _HP;
    	}
    }
    public float LinearDrag 
    {
    	get
    	{
    		return _LinearDrag;
    	}
    }
    public float AngularDrag
    {
    	get
    	{
    		return _AngularDrag;
    	}
    }
    public float vsDestructible {
    	get {
    		return _vsDestructible;
    	}
    }
    public float Attack {
    	get {
    		return _Attack;
    	}
    }
    public float MinDamageVelocity {
    	get {
    		return _MinDamageVelocity;
    	}
    }
    public float Friction {
    	get {
    		return _Friction;
    	}
    }
    public float Bounciness {
    	get {
    		return _Bounciness;
    	}
    }
	public string WeaponPhysics {
		get {
			return _WeaponPhysics;
		}
	}
    public string ExplosionPrefab {
    	get {
    		return _ExplosionPrefab;
    	}
    }
    public string ProjectilePrefab {
    	get {
    		return _ProjectilePrefab;
    	}
    }
    public float ProjectileLaunchInterval {
    	get {
    		return _ProjectileLaunchInterval;
    	}
    }
    public float ProjectileLaunchAngle {
    	get {
    		return _ProjectileLaunchAngle;
    	}
    }
	public bool IsLootChest {
		get {
			return _IsLootChest;
		}
	}

    /// <summary>
    /// Reads every field from dict by key through the TFUtils loaders, and passes a fallback for
    /// each key. Those fallbacks describe an object with HP 1, mass 1, drag 1, a score of 25, and
    /// zero friction, bounce and projectile timing. Because the method is virtual, a subclass can
    /// override it to read extra keys.
    /// </summary>
    public virtual void Populate(Dictionary<string, object> dict)
    {
		_DeNAID = TFUtils.LoadInt(dict,"DeNAID", 0);
		_Prefab = TFUtils.LoadString(dict,"Prefab",string.Empty);
		// KFFID has no key of its own. It is copied from the Prefab string, so two records with
		// the same Prefab get the same KFFID.
		_KFFID = _Prefab;
		_Score = TFUtils.LoadInt(dict,"Score",25);
		_Mass = TFUtils.LoadFloat(dict,"Mass",1f);
		_HP = TFUtils.LoadInt(dict,"HP",1);
		
		_LinearDrag = TFUtils.LoadFloat(dict,"LinearDrag",1f);
		_AngularDrag = TFUtils.LoadFloat(dict,"AngularDrag",1f);
		
		_vsDestructible = TFUtils.LoadFloat(dict,"vsDestructible",1f);
		_Attack = TFUtils.LoadFloat(dict,"Attack",1f);
		_MinDamageVelocity = TFUtils.LoadFloat(dict,"MinDamageVelocity",0f);
		_Friction = TFUtils.LoadFloat(dict,"Friction",0f);
		_Bounciness = TFUtils.LoadFloat(dict,"Bounciness",0f);
		_WeaponPhysics = TFUtils.LoadString(dict,"WeaponPhysics",string.Empty);
		_ExplosionPrefab = TFUtils.LoadString(dict,"ExplosionPrefab",string.Empty);
		_ProjectilePrefab = TFUtils.LoadString(dict,"ProjectilePrefab",string.Empty);
		_ProjectileLaunchInterval = TFUtils.LoadFloat(dict, "ProjectileLaunchInterval",0f);
		_ProjectileLaunchAngle = TFUtils.LoadFloat(dict,"ProjectileLaunchAngle",0f);
		_IsLootChest = TFUtils.LoadBool(dict,"IsLootChest",false);
    }
}	

public class DestructibleDataManager : DataManager<DestructibleData>
{
    static DestructibleDataManager _instance = null;
    public static DestructibleDataManager Instance
    {
        get
        {
            // The instance is built on first access and then reused. Path.Combine joins the folder
            // and the file name with the platform's separator.
            if (_instance == null)
            {
                string path = System.IO.Path.Combine("Blueprints", "Destructibles.json");
                _instance = new DestructibleDataManager(path);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Stores the path in the inherited FilePath and does nothing else.
    /// </summary>
    public DestructibleDataManager(string path)
    {
        FilePath = path;
    }
}
