/*
 * Makes a projectile curve back toward the character that launched it. A tap adds a horizontal
 * push toward the character and spin torque. While it thrusts and is falling, it also gets an
 * upward lift that ramps up to most of gravity. The horizontal push is dropped once the projectile
 * is heading back at its launch speed. The thrust ends at thrustDuration or on a collision. The AI
 * taps when a ray at right angles to the velocity crosses a player's mesh bounds.
 */
using UnityEngine;

using System.Collections.Generic;

public class SeldeTorProjectileBoomerang : SeldeTorProjectile
{	
	/// <summary>
	/// Lift cancels at most 95% of gravity, so a returning boomerang still sinks slowly.
	/// </summary>
	private const float LIFT_PERCENTAGE = .95f;
	private const float LIFT_RAMPUP_TIME = 1f;
	private const float TORQUE = 100f;
	/// <summary>
	/// Extra torque is added every step for this many seconds after the tap.
	/// </summary>
	private const float TORQUE_DURATION = .5f;

	public GameObject exhaustRoot;
	
	private bool thrusting;
	private float thrustTime;
	private bool thrustDone;
	private Vector3 force;
	/// <summary>
	/// Negative means the descent has not begun; it is set the first time vertical velocity is at
	/// or below zero while thrusting.
	/// </summary>
	private float descentStartTime = -1f;
		
	private float launchVelocity;
	private Vector3 initialVelocity;
	private float tapStartTime;
	
	public float minThrustForce = 100f;
	public float maxThrustForce = 100f;
	public float thrustDuration = 1f;
	
	public override void Start()
	{	
		base.Start();
	}
	
	public override bool OnScreenTap()
	{
		bool handled = false;
		
		
		// The tap needs the launching character and a body, because the push direction and launch
		// speed come from them.
		if (!collided
			&& !thrusting
			&& !thrustDone
			&& character != null && rigidbody2D != null)
		{
			thrusting = true;
			thrustTime = 0f;
			thrustDone = false;
			
			launchVelocity = character.LaunchVelocity.magnitude;
			initialVelocity = rigidbody2D.velocity;			
			
			Vector3 dir = character.transform.position - transform.position;
			// With y zeroed the push is horizontal: a character at x 0 and a projectile at x 10
			// give a push toward -x. force.y stays 0 until the descent lift sets it.
			dir.y = 0;
			force = dir.normalized * LORNETIARandom.GetValue(minThrustForce, maxThrustForce);
			
			tapStartTime = Time.time;
			
			// If it is already falling at the tap, the lift ramp starts now; otherwise FixedUpdate
			// starts it when the descent begins.
			if (rigidbody2D.velocity.y <= 0 && descentStartTime < 0)
			{
				descentStartTime = Time.time;
			}
			else
			{				
				descentStartTime = -1;
			}
			
			// Torque follows the current spin direction; zero spin counts as positive.
			rigidbody2D.AddTorque(rigidbody2D.angularVelocity < 0f ? -TORQUE : TORQUE);
			handled = true;
		}
		
		return base.OnScreenTap() || handled;
	}
	
	public override void EvaluateAI(Vector2 origin, Vector2 target, Vector2 initialVelocity)
	{
		Vector3 position = gameObject.transform.position;
		Vector3 eulerAngles = rigidbody2D.velocity.normalized;
		float velocityFactor = (eulerAngles.y > 0 ? 1 : -1);
		// The cross product gives a vector at right angles to the velocity: moving straight up or
		// straight down, the ray points along +x.
		Vector3 rightAngleToV = Vector3.Cross(eulerAngles, new Vector3 (0f,0f,velocityFactor));
		List<SeldeTorCharacter> players = Singleton<SeldeTor>.Instance.GetPirates(typeof(SeldeTorCharacter_Player));
		foreach (SeldeTorCharacter player in players)
		{
			SkinnedMeshRenderer smr = player.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			Ray r = new Ray(gameObject.transform.position, rightAngleToV);
			if (smr.bounds.IntersectRay(r)) {
				OnEnemyProjectileTap();
			}
		}
	}
	
	public override void FixedUpdate()
	{
		if (thrusting ) 
		{
			if (Time.time - tapStartTime <= TORQUE_DURATION)
			{
				rigidbody2D.AddTorque(rigidbody2D.angularVelocity < 0f ? -TORQUE : TORQUE);
			}
			
			if (collided)
			{
				// A collision ends the thrust on this step without adding force.
				thrustTime = thrustDuration;
			}
			else
			{			
				// - Lift does not count for the x dir when anchor is traveling away from the pirate.
				// - Lift only counts if the anchor is decelerating towards the pirate.

		
				if (rigidbody2D != null)
				{
					// The horizontal push is zeroed only after travel has reversed on x and the
					// speed reaches the launch speed. With a launch speed of 10, that is
					// sqrMagnitude of 100. Since force is a field, it stays zero for the rest of
					// the thrust.
					if (Mathf.Sign(rigidbody2D.velocity.x) != Mathf.Sign(initialVelocity.x))
					{
						// Once the anchor reaches initial launch velocity, lose the lift (the mulligan).
						if (rigidbody2D.velocity.sqrMagnitude >= (launchVelocity * launchVelocity))
						{
							force.x = 0;
						}
					}
					
					if (rigidbody2D.velocity.y <= 0)
					{	
						if (descentStartTime < 0)
						{
							descentStartTime = Time.time;
						}
						
						float time = Time.time - descentStartTime;
						
						// Ramp into the gravity negation over time.
						float gravityNegationFactor = time / LIFT_RAMPUP_TIME;
						if (gravityNegationFactor > 1)
						{
							gravityNegationFactor = 1;
						}
								
						// Gravity y is negative, so this points up. With gravity -9.81, mass 1 and
						// factor 0.5, it gives about 4.66.
						force.y = -Physics.gravity.y * rigidbody2D.mass * LIFT_PERCENTAGE * gravityNegationFactor;
					}
				}
							
				thrustTime += Time.deltaTime;
				
				if (rigidbody2D != null)
				{
					rigidbody2D.AddForce(force);
				}
			}
			
			if (thrustTime >= thrustDuration)
			{
				thrusting = false;
				thrustDone = true;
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
