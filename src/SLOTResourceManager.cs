using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads assets from Resources. Missing art gives a blank placeholder named after the path, of the kind the callers
/// take from that folder: a texture for the map and chest textures, else a prefab (a blank object).
/// </summary>
public class SLOTResourceManager : SLOTGameSingleton<SLOTResourceManager>
{
	private Dictionary<string, Object> mPlaceholders = new Dictionary<string, Object>();
	private GameObject mPrefabRoot;

	public Object LoadResource(string path)
	{
		Object asset = Resources.Load(path);
		if (asset == null && (!mPlaceholders.TryGetValue(path, out asset) || asset == null))
		{
			asset = mPlaceholders[path] = MakePlaceholder(path);
		}
		return asset;
	}

	/// <summary>Placeholder prefabs sit under an inactive object of the manager's, out of the scene as assets are.</summary>
	private Object MakePlaceholder(string path)
	{
		if (path.StartsWith("UI/Map") || path.StartsWith("Props/GachaChest/"))
		{
			return new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = path };
		}
		if (mPrefabRoot == null)
		{
			mPrefabRoot = new GameObject("Placeholders");
			mPrefabRoot.SetActive(false);
			mPrefabRoot.transform.parent = transform;
		}
		GameObject prefab = new GameObject(path);
		prefab.transform.parent = mPrefabRoot.transform;
		return prefab;
	}
}
