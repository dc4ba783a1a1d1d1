/*
 * Runs a two-stage blade. The first tap pins the projectile at its tap position, saves its
 * velocity, attaches a spinning effect and applies random torque each physics step for
 * spinDuration. A later tap, while activations remain under MaxActivations, releases it at the
 * saved speed toward the touch point or the AI target, which also becomes homingPosition. If the
 * spin times out for a player, it flies off in a random direction and the activations are used up.
 * The AI starts the spin within 10 units of its target, and the timeout releases it toward that
 * target.
 */
using UnityEngine;


public class SeldeTorProjectileScimitar : SeldeTorProjectile
{
	public float spinDuration;
	public GameObject spinningFX;
	private GameObject spinningFXObj;
	
	private bool spinning;
	private float spinTime;
	private bool spinDone;
	private Vector3 savePosition;
	private Vector3 saveVelocity;
	
	private TrailRenderer trailRenderer;
	private NcDetachParent detachParent;
	
	public float minTorque = 100f;
	public float maxTorque = 100f;
	
	/// <summary>
	/// Counts redirects made in the second branch; compared with MaxActivations.
	/// </summary>
	int activationCount;
	bool isAI;
	Vector2 AITarget;
	
	public override void Start()
	{
		trailRenderer = GetComponentInChildren(typeof(TrailRenderer)) as TrailRenderer;
		detachParent = GetComponentInChildren(typeof(NcDetachParent)) as NcDetachParent;
		
		if (trailRenderer != null )
		{
			trailRenderer.enabled = true;
		}
		if (detachParent != null )
		{
			detachParent.enabled = true;
		}
		isAI = false;
		base.Start();
	}
	
	public override bool OnScreenTap()
	{
		bool handled = false;
		
		// spinDone is never reset, so the spin stage happens at most once.
		if (!spinning && !spinDone)
		{
			spinning = true;
			spinTime = 0f;
			spinDone = false;
			
			// Re-applied in Update and FixedUpdate to hold the blade in place during the spin.
			savePosition = transform.position;
			
			if (rigidbody2D != null)
			{
				saveVelocity = rigidbody2D.velocity;
				rigidbody2D.velocity = Vector2.zero;
			}
			
			if (detachParent != null)
			{
				detachParent.m_bFollowParentTransform = false;
			}
			
			spinningFXObj = Instantiate(spinningFX, transform.position, spinningFX.transform.rotation) as GameObject;
			spinningFXObj.transform.parent = transform;
			
			handled = true;
		}
		else if (weaponPhysics != null 
				 && activationCount < weaponPhysics.MaxActivations)
		{
			activationCount++;
				
			spinning = false;
			spinDone = true;
			
			Destroy(spinningFXObj);
			faceDirectionOfTravel = false;

			if (rigidbody2D != null)
			{
				Vector3 mouseWorldCoordinate;
				if (isAI) {
					mouseWorldCoordinate = AITarget;
				} else {
				// The touch position goes through the UI camera; z is then set to the projectile's
				// z so the direction stays in the play plane.
				mouseWorldCoordinate = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
				}
				mouseWorldCoordinate.z = transform.position.z;
				homingPosition = mouseWorldCoordinate;
				Vector2 newDir = mouseWorldCoordinate - transform.position;
				// Keeps the saved speed and changes only direction: a saved velocity of (3,4) with
				// a target straight above gives (0,5).
				rigidbody2D.velocity = saveVelocity.magnitude * newDir.normalized;
				
			}
			
			handled = true;
		}
		
		return base.OnScreenTap() || handled;
	}
	
	public override void EvaluateAI(Vector2 origin, Vector2 target, Vector2 initialVelocity)
	{
		Vector3 position = gameObject.transform.position;
		Vector2 p = new Vector2 (position.x, position.y);
		if ((target - p).magnitude < 10.0f && !spinning) {
			AITarget = target;
			isAI = true;
			OnEnemyProjectileTap();
		}
	}
	
	public override void Update()
	{
		if (spinning)
		{
			// Done in both Update and FixedUpdate so neither a frame nor a physics step moves the
			// pinned blade.
			transform.position = savePosition;
			rigidbody2D.velocity = Vector2.zero;
		}
		
		base.Update ();
		
		if (spinDone)
		{
			UpdateHomingTarget();
			
			// The homing marker is removed once the blade is at rest; otherwise it is shown.
			if (IsMotionless())
			{
				DestroyHomingTarget();
 			}
			else if (homingTargetObj != null)
			{
				homingTargetObj.SetActive(true);
			}
		}
	}
	
	public override void FixedUpdate()
	{
		if (spinning)
		{ 	
			spinTime += Time.deltaTime;
			
			transform.position = savePosition;
			rigidbody2D.velocity = Vector2.zero;
			
			if (rigidbody2D != null)
			{
				// Spin sign is the opposite of the saved horizontal direction: a blade moving
				// right gets negative torque.
				rigidbody2D.AddTorque(LORNETIARandom.GetValue(minTorque, maxTorque) * (saveVelocity.x > 0f ? -1 : 1));
			}


			if (spinTime >= spinDuration)
			{
				if (isAI) {
					// For the AI, the timeout acts as the second tap and releases the blade toward
					// AITarget.
					OnEnemyProjectileTap();
					Destroy(spinningFXObj);
				} else {
					spinning = false;
					spinDone = true;

					Destroy(spinningFXObj);
					faceDirectionOfTravel = false;

					if (weaponPhysics != null)
					{
						// A player timeout uses up every redirect, so later taps no longer enter
						// the redirect branch.
						activationCount = weaponPhysics.MaxActivations;
					}

					if (rigidbody2D != null)
					{
						float angle = LORNETIARandom.GetValue(0, 360) * Mathf.Deg2Rad;
						// An angle of 0 gives (0,1), straight up; 90 degrees gives (1,0).
						Vector2 newDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
						rigidbody2D.velocity = saveVelocity.magnitude * newDir;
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
			minTorque = data.MinForce;
			maxTorque = data.MaxForce;
			spinDuration = data.ForceDuration;
		}
	}
	
	public override bool IsAccelerating()
	{
		if (spinning)
		{
			return true;
		}
		
		return base.IsAccelerating();
	}

		
	public override bool OnEnemyProjectileTap ()
	{
		return OnScreenTap();
	}

	public override bool IsMotionless ()
	{
		// A pinned blade has zero velocity, so it is reported as moving to keep the rest check
		// from ending it.
		if (spinning)
		{
			return false;
		}
		
		return base.IsMotionless();
	}
}
