// Stand-in for the Unity engine (UnityEngine): value types (Color, Bounds, Rect, rays, hits, curves, layers) the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		public void Encapsulate(Bounds bounds)
		{
			Vector3 lo = min, hi = max, blo = bounds.min, bhi = bounds.max;
			lo = new Vector3(Math.Min(lo.x, blo.x), Math.Min(lo.y, blo.y), Math.Min(lo.z, blo.z));
			hi = new Vector3(Math.Max(hi.x, bhi.x), Math.Max(hi.y, bhi.y), Math.Max(hi.z, bhi.z));
			m_Extents = (hi - lo) * 0.5f;
			m_Center = lo + m_Extents;
		}

		// Slab test; true when the ray (origin inside counts) meets the box at t >= 0.
		public bool IntersectRay(Ray ray)
		{
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			if (!Slab(o.x, d.x, lo.x, hi.x, ref tmin, ref tmax)) return false;
			if (!Slab(o.y, d.y, lo.y, hi.y, ref tmin, ref tmax)) return false;
			if (!Slab(o.z, d.z, lo.z, hi.z, ref tmin, ref tmax)) return false;
			return tmax >= 0f;
		}

		static bool Slab(float o, float d, float lo, float hi, ref float tmin, ref float tmax)
		{
			if (Math.Abs(d) < 1E-08f) return o >= lo && o <= hi;
			float t1 = (lo - o) / d, t2 = (hi - o) / d;
			if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
			if (t1 > tmin) tmin = t1;
			if (t2 < tmax) tmax = t2;
			return tmin <= tmax;
		}

		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}

	public struct Rect
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float left, float top, float width, float height) { m_XMin = left; m_YMin = top; m_Width = width; m_Height = height; }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_XMin, m_YMin, m_Width, m_Height);
		}
	}

	/// <summary>
	/// Empty in this stub, unlike Unity's RaycastHit, which carries the hit's point, normal,
	/// distance and collider.
	/// </summary>
	public struct RaycastHit
	{
	}

	/// <summary>
	/// Only collider and point here; Unity's RaycastHit2D also gives normal, distance and fraction,
	/// and converts to bool as true when a collider was hit.
	/// </summary>
	public struct RaycastHit2D
	{
		internal Collider2D m_Collider;
		internal Vector2 m_Point;

		public Collider2D collider { get { return m_Collider; } }
		public Vector2 point { get { return m_Point; } }
	}

	/// <summary>
	/// Only point and otherCollider here; Unity's ContactPoint2D also carries the normal, the own
	/// collider and the separation.
	/// </summary>
	public struct ContactPoint2D
	{
		internal Vector2 m_Point;
		internal Collider2D m_OtherCollider;

		public ContactPoint2D(Vector2 point, Collider2D otherCollider) { m_Point = point; m_OtherCollider = otherCollider; }

		public Vector2 point { get { return m_Point; } }
		public Collider2D otherCollider { get { return m_OtherCollider; } }
	}

	public struct Keyframe
	{
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	public class AnimationCurve
	{
		Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			// Stable insertion sort by time, as the engine keeps keys ordered.
			for (int i = 1; i < m_Keys.Length; i++)
			{
				Keyframe k = m_Keys[i];
				int j = i - 1;
				while (j >= 0 && m_Keys[j].time > k.time) { m_Keys[j + 1] = m_Keys[j]; j--; }
				m_Keys[j + 1] = k;
			}
		}

		public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } }

		// Unity's spline slope: weighted average of the neighbouring segment slopes (weight in -1..1).
		public void SmoothTangents(int index, float weight)
		{
			int n = m_Keys.Length;
			if (n < 2 || index < 0 || index >= n) return;
			float m;
			if (index == 0) m = Slope(m_Keys[0], m_Keys[1]);
			else if (index == n - 1) m = Slope(m_Keys[n - 2], m_Keys[n - 1]);
			else
			{
				float m1 = Slope(m_Keys[index - 1], m_Keys[index]);
				float m2 = Slope(m_Keys[index], m_Keys[index + 1]);
				m = (1f + weight) * 0.5f * m1 + (1f - weight) * 0.5f * m2;
			}
			m_Keys[index].inTangent = m;
			m_Keys[index].outTangent = m;
		}

		static float Slope(Keyframe a, Keyframe b)
		{
			float dx = b.time - a.time;
			return Math.Abs(dx) < 1E-06f ? 0f : (b.value - a.value) / dx;
		}

		// Cubic Hermite between the surrounding keys; clamps outside the key range.
		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 0;
			while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
			Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (t3 - t2) * m1 + (-2f * t3 + 3f * t2) * k1.value;
		}
	}

	public struct LayerMask
	{
		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		static readonly string[] names = BuildNames();

		/// <summary>
		/// Layer names come from this fixed table, not from the project's layer settings as in
		/// Unity.
		/// </summary>
		static string[] BuildNames()
		{
			string[] n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			n[8] = "Player"; n[9] = "Enemy"; n[10] = "PlayerProjectile"; n[11] = "EnemyProjectile";
			n[12] = "PlayerExplosion"; n[13] = "EnemyExplosion"; n[14] = "PlayerObstacle"; n[15] = "EnemyObstacle";
			n[16] = "GUI3D"; n[17] = "ParticleLayer"; n[18] = "AbilityAction"; n[19] = "SimplePopup";
			n[20] = "Tutorial"; n[21] = "TutorialPlayer"; n[22] = "TutorialEnemy"; n[23] = "TutorialProjectile";
			return n;
		}

		public static int NameToLayer(string layerName)
		{
			if (layerName == null) return -1;
			for (int i = 0; i < names.Length; i++)
				if (names[i] == layerName) return i;
			return -1;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= names.Length) return "";
			return names[layer] ?? "";
		}
	}
}
