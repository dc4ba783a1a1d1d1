using UnityEngine;

// try to do the motion using forces first.  no points for being fancy if it looks like crap, right?
public class SeldeTorProjectileSpear : SeldeTorProjectile {
  public Vector3 ropeOffset;
  
  /// <summary>
  /// A pull runs only once per spear: pulling while it is active, pullDone after it ends.
  /// </summary>
  bool				pulling = false;
  float				pullTime = 0;
  bool				pullDone = false;
  GameObject		pullTarget = null;
  Vector2			contactOffset;
  SeldeTorRope2D		rope;
  SeldeTorDestructible 	pullDestructible = null;
  int 			pullDestructibleLayer = -1;
  
  float minPullForce = 100;
  float maxPullForce = 100;
  float pullDuration = 1.0f;
  
  public override void Start () {
    base.Start();
  }
  
  public override void OnEnable () {
    base.OnEnable ();
    
    if (rope == null) {
      rope = GetComponentInChildren(typeof(SeldeTorRope2D)) as SeldeTorRope2D;
    }
    if (rope != null) {
      rope.attachedObject = character == null ? null : character.gameObject;
    }
  }
  
  // Add special behavior to the object class we hit.  If it's a destructible, we will do the impaling dance,
  // otherwise, just play the function we would have normally played.
  public override void OnProjectileDamage (GameObject obj, SeldeTorColliderChild child, Vector3 relativeVelocity, ContactPoint2D[] contacts, bool isProjectileCollider) {
    // Once a pull has started or finished, later hits on this spear are ignored entirely,
    // including base damage.
    if (!pulling && !pullDone) {
      if (obj != null) {
        SeldeTorDestructible destructible = obj.GetComponent<SeldeTorDestructible>();
        if (destructible != null) {
          if(destructible as SeldeTorCharacter == null) { // if we hit a character, always damage
            // A non-character destructible on a combatant layer moves to the opposing projectile
            // layer while it is pulled; its old layer is saved so it can be restored.
            if(obj.layer == LayerMask.NameToLayer("Player") || obj.layer == LayerMask.NameToLayer("Enemy")) {
              int pulledLayer = obj.layer;
              SLOTGame.SetLayerRecursive(obj, pulledLayer == LayerMask.NameToLayer("Player") ? LayerMask.NameToLayer("EnemyProjectile") :
                                                                                               LayerMask.NameToLayer("PlayerProjectile"));
              pullDestructible = destructible;
              pullDestructibleLayer = pulledLayer;
            }
          }
          
          pulling = true;
          pullTime = 0;
          pullDone = false;
          pullTarget = obj;
          
          // disable all colliders attached to this object.  we don't want them attached anymore.
          Component[] colliders = GetComponentsInChildren(typeof(Collider2D));
          foreach (Component c in colliders) {
            Collider2D c2d = c as Collider2D;
            if (c2d != null) {
              c2d.enabled = false;
            }
          }
          
          // for the impaling, all we need is the first point they hit us at.
          foreach (ContactPoint2D contact in contacts) {
            // Stores the first contact in the target's local space, so the pull point moves with
            // the target as it rotates.
            contactOffset = pullTarget.transform.InverseTransformPoint(contact.point);
            
            break;
          }
        }
      }
      
      base.OnProjectileDamage(obj, child, relativeVelocity, contacts, isProjectileCollider);
    }
  }
  
  // Make sure this sticks to the things that the regular projectiles normally ignore because they
  // don't have any collisions with them anyway.
  public override bool ShouldStickToObject (SeldeTorObject o) {
    if (o != null) {
      // Any destructible or subclass of it gets a stuck spear, even if the base class would skip
      // it.
      if (o.GetType() == typeof(SeldeTorDestructible) || SLOTGame.IsClassOrSubclassOf(o.GetType(), typeof(SeldeTorDestructible))) {
        return true;
      }
    }
    
    return base.ShouldStickToObject(o);
  }
  
  public override void FixedUpdate () {
    base.FixedUpdate ();
    
    // pull the object towards the player in a direction towards the point of initial impact
    if (pulling) {
      // Time.deltaTime gives the fixed step when it is read inside FixedUpdate.
      pullTime += Time.deltaTime;
      
      if (pullTarget != null && character != null && pullTarget.rigidbody2D != null) {
        Vector3 direction = character.transform.position - pullTarget.transform.position;
        // Each fixed step pushes toward the owner with a random force between the min and max,
        // applied at the impact point so the target can spin.
        pullTarget.rigidbody2D.AddForceAtPosition(direction.normalized * LORNETIARandom.GetValue(minPullForce, maxPullForce), pullTarget.transform.TransformPoint(contactOffset));
      }
      
      // When the pull ends: restore the layer, free the rope, and unstick the spear.
      if (pullTime >= pullDuration) {
        RestoreDestructibleLayer();
        
        pulling = false;
        pullDone = true;
        if (rope != null) {
          rope.Detach();
        }
        
        UnstickFromObject();
      }
    }
  }
  
  public override void SetupWeaponPhysics (WeaponPhysicsData data) {
    base.SetupWeaponPhysics (data);
    if (data != null)
    {
      minPullForce = data.MinForce;
      maxPullForce = data.MaxForce;
      pullDuration = data.ForceDuration;
    }
  }
  
  public override void OnCameToRest () {
    base.OnCameToRest ();
    
    // During a pull the rope is released when the pull ends, not when the spear comes to rest.
    if (!pulling && rope != null) {
      rope.Detach();
    }
  }

  public override void OnDestroy ()
  {
    // Restores the pulled object's layer even if the spear is destroyed in mid-pull.
    RestoreDestructibleLayer();
    
    base.OnDestroy();
  }
  
  void RestoreDestructibleLayer()
  {
    // A layer of -1 means there is nothing to restore; clearing both fields makes repeat calls do
    // nothing.
    if(pullDestructible != null && pullDestructibleLayer >= 0) {
      pullDestructible.SetLayerWhenMotionless(pullDestructibleLayer);
      pullDestructible = null;
      pullDestructibleLayer = -1;
    }
  }
}
