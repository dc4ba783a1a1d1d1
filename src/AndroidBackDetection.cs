/*
 * Forwards each Escape key press, which Unity reports for the Android back button, to
 * AndroidUiStack.
 */
using UnityEngine;

public class AndroidBackDetection : MonoBehaviour
{
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			AndroidUiStack.Instance.ActivateEscape();
		}
	}
}
