/*
 * Runs a launched 2D physics projectile. Each frame it homes toward a tapped point, destroys
 * itself outside the camera bounds, notes when it comes to rest, turns to face its velocity,
 * follows any object it has stuck to and runs its explosion fuse. CollisionEnter2D checks impact
 * speed and angle, damages what was hit, may stick to it, and triggers explosions or secondary
 * projectiles. Screen taps, the AI path and collisions all use the same detonation helpers, which
 * count activations against maxExplosions and maxSecondaryProjectiles. Update,
 * GetMotionlessVelocity and DetonateSecondaryProjectiles read weaponPhysics without a null check,
 * so SetupWeaponPhysics or an assigned field must supply it before the projectile runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Extends SeldeTorObject and overrides its Start, Update, FixedUpdate, collision, motionless and
/// destroy hooks.
/// </summary>
public class SeldeTorProjectile : SeldeTorObject
{
	/// <summary>
	/// Compared squared against the collision's relative velocity. Below this speed a hit does no
	/// projectile damage and cannot detonate. SetupWeaponPhysics overwrites it.
	/// </summary>
	public float minDamageVelocity;
	public GameObject destroyOnCollisionFX;
	/// <summary>
	/// Only matters while destroyOnCollision is true. It keeps this projectile alive when the thing
	/// it hit has a SeldeTorProjectile on its collider root.
	/// </summary>
	public bool dontDestroyOnProjectileCollision;
	/// <summary>
	/// When set, another projectile that is hit is destroyed with a smoke effect instead of being
	/// damaged.
	/// </summary>
	public bool destroyProjectilesOnCollision;
	/// <summary>
	/// When the projectile is not destroyed on collision, this keeps projectileDone false, so later
	/// hits can still deal damage.
	/// </summary>
	public bool damageAfterCollision;

	public bool destroyOnCollision = true;

	public bool faceDirectionOfTravel;

	public bool keepUprightWhenFacingDirection;

	public bool keepUprightWhenNotFacingDirection;
	public Transform nodeToKeepUpright;

	// set this up as a cone from the projectile forward axis
	public float damageAngle;
	
	public Transform modelRoot;
	
	public SeldeTorWeapon weapon;
	public SeldeTorCharacter character;
	public SeldeTorDestructible destructible;
	
	public GameObject explosionPrefab;
	public Transform explosionRoot;
	public bool attachExplosionToRoot;

	/// <summary>
	/// Local-space vector. It sets the explosion rotation when there is a parent, gives the attach
	/// direction, and its negation gives the knockback direction.
	/// </summary>
	public Vector2 explosionDirection;
	public float explosionKnockbackForce;

	public bool detonateOnCollision;
	public bool detonateOnTap;
	public bool destroyWhenDetonated;
	public bool becomesDestructible;

	/// <summary>
	/// A null entry spawns nothing. Instead, that slot's velocity is added to this projectile
	/// itself, and the projectile may become a child projectile.
	/// </summary>
	public GameObject[] secondaryProjectilePrefabs;

	/// <summary>
	/// Indexed per prefab. If the array is shorter than the prefab list, the last value read
	/// carries over to the remaining slots.
	/// </summary>
	public float[] secondaryProjectileSpeeds;
	public float[] secondaryProjectileMasses;

	public bool fireSecondaryProjectileOnCollision;
	public bool fireSecondaryProjectileOnTap;
	public Vector2 secondaryProjectileDirection;
	public bool secondaryProjectileDirectionInWorldSpace;
	public float secondaryProjectileDirectionAngleOffset;

	public Transform secondaryProjectileRoot;

	public bool allowSecondaryProjectilesAfterCollision;

	public bool becomesChildProjectileAfterSecondaryProjectiles;

	/// <summary>
	/// Zero fans children alternately to both sides of the base direction. Any other value places
	/// every child on one side, with the side taken from the sign of the value.
	/// </summary>
	public int secondaryProjectileArrangement;

	/// <summary>
	/// For queued (delayed) children, passes this projectile instead of the detonation position, so
	/// the spawn point can be taken later.
	/// </summary>
	public bool useCurrentPositionForTimeOffset;

	public bool homeWhenTapped;
	public Sprite homingTargetSprite;
	public Vector3 homingTargetScale = Vector3.one;

	/// <summary>
	/// A negative value means unlimited. The same applies to maxSecondaryProjectiles below.
	/// </summary>
	public int maxExplosions = 1;
	public int maxSecondaryProjectiles = 1;

	public bool detonateWhenDoneHoming;
	public float minHomingForce = 1000.0f;
	public float maxHomingForce = 1000.0f;
	/// <summary>
	/// -1 means homing never times out. homingTapLimit below uses -1 to allow unlimited taps.
	/// </summary>
	public float homingDuration = -1.0f;
	public int homingTapLimit = -1;

	/// <summary>
	/// The projectile sticks only to objects whose objectMaterial appears in this list. An empty
	/// list means it never sticks.
	/// </summary>
	public SeldeTorObject.ObjectMaterial[] sticksToMaterials;

	public WeaponPhysicsData weaponPhysics;

	/// <summary>
	/// Local axis that counts as the projectile's nose. Its angle is subtracted when rotating to
	/// face a direction, so sprites drawn pointing up can use (0,1).
	/// </summary>
	public Vector2 forwardAxis = new Vector2(1, 0);
	/// <summary>
	/// A zero vector turns off the angle check. Otherwise damage needs the relative velocity within
	/// damageAngle degrees of this axis in world space. Example: axis (1,0), no rotation,
	/// damageAngle 30, velocity heading 200°. DeltaAngle gives 160, which is over 30, so there is
	/// no damage.
	/// </summary>
	public Vector2 damageAxis = new Vector2(0, 0);

	//effect that spawns when the projectile is tapped
	public GameObject AdditionalDetonateFXPrefab;

	/// <summary>
	/// Captured by SaveRotation and restored by Reset.
	/// </summary>
	protected Quaternion origRotation;
	protected Quaternion origModelRotation;

	/// <summary>
	/// Incremented on collision enter and decremented on exit, so it tracks how many contacts are
	/// currently touching.
	/// </summary>
	protected int collisionCount;
	/// <summary>
	/// Once true, the projectile deals no more projectile-collider damage, records no trajectory
	/// points, stops turning and ends homing.
	/// </summary>
	protected bool projectileDone;
	
	protected SeldeTorObject stuckOnObject;
	/// <summary>
	/// Position in the stuck object's local space, converted back to world space every Update.
	/// </summary>
	protected Vector3 stuckOnObjectOffset;
	protected float stuckOnObjectRotationOffset;

	protected bool cameToRest;
	/// <summary>
	/// Lets Update call OnCameToRest only on the change from moving to motionless.
	/// </summary>
	protected bool inMotion;
	/// <summary>
	/// Set at runtime once a becomesDestructible projectile stops. Only then can other projectiles
	/// damage it through OnProjectileDamage.
	/// </summary>
	protected bool isDestructible;

	/// <summary>
	/// Taken from the camera in Start. If it keeps a zero size, the out-of-bounds check never
	/// fires.
	/// </summary>
	protected Bounds levelBounds;

	protected int explosionCount;
	/// <summary>
	/// Counts activations, not individual children. One activation can launch many children.
	/// </summary>
	protected int secondaryProjectileActivationCount;

	protected bool homing;
	protected float homingTime;
	protected int homingTapCount;
	/// <summary>
	/// World point taken from the last tap. Its z is pinned to -8.
	/// </summary>
	protected Vector3 homingPosition;
	protected GameObject homingTargetObj;

	protected bool collided;

	/// <summary>
	/// Reset in OnEnable, so the fuse counts from each enable.
	/// </summary>
	protected float explosionTimerStartTime;

	protected Vector3 origNodeToKeepUprightEulerAngles;

	/// <summary>
	/// True if this object's own collider is enabled, or if an enabled child collider is marked
	/// isProjectileCollider.
	/// </summary>
	protected bool hasProjectileCollider;
	
	protected float savedAttack;

	protected bool inTutorial = false;

	protected bool launched;

	protected bool isPrimaryProjectile; //is the primary projectile launched after the player first shoots
	protected bool isChildProjectile; //is the projectile launched when a primary projectile is detonated

	/// <summary>
	/// Static, so every projectile shares the last AI target chosen.
	/// </summary>
	protected static SeldeTorCharacter_Player mAITarget;

	/// <summary>
	/// Reports the configured setting. CanBeDetonatedByDestructibles reports the runtime flag that
	/// is set only once the projectile is motionless.
	/// </summary>
	public bool CanBeDetonatedByProjectiles { 
		get {
			return becomesDestructible;
		}
	}
	public bool CanBeDetonatedByDestructibles {
		get {
			return isDestructible;
		}
	}
	public bool Collided {
		get {
			return collided;
		}
	}
	public bool InTutorial { get { return inTutorial; } set { inTutorial = value; } }
	/// <summary>
	/// Compared squared (9), so below 3 units per second the last orientation is kept.
	/// </summary>
	const float minFaceDirectionSpeed = 3.0f;

	public bool Launched { set { launched = value; } }
	public bool IsPrimaryProjectile { get { return isPrimaryProjectile; } set { isPrimaryProjectile = value; } }
	public bool IsChildProjectile { get { return isChildProjectile; } set { isChildProjectile = value; } }
	/// <summary>
	/// Returns 100 when there is no weapon data. Otherwise it uses the child percentage once the
	/// projectile has been turned into a child projectile.
	/// </summary>
	public float DamagePercent {
		get {
			return weaponPhysics == null ? 100.0f : (IsChildProjectile ? weaponPhysics.ChildDamagePercent : weaponPhysics.DamagePercent);
		}
	}
	public bool HasProjectileCollider {
		get {
			return hasProjectileCollider;
		}
	}
	
	public override void Start() {
		base.Start();
		
		//find any particle systems in the root node that the object has and updated them to draw on the FX layer so we have a consistent depth of them
		//and we don't lose any detail when it's right up next to the character
		Component[] comps = GetComponentsInChildren(typeof(ParticleSystem));
		
		HashSet<GameObject> particleObjs = new HashSet<GameObject>();
		foreach (Component c in comps) {
			ParticleSystem ps = c as ParticleSystem;
			
			if (ps != null) {
				if (ps.renderer != null) {
					ps.renderer.sortingLayerName = "FX";
					ps.renderer.sortingOrder = 9999999;
				}

				if (ps.gameObject != this.gameObject) {
					if (!particleObjs.Contains(ps.gameObject)) {
						particleObjs.Add(ps.gameObject);
					}
				}
			}
		}
		// With no camera, levelBounds stays at zero size and CheckForOutOfBounds never destroys
		// the projectile.
		SeldeTorCamera gameCamera = Singleton<SeldeTorCamera>.Instance;
		if(gameCamera != null) {
			levelBounds = gameCamera.CameraBounds;
		}
		
		// Records the spawn orientation for Reset. Init records it again.
		SaveRotation();

		hasProjectileCollider = false;

		// A disabled root collider falls through to the child scan. Only children marked as
		// projectile colliders count.
		if (collider2D != null && collider2D.enabled) {
			hasProjectileCollider = true;
		} else {
			comps = GetComponentsInChildren(typeof(Collider2D));
			
			foreach (Component c in comps) {
				Collider2D collider2D = c as Collider2D;
				
				if (collider2D != null && collider2D.enabled) {
					SeldeTorColliderChild col = c.gameObject.GetComponent(typeof(SeldeTorColliderChild)) as SeldeTorColliderChild;
					if (col != null && col.isProjectileCollider) {
						hasProjectileCollider = true;
						break;
					}
				}
			}
		}
	}
	
	public override void OnEnable() {
		explosionTimerStartTime = Time.time;
		base.OnEnable();
	}
	
	private void SaveRotation() {
		origRotation = transform.rotation;
		if(modelRoot != null) {
			origModelRotation = modelRoot.rotation;
		}
		// Uses the Unity object truth test, so a destroyed node counts as missing.
		if(nodeToKeepUpright) {
			origNodeToKeepUprightEulerAngles = nodeToKeepUpright.localEulerAngles;
		}
	}
	
	public override void Update() 
	{
		base.Update();

		// Checked after base.Update, which may have disabled the component during this frame.
		if (enabled == false) {
			return;
		}

		UpdateHoming();

		// Destroy takes effect at the end of the frame. Returning here skips all remaining logic
		// for the projectile that is going away.
		if(CheckForOutOfBounds()) {
			return;
		}

		if(IsMotionless()) {
			if(inMotion && !cameToRest) {
				OnCameToRest();
			}
			// Swaps sides so the resting object can be hit by the other team: player projectiles
			// and obstacles move to Enemy, enemy ones to Player. After the first swap neither
			// branch matches again, so it relayers only once.
			if(becomesDestructible) {
				isDestructible = true;
				if (gameObject.layer == LayerMask.NameToLayer("PlayerProjectile") || gameObject.layer == LayerMask.NameToLayer("PlayerObstacle")) {
					SLOTGame.SetLayerRecursive(gameObject, LayerMask.NameToLayer("Enemy"));
				} else if (gameObject.layer == LayerMask.NameToLayer("EnemyProjectile") || gameObject.layer == LayerMask.NameToLayer("EnemyObstacle")) {
					SLOTGame.SetLayerRecursive(gameObject, LayerMask.NameToLayer("Player"));
				}
			}
			inMotion = false;
		} else {
			inMotion = true;
		}

		// Turns the projectile only during free flight, meaning before any collision, with a
		// dynamic body and enough speed.
		if(!collided && !cameToRest && !projectileDone && rigidbody2D != null && !rigidbody2D.isKinematic) {
			if(rigidbody2D.velocity.sqrMagnitude > minFaceDirectionSpeed*minFaceDirectionSpeed) {
				if (faceDirectionOfTravel) {
					Vector2 faceDir = rigidbody2D.velocity.normalized;
					FaceDirection(faceDir);
				} else if (keepUprightWhenNotFacingDirection) {
					KeepUpright();
				}
			}
		}

		// Turns the stored local offset back into world space and keeps the rotation relative to
		// the host, so the projectile rides along as the host moves and turns.
		if(stuckOnObject != null) {

			transform.position = stuckOnObject.transform.TransformPoint(stuckOnObjectOffset);

			Vector3 faceDir = transform.eulerAngles;
			faceDir.z = stuckOnObject.transform.eulerAngles.z + stuckOnObjectRotationOffset;

			transform.eulerAngles = faceDir;
		}

		// A negative ExplosionTimer disables the fuse. Once elapsed, Detonate runs every frame, so
		// if the projectile is not destroyed, maxExplosions is what limits repeated explosions.
		if (weaponPhysics.ExplosionTimer >= 0.0f) {
			float elapsedTime = Time.time - explosionTimerStartTime;
			if (elapsedTime >= weaponPhysics.ExplosionTimer) {
				Detonate(destroyWhenDetonated);
			}
		}
	}

	/// <summary>
	/// Wind is applied as a force each physics step, and a trajectory point is recorded at the same
	/// rate.
	/// </summary>
	public override void FixedUpdate() {
		base.FixedUpdate();

		ApplyWind();

		UpdateTrajectory();
	}

	/// <summary>
	/// Records the path only for launched, player-controlled projectiles that are still in flight.
	/// </summary>
	protected virtual void UpdateTrajectory() {
		if (launched && !cameToRest && !projectileDone && character != null && character.IsPlayerControlled()) {
			SeldeTor.Instance.AddTrajectoryPointForCharacterAndProjectile(transform.position, character, this);
		}
	}
	
	/// <summary>
	/// IsDone also counts resting or motionless projectiles. IsDoneCausingDamage only reports
	/// projectileDone.
	/// </summary>
	public bool IsDone() {
		return cameToRest || IsMotionless() || projectileDone;
	}
	public bool IsDoneCausingDamage() {
		return projectileDone;
	}
	
	/// <summary>
	/// Example: dir (0,1) gives 90°. With forwardAxis (1,0) the z rotation is 90. With forwardAxis
	/// (0,1) it is 0, because the nose already points up.
	/// </summary>
	public void FaceDirection(Vector2 dir) {
		if(dir.x != 0 || dir.y != 0) {
			if(modelRoot != null) {
				modelRoot.forward = dir;
			}

			if (dir.x != 0 || dir.y != 0) {
				float elevationAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
				float origAngle = elevationAngle;

				if (forwardAxis.x != 0.0f || forwardAxis.y != 0.0f) {
					elevationAngle -= Mathf.Atan2(forwardAxis.y, forwardAxis.x) * Mathf.Rad2Deg;
				}

				transform.localEulerAngles = new Vector3(0.0f, 0.0f, elevationAngle);

				if (keepUprightWhenFacingDirection) {
					KeepUpright();
				}
			}
		}
	}

	/// <summary>
	/// Flips the node 180° when the projectile travels left, multiplied by the sign of its x scale.
	/// This keeps the node upright instead of upside down. Example: velocity.x -2 and scale.x 1
	/// give dir -1, so 180 is added to the x angle for a mostly horizontal forwardAxis, otherwise
	/// to the y angle.
	/// </summary>
	private void KeepUpright() {
		if(nodeToKeepUpright != null && rigidbody2D != null) {
			
			Vector2 velocity = rigidbody2D.velocity;
		
			int dir = ((velocity.x < 0.0f ? -1 : 1) * (int)Mathf.Sign(transform.localScale.x));
			if(Mathf.Abs(forwardAxis.x) > Mathf.Abs(forwardAxis.y)) {
				nodeToKeepUpright.localEulerAngles = new Vector3(origNodeToKeepUprightEulerAngles.x + (dir < 0 ? 180 : 0), origNodeToKeepUprightEulerAngles.y, origNodeToKeepUprightEulerAngles.z);
			} else {
				nodeToKeepUpright.localEulerAngles = new Vector3(origNodeToKeepUprightEulerAngles.x, origNodeToKeepUprightEulerAngles.y + (dir < 0 ? 180 : 0), origNodeToKeepUprightEulerAngles.z);
			}
		}
	}

	public void Init() {
		SaveRotation();
	}
	
	/// <summary>
	/// Reactivates the object, restores the saved rotations and clears launched. Position and
	/// physics state are left as they are.
	/// </summary>
	public void Reset() {
		this.gameObject.SetActive(true);

		transform.rotation = origRotation;
		if(modelRoot != null) {
			modelRoot.rotation = origModelRotation;
		}
		
		launched = false;
	}
	
	/// <summary>
	/// Mass is LaunchMass times the character's MassScale, so character must be set whenever a
	/// rigidbody exists. A NaN direction keeps the previous velocity.
	/// </summary>
	public void Launch(Vector2 direction) {
		EnablePhysics(true);
		
		if(rigidbody2D != null) {
			rigidbody2D.mass = weaponPhysics.LaunchMass * character.MassScale;

			if(!float.IsNaN(direction.x) && !float.IsNaN(direction.y)) {
				rigidbody2D.velocity = direction;
			}
		}

		launched = true;
	}


	public override void CollisionEnter2D(Collision2D other) {
		// Collisions between layers set to ignore each other are dropped entirely. This includes
		// layers changed at runtime by the destructible swap.
		if (other != null && other.gameObject != null && Physics2D.GetIgnoreLayerCollision(this.gameObject.layer, other.gameObject.layer)) {
			return;
		}

		collided = true;

		// A zero-gravity projectile starts falling normally after its first hit.
		if (rigidbody2D != null && rigidbody2D.gravityScale == 0.0f) {
			rigidbody2D.gravityScale = 1.0f;
		}
		
		SeldeTorColliderChild hitChild = null;

		// Scans the contacts for a SeldeTorColliderChild on a collider not on this GameObject. It
		// prefers one marked isProjectileCollider and otherwise keeps the last one found.
		foreach (ContactPoint2D contact in other.contacts) {
			if (contact.otherCollider != null && contact.otherCollider.gameObject != gameObject) {
				SeldeTorColliderChild hc = contact.otherCollider.gameObject.GetComponent(typeof(SeldeTorColliderChild)) as SeldeTorColliderChild;

				if (hc != null) {
					hitChild = hc;
					if (hc.isProjectileCollider) {
						break;
					}
				}
			}
		}

		// True when no child component was found or the one found is a projectile collider. This
		// local value shadows the field of the same name.
		bool hasProjectileCollider = hitChild == null || hitChild.isProjectileCollider;

		bool needsCollisionForOtherObject = true;

		bool destroyWhenDone = false;

		bool isProjectile = false;

		// All damage and detonation here happens only while the projectile still does damage. A
		// done projectile skips straight to the destructible fallback below.
		if (!projectileDone) {

			if(rigidbody2D != null) {

				// Example: minDamageVelocity 5 and a relative speed of 4 give 16 < 25, so the hit
				// is ignored for damage and detonation.
				bool validVelocity = other.relativeVelocity.sqrMagnitude >= minDamageVelocity * minDamageVelocity;

				if (validVelocity) {

					if (hasProjectileCollider) {
						bool validAngle = true;

						if (damageAxis.x != 0 || damageAxis.y != 0) {
							// check angle
							Vector3 axisDir = transform.TransformPoint(damageAxis);
							// TransformPoint minus position turns the local axis into a world
							// direction that includes rotation and scale.
							axisDir = axisDir - transform.position;

							float axisAngle = Mathf.Atan2(axisDir.y, axisDir.x) * Mathf.Rad2Deg;

							float velocityAngle = Mathf.Atan2(other.relativeVelocity.y, other.relativeVelocity.x) * Mathf.Rad2Deg;

							// The difference is wrapped to the shortest arc, so headings either
							// side of ±180° compare correctly against damageAngle.
							float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(axisAngle, velocityAngle));

							validAngle = deltaAngle <= damageAngle;
						}
						
						GameObject colliderRoot = SeldeTorColliderChild.FindColliderRoot(other.gameObject);

						if (colliderRoot != null) {
							
							isProjectile = colliderRoot.GetComponent(typeof(SeldeTorProjectile)) != null;
							
							// Destroying the other projectile replaces damaging it, even when the
							// angle is valid.
							if (destroyProjectilesOnCollision && isProjectile) {
								SeldeTor.Instance.AddProjectileSmokeFX(colliderRoot.transform);
								GameObject.Destroy(colliderRoot); 	// also make sure projectiles destroy on root objects

								needsCollisionForOtherObject = false;
							}
							else if(validAngle) {
								// With an invalid angle nothing is dealt here, and
								// needsCollisionForOtherObject stays true. A destructible can then
								// still be hit below as a non-projectile collider.
								OnProjectileDamage(colliderRoot, hitChild, other.relativeVelocity, other.contacts, true);
								needsCollisionForOtherObject = false;
							}
						}
					}
					
					// explosive behavior?
					if((IsExplosive() && detonateOnCollision) || (HasSecondaryProjectile() && fireSecondaryProjectileOnCollision)) {
						Vector3 exPos;
						Vector3 secondaryPos;

						// Placement order: explosionRoot, then the first contact point, then the
						// projectile position. The secondary spawn point below follows the same
						// order.
						if (explosionRoot != null) {
							exPos = explosionRoot.position;
						} else
						if(other.contacts.Length > 0) {
							// use only the first point for determining where to place the explosion
							exPos = transform.position;
							foreach(ContactPoint2D p in other.contacts) {
								exPos = p.point;
								break;
							}
						} else {
							exPos = transform.position;
						}
						
						if (secondaryProjectileRoot != null) {
							secondaryPos = secondaryProjectileRoot.position;
						} else 
						if(other.contacts.Length > 0) {
							secondaryPos = transform.position;
							foreach(ContactPoint2D p in other.contacts) {
								secondaryPos = p.point;
								break;
							}
						} else {
							secondaryPos = transform.position;
						}
						
						// Secondaries fire first with destroy false, so the projectile survives
						// long enough to explode too. The explosive's destroy flag decides
						// destruction last.
						bool scaleVal = false;

						if ((HasSecondaryProjectile() && fireSecondaryProjectileOnCollision)) {
							scaleVal = DetonateSecondaryProjectiles(secondaryPos, other.relativeVelocity, rigidbody2D != null ? rigidbody2D.angularVelocity : 0.0f, false);
						}

						if ((IsExplosive() && detonateOnCollision)) {
							scaleVal = DetonateExplosive(exPos, other.relativeVelocity, rigidbody2D != null ? rigidbody2D.angularVelocity : 0.0f, destroyWhenDetonated, explosionRoot, attachExplosionToRoot) || scaleVal;
						}

						if (scaleVal) {
							ScaleOnTap();
						}
					}
				} else {
					needsCollisionForOtherObject = false;	// colliding with another object inside the loop, don't need to check below
				}
				
			} else {
				needsCollisionForOtherObject = false;
			}


			if (destroyOnCollision && (!dontDestroyOnProjectileCollision || !isProjectile)) {	// don't destroy on collision with other projectiles
				destroyWhenDone = true;
			} else if (!IsExplosive() && (!HasSecondaryProjectile() || !allowSecondaryProjectilesAfterCollision) && !damageAfterCollision) {
				projectileDone = true;
			}

			// The owner is told about every collision while the projectile is not done.
			if (character != null) {
				character.OnProjectileCollision(this);
			}
		}

		// Fallback that damages a destructible as a non-projectile collider. It runs after a
		// failed angle check, a hit on a non-projectile child collider, or when the projectile is
		// already done.
		if(needsCollisionForOtherObject) {
			GameObject hitRoot = SeldeTorColliderChild.FindColliderRoot(other.gameObject);
			if (hitRoot != null) {
				SeldeTorDestructible destructible = hitRoot.GetComponent(typeof(SeldeTorDestructible)) as SeldeTorDestructible;
				
				if (destructible != null) {
					OnProjectileDamage(hitRoot, hitChild, other.relativeVelocity, other.contacts, false);
				}
			}
		}

		// Destroy is deferred to the end of the frame, so transform.position is still valid for
		// placing the effect.
		if (destroyWhenDone) {
			GameObject.Destroy(gameObject);
			if (destroyOnCollisionFX != null) {
				Instantiate(destroyOnCollisionFX, transform.position, destroyOnCollisionFX.transform.rotation);
			}
		}

		collisionCount++;
		base.CollisionEnter2D(other);
	}

	/// <summary>
	/// Damages a destructible first. Otherwise it damages another projectile only if that one has
	/// become destructible. Sticking is checked either way.
	/// </summary>
	public virtual void OnProjectileDamage(GameObject obj, SeldeTorColliderChild child, Vector3 relativeVelocity, ContactPoint2D[] contacts, bool isProjectileCollider) {
		if (obj != null) {
			{
				
				SeldeTorDestructible collisionDestructible = obj.GetComponent(typeof(SeldeTorDestructible)) as SeldeTorDestructible;
				
				if (collisionDestructible != null) {
					
					SeldeTorCollisionHandler.HandleCollision(this, collisionDestructible, relativeVelocity, child != null ? child.collider2D : null, isProjectileCollider);
					
				} else {
					SeldeTorProjectile otherProjectile = obj.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;
					
					if (otherProjectile != null && otherProjectile.isDestructible) {
						SeldeTorCollisionHandler.HandleCollision(this, otherProjectile, relativeVelocity, child != null ? child.collider2D : null, isProjectileCollider);
					}
				}
				
				
				CheckForStickingToObjects(obj);
			}
		}
	}
	
	protected void CheckForStickingToObjects(GameObject obj) {
		if(obj != null) {
			SeldeTorObject gameObject = obj.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject;

			if (gameObject != null && ShouldStickToObject(gameObject)) {
				EnablePhysics(false);	// we can prevent further physics from screwing with the projectile's velocity or position by disabling it at this point

				stuckOnObject = gameObject;
				// The offset is stored in the host's local space, and the rotation as a z
				// difference, so Update can follow the host.
				stuckOnObjectOffset = stuckOnObject.transform.InverseTransformPoint(transform.position);
				stuckOnObjectRotationOffset = transform.eulerAngles.z - stuckOnObject.transform.eulerAngles.z;

				gameObject.AddStuckProjectile(this);
			}
		}
	}

	/// <summary>
	/// Linear scan with an exact material match. The first match returns true.
	/// </summary>
	public virtual bool ShouldStickToObject(SeldeTorObject o) {
		if(o != null) {
			foreach(SeldeTorObject.ObjectMaterial mat in sticksToMaterials) {
				if(o.objectMaterial == mat) {
					return true;
				}
			}
		}
		return false;
	}
	
	public override void CollisionExit2D(Collision2D other) {
		base.CollisionExit2D(other);
		collisionCount--;
	}

	// detonates the explosive/secondary projectiles
	public void Detonate(bool destroy) {
		Vector3 exPos;
		
		if (explosionRoot != null) {
			exPos = explosionRoot.position;
		} else {
			exPos = transform.position;
		}
		
		Vector3 secondaryPos;

		if (secondaryProjectileRoot != null) {
			secondaryPos = secondaryProjectileRoot.position;
		} else {
			secondaryPos = transform.position;
		}

		Detonate(exPos, secondaryPos, rigidbody2D != null ? rigidbody2D.velocity : Vector2.zero, rigidbody2D != null ? rigidbody2D.angularVelocity : 0.0f, destroy, explosionRoot, attachExplosionToRoot);
	}
	
	/// <summary>
	/// Tap-driven helper. The position is explosionRoot if set, otherwise the projectile.
	/// </summary>
	public bool DetonateExplosive(bool destroy) {
		Vector3 pos;
		
		if (explosionRoot != null) {
			pos = explosionRoot.position;
		} else {
			pos = transform.position;
		}
		
		return DetonateExplosive(pos, rigidbody2D != null ? rigidbody2D.velocity : Vector2.zero, rigidbody2D != null ? rigidbody2D.angularVelocity : 0.0f, destroy, explosionRoot, attachExplosionToRoot);
	}
	
	public bool DetonateSecondaryProjectiles(bool destroy) {
		Vector3 pos;
		
		if (secondaryProjectileRoot != null) {
			pos = secondaryProjectileRoot.position;
		} else {
			pos = transform.position;
		}

		return DetonateSecondaryProjectiles(pos, rigidbody2D != null ? rigidbody2D.velocity : Vector2.zero, rigidbody2D != null ? rigidbody2D.angularVelocity : 0.0f, destroy);
	}

	// detonates the explosive/secondary projectiles
	public void Detonate(Vector2 explosionPos, Vector2 secondaryProjectilePos, Vector2 velocity, float angularVelocity, bool destroy, Transform parent, bool attachToParent) {
		bool scaleVal = DetonateSecondaryProjectiles(secondaryProjectilePos, velocity, angularVelocity, false);
		scaleVal = DetonateExplosive(explosionPos, velocity, angularVelocity, destroy, parent, attachToParent) || scaleVal;
		
		if (scaleVal) {
			ScaleOnTap();
		}
	}
	
	/// <summary>
	/// Gated by a non-null prefab, the activation limit, the collision rule and the presence of a
	/// weapon. If destroy is true, the projectile is destroyed even when nothing fired.
	/// </summary>
	private bool DetonateSecondaryProjectiles(Vector2 pos, Vector2 velocity, float angularVelocity, bool destroy) {
		bool didDetonate = false;

		if(HasSecondaryProjectile()) {
			if(maxSecondaryProjectiles < 0 || secondaryProjectileActivationCount < maxSecondaryProjectiles) {
				if(allowSecondaryProjectilesAfterCollision || !collided) {
					if(weapon != null) {
						Quaternion rotation;
						
						Transform t = secondaryProjectileRoot != null ? secondaryProjectileRoot : transform;
						
						Vector3 direction;
						
						// A configured direction is used in world space or relative to t.
						// Otherwise the velocity direction and t's rotation are used, and a zero
						// velocity gives a zero direction.
						if(secondaryProjectileDirection.x != 0 || secondaryProjectileDirection.y != 0) {
							if(secondaryProjectileDirectionInWorldSpace) {
								direction = secondaryProjectileDirection;
							} else {
								direction = t.TransformPoint(secondaryProjectileDirection) - t.position;
							}
							
							float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
							
							rotation = Quaternion.Euler(0, 0, angle);
						} else {
							direction = velocity.normalized;
							rotation = t.rotation;
						}

						float secondaryProjectileAngle = 0.0f;
						int dirSign = 1;
						float secondaryProjectileSpeed = 0.0f;
						float secondaryProjectileMass = 1.0f;

						float secondaryProjectileTimeOffset = 0.0f;

						float exMin = 0;
						float exMax = 0;
						float exDuration = 0;

						if (weaponPhysics != null) {
							exMin = weaponPhysics.ChildExplosionMinRadius;
							exMax = weaponPhysics.ChildExplosionMaxRadius;
							exDuration = weaponPhysics.ChildExplosionDuration;
						}

						for (int i = 0; i < secondaryProjectilePrefabs.Length; ++i) {
							// Example with offset 15 and three prefabs in arrangement 0: i=0 gives
							// 0°, i=1 gives +15°, i=2 gives -15°, a symmetric fan. A nonzero
							// arrangement gives 0, 15 and 30 on one side.
							if (secondaryProjectileArrangement == 0) {
								if (i % 2 == 1) {
									secondaryProjectileAngle += secondaryProjectileDirectionAngleOffset;
								}
								dirSign = (i % 2 == 1 ? 1 : -1);
							} else {
								if (i > 0) {
									secondaryProjectileAngle += secondaryProjectileDirectionAngleOffset;
								}
								dirSign = (int)Mathf.Sign(secondaryProjectileArrangement);
							}

							if (i < secondaryProjectileSpeeds.Length) {
								secondaryProjectileSpeed = secondaryProjectileSpeeds[i];
							}
							if (i < secondaryProjectileMasses.Length) {
								secondaryProjectileMass = secondaryProjectileMasses[i];
							}
							// A zero speed uses a huge multiplier. For real prefabs it is clamped
							// back below to the parent's speed. Example: velocity (3,4) gives
							// about (3,4) rotated by the slot angle.
							Vector2 dirMultVelocity = direction * (secondaryProjectileSpeed == 0.0f ? 1000000.0f : secondaryProjectileSpeed);
							Quaternion rotation2;
							// The signed angle rotates both the spawn rotation and the launch
							// velocity.
							if (secondaryProjectileAngle != 0.0f) {
								Quaternion angleQ = Quaternion.Euler(0, 0, dirSign * secondaryProjectileAngle);
								rotation2 = rotation * angleQ;
								dirMultVelocity = angleQ * dirMultVelocity;
							} else {
								rotation2 = rotation;
							}


							GameObject projectilePrefab = secondaryProjectilePrefabs[i];
							if (projectilePrefab == null) {
								// if the prefab is null, change this projectile into a child projectile if necessary
								if (rigidbody2D != null && secondaryProjectileSpeed != 0.0f) {
									// A zero speed adds nothing here, so a null slot with no speed
									// only marks the child projectile.
									rigidbody2D.velocity += dirMultVelocity;
								}

								if (becomesChildProjectileAfterSecondaryProjectiles) {
									IsChildProjectile = true;
								}
								
							} else {
								dirMultVelocity += velocity;
								if (secondaryProjectileSpeed == 0 && dirMultVelocity.sqrMagnitude > velocity.sqrMagnitude) {
									dirMultVelocity = dirMultVelocity.normalized * velocity.magnitude;
								}

								// Explosion prefabs get the explosion layer of the same side as
								// this projectile.
								int layer = gameObject.layer;
								SeldeTorExplosion ge = projectilePrefab.GetComponent(typeof(SeldeTorExplosion)) as SeldeTorExplosion;
								if (ge != null) {
									if (layer == LayerMask.NameToLayer("PlayerProjectile") || layer == LayerMask.NameToLayer("PlayerObstacle")) {
										layer = LayerMask.NameToLayer("PlayerExplosion");
									} else if (layer == LayerMask.NameToLayer("EnemyProjectile") || layer == LayerMask.NameToLayer("EnemyObstacle")) {
										layer = LayerMask.NameToLayer("EnemyExplosion");
									}
								}	
								
								SLOTGame.SetLayerRecursive(gameObject, layer);
								// Delays accumulate by ChildTimeOffset. With 0.1, the children
								// launch at 0, 0.1 and 0.2. Queued children do not set
								// didDetonate. Only immediate launches do.
								if (secondaryProjectileTimeOffset > 0) {
									weapon.QueueSecondaryProjectile(secondaryProjectileTimeOffset, projectilePrefab,
								                                	useCurrentPositionForTimeOffset ? Vector2.zero : pos, rotation2, secondaryProjectileMass, dirMultVelocity, angularVelocity, layer, useCurrentPositionForTimeOffset ? this : null,
									                                exMin, exMax, exDuration);
								} else {
									GameObject go = weapon.LaunchSecondaryProjectile(projectilePrefab, pos,
									    rotation2, secondaryProjectileMass, dirMultVelocity, angularVelocity, layer, exMin, exMax, exDuration);
									// launch secondary projectiles
									if (go != null) {
										didDetonate = true;
									}
								}
							}
							secondaryProjectileTimeOffset += weaponPhysics.ChildTimeOffset;
						}
							
						// Counted once per activation, however many children launched.
						if (didDetonate) {
							secondaryProjectileActivationCount++;
						}
					}
				}
			}
		}

		if(destroy) {
			GameObject.Destroy(gameObject);
		}

		return didDetonate;
	}
	
	private bool DetonateExplosive(Vector2 pos, Vector2 velocity, float angularVelocity, bool destroy, Transform parent, bool attachToParent) {
		bool didDetonate = false;

		if(IsExplosive()) {
			// The explosion is rotated only when there is a parent and a nonzero
			// explosionDirection, relative to forwardAxis. Otherwise it uses the identity
			// rotation.
			if(maxExplosions < 0 || explosionCount < maxExplosions) {
				Quaternion rot;

				Vector3 direction = Vector3.zero;

				if (parent != null) {
					if (explosionDirection.x != 0.0f || explosionDirection.y != 0.0f) {

						direction = parent.TransformPoint(explosionDirection) - parent.position;
						float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

						if(forwardAxis.x != 0 || forwardAxis.y != 0) {
							angle -= Mathf.Atan2(forwardAxis.y, forwardAxis.x) * Mathf.Rad2Deg;
						}

						rot = Quaternion.Euler(0.0f, 0.0f, angle);
					} else {
						rot = Quaternion.identity;
					}
				}
				else {
					rot = Quaternion.identity;
				}
				
				GameObject go = SeldeTor.CreateExplosion(explosionPrefab, pos, rot, gameObject.layer, weapon, weaponPhysics, character, destructible);
				if (go != null) {
					didDetonate = true;
					explosionCount++;

					// With attachToParent set, the explosion follows the parent transform.
					if(parent != null && attachToParent) {
						SeldeTorObject v = go.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject;
						if(v != null) {
							v.AttachTo(parent, Vector3.zero, explosionDirection);
						}
					}

					// Pushes opposite explosionDirection. With explosionRoot set, the velocity is
					// cleared, the spin is reversed and halved (40 becomes -20), and the force is
					// applied at the root to add torque.
					if (explosionKnockbackForce != 0.0f && rigidbody2D != null) {
						Vector2 v = (transform.TransformPoint(explosionDirection) - transform.position) * -explosionKnockbackForce;

						if (explosionRoot != null) {
							rigidbody2D.velocity = Vector2.zero;
							rigidbody2D.angularVelocity = -rigidbody2D.angularVelocity / 2.0f;
							rigidbody2D.AddForceAtPosition(v, new Vector2(explosionRoot.position.x, explosionRoot.position.y));
						} else {
							rigidbody2D.AddForce(v);
						}
					}

					// The explosion marker is recorded only for a player's primary projectile.
					if (isPrimaryProjectile && character != null && character.IsPlayerControlled()) {
						SeldeTor.Instance.AddExplosionDotForCharacter(pos, character);
					}

					Component[] comps = go.GetComponentsInChildren(typeof(ParticleSystem));
					
					foreach (Component c in comps) {
						ParticleSystem ps = c as ParticleSystem;
						
						// Particle start rotation comes from Atan2(x, y) in radians. A zero
						// direction gives 0.
						ps.startRotation = Mathf.Atan2(direction.x, direction.y);
					}
				}
			}
		}

		if(destroy) {
			GameObject.Destroy(gameObject);
			if (destroyOnCollisionFX != null) {
				Instantiate(destroyOnCollisionFX, transform.position, destroyOnCollisionFX.transform.rotation);
			}
		}

		return didDetonate;
	}

	public bool IsExplosive() {
		return explosionPrefab != null;
	}
	
	/// <summary>
	/// True if any entry is non-null. An empty list or one of only nulls counts as having no
	/// secondaries, even though null slots would add velocity.
	/// </summary>
	public bool HasSecondaryProjectile() {
		foreach (GameObject go in secondaryProjectilePrefabs) {
			if (go != null) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Picks a random player and stores it in the shared static. Returns the zero vector when there
	/// are no players.
	/// </summary>
	public virtual Vector3 SelectAITarget()
    {
        Vector3 target = new Vector3();
        //Pick a random player
        mAITarget = SeldeTor.Instance.GetRandomPlayer();

        if (mAITarget != null)
        {
            target = mAITarget.gameObject.transform.position;
        }

        return target;
    }

    /// <summary>
    /// Same detonation logic as OnScreenTap, without homing or the extra effect. Destroy goes to
    /// the secondaries only when no explosion follows, so the projectile is destroyed once, last.
    /// </summary>
    public virtual bool OnEnemyProjectileTap()
    {
        bool detonateExp = IsExplosive() && detonateOnTap;
        bool shouldScale = false;

        if (HasSecondaryProjectile() && fireSecondaryProjectileOnTap)
        {
            shouldScale =  DetonateSecondaryProjectiles(destroyWhenDetonated && !detonateExp);
        }

        if (detonateExp)
        {
            shouldScale = DetonateExplosive(destroyWhenDetonated) || shouldScale;
        }
        if (shouldScale)
        {
            ScaleOnTap();
        }
        return shouldScale;
    }


    /// <summary>
    /// Compares remaining straight-line distance to total distance. Example: origin (0,0), target
    /// (10,0), position (8,0) gives 2/10 = 0.2, which is ≤ 0.25, so true.
    /// </summary>
    protected bool HasTraveledPct(Vector2 origin, Vector2 target, float pct)
    {
        Vector2 pos = new Vector2(this.gameObject.transform.position.x, this.gameObject.transform.position.y);
        float distleft = (target - pos).magnitude;
        float totalDist = (target - origin).magnitude;

        if (distleft / totalDist <= pct)
        {
            return true;
        }

        return false;
    }

    public virtual void EvaluateAI(Vector2 origin, Vector2 target, Vector2 initialVelocity)
    {
        //Check if it has a secondary projectile and fires on tap

        if (HasSecondaryProjectile() && fireSecondaryProjectileOnTap && HasTraveledPct(origin, target, 0.25f) && OnEnemyProjectileTap())
        {
            SeldeTor.Instance.AddWeaponTapFX(transform);
        }
    }

	// returns true if the projectile has at least one behavior that responds to a tap
	public virtual bool OnScreenTap() {
		bool hasTapEvent = false;

		if(homeWhenTapped) {
			// Homing is allowed only while time and tap count remain under their limits. A
			// negative limit means unlimited.
			if(homingDuration < 0.0f || homingTime < homingDuration) {
				if (homingTapLimit < 0 || homingTapCount < homingTapLimit) {
					homing = true;
                    
                    // Converts the last UI touch through the UI camera into a world point for the
                    // homing force.
                    homingPosition = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(UICamera.lastTouchPosition.x, UICamera.lastTouchPosition.y, 0));
					homingPosition.z = -8;
						
					homingTapCount++;
					hasTapEvent = true;
				}
			}
		}

		bool detonateExp = IsExplosive() && detonateOnTap;

		if (HasSecondaryProjectile() && fireSecondaryProjectileOnTap) {
			hasTapEvent = DetonateSecondaryProjectiles(destroyWhenDetonated && !detonateExp) || hasTapEvent;
		}

		if (detonateExp) {
			hasTapEvent = DetonateExplosive(destroyWhenDetonated) || hasTapEvent;
        }

		if (hasTapEvent) {
			ScaleOnTap();
		}

		// This effect spawns on every tap, whether or not anything fired.
		if (AdditionalDetonateFXPrefab != null)
			Instantiate(AdditionalDetonateFXPrefab, transform.position, transform.rotation);

		return hasTapEvent;
	}

	/// <summary>
	/// A homing projectile never counts as motionless, so it cannot come to rest while being
	/// steered.
	/// </summary>
	public override bool IsMotionless() {
		if(IsAccelerating()) {
			return false;
		}
		return base.IsMotionless();
	}

	/// <summary>
	/// The rest threshold comes from weapon data.
	/// </summary>
	public override float GetMotionlessVelocity() {
		return weaponPhysics.NextTurnVelocity;
	}

	public override void OnEnterWater(SeldeTorWater water) {
		OnCameToRest();	// projectiles should come to rest the instance they enter the water
		base.OnEnterWater(water);
	}
	
	/// <summary>
	/// Each frame applies a random force between the min and max values toward the target point.
	/// Homing ends on timeout, rest or done, and can optionally detonate at that moment.
	/// </summary>
	private void UpdateHoming() {
		if(homing) {
			
			UpdateHomingTarget();
			
			Vector2 dir = homingPosition - transform.position;
			
			if (rigidbody2D != null) {
				rigidbody2D.AddForce(LORNETIARandom.GetValue(minHomingForce, maxHomingForce) * dir.normalized);
			}

			homingTime += Time.deltaTime;

			if((homingDuration >= 0.0f && homingTime >= homingDuration) || cameToRest || projectileDone) {
				homing = false;

				if (detonateWhenDoneHoming) {
					Detonate(destroyWhenDetonated);
				}
			}
		}
		
		// The marker is visible only while homing is active.
		if(homingTargetObj != null) {
			homingTargetObj.SetActive(homing);
		}
	}
	
	/// <summary>
	/// Creates the marker once, without a parent, and then only moves it.
	/// </summary>
	protected void UpdateHomingTarget() {
		if(homingTargetObj == null && homingTargetSprite != null) {
			homingTargetObj = new GameObject();
			if(homingTargetObj != null) {
				homingTargetObj.name = "HomingTarget";

				homingTargetObj.transform.localScale = homingTargetScale;

				SpriteRenderer r = homingTargetObj.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer;
				if(r != null) {
					r.sprite = homingTargetSprite;
					r.sortingLayerName = "FX";
				}
				
				homingTargetObj.SetActive(true);
			}
		}
		
		if(homingTargetObj != null) {
			homingTargetObj.transform.position = homingPosition;
		}
	}
	
	protected void DestroyHomingTarget() {
		if(homingTargetObj != null) {
			GameObject.Destroy(homingTargetObj);
			homingTargetObj = null;
		}
	}

	/// <summary>
	/// Records a final trajectory point if the projectile is still in flight, notifies its owners,
	/// then removes the marker, which is not parented to the projectile.
	/// </summary>
	public override void OnDestroy() {

		if (launched && !cameToRest && !projectileDone && character != null && character.IsPlayerControlled()) {
			SeldeTor.Instance.AddTrajectoryPointForCharacterAndProjectile(transform.position, character, this);
		}
		
		if (character != null) {
			character.OnProjectileDestroyed(this);
		}
		if (destructible != null) {
			destructible.OnProjectileDestroyed(this);
		}
		
		DestroyHomingTarget();
		
		base.OnDestroy();
	}

	/// <summary>
	/// Copies tuning from weapon data and overwrites the inspector values. A null argument only
	/// clears weaponPhysics.
	/// </summary>
	public virtual void SetupWeaponPhysics(WeaponPhysicsData data) {
		weaponPhysics = data;
		if (data != null) {

			minHomingForce = data.MinForce;
			maxHomingForce = data.MaxForce;
			homingDuration = data.ForceDuration;


			if (secondaryProjectileSpeeds == null || secondaryProjectileSpeeds.Length <= 0) {
				secondaryProjectileSpeeds = new float[1];
			}

			// Every slot gets the same ballistic speed for ChildRange.
			for (int i = 0; i < secondaryProjectileSpeeds.Length; ++i) {
				secondaryProjectileSpeeds[i] = CalcInitialVelocity(data.ChildRange);
			}

			// Resizes the list to ChildNum, adding one more entry when the first slot is null.
			// Extra entries repeat the last prefab. Example: [null, P] with ChildNum 3 becomes
			// [null, P, P, P].
			if (data.ChildNum >= 0 && secondaryProjectilePrefabs != null && secondaryProjectilePrefabs.Length > 0) {
				GameObject[] prefabs = secondaryProjectilePrefabs;

				int numSpreadProjectiles = data.ChildNum;
				if (secondaryProjectilePrefabs[0] == null) {
					numSpreadProjectiles++;
				}
				secondaryProjectilePrefabs = new GameObject[numSpreadProjectiles];

				for (int i = 0; i < numSpreadProjectiles; ++i) {
					secondaryProjectilePrefabs[i] = prefabs[i < prefabs.Length ? i : prefabs.Length - 1];
				}
			}

			if (secondaryProjectileMasses == null || secondaryProjectileMasses.Length <= 0) {
				secondaryProjectileMasses = new float[1];
			}

			for (int i = 0; i < secondaryProjectileMasses.Length; ++i) {
				secondaryProjectileMasses[i] = data.ChildMass;
			}



			// One child gets half the spread. Odd counts divide by n-1 and even counts by n.
			// Example: spread 60 with 3 children gives 30, which in arrangement 0 yields 0, +30
			// and -30.
			secondaryProjectileDirectionAngleOffset = data.ChildNum < 1 ? 0.0f : (data.ChildNum == 1 ? data.SpreadAngle * 0.5f : data.SpreadAngle / (data.ChildNum - (data.ChildNum % 2 == 1 ? 1 : 0)));

			minDamageVelocity = data.MinDamageVelocity;

			explosionKnockbackForce = data.ExplosionKnockBackForce;

			// Secondary activations and homing taps share the MaxActivations limit.
			maxSecondaryProjectiles = data.MaxActivations;
			homingTapLimit = data.MaxActivations;

			if (Application.isPlaying) {
				Component[] comps = GetComponentsInChildren(typeof(Collider2D), true);
				
				foreach (Component c in comps) {
					Collider2D coll = c as Collider2D;
					
					if (coll != null) {
						// The material is looked up by the weapon ID and modified in place before
						// being assigned to each collider, including inactive ones.
						string physicsMatId = data.KFFID + "_PhysicsMaterial2D_Projectile";
						PhysicsMaterial2D mat = SLOTGameSingleton<SeldeTorPhysicsMaterialManager>.GetInstance().GetPhysicsMaterial(physicsMatId);
						if (mat != null) {
							mat.friction = data.Friction;
							mat.bounciness = data.Bounciness;
							coll.sharedMaterial = mat;
						}

						}
				}
			}
		}

	}

	/// <summary>
	/// Projectile range formula at 45°, where sin 90° = 1, so v = sqrt(R·g). Example: R 10 with g
	/// 9.81 gives about 9.9.
	/// </summary>
	public static float CalcInitialVelocity(float launchRange) {

		float angle = 45.0f;

		float v = Mathf.Sqrt((launchRange * Physics2D.gravity.magnitude) / Mathf.Sin(2.0f * angle * Mathf.Deg2Rad));

		return v;
	}

	public virtual bool IsAccelerating() {
		if(homing) {
			return true;
		}
		return false;
	}
	
	private void ApplyWind() {
		if (enabled && rigidbody2D != null) {
			rigidbody2D.AddForce(SeldeTor.Instance.GetWindForce());
		}
	}
	
	/// <summary>
	/// Snapshots the attack value at call time, so later changes to the owner do not alter
	/// GetSavedAttack.
	/// </summary>
	public void SaveAttack() {
		if(character != null) {
			savedAttack = character.Attack;
		} else if(destructible != null && destructible.destructibleData != null) {
			savedAttack = destructible.destructibleData.Attack;
		} else {
			savedAttack = 0;
		}
	}
	
	public float GetSavedAttack() {
		return savedAttack;
	}
	
	/// <summary>
	/// Detaches from the host's list and turns physics back on. It does nothing if the projectile
	/// is not stuck.
	/// </summary>
	public void UnstickFromObject() {
		if(stuckOnObject != null) {
			stuckOnObject.RemoveStuckProjectile(this);
			
			stuckOnObject = null;
			
			EnablePhysics(true);
		}
	}
	
	public virtual void OnCameToRest() {
		cameToRest = true;
	}
	
	/// <summary>
	/// Skipped in the tutorial or once at rest. Above the center it allows four extents. Example:
	/// center y 0 and extents 10 allow y from -10 to 40.
	/// </summary>
	protected virtual bool CheckForOutOfBounds() {
		if(!inTutorial && !cameToRest) {
			if(levelBounds.size.x > 0 && levelBounds.size.y > 0) {
				Vector3 pos = transform.position;
				if(pos.x < levelBounds.center.x - levelBounds.extents.x || pos.x > levelBounds.center.x + levelBounds.extents.x ||
				   pos.y < levelBounds.center.y - levelBounds.extents.y || pos.y > levelBounds.center.y + (levelBounds.extents.y * 4)) {
					GameObject.Destroy(this.gameObject);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Multiplies the current scale, so repeated taps compound. Example: 1.5 applied twice gives
	/// 2.25.
	/// </summary>
	protected void ScaleOnTap() {
		if (weaponPhysics != null && weaponPhysics.ScaleOnTap != 1.0f) {
			transform.localScale *= weaponPhysics.ScaleOnTap;
		}
	}
}
