using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The core rules: the Android back stack, the scene flow, and SLOTGame's bounds over a hierarchy.</summary>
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

	static GameObject Child(Transform parent, Vector3 localPosition, Vector3 localScale)
	{
		GameObject go = new GameObject("Child");
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		go.transform.localScale = localScale;
		return go;
	}

	static void AssertBox(Vector3 min, Vector3 max, Bounds b)
	{
		Assert.True(b.min == min && b.max == max, "bounds " + b.min + " .. " + b.max);
	}

	[Fact]
	public void RendererBoundsCombineTheHierarchyButIgnoredTypesAndInactiveObjects()
	{
		GameObject root = new GameObject("Root");
		root.AddComponent<MeshRenderer>();
		Child(root.transform, new Vector3(4f, 0f, 0f), new Vector3(2f, 2f, 2f)).AddComponent<SpriteRenderer>();
		Child(root.transform, new Vector3(100f, 0f, 0f), Vector3.one).AddComponent<ParticleSystemRenderer>();
		GameObject hidden = Child(root.transform, new Vector3(-50f, 0f, 0f), Vector3.one);
		hidden.AddComponent<MeshRenderer>();
		hidden.SetActive(false);

		HashSet<Type> ignore = new HashSet<Type> { typeof(ParticleSystemRenderer) };
		AssertBox(new Vector3(-0.5f, -1f, -1f), new Vector3(5f, 1f, 1f), SLOTGame.GetRendererBoundsRecursive(root.transform, ignore, false));
		AssertBox(new Vector3(-0.5f, -1f, -1f), new Vector3(100.5f, 1f, 1f), SLOTGame.GetRendererBoundsRecursive(root.transform));
		AssertBox(new Vector3(-50.5f, -1f, -1f), new Vector3(100.5f, 1f, 1f), SLOTGame.GetRendererBoundsRecursive(root.transform, null, true));

		// Nothing to measure gives an empty box at the root, which the camera skips.
		GameObject empty = new GameObject("Empty");
		empty.transform.position = new Vector3(3f, 2f, 0f);
		AssertBox(new Vector3(3f, 2f, 0f), new Vector3(3f, 2f, 0f), SLOTGame.GetRendererBoundsRecursive(empty.transform));
	}

	[Fact]
	public void Collider2DBoundsScaleCirclesAndPlacePolygonPointsInTheWorld()
	{
		GameObject root = new GameObject("Root");
		root.transform.position = new Vector3(10f, 0f, 0f);
		root.transform.localScale = new Vector3(2f, 2f, 1f);
		CircleCollider2D circle = root.AddComponent<CircleCollider2D>();
		circle.radius = 1f;
		circle.center = new Vector2(0.5f, 0f);
		PolygonCollider2D polygon = Child(root.transform, new Vector3(3f, 0f, 0f), Vector3.one).AddComponent<PolygonCollider2D>();
		polygon.SetPath(0, new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 3f) });

		// The circle: centre 10 + 2 * 0.5 = 11, radius 2. The points: 10 + 2 * 3 = 16, and 16 + 2 * (1, 3).
		AssertBox(new Vector3(9f, -2f, 0f), new Vector3(18f, 6f, 0f), SLOTGame.GetCollider2DBoundsRecursive(root.transform));
	}

	[Fact]
	public void UIBoundsCombineTheWidgetsAroundTheirTransforms()
	{
		GameObject root = new GameObject("Portrait");
		UIWidget frame = root.AddComponent<UIWidget>();
		frame.width = 100;
		frame.height = 50;
		UIWidget icon = Child(root.transform, new Vector3(100f, 0f, 0f), new Vector3(0.5f, 0.5f, 1f)).AddComponent<UIWidget>();
		icon.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
		icon.width = 40;
		icon.height = 20;

		// The icon, halved and turned a quarter: 10 wide and 20 high around (100, 0).
		AssertBox(new Vector3(-50f, -25f, 0f), new Vector3(105f, 25f, 0f), SLOTGame.GetUIBoundsRecursive(root.transform));
	}
}
