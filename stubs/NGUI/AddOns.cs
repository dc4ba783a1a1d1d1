// Stand-in for the engine add-ons the game uses besides NGUI: iTween (tweens started by static calls), the effect and terrain
// components NcDetachParent, CWDestroyObject, Ferr2DT_PathTerrain and RenderQueueModifier, the Reporter log and the
// LocalNotificationManager. All but iTween and CWDestroyObject are plain: they keep what is set on them.
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves an object along a path, scales it or punches its scale over "time" seconds (1 by default) on the engine's frames,
/// eased by "easetype" (keys are read in any case), then removes itself.
/// </summary>
public class iTween : MonoBehaviour
{
	enum Kind { Move, Scale, Punch }

	Kind mKind;
	Vector3[] mPath;
	Vector3 mStart;
	Vector3 mAmount;
	float mTime;
	float mElapsed;
	string mEase;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(System.StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	/// <summary>Moves the object along the "path" transforms' current positions.</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move).mPath = ((Transform[])args["path"]).Select(t => t.position).ToArray();
	}

	/// <summary>Scales the object to "scale".</summary>
	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Scale).mAmount = (Vector3)args["scale"];
	}

	/// <summary>Swells the object's scale by "amount" and lets it wobble back to where it was.</summary>
	public static void PunchScale(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Punch).mAmount = (Vector3)args["amount"];
	}

	static iTween Launch(GameObject target, Hashtable args, Kind kind)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.mKind = kind;
		tween.mStart = target.transform.localScale;
		tween.mTime = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		tween.mEase = args["easetype"] as string;
		return tween;
	}

	public static void PutOnPath(GameObject target, Transform[] path, float percent)
	{
		target.transform.position = PointOnPath(path, percent);
	}

	public static Vector3 PointOnPath(Transform[] path, float percent)
	{
		return PointOnPath(path.Select(t => t.position).ToArray(), percent);
	}

	/// <summary>A smooth curve through the points (Catmull-Rom, with a control point mirrored past each end).</summary>
	static Vector3 PointOnPath(Vector3[] p, float percent)
	{
		int sections = p.Length - 1;
		int i = System.Math.Min(System.Math.Max(Mathf.FloorToInt(percent * sections), 0), sections - 1);
		float u = percent * sections - i;
		Vector3 b = p[i], c = p[i + 1];
		Vector3 a = i > 0 ? p[i - 1] : b + (b - c);
		Vector3 d = i + 2 < p.Length ? p[i + 2] : c + (c - b);
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (c - a) * u + 2f * b);
	}

	/// <summary>Paths are drawn only in the editor.</summary>
	public static void DrawPath(Transform[] path) { }

	void Update()
	{
		mElapsed += Time.deltaTime;
		float t = Mathf.Min(mElapsed / mTime, 1f);
		switch (mKind)
		{
		case Kind.Move:
			transform.position = PointOnPath(mPath, Ease(t));
			break;
		case Kind.Scale:
			transform.localScale = mStart + (mAmount - mStart) * Ease(t);
			break;
		case Kind.Punch:
			transform.localScale = mStart + mAmount * (Mathf.Sin(t * 4f * Mathf.PI) * (1f - t));
			break;
		}
		if (t >= 1f)
			Destroy(this);
	}

	float Ease(float t)
	{
		if (t >= 1f)
			return 1f;
		switch (mEase)
		{
		case "easeInSine": return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
		case "easeOutCubic": return 1f - (1f - t) * (1f - t) * (1f - t);
		default: return 1f - (float)System.Math.Pow(2.0, -10.0 * t);
		}
	}
}

/// <summary>An effect's option to leave its parent and whether it keeps following it.</summary>
public class NcDetachParent : MonoBehaviour
{
	public bool m_bFollowParentTransform;
}

/// <summary>Destroys its object once timer seconds have passed.</summary>
public class CWDestroyObject : MonoBehaviour
{
	public float timer;

	void Update()
	{
		timer -= Time.deltaTime;
		if (timer <= 0f)
			Destroy(gameObject);
	}
}

/// <summary>A drawn 2D terrain; only its material is used.</summary>
public class Ferr2DT_PathTerrain : MonoBehaviour
{
	public Object TerrainMaterial;
}

/// <summary>Draws an effect in the render order of a widget.</summary>
public class RenderQueueModifier : MonoBehaviour
{
	public UIWidget m_target;
}

/// <summary>Says things to the log.</summary>
public class Reporter
{
	public void Say(string text) { Debug.Log(text); }
}

/// <summary>Local (device) notifications and the rate prompt, switched on by flags.</summary>
public class LocalNotificationManager
{
	public static LocalNotificationManager LocalNotificationManagerObject { get; } = new LocalNotificationManager();

	public bool Active { get; set; }
	public bool ReadyToRate { get; set; }
}
