/*
 * A tap, or an AI call that routes to it, starts a one-way sequence. The projectile first freezes:
 * its spin is zeroed, the body turns kinematic and a scale tween plays for freezeDuration. It is
 * then pushed straight down (negative y) by a random force each physics step for thrustDuration,
 * and then it stops. SetupWeaponPhysics supplies the force range and the duration. The AI fires
 * the tap when a downward ray reaches its target before the ship collider.
 */
using UnityEngine;

using System.Collections.Generic;

public class SeldeTorProjectileAnchor : SeldeTorProjectile
{
	/// <summary>
	/// State only moves forward, None to Freezing to Thrusting to Done; nothing sets it back to
	/// None.
	/// </summary>
	private enum AnchorState
	{
		None,
		Freezing,
		Thrusting,
		Done
	}

	private const float freezeDuration = .4f;
	public float thrustDuration;
	private AnchorState anchorState;
	private float thrustTime;
	private TweenScale tweenScale;
	
	public float minThrustForce = 100f;
	public float maxThrustForce = 100f;
	
	public override void Awake()
	{
		tweenScale = GetComponentInChildren<TweenScale>();
		if (tweenScale != null)
		{
			tweenScale.enabled = false;
		}
		base.Awake();
	}
	
	public override bool OnScreenTap()
	{
		bool handled = false;

		// Only the first tap starts the sequence; later taps reach just the base handler.
		if (anchorState == AnchorState.None)
		{
	// Freeze. Rotate to 0.
			anchorState = AnchorState.Freezing;
			thrustTime = 0f;
			
			Vector3 localEulerAngles = transform.localEulerAngles;
			localEulerAngles.z = 0f;
			transform.localEulerAngles = localEulerAngles;
			
			if (rigidbody2D != null)
			{
				rigidbody2D.velocity = Vector2.zero;
				rigidbody2D.angularVelocity = 0f;
				// While kinematic the body ignores gravity and forces; FixedUpdate turns this off
				// when the freeze ends.
				rigidbody2D.isKinematic = true;
			}
			
			faceDirectionOfTravel = true;
			
			if (tweenScale != null)
			{
				tweenScale.duration = freezeDuration;
				tweenScale.enabled = true;
				tweenScale.Play();
			}
			
			handled = true;
		}
		
		// Base is on the left of ||, so it runs on every tap; the result is true if either side
		// handled it.
		return base.OnScreenTap() || handled;
	}
	
	public override void EvaluateAI(Vector2 origin, Vector2 target, Vector2 initialVelocity)
	{
		List<SeldeTorCharacter> players = Singleton<SeldeTor>.Instance.GetPirates(typeof(SeldeTorCharacter_Player));
		Vector3 eulerAngles = new Vector3 (0.0f, -1.0f, 0.0f);
		RaycastHit2D[] hits = Physics2D.RaycastAll(gameObject.transform.position, eulerAngles);
		foreach (RaycastHit2D i in hits)
		{
			if (i.collider != null)
			{
				if (i.collider == APBattleStage.GetInstance().ShipCollider)
				{
					// Hits past the ship collider are not checked, so a target beyond the ship
					// never triggers the tap.
					break;
				}
				if (mAITarget != null && i.collider == mAITarget.gameObject.collider2D)
				{
					OnEnemyProjectileTap();
				}
			}
		}
	}

	public override Vector3 SelectAITarget()
	{
		Vector3 eulerAngles = base.SelectAITarget();
		// Raises the base aim point by 7 units on y and leaves x and z as they are.
		eulerAngles.y += 7.0f;
		return eulerAngles;
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	public override void FixedUpdate()
	{
		switch (anchorState)
		{
		case AnchorState.Freezing:
			thrustTime += Time.deltaTime;
			
			// Time.deltaTime here is the fixed step, so with a step of 0.02 s the freeze lasts 20
			// steps.
			if (thrustTime >= freezeDuration)
			{
				anchorState = AnchorState.Thrusting;
				thrustTime = 0f;
				 
				if (rigidbody2D != null)
				{
					// The step that ends the freeze adds no thrust; force starts on the next step.
					rigidbody2D.isKinematic = false;
				}
			}
		    break;
			
		case AnchorState.Thrusting:
			thrustTime += Time.deltaTime;
			
			if (rigidbody2D != null)
			{
				Vector2 thrustDir = new Vector2(0f,-1.0f);
				rigidbody2D.AddForce(thrustDir * LORNETIARandom.GetValue(minThrustForce, maxThrustForce));
			}
			
			// The check comes after AddForce, so even a thrustDuration of 0 gets one step of
			// force.
			if (thrustTime >= thrustDuration)
			{
				anchorState = AnchorState.Done;
			}
			break;
			
		default:
			break;
		}
		
		base.FixedUpdate();
	}

	public override void SetupWeaponPhysics (WeaponPhysicsData data)
	{
		base.SetupWeaponPhysics(data);
		
		// A null data keeps the inspector values.
		if (data != null)
		{
			minThrustForce = data.MinForce;
			maxThrustForce = data.MaxForce;
			thrustDuration = data.ForceDuration;
		}
	}
	
	public override bool IsAccelerating()
	{
		if (anchorState != AnchorState.None && anchorState != AnchorState.Done)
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
