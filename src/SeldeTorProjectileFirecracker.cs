/*
 * Shows exhaust particles from the first tap. When that tap turns homing on, it also makes the
 * projectile face its direction of travel. The particles' start rotation follows the projectile's
 * z-rotation every frame and every physics step.
 */
using UnityEngine;


public class SeldeTorProjectileFirecracker : SeldeTorProjectile
{
	public ParticleSystem exhaustParticles;
	
	public override void Awake()
	{
		base.Awake();
		
		if (exhaustParticles != null)
		{
			exhaustParticles.gameObject.SetActive(false);
		}
	}	
	
	public override bool OnScreenTap()
	{	
		// Reads homing before and after the base tap to catch the moment homing switches on.
		bool wasHoming = homing;
		
		bool handled = base.OnScreenTap();
		
		if (!wasHoming && homing)
		{
			faceDirectionOfTravel = true;
		}
		
		if (exhaustParticles != null)
		{
			exhaustParticles.gameObject.SetActive(true);
			UpdateExhaustRotation();
		}
		return handled;
	}
	
	public override void Update()
	{
		base.Update();
		
		UpdateExhaustRotation();
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();
		
		
		UpdateExhaustRotation();
	}
	
	private void UpdateExhaustRotation()
	{

		if (exhaustParticles != null)
		{
			// Converts degrees to negated radians: a z angle of 90 gives -π/2.
			exhaustParticles.startRotation = -transform.localEulerAngles.z * Mathf.Deg2Rad;
		}
	}
}
