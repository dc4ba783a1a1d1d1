/*
 * Spawns one projectile through the source character at this object's position and rotation, then
 * destroys itself, all in Start during play. A directly assigned prefab takes priority over the
 * named one. GetProjectilePrefab uses the same order but loads the named prefab through the
 * resource manager. Any spawned projectile is passed, along with the source's pirateData, to
 * ApplyRarityColorOnProjectile.
 */
using UnityEngine;

public class SeldeTorAbilityFXSpawnProjectile : SeldeTorAbilityFX
{
	public GameObject	projectilePrefab;
	public string		projectilePrefabName;

	void Start()
	{
		if (Application.isPlaying)
		{
			SpawnProjectile();
			Destroy(gameObject);
		}
	}

	void SpawnProjectile()
	{
		if(source != null)
		{
			GameObject go = null;
			if (projectilePrefab != null)
			{
				go = source.SpawnProjectile(projectilePrefab, gameObject.transform.position, gameObject.transform.rotation);
			}
			else if(!string.IsNullOrEmpty(projectilePrefabName))
			{
				go = source.SpawnProjectile(projectilePrefabName, gameObject.transform.position, gameObject.transform.rotation);
			}
			if (go != null)
			{
				Singleton<SeldeTor>.Instance.ApplyRarityColorOnProjectile(source.pirateData, go);
			}
		}
	}

	public GameObject GetProjectilePrefab()
	{
		GameObject	prefab = null;

		if (projectilePrefab != null)
		{
			prefab = projectilePrefab;
		}
		else if(!string.IsNullOrEmpty(projectilePrefabName))
		{
			prefab = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource(projectilePrefabName) as GameObject;
		}
		return prefab;
	}
}
