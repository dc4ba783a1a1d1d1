/*
 * Registers with AndroidUiStack while enabled. When picked for a back press, it sends OnClick to
 * its own object, unless input is locked, its collider is missing or disabled, or another object
 * holds the collider restriction.
 */
using UnityEngine;

public class AndroidBackButton : MonoBehaviour
{
	public bool TryActivate()
	{
		if (UICamera.IsInputLocked())
		{
			return false;
		}

		if (collider == null || !collider.enabled)
		{
			return false;
		}

		if (UICamera.ColliderRestriction != null && UICamera.ColliderRestriction != gameObject)
		{
			return false;
		}

		// Returns true only after sending OnClick, so the caller can tell the press was handled.
		SendMessage("OnClick");
		return true;
	}

	public void OnEnable()
	{
		AndroidUiStack.Instance.Add(this);
	}

	public void OnDisable()
	{
		AndroidUiStack.Instance.Remove(this);
	}
}
