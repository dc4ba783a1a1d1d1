/*
 * Teleports a projectile up to a limited number of times, and only when it moves fast enough. A
 * player tap moves it to the touched world point. The AI keeps the projectile's offset from its
 * last target and reapplies it around a random player. Each teleport spawns disappear and reappear
 * effects, leaves the old trail where it was, and starts a new one.
 */
using UnityEngine;

public class SeldeTorProjectileShuriken : SeldeTorProjectile {
  public int	maxTeleports = 5;
  
  public GameObject	disappearFX; // gameobject to instantiate when the shuriken disappears (beginning of teleport)
  public GameObject	reappearFX; // gameobject to instantiate when the shuriken reappears (end of teleport)
  
  int	teleportCount = 0;
  
  GameObject 		trailFX = null;
  NcDetachParent 	detachParent = null;

  float 			AITime = 0;
  /// <summary>
  /// Starts as the AI target on the first AI teleport, then becomes the chosen player's position on
  /// each enemy teleport.
  /// </summary>
  Vector3 			currentTarget;
  bool				firstTime = true;
  
  public override void Start () {
    base.Start();

    // Caches the child trail and its detach component so each teleport can release the current
    // trail.
    TrailRenderer trail = GetComponentInChildren(typeof(TrailRenderer)) as TrailRenderer;
    if(trail != null) {
      trailFX = trail.gameObject;
      detachParent = trailFX.GetComponent(typeof(NcDetachParent)) as NcDetachParent;
    }
  }

  public override bool OnScreenTap() {
    bool retVal = false;
    if(teleportCount < maxTeleports) {
      // Make sure the shuriken has enough velocity to perform the teleport.
      // This prevents users just holding down the button on one side of the screen and never losing a shuriken.
      if (weaponPhysics.MinActivationVelocity < 0 || (rigidbody2D != null && rigidbody2D.velocity.sqrMagnitude >= weaponPhysics.MinActivationVelocity * weaponPhysics.MinActivationVelocity)) {
        teleportCount++;
        if(detachParent != null) {
          detachParent.m_bFollowParentTransform = false;
        }
        
        if(disappearFX != null) {
          SLOTGame.InstantiateFX(disappearFX, transform.position, transform.rotation);
        }
        
        // find where the screen was tapped and move the shuriken to that point
        Vector3 v = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
        v.z = transform.position.z;
        transform.position = v;

        if(reappearFX != null) {
          SLOTGame.InstantiateFX(reappearFX, transform.position, transform.rotation);
        }
        
        if(trailFX != null) {
          // Spawns a copy of the current trail at the new position and parents it here. Its detach
          // component is set to follow again, so the next teleport can leave it behind in turn.
          trailFX = SLOTGame.InstantiateFX(trailFX, transform.position, transform.rotation) as GameObject;
          if(trailFX != null) {
            trailFX.transform.parent = transform;
            detachParent = trailFX.GetComponent(typeof(NcDetachParent)) as NcDetachParent;
            if(detachParent != null) {
              detachParent.m_bFollowParentTransform = true;
            }
          }
        }
        
        retVal = true;
      }
    }
    // The base tap runs on every call, even when no teleport happens.
    return base.OnScreenTap() || retVal;
  }

  public override void EvaluateAI (Vector2 origin, Vector2 target, Vector2 initialVelocity) {
    // Flight time is horizontal distance divided by horizontal speed. For example, 10 units at 5
    // per second gives 2 seconds, and with maxTeleports 5 the teleports are spaced 2/6 seconds
    // apart, about 0.33 seconds.
    float timeToTarget = (target.x - origin.x)/initialVelocity.x;

    //teleport shuriken uniformly during projectile journey
    if (AITime > timeToTarget / (maxTeleports + 1)) {
      if(firstTime) {
        firstTime = false;
        currentTarget = new Vector3(target.x, target.y, 0);
      }
      OnEnemyProjectileTap();

      AITime = 0;

    } else {
      AITime += Time.deltaTime;
    }
  }
  
  public override bool OnEnemyProjectileTap() {
    bool retVal = false;
    if(teleportCount < maxTeleports) {
      // Squared values are compared to avoid a square root. With a minimum of 2, the squared speed
      // must be at least 4. A negative minimum turns the check off.
      if (weaponPhysics.MinActivationVelocity < 0 || (rigidbody2D != null && rigidbody2D.velocity.sqrMagnitude >= weaponPhysics.MinActivationVelocity * weaponPhysics.MinActivationVelocity)) {
        teleportCount++;
        if(detachParent != null) {
          detachParent.m_bFollowParentTransform = false;
        }
        
        if(disappearFX != null) {
          SLOTGame.InstantiateFX(disappearFX, transform.position, transform.rotation);
        }
          
        // find where the shuriken is about to land and move it
        Vector3 dist = gameObject.transform.position - currentTarget;
        SeldeTorCharacter_Player player = Singleton<SeldeTor>.Instance.GetRandomPlayer();
        currentTarget = player.gameObject.transform.position;
        Vector3 v = currentTarget + dist;
        v.z = transform.position.z;
        transform.position = v;
        
        if(reappearFX != null) {
          SLOTGame.InstantiateFX(reappearFX, transform.position, transform.rotation);
        }
        
        if(trailFX != null) {
          trailFX = SLOTGame.InstantiateFX(trailFX, transform.position, transform.rotation) as GameObject;
          if(trailFX != null) {
            trailFX.transform.parent = transform;
            detachParent = trailFX.GetComponent(typeof(NcDetachParent)) as NcDetachParent;
            if(detachParent != null) {
              detachParent.m_bFollowParentTransform = true;
            }
          }
        }
        
        retVal = true;
      }
    }
    // Unlike the player tap, this path does not call the base tap.
    return retVal;
  }

  public override void SetupWeaponPhysics (WeaponPhysicsData data) {
    base.SetupWeaponPhysics (data);
    
    if (data != null) {
      maxTeleports = data.MaxActivations;
    }
  }
}
