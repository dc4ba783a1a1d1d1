/*
 * Turns this object into a circular trigger shield on the "Player" or "Enemy" layer that destroys
 * destructibles and projectiles from the other layer when they touch it. SetupShield reuses or
 * adds a CircleCollider2D, sizes it and sets the layer. Update reruns SetupShield whenever radius
 * or isPlayerControlled changes. Each destroyed object uses up one unit of duration, and the
 * shield destroys itself once duration reaches zero or less.
 */
using UnityEngine;

public class SeldeTorAbilityFXShield : SeldeTorAbilityFX
{
	public float	radius = 0.5f;
	public bool		isPlayerControlled = true;
	private bool	prevIsPlayerControlled;
	private float	prevRadius;
	public int		duration;
	public AudioClip	destroySound;
	private bool	firstupdate = true;

	void Start()
	{
		if (Application.isPlaying)
		{
			SetupShield();
		}
	}
	void SetupShield()
	{
		CircleCollider2D	cir = gameObject.GetComponent(typeof(CircleCollider2D)) as CircleCollider2D;
		if(cir == null)
		{
			cir = gameObject.AddComponent(typeof(CircleCollider2D)) as CircleCollider2D;
		}

		if (cir != null)
		{
			cir.center = Vector2.zero;
			cir.radius = radius;
		}

		gameObject.layer = LayerMask.NameToLayer((isPlayerControlled == true) ? "Player" : "Enemy");
	}

	void OnTriggerEnter2D ( Collider2D collider ) {

		// Contacts before the first Update are ignored, because firstupdate is cleared only in
		// Update.
		if (firstupdate == true)
		{
			return;
		}

		if (gameObject.layer == collider.gameObject.layer)
		{
			return;
		}
		
		bool 			isDestroyed = false;
		SeldeTorObject	go = collider.gameObject.GetComponent<SeldeTorObject>();
		if (go == null)
		{
			// Colliders on child objects are resolved to their parent game object through
			// SeldeTorColliderChild.
			SeldeTorColliderChild	child = collider.gameObject.GetComponent<SeldeTorColliderChild>();
			if (child != null)
			{
				go = child.colliderParent;
			}
		}
		// Characters are excluded, so only destructibles and projectiles are removed.
		if (go != null && ((go as SeldeTorCharacter) == null))
		{
			SeldeTorDestructible	destructible = go as SeldeTorDestructible;
			if (destructible != null)
			{
				destructible.ApplyDamage(destructible.currentHP, null, true, false);
				SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(destroySound);
				isDestroyed = true;
			}
			else
			{
				SeldeTorProjectile proj = go as SeldeTorProjectile;
				if (proj != null)
				{
					Destroy(go.gameObject);
					SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlayOneShot(destroySound);
					isDestroyed = true;
				}
			}
		}

		if (isDestroyed == true)
		{
			// With a duration of 3, the third destroyed object also removes the shield; with a
			// duration of 0 or less, the first one does.
			duration--;
			if (duration <= 0)
			{
				Destroy(gameObject);
			}
		}
	}

	void Update()
	{
		if (firstupdate == true)
		{
			firstupdate = false;
		}

		if (((Application.isPlaying) && 
			(radius != prevRadius)) || 
			(isPlayerControlled != prevIsPlayerControlled))
		{
			prevRadius = radius;
			prevIsPlayerControlled = isPlayerControlled;
			SetupShield();
		}
	}
}
