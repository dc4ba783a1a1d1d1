using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main tutorial's steps in the order they are played; PlayerData.TutorialState keeps the value
/// as an int.
/// </summary>
public enum TutorialState
{
	JustStarted,
	Battle1,
	BattleResults1,
	Battle2,
	BattleResults2,
	Prep3a,
	EditDeck,
	Battle3,
	Battle4,
	CrewKIA,
	Battle5,
	TutorialDone,
}

/// <summary>
/// One-off tutorial moments the screens report to analytics.
/// </summary>
public enum MiscTutorialState
{
	HudIntro, HudCrew, HudEnemy, HudTurnOrder, HudRounds, Abilities, PvpHudGuide2,
	WeaponTutorialHelp, WeaponBow, WeaponCannon, WeaponBarrel, WeaponAnchor, BowDrag, CannonDrag, BarrelDrag,
	BlacksmithScreenGuideStep2, PvpScreenGuide2, PvpScreenGuide3, PvpScreenGuide4, PirateUnveiled,
	Quest6Start, Quest7Start, Quest8Start, Quest9Start, Quest10Start, Quest11Start, Quest12Start,
	Quest9Complete, Quest10Complete, Quest11Complete,
}

/// <summary>
/// PvP tutorial steps. The user data only says finished or not: PvpTutorialFinished or None.
/// </summary>
public enum PvpTutorialState
{
	NotStarted,
	PvpScreenGuide,
	PvpBattle,
	TutorialFinished,
	None,
	PvpTutorialFinished,
}

/// <summary>
/// Blacksmith tutorial steps. The user data only says finished or not: BlacksmithTutorialFinished or
/// None.
/// </summary>
public enum BlacksmithTutorialState
{
	NotStarted,
	BlacksmithCrewDetails,
	BlacksmithScreenGuide,
	WeaponButton,
	BlacksmithTutorialFinished,
	None,
}

/// <summary>
/// Runs the main, PvP and blacksmith tutorials: the step of each, the popup a step shows
/// (Tutorial.json, by step name), which registered buttons answer at a step, saving the progress and
/// reporting steps to analytics (TutorialAnalytics.json). The screens move the tutorials on; the
/// steps that only tell the player something move on when their popup is tapped.
/// </summary>
public class TutorialController : SLOTGameSingleton<TutorialController>
{
	/// <summary>
	/// Step names of the earlier tutorial that a screen still compares with. Its gear reroll steps
	/// closed it, so the last step before TutorialDone stands for them.
	/// </summary>
	public static class TutorialState
	{
		public const global::TutorialState THIRD_GEAR_REROLL_COMPLETED = global::TutorialState.Battle5;
	}

	/// <summary>
	/// A button that, while its tutorial runs, answers only at its step (mOnlyInState) or not at its
	/// step (mOffInState).
	/// </summary>
	private class StateCollider
	{
		public string mStateName;
		public GameObject mTarget;
		public bool mOnlyInState;
		public bool mOffInState;
		public bool mBlacksmith;
	}

	/// <summary>
	/// The step's popup with its text; a tap on it sends OnPopupClicked.
	/// </summary>
	public GameObject Popup;

	public UILabel PopupLabel;

	private global::TutorialState mState = global::TutorialState.JustStarted;

	private PvpTutorialState mPvpState = PvpTutorialState.NotStarted;

	private BlacksmithTutorialState mBlacksmithState = BlacksmithTutorialState.NotStarted;

	/// <summary>
	/// What a tap on the popup shown moves on; null when the tap only closes it.
	/// </summary>
	private System.Action mPopupAdvance = null;

	/// <summary>
	/// The step type (which tutorial) of the popup shown.
	/// </summary>
	private System.Type mPopupOwner = null;

	private bool mPopupCollision = false;

	private List<StateCollider> mStateColliders = new List<StateCollider>();

	public global::TutorialState GetTutorialState()
	{
		return mState;
	}

	public PvpTutorialState GetPvpTutorialState()
	{
		return mPvpState;
	}

	public BlacksmithTutorialState GetBlacksmithTutorialState()
	{
		return mBlacksmithState;
	}

