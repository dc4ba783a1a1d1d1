/*
 * Bobs a body of water up and down with a sine wave and tells SeldeTorObject components when their
 * colliders enter or stay in its trigger. Start caches the combined 2D collider bounds once.
 * GetWaterHeight reports the top edge of those bounds plus the current wave offset. Update
 * rebuilds the resting position after any outside move before it applies the offset.
 */
using UnityEngine;

public class SeldeTorWater : MonoBehaviour
{
	private Bounds bounds;

	public float waterHeightFluctuationAmount = 0.2f;
	public float waterHeightFluctuationRate = 1.0f;
	
	private Vector3 origPos;
	private Vector3 prevPos;
	
	void Start(){
		bounds = SLOTGame.GetCollider2DBoundsRecursive(transform);
		
		origPos = transform.position;
		prevPos = transform.position;
	}
	
	public virtual void OnTriggerEnter2D(Collider2D other){
		if(other != null){
			GameObject collideRoot = SeldeTorColliderChild.FindColliderRoot(other.gameObject);
			if(collideRoot != null){
				// is it an object?
				SeldeTorObject obj = collideRoot.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject;		
				
				// if not, is it a collider child?
				if(obj == null){
					// Entering also resolves a collider child to its parent's object, unlike
					// OnTriggerStay2D, which checks only the root itself.
					SeldeTorColliderChild child = collideRoot.GetComponent(typeof(SeldeTorColliderChild)) as SeldeTorColliderChild;
					if(child != null && child.colliderParent != null){
						obj = child.colliderParent.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject;
					}
				}
				
				// did we find an object
				if(obj != null){	
					// have it enter water
					obj.OnEnterWater(this);				
				}
			}
		}
	}
	
	public virtual void OnTriggerStay2D(Collider2D other){
		if(other != null){
			GameObject collideRoot = SeldeTorColliderChild.FindColliderRoot(other.gameObject);
			if(collideRoot != null){
				// is it an object?
				SeldeTorObject obj = collideRoot.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject;		
				
				// did we find an object
				if(obj != null){	
					// have it stay in water
					obj.OnStayInWater(this);				
				}
			}
		}
	}
	
	public float GetWaterHeight(){
		float fluctuationAmount = GetWaterHeightFluctuationAmount();
		
		return bounds.center.y + bounds.extents.y + fluctuationAmount;
	}
	
	public Bounds GetBounds(){
		return bounds;
	}

	void Update(){
		if(enabled){
			// A change since the last frame means something else moved the water, and subtracting
			// the old offset keeps the new resting position free of wave motion: with origPos y 0
			// and prevPos y 0.1, a move to y 5.1 gives origPos y 5.
			if(transform.position != prevPos){
				Vector3 posDiff = prevPos - origPos;
				origPos = transform.position;
				origPos -= posDiff;
			}			
			
			Vector3 pos = origPos;		
			
			float fluctuationAmount = GetWaterHeightFluctuationAmount();
			
			pos.y += fluctuationAmount;
		
			transform.position = pos;
			
			prevPos = transform.position;
		}
	}
	
	public float GetWaterHeightFluctuationAmount(){
		return waterHeightFluctuationAmount * Mathf.Sin(Time.time * waterHeightFluctuationRate);
	}
}
