using UnityEngine;

/// <summary>
/// Transform helpers, called as extension methods or plainly.
/// </summary>
public static class UnityExtensions
{
	/// <summary>Destroys every child of the transform (at the end of the frame, as Destroy does).</summary>
	public static void DestroyAllChildren(this Transform parent)
	{
		foreach (Transform child in parent)
		{
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>Instantiates the prefab under parent, keeping the prefab's local position, rotation and scale.</summary>
	public static Transform InstantiateAsChild(this Transform parent, Transform prefab)
	{
		Transform child = (Transform)Object.Instantiate(prefab);
		child.parent = parent;
		child.localPosition = prefab.localPosition;
		child.localRotation = prefab.localRotation;
		child.localScale = prefab.localScale;
		return child;
	}

	public static GameObject InstantiateAsChild(this Transform parent, GameObject prefab)
	{
		return parent.InstantiateAsChild(prefab.transform).gameObject;
	}

	/// <summary>A new empty child of the object, at that local position.</summary>
	public static GameObject AddChild(this GameObject parent, string name, Vector3 localPosition)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.localPosition = localPosition;
		return child;
	}

	/// <summary>The same, called on the prefab with the parent.</summary>
	public static GameObject InstantiateAsChild(this GameObject prefab, Transform parent)
	{
		return parent.InstantiateAsChild(prefab.transform).gameObject;
	}
}
