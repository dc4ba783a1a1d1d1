using System;

using UnityEngine;


/// <summary>
/// Defines all scenes in the application as well as logic for scene transition 
/// </summary>
public class SceneFlowManager : Singleton<SceneFlowManager>
{
	// Unique names used to refer to each scene in our flow
	public enum Scene
	{
		/// <summary>
		/// Only values below SceneCount index mSceneMap. New loadable scenes must go before
		/// SceneCount. None and ForceBackToLogin have no scene name.
		/// </summary>
		FrontEnd = 0,
		Battle,
        StageScene,
		SceneCount,
		None,
        ForceBackToLogin,
	}

    public Scene PreviousScene 
    {
        get
        {
            return mPreviousScene;
        }
    }
    public Scene CurrentScene
    {
        get
        {
            return mCurrentScene;
        }
    }
	
	private string[] mSceneMap = new string[(int)Scene.SceneCount];		
	private Scene mPreviousScene = Scene.None;
	private Scene mCurrentScene = Scene.None;

	void Start() 
	{
		// Names are filled in Start. GetSceneFromName and GetNameFromScene find no names here
		// until Start has run.
		mSceneMap[(int)Scene.FrontEnd] 	= "AngryPirates";
		mSceneMap[(int)Scene.Battle] 	= "BattleScene";
        mSceneMap[(int)Scene.StageScene] = "Stage";

        // A level whose name is not mapped leaves the current scene as None.
        mCurrentScene = GetSceneFromName(Application.loadedLevelName);
        PlayCurrentSceneMusic();
	}

	void Update() 
	{
	}

	public void LoadScene(Scene scene) 
	{
		string name = GetNameFromScene(scene);
		if (name != null)
        {
            // True only for a Battle to FrontEnd move. The analytics task then spans only the
            // LoadLevel call.
            bool isComingFromBattle = (mCurrentScene == Scene.Battle && scene == Scene.FrontEnd);
            if (isComingFromBattle)
            {
                SLOTGame.GetInstance().StartAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_STAGE_EXIT);
            }

            //Stop the ambient battle audio
            SeldeTor battleManager = FindObjectOfType(typeof(SeldeTor)) as SeldeTor;
            if (battleManager != null)
            {
                battleManager.StopAmbientAudio();
            }

            // Store this off because current is about to become previous, and we'll lose track of
            // what we're coming from.
            mPreviousScene = mCurrentScene;
            // The previous scene must be saved before this overwrite.
            mCurrentScene = scene;
			SLOTSceneManager.GetInstance ().LoadLevel (name);
            if(isComingFromBattle) {
                SLOTGame.GetInstance().EndAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_STAGE_EXIT);
                // Remove load screen
                HomeScreenController.ClearLoadScreen();
            }

            //plays the current scene track, if any
            PlayCurrentSceneMusic();
        }
	}

	public void LoadScene(String sceneName) 
	{
		Scene scene = GetSceneFromName(sceneName);
		if (scene == Scene.None)
			return;
		LoadScene(scene);
	}

	public void OverrideCurrentScene(Scene newScene)
	{
		mCurrentScene = newScene;
	}
	
	private Scene GetSceneFromName(String name) 
	{
        // Any level name starting with "Stage" maps to StageScene. This prefix match is checked
        // before the exact matches.
        if (name.StartsWith(mSceneMap[(int)Scene.StageScene]))
            return Scene.StageScene;

		for (int index = 0; index < (int)Scene.SceneCount; ++index) 
		{
            if (mSceneMap[index] == name)
				return (Scene)index;
		}
		return Scene.None;
	}

	private String GetNameFromScene(Scene scene) 
	{
		// None and SceneCount give null, so LoadScene does nothing for them.
		if (scene == Scene.SceneCount || scene == Scene.None)
			return null;
		return mSceneMap[(int)scene];
	}

    private void PlayCurrentSceneMusic()
    {
        // The theme plays for FrontEnd, None and ForceBackToLogin.
        if (mCurrentScene != Scene.Battle && mCurrentScene != Scene.StageScene)
        {
            // Plays the theme whenever not in a battle or stage scene, including in loading screen
            SLOTMusic.Instance.PlayTrack ("Audio_Music_Theme", 0.0f, true);
        }
    }
	
	/// <summary>
	/// Returns to the home screen when in the front end; otherwise reloads the front end,
	/// forcing a return to login.
	/// </summary>
	public void ReturnToHomeScreen()
	{
		//when in-game, bring back the HomeScreenController and close any prompts
        if(CurrentScene == Scene.FrontEnd)
        {
            TweenControl.CallCleanupTweens();

            QuestMapController.Instance.HideMainMenuTween.SendMessage("OnClick");

            if (PlayerInfoScript.GetInstance().StateData.mUpgradingToFacebook)
            {
                HomeScreenController.Instance.ClickFacebookUpgrade();
            }
            else
            {
                HomeScreenController.Instance.OnReturnAfterServerError();
            }

            // The flag is cleared after either branch, so the Facebook upgrade runs once.
            PlayerInfoScript.GetInstance().StateData.mUpgradingToFacebook = false;
        }
        else
        {
            // Set the current scene to ForceBackToLogin so we always go back to login.
            mCurrentScene = Scene.ForceBackToLogin;
            LoadScene(Scene.FrontEnd);
        }
	}
	
	// Clears the cached server lists and all local data.
	public static void ClearAllDataFromServer(bool clearUserdata)
	{
		// Clear local data.
		QuestDataManager.Instance.ResetQuestCounts();
        // Quest counts are always reset. Save data is reset only when clearUserdata is true.
        if (clearUserdata)
        {
            PlayerInfoScript.GetInstance().InitSaveData();
        }
		
		// The map controller may not exist, for example outside the front end.
		if(QuestMapController.Instance != null)
		{
			QuestMapController.Instance.ResetMap();
		}
		
		BridaFenInterface.ResetServerLists();
		// Remove any resources still loaded.
		LoadingManager.Instance.UnloadAll();
	}
}
