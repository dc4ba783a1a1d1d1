using UnityEngine;

/// <summary>
/// Frees loaded resources when the scene changes.
/// </summary>
public class LoadingManager
{
	public static readonly LoadingManager Instance = new LoadingManager();

	/// <summary>Unloads every asset nothing refers to any more.</summary>
	public void UnloadAll()
	{
		Resources.UnloadUnusedAssets();
	}
}
