/*
 * Models a game object with hit points that changes sprite as it is damaged, can be destroyed with
 * an explosion, and can fire projectiles on a timer. Start gathers breakable hinge joints, loads
 * tuning data by object name (or builds defaults), calls Reset to refill health, and then applies
 * any health stored by SetPendingLoadHealth. Damage from ApplyDamage, collisions, water or leaving
 * the camera bounds lowers currentHP and goes through UpdateModel, which picks the sprite and
 * handles death once. Update prunes and caps the tracked projectiles, runs the launch timer and
 * checks the bounds. A negative maxHP means damage is ignored, and Reset then gives the object 1
 * HP.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeldeTorDestructible : SeldeTorObject
{
    public enum RotationAxis { X = 0, Y = 1, Z = 2 }

    /// <summary>
    /// Most launched projectiles kept alive at once. Update destroys the oldest ones beyond this
    /// count.
    /// </summary>
    private const int MAX_PROJECTILE_INSTANCES = 20;

    /// <summary>
    /// Index 0 is shown at full health (or when maxHP is negative). Later entries are used for
    /// heavier damage, and the last one is reached at zero HP.
    /// </summary>
    public Sprite[] objectSprites;

    /// <summary>
    /// Negative means no health tracking: ApplyDamage, HealDamage and the death branch of
    /// UpdateModel all skip the object. When tuning data is found, SetupDestructible overwrites
    /// this value.
    /// </summary>
    public int maxHP = -1;

    /// <summary>
    /// Null when missing or disabled. Without an Animator, death destroys the object right away,
    /// and launch animations fall back to anim2.
    /// </summary>
    protected Animator anim;

    protected Animation anim2;

    private CrewAnimController crewAnimCtlr;
    private AudioClipManager clipMgr;

    public GameObject damageFX;

    public GameObject deathFX;

    /// <summary>
    /// Relative collision speed needed before a collision with another destructible or a
    /// detonatable projectile is passed to the collision handler. It is overwritten by the tuning
    /// data, or by the default value when no data is found.
    /// </summary>
    public float minDamageVelocity;

    public RotationAxis rotationAxis = RotationAxis.Z;

    public float rotationScale = 1.0f;

    public Transform rotationRoot;

    public Vector3 defaultRotationEuler;

    public Transform projectileRoot;

    public string idleAnim;

    public string launchProjectileAnim;

    public AudioClip launchSound;

    public GameObject launchFXPrefab;

    public int currentHP;

    /// <summary>
    /// Set once HP reaches zero in UpdateModel. It blocks further damage, queueing and model
    /// updates until Reset clears it.
    /// </summary>
    private bool destroyed;

    protected DestructibleData _destructibleData;
    protected WeaponPhysicsData _weaponPhysicsData;
    protected GameObject explosionPrefab;
    protected GameObject projectilePrefab;
    /// <summary>
    /// Countdown in seconds to the next launch. It starts at zero, so the first launch happens on
    /// the first eligible Update.
    /// </summary>
    protected float projectileLaunchDelay;
    protected SpriteRenderer spriteRenderer;

    protected int mScoreValue = 10;

    /// <summary>
    /// Holds the joints found on this object's children, plus joints on other destructibles whose
    /// connected body is this object. A hard enough hit on either side can break the joint.
    /// </summary>
    protected List<SeldeTorBreakableHingeJoint2D> hingeJoints = new List<SeldeTorBreakableHingeJoint2D>();

    /// <summary>
    /// Projectiles fired by this object. Entries go null once Unity destroys the object, and Update
    /// prunes them.
    /// </summary>
    protected List<GameObject> launchedProjectiles = new List<GameObject>();

    protected bool isBonusChest = false;

    protected string bonusSpawnNodeName;

    /// <summary>
    /// Health display. Only SetAsBonusChest assigns it, so UpdateHPBar does nothing for other
    /// objects.
    /// </summary>
    protected PiratePortrait km;

    protected int mPendingLoadHealth;

    protected bool mPendingLoadFlag;

    #region properties

    public DestructibleData destructibleData
    { get { return _destructibleData; } }

    public WeaponPhysicsData weaponPhysicsData
    { get { return _weaponPhysicsData; } }

    public Animator Anim
    {
        get { return anim; }
        set { anim = value; }
    }

    #endregion

    public override void Awake()
    {
        base.Awake();

        // A disabled Animator or Animation is treated as absent, so later code takes the
        // no-animator paths.
        anim = GetComponentInChildren<Animator>();

        if (anim != null && anim.enabled == false)
            anim = null;

        anim2 = GetComponentInChildren<Animation>();

        if (anim2 != null && anim2.enabled == false)
            anim2 = null;
    }

    public override void Start()
    {
        base.Start();

        spriteRenderer = GetComponent<SpriteRenderer>();

        // Each joint is registered here and also on the destructible that owns the joint's
        // connected body, so collisions on either object are tested against it.
        Component[] hjs = GetComponentsInChildren(typeof(SeldeTorBreakableHingeJoint2D));

        foreach (Component comp in hjs)
        {
            SeldeTorBreakableHingeJoint2D hj = comp as SeldeTorBreakableHingeJoint2D;

            if (hj != null)
            {
                AddHingeJoint(hj);

                HingeJoint2D element = hj.GetHingeJoint();

                if (element != null && element.connectedBody != null)
                {
                    SeldeTorDestructible destructible = element.connectedBody.gameObject.GetComponent(typeof(SeldeTorDestructible)) as SeldeTorDestructible;

                    if (destructible != null)
                    {
                        destructible.AddHingeJoint(hj);
                    }
                }
            }
        }

        // Order matters. SetupDestructible sets maxHP from the data, Reset turns that into
        // currentHP, and the pending loaded health then replaces it last so it is not overwritten.
        SetupDestructible();

        Reset();

        ApplyPendingHealth();
    }

    public virtual void Reset()
    {
        crewAnimCtlr = CrewAnimController.GetInstance();
        clipMgr = AudioClipManager.GetInstance();

        // With a negative maxHP the object still gets 1 HP so it does not count as dead.
        currentHP = maxHP >= 0 ? maxHP : 1;

        destroyed = false;

        // Reset has just assigned clipMgr, which UpdateModel needs when it is called with a
        // weapon.
        UpdateModel();
    }

    public void UpdateModel()
    {
        UpdateModel(null);
    }

    /// <summary>
    /// Does nothing once destroyed. At zero HP it runs the loot hook and the explosion, and
    /// destroys the object right away only when there is no Animator. The destroyed flag is set
    /// either way, so death is handled only once.
    /// </summary>
    public void UpdateModel(SeldeTorWeapon weapon)
    {
        if (!destroyed)
        {
            if (weapon != null)
                clipMgr.PlaySoundOnShot(weapon.impactSound);

            if (currentHP <= 0 && maxHP >= 0)
            {
                OnHPZero();

                DetonateExplosion();

                if (anim == null)
                {
                    if (deathFX != null)
                        SLOTGame.InstantiateFX(deathFX, transform.position, transform.rotation);

                    Destroy(gameObject);
                }
                destroyed = true;
            }
            else if (currentHP < maxHP && anim == null)
            {
                if (damageFX != null)
                    transform.InstantiateAsChild(damageFX.transform);
            }

            // Update the sprite
            if (GetComponent<Renderer>() != null)
            {
                Sprite newSprite = null;
                if (objectSprites != null && objectSprites.Length > 0)
                {
                    if (maxHP < 0 || currentHP >= maxHP)
                    {
                        newSprite = objectSprites[0];
                    }
                    else
                    {
                        // Example: four sprites and maxHP 10 give index 3. At HP 9, percentDamage
                        // is 1 - 9/9 = 0, giving sprite 1. At HP 5 it is 0.444, and floor(2.999 *
                        // 0.444) + 1 = 2. At HP 0 it is 1, giving sprite 3. Subtracting 0.001
                        // keeps the result inside the array.
                        int index = (objectSprites.Length - 1);

                        if(index > 0 && maxHP > 1)
                        {
                            float percentDamage = 1f - (((float)currentHP) / ((float)(maxHP - 1)));
                            int spriteIndex = (int)Mathf.Floor(((float)index - 0.001f) * percentDamage) + 1;

                            if (spriteIndex >= 0 && spriteIndex < objectSprites.Length)
                            {
                                newSprite = objectSprites[spriteIndex];
                            }
                        }
                        else if(objectSprites.Length > 0)
                        {
                            newSprite = objectSprites[0];
                        }
                    }

                }

                if (Application.isPlaying && spriteRenderer != null)
                {
                    // An empty sprite array leaves newSprite null, which clears the renderer's
                    // sprite.
                    spriteRenderer.sprite = newSprite;
                }

            }
        }
    }
    /// <summary>
    /// The two branches exclude each other. A loot chest that is not a bonus chest only spawns
    /// loot, while a bonus chest also reports its spawn node name to the game.
    /// </summary>
    protected virtual void OnHPZero()
    {
        // Spawn all my qualifying loot in crazy fly away animation
        if (_destructibleData.IsLootChest && !isBonusChest)
        {
            RewardManager.Instance.CollectableChestDestroyed = true;
            Singleton<BattleHudController>.Instance.SpawnFlyingLoot(this);
        }
        if (isBonusChest)
        {
            Singleton<SeldeTor>.Instance.BonusChestDestroyed(bonusSpawnNodeName);
            RewardManager.Instance.CollectableChestDestroyed = true;
            Singleton<BattleHudController>.Instance.SpawnFlyingLoot(this);
        }
    }

    /// <summary>
    /// Returns the requested damage even when it exceeds the remaining HP, and returns 0 when the
    /// object is already destroyed or untracked. Example: HP 3 and damage 5 leave HP at 0 and
    /// return 5. Damage of zero or less is raised to 1.
    /// </summary>
    public virtual int ApplyDamage(int damage, SeldeTorWeapon weapon, bool updateModel = true, bool isCharacter = false)
    {
        if (damage <= 0)
        {
            damage = 1;
        }

        if (!destroyed && damage > 0 && maxHP >= 0)
        {
            currentHP -= damage;

            // The one-hit-kills debug flag drops HP straight to zero on any hit.
            if (currentHP < 0 || DebugFlagsScript.GetInstance()._Battle_OneHitKills)
                currentHP = 0;

            if (updateModel)
                UpdateModel(weapon);
        }
        else
        {
            damage = 0;
        }

        // A hit is reported for player-fired weapons whether or not damage was applied, unless the
        // call is for a character.
        if (!isCharacter && weapon != null && weapon.character.IsPlayerControlled())
        {
            Singleton<SeldeTor>.Instance.ReportDestructibleHit();
        }
        if (damage > 0)
        {
            UpdateHPBar(true);

        }
        return damage;
    }

    /// <summary>
    /// Clamps the damage to the range 0 to currentHP and passes it to the game's central queue
    /// instead of applying it now. Example: HP 4 and damage 10 queue 4. It returns 0 without
    /// queueing once destroyed.
    /// </summary>
    public int QueueDamage(int damage, SeldeTorWeapon weapon, GameObject damager)
    {
        if (damage < 0)
        {
            damage = 0;
        }
        else if (damage > currentHP)
        {
            damage = currentHP;
        }

        if (!destroyed)
        {
            Singleton<SeldeTor>.Instance.QueueDamage(this, damage, weapon, damager);
        }
        else
        {
            damage = 0;
        }

        return damage;
    }

    protected void UpdateHPBar(bool playDamageAnimation)
    {
        if (km != null)
        {
            // Sends the health fraction, from 0 to 1, to the portrait.
            km.SetHealth((float)currentHP / (float)maxHP, playDamageAnimation);
        }
    }

    /// <summary>
    /// Caps HP at maxHP. It does not call UpdateModel, so the sprite and HP bar keep their old
    /// state until the next update.
    /// </summary>
    public virtual void HealDamage(int healing)
    {
        if (maxHP >= 0)
        {
            currentHP += healing;

            if (currentHP > maxHP)
            {
                currentHP = maxHP;
            }
        }
    }

    public bool IsDestroyed()
    {
        return destroyed;
    }

    public void SetupDestructible()
    {
        string myName = gameObject.name;

        // Unity adds "(Clone)" to instantiated objects. Stripping it lets the data lookup use the
        // prefab name.
        if (myName.Contains("(Clone)"))
        {
            myName = myName.Replace("(Clone)", string.Empty);
        }

        SetupDestructible(DestructibleDataManager.Instance.GetData(myName));
    }

    private void SetupDestructible(DestructibleData data)
    {
        // The true argument includes inactive colliders, both for material assignment and for
        // reading default friction.
        Component[] colliders = this.GetComponentsInChildren(typeof(Collider2D), true);

        if (data != null)
        {
            _destructibleData = data;

            _weaponPhysicsData = WeaponPhysicsDataManager.Instance.GetData(data.WeaponPhysics);

            explosionPrefab = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Projectiles/" + data.ExplosionPrefab) as GameObject;

            projectilePrefab = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Projectiles/" + data.ProjectilePrefab) as GameObject;

            mScoreValue = data.Score;
            maxHP = data.HP;
            minDamageVelocity = data.MinDamageVelocity;

            if (rigidbody2D != null)
            {
                rigidbody2D.mass = data.Mass;
                rigidbody2D.drag = data.LinearDrag;
                rigidbody2D.angularDrag = data.AngularDrag;
            }

            if (Application.isPlaying)
            {
                foreach (Component comp in colliders)
                {
                    Collider2D collider = comp as Collider2D;
                    if (collider != null)
                    {
                        // Every collider gets the same shared material, looked up by the data's
                        // KFFID. The material's friction and bounciness are overwritten with the
                        // data values.
                        string mName = data.KFFID + "_PhysicsMaterial2D_Destructible";
                        PhysicsMaterial2D pm = SLOTGameSingleton<SeldeTorPhysicsMaterialManager>.GetInstance().GetPhysicsMaterial(mName);

                        if (pm != null)
                        {
                            pm.friction = data.Friction;
                            pm.bounciness = data.Bounciness;

                            collider.sharedMaterial = pm;
                        }
                    }
                }

                if (rotationRoot != null && data.ProjectileLaunchAngle != 0.0f)
                {
                    // Example: axis Z, default (0, 0, 90), launch angle 30 and scale -1 give a z
                    // value of 60. A launch angle of zero leaves the root untouched.
                    Vector3 rotation = defaultRotationEuler;

                    switch (rotationAxis)
                    {
                        case RotationAxis.X: rotation.x += data.ProjectileLaunchAngle * rotationScale; break;
                        case RotationAxis.Y: rotation.y += data.ProjectileLaunchAngle * rotationScale; break;
                        case RotationAxis.Z: rotation.z += data.ProjectileLaunchAngle * rotationScale; break;
                    }

                    rotationRoot.localEulerAngles = rotation;
                }
            }
        }
        else
        {
            // Without data, defaults are built from the current rigidbody and score values. maxHP
            // keeps its inspector value, since the HP entry is not copied back into it.
            _destructibleData = new DestructibleData();

            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["Prefab"] = name;
            properties["Score"] = mScoreValue;
            properties["Mass"] = (rigidbody2D != null) ? rigidbody2D.mass : 1.0f;
            properties["HP"] = currentHP;
            properties["LinearDrag"] = (rigidbody2D != null) ? rigidbody2D.drag : 0.0f;
            properties["AngularDrag"] = (rigidbody2D != null) ? rigidbody2D.angularDrag : 0.0f;
            properties["vsDestructible"] = 0.1f;
            properties["vsPirate"] = 1;
            properties["Attack"] = 1;
            properties["MinDamageVelocity"] = MiscParamsDataManager.Instance.GetFloatValue("DefaultDestructibleMinDamageVelocity", 0.0f);

            // Friction and bounciness come from the first collider that has a shared material. If
            // none has one, those keys are left out.
            PhysicsMaterial2D downstairsPM = null;
            foreach (Component comp in colliders)
            {
                Collider2D collider = comp as Collider2D;
                if (collider != null && collider.sharedMaterial != null)
                {
                    downstairsPM = collider.sharedMaterial;
                    break;
                }
            }

            if (downstairsPM != null)
            {
                properties["Friction"] = downstairsPM.friction;
                properties["Bounciness"] = downstairsPM.bounciness;
            }

            _destructibleData.Populate(properties);
            minDamageVelocity = _destructibleData.MinDamageVelocity;
        }
        // This refill is overwritten again in Start by Reset and by the pending loaded health.
        currentHP = maxHP;
    }

    #region collisions

    /// <summary>
    /// All handling below requires this object to have a Rigidbody2D. The base handler runs in
    /// every case.
    /// </summary>
    public override void CollisionEnter2D(Collision2D other)
    {
        if (rigidbody2D != null)
        {
            foreach (SeldeTorBreakableHingeJoint2D hj in hingeJoints)
            {
                if (hj != null)
                {
                    if (other.gameObject != null && other.gameObject.rigidbody2D != null)
                    {
                        float otherMass = other.gameObject.rigidbody2D.mass;
                        float collisionSpeed = other.relativeVelocity.magnitude;

                        // The other body's mass times the impact speed, compared with each joint's
                        // threshold. Example: mass 2 at speed 5 gives 10, which breaks a joint
                        // whose minBreakForce is 8. A negative threshold makes the joint
                        // unbreakable here.
                        float force = (otherMass * collisionSpeed);
                        if (hj.minBreakForce >= 0 && force >= hj.minBreakForce)
                        {
                            hj.BreakJoint();
                        }
                    }
                }
            }

            if (other.gameObject != null)
            {
                // Resolves the hit collider to its root object so the components on the root
                // decide how the collision is handled.
                GameObject rootObj = SeldeTorColliderChild.FindColliderRoot(other.gameObject);
                if (rootObj != null)
                {
                    SeldeTorDestructible destructible = rootObj.GetComponent(typeof(SeldeTorDestructible)) as SeldeTorDestructible;

                    if (destructible != null)
                    {
                        // Comparing squared values avoids a square root.
                        if (other.relativeVelocity.sqrMagnitude >= (minDamageVelocity * minDamageVelocity))
                        {
                            SeldeTorCollisionHandler.HandleCollision(this, destructible, other.relativeVelocity);
                        }
                    }
                    else
                    {
                        SeldeTorProjectile projectile = rootObj.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;

                        if (projectile != null)
                        {
                            bool handled = false;
                            if (other.collider != null)
                            {
                                SeldeTorColliderChild child = ((Component)other.collider).gameObject.GetComponent(typeof(SeldeTorColliderChild)) as SeldeTorColliderChild;

                                // A hit on a collider that is not the projectile's own collider is
                                // marked handled whether or not OnProjectileDamage runs, which
                                // skips the detonation branch below.
                                if (child == null || !child.isProjectileCollider)
                                {
                                    // causing damage here (targeted strikes not from a planted) - so far it only hits once (which is the fix we wanted)
                                    if (projectile.IsDoneCausingDamage())
                                    {
                                        projectile.OnProjectileDamage(this.gameObject, child, other.relativeVelocity, other.contacts, false);
                                    }

                                    handled = true;
                                }
                            }

                            if (!handled && projectile.CanBeDetonatedByDestructibles)
                            {
                                if (other.relativeVelocity.sqrMagnitude >= (minDamageVelocity * minDamageVelocity))
                                {
                                    SeldeTorCollisionHandler.HandleCollision(this, projectile, other.relativeVelocity);
                                }
                            }
                        }
                        else
                        {
                            // Other objects, and objects with no collider root, are handled with
                            // no minimum speed.
                            SeldeTorCollisionHandler.HandleCollision(this, other.gameObject, other.relativeVelocity);
                        }
                    }
                }
                else
                {
                    SeldeTorCollisionHandler.HandleCollision(this, other.gameObject, other.relativeVelocity);
                }

            }
        }

        base.CollisionEnter2D(other);
    }

    #endregion

    public override void Update()
    {
        // Remove any null projectiles that have been destroyed already
        for (int i = launchedProjectiles.Count - 1; i >= 0; --i)
        {
            if (launchedProjectiles[i] == null)
            {
                launchedProjectiles.RemoveAt(i);
            }
        }

        // Remove and destroy old ones from the list if there are too many of them
        //  (this is mostly in anticipation of some projectiles persisting after the level is complete)
        while (launchedProjectiles.Count > MAX_PROJECTILE_INSTANCES)
        {
            GameObject projectile = launchedProjectiles[0];
            if (projectile != null)
            {
                Destroy(projectile);
            }

            launchedProjectiles.RemoveAt(0);
        }


        // Launch a projectile (if any) at the configured interval
        if (SeldeTor.gameHasStarted && projectilePrefab != null && _destructibleData != null && _destructibleData.ProjectileLaunchInterval > 0.0f)
        {
            if (projectileLaunchDelay <= 0.0f)
            {
                // Adding the interval rather than setting it carries over any overshoot. Example:
                // interval 2 and delay -0.1 give 1.9. The clamp only matters for an overshoot
                // larger than the interval.
                projectileLaunchDelay += _destructibleData.ProjectileLaunchInterval;

                if (projectileLaunchDelay < 0.0f)
                {
                    projectileLaunchDelay = 0.0f;
                }

                LaunchProjectile();
            }
            else
            {
                projectileLaunchDelay -= Time.deltaTime;
            }
        }

        // The base Update is skipped on any frame the object is out of bounds, whether or not it
        // was destroyed.
        if (CheckForOutOfBounds())
        {
            // Special case - we've destroyed ourselves, so don't do the rest of the stuff in our update method
            return;
        }

        base.Update();
    }

    public override void OnEnterWater(SeldeTorWater water)
    {

        if (currentHP > 0 && maxHP >= 0)
        {
            // Entering water deals damage equal to the remaining HP, which kills any object that
            // tracks health.
            ApplyDamage(currentHP, null);
        }

        base.OnEnterWater(water);
    }

    #region hingejoints

    public void AddHingeJoint(SeldeTorBreakableHingeJoint2D hj)
    {
        if (hj != null)
        {
            hingeJoints.Add(hj);
        }
    }

    #endregion

    #region explosions

    private void DetonateExplosion()
    {
        // Needs both the weapon physics data and a loaded explosion prefab. This object is passed
        // as the explosion's source.
        if (_weaponPhysicsData != null && explosionPrefab != null)
        {
            SeldeTor.CreateExplosion(
                explosionPrefab,
                gameObject.transform.position,
                gameObject.transform.rotation,
                gameObject.layer,
                null,
                _weaponPhysicsData,
                null,
                this
            );
        }
    }

    #endregion

    #region projectiles

    private void LaunchProjectile()
    {
        if (_destructibleData != null && _weaponPhysicsData != null && projectilePrefab != null)
        {
            // Figure out where to put the projectile
            Transform projectileParent = (projectileRoot != null) ? projectileRoot : transform;

            // Pick a random angular velocity between the min and max.
            float curAngularVelocity = LORNETIARandom.GetValue(_weaponPhysicsData.MinLaunchAngularVelocity, _weaponPhysicsData.MaxLaunchAngularVelocity);

            float initialVelocity = SeldeTorProjectile.CalcInitialVelocity(_weaponPhysicsData.LaunchRange);

            // At angle 0 the local direction is +x, and at 90 it is +y, before conversion to world
            // space.
            Vector2 launchVector = new Vector2(Mathf.Cos(_destructibleData.ProjectileLaunchAngle * Mathf.Deg2Rad), Mathf.Sin(_destructibleData.ProjectileLaunchAngle * Mathf.Deg2Rad));

            // Transform the launch direction into world space
            launchVector = transform.TransformDirection(launchVector);

            // Instantiate the projectile
            GameObject projectile = SeldeTor.LaunchProjectile(
                projectilePrefab,
                projectileParent.position,
                projectileParent.rotation,
                _weaponPhysicsData.LaunchMass,
                initialVelocity * launchVector,
                curAngularVelocity,
                gameObject.layer,
                _weaponPhysicsData.ExplosionMinRadius,
                _weaponPhysicsData.ExplosionMaxRadius,
                _weaponPhysicsData.ExplosionDuration,
                null,
                _weaponPhysicsData,
                null,
                this,
                false);

            // Update the things if possible
            if (projectile != null)
            {
                // Can keep track of this will it's alive in the world so we can destroy it.
                launchedProjectiles.Add(projectile);

                // Animate the thingamajig
                if (!string.IsNullOrEmpty(launchProjectileAnim))
                {
                    // An Animator is sent a one-frame bool pulse through the coroutine. Without
                    // one, the legacy Animation plays the clip by name.
                    if (anim != null)
                    {
                        StartCoroutine(PlayAnimation(anim, launchProjectileAnim));
                    }
                    else if (anim2 != null)
                    {
                        anim2.Play(launchProjectileAnim);
                    }
                }

                // Play a gun sound when launching something
                if (launchSound != null)
                {
                    clipMgr.PlaySoundOnShot(launchSound);
                }

                // Launch Effect stuffs
                if (launchFXPrefab != null)
                {
                    // Vector2.Angle is unsigned, from 0 to 180, so it is negated for downward
                    // vectors. Example: (0, -1) gives 90, which becomes -90 on the FX's z
                    // rotation.
                    float launchAngle = Vector2.Angle(new Vector2(1.0f, 0.0f), launchVector.normalized);

                    if (launchVector.y < 0)
                    {
                        launchAngle = -launchAngle;
                    }

                    GameObject launchFX = SLOTGame.InstantiateFX(launchFXPrefab, projectileParent.position, Quaternion.Euler(0.0f, 0.0f, launchAngle)) as GameObject;
                    // Atan2(x, y) measures the angle from +y in radians, the unit
                    // ParticleSystem.startRotation uses.
                    float launchAngleY = Mathf.Atan2(launchVector.x, launchVector.y);

                    ParticleSystem[] particles = launchFX.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem p in particles)
                    {
                        p.startRotation = launchAngleY;
                    }
                }
            }
        }

    }
    #endregion

    /// <summary>
    /// Only characters with an Animator are animated. Damage from a null damager, or from a
    /// destructible that is already at zero HP, does not play the splat reaction.
    /// </summary>
    public void PlayDamageAnimation(GameObject damager)
    {
        // If we did damage to ourselves... don't do damage animation.
        bool doDamageAnim = false;
        if (damager != null)
        {
            doDamageAnim = true;
            SeldeTorDestructible destructible = damager.GetComponent(typeof(SeldeTorDestructible)) as SeldeTorDestructible;
            if (destructible != null && destructible.currentHP <= 0)
            {
                doDamageAnim = false;
            }
        }

        if (anim != null && (this as SeldeTorCharacter) != null)
        {
            // Fall to death
            if (currentHP < maxHP)
            {
                // A damaged character that is still falling and alive switches to the splat
                // animation and leaves the fall state.
                if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Fall"))
                {
                    if (currentHP > 0 && doDamageAnim)
                    {
                        crewAnimCtlr.PlaySplatAnim(anim, null);
                        anim.SetBool("Fall", false);
                    }
                }
                else if (!anim.GetBool("Splat") && !anim.GetBool("Land"))
                {
                    crewAnimCtlr.PlayHitReaction(anim);
                }
            }

            if (currentHP <= 0)
            {
                crewAnimCtlr.PlayDeathAnim(anim);
                anim.SetBool("Fall", false);
            }
        }
    }

    /// <summary>
    /// Determine whether this object has moved out of bounds of the
    /// camera. If it is out of bounds, automatically destroy it.
    /// </summary>
    /// <returns>True if the object was destroyed; false otherwise</returns>
    protected virtual bool CheckForOutOfBounds()
    {
        SeldeTorCamera camera = Singleton<SeldeTorCamera>.Instance;

        if (camera != null)
        {
            Bounds cameraBounds = camera.CameraBounds;
            // A camera bounds box with zero size on either axis disables the check.
            if (cameraBounds.size.x > 0)
            {
                if (cameraBounds.size.y > 0)
                {
                    Vector3 selfPosition = transform.position;
                    // Only the left, right and bottom edges are tested. Objects above the camera
                    // are kept.
                    if (selfPosition.x < cameraBounds.center.x - cameraBounds.extents.x ||
                        selfPosition.x > cameraBounds.center.x + cameraBounds.extents.x ||
                        selfPosition.y < cameraBounds.center.y - cameraBounds.extents.y)
                    {
                        if (currentHP > 0 && maxHP >= 0)
                        {
                            ApplyDamage(currentHP, null);
                        }
                        // Objects that track HP are killed through ApplyDamage, and only a maxHP
                        // of exactly -1 is destroyed directly. The method still returns true for
                        // any other case.
                        if (maxHP == -1)
                        {
                            Destroy(gameObject);
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }

    #region animations and SFX

    /// <summary>
    /// Setting the bool and clearing it on the next frame acts like a trigger that the Animator
    /// sees for a single frame.
    /// </summary>
    private System.Collections.IEnumerator PlayAnimation(Animator anim, string s)
    {
        if (anim != null)
        {
            anim.SetBool(s, true);
            yield return null; // Let the anim activate
            if (anim != null) // Check anim again (the game may have ended since this started)
            {
                anim.SetBool(s, false);
            }
        }
    }

    #endregion

    /// <summary>
    /// Called when a fired projectile is destroyed, so it stops counting toward the projectile cap.
    /// </summary>
    public virtual void OnProjectileDestroyed(SeldeTorProjectile p)
    {
        if (p != null && null != launchedProjectiles)
        {
            launchedProjectiles.Remove(p.gameObject);
        }
    }

    /// <summary>
    /// The spawn node name is reported when the chest reaches zero HP. The portrait receives health
    /// updates from UpdateHPBar.
    /// </summary>
    public void SetAsBonusChest(string spawnNodeName, PiratePortrait portrait)
    {
        isBonusChest = true;
        bonusSpawnNodeName = spawnNodeName;
        km = portrait;
    }

    public bool IsBonusChest()
    {
        return isBonusChest;
    }

    /// <summary>
    /// In this class only Start calls this, after Reset, so a value set later is not applied by the
    /// code shown here. The flag is cleared, so the loaded value is used once.
    /// </summary>
    protected void ApplyPendingHealth()
    {
        if (mPendingLoadFlag)
        {
            currentHP = mPendingLoadHealth;
            // Runs the model update so sprite and death state match the loaded value.
            UpdateModel(null);
            mPendingLoadFlag = false;
            UpdateHPBar(false);
        }
    }

    /// <summary>
    /// Stores a health value to replace the refill done in Start. It must be called before Start
    /// runs to take effect through the code shown.
    /// </summary>
    public void SetPendingLoadHealth(int health)
    {
        mPendingLoadHealth = health;
        mPendingLoadFlag = true;
    }
}
