/*
 * Hands out one PhysicsMaterial2D per name, creating it on the first request and returning that
 * same instance afterwards. A null or empty name returns null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SeldeTorPhysicsMaterialManager : SLOTGameSingleton<SeldeTorPhysicsMaterialManager>
{
	private Dictionary<String, PhysicsMaterial2D> dict = new Dictionary<String, PhysicsMaterial2D>();

	public PhysicsMaterial2D GetPhysicsMaterial(String name)
	{
		if (String.IsNullOrEmpty(name) == true)
		{
			return null;
		}

		if (dict.ContainsKey(name) == true)
		{
			return dict[name];
		}

		PhysicsMaterial2D pm = new PhysicsMaterial2D(name);

		dict[name] = pm;

		return pm;
	}
}