	public bool IsTutorialActive()
	{
		return mState < global::TutorialState.TutorialDone;
	}

	public bool IsPvpTutorialActive()
	{
		return mPvpState > PvpTutorialState.NotStarted && mPvpState < PvpTutorialState.TutorialFinished;
	}

	/// <summary>
	/// save sends the progress to the server and keeps the player on the device; report sends the
	/// step to analytics. A message step with no popup text has nothing to wait for and is passed.
	/// </summary>
	public void GoToTutorialState(global::TutorialState state, bool save, bool report)
	{
		while (IsMessageStep(state) && TutorialDataManager.Instance.GetData(state.ToString()) == null)
		{
			++state;
		}
		mState = state;
		PlayerInfoScript.GetInstance().SaveData.TutorialState = (int)state;
		EnterStep(state, IsMessageStep(state) ? delegate { AdvanceState(); } : (System.Action)null, save, report);
	}

	/// <summary>
	/// popupCollision: the next step's popup takes the taps at once (see EnablePopupCollision).
	/// </summary>
	public void AdvanceState(bool popupCollision = false)
	{
		GoToTutorialState(mState + 1, true, true);
		if (popupCollision)
		{
			EnablePopupCollision();
		}
	}

	/// <summary>
	/// The server keeps only whether the PvP and blacksmith tutorials are finished, so only
	/// finishing one is saved.
	/// </summary>
	public void GoToPvpTutorialState(PvpTutorialState state, bool save, bool report)
	{
		if (state == PvpTutorialState.None)
		{
			state = PvpTutorialState.NotStarted;
		}
		else if (state == PvpTutorialState.PvpTutorialFinished)
		{
			state = PvpTutorialState.TutorialFinished;
		}
		mPvpState = state;
		PlayerInfoScript.GetInstance().SaveData.PvpTutorialFinished = (state == PvpTutorialState.TutorialFinished);
		EnterStep(state, null, save && state == PvpTutorialState.TutorialFinished, report);
	}

	public void AdvancePvpState()
	{
		GoToPvpTutorialState(mPvpState + 1, true, true);
	}

	/// <summary>
	/// WeaponButton only tells the player something: its popup's tap finishes the tutorial, which
	/// finishes at once when that step has no popup text.
	/// </summary>
	public void GoToBlacksmithTutorialState(BlacksmithTutorialState state, bool save, bool report)
	{
		if (state == BlacksmithTutorialState.None)
		{
			state = BlacksmithTutorialState.NotStarted;
		}
		else if (state == BlacksmithTutorialState.WeaponButton && TutorialDataManager.Instance.GetData(state.ToString()) == null)
		{
			state = BlacksmithTutorialState.BlacksmithTutorialFinished;
		}
		mBlacksmithState = state;
		bool finished = (state == BlacksmithTutorialState.BlacksmithTutorialFinished);
		PlayerInfoScript.GetInstance().SaveData.BlacksmithTutorialFinished = finished;
		EnterStep(state, (state == BlacksmithTutorialState.WeaponButton) ? AdvanceBlacksmithState : (System.Action)null, save && finished, report);
	}

	public void AdvanceBlacksmithState()
	{
		GoToBlacksmithTutorialState(mBlacksmithState + 1, true, true);
	}

	public void ReportAnalytics(MiscTutorialState state)
	{
		ReportStep(state.ToString());
	}

	public void ReportAnalytics(global::TutorialState state)
	{
		ReportStep(state.ToString());
	}

	/// <summary>
	/// Registers a button of the main tutorial (see StateCollider); it is set at once and again at
	/// every step.
	/// </summary>
	public void SetStateCollider(string stateName, GameObject target, bool onlyInState, bool offInState = false)
	{
		AddStateCollider(stateName, target, onlyInState, offInState, false);
	}

	public void SetBlacksmithStateCollider(string stateName, GameObject target, bool onlyInState)
	{
		AddStateCollider(stateName, target, onlyInState, false, true);
	}

	/// <summary>
	/// Only the popup takes taps, for a screen that freezes time behind it; the popup's tap gives
	/// both back.
	/// </summary>
	public void EnablePopupCollision()
	{
		mPopupCollision = true;
		UICamera.ColliderRestriction = Popup;
	}

