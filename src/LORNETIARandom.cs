using UnityEngine;

/// <summary>
/// Random values for the battle physics.
/// </summary>
public static class LORNETIARandom
{
	/// <summary>A value from min to max, both included.</summary>
	public static float GetValue(float min, float max)
	{
		return Random.Range(min, max);
	}

	/// <summary>A whole value from min up to but not including max.</summary>
	public static float GetValue(int min, int max)
	{
		return Random.Range(min, max);
	}
}
