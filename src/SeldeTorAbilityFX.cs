using UnityEngine;

/// <summary>
/// Registers itself with SeldeTor while enabled so newly created game objects are reported to it.
/// </summary>
public class SeldeTorAbilityFX : MonoBehaviour
{
	[HideInInspector]
	public SeldeTorCharacter source;

	void OnEnable()
	{
		SeldeTor.AddAbilityFX(this);
	}
	void OnDisable()
	{
		SeldeTor.RemoveAbilityFX(this);
	}
	void OnDestroy()
	{
		SeldeTor.RemoveAbilityFX(this);
	}

	// inherit
	public virtual void OnGameObjectCreated(SeldeTorObject obj)
	{
	}
}
