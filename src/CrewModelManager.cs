using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The 3D model of the crewmate the crew details show, spawned from Crews/&lt;Prefab&gt; and kept by
/// the pirate's KFFID.
/// </summary>
public class CrewModelManager : Singleton<CrewModelManager>
{
	public Transform ModelSpawnNode;

	public Dictionary<string, GameObject> spawnedPirateInstances = new Dictionary<string, GameObject>();

	public void ShowCrewOnCrewQuater()
	{
		PirateData data = Singleton<CrewDetailsController>.Instance.mCurrentPirate.Data;
		if (!spawnedPirateInstances.ContainsKey(data.KFFID))
		{
			GameObject prefab = (GameObject)SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Crews/" + data.Prefab);
			spawnedPirateInstances.Add(data.KFFID, ModelSpawnNode.InstantiateAsChild(prefab));
		}
	}

	public void HideCrewOnCrewQuater()
	{
		foreach (GameObject model in spawnedPirateInstances.Values)
		{
			Destroy(model);
		}
		spawnedPirateInstances.Clear();
	}
}
