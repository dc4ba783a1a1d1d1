using UnityEngine;

/// <summary>
/// Loads scenes by name through the engine.
/// </summary>
public class SLOTSceneManager : SLOTGameSingleton<SLOTSceneManager>
{
	public void LoadLevel(string name)
	{
		Application.LoadLevel(name);
	}

	/// <summary>Loads the scene on top of the current one; the loading screen polls the operation.</summary>
	public AsyncOperation LoadLevelAdditiveAsync(string name)
	{
		return Application.LoadLevelAdditiveAsync(name);
	}
}
