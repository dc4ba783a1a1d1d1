using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The game root: FX, layer, collider and bounds helpers, the busy icon, and the timing of analytics tasks.
/// </summary>
public class SLOTGame : SLOTGameSingleton<SLOTGame>
{
	/// <summary>The tasks whose durations are reported.</summary>
	public enum AnalyticsTaskID
	{
		TASKID_IAP,
		TASKID_GACHA,
		TASKID_STAGE_LOAD,
		TASKID_STAGE_EXIT,
	}

	/// <summary>The scene's busy icon; looked up when not wired.</summary>
	public BusyIcon busyIcon;

	/// <summary>Kept across scene loads, as a task started in one scene (the stage load) ends in the next.</summary>
	private static Dictionary<AnalyticsTaskID, float> mTaskStartTimes = new Dictionary<AnalyticsTaskID, float>();

	public static Object InstantiateFX(Object prefab, Vector3 position, Quaternion rotation)
	{
		return Instantiate(prefab, position, rotation);
	}

	/// <summary>Keeps the prefab's own position and rotation.</summary>
	public static Object InstantiateFX(Object prefab)
	{
		return Instantiate(prefab);
	}

	/// <summary>Puts the object and all its children, inactive ones too, on the layer.</summary>
	public static void SetLayerRecursive(GameObject go, int layer)
	{
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = layer;
		}
	}

	/// <summary>Switches the 3D and 2D colliders below the object whose layers are in layerMask.</summary>
	public static void EnableColliders(GameObject go, bool enable, int layerMask)
	{
		foreach (Collider c in go.GetComponentsInChildren<Collider>(true))
		{
			if ((layerMask & (1 << c.gameObject.layer)) != 0)
			{
				c.enabled = enable;
			}
		}
		foreach (Collider2D c in go.GetComponentsInChildren<Collider2D>(true))
		{
			if ((layerMask & (1 << c.gameObject.layer)) != 0)
			{
				c.enabled = enable;
			}
		}
	}

	/// <summary>
	/// The world box around the 2D colliders below root: circles by their scaled radius, polygons by their points. With
	/// none it is an empty box at root.
	/// </summary>
	public static Bounds GetCollider2DBoundsRecursive(Transform root)
	{
		Bounds bounds = new Bounds(root.position, Vector3.zero);
		bool found = false;
		foreach (Collider2D c in root.GetComponentsInChildren<Collider2D>())
		{
			CircleCollider2D circle = c as CircleCollider2D;
			if (circle != null)
			{
				Vector3 scale = GetScale(c.transform);
				float diameter = 2f * circle.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
				Encapsulate(ref bounds, ref found, new Bounds(c.transform.TransformPoint(circle.center), new Vector3(diameter, diameter, 0f)));
			}
			PolygonCollider2D polygon = c as PolygonCollider2D;
			if (polygon != null)
			{
				foreach (Vector2 point in polygon.points)
				{
					Encapsulate(ref bounds, ref found, new Bounds(c.transform.TransformPoint(point), Vector3.zero));
				}
			}
		}
		return bounds;
	}

	public static Bounds GetRendererBoundsRecursive(Transform root)
	{
		return GetRendererBoundsRecursive(root, null, false);
	}

	/// <summary>
	/// The world box around the renderers below root, but those of the ignored types; inactive objects count only when
	/// includeInactive. With none it is an empty box at root.
	/// </summary>
	public static Bounds GetRendererBoundsRecursive(Transform root, HashSet<Type> ignoreTypes, bool includeInactive)
	{
		Bounds bounds = new Bounds(root.position, Vector3.zero);
		bool found = false;
		foreach (Renderer r in root.GetComponentsInChildren<Renderer>(includeInactive))
		{
			if (ignoreTypes == null || !ignoreTypes.Contains(r.GetType()))
			{
				Encapsulate(ref bounds, ref found, r.bounds);
			}
		}
		return bounds;
	}

	/// <summary>
	/// The world box around the four corners of the NGUI widgets below root, each its width by height centred on its
	/// transform. With none it is an empty box at root.
	/// </summary>
	public static Bounds GetUIBoundsRecursive(Transform root)
	{
		Bounds bounds = new Bounds(root.position, Vector3.zero);
		bool found = false;
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
		{
			for (int corner = 0; corner < 4; corner++)
			{
				Vector3 local = new Vector3(((corner & 1) - 0.5f) * w.width, ((corner >> 1) - 0.5f) * w.height, 0f);
				Encapsulate(ref bounds, ref found, new Bounds(w.transform.TransformPoint(local), Vector3.zero));
			}
		}
		return bounds;
	}

	private static void Encapsulate(ref Bounds bounds, ref bool found, Bounds b)
	{
		if (found)
		{
			bounds.Encapsulate(b);
		}
		else
		{
			bounds = b;
			found = true;
		}
	}

	/// <summary>The world scale: the local scales of t and its parents multiplied together.</summary>
	public static Vector3 GetScale(Transform t)
	{
		Vector3 scale = Vector3.one;
		for (; t != null; t = t.parent)
		{
			scale = Vector3.Scale(scale, t.localScale);
		}
		return scale;
	}

	public static bool IsClassOrSubclassOf(Type type, Type baseType)
	{
		return type == baseType || type.IsSubclassOf(baseType);
	}

	public void ShowBusyIcon(bool show)
	{
		if (busyIcon == null)
		{
			busyIcon = FindObjectOfType(typeof(BusyIcon)) as BusyIcon;
		}
		if (busyIcon != null)
		{
			busyIcon.gameObject.SetActive(show);
		}
	}

	/// <summary>Starts timing the task on the real-time clock; starting it again restarts it.</summary>
	public void StartAnalyticsTask(AnalyticsTaskID id)
	{
		mTaskStartTimes[id] = Time.realtimeSinceStartup;
	}

	/// <summary>Ends a started task and reports its duration in seconds as a game event named after the task.</summary>
	public void EndAnalyticsTask(AnalyticsTaskID id)
	{
		float start;
		if (mTaskStartTimes.TryGetValue(id, out start))
		{
			mTaskStartTimes.Remove(id);
			string seconds = (Time.realtimeSinceStartup - start).ToString("0.000", CultureInfo.InvariantCulture);
			BridaFenManager.GetInstance().ReportGameEvent(id.ToString(), seconds, null);
		}
	}
}
