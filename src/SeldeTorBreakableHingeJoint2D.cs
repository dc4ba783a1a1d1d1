/*
 * Caches the HingeJoint2D on the same object at Awake; BreakJoint destroys that joint, if there is
 * one, and then this component.
 */
using UnityEngine;

public class SeldeTorBreakableHingeJoint2D : MonoBehaviour
{
	private HingeJoint2D	hingeJoint2D;
	public float			minBreakForce = 10.0f;

	void Awake()
	{
		hingeJoint2D = gameObject.GetComponent(typeof(HingeJoint2D)) as HingeJoint2D;
	}

	public HingeJoint2D GetHingeJoint()
	{
		return hingeJoint2D;
	}

	public void BreakJoint()
	{
		if ( hingeJoint2D != null )
		{
			Destroy(hingeJoint2D);
		}
		Destroy(this);
	}
}
