/*
 * Adds a one-time rocket boost, enabled by thrustWhenTapped. After a tap, the projectile is pushed
 * along its forwardAxis for thrustDuration and its weapon trail is swapped for exhaust particles.
 * The particles' rotation follows the body, and they stop when the boost ends. Start caches the
 * particle systems while the exhaust root is briefly active. EvaluateAI does nothing, so only a
 * direct OnEnemyProjectileTap call fires the boost for enemies.
 */
using UnityEngine;


public class SeldeTorProjectileRocketPegLeg : SeldeTorProjectile
{
	public bool thrustWhenTapped;
	public GameObject exhaustRoot;
	
	private bool thrusting;
	private float thrustTime;
	private bool thrustDone;
	
	private GameObject trailFX;
	private ParticleSystem[] exhaustParticles;
	
	public float minThrustForce = 100f;
	public float maxThrustForce = 100f;
	public float thrustDuration = 1f;
	
	public override void Start()
	{	
		base.Start();
		
		// The trail is found by child name; if it is missing, trailFX stays null and later checks
		// skip it.
		Transform trailTransform = transform.Find("VFX_WeaponTrail");
		if (trailTransform != null)
		{
			trailFX = trailTransform.gameObject;
		}
		
		if (exhaustRoot != null)
		{
			// Activated only so GetComponentsInChildren, which skips inactive objects by default,
			// finds the particle systems; it is hidden again until the tap.
			exhaustRoot.SetActive(true);
			exhaustParticles = exhaustRoot.GetComponentsInChildren<ParticleSystem>();
			exhaustRoot.SetActive(false);
		}
	}
	
	public override bool OnScreenTap()
	{
		bool handled = false;
		
		// Unlike the axe, no collided check: the boost can start even after an impact.
		if (thrustWhenTapped
			&& !thrusting
			&& !thrustDone)
		{
			thrusting = true;
			thrustTime = 0f;
			thrustDone = false;
			
			if (trailFX != null)
			{
				trailFX.SetActive(false);
			}
			
			if (exhaustRoot != null)
			{
				exhaustRoot.SetActive(true);
			}
			
			if (exhaustParticles != null)
			{
				foreach (ParticleSystem ps in exhaustParticles)
				{
					if (ps != null)
					{
						ps.startRotation = -transform.localEulerAngles.z * Mathf.Deg2Rad;
					}
				}
			}
			
			if (rigidbody2D != null)
			{
				rigidbody2D.angularVelocity = 0f;
			}
			
			handled = true;
		}
		
		return base.OnScreenTap() || handled;
	}
	
	
	public override void EvaluateAI(Vector2 origin, Vector2 target, Vector2 initialVelocity)
	{
		//do nothing
	}
	
	public override void FixedUpdate()
	{
		
		if (thrusting)
		{ 
			thrustTime += Time.deltaTime;

			if (rigidbody2D != null)
			{
				// Direction is recomputed each step from the current rotation, so the thrust turns
				// with the body.
				Vector3 thrustDir = transform.TransformDirection(forwardAxis);
				rigidbody2D.AddForce(thrustDir * LORNETIARandom.GetValue(minThrustForce, maxThrustForce));
			}
			
			bool stop = false;
			
			if (thrustTime >= thrustDuration)
			{
				thrusting = false;
				thrustDone = true;
				stop = true;
			}
			
			if (exhaustParticles != null)
			{
				foreach (ParticleSystem ps in exhaustParticles)
				{
					if (ps != null)
					{
						ps.startRotation = -transform.localEulerAngles.z * Mathf.Deg2Rad;
						if (stop)
						{
							// Emission stops at the end of the boost, but exhaustRoot stays
							// active.
							ps.Stop();
						}
					}
				}
			}
		}	
			
		base.FixedUpdate();
	}

	public override void SetupWeaponPhysics (WeaponPhysicsData data)
	{
		
		base.SetupWeaponPhysics(data);
		
		if (data != null)
		{
			minThrustForce = data.MinForce;
			maxThrustForce = data.MaxForce;
			thrustDuration = data.ForceDuration;
		}
	}
	
	public override bool IsAccelerating()
	{
		if (thrusting)
		{
			return true;
		}
		
		return base.IsAccelerating();
	}

	public override bool OnEnemyProjectileTap ()
	{
		return OnScreenTap();
	}

}
