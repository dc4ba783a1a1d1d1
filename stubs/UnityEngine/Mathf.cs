// Stand-in for the Unity engine (UnityEngine): Mathf and Random as the game calls them.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = 3.14159274f;
		public const float Deg2Rad = 0.0174532924f;
		public const float Rad2Deg = 57.29578f;

		public static float Abs(float f) { return Math.Abs(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Asin(float f) { return (float)Math.Asin(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		// Like Unity (System.Math.Round): halves round to even.
		public static float Round(float f) { return (float)Math.Round(f); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static float Lerp(float from, float to, float t) { return from + (to - from) * Clamp01(t); }
		public static float Repeat(float t, float length) { return t - (float)Math.Floor(t / length) * length; }
		// The shortest turn from current to target, in -180..180 degrees.
		public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360f); return d > 180f ? d - 360f : d; }

		internal static float Clamp01(float value) { return value < 0f ? 0f : (value > 1f ? 1f : value); }
	}

	public static class Random
	{
		static readonly System.Random rng = new System.Random();

		// Max is exclusive; if max < min the result lies in (max, min], and min is returned when they are equal.
		public static int Range(int min, int max)
		{
			if (min < max) return min + (int)(NextUInt() % (uint)(max - min));
			if (min > max) return min - (int)(NextUInt() % (uint)(min - max));
			return min;
		}

		// Both ends inclusive.
		public static float Range(float min, float max)
		{
			float t = rng.Next(0, 0x1000001) / (float)0x1000000;
			return min + (max - min) * t;
		}

		static uint NextUInt() { return (uint)rng.NextInt64(0, 0x100000000L); }
	}
}
