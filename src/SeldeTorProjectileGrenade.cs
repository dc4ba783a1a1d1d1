using UnityEngine;


public class SeldeTorProjectileGrenade : SeldeTorProjectile
{
	
	public override bool IsMotionless()
	{
		// Never get destroyed by rest since we don't want grenades to "wake up" midair.
		return false;
	}
	
}
