using UnityEngine;

/// <summary>
/// Inspector toggles that fake a battle victory or defeat.
/// </summary>
public class TestBattleScript : MonoBehaviour
{
	public int TestVictoryStars = 1;
	public bool TestVictory = false;
	public bool TestDefeat = false;
	public Transform VictoryTween;
	public Transform DefeatTween;

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		if (TestVictory)
		{
			// Both flags are cleared first, so each toggle fires only once.
			TestVictory = false;
			TestDefeat = false;
			if (PlayerInfoScript.GetInstance() != null)
			{
				// Quest completion is skipped when there is no player info, but the victory tween
				// still plays.
				PlayerInfoScript.GetInstance().OnCurrentQuestComplete(TestVictoryStars);
			}

			VictoryTween.SendMessage("OnClick");
		}

		if (TestDefeat)
		{
			TestVictory = false;
			TestDefeat = false;
			DefeatTween.SendMessage("OnClick");
		}

	}

	// For victory popup OK button
	public void OnVictoryOKClicked()
	{
		Singleton<SceneFlowManager>.Instance.LoadScene(SceneFlowManager.Scene.FrontEnd);
	}

	// For victory popup retry button
	public void OnVictoryRetryClicked()
	{
	}
}
