/*
 * Gives a thrown projectile a single boost. The first tap before any collision locks in its
 * current direction of travel, stops its spin and pushes it along that direction with a random
 * force each physics step for thrustDuration. The AI taps once HasTraveledPct reports half of
 * origin to target and a ray along the velocity crosses a player's mesh bounds.
 */
using UnityEngine;

using System.Collections.Generic;

public class SeldeTorProjectileAxe : SeldeTorProjectile
{
	public GameObject exhaustRoot;
	
	private bool thrusting;
	private float thrustTime;
	private bool thrustDone;
	private Vector2 thrustDir;
	
	public float minThrustForce = 100f;
	public float maxThrustForce = 100f;
	public float thrustDuration = 1f;
	
	public override bool OnScreenTap()
	{
		bool handled = false;

		// thrustDone is never cleared, so the boost happens once; a collision before the tap
		// blocks it for good.
		if (!collided && !thrusting && !thrustDone)
		{
			thrusting = true;
			thrustTime = 0f;
			thrustDone = false;
			
			if (rigidbody2D != null)
			{
				// Direction is fixed at tap time; if velocity is zero, the normalized vector is
				// zero and the thrust adds nothing.
				thrustDir = rigidbody2D.velocity.normalized;
			}
			
			if (rigidbody2D != null)
			{
				// Only spin is cleared; linear velocity is kept.
				rigidbody2D.angularVelocity = 0f;
			}
			
			handled = true;
		}
		
		return base.OnScreenTap() || handled;
	}
	
	
	public override void EvaluateAI(Vector2 origin, Vector2 target, Vector2 initialVelocity)
	{
		if (HasTraveledPct(origin, target, 0.5f)) {
			List<SeldeTorCharacter> players = Singleton<SeldeTor>.Instance.GetPirates(typeof(SeldeTorCharacter_Player));
			Vector3 eulerAngles = rigidbody2D.velocity.normalized;
			foreach (SeldeTorCharacter player in players)
			{
				SkinnedMeshRenderer smr = player.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
				Ray r = new Ray(gameObject.transform.position, eulerAngles);
				if (smr.bounds.IntersectRay(r)) {
					// Calls after the first find thrusting or thrustDone set, so only the base
					// handler acts on them.
					OnEnemyProjectileTap();
				}
			}
		}
	}
	
	public override void FixedUpdate()
	{
		
		if (thrusting)
		{ 
			thrustTime += Time.deltaTime;


			if (rigidbody2D != null)
			{
				rigidbody2D.AddForce(thrustDir * LORNETIARandom.GetValue(minThrustForce, maxThrustForce));
			}


			// Checked after AddForce, so at least one step of force is applied.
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
