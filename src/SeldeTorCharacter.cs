/*
 * Drives one battle character's turn through a per-turn state machine, applies ability effects
 * that change its stats, and spawns, aims and launches its projectiles. A turn starts in StartTurn
 * with Ready for a player or AIDelay for the AI, which becomes Ready after a one-second countdown
 * in Update. LaunchProjectile moves Ready to Launching, where SetCharacterState fires the held
 * projectile plus any spread copies and then enters Launched. In Launched, Update waits until the
 * shot is done or ten seconds pass, then calls NextTurn and returns to WaitingForTurn.
 * projectileInstances holds every projectile object the character spawned and is capped by
 * EnforceMaxProjectiles, while launchedProjectileInstances tracks only the current shot; static
 * helpers solve ballistic velocities and angles under Physics2D gravity.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class SeldeTorCharacter : SeldeTorDestructible
{
	public const float CHARACTER_HEIGHT = 3.5f;

	/// <summary>
	/// Slingshot pull lengths: CalculateLaunchVelocity gives zero below 3 units, and pulls of 6 or
	/// more give the weapon's full launch velocity.
	/// </summary>
	public const float MIN_PROJECTILE_LAUNCH_RADIUS = 3.0f;
	public const float MAX_PROJECTILE_LAUNCH_RADIUS = 6.0f;
	/// <summary>
	/// The cap counts each projectile fired per shot: EnforceMaxProjectiles allows this many times
	/// weapon.projectileCount live instances, so 15 for a three-projectile weapon.
	/// </summary>
	private const int MAX_PROJECTILE_INSTANCES = 5;
	/// <summary>
	/// Seconds. Update ends the turn after this long even if projectiles are still moving, and
	/// CalculateVelocity(origin, target) stops its flight-time search past it.
	/// </summary>
	private const float MAX_PROJECTILE_LIFETIME = 10.0f;
	/// <summary>
	/// Seconds an AI character spends in AIDelay before Update moves it to Ready.
	/// </summary>
	private const float MIN_AI_TURN_DELAY = 1.0f;

	/// <summary>
	/// While inTutorial, only Ready, Launching and Launched can be entered; SetCharacterState
	/// ignores every other state.
	/// </summary>
	public enum CharacterState
	{
		None,
		WaitingForTurn,
		UsingAbility,
		AIDelay,
		Ready,
		Launching,
		Launched
	}
	
	public Pirate pirateData;
	public SeldeTorWeapon weapon;
	/// <summary>
	/// Template only: Init hides it, and ReadyProjectile and SpawnProjectile instantiate copies of
	/// it.
	/// </summary>
	public SeldeTorProjectile projectile;
	public SeldeTorCharacterTouchControl touchControl;
	public Vector3 projectileOffset = Vector3.zero;
	public PiratePortrait portraitObject = null;
	
	public int indexOnTeam;
	
	protected CharacterState state = CharacterState.None;
    /// <summary>
    /// Projectile shown at the launch point before firing. ReadyProjectile creates it; the
    /// Launching step fires it and then sets this to null, so the next turn spawns a new one.
    /// </summary>
    protected SeldeTorProjectile heldProjectileInstance;
	protected CrewAnimController crewAnimCtrlr;
	
	/// <summary>
	/// Fall animation tracking for Update; a fallStartTime of 0 means no downward motion is being
	/// timed.
	/// </summary>
	protected bool falling;
	protected float fallStartTime;
	
	/// <summary>
	/// Velocity given to the primary projectile, taken from the x and y of the vector passed to
	/// LaunchProjectile.
	/// </summary>
	private Vector2 launchDirection;
	/// <summary>
	/// Aim preview offset: while showApparentLaunchDirection is set, the held projectile is drawn
	/// this far back from its held position.
	/// </summary>
	private Vector3 apparentLaunchDirection = Vector3.zero;
	private bool showApparentLaunchDirection = false;	
	/// <summary>
	/// Time.time of the last launch, checked against MAX_PROJECTILE_LIFETIME in the Launched state.
	/// </summary>
	private float launchTime;
	/// <summary>
	/// Projectiles from the current shot only. The list is cleared at each launch and watched by
	/// AreAllLaunchedProjectilesDone.
	/// </summary>
	protected List<SeldeTorProjectile> launchedProjectileInstances = new List<SeldeTorProjectile>();
	/// <summary>
	/// Every projectile GameObject this character spawned, held or launched, without duplicates.
	/// Used for the instance cap and for destruction on Reset.
	/// </summary>
	private List<GameObject> projectileInstances = new List<GameObject>();
    private float mAITurnDelayTimer;
	/// <summary>
	/// Rigidbody velocity of the primary projectile right after launch; spread copies rotate this
	/// vector.
	/// </summary>
	private Vector2 launchVelocity;
	private bool inTutorial = false;
	
	/// <summary>
	/// Turns left before the ability can be used again; StartRound lowers it by one.
	/// </summary>
	public int mAbilityCooldown = 0;
	/// <summary>
	/// Uses remaining; FinishAbility spends one.
	/// </summary>
	public int mAbilityStock = 0;

	public List<AbilityData> mCurrentAbilities = new List<AbilityData>();

	public bool TookDamage;
	/// <summary>
	/// Active ability effects. Every stat property below folds over this list in order, and EndTurn
	/// counts their durations down.
	/// </summary>
	public List<AbilityEffect> AbilitiesInEffect = new List<AbilityEffect>();

	public abstract bool IsPlayerControlled();

	public CharacterState GetState()
	{
		return this.state;
	}

	public bool HasAnyAbility()
	{
		return (mCurrentAbilities.Count > 0);
	}

	/// <summary>
	/// Each effect, in list order, adds its flat bonus, then a percentage of the running total,
	/// then subtracts its flat penalty, then a percentage of that result; each percentage is
	/// truncated to int. With base 100, bonus 10, bonus pct 0.2, penalty 5 and penalty pct 0.1:
	/// 110, +22 = 132, -5 = 127, -12 = 115. Because percentages apply to the running value, a
	/// different effect order can give a different result.
	/// </summary>
	public int Attack
	{
		get
		{
			int baseAttack = pirateData.Attack;
			int currentAttack = baseAttack;

			foreach (AbilityEffect effect in AbilitiesInEffect)
			{
				currentAttack += effect.mAbility.AttackBonus;
				currentAttack += (int)(currentAttack * effect.mAbility.AttackBonusPct);

				currentAttack -= effect.mAbility.AttackPenalty;
				currentAttack -= (int)(currentAttack * effect.mAbility.AttackPenaltyPct);
			}

			return currentAttack;
		}
	}

	/// <summary>
	/// Same stepwise fold as Attack, using the defense fields of each effect.
	/// </summary>
	public int Defense
	{
		get
		{
			int Defense = pirateData.Defense;
			int currentDefense = Defense;

			foreach (AbilityEffect effect in AbilitiesInEffect)
			{
				currentDefense += effect.mAbility.DefenseBonus;
				currentDefense += (int)(currentDefense * effect.mAbility.DefenseBonusPct);

				currentDefense -= effect.mAbility.DefensePenalty;
				currentDefense -= (int)(currentDefense * effect.mAbility.DefensePenaltyPct);
			}

			return currentDefense;
		}
	}

	/// <summary>
	/// Starts at 1, adds each effect's scale-up and subtracts its scale-down; effects of +0.5 and
	/// -0.25 give 1.25.
	/// </summary>
	public float MassScale
	{
		get
		{
			float MassScale = 1f;

			foreach (AbilityEffect effect in AbilitiesInEffect)
			{
				MassScale += effect.mAbility.MassScaleUp;
				MassScale -= effect.mAbility.MassScaleDown;
			}

			return MassScale;
		}
	}

	/// <summary>
	/// Net range change summed over all effects, starting at 0, so with no effects the range is
	/// unchanged.
	/// </summary>
	public float RangeMod
	{
		get
		{
			float Range = 0.0f;

			foreach (AbilityEffect effect in AbilitiesInEffect)
			{
				Range += effect.mAbility.RangeBonus;
				Range -= effect.mAbility.RangePenalty;
			}

			return Range;
		}
	}

	/// <summary>
	/// Sum of indicator range bonuses; there is no penalty term.
	/// </summary>
	public int IndicatorRangeMod
	{
		get
		{
			int Range = 0;

			foreach (AbilityEffect effect in AbilitiesInEffect)
			{
				Range += effect.mAbility.IndicatorRangeBonus;
			}

			return Range;
		}
	}

	/// <summary>
	/// Total turn-order shift from all active effects.
	/// </summary>
	public int TurnBump
	{
		get
		{
			int turnChanges = 0;

			foreach (AbilityEffect effect in AbilitiesInEffect)
			{
				turnChanges += effect.mAbility.TurnBump;
			}

			return turnChanges;
		}
	}

	/// <summary>
	/// True while any active effect nullifies the next attack. Setting false removes every such
	/// effect, and setting true changes nothing, so invulnerability only comes from ApplyAbility
	/// adding an effect.
	/// </summary>
	public bool IsInvulnerable
	{
		get
		{
			foreach (AbilityEffect effect in AbilitiesInEffect)
			{
				if (effect.mAbility.NullifyNextAttack)
				{
					return true;
				}
			}

			return false;
		}

		set
		{
			//if false, remove nullification effect
			if (!value)
			{
				// Walks backwards so RemoveAt does not skip the element that slides into the freed
				// index.
				for (int i = AbilitiesInEffect.Count - 1; i >= 0; i--)
				{
					AbilityEffect effect = AbilitiesInEffect[i];
					if (effect.mAbility.NullifyNextAttack)
					{
						AbilitiesInEffect.RemoveAt(i);
					}
				}
			}
		}
	}

	public Vector2 LaunchVelocity
	{
		get {return launchVelocity;}
	}

	/// <summary>
	/// Limits which states SetCharacterState accepts, keeps ApplyDamage from killing the character
	/// or breaking parts, and turns off the out-of-bounds check.
	/// </summary>
	public bool InTutorial
	{
		set { this.inTutorial = value; }
		get { return inTutorial; }
	}

    public override void Start()
    {
        //Ensure the collision handler is instantiated
        SeldeTorCollisionHandler.Init();
        base.Start();
		// Cached for the fall handling in Update and for the animation helpers, each of which
		// checks it for null.
		this.crewAnimCtrlr = CrewAnimController.GetInstance();
    }

	/// <summary>
	/// Called by Init. Clears per-battle state (effects, aim preview, damage flag and this
	/// character's projectile objects), then refreshes the portrait health bar without a damage
	/// animation.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
        this.showApparentLaunchDirection = false;
		this.TookDamage = false;
		this.AbilitiesInEffect.Clear();
		this.ClearProjectileInstances();
		this.UpdateHPBar(false);
	}

	public virtual void Init()
	{
		Reset();
		// Without a projectile template, the state is left as it was rather than set to
		// WaitingForTurn.
		if (projectile != null)
		{
			projectile.gameObject.SetActive(false);
            SetCharacterState(CharacterState.WaitingForTurn);
		}
		
		mScoreValue = 25;
	}

    /// <summary>
    /// Hands the ability at index to AbilityProcessor and holds the character in UsingAbility until
    /// FinishAbility returns it to Ready. portraitObject must be set, since it is used without a
    /// null check.
    /// </summary>
    public void ActivateAbility(int index)
    {
        AbilityProcessor.Instance.ActivateAbility(this, index);

		this.portraitObject.UpdateAbilityTurnCounter();

        SetCharacterState(CharacterState.UsingAbility);
    }

    /// <summary>
    /// Starts a one-turn cooldown, spends one stock and returns to Ready, so the character can
    /// still aim and fire this turn. With cooldown 1, the next StartRound brings it to 0, and
    /// IsAbilityReady is true again if stock remains.
    /// </summary>
    public void FinishAbility()
    {
		if (!this.IsPlayerControlled() && PlayerInfoScript.GetInstance().InPvpMatch())
		{
			mAbilityCooldown = 1;
		}
		else
		{
			mAbilityCooldown = 1;
		}

        mAbilityStock--;

		this.portraitObject.UpdateAbilityTurnCounter();
		
		SetCharacterState(CharacterState.Ready);
    }

    /// <summary>
    /// Each call adds a new effect even if the same ability is already active, so repeated uses
    /// stack in the stat properties.
    /// </summary>
    public void ApplyAbility(AbilityData ability)
    {
        AbilityEffect instance = new AbilityEffect();

        instance.mAbility = ability;
        instance.mCurrentDuration = ability.Duration;

        AbilitiesInEffect.Add(instance);
    }

	public bool IsAbilityReady()
    {
		return (mAbilityCooldown <= 0 && mAbilityStock > 0);
    }

	/// <summary>
	/// Counts the ability cooldown down once per round, never below zero.
	/// </summary>
	public virtual void StartRound()
	{
		if (mAbilityCooldown > 0)
		{
            mAbilityCooldown = mAbilityCooldown - 1;
			this.portraitObject.UpdateAbilityTurnCounter();
		}
	}

	/// <summary>
	/// Player characters become Ready at once. AI characters go through AIDelay, which readies
	/// their projectile and counts down MIN_AI_TURN_DELAY. weapon must be set for the pull-out
	/// animation call.
	/// </summary>
	public virtual void StartTurn()
	{
		if (IsPlayerControlled())
		{
			SetCharacterState(CharacterState.Ready);
		}
		else
		{
			SetCharacterState(CharacterState.AIDelay);
		}

		Singleton<BattleHudController>.Instance.OnTurnStart(this);

        // Kick off play pull out weapon animation
        CrewAnimController.GetInstance().PlayPulloutAnim(this.anim, this.weapon.shootReadySound);
	}
	
	/// <summary>
	/// Each effect loses one turn. Those reaching exactly zero are removed, except nullify effects,
	/// which stay until IsInvulnerable is set false.
	/// </summary>
	public virtual void EndTurn()
	{
		Singleton<BattleHudController>.Instance.OnTurnEnd();

		// The index advances only when nothing was removed, because RemoveAt shifts the next
		// effect into slot i.
		for (int i = 0; i < AbilitiesInEffect.Count; )
		{
			AbilityEffect effect = AbilitiesInEffect[i];
			effect.mCurrentDuration--;
			if (effect.mCurrentDuration == 0 && !effect.mAbility.NullifyNextAttack)
			{
				AbilitiesInEffect.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}

		if(this.portraitObject)
		{
			this.portraitObject.OnTurnEnd();
		}
	}

	public override void Update()
	{
		base.Update();
		
		// The countdown is started in SetCharacterState(AIDelay). Entering Ready from here spawns
		// no projectile for the AI, since AIDelay already made one.
		if (state == CharacterState.AIDelay)
		{
			mAITurnDelayTimer -= Time.deltaTime;
			if (mAITurnDelayTimer <= 0.0f)
			{
				SetCharacterState(CharacterState.Ready);				
			}
		}
		
		switch (state)
		{
		// Keeps the held projectile attached to the character while aiming and during the launch
		// frame.
		case CharacterState.AIDelay:
		case CharacterState.Ready:
		case CharacterState.Launching:
			UpdateHeldProjectilePosition();
			break;
		case CharacterState.Launched:
			if (inTutorial)
			{
			}
			else
			{
				float curTime = Time.time;

				// The turn ends when every tracked projectile reports done, or when
				// MAX_PROJECTILE_LIFETIME seconds have passed since launchTime.
				if (AreAllLaunchedProjectilesDone() || (curTime - launchTime > MAX_PROJECTILE_LIFETIME))
				{
					Singleton<SeldeTor>.Instance.NextTurn();
					SetCharacterState(CharacterState.WaitingForTurn);
				}
				// Put in a safety net in case the game gets stuck on other things
				else if (Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.Ready)
				{
					SeldeTorCamera cameraController = Singleton<SeldeTorCamera>.Instance;
					if (cameraController != null)
					{
						// show entities if still alive
						if (launchedProjectileInstances.Count > 0)
						{
							// The array holds this shot's projectiles first, then every opponent
							// slot, with null kept for missing ones.
							int totalSize = (launchedProjectileInstances.Count);
							
							SeldeTorCharacter[] entities = IsPlayerControlled() ? Singleton<SeldeTor>.Instance.EnemyCharacters : Singleton<SeldeTor>.Instance.PlayerCharacters;
					
							if (entities != null)
							{
								totalSize += entities.Length;
							}
							
							GameObject[] cameraObjects = new GameObject[totalSize];
							
							int objectIndex = 0;
							
							for (; objectIndex < launchedProjectileInstances.Count; ++objectIndex)
							{
								cameraObjects[objectIndex] = (launchedProjectileInstances[objectIndex] != null) ? launchedProjectileInstances[objectIndex].gameObject : null;
							}
							
							if (entities != null)
							{
								foreach (SeldeTorCharacter character in entities)
								{
									cameraObjects[objectIndex] = (character == null) ? null : character.gameObject;
									++objectIndex;
								}
							}
							
							// do not show character score balloons in case of tutorial
							if (!inTutorial)
							{
								cameraController.ShowObjects(cameraObjects, false, false, false, true, null, 0f, 1f);
							}
						}
					}
				}
			}

			break;
		}

		// Falling needs a downward speed of at least FALL_VEL held for FALL_START_TIMER seconds.
		// The first such frame stores the time, and a frame 0.25 s or more later plays the fall
		// animation; any slower frame resets the timer.
		if (this.crewAnimCtrlr != null && currentHP > 0 && this.rigidbody2D != null)
		{
			float FALL_VEL = 1.0f;
			float FALL_START_TIMER = 0.25f;
			if (this.rigidbody2D.velocity.y <= -FALL_VEL)
			{
				if (!falling)
				{
					if (fallStartTime == 0)
					{
						fallStartTime = Time.time;
					}
					else if (Time.time - fallStartTime >= FALL_START_TIMER)
					{
						falling = true;
						fallStartTime = 0;
						this.crewAnimCtrlr.PlayFallAnim(this.anim);
					}
				}
			}
			else
			{
				fallStartTime = 0;
				if (falling)
				{
					// The land animation waits until the animator has reached the Fall state, so
					// falling stays true until a later frame finds that state.
					if (this.anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Fall"))
					{
						falling = false;
						this.crewAnimCtrlr.PlayLandAnim(this.anim);
						this.anim.SetBool("Fall",false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Touching water strips every next-attack nullification before the base water handling runs.
	/// </summary>
	public override void OnEnterWater(SeldeTorWater water)
	{
		if (this.IsInvulnerable)
		{
			this.IsInvulnerable = false;
		}

		base.OnEnterWater(water);
	}

	/// <summary>
	/// Stores the new state and runs its entry actions; Launching chains straight into Launched
	/// within the same call.
	/// </summary>
	protected void SetCharacterState(CharacterState s)
	{
		// prevent anything if in tutorial mode
		if (inTutorial &&
			s != CharacterState.Ready &&
		    s != CharacterState.Launching &&
			s != CharacterState.Launched)
		{
			return;
		}

		state = s;
		switch (state)
		{
		case CharacterState.None:
            break;
		
		case CharacterState.WaitingForTurn:
			if (IsPlayerControlled() && touchControl != null)
			{
				touchControl.gameObject.SetActive(false);
			}

			break;
			
		// Starts the AI countdown and readies the projectile that Update then positions.
		case CharacterState.AIDelay:
			mAITurnDelayTimer = MIN_AI_TURN_DELAY;
            ReadyProjectile();
			break;
			
		case CharacterState.Ready:
			// AI characters entering Ready get no new projectile here; theirs was made on entering
			// AIDelay.
			if (IsPlayerControlled())
			{
                ReadyProjectile();

				if (touchControl != null)
				{
					touchControl.gameObject.SetActive(true);
				}
			}
			
			break;
			
		case CharacterState.Launching:
			
			// Play pull-up/shoot anim.
			if (true)
			{
				PlayShootAnim();

                // Player shots are registered with the game and their trajectory previews cleared
                // before the physics launch.
                if (heldProjectileInstance != null)
                {
                    heldProjectileInstance.gameObject.SetActive(true);
					if (IsPlayerControlled())
					{
						SLOTGame.EnableColliders(heldProjectileInstance.gameObject, true, 1 << LayerMask.NameToLayer("GUI3D"));
						touchControl.gameObject.SetActive(false);

						Singleton<SeldeTor>.Instance.AddLaunchedProjectile(heldProjectileInstance);
						Singleton<SeldeTor>.Instance.ClearTrajectoriesForCharacter(this);
					}

					Vector2 initialVelocity = launchDirection;

                    // Launch at least one projectile.
                    heldProjectileInstance.weapon = weapon;
					heldProjectileInstance.character = this;
					heldProjectileInstance.Launch(initialVelocity);

					Vector2 launchVel = Vector2.zero;
					// Spin sign follows facing: a right vector pointing to +x adds negative
					// (clockwise) spin, one pointing to -x adds positive spin, and an exactly
					// vertical right vector adds none.
					float desiredAngularVelocity = LORNETIARandom.GetValue(weapon.minAngularVelocity, weapon.maxAngularVelocity);
					if (heldProjectileInstance.gameObject.rigidbody2D != null)
					{
						float xDir = transform.right.x;
						heldProjectileInstance.gameObject.rigidbody2D.angularVelocity += desiredAngularVelocity * (xDir > 0 ? -1 : (xDir < 0 ? 1 : 0));
						launchVel = heldProjectileInstance.gameObject.rigidbody2D.velocity;
					}

					// The previous shot's list is dropped here, so AreAllLaunchedProjectilesDone
					// only sees this launch.
					this.launchedProjectileInstances.Clear();
					this.AddLaunchedProjectileInstance(heldProjectileInstance);

					this.SetTrailFXActive(heldProjectileInstance.gameObject, true);

					this.launchVelocity = launchVel;

					// Launch (weapon.projectileCount - 1) more variations
					List<SeldeTorProjectile> allLaunchedProjects = new List<SeldeTorProjectile>();
					allLaunchedProjects.Add(heldProjectileInstance);
					float launchAng = 0f;
					int cnt = 1;
					// Index 0 is the primary, already fired. Each later index adds
					// launchAngleOffset again, and since cnt stays 1, the copy at index i is
					// rotated by i times the offset. With an offset of 10 and projectileCount 3,
					// the copies fly at 10 and 20 degrees about z from launchVel.
					for (int i = 0; i < weapon.projectileCount; ++i)
					{
						// offset angle
						if (i > 0)
						{
							launchAng += weapon.launchAngleOffset;				
						}

						if (i == 0)
						{
							continue;
						}

						Vector3 pos = heldProjectileInstance.transform.position;
						Vector3 vel = launchVel;
						Quaternion rot = heldProjectileInstance.transform.rotation;

						if (launchAng != 0f)
						{
							// offset bomb angle
							Quaternion rotAng = Quaternion.Euler(0.0f, 0.0f, cnt * launchAng);
							vel = rotAng * vel;
						}
						
						// Copies clone the primary's GameObject. heldProjectileInstance is
						// reassigned to each copy, so it ends on the last one before being cleared
						// below.
						GameObject newProjObj = SLOTGame.InstantiateFX(heldProjectileInstance.gameObject, pos, rot) as GameObject;
						
						if (newProjObj != null)
						{
							newProjObj.transform.position = heldProjectileInstance.transform.position;
							newProjObj.transform.rotation = heldProjectileInstance.transform.rotation;
							
							if (newProjObj.rigidbody2D != null && heldProjectileInstance.rigidbody2D != null)
							{
								newProjObj.rigidbody2D.velocity = vel;

								float xDir = transform.right.x;
								desiredAngularVelocity = LORNETIARandom.GetValue(weapon.minAngularVelocity, weapon.maxAngularVelocity);
								newProjObj.rigidbody2D.angularVelocity += desiredAngularVelocity * (xDir > 0 ? -1 : (xDir < 0 ? 1 : 0));
							}
							
							SeldeTorProjectile newProjInstance = newProjObj.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;
							
							if (newProjInstance != null)
							{
								newProjInstance.character = this;
								newProjInstance.weapon = this.weapon;
								newProjInstance.SetupWeaponPhysics(weapon.WeaponPhysics);
                                newProjInstance.Launched = true;
							}
							
							newProjObj.SetActive(true);
							
							heldProjectileInstance = newProjObj.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;
							allLaunchedProjects.Add(heldProjectileInstance);
							if (IsPlayerControlled())
							{
								SLOTGame.EnableColliders(heldProjectileInstance.gameObject, true, 1 << LayerMask.NameToLayer("GUI3D"));
								Singleton<SeldeTor>.Instance.AddLaunchedProjectile(heldProjectileInstance);
							}
							this.AddLaunchedProjectileInstance(heldProjectileInstance);
						}
					}

                    // Trims old projectile objects now that the shot may have added several.
                    EnforceMaxProjectiles();

					SeldeTorCamera cameraController = Singleton<SeldeTorCamera>.Instance;
					if (cameraController != null)
					{
						// show entities
						if (this.launchedProjectileInstances.Count > 0)
						{
							SeldeTorCharacter[] entities = IsPlayerControlled() ? Singleton<SeldeTor>.Instance.EnemyCharacters : Singleton<SeldeTor>.Instance.PlayerCharacters;

							if (entities != null)
							{
								// Opponents fill the first slots, then non-null projectiles; a
								// null projectile leaves a slot at the end empty.
								GameObject[] cameraObjects = new GameObject[entities.Length + allLaunchedProjects.Count];
						
								// Now Add owner of the Projectile(s) to the camera ("entities")
								int j = 0;
						
								// add opponent characters
								for (; j < entities.Length; ++j)
								{
									if (entities[j] != null)
									{
										cameraObjects[j] = entities[j].gameObject;
									}
								}

								// add player's launched object(s)
								foreach (SeldeTorProjectile obj in allLaunchedProjects)
								{
									if (obj != null)
									{
										cameraObjects[j] = obj.gameObject;
										++j;
									}
								}

								// do not show character score balloons in case of tutorial
								if (!inTutorial)
								{
									cameraController.ShowObjects(cameraObjects, false, false, false, false, null, 0f, 1f);
								}
							}
						}
					}
					
					// Cleared so ReadyProjectile spawns a fresh instance next turn instead of
					// reusing one that is in flight.
					heldProjectileInstance = null;
                }
                // Set even when there was no held projectile, so the Launched timeout still
                // applies.
                launchTime = Time.time;

                SetCharacterState(CharacterState.Launched);
            }
			
			break;
		}
	}

	/// <summary>
	/// Clears the game's launched list and spawns a held projectile if none exists. It then resets
	/// that projectile to an inert, hidden state at the launch point: physics off, colliders off,
	/// and inactive until Launching shows it.
	/// </summary>
	protected virtual void ReadyProjectile()
	{
        Singleton<SeldeTor>.Instance.ClearLaunchedProjectiles();

        if (projectile != null)
        {
			if (heldProjectileInstance == null)
			{
				// Spawn launched projectile instance.
				GameObject projectileObj = SLOTGame.InstantiateFX(projectile.gameObject) as GameObject;
				if (projectileObj != null)
				{
					bool facesDirectionOfTravel = false;

					SeldeTorProjectile projectileInstance = projectileObj.
						GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;

					if (projectileInstance != null)
					{
						projectileInstance.IsPrimaryProjectile = true;
						projectileInstance.character = this;
						projectileInstance.weapon = this.weapon;
						projectileInstance.SetupWeaponPhysics(this.weapon.WeaponPhysics);
						facesDirectionOfTravel = projectileInstance.faceDirectionOfTravel;
					}

					projectileObj.transform.rotation = Quaternion.identity;
					// AI projectiles are mirrored on x, unless the projectile turns to face its
					// direction of travel itself.
					if (!IsPlayerControlled() && !facesDirectionOfTravel)
					{
						projectileObj.transform.localScale = new Vector3(-projectileObj.transform.localScale.x,
						                                                 projectileObj.transform.localScale.y,
						                                                 projectileObj.transform.localScale.z);
					}
	
					projectileObj.SetActive(true);

					heldProjectileInstance = projectileObj.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;

	                // Tracked for the instance cap like launched ones.
	                projectileInstances.Add(projectileObj);
	                EnforceMaxProjectiles();
				}
			}

			if (heldProjectileInstance != null)
			{
				heldProjectileInstance.Init();
				heldProjectileInstance.Reset();
				heldProjectileInstance.EnablePhysics(false);
				SLOTGame.EnableColliders(heldProjectileInstance.gameObject, false, 1 << LayerMask.NameToLayer("GUI3D"));
				UpdateHeldProjectilePosition();
				heldProjectileInstance.gameObject.SetActive(false);
			}
        }
    }

    private void UpdateHeldProjectilePosition()
    {
            if (heldProjectileInstance != null)
            {
                heldProjectileInstance.transform.position = GetProjectileHeldPosition();
                if (showApparentLaunchDirection)
                {
                    // Subtracting the aim vector draws the projectile back, opposite the aim.
                    heldProjectileInstance.transform.position -= apparentLaunchDirection;
                }
            }
    }

    /// <summary>
    /// Acts only in Ready; otherwise it clears the aim preview and returns false. The z of
    /// initialVelocity is dropped when stored.
    /// </summary>
    public bool LaunchProjectile(Vector3 initialVelocity)
    {
            if (state == CharacterState.Ready)
            {
                launchDirection = initialVelocity;
                SetCharacterState(CharacterState.Launching);
                return true;
            }
            else
            {
                SetApparentLaunchDirection(Vector2.zero);
                ShowApparentLaunchDirection(false);
                return false;
            }
    }

    /// <summary>
    /// A pull shorter than MIN_PROJECTILE_LAUNCH_RADIUS gives zero, and longer pulls fire opposite
    /// the pull. A 4.5-unit pull gives (4.5 - 3) / 3 = 0.5 of weapon.launchVelocity, so 10 for a
    /// weapon speed of 20, and 6 units or more gives the full speed. Without a weapon, a speed of 1
    /// is used.
    /// </summary>
    protected Vector2 CalculateLaunchVelocity(Vector3 slingshotVector)
    {
        if (slingshotVector.sqrMagnitude >= MIN_PROJECTILE_LAUNCH_RADIUS * MIN_PROJECTILE_LAUNCH_RADIUS)
        {
            // Remap force to be a [0, 1] ratio between min and max distances.
            float force = (slingshotVector.magnitude - MIN_PROJECTILE_LAUNCH_RADIUS) / MIN_PROJECTILE_LAUNCH_RADIUS;

            // Clamp max launch distance.
            if (force > 1)
            {
                force = 1;
            }

            slingshotVector = -slingshotVector.normalized * force * (weapon != null ? weapon.launchVelocity : 1.0f);
        }
        else
        {
            slingshotVector = Vector3.zero;
        }

        return slingshotVector;
    }

    /// <summary>
    /// Updates the preview only while Ready; a projectile that faces its direction of travel is
    /// also turned to match.
    /// </summary>
    public void SetApparentLaunchDirection(Vector3 initialVelocity)
    {
            if (state == CharacterState.Ready)
            {
                apparentLaunchDirection = initialVelocity;
                if (heldProjectileInstance != null)
                {
                    if (heldProjectileInstance.faceDirectionOfTravel)
                    {
                       heldProjectileInstance.FaceDirection(initialVelocity);
                    }
                }
            }
    }

	/// <summary>
	/// Maps 2D x and y onto the main camera's right and up axes; with no main camera the result is
	/// zero.
	/// </summary>
	private Vector3 ConvertTo3DVector(Vector2 v)
	{
		Vector3 newVec = Vector3.zero;
		
		Camera currentCamera = Camera.main;
		if (currentCamera != null)
		{
			newVec = (currentCamera.transform.right * v.x) + (currentCamera.transform.up * v.y);
		}
		
		return newVec;
	}

	/// <summary>
	/// projectileOffset is local to the character, so the held point follows its position, rotation
	/// and scale.
	/// </summary>
	public Vector3 GetProjectileHeldPosition()
	{
		return transform.TransformPoint(projectileOffset);
	}
	
    /// <summary>
    /// On death, a Ready character fires with zero velocity so the turn can end, and is then
    /// removed from turn order.
    /// </summary>
    protected override void OnHPZero()
    {
		base.OnHPZero();
        LaunchProjectile(Vector3.zero);
        Singleton<SeldeTor>.Instance.RemoveFromTurnOrder(this);

		this.HideTrajectory();

        // Tutorial - hide weapon info for current projectile
        if (null == Singleton<APWeaponInstructionController>.Instance.mCurrentPirate) {
            return;
        }
        // Hides the weapon instruction only when the tutorial's current pirate has this
        // character's DeNAID and this character is player controlled.
        if (Singleton<APWeaponInstructionController>.Instance.mCurrentPirate.pirateData.Data.DeNAID == this.pirateData.Data.DeNAID 
			&& this.IsPlayerControlled()) {
			Singleton<BattleHudController>.Instance.WeaponTutorialHideTween.SendClick();
        }
    }

	/// <summary>
	/// Order matters: invulnerability absorbs the hit and only sets TookDamage, then the god-mode
	/// debug flags zero damage for each side, and only after that does the base class apply damage.
	/// </summary>
	public override int ApplyDamage(int damage, SeldeTorWeapon weapon,  bool updateModel = true, bool isCharacter = true)
	{
		if (this.IsInvulnerable)
		{
			this.TookDamage = true;
			return 0;
		}

		if (IsPlayerControlled())
		{
	        if (DebugFlagsScript.GetInstance()._Battle_GodMode)
	        {
               return 0;
			}
        }
        else
        {
	        if (DebugFlagsScript.GetInstance()._Battle_EnemyGodMode)
	        {
               return 0;
			}
        }
		/// if tutorial do not break parts
		if (inTutorial)
		{
			// Tutorial hits skip the base model update and keep the character at 1 HP or more,
			// then update the model separately if asked.
			damage = base.ApplyDamage(damage, weapon, false, true);
			if (currentHP <= 0) currentHP = 1;
			if (updateModel) UpdateModel(weapon);
		}
		else
		{
			damage = base.ApplyDamage(damage, weapon, updateModel, true);
		}
		
		// The HUD number and the damage animation appear only when some damage got through.
		if (damage > 0)
		{
			UpdateHPBar(true);

			if(!inTutorial)
			{
				Singleton<BattleHudController>.Instance.ShowPirateDamage(damage, this);
			}
		}

		return damage;
	}

	public override void HealDamage(int healing)
	{
		base.HealDamage(healing);

		UpdateHPBar(false);
	}

	/// <summary>
	/// Health ratio for the portrait; currentHP 30 of maxHP 120 shows 0.25.
	/// </summary>
	protected void UpdateHPBar(bool playDamageAnimation)
	{		
		if(this.portraitObject)
		{
			this.portraitObject.SetHealth((float)currentHP / (float)maxHP, playDamageAnimation);
		}
	}
	
	public void ShowApparentLaunchDirection(bool show)
	{
		this.showApparentLaunchDirection = show;
	}

	/// <summary>
	/// Destroyed objects stay in projectileInstances as Unity nulls until EnforceMaxProjectiles or
	/// OnProjectileDestroyed removes them; only the current-shot list is emptied here.
	/// </summary>
	private void ClearProjectileInstances()
	{
		foreach (GameObject instance in projectileInstances)
		{
			if (instance != null)
            	Destroy(instance);
		}
		launchedProjectileInstances.Clear();
	}

	public virtual void OnProjectileCollision(SeldeTorProjectile projectile) {}

	/// <summary>
	/// projectileInstances keeps one entry per GameObject, but launchedProjectileInstances adds the
	/// projectile on every call. The tutorial flag is passed on to the projectile.
	/// </summary>
	public void AddLaunchedProjectileInstance(SeldeTorProjectile p)
	{
		if (p != null)
		{
			// Reference might be inefficient, but we should have the ability to move
			// the projectiles from one list to the other later if something happens
			// to them without having to perform a "remove" on at least the new list.
			if (!projectileInstances.Contains(p.gameObject))
			{
				projectileInstances.Add(p.gameObject);
			}
			launchedProjectileInstances.Add(p);

			// tutorial
			if (inTutorial &&
			    Singleton<APWeaponInstructionController>.Instance != null)
			{
				Singleton<APWeaponInstructionController>.Instance.AddLaunchedProjectileInstance(p);
			}
			p.InTutorial = inTutorial;
		}
	}
	
	public void PlayShootReadyAnim()
	{
		if (anim != null && crewAnimCtrlr != null)
		{
			AudioClip sound = (weapon != null) ? weapon.shootReadySound : null;
			crewAnimCtrlr.PlayShootReadyAnim(anim, sound);
		}
	}
	
	/// <summary>
	/// Drives the animator's Aiming float; anim must be set, since there is no null check.
	/// </summary>
	public void UpdateAimAngleOnCharacter(float f)
	{
		this.anim.SetFloat("Aiming", f);
	}

	public void PlayAimingAnim()
	{
		if (anim != null && crewAnimCtrlr != null)
		{
			AudioClip sound = (weapon != null) ? weapon.shootReadySound : null;
			crewAnimCtrlr.PlayAnimingAnim(anim, sound);
		}
	}

    /// <summary>
    /// The SeldeTorFXOnCollision lookup is used directly, so the character needs that component
    /// whenever anim and crewAnimCtrlr are set.
    /// </summary>
    public void PlayShootAnim()
    {
        if (anim != null && crewAnimCtrlr != null)
        {
            var shootSfx = weapon != null ? weapon.shootSound : null;
            var shootFx = weapon != null ? weapon.shootFX : null;
            var grunt = GetComponent<SeldeTorFXOnCollision>().gruntSound;
            crewAnimCtrlr.PlayShootAnim(anim, shootSfx, shootFx, grunt, weapon, launchDirection);
        }
    }

	/// <summary>
	/// Turns the projectile's FXtoDestroy object on or off, if it has one.
	/// </summary>
	private void SetTrailFXActive(GameObject projectileObj, bool enable)
	{
		SeldeTorFXOnCollision fxOnCollide = projectileObj.GetComponent<SeldeTorFXOnCollision>();
		if ((fxOnCollide != null) && (fxOnCollide.FXtoDestroy != null))
		{
			fxOnCollide.FXtoDestroy.SetActive(enable);
		}	
	}

    /// <summary>
    /// A zero vector has no angle and is rejected; any other is converted to degrees for the angle
    /// overload.
    /// </summary>
    public bool IsValidLaunchAngle(Vector3 dir)
    {
        if (dir.x == 0 && dir.y == 0)
        {
            return false;
        }
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        return IsValidLaunchAngle(angle);
    }

    /// <summary>
    /// With no weapon physics, every angle is invalid; a negative LaunchAngle or LaunchAngleRange
    /// means there is no limit. Otherwise the allowed arc is centred on LaunchAngle, so LaunchAngle
    /// 45 with range 90 allows 0 to 90 degrees.
    /// </summary>
    public bool IsValidLaunchAngle(float angle)
    {
        if (null == weapon || null == weapon.WeaponPhysics)
        {
            return false;
        }
        WeaponPhysicsData physics = weapon.WeaponPhysics;
        if (physics.LaunchAngle < 0 || physics.LaunchAngleRange < 0)
        {
            return true;
        }
        float halfAngle = physics.LaunchAngleRange * 0.5f;
        float remainAngle = physics.LaunchAngleRange - halfAngle;
        float minAngle = physics.LaunchAngle - halfAngle;
        float maxAngle = physics.LaunchAngle + remainAngle;
        return IsAngleBetween(angle, minAngle, maxAngle);
    }

    /// <summary>
    /// All three angles are wrapped into [0, 360) and the bounds are inclusive. When min exceeds
    /// max, the arc crosses 0: with min 300 and max 60, 10 is inside and 200 is not.
    /// </summary>
    public static bool IsAngleBetween(float angle, float minAngle, float maxAngle)
    {
        while (angle < 0) angle += 360;
        while (angle >= 360) angle -= 360;
        while (minAngle < 0) minAngle += 360;
        while (minAngle >= 360) minAngle -= 360;
        while (maxAngle < 0) maxAngle += 360;
        while (maxAngle >= 360) maxAngle -= 360;

        if (minAngle <= maxAngle)
        {
            return (angle >= minAngle) && (angle <= maxAngle);
        }
        return (angle <= maxAngle) || (angle >= minAngle);
    }

    /// <summary>
    /// Outside the arc, the direction snaps to an edge and keeps its length. The split point is
    /// LaunchAngle + 180: angles from there counterclockwise to minAngle snap to minAngle, and the
    /// rest to maxAngle. With LaunchAngle 45 and range 90, 300 degrees snaps to 0 and 150 snaps to
    /// 90. Zero vectors, negative settings and ranges of 360 or more leave dir unchanged.
    /// </summary>
    public Vector3 ConstrainLaunchAngle(Vector3 dir)
    {
        if (weapon != null && weapon.WeaponPhysics != null)
        {
            WeaponPhysicsData physics = weapon.WeaponPhysics;
            if (physics.LaunchAngle >= 0 && physics.LaunchAngleRange >= 0 && physics.LaunchAngleRange < 360.0f)
            {
                if (dir.x != 0 || dir.y != 0)
                {
                    float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

                    float halfAngleRange = physics.LaunchAngleRange * 0.5f;
                    float remainAngle = physics.LaunchAngleRange - halfAngleRange;
                    float minAngle = physics.LaunchAngle - halfAngleRange;
                    float maxAngle = physics.LaunchAngle + remainAngle;

                    float backwardAngle = physics.LaunchAngle + 180.0f;

                    while (angle < 0) angle += 360;
                    while (angle >= 360) angle -= 360;
                    while (minAngle < 0) minAngle += 360;
                    while (minAngle >= 360) minAngle -= 360;
                    while (maxAngle < 0) maxAngle += 360;
                    while (maxAngle >= 360) maxAngle -= 360;
                    while (backwardAngle < 0) backwardAngle += 360;
                    while (backwardAngle >= 360) backwardAngle -= 360;

                    if (!IsAngleBetween(angle, minAngle, maxAngle))
                    {
                        if (IsAngleBetween(angle, backwardAngle, minAngle))
                        {
                            dir = dir.magnitude * (new Vector3(Mathf.Cos(minAngle * Mathf.Deg2Rad), Mathf.Sin(minAngle * Mathf.Deg2Rad), 0.0f));
                        }
                        else
                        {
                            dir = dir.magnitude * (new Vector3(Mathf.Cos(maxAngle * Mathf.Deg2Rad), Mathf.Sin(maxAngle * Mathf.Deg2Rad), 0.0f));
                        }
                    }
                }
            }
        }
        return dir;
    }

    /// <summary>
    /// Spawns from the character's own template, or returns null without one.
    /// </summary>
    public GameObject SpawnProjectile(Vector3 position, Quaternion rotation)
    {
        if (projectile != null)
        {
            return SpawnProjectile(projectile.gameObject, position, rotation);
        }
        return null;
    }

    /// <summary>
    /// Loads the prefab by name through SLOTResourceManager; a null or empty name gives null.
    /// </summary>
    public GameObject SpawnProjectile(string projectilePrefabName, Vector3 position, Quaternion rotation)
    {
        if (!String.IsNullOrEmpty(projectilePrefabName))
        {
            return SpawnProjectile(SLOTResourceManager.GetInstance().LoadResource(projectilePrefabName) as GameObject, position, rotation);
        }
        return null;
    }

    /// <summary>
    /// Spawned projectiles join this shot's list and, for players, the game's launched list. The
    /// layer is PlayerObstacle, PlayerProjectile, EnemyObstacle or EnemyProjectile, chosen by owner
    /// and destroyProjectilesOnCollision. Objects without a SeldeTorProjectile get a projectile
    /// layer but are not tracked.
    /// </summary>
    public GameObject SpawnProjectile(GameObject projectilePrefab, Vector3 position, Quaternion rotation)
    {
        GameObject projectileObj = null;
        if (projectilePrefab != null)
        {
            // Spawn launched projectile instance.
            projectileObj = SLOTGame.InstantiateFX(projectilePrefab, position, rotation) as GameObject;
            if (projectileObj != null)
            {
                projectileObj.SetActive(true);
                bool destroyProjectilesOnCollision = false;

                SeldeTorProjectile projectileInstance =
                    projectileObj.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;

                if (projectileInstance != null)
                {
                    projectileInstance.character = this;
                    projectileInstance.weapon = this.weapon;
                    projectileInstance.SetupWeaponPhysics(projectileInstance.weapon.WeaponPhysics);
					if (IsPlayerControlled())
					{
						SLOTGame.EnableColliders(projectileInstance.gameObject, true, 1 << LayerMask.NameToLayer("GUI3D"));
						Singleton<SeldeTor>.Instance.AddLaunchedProjectile(projectileInstance);
					}
                    AddLaunchedProjectileInstance(projectileInstance);
					destroyProjectilesOnCollision = projectileInstance.destroyProjectilesOnCollision;
                }

                SLOTGame.SetLayerRecursive(projectileObj,
                    LayerMask.NameToLayer(IsPlayerControlled() ? (destroyProjectilesOnCollision ? "PlayerObstacle" : "PlayerProjectile") : (destroyProjectilesOnCollision ? "EnemyObstacle" : "EnemyProjectile")));
            }
        }

        return projectileObj;
    }

    /// <summary>
    /// Null, inactive and done projectiles are ignored, so an empty list counts as done.
    /// </summary>
    public bool AreAllLaunchedProjectilesDone()
    {
        foreach (SeldeTorProjectile p in launchedProjectileInstances)
        {
            if (p != null && !p.IsDone() && p.gameObject.activeSelf)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// angle is in radians. The horizontal distance is forced negative and the result's x is -v
    /// cos(angle), so the shot travels toward -x whichever side the target is on. The speed is v =
    /// sqrt(g dx^2 / (2 (|dx| tan - dy))) / cos, with g taken from Physics2D.gravity.y.
    /// </summary>
    public static Vector2 CalculateVelocityGivenAngle(Vector2 origin, Vector2 target, float angle)
    {
        float dist_x = -Mathf.Abs(target.x - origin.x);
        float dist_x2 = dist_x * dist_x;
        float grav = Physics2D.gravity.y;
        float dist_y = target.y - origin.y;
        float tan = Mathf.Tan(angle);
        float cos = Mathf.Cos(angle);
        float cos2 = cos * cos;
        float num = -grav * dist_x2;
        float den = 2 * (-dist_y - dist_x * tan);
        float v = Mathf.Sqrt(num / den) / cos;

        Vector2 result = new Vector2(-v * Mathf.Cos(angle), v * Mathf.Sin(angle));
        return result;
    }

    /// <summary>
    /// Returns the two launch angles, in radians from Atan, that reach target at the given speed
    /// under Physics2D gravity, one for each sign of the square root.
    /// </summary>
    public static AttackAngles CalculateAnglesGivenVelocity(Vector2 origin, Vector2 target, float velocity)
    {
        AttackAngles angles;
        angles = new AttackAngles();

        float v = velocity;
        float v2 = v * v;
        float v4 = v2 * v2;
        float grav = Physics2D.gravity.y;
        float grav2 = grav * grav;
        float dist_x = target.x - origin.x;
        float dist_x2 = dist_x * dist_x;
        float dist_y = target.y - origin.y;

        angles.minAngle = Mathf.Atan((v2 - Mathf.Sqrt(v4 - grav2 * dist_x2 + 2 * grav * dist_y * v2)) / (grav * dist_x));
        angles.maxAngle = Mathf.Atan((v2 + Mathf.Sqrt(v4 - grav2 * dist_x2 + 2 * grav * dist_y * v2)) / (grav * dist_x));

        return angles;
    }

    /// <summary>
    /// Solves origin + v t + 0.5 g t^2 = target for v. From (0,0) to (10,0) in 2 s with gravity (0,
    /// -9.81): v = ((10,0) + (0,19.62)) / 2 = (5, 9.81). A time of zero or less gives zero.
    /// </summary>
    public static Vector2 CalculateVelocity(Vector2 origin, Vector2 target, float time)
    {
        Vector2 veloc = Vector2.zero;

        if (time > 0f)
        {
            // Estimate divisor, resulting velocity.
            veloc = (target - 0.5f * Physics2D.gravity * time * time - origin) / time;
        }

        return veloc;
    }

    /// <summary>
    /// Steps the flight time by 0.017 s until the required velocity is no faster than the weapon's
    /// launch speed; short times need large speeds, so the first time that fits is kept. Past
    /// MAX_PROJECTILE_LIFETIME, it instead aims for a random flight of 2 to 4 seconds, scaled to
    /// the launch speed.
    /// </summary>
    public Vector2 CalculateVelocity(Vector2 origin, Vector2 target)
    {
        float time = 0;
        Vector2 veloc = Vector2.zero;

        float launchVelocity = weapon != null ? weapon.launchVelocity : 1.0f;

        do
        {
            // Fixed framerate simulation time step.
            time += 0.017f;

            // Grab current iteration's velocity.
            veloc = CalculateVelocity(origin, target, time);

            // If our time estimate is off screen stop, because any estimate after this will be migher.
            if (time > MAX_PROJECTILE_LIFETIME)
            {
                veloc = CalculateVelocity(origin, target, UnityEngine.Random.Range(2.0f, 4.0f));
                veloc = veloc.normalized * launchVelocity;
                return veloc;
            }

            // Continue estimating projectile time until we find an imperfect match of our
            // launch velocity ratio.  We can't just use a perfect match because we have
            // to account for the estimation error gathered during the "step" simulation
            // which iterates over axes until our "root" matches some form of
            // Ax^2 + Bx + C = 0, where x is our step.
            // This means that earlier in the step simulation with a higher time estimate than our
            // matching root this square yields a smaller force.

        } while (veloc.sqrMagnitude > (launchVelocity * launchVelocity));

        // Calculate new velocity with the final result.
        veloc = CalculateVelocity(origin, target, time);

        return veloc;
    }

	/// <summary>
	/// Forces Ready first so the launch goes through whatever the current state.
	/// </summary>
	public void LaunchProjectileForTutorial(Vector3 initialVelocity)
	{
		SetCharacterState(CharacterState.Ready);
        LaunchProjectile(initialVelocity);
	}

	public void SetupForTutorial()
	{
		SetCharacterState(CharacterState.Ready);
	}

    /// <summary>
    /// Tutorial characters are never treated as out of bounds.
    /// </summary>
    protected override bool CheckForOutOfBounds()
    {
        if (!inTutorial)
        {
            return base.CheckForOutOfBounds();
        }
        return false;
    }

    /// <summary>
    /// Skipped when the component is disabled, when there is no SeldeTor instance, or in the level
    /// named AngryPirates.
    /// </summary>
    public void HideTrajectory()
    {
        if (this.enabled)
        {
            if (Singleton<SeldeTor>.Instance != null)
            {
                string LevelName = Application.loadedLevelName;
                if (LevelName != "AngryPirates")
                {
                    Singleton<SeldeTor>.Instance.ShowTrajectoriesForCharacter(this, false);
                }
            }
        }
    }

    /// <summary>
    /// Drops the destroyed projectile from both lists before the base handling, so the cap and the
    /// completion checks stop counting it.
    /// </summary>
    public override void OnProjectileDestroyed(SeldeTorProjectile p)
    {
		if (p != null)
		{
			if (this.projectileInstances != null)
			{
				this.projectileInstances.Remove(p.gameObject);
			}

            if (this.launchedProjectileInstances != null)
            {
                this.launchedProjectileInstances.Remove(p);
            }
		}

        base.OnProjectileDestroyed(p);
    }

    /// <summary>
    /// weapon must be set. Entries are removed from the front, oldest first, until the count is
    /// within MAX_PROJECTILE_INSTANCES times projectileCount, and each live one gets a smoke effect
    /// and is destroyed. The held projectile is stepped over and kept, and the loop also stops when
    /// the index reaches the end.
    /// </summary>
    private void EnforceMaxProjectiles()
    {
        // Remove destroyed projectiles.
        for (int i = (projectileInstances.Count - 1); i >= 0; --i)
        {
            if (projectileInstances[i] == null)
            {
                projectileInstances.RemoveAt(i);
            }
        }

        // Destroy projectiles (not counting the one held in launch position)
        // until we reach the projectile instance limit.
        int instanceIndex = 0;
        while ((projectileInstances.Count > (MAX_PROJECTILE_INSTANCES * weapon.projectileCount)) &&
            (instanceIndex < projectileInstances.Count))
        {
            GameObject projectileObj = projectileInstances[instanceIndex];
            if (projectileObj != null)
            {
                if (heldProjectileInstance != null &&
                    projectileObj == heldProjectileInstance.gameObject)
                {
                    ++instanceIndex;
                    continue;
                }

                Singleton<SeldeTor>.Instance.AddProjectileSmokeFX(projectileObj.transform);
                Destroy(projectileObj);
            }

            projectileInstances.RemoveAt(instanceIndex);
        }
    }
}
