using UnityEngine;

/// <summary>
/// Clears the tweens left running before a screen or scene change.
/// </summary>
public static class TweenControl
{
	/// <summary>Stops every playing NGUI tween where it is and removes every iTween.</summary>
	public static void CallCleanupTweens()
	{
		foreach (UITweener tween in Object.FindObjectsOfType(typeof(UITweener)))
		{
			tween.enabled = false;
		}
		foreach (iTween tween in Object.FindObjectsOfType(typeof(iTween)))
		{
			Object.Destroy(tween);
		}
	}
}
