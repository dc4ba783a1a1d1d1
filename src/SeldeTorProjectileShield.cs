/*
 * Turns a projectile into a shield on its first tap: it stops moving, goes kinematic on the
 * owner's layer and gets a looping effect, and the next collision destroys it. Tapping starts a
 * counter that FixedUpdate and Update step back to zero, so collisions in the frames right after
 * the tap still reach the base projectile handling. The AI taps when the projectile is halfway to
 * its target.
 */
using UnityEngine;

public class SeldeTorProjectileShield : SeldeTorProjectile {
  public GameObject	destroyShieldFX;
  public GameObject	stayShieldFX;
  public GameObject	stayShieldFXMirrored;
  
  bool	frozen = false;
  /// <summary>
  /// Goes from 0 to 1 on the freezing tap, then to 2 in the next FixedUpdate and back to 0 in the
  /// next Update. While it is nonzero, collisions go to the base class and do not destroy the
  /// shield.
  /// </summary>
  int	invincible = 0;
  
  public override bool OnScreenTap() {
    bool f = false;
    
    if (!frozen && rigidbody2D != null) {
      frozen = true;
      invincible++;
      
      if (character != null) {
        SLOTGame.SetLayerRecursive(gameObject, LayerMask.NameToLayer( character.IsPlayerControlled() ? (character.InTutorial ? "TutorialPlayer" : "Player") :
                                                                                                        (character.InTutorial ? "TutorialEnemy" : "Enemy")));
      }
      
      rigidbody2D.isKinematic = true;
      
      // A negative x scale means the projectile is flipped, so the mirrored effect is used.
      GameObject shieldFX = Mathf.Sign(transform.localScale.x) < 0 ? stayShieldFXMirrored : stayShieldFX;
      if (shieldFX != null) {
        Transform t = transform.InstantiateAsChild(shieldFX.transform);
        ParticleSystem[] psArr = t.GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem ps in psArr) {
          ps.startSize *= weapon.WeaponPhysics.ScaleOnTap / 2;
        }
        if(t != null) {
          ParticleSystem psa = t.GetComponentInChildren<ParticleSystem>();
          if(psa != null) {
            psa.startRotation = -transform.localEulerAngles.z * Mathf.Deg2Rad;
          }
          t.gameObject.AddComponent<NcDetachParent>();
        }
      }
        
      f = true;
    }
    
    bool retVal = base.OnScreenTap();
    // ScaleOnTap runs only when this call froze the shield and the base tap handled nothing.
    if(!retVal && f) {
      ScaleOnTap();
    }
    return retVal || f;
  }
  
  public override void EvaluateAI (Vector2 origin, Vector2 target, Vector2 initialVelocity) {
    if (HasTraveledPct(origin, target, .5f)) {
      OnEnemyProjectileTap();
    }
  }
  
  public override bool OnEnemyProjectileTap() {
    return OnScreenTap();
  }
  
  public override void CollisionEnter2D (Collision2D other) {
    if (frozen && invincible == 0) {
      Destroy(gameObject);
      
      if (destroyShieldFX != null) {
        GameObject.Instantiate(destroyShieldFX, transform.position, destroyShieldFX.transform.rotation);
      }
    }
    else {
      base.CollisionEnter2D (other);
    }
  }
  
  public override void FixedUpdate () {
    base.FixedUpdate ();
    
    if (frozen && invincible == 1) {
      invincible = 2;
    }
  }
  
  public override void Update () {
    base.Update ();
    
    if (frozen && invincible == 2) {
      invincible = 0;
    }
  }
}
