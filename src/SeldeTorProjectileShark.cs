/*
 * Makes a projectile of type 0 start flapping on its first collision. The sprite animator turns
 * on, the "Contact" trigger fires and random impulses are applied at random offsets. Later
 * collisions and motionless physics steps flap again, at most once per rendered frame. Flapping
 * stops after BounceCount flaps or ForceDuration seconds, and a negative value turns either limit
 * off. The audio starts on the first collision and stops when flapping ends or the object is
 * destroyed.
 */
using UnityEngine;


public class SeldeTorProjectileShark : SeldeTorProjectile
{
	/// <summary>
	/// 0 starts flapping on contact; 1 never flaps.
	/// </summary>
	public int type;
	
	private bool flapping;
	private SeldeTorSpriteAnimator spriteAnimator;
	private Animator anim;
	
	private int flapCount;
	
	private float flapStartTime = -1;
	
	private int lastFlapFrame = -1;
	
	bool flapsoundStarted = false;
	
	public override void Start()
	{
		spriteAnimator = GetComponentInChildren(typeof(SeldeTorSpriteAnimator)) as SeldeTorSpriteAnimator;
		anim = GetComponentInChildren(typeof(Animator)) as Animator;
		if (spriteAnimator != null)
		{
			spriteAnimator.enabled = false;
		}
		
		base.Start();
	}
	
	public override void CollisionEnter2D(Collision2D other)
	{
		// base.CollisionEnter2D runs last, so collided here reflects the state before this
		// contact.
		if (!collided)
		{
			switch (type)
			{
			// Wait until the first collision to start flapping.
			case 0:
				if (!flapping)
				{
					flapping = true;
					flapStartTime = Time.time;
					if (spriteAnimator != null)
					{
						spriteAnimator.enabled = true;
					}
					if (anim != null)
					{
						anim.SetTrigger("Contact");
					}
					
					Flap(other.contacts);
				}
				break;
				
			case 1:
				break;
			}
		}
		else if (flapping)
		{
			Flap(other.contacts);
		}
		
		// The flap sound starts once per projectile, on the first collision of any type.
		if (flapsoundStarted == false)
		{
			flapsoundStarted = true;
			SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlaySound(audio);
		}
		
		base.CollisionEnter2D(other);
	}
	
	public override void FixedUpdate()
	{	
		base.FixedUpdate();
		
		if (flapping && weapon != null && weapon.WeaponPhysics != null)
		{
			// At rest it flaps on its own, so it keeps moving until a limit stops it.
			if (IsMotionless())
			{
				Flap();
			}
			
			// Time runs from the first flap; a negative ForceDuration disables this limit.
			if (weapon.WeaponPhysics.ForceDuration >= 0 && Time.time - flapStartTime >= weapon.WeaponPhysics.ForceDuration)
			{
				StopFlapping();
			}
		}
	}
	
    public override void OnDestroy()
    {
        base.OnDestroy();
        audio.Stop();
    }
	
	private void Flap(ContactPoint2D[] contacts = null)
	{
		// Time.frameCount counts rendered frames, so several physics steps or contacts in one
		// frame give one flap.
		if (lastFlapFrame == Time.frameCount)
		{
			return;
		}
		
		lastFlapFrame = Time.frameCount;
		
		if (rigidbody2D != null && weapon != null && weapon.WeaponPhysics != null)
		{
			WeaponPhysicsData phys = weapon.WeaponPhysics;
			
			// A uniform angle within half the range on each side of straight up: a range of 60
			// gives -30 to 30 degrees.
			float angle = LORNETIARandom.GetValue(-phys.ForceAngleRange * 0.5f, phys.ForceAngleRange * 0.5f) * Mathf.Deg2Rad; 
			
			Vector2 newDir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
			
			if (newDir.x != 0.0f || newDir.y != 0.0f)
			{
				// force holds the point where the push applies, offset at random by up to the
				// radius on x and y.
				Vector3 force = transform.position; 
				float radius = GetRadius();
				force.x += LORNETIARandom.GetValue(-radius, radius);
				force.y+= LORNETIARandom.GetValue(-radius, radius);
				rigidbody2D.AddForceAtPosition(newDir.normalized * LORNETIARandom.GetValue(phys.MinForce, phys.MaxForce), force);
			}
			
			flapCount++;
			
			// A negative BounceCount means no limit; with 3, flapping stops on the third flap.
			if (phys.BounceCount >= 0 && flapCount >= phys.BounceCount)
			{
				StopFlapping();
			}
		}
	}
	
	public override bool IsAccelerating()
	{
		if (flapping)
		{
			return true;
		}
		
		return base.IsAccelerating();
	}
	
	private void StopFlapping()
	{
		// Guarded so repeated calls do not fire the trigger or stop the audio again.
		if (flapping)
		{
			flapping = false;
			
			if (spriteAnimator != null)
			{
				spriteAnimator.SetFrame(0);
				spriteAnimator.enabled = false;
			}
			if (anim != null)
			{
				anim.SetTrigger("WiggleStop");
			}
			audio.Stop();
		}
	}
}
