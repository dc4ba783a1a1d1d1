using UnityEngine;

/// <summary>
/// Script to test fx spawn
/// </summary>
public class GachaSpawnFXOnClick : MonoBehaviour {

	public GameObject fxPrefab;
	public Transform parentTr;
	public bool parentFlag = false;

	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// NGUI click handler. With parentFlag set, the FX becomes a child of parentTr, which must then
	/// be assigned. Otherwise it spawns at parentTr's position, or at the origin if none is set.
	/// </summary>
	void OnClick() {
		Vector3 fxPos = Vector3.zero;
		if (parentTr != null) {
			fxPos = parentTr.position;
		}
		GameObject dummyFXObj;
		if (parentFlag) {
			dummyFXObj = parentTr.InstantiateAsChild(fxPrefab);
		} else {
			dummyFXObj = SLOTGame.InstantiateFX(fxPrefab, fxPos, fxPrefab.transform.rotation) as GameObject;
		}
		Transform[] tr = dummyFXObj.GetComponentsInChildren<Transform>(true);
	}

	// Update is called once per frame
	void Update () {
	
	}
}
