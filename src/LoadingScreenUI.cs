using UnityEngine;

public class LoadingScreenUI : MonoBehaviour
{
	public string nextSceneName;
	private bool done;


	public void LogosDone()
	{
		Done();
	}
	
	public void LogosSkipped()
	{
		Done();
	}
	
	private void Done()
	{
		//	if we're done, skip out early. This should never happen, but it's a failsafe.
		if (done)
			return;
		// Set even with no scene name, so later calls do nothing either way.
		done = true;
		
		if (!string.IsNullOrEmpty(nextSceneName))
			SLOTGameSingleton<SLOTSceneManager>.GetInstance().LoadLevel(nextSceneName);
	}
}
