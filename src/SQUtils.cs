using UnityEngine;

/// <summary>
/// UI helpers, called as extension methods or plainly.
/// </summary>
public static class SQUtils
{
	/// <summary>Shows the texture at a Resources path (e.g. "Icons_Flag/...") on the target's UITexture.</summary>
	public static void SetTexture(this GameObject target, string path)
	{
		target.GetComponent<UITexture>().ReplaceTexture(path);
	}
}
