// Stand-in for the NGUI toolkit (global namespace): the layouts (UIGrid, UITable, UIScrollView) and the helpers NGUITools and
// RealTime.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>Lays its active children out one cell apart, in a row or a column, in name order when sorted.</summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	/// <summary>Set to lay the children out again on the next frame.</summary>
	public bool repositionNow;

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		List<Transform> children = transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
		if (sorted)
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < children.Count; i++)
		{
			float z = children[i].localPosition.z;
			children[i].localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0f, z) : new Vector3(0f, -cellHeight * i, z);
		}
	}
}

/// <summary>Stacks its active children top to bottom, each below the previous one's widget.</summary>
public class UITable : MonoBehaviour
{
	/// <summary>Set to lay the children out again on the next frame.</summary>
	public bool repositionNow;

	void Update()
	{
		if (!repositionNow)
			return;
		repositionNow = false;
		float y = 0f;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
				continue;
			child.localPosition = new Vector3(0f, y, child.localPosition.z);
			UIWidget widget = child.GetComponent<UIWidget>();
			y -= widget != null ? widget.height : 0f;
		}
	}
}

/// <summary>A scrolled list's frame; only passed around.</summary>
public class UIScrollView : MonoBehaviour { }

public static class NGUITools
{
	/// <summary>Takes a game object out of its parent at once (so layouts skip it) and destroys it at the end of the frame.</summary>
	public static void Destroy(Object obj)
	{
		if (obj is GameObject go)
			go.transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>The first camera that draws the layer.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => (c.cullingMask & (1 << layer)) != 0);
	}

	/// <summary>The component on the object or its nearest parent that has one.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component { return FindInParents<T>(go.transform); }

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}

	/// <summary>Widgets here keep no cached parent, so there is nothing to refresh.</summary>
	public static void MarkParentAsChanged(GameObject go) { }
}

public static class RealTime
{
	/// <summary>The frame's time, unscaled by Time.timeScale.</summary>
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
