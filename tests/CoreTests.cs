using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The core rules: the Android back stack and the scene flow.</summary>
[Collection("Engine")]
public class CoreTests : IDisposable
{
	public CoreTests()
	{
		EngineLoop.Reset();
		EngineLoop.Exceptions.Clear();
		EngineLoop.PersistentDataPath = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
		while (UICamera.IsInputLocked())
			UICamera.UnlockInput();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}

	/// <summary>Counts the taps the back button fakes.</summary>
	class Tapped : MonoBehaviour
	{
		public int taps;
		void OnClick() { taps++; }
	}

	static Tapped BackButton(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<BoxCollider>();
		go.AddComponent<AndroidBackButton>();
		return go.AddComponent<Tapped>();
	}

	static void PressBack()
	{
		EngineLoop.PressKey(KeyCode.Escape);
		EngineLoop.RunFrame(0.02f);
	}

	[Fact]
	public void EscapeTapsOnlyTheTopmostBackButton()
	{
		new GameObject("Back").AddComponent<AndroidBackDetection>();
		Tapped screen = BackButton("Screen");
		Tapped popup = BackButton("Popup");

		PressBack();
		Assert.Equal((0, 1), (screen.taps, popup.taps));

		// The top button refusing (collider off, input locked) drops the press: it never reaches the screen below.
		popup.collider.enabled = false;
		PressBack();
		popup.collider.enabled = true;
		UICamera.LockInput();
		try
		{
			PressBack();
		}
		finally
		{
			UICamera.UnlockInput();
		}
		Assert.Equal((0, 1), (screen.taps, popup.taps));

		// The popup closing leaves the screen on top; opening it again puts it back on top.
		popup.gameObject.SetActive(false);
		PressBack();
		Assert.Equal((1, 1), (screen.taps, popup.taps));
		popup.gameObject.SetActive(true);
		PressBack();
		Assert.Equal((1, 2), (screen.taps, popup.taps));
	}

	static SceneFlowManager Flow(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.RunFrame(0.02f);
		}
		return Singleton<SceneFlowManager>.Instance;
	}

	[Fact]
	public void SceneFlowMapsSceneNamesAndLoadsTheirScenes()
	{
		foreach (string level in new[] { "AngryPirates", "BattleScene", "Stage" })
		{
			EngineLoop.Scenes[level] = new[] { typeof(SceneFlowManager) };
		}
		Application.LoadLevel("AngryPirates");
		SceneFlowManager flow = Flow(2);
		Assert.Equal(SceneFlowManager.Scene.FrontEnd, flow.CurrentScene);
		Assert.Equal("Audio_Music_Theme", SLOTMusic.Instance.audio.clip.name);

		// Any name starting "Stage" is the stage scene, loaded under the name "Stage"; unknown names load nothing.
		flow.LoadScene("Stage7");
		Assert.Equal((SceneFlowManager.Scene.FrontEnd, SceneFlowManager.Scene.StageScene), (flow.PreviousScene, flow.CurrentScene));
		flow = Flow(2);
		Assert.Equal("Stage", Application.loadedLevelName);
		Assert.Equal(SceneFlowManager.Scene.StageScene, flow.CurrentScene);
		flow.LoadScene("Menu");
		flow.LoadScene(SceneFlowManager.Scene.None);
		Assert.Equal(SceneFlowManager.Scene.StageScene, Flow(1).CurrentScene);

		flow.LoadScene(SceneFlowManager.Scene.Battle);
		flow = Flow(2);
		Assert.Equal("BattleScene", Application.loadedLevelName);
		flow.LoadScene(SceneFlowManager.Scene.FrontEnd);
		Assert.Equal(SceneFlowManager.Scene.Battle, flow.PreviousScene);
		Assert.Equal(SceneFlowManager.Scene.FrontEnd, Flow(2).CurrentScene);
		Assert.Empty(EngineLoop.Exceptions);
	}
}
