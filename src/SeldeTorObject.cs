/*
 * Base component for game objects. It announces itself to every ability effect on Awake, forwards
 * Unity's 2D collision and trigger messages to virtual methods, and tracks which objects it
 * touches. Each Update it can follow a transform it was attached to and, once motionless, switch
 * to a layer requested earlier. It keeps the projectiles stuck to it and unsticks them when
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeldeTorObject : MonoBehaviour
{
	public enum ObjectMaterial
	{
		None,
		Wood, 
		Glass, 
		Sand, 
		Foliage, 
		Stone,
		Steel,
		Volcanic_Obsidian,
		TNT,
		Flesh,
	}
	public SeldeTorObject.ObjectMaterial objectMaterial;
	
	/// <summary>
	/// When set, Update places the object at this transform's point attachedToOffset and, if
	/// attachedToDirection is non-zero, turns it to face that direction in the transform's space.
	/// </summary>
	private Transform attachedTo;
	private Vector3 attachedToOffset;
	private Vector3 attachedToDirection;
	/// <summary>
	/// Set in Start from the larger side of the combined 2D collider bounds; GetRadius returns zero
	/// before Start runs.
	/// </summary>
	private float radius;

	private List<SeldeTorProjectile> stuckProjectiles = new List<SeldeTorProjectile>();
	private HashSet<GameObject> collidingWith = new HashSet<GameObject>();

	/// <summary>
	/// Layer to switch to once IsMotionless holds; -1 means no switch is pending.
	/// </summary>
	private int motionlessLayer = -1;
	// Use this for initialization
	public virtual void Awake () 
	{
		List<SeldeTorAbilityFX> effects = SeldeTor.GetAbilityFXList();
		foreach(SeldeTorAbilityFX e in effects)
		{
			if(e!=null)
			{
				e.OnGameObjectCreated(this);
			}
		}
	}

	public virtual void Start () 
	{
		radius = CalcRadius();
	}
	
	// Update is called once per frame
	public virtual void Update () 
	{
		if(attachedTo!=null)
		{
			Vector3 newPos = attachedTo.TransformPoint(attachedToOffset);
			transform.position = newPos;
			if(attachedToDirection.x!=0 || attachedToDirection.y!=0 || attachedToDirection.z!=0)
			{
				Vector3 lookAt = attachedTo.TransformDirection(attachedToDirection);
				transform.LookAt(newPos+lookAt);
			}
		}
		if(motionlessLayer>=0 && IsMotionless())
		{
			SLOTGame.SetLayerRecursive(gameObject, motionlessLayer);
			// Reset so the switch happens only once for each SetLayerWhenMotionless call.
			motionlessLayer = -1;
		}
	}

	public virtual void FixedUpdate()
	{
	}
	
	// 2D collisions
	private void OnCollisionEnter2D(Collision2D other)
	{
		// The private Unity messages call the virtual versions, so subclasses override those
		// instead of the messages.
		CollisionEnter2D(other);
	}
	private void OnCollisionStay2D(Collision2D other)
	{
		CollisionStay2D(other);
	}
	private void OnCollisionExit2D(Collision2D other)
	{
		CollisionExit2D(other);
	}
	
	
	// 2D triggers
	private void OnTriggerEnter2D(Collider2D other)
	{
		TriggerEnter2D(other);
	}
	private void OnTriggerStay2D(Collider2D other)
	{
		TriggerStay2D(other);
	}
	private void OnTriggerExit2D(Collider2D other)
	{
		TriggerExit2D(other);
	}
	
	

	
	public virtual void CollisionEnter2D(Collision2D other)
	{
		if(other!=null && other.gameObject!=null)
		{
			// As a set, it keeps repeated contacts with the same object to a single entry, which
			// is removed on exit.
			collidingWith.Add(other.gameObject);
		}
	}
	public virtual void CollisionStay2D(Collision2D other)
	{
	}
	public virtual void CollisionExit2D(Collision2D other)
	{
		if(other!=null && other.gameObject!=null)
		{
			collidingWith.Remove(other.gameObject);
		}
	}
	
	
	public virtual void TriggerEnter2D(Collider2D other)
	{
	}
	public virtual void TriggerStay2D(Collider2D other)
	{
	}
	public virtual void TriggerExit2D(Collider2D other)
	{
	}


	public virtual void OnEnterWater(SeldeTorWater water)
	{
		// By default, entering water destroys the object; subclasses can override this.
		Destroy (gameObject);
	}

	public virtual void OnStayInWater(SeldeTorWater water)
	{
	}
	
	
	
	public void EnablePhysics(bool enable)
	{
		if(rigidbody2D != null)
		{
			rigidbody2D.isKinematic = !enable;
		}
		
		// includeInactive follows enable, so enabling also reaches inactive children. When
		// disabling, only solid colliders are turned off and trigger colliders stay on; 3D and 2D
		// colliders are handled the same way.
		Component[] cs = GetComponentsInChildren(typeof(Collider), enable);
		foreach(Component c in cs)
		{
			Collider cold = c as Collider;
			if(cold!=null)
			{
				if(enable || !cold.isTrigger)
				{
					cold.enabled = enable;
				}
			}
		}
		
		cs = GetComponentsInChildren(typeof(Collider2D), enable);
		foreach(Component c in cs)
		{
			Collider2D c2d = c as Collider2D;
			if(c2d!=null)
			{
				if(enable || !c2d.isTrigger)
				{
					c2d.enabled = enable;
				}
			}
		}
	}
	
	public void AddStuckProjectile(SeldeTorProjectile p)
	{
		if(p!=null)
		{
			this.stuckProjectiles.Add(p);
		}
	}
	
	public void RemoveStuckProjectile(SeldeTorProjectile p)
	{
		this.stuckProjectiles.Remove(p);
	}
	
	public virtual void OnDestroy()
	{
		// unstick projectiles
		SeldeTorProjectile[] projs = this.stuckProjectiles.ToArray();
		// Looping over an array copy lets the list change during unsticking without breaking the
		// enumeration.
		foreach(SeldeTorProjectile p in projs)
		{
			if(p!=null)
			{
				p.UnstickFromObject();
			}
		}
	}

	public void AttachTo(Transform t)
	{
		AttachTo(t, Vector3.zero,Vector3.zero);
	}
	public void AttachTo(Transform t,Vector3 offset,Vector3 direction)
	{
		this.attachedTo = t;
		this.attachedToOffset = offset;
		this.attachedToDirection = direction;
	}
	
	public float CalcRadius()
	{
		Bounds b = SLOTGame.GetCollider2DBoundsRecursive(transform);
		float max = Mathf.Max(b.size.x, b.size.y);
		return max;
	}
	
	public float GetRadius()
	{
		return this.radius;
	}
	
	public bool IsCollidingWith(GameObject obj)
	{
		return (obj!=null && collidingWith.Contains(obj));
	}
	
	public bool IsColliding()
	{
		// Destroyed objects compare equal to null in Unity, so they are pruned before counting.
		// Removal happens after the loop because a HashSet cannot change while it is enumerated.
		List<GameObject> removeMe = new List<GameObject>();
		foreach(GameObject obj in collidingWith)
		{
			if(obj==null)
			{
				removeMe.Add(obj);
			}
		}
		foreach(GameObject toRemove in removeMe)
		{
			collidingWith.Remove(toRemove);
		}

		return collidingWith.Count > 0;
	}

	public virtual void OnEnable()
	{
	}

	public virtual bool IsMotionless()
	{
		if(rigidbody2D != null)
		{
			float v = GetMotionlessVelocity();
			// Compares squared speed with the squared threshold: with the default of 1, a speed of
			// 0.8 counts as motionless and 1.2 does not; an object without a rigidbody2D is always
			// motionless.
			if(rigidbody2D.velocity.sqrMagnitude > v*v)
			{
				return false;
			}
		}
		return true;
	}

	public virtual float GetMotionlessVelocity()
	{
		float v = 1;
		return v;
	}

	public void SetLayerWhenMotionless(int layer)
	{
		motionlessLayer = layer;
	}
}
