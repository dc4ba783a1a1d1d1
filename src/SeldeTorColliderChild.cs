using UnityEngine;

/// <summary>
/// Connects colliders in a building/extra hierarchy with their project specific SeldeTorObject, if any.
/// This script can help you separate collider info (as children) from visual info (as children)
/// and have collision work the same without you making your hierarchy complicated. 
/// 
/// NOTE: Colliders may be children of visuals, but not vice versa.
/// 
/// Currently supports common physics interactions with no additional setup.
/// </summary>
public class SeldeTorColliderChild : MonoBehaviour {
	
	/// <summary>
	/// The SeldeTorObject that this "child" is associated with, if any.
	/// </summary>
	public SeldeTorObject colliderParent;
	
	/// <summary>
	/// Whether or not _THIS_ collider should count as a hit on an SeldeTorProjectile.  If LaunchMethod is not used, this boolean does nothing at all.
	/// </summary>
	public bool isProjectileCollider = true;
	
	void OnCollisionEnter2D(Collision2D other)
	{
		if(colliderParent != null)
		{
			// DontRequireReceiver lets the parent leave out any handler without causing an error.
			colliderParent.SendMessage("OnCollisionEnter2D", other, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnCollisionStay2D(Collision2D other)
	{
		if(colliderParent != null)
		{
			colliderParent.SendMessage("OnCollisionStay2D", other, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnCollisionExit2D(Collision2D other)
	{
		if(colliderParent != null)
		{
			colliderParent.SendMessage("OnCollisionExit2D", other, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTriggerEnter2D(Collider2D other)
	{
		if(colliderParent != null)
		{
			colliderParent.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTriggerStay2D(Collider2D other)
	{
		if(colliderParent != null)
		{
			colliderParent.SendMessage("OnTriggerStay2D", other, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTriggerExit2D(Collider2D other)
	{
		if(colliderParent != null)
		{
			colliderParent.SendMessage("OnTriggerExit2D", other, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	
	/// <summary>
	/// This will see if it has an SeldeTorColliderChild, and if it does, it will return the assigned "parent"
	/// if it's not null.
	/// </summary>
	/// <returns>
	/// The original object, or the assigned "parent" if applicable
	/// </returns>
	/// <param name='colliderObj'>
	/// Collider object.
	/// </param>
	public static GameObject FindColliderRoot(GameObject colliderObj)
	{
		// Used to map a hit collider to the game object that owns it.
		SeldeTorColliderChild collScript;
		
		if(colliderObj != null)
		{
			// A collider with this script but no parent set is returned as it is, the same as one
			// without the script; null input returns null.
			if( (collScript = colliderObj.GetComponent(typeof(SeldeTorColliderChild)) as SeldeTorColliderChild) != null)
			{
				if(collScript.colliderParent != null)
					return collScript.colliderParent.gameObject;
			}
		}
		
		return colliderObj;
	}
	
	
}
