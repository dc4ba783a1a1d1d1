/*
 * Each frame, pulls SeldeTorObjects toward this object with a force of fixed size. Targets are
 * gathered at Start, and again whenever isPlayerControlled changes, from objects on the opposing
 * layer that have a rigidbody2D. Objects reported as newly created are added without that layer or
 * rigidbody check, and PullObjects skips any target that is null or has no rigidbody2D.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeldeTorAbilityFXPull : SeldeTorAbilityFX
{
	public float	pullForce = 1000.0f;
	public bool		isPlayerControlled = true;
	private bool	prevIsPlayerControlled;

	HashSet<SeldeTorObject>	targets = new HashSet<SeldeTorObject>();


	void Start()
	{
		FindTargets();
	}

	public override void OnGameObjectCreated(SeldeTorObject obj)
	{
		if (obj != null)
		{
			targets.Add(obj);
		}
		base.OnGameObjectCreated(obj);
	}

	void Update()
	{
		if (isPlayerControlled != prevIsPlayerControlled)
		{
			prevIsPlayerControlled = isPlayerControlled;
			FindTargets();
		}

		PullObjects();
	}

	void FindTargets()
	{
		targets.Clear();

		Object[] objs = GameObject.FindObjectsOfType(typeof(SeldeTorObject));
		foreach (Object obj in objs)
		{
			SeldeTorObject p = obj as SeldeTorObject;
			if (p != null)
			{
				if ((p.gameObject.layer == LayerMask.NameToLayer((isPlayerControlled == false) ? "Player" : "Enemy")) &&
					p.rigidbody2D != null)
				{
					targets.Add(p);
				}
			}
		}
	}
	void PullObjects()
	{
		foreach(SeldeTorObject obj in targets)
		{
			if (obj != null && obj.rigidbody2D != null)
			{
				Vector3		v = gameObject.transform.position - obj.transform.position;
				// Normalizing makes the force independent of distance, so targets 1 unit and 10
				// units away both get pullForce.
				obj.rigidbody2D.AddForce(v.normalized * pullForce);
			}
		}
	}
}
