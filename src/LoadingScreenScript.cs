using UnityEngine;

/// <summary>
/// A manager for handling any kind of loading screen. This script should be placed
/// on a gameobject with a "loading screen" and only one of these gameobjects should
/// be in the scene at a time, or else unwantened results could occur
/// </summary>
public class LoadingScreenScript : MonoBehaviour
{
	// Is a place holder for the scene it should load in
	public GameObject ThisScene;
	// Using this allows for asynchronusly loading in scenes in the background while showing the 
	// loading screen scene. The methods are large and slow, but because they are slow, this screen
	// can be shown without the game treating it as loading hitching the time and showing the screen.
	// Async is also very limited in what objects it is completely safe with. Certain Unity functions
	// might at times still work, but they are unreliable in Async since Unity is not thread safe. At
	// worse, Unity objects could be stomped over with old data, or even corrupted memory.
	// http://docs.unity3d.com/Documentation/ScriptReference/AsyncOperation.html
	AsyncOperation async;

	// Use this for initialization
	void Start () 
	{
		SLOTGame.GetInstance().StartAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_STAGE_LOAD);
		// Loading additively keeps this screen up while the battle scene loads behind it.
		async = SLOTGameSingleton<SLOTSceneManager>.GetInstance().LoadLevelAdditiveAsync("BattleScene");
		SLOTGame.GetInstance().ShowBusyIcon(true);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Start runs before the first Update, so async is already assigned. An additive load
		// leaves this screen in place, so it is destroyed by hand once the load is done.
		if (async.isDone)
		{
			// if the async is finished then destory the screen and let the game flow continue from here.
			Object.Destroy(ThisScene);
			SLOTGame.GetInstance().ShowBusyIcon(false);
		}
	}
}
