/*
 * Holds a slingshot weapon's launch settings and releases delayed secondary projectiles.
 * SetupWeaponPhysics copies the projectile count, spread step and angular velocity range from a
 * WeaponPhysicsData. launchVelocity derives the launch speed from that data's range plus the
 * character's range modifier. QueueSecondaryProjectile stores launch parameters with a delay.
 * Update counts each delay down by frame time and launches the item through
 * LaunchSecondaryProjectile once it reaches zero, placed relative to its parent projectile if one
 * was given.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeldeTorWeapon : MonoBehaviour
{
  [System.Serializable]
public class WeaponFlags {
	public bool ballistic 	= false;
	public bool ice 				= false;
	public bool explosive 	= false;
	public bool incendiary 	= false;
	public bool piercing 		= false;
	public bool multi 			= false;
	public bool homing 			= false;
	public bool returning 	= false;
	public bool bouncing 		= false;
	public bool whirlwind 	= false;
}

	public GameObject defaultProjectilePrefab;
	
	public WeaponFlags weaponFlags;
	
	public float maxSlingshotRadius; // how stretched can the slingshot go?	
	public float minAngularVelocity; // angular velocity of the projectile before it is launched
	public float maxAngularVelocity;  // angular velocity of the projectile before is is launched, depending on how far stretched it is
	
	public AudioClip shootReadySound;
	public GameObject shootFX;
	public Transform shootFXAttachPoint;
	public AudioClip shootSound;
	public AudioClip impactSound;
	public SeldeTorCharacter character;

	public int projectileCount = 1;
	/// <summary>
	/// SetupWeaponPhysics overwrites this from the spread angle and launch count.
	/// </summary>
	public float launchAngleOffset = 11.25f;
	
	private WeaponPhysicsData weaponPhysics = null;
	
	private List<SecodaryProjectileQueueItem> secondaryProjectileQueue = new List<SecodaryProjectileQueueItem>();
	
	private class SecodaryProjectileQueueItem {
		public float delay;
		public GameObject prefab;
		public Vector2 pos;
		public Quaternion rot;
		public float mass;
		public Vector2 initialVelocity;
		public float angularVelocity;
		public int layer;
		public SeldeTorProjectile parent;
		public float minExplosionRadius;
		public float maxExplosionRadius;
		public float explosionDuration;
	}
	
	public WeaponPhysicsData WeaponPhysics {
		get {
			return weaponPhysics;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// check to see if we have any secondary projectiles queued up
		for(int index = secondaryProjectileQueue.Count - 1; index >= 0; index--){
			SecodaryProjectileQueueItem item = secondaryProjectileQueue[index];
			
			if(item != null){
				item.delay -= Time.deltaTime;
				
				if(item.delay <= 0.0f){
					bool valid = true;
					Vector3 pos = Vector3.zero;
					Quaternion rot = Quaternion.identity;
					
					// calculate position and rotation
					if(item.parent != null){
						// If the parent has already collided, its queued children are cancelled
						// unless it allows them after collision; either way, the item leaves the
						// queue.
						if(item.parent.Collided && !item.parent.allowSecondaryProjectilesAfterCollision){
							valid = false;
						}
						else{
							// With a parent, item.pos is a local offset converted to world space,
							// and the parent's current rotation replaces item.rot.
							pos = item.parent.transform.TransformPoint(item.pos);
							rot = item.parent.transform.rotation;
						}
					}
					else{
						pos = item.pos;
						rot = item.rot;
					}
					
					// if the projectile is valid
					if(valid){
						// launch the projectile
						LaunchSecondaryProjectile(item.prefab, pos, rot, item.mass, item.initialVelocity, item.angularVelocity, item.layer, item.minExplosionRadius, item.maxExplosionRadius, item.explosionDuration);
					}

					// remove it from the queue
					secondaryProjectileQueue.Remove(item);
				}
			}
		}
	}
	
	public void SetupWeaponPhysics(WeaponPhysicsData data){
		weaponPhysics = data;
		
		if(data != null){
			projectileCount = data.LaunchNum;
			// Divides the spread by the count, or by the count minus one when the count is odd: 3
			// projectiles over 30 gives 15, 4 over 30 gives 7.5, and fewer than 2 gives 0.
			launchAngleOffset = data.LaunchNum < 2 ? 0 : data.SpreadAngle / (data.LaunchNum - (data.LaunchNum % 2 == 1 ? 1 : 0));
			minAngularVelocity = data.MinLaunchAngularVelocity;
			maxAngularVelocity = data.MaxLaunchAngularVelocity;
		}
	}
	
	public float launchVelocity{
		get{
			// The speed is zero until both weapon physics and a character are set.
			if(weaponPhysics != null && character != null){
	  		return SeldeTorProjectile.CalcInitialVelocity(weaponPhysics.LaunchRange + character.RangeMod); // initial force
	  	}
	  
	    return 0.0f;
	  }
	}
	
	public GameObject LaunchSecondaryProjectile(GameObject prefab, Vector2 pos, Quaternion rot, float mass, Vector2 initialVelocity, float angularVelocity, int layer, float minExplosionRadius, float maxExplosionRadius, float explosionDuration){
 		// Secondary projectiles reuse this weapon's physics data and character.
 		return SeldeTor.LaunchProjectile(prefab, pos, rot, mass, initialVelocity, angularVelocity, layer, minExplosionRadius, maxExplosionRadius, explosionDuration, this, weaponPhysics, character, null, true);
	}

	/// <summary>
	/// Nothing launches until Update runs, and a delay of zero or less fires on the next Update.
	/// </summary>
	public void QueueSecondaryProjectile(float delay, GameObject prefab, Vector2 pos, Quaternion rot, float mass, Vector2 initialVelocity, float angularVelocity, int layer, SeldeTorProjectile parent, float minExplosionRadius, float maxExplosionRadius, float explosionDuration){
		SecodaryProjectileQueueItem newItem = new SecodaryProjectileQueueItem();
		
		newItem.delay = delay;
		newItem.prefab = prefab;
		newItem.pos = pos;
		newItem.rot = rot;
		newItem.mass = mass;
		newItem.initialVelocity = initialVelocity;
		newItem.angularVelocity = angularVelocity;
		newItem.layer = layer;
		newItem.parent = parent;
		newItem.minExplosionRadius = minExplosionRadius;
		newItem.maxExplosionRadius = maxExplosionRadius;
		newItem.explosionDuration = explosionDuration;
		
		secondaryProjectileQueue.Add(newItem);
	}
}