	public void OnPopupClicked()
	{
		if (Popup != null)
		{
			Popup.SetActive(false);
		}
		if (mPopupCollision)
		{
			mPopupCollision = false;
			UICamera.ColliderRestriction = null;
			Time.timeScale = 1.0f;
		}
		System.Action advance = mPopupAdvance;
		mPopupAdvance = null;
		mPopupOwner = null;
		if (advance != null)
		{
			advance();
		}
	}

	/// <summary>
	/// Steps that only tell the player something; no screen moves them on.
	/// </summary>
	private static bool IsMessageStep(global::TutorialState state)
	{
		return state == global::TutorialState.JustStarted || state == global::TutorialState.BattleResults1
			|| state == global::TutorialState.BattleResults2 || state == global::TutorialState.Prep3a
			|| state == global::TutorialState.CrewKIA;
	}

	/// <summary>
	/// Shows the step's popup when the step has text; otherwise a popup left by an earlier step of the
	/// same tutorial closes. A popup without a scene object shows nothing.
	/// </summary>
	private void EnterStep(System.Enum step, System.Action advance, bool save, bool report)
	{
		if (report)
		{
			ReportStep(step.ToString());
		}
		if (save)
		{
			PlayerInfoScript.GetInstance().Save();
			BridaFenInterface.SaveTutorialProgress(null);
		}
		ApplyStateColliders();

		TutorialData data = TutorialDataManager.Instance.GetData(step.ToString());
		if (data == null && mPopupOwner != step.GetType())
		{
			return;
		}
		mPopupOwner = (data != null) ? step.GetType() : null;
		mPopupAdvance = (data != null) ? advance : null;
		if (Popup != null)
		{
			Popup.SetActive(data != null);
			if (data != null)
			{
				PopupLabel.text = data.PopupText;
			}
		}
	}

	/// <summary>
	/// A step with a TutorialAnalytics.json row is reported under its analytics name, with its step
	/// number.
	/// </summary>
	private void ReportStep(string stepName)
	{
		TutorialAnalyticsData data = TutorialAnalyticsDataManager.Instance.GetData(stepName);
		if (data != null)
		{
			BridaFenManager.GetInstance().ReportGameEvent(data.AnalyticsName, data.StepNum.ToString(), null);
		}
	}

	private void AddStateCollider(string stateName, GameObject target, bool onlyInState, bool offInState, bool blacksmith)
	{
		mStateColliders.RemoveAll(entry => entry.mTarget == target && entry.mBlacksmith == blacksmith);
		StateCollider added = new StateCollider();
		added.mStateName = stateName;
		added.mTarget = target;
		added.mOnlyInState = onlyInState;
		added.mOffInState = offInState;
		added.mBlacksmith = blacksmith;
		mStateColliders.Add(added);
		ApplyStateColliders();
	}

	/// <summary>
	/// A button registered with both tutorials answers only when both let it; objects gone or
	/// without a collider are left out.
	/// </summary>
	private void ApplyStateColliders()
	{
		mStateColliders.RemoveAll(entry => entry.mTarget == null);
		Dictionary<GameObject, bool> answers = new Dictionary<GameObject, bool>();
		foreach (StateCollider entry in mStateColliders)
		{
			bool running = entry.mBlacksmith
				? (mBlacksmithState > BlacksmithTutorialState.NotStarted && mBlacksmithState < BlacksmithTutorialState.BlacksmithTutorialFinished)
				: IsTutorialActive();
			bool inState = entry.mStateName == (entry.mBlacksmith ? mBlacksmithState.ToString() : mState.ToString());
			bool answer = !running || (inState ? !entry.mOffInState : !entry.mOnlyInState);
			answers[entry.mTarget] = answer && (!answers.ContainsKey(entry.mTarget) || answers[entry.mTarget]);
		}
		foreach (KeyValuePair<GameObject, bool> pair in answers)
		{
			Collider collider = pair.Key.GetComponent<Collider>();
			if (collider != null)
			{
				collider.enabled = pair.Value;
			}
		}
	}
}
