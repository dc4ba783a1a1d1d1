/*
 * Grows an explosion from initialScale to finalScale over duration seconds, damages and pushes
 * whatever its triggers touch, then turns off its colliders and removes itself once its particle
 * effects have had time to play. SetupWeaponPhysics replaces the inspector values with weapon data
 * and reshapes a three-point polygon collider to the spread angle. A trigger enter records each
 * collider root with a timestamp in collidingObjects. A stay reapplies damage at the weapon's
 * damage interval, and an exit forgets the root so a later enter counts as new. GetCurrentRadius
 * and CalcDistance let other code measure the blast against objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SeldeTorExplosion : SeldeTorProjectile
{
	public float duration = 1.0f;
	public float initialScale = 1.0f;
	public float finalScale = 5.0f;
	public float concussiveForce = 0.0f;
	public float childConcussiveForce = 0.0f;
	public bool attachToTargetWhenDetonated = true;
	public bool detonateOnNonGameObjectCollision = false;
	public bool limitParticleInstances = true;
	
	private float startTime;
	private bool explosionDone = false;
	/// <summary>
	/// Maps each collider root to the time of its last damage tick; an entry exists only while that
	/// root is inside a trigger.
	/// </summary>
	private Dictionary<GameObject, float> collidingObjects = new Dictionary<GameObject, float>();
	private bool hasColliders = false;
	/// <summary>
	/// Longest duration plus start lifetime of any particle system on this object or its children;
	/// zero means the object is destroyed as soon as the blast finishes.
	/// </summary>
	private float particleDuration = 0;
	private Collider2D[] colliders;
	public bool showTrajectory;
	
	private const int MAX_PARTICLE_INSTANCES = 50;
	
	private GameObject debugSphere;
	private bool SphereCreated = false;

	public override void Awake ()
	{
		base.Awake ();
		
		// Child colliders are gathered once so that Update can disable all of them when the blast
		// ends.
		colliders = GetComponentsInChildren<Collider2D>();
		particleDuration = 0;
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		if(particleSystem != null)
		{
			// Example: duration 2 and start lifetime 1.5 give 3.5 seconds, the time until the last
			// particle of that system can vanish.
			particleDuration = particleSystem.duration + particleSystem.startLifetime;
		}
		if(systems != null)
		{
			foreach(ParticleSystem s in systems)
			{
				if(s!=null)
				{
					float d = s.duration + s.startLifetime;
					particleDuration = Mathf.Max(d, particleDuration);
				}
			}
		}
	}

	public override void Start ()
	{
		base.Start();
		Component[] cs = GetComponentsInChildren(typeof(Collider2D));
		if(cs!=null && cs.Length>0)
		{
			hasColliders = true;
		}
		else
		{
			hasColliders = false;
		}
		startTime = Time.time;
		
		if(limitParticleInstances)
		{
			NcDetachParent detach = gameObject.GetComponentInChildren<NcDetachParent>();
			if(detach!=null)
			{
				// limit the particle instances
				if(Singleton<SeldeTor>.Instance.GetParticleInstanceCount(gameObject.name) >= MAX_PARTICLE_INSTANCES)
				{
					// Once 50 instances share this object's name, the child carrying
					// NcDetachParent is removed instead of registered, so the blast plays without
					// it.
					Destroy(detach.gameObject);
				}
				else
				{
					Singleton<SeldeTor>.Instance.AddParticleInstance(gameObject);
				}
			}
		}
	}
	
	private void CreateDebugCollision()
	{
		debugSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		SphereCollider debugCollider = debugSphere.GetComponent<SphereCollider>();
		Destroy(debugCollider);
		SphereCreated = true;
		Material mat = new Material(Shader.Find("Particles/Alpha Blended"));
		
		if(mat!=null)
		{
			debugSphere.renderer.material = mat;
			Color blendColor = Color.Lerp(Color.blue, Color.magenta, 0.5f);
			mat.SetColor("_TintColor",Color.Lerp(blendColor, Color.clear, 0.95f));			
		}
		
		debugSphere.transform.parent = transform;
		debugSphere.transform.localScale = Vector3.one * 2 * 1.0f;
		debugSphere.transform.localPosition = Vector3.zero;
	}

	public override void Update ()
	{
		base.Update();
		if(!explosionDone)
		{
			float elapsed = Time.time - startTime;
			float progress;
			// A duration of zero finishes on the first frame; a negative duration never finishes
			// and keeps elapsed at zero, so the scale stays at initialScale.
			if(duration>=0 && elapsed >= duration)
			{
				explosionDone = true;
				progress = finalScale;
			}
			else
			{
				if(duration<0)
				{
					elapsed = 0;
				}
				else if(elapsed > duration)
				{
					elapsed = duration;
				}
				// Linear growth: initialScale 1, finalScale 5, duration 1 and 0.25 seconds elapsed
				// give 1 + 4 * 0.25 = 2.
				progress = initialScale + (finalScale - initialScale) * (elapsed / duration);
			}
			// The uniform scale is the blast size, so child colliders grow along with it.
			transform.localScale = new Vector3(progress, progress, progress);
			
			if(DebugFlagsScript.GetInstance()._DebugExplosionCollision && !SphereCreated)
			{
				CreateDebugCollision();
			}

			// Returning here keeps the teardown branches from running on the frame that sets
			// explosionDone, so the final scale is applied for at least one frame.
			return;
		}
		else if(particleDuration>0)
		{
			// blow it up now, don't delay because it complicates things
			if(collider !=null)
			{
				// With the blast over, turning off every collider ends trigger damage while the
				// particles finish; the object itself goes after particleDuration seconds.
				collider.enabled = false;
			}
			if(colliders!=null)
			{
				foreach(Collider2D c in colliders)
				{
					if(c!=null)
					{
						c.enabled = false;
					}
				}
			}
			Destroy(debugSphere);
			
			StartCoroutine(DestroyAfterDelay(particleDuration));
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	IEnumerator DestroyAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		Destroy(gameObject);
	}

	public override void CollisionEnter2D (Collision2D other)
	{
		// Passes the hit object, or null when the collision is null, to the inherited sticking
		// check.
		CheckForStickingToObjects(other == null ? null : other.gameObject);
	}

	public override void CollisionStay2D (Collision2D other)
	{
	}

	public override void CollisionExit2D (Collision2D other)
	{
	}

	public override void TriggerEnter2D (Collider2D other)
	{
		// Damage is counted per collider root, so several colliders of one object count once, and
		// a root that is already inside is ignored until it exits.
		GameObject colliderRoot = other == null ? null : SeldeTorColliderChild.FindColliderRoot(other.gameObject);
		if(colliderRoot!=null && collidingObjects.ContainsKey(colliderRoot))
		{
			return;
		}
		// A null root is not recorded, and ApplyExplosiveDamage ignores it.
		if(colliderRoot!=null)
		{
			collidingObjects[colliderRoot] = Time.time;
		}
		
		if(destroyOnCollision)
		{
			// Deactivating the explosion object here still lets the damage call below run in this
			// same call.
			gameObject.SetActive(false);
		}
		
		ApplyExplosiveDamage(other);
	}

	public override void TriggerStay2D (Collider2D other)
	{
		GameObject colliderRoot = other == null ? null : SeldeTorColliderChild.FindColliderRoot(other.gameObject);
		// Repeat damage needs a positive interval in weaponPhysics and a root that TriggerEnter2D
		// recorded.
		if(weaponPhysics!=null && weaponPhysics.ExplosionDamageInterval>0 && colliderRoot!=null && collidingObjects.ContainsKey(colliderRoot))
		{
			float last = collidingObjects[colliderRoot];
			float elapsed = Time.time - last;
			if(elapsed >= weaponPhysics.ExplosionDamageInterval)
			{
				// Carries the overshoot into the stored time to keep a steady cadence: interval
				// 0.5, last tick 1.0 and now 1.6 give elapsed 0.6 and a stored 1.5, so the next
				// tick is due at 2.0.
				collidingObjects[colliderRoot] = Time.time - (elapsed - weaponPhysics.ExplosionDamageInterval);
				ApplyExplosiveDamage(other);
			}
		}
		
		base.TriggerStay2D(other);
	}

	public override void TriggerExit2D (Collider2D other)
	{
		// Like the other trigger handlers, a null other or root is tolerated.
		GameObject colliderRoot = other == null ? null : SeldeTorColliderChild.FindColliderRoot(other.gameObject);
		if(colliderRoot!=null && collidingObjects.ContainsKey(colliderRoot))
		{
			// Forgetting the root lets a later entry damage it again at once.
			collidingObjects.Remove(colliderRoot);
		}
		
		base.TriggerExit2D(other);
	}

	private void ApplyExplosiveDamage(Collider2D other)
	{
		GameObject colliderRoot = other == null ? null : SeldeTorColliderChild.FindColliderRoot(other.gameObject);
		if(colliderRoot!=null)
		{
			bool detonate = false;

			// The velocity handed to the collision handler is the sum of both bodies' velocities,
			// counting each only where it has a rigidbody2D.
			Vector2 velocity = Vector2.zero;
			Vector2 pos = colliderRoot.transform.position;

			// add the velocity of the thing we collided with
			if(colliderRoot.rigidbody2D!=null)
			{
				velocity += colliderRoot.rigidbody2D.velocity;
			}
			if(rigidbody2D!=null)
			{
				velocity += rigidbody2D.velocity;
			}
			
			// A destructible is damaged through the collision handler, and any result other than
			// NoCollision asks for detonation.
			SeldeTorDestructible d = colliderRoot.gameObject.GetComponent(typeof(SeldeTorDestructible)) as SeldeTorDestructible;
			if(d!=null)
			{
				// handles the damage
				detonate = SeldeTorCollisionHandler.HandleCollision(this as SeldeTorProjectile, d, velocity, null, true) != SeldeTorCollisionHandler.CollisionResult.NoCollision;
			}
			SeldeTorProjectile p = colliderRoot.GetComponent(typeof(SeldeTorProjectile)) as SeldeTorProjectile;
			// A projectile that allows detonation by projectiles is handled next, and its result
			// replaces the destructible one when the root has both components.
			if(p!=null && p.CanBeDetonatedByProjectiles)
			{
				detonate = SeldeTorCollisionHandler.HandleCollision(this as SeldeTorProjectile, p, velocity, null, true)!=0;
			}

			// When enabled, hitting a root without a SeldeTorObject component always detonates, at
			// this explosion's own position.
			if(detonateOnNonGameObjectCollision)
			{
				SeldeTorObject g = colliderRoot.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject;
				if(g == null)
				{
					detonate = true;
					// arbitrarily make the position of the thing that we collided with the position of this
					pos = transform.position;
				}
			}

			// Add propulsion force
			float concussiveForce = IsChildProjectile ? childConcussiveForce : this.concussiveForce;
			// Pushes the target straight away from the explosion centre; a child projectile uses
			// childConcussiveForce instead, and a force of zero skips the push.
			if(concussiveForce!=0 && colliderRoot.rigidbody2D!=null)
			{
				Vector2 diff = (colliderRoot.transform.position - transform.position).normalized;
				colliderRoot.rigidbody2D.AddForce(diff * concussiveForce);
			}

			if(detonate)
			{
				// Passes this explosion's own velocity and spin, or zeros without a rigidbody2D,
				// together with the hit root's transform.
				Detonate(pos, pos, rigidbody2D != null ? rigidbody2D.velocity : Vector2.zero, rigidbody2D != null ? rigidbody2D.angularVelocity : 0, destroyWhenDetonated, colliderRoot.transform, attachToTargetWhenDetonated);
			}
		}
	}

	public override bool IsMotionless ()
	{
		// Counts as motionless once the blast has finished, or from the start if it has no 2D
		// colliders.
		return explosionDone || !hasColliders;
	}

	public override void SetupWeaponPhysics (WeaponPhysicsData data)
	{
		base.SetupWeaponPhysics (data);
		if(data!=null)
		{
			// The data radii replace the inspector scales, and the explosion is set to the minimum
			// radius right away.
			initialScale = data.ExplosionMinRadius;
			finalScale = data.ExplosionMaxRadius;
			transform.localScale = new Vector3(initialScale, initialScale, initialScale);
			SetupExplosionScaling();

			duration = data.ExplosionDuration;
			concussiveForce = data.ExplosionConcussiveForce;
			childConcussiveForce = data.ChildExplosionConcussiveForce;
		}
		
		// The particle scaler is refreshed even when data is null.
		SeldeTorParticleScaler scaler = gameObject.GetComponentInChildren<SeldeTorParticleScaler>();
		if(scaler!=null)
		{
			scaler.UpdateParticles();
		}
	}
	
	public void SetupExplosionScaling()
	{
		if(weaponPhysics!=null)
		{
			PolygonCollider2D poly = GetComponentInChildren(typeof(PolygonCollider2D)) as PolygonCollider2D;
			if(poly!=null)
			{
				// Only a single-path triangle is reshaped, into a wedge with its tip at the origin
				// and its far edge at x = 1; a spread of 90 degrees gives tan(45) = 1, so the
				// other corners are (1, 1) and (1, -1).
				if(poly.points!=null && poly.pathCount == 1 && poly.points.Length==3)
				{
					float angle = (weaponPhysics.SpreadAngle * 0.5f) * Mathf.Deg2Rad;
					float yoffset = Mathf.Tan(angle);
					Vector2[] points = new Vector2[3];
					points[0] = Vector2.zero;
					points[1] = new Vector2(1,yoffset);
					points[2] = new Vector2(1,-yoffset);
					poly.SetPath(0, points);
				}
			}
		}
	}

	public float GetCurrentRadius()
	{
		// Follows the same timing as Update but reads the radii from weaponPhysics, so
		// weaponPhysics must already be set.
		float elapsed = Time.time - startTime;
		if(duration>=0 && elapsed >= duration)
		{
			return weaponPhysics.ExplosionMaxRadius;
		}
		if(duration<0)
		{
			elapsed = 0;
		}
		else if(elapsed > duration)
		{
			elapsed = duration;
		}
		float p = elapsed==0 ? 1 : elapsed / duration;
		return weaponPhysics.ExplosionMinRadius + (weaponPhysics.ExplosionMaxRadius - weaponPhysics.ExplosionMinRadius) * p;
	}
	
	public float CalcDistance(SeldeTorObject obj)
	{
		if(obj != null)
		{
			// Gap between this centre and the object's edge, using the object's stored radius: 5
			// units apart with radius 2 gives 3, and any point within the radius gives 0.
			float sqrMag = (transform.position - obj.transform.position).sqrMagnitude;
			float r = obj.GetRadius();
			if(sqrMag<=r*r)
			{
				return 0;
			}
			return Mathf.Sqrt(sqrMag) - r;
		}
		return 0;
	}
	
	public float CalcDistance(GameObject obj)
	{
		if(obj != null)
		{
			// Objects with a SeldeTorObject component are measured by their radius; any other
			// object is measured to its transform position.
			SeldeTorObject g = obj.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject;
			if(g!=null)
			{
				return CalcDistance(g);
			}
			return CalcDistance(obj.transform.position);
		}
		return 0;
	}
	
	public float CalcDistance(Vector3 pt)
	{
		return (transform.position - pt).magnitude;
	}
	
	protected override void UpdateTrajectory()
	{
		// The trajectory is drawn only when showTrajectory is set.
		if(showTrajectory)
		{
			base.UpdateTrajectory();
		}
	}
}
