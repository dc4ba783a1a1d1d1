/*
 * Drives the in-battle HUD: it places the turn and portrait arrows over the characters, runs the
 * round dial, the loot counter, the ability picker and its targeting reticles, and shows or hides
 * each panel by sending clicks to UIPlayTween and tween objects wired up in the scene. The battle
 * logic calls in through OnTurnStart, OnTurnEnd, the victory and draw handlers and
 * UpdateRoundCounter, while Update runs per-frame work such as moving arrows and the delayed
 * victory or failure reveal. Tutorials are chained: CheckTutorialState shows at most one tutorial
 * per call, and each tutorial's finish handler calls it again until the turn is handed to the
 * character's portrait. End-of-stage, retry, continue and quit choices send BridaFenInterface
 * requests, and the callbacks then reload the battle, reset the HUD or load the front-end scene.
 * Time.timeScale is shared state: pause and the first-loot tutorial set it to zero, and the
 * victory, continue and scene-change paths set it back to one.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleHudController : Singleton<BattleHudController> {
	private const int TOTAL_PIRATES = 6;
	private const float FiringTutorialStartDelay = 8;
	private const float VictoryDelay = 2f;
	public Transform[] RoundCounterSkulls = new Transform[3];
	public Transform[] RoundCounterSkullSprites = new Transform[3];
	
	public Transform ShowDamagePrefab;
	
	public Transform FlyingLootPrefab;
	
	public Transform SpawnedPrefabParent;
	
	public Camera BattleUICamera;
	
	public Transform TurnIndicatorArrow;
	public Transform PortraitPressArrow;
	
	public Transform AbilityFingerDisplay;
	
	public UILabel LootCounter;
	
	public Transform FlyingLootTarget;
	
	public Transform RoundCounterNeedle;
	public Transform RoundCounterSegmentParent;
	/// <summary>
	/// Number of dial segments looked up by name in Awake; also the base that UpdateRoundCounter
	/// subtracts the round from to pick the segment to dim.
	/// </summary>
	private const int ROUND_SEGMENTS = 10;
	/// <summary>
	/// Not serialized; filled in Awake from the children of RoundCounterSegmentParent, so it is
	/// empty until Awake has run.
	/// </summary>
	private Transform[] RoundCounterSegments = new Transform[10];

	public GameObject[] AbilitySelectorGroups = new GameObject[3];
	public UILabel[] AbilityNames = new UILabel[3];
	public UILabel[] AbilityDescriptions = new UILabel[3];
	public UITexture[] AbilityGearImages = new UITexture[3];
	public UITexture[] AbilityGearFramesTex = new UITexture[3];
	public UISprite[] AbilityGearFrames = new UISprite[3];
	public UISprite[] AbilityIcons = new UISprite[3];
	public UISprite[] AbilityIconsFrame = new UISprite[3];
	public UILabel AbilityTargetText;
	public UISprite AbilitySelectorBG;
	public Transform AbilityCloseButton;
	
	public Transform FiringTutorialObject;
	public UILabel WeaponTutorialLabel;
	public Transform AbilityTutorialObject;

	public UILabel PauseMenuQuestLabel;
	
	public Transform[] FriendTargetingReticles = new Transform[3];
	public Transform[] EnemyTargetingReticles = new Transform[3];

	public UILabel ContinueCoins;
	public UILabel ContinueCoinsButtonLabel;

	public UILabel QuitPrompt;

	public UITexture loadingScreen;

	public GameObject WindIndicatorGroup;

	public UnityEngine.Transform P1PirateStatsGroup;
	public UILabel P1PirateAtk;
	public UILabel P1PirateHP;
	public UILabel P1PirateDef;
	
	public UnityEngine.Transform P2PirateStatsGroup;
	public UILabel P2PirateAtk;
	public UILabel P2PirateHP;
	public UILabel P2PirateDef;
	
	public UnityEngine.Transform PortraitTurnIndicator; 
	public UnityEngine.Transform ResetPortraitsTween;
	
	
	public UnityEngine.Transform VictoryTween;
	public UnityEngine.Transform FailureTween;
	public UIPlayTween DrawTween;
	public UnityEngine.Transform ShowHealthbarsTween;
	public UnityEngine.Transform HideHealthbarsTween;
	public UIPlayTween AbilityTargetAlliesTween;
	public UIPlayTween AbilityTargetAlliesHideTween;
	public UIPlayTween AbilityTargetEnemiesTween;
	public UIPlayTween AbilityTargetEnemiesHideTween;
	public UIPlayTween AbilityTargetTextTween;
	public UIPlayTween AbilityTargetTextHideTween;
	public UIPlayTween AbilityActivateTween;
	public UIPlayTween Battle1TutorialTween;
	public UIPlayTween PvpTutorialTween;
	public UIPlayTween LootTutorialTween;
	public UIPlayTween AbilityTutorialTween;
	public UIPlayTween HideAbilityTutorialTween;
	public UIPlayTween ShowHudTween;
	public UIPlayTween ShowHudPauseTween;
	public UIPlayTween WeaponTutorialTween;
	public UIPlayTween WeaponTutorialHideTween;
	public UIPlayTween ShowFinalRoundTween;
	public UIPlayTween HideFinalRoundTween;
	public UIPlayTween QuestFailedTween;
	public UIPlayTween ExitBattleTween;
	public UIPlayTween PvpDuelFailedTween;
	
	public UIPlayTween HideContinueTween;
	
	public UIPlayTween PauseTween;
	public UIPlayTween PvpPauseTween;
	public UIPlayTween HidePauseTween;
	public UIPlayTween HidePvpPauseTween;
	
	public UIPlayTween AbilitySelectorTween;
	public UIPlayTween ShowContinueTween;
	public UIPlayTween LootReceivedTween;
	
	public UIPlayTween ShowP1PirateStats;
	public UIPlayTween HideP1PirateStats;
	public UIPlayTween ShowP2PirateStats;
	public UIPlayTween HideP2PirateStats;
	
	public UIPlayTween ResetHudTween;
	public UIPlayTween RoundAdvanceTween;
	
	public UIPlayTween ShowTurnInidicatorTween;
	
	public UIPlayTween WeaponHelpTutorialTween;

	// boss
	public UIPlayTween   BossBattleTween;
	/// <summary>
	/// Indexed in step with the quest's three reward tiers, as are StarLostTween and
	/// RoundCounterSkulls.
	/// </summary>
	public UIPlayTween[] SkullAcheivedTweens = new UIPlayTween[3];
	public UIPlayTween[] StarLostTween = new UIPlayTween[3];
	/// <summary>
	/// Slot 0 takes the boss's head sprite and the later slots take the other enemy crew in crew
	/// order, as filled by CheckTutorialState.
	/// </summary>
	public UISprite[]    BossBattleHeads = new UISprite[3];

	// tutorials
	public UIPlayTween ShowFiringFingerTween;
	/// <summary>
	/// Played when the idle firing hint is hidden again; its show counterpart is played when the
	/// hint's countdown runs out.
	/// </summary>
	public UIPlayTween HideFiringFingerTween;

	// other
	public GameObject[] TurnIndicators;

	// bonus outcomes
	public Transform BonusVictoryTween;
	/// <summary>
	/// Played instead of BonusVictoryTween when a bonus stage ends without meeting the success test
	/// in Update.
	/// </summary>
	public Transform BonusFailureTween;

	// loading
	public UIPlayTween HideLoadingScreen;

	/// <summary>
	/// The character whose turn is active, set by OnTurnStart and cleared by ResetHud; null means
	/// no arrow or portrait marker is shown.
	/// </summary>
	private SeldeTorCharacter mCurrentTurnCharacter;
	/// <summary>
	/// Child "TopUIAttachPoint" of the current character; UpdateTurnIndicator projects its world
	/// position to place the turn arrow.
	/// </summary>
	private Transform		mCurrentTurnCharacterAttachPoint;
	private SeldeTorCharacter mCurrentPortraitPressedCharacter = null;
	/// <summary>
	/// Child "BottomUIAttachPoint" of the pressed character, used to place the portrait-press arrow
	/// each frame.
	/// </summary>
	private Transform		mCurrentPortraitPressedCharacterAttachPoint;
	/// <summary>
	/// Set at the end of the first OnTurnStart and cleared by ResetHud; while false, the HUD intro
	/// and first-turn tutorials may still play.
	/// </summary>
	private bool 			mFirstTurnStarted;
	/// <summary>
	/// Becomes true when CheckTutorialState reaches its final branch, which stops the boss intro
	/// from being shown once play has begun.
	/// </summary>
	private bool			mFirstCharacterBeganTurn;
	private bool			mBossTweenPlayed;
	/// <summary>
	/// Set by ResetHud; while set, OnTurnStart skips FirstTurnSetup and CheckTutorialState skips
	/// the battle and PvP intro tutorials.
	/// </summary>
	private bool			mResetting;

	/// <summary>
	/// Non-null while the ability picker is open for this character or while one of its abilities
	/// is waiting for a target tap.
	/// </summary>
	private SeldeTorCharacter mConfirmingAbilityForCharacter = null;
	
	/// <summary>
	/// Set only for abilities that need a target tap; while set, Update keeps the targeting
	/// reticles over the characters.
	/// </summary>
	private AbilityData		mTargetingAbility = null;
	
	private int 			mDisplayedLootCount = 0;
	
	private bool 			mLootTutorialShown;
	
	/// <summary>
	/// Seconds left before the firing hint appears; -1 means no countdown is running.
	/// </summary>
	private float 			mFiringTutorialStartCountdown = -1;
	
	/// <summary>
	/// Seconds left before the pending victory, failure or bonus result is revealed; counted down
	/// only while time is running.
	/// </summary>
	private float 			mShowVictoryDelay = -1;
	
	private bool 			mShowPlayerVictory;
	private bool 			mShowEnemyVictory;

	private bool 			mShowingFinalRound = false;

	/// <summary>
	/// Captured in Awake so ShowAbilityConfirmation can shrink the picker for fewer abilities and
	/// later restore the full width.
	/// </summary>
	private int				mOriginalAbilitySelectorPanelWidth;
	private Vector3			mOriginalAbilitySelectorCloseButtonPos;

	/// <summary>
	/// Starting local positions of the three picker slots, captured in Awake; each layout pass
	/// shifts them from these values, so offsets do not add up across openings.
	/// </summary>
	private Vector3[]		mOriginalAbilitySelectorPos = new Vector3[3];

	private bool			mShowingPause;
	/// <summary>
	/// Set by the quit, restart and edit-deck paths so that closing the pause menu leaves time
	/// frozen while the server request is pending; ResetHud clears it.
	/// </summary>
	private bool			mDontUnpause;

	/// <summary>
	/// Set before a retry reloads the battle; the next UpdateRoundCounter call clears it and
	/// unlocks input.
	/// </summary>
	private bool mReloading;

	/// <summary>
	/// True only during a turn whose weapon tutorial was just shown; IsFirstTimeWithWeaponAnalytics
	/// reports the first drag only in that case.
	/// </summary>
	private bool mFirstTurnUsingCurrentWeapon;
	/// <summary>
	/// Set for barrel weapons so that the next CheckTutorialState pass, after the weapon tutorial
	/// closes, shows the extra weapon help.
	/// </summary>
	private bool mShowWeaponHelpTutorialWhenDone;

	/// <summary>
	/// False while turn-begin tutorials may still be queued; the firing hint stays hidden and
	/// OnWeaponTutorialFinished re-runs the tutorial chain only while this is false.
	/// </summary>
	private bool mPastTurnBeginTutorials;
	private bool mShowingWeaponTutorial;
	private bool mShowingAbilityTutorial;

	// bonus stage
	private bool mBonusShowPlayerAComplete = false;
	/// <summary>
	/// Together with mBonusShowPlayerAComplete, selects which bonus-stage result test Update runs
	/// once the reveal delay is over.
	/// </summary>
	private bool mBonusShowPlayerBComplete = false;

	public SeldeTorCharacter GetCurrentTurnCharacter()
	{
		return mCurrentTurnCharacter;
	}
	
	/// <summary>
	/// True while the ability picker or an ability's target selection is open.
	/// </summary>
	public bool ConfirmingAbility()
	{
		return mConfirmingAbilityForCharacter != null;	
	}
	
	/// <summary>
	/// Records the picker layout and finds the dial segments before any other call uses them;
	/// segment children are named "Section_01" to "Section_10" from the index i + 1 formatted as
	/// two digits.
	/// </summary>
	void Awake()
	{
		mOriginalAbilitySelectorCloseButtonPos = AbilityCloseButton.localPosition;
		mOriginalAbilitySelectorPanelWidth = AbilitySelectorBG.width;
		
		for (int i = 0; i < 3; ++ i) {
			mOriginalAbilitySelectorPos[i] = AbilitySelectorGroups[i].transform.localPosition;
		}
		
		for (int i = 0; i < ROUND_SEGMENTS; ++ i) {
			RoundCounterSegments[i] = RoundCounterSegmentParent.FindChild ("Section_" + (i + 1).ToString ("D2"));
		}
	}
	
	/// <summary>
	/// Runs every frame whatever the pause state, so arrows and reticles follow the characters even
	/// when time is frozen.
	/// </summary>
	void Update() 
	{
		UpdateTurnIndicator();
		
		if (mTargetingAbility != null) {
			UpdateAbilityTargetingReticles();	
		}

		UpdateFiringTutorial ();

		// The result reveal is skipped while time is frozen, so a pause holds the countdown; the
		// victory handlers restore the time scale for this reason.
		if (Time.timeScale != 0.0f) {
			// Only one result branch runs per frame, checked in this order; each branch clears
			// every result flag when it fires so the reveal happens once.
			if (mShowPlayerVictory) 
			{
				mShowVictoryDelay -= Time.deltaTime;
				if (mShowVictoryDelay <= 0 ) {
					mShowVictoryDelay = -1;
					mShowPlayerVictory = false;
					mShowEnemyVictory = false;
	
					// The win sequence: crew celebrates, camera frames the players, aim lines go
					// away, the results screen is prepared and then the victory tween plays.
					CrewAnimController.GetInstance().PlayVictoryAnim(Singleton<SeldeTor>.Instance.PlayerCharacters, true);
					Singleton<SeldeTor>.Instance.ZoomOnPlayers();
					Singleton<SeldeTor>.Instance.HideTrajectories();

					// The results controller is initialized before the victory tween is clicked,
					// so it is ready when the tween finishes and calls OnYouWinTweenFinished.
					Singleton<StageResultController>.Instance.Initialize();

					VictoryTween.SendMessage("OnClick");
				}
			}
			else if (mShowEnemyVictory)
			{
				mShowVictoryDelay -= Time.deltaTime;
				if (mShowVictoryDelay <= 0 ) {
					mShowVictoryDelay = -1;
					mShowPlayerVictory = false;
					mShowEnemyVictory = false;
					
					CrewAnimController.GetInstance().PlayVictoryAnim(Singleton<SeldeTor>.Instance.EnemyCharacters, false);
					Singleton<SeldeTor>.Instance.ZoomOnEnemies();
					Singleton<SeldeTor>.Instance.HideTrajectories();
					
					FailureTween.SendMessage("OnClick");
				}			
			}
			else if (mBonusShowPlayerAComplete)
			{
				// Bonus-stage end where success depends on how many crates are left on the field.
				mShowVictoryDelay -= Time.deltaTime;
				if (mShowVictoryDelay <= 0 ) {
					mShowVictoryDelay = -1;
					mShowPlayerVictory = false;
					mShowEnemyVictory = false;
					mBonusShowPlayerAComplete = false;
					mBonusShowPlayerBComplete = false;
					
					CrewAnimController.GetInstance().PlayVictoryAnim(Singleton<SeldeTor>.Instance.PlayerCharacters, false);
					Singleton<SeldeTor>.Instance.ZoomOnEnemies();
					Singleton<SeldeTor>.Instance.HideTrajectories();
					Singleton<StageResultController>.Instance.InitializeForBonusStage();

					// A null list counts as no crates left, which the test below treats as a
					// success.
					string[] bonusCratesRemaining = Singleton<SeldeTor>.Instance.GetBonusCratesRemaining();
					if (bonusCratesRemaining == null)
					{
						bonusCratesRemaining = new string[] {};
					} 

					// Fewer than five crates left counts as a success: with 4 left the victory
					// tween plays, with 5 or more the failure tween plays.
					if (bonusCratesRemaining.Length < 5)
					{
						BonusVictoryTween.SendMessage("OnClick");
					}
					else
					{
						BonusFailureTween.SendMessage("OnClick");
					}
				}			
			}
			else if (mBonusShowPlayerBComplete)
			{
				// Bonus-stage end that compares the player's crate count with the opponent's.
				mShowVictoryDelay -= Time.deltaTime;
				if (mShowVictoryDelay <= 0 ) {
					mShowVictoryDelay = -1;
					mShowPlayerVictory = false;
					mShowEnemyVictory = false;
					mBonusShowPlayerAComplete = false;
					mBonusShowPlayerBComplete = false;
					
					CrewAnimController.GetInstance().PlayVictoryAnim(Singleton<SeldeTor>.Instance.PlayerCharacters, false);
					Singleton<SeldeTor>.Instance.ZoomOnEnemies();
					Singleton<SeldeTor>.Instance.HideTrajectories();
					Singleton<StageResultController>.Instance.InitializeForBonusStage();
					
					// Crate list held in the player's saved bonus payload, compared with the count
					// from the battle.
					BridaFenInterface.PlayerToPlayerPayload playerDetails    = PlayerInfoScript.GetInstance().StateData.mBonusPayload;
					string[] enemyBonusCratesRemaining = Singleton<SeldeTor>.Instance.GetBonusCratesRemaining();

					if (enemyBonusCratesRemaining == null)
					{
						enemyBonusCratesRemaining = new string[] {};
					} 
					
					// Victory needs strictly more crates in the payload than in the battle's list;
					// for 3 against 3 the failure tween plays.
					if (playerDetails.bonusCratesRemaining.Length > enemyBonusCratesRemaining.Length)
					{
						BonusVictoryTween.SendMessage("OnClick");
					}
					else
					{
						BonusFailureTween.SendMessage("OnClick");
					}
				}			
			}
		}

		// Refreshed every frame so the premium coin balance stays current while the continue offer
		// is open.
		if (ContinueCoins != null)
		{
			ContinueCoins.text = PlayerInfoScript.GetInstance().SaveData.PremiumCoins.ToString();
		}

		// bonus stage - disable turn indicators
		if (PlayerInfoScript.GetInstance().InBonusMatch())
		{
			// Done every frame in bonus matches because FirstTurnSetup shows the indicators before
			// it hides them.
			ToggleTurnIndicators(false);
		}

	}
	
	/// <summary>
	/// Called by the battle logic at the start of each character's turn; it moves the turn markers
	/// and then runs the turn-begin tutorial chain.
	/// </summary>
	public void OnTurnStart(SeldeTorCharacter character) 
	{
		// Full HUD setup runs only for the first turn of a fresh battle, not after a reset.
		if (!mFirstTurnStarted && !mResetting) {
			FirstTurnSetup();
		}

		// Cleared for every turn; CheckTutorialState sets it again only if this turn shows a
		// weapon tutorial.
		mFirstTurnUsingCurrentWeapon = false;
		mCurrentTurnCharacter = character;
		// Fetched once per turn so UpdateTurnIndicator does not have to look the child up every
		// frame.
		mCurrentTurnCharacterAttachPoint = character.transform.FindChild("TopUIAttachPoint");
		TurnIndicatorArrow.gameObject.SetActive(true);
		
		// The arrow's bounce tween is played forward and then reset to its start, so each turn's
		// arrow animation begins from the beginning.
		TweenPosition arrowPosTween = TurnIndicatorArrow.GetComponentInChildren<TweenPosition>();

		arrowPosTween.PlayForward();
		arrowPosTween.ResetToBeginning();
		
		// Called now rather than waiting for Update, so the arrow is in place on the frame it is
		// shown.
		UpdateTurnIndicator();
		
		// Cleared before the tutorial check; it is set again only when no turn-begin tutorial
		// remains.
		mPastTurnBeginTutorials = false;
		CheckTutorialState();

		ShowTurnInidicatorTween.SendClick();

		// Set last so that CheckTutorialState, called above, still sees this as the first turn and
		// can show the intro tutorials.
		mFirstTurnStarted = true;
	}
	
	/// <summary>
	/// Chooses the HUD layout for the match type: PvP gets the wind display and a surrender prompt,
	/// bonus matches hide the turn indicators, and quests show the three reward skulls on the dial.
	/// </summary>
	private void FirstTurnSetup()
	{
		ShowHudTween.SendClick();
		// The pause button is only shown outside the guided tutorial.
		if (!TutorialController.GetInstance().IsTutorialActive()) 
		{
			ShowHudPauseTween.SendClick();
		}
		
		ToggleTurnIndicators(true);
		
		if (PlayerInfoScript.GetInstance ().InPvpMatch ()) {
			WindIndicatorGroup.SetActive (true);
			PauseMenuQuestLabel.text = "Duel Paused";
			QuitPrompt.text = "Are you sure you want to surrender? This duel will count as a loss.";
			// PvP duels have no quest reward tiers, so all three skulls are hidden.
			for (int i = 0; i < 3; ++i) {
				RoundCounterSkulls [i].gameObject.SetActive (false);
			}
		} 
		else if (PlayerInfoScript.GetInstance().InBonusMatch())
		{
			// Bonus matches use the quest name like a normal stage but show neither wind nor turn
			// indicators nor reward skulls.
			WindIndicatorGroup.SetActive(false);
			ToggleTurnIndicators(false);

			QuestData quest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
			PauseMenuQuestLabel.text = quest.Name;
			QuitPrompt.text = "Are you sure you want to leave the battle?";

			for (int i = 0; i < 3; ++i) {
				RoundCounterSkulls [i].gameObject.SetActive (false);
			}
		}
		else 
		{
			// Normal quest: each skull is turned to the dial angle of the round at which its
			// reward tier runs out.
			WindIndicatorGroup.SetActive (false);
			QuestData quest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
			PauseMenuQuestLabel.text = quest.Name;
			QuitPrompt.text = "Are you sure you want to leave the battle?";
			for (int i = 0; i < 3; ++i) {
				RoundCounterSkulls [i].gameObject.SetActive (true);
				// With mRoundsLeft = 7 the round is 10 - 7 = 3, and GetRotationAtRound(3) gives
				// 180 + 0.35 * 180 = 243 degrees.
				float rotationAtRound = GetRotationAtRound(10 - quest.RewardData(i).mRoundsLeft);
				
				RoundCounterSkulls [i].localRotation = Quaternion.Euler (0, 0, rotationAtRound);
				// The sprite is turned back by the same angle, so the skull image stays upright
				// while its holder sits on the dial edge.
				RoundCounterSkullSprites [i].localRotation = Quaternion.Euler (0, 0, -rotationAtRound);
			}
		}
	}

	/// <summary>
	/// Tutorial chain run at turn start and again when a tutorial closes: the first branch whose
	/// condition holds plays its tutorial and returns, and only the final branch hands the turn to
	/// the portrait.
	/// </summary>
	public void CheckTutorialState()
	{
		// The Battle1 HUD intro is shown once at the start of a fresh battle; its finish handler
		// calls back into this method.
		if (!mFirstTurnStarted && !mResetting && TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle1) 
		{
			Battle1TutorialTween.SendClick();
			TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.HudIntro);
		} 
		else if(!mFirstTurnStarted && !mResetting && TutorialController.GetInstance().GetPvpTutorialState() == PvpTutorialState.PvpBattle)
		{
			// Advancing the PvP tutorial state stops this branch from matching again on the next
			// pass.
			PvpTutorialTween.SendClick();
			TutorialController.GetInstance().AdvancePvpState();
		}
		else if (!mFirstCharacterBeganTurn && !mBossTweenPlayed && PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest.IsBossBattle())
		{
			// Boss intro, shown at most once per battle and only before any character has begun a
			// turn.
			BossBattleTween.SendClick();
			int idx = 1;
			foreach (Pirate pirate in PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest.EnemyCrew.Crew)
			{
				// The boss always takes head slot 0; the other enemy crew fill slots 1 onward in
				// crew order.
				if (pirate.IsBoss)
				{
					BossBattleHeads[0].spriteName = pirate.Data.HudSprite;
				}
				else
				{
					BossBattleHeads[idx].spriteName = pirate.Data.HudSprite;
					idx++;
				}
			}

			mBossTweenPlayed = true;
		}
		else if (mCurrentTurnCharacter.IsPlayerControlled() && mCurrentTurnCharacter.HasAnyAbility() && TutorialController.GetInstance().GetTutorialState() >= TutorialState.CrewKIA && !PlayerInfoScript.GetInstance().SaveData.AbilityTutorialShown) 
		{
			// The save flag is set before anything else, so the tutorial is not offered again even
			// if this save request fails.
			PlayerInfoScript.GetInstance().SaveData.AbilityTutorialShown = true;
			BridaFenInterface.SaveTutorialProgress(SaveTutorialCallback);
			AbilityTutorialTween.SendClick();
			// The finger keeps its height and takes the x position of the current character's
			// portrait.
			Vector3 fingerPos = AbilityTutorialObject.position;
			fingerPos.x = mCurrentTurnCharacter.portraitObject.transform.position.x;
			AbilityTutorialObject.position = fingerPos;
			mShowingAbilityTutorial = true;
			TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Abilities);
		}
		else if (mCurrentTurnCharacter.IsPlayerControlled() && !mCurrentTurnCharacter.pirateData.WeaponTutorialShown && !PlayerInfoScript.GetInstance().InBonusMatch())
		{
			// Flagged on the pirate's own data, so each pirate sees its weapon tutorial once.
			mCurrentTurnCharacter.pirateData.WeaponTutorialShown = true;
			BridaFenInterface.SaveTutorialProgress(SaveTutorialCallback);
			GearData w = mCurrentTurnCharacter.pirateData.Weapon;
			WeaponTutorialLabel.text = "Using the " + w.Name;
			WeaponTutorialTween.SendClick();
			// Input stays locked while the weapon instructions are shown.
			UICamera.LockInput();

			Singleton<APWeaponInstructionController>.Instance.TriggerWeaponInstruction(mCurrentTurnCharacter, true);

			// Weapon group names are compared as exact strings; a group other than these four
			// reports no analytics event.
			if (w.Group == "Bow")
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.WeaponBow);
			}
			else if (w.Group == "Cannon")
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.WeaponCannon);
			}
			else if (w.Group == "Barrel")
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.WeaponBarrel);
				
				// Only barrels queue the extra help tutorial, which the branch below plays once
				// the weapon tutorial has closed.
				mShowWeaponHelpTutorialWhenDone = true;
			}
			else if (w.Group == "Anchor")
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.WeaponAnchor);
			}

			// Lets IsFirstTimeWithWeaponAnalytics report the first drag made during this same
			// turn.
			mFirstTurnUsingCurrentWeapon = true;
		}
		else if (mShowWeaponHelpTutorialWhenDone)
		{
			// Cleared before playing so the help tutorial is shown once; its finish handler runs
			// the chain again and then reaches the final branch.
			mShowWeaponHelpTutorialWhenDone = false;
			
			WeaponHelpTutorialTween.SendClick();
		}
		else 
		{
			// No tutorial was left to show, so the portrait starts the turn and the firing hint
			// and boss-intro checks take this as play having begun.
			mCurrentTurnCharacter.portraitObject.OnTurnStart();
			mPastTurnBeginTutorials = true;
			mFirstCharacterBeganTurn = true;	
		}
	}
	
	/// <summary>
	/// Intentionally empty: the result of saving tutorial progress is not used.
	/// </summary>
	private void SaveTutorialCallback(object obj)
	{
	}
	
	public void OnShowCrewTutorial()
	{
		TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.HudCrew);
	}
	
	public void OnShowEnemyTutorial()
	{
		TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.HudEnemy);
	}
	
	public void OnShowTurnOrderTutorial()
	{
		TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.HudTurnOrder);
	}
	
	public void OnShowRoundsTutorial()
	{
		TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.HudRounds);
	}
	
	public void OnShowPvpHudTutorial2()
	{
		TutorialController.GetInstance ().ReportAnalytics (MiscTutorialState.PvpHudGuide2);
	}
	
	public void OnBattleTutorialFinished()
	{
		CheckTutorialState();	
	}
	
	public void OnAbilityTutorialFinished()
	{
		CheckTutorialState();
	}
	
	/// <summary>
	/// Called when the weapon tutorial closes, whether it came from the tutorial chain or from the
	/// help button.
	/// </summary>
	public void OnWeaponTutorialFinished()
	{
		mShowingWeaponTutorial = false;

		// A weapon tutorial opened from the help button comes after the chain has finished, so the
		// chain is only resumed for a turn-begin tutorial.
		if (!mPastTurnBeginTutorials) {
			CheckTutorialState();	
		}
	}
	
	public void RemoveWeaponHelper()
	{
		Singleton<APWeaponInstructionController>.Instance.RemoveTutorialContents();
	}
	
	/// <summary>
	/// Shows a finger over the player's character after 8 seconds in which the player could shoot
	/// but has not, and hides it as soon as any condition fails.
	/// </summary>
	private void UpdateFiringTutorial()
	{
		SeldeTor.GameState gameState = Singleton<SeldeTor>.Instance.GetGameState();
		
		// Every condition must hold: turn-begin tutorials done, no weapon tutorial or ability
		// picker or targeting open, a player-controlled character up, no battle result yet and no
		// shot or drag in progress.
		bool showFiringHelper = mPastTurnBeginTutorials && 
								!mShowingWeaponTutorial &&
								mConfirmingAbilityForCharacter == null &&
								mTargetingAbility == null &&
								mCurrentTurnCharacter != null &&
								mCurrentTurnCharacter.IsPlayerControlled() &&
								gameState != SeldeTor.GameState.PlayerVictory &&
								gameState != SeldeTor.GameState.EnemyVictory &&
								gameState != SeldeTor.GameState.FinishedDraw &&
								!IsPlayerCurrentlyShooting();
		
		if (!showFiringHelper) 
		{
			// Hides the hint at once when it is showing, and cancels any countdown by setting it
			// back to -1.
			if (FiringTutorialObject.gameObject.activeInHierarchy)
			{
				HideFiringFingerTween.SendClick();
				FiringTutorialObject.gameObject.SetActive (false);
			}
			
			mFiringTutorialStartCountdown = -1;
		}
		else if (mFiringTutorialStartCountdown == -1 && FiringTutorialObject.gameObject.activeInHierarchy == false) 
		{
			// The countdown only starts from idle with the hint hidden, so it is not restarted
			// every frame; for example, 8 seconds of idling shows the hint.
			mFiringTutorialStartCountdown = FiringTutorialStartDelay;	
		}
		
		// Counted in scaled time, so the countdown stops while the game is paused.
		if (mFiringTutorialStartCountdown > 0) 
		{
			mFiringTutorialStartCountdown -= Time.deltaTime;
			if (mFiringTutorialStartCountdown <= 0) 
			{
				mFiringTutorialStartCountdown = -1;
				FiringTutorialObject.gameObject.SetActive(true);
				ShowFiringFingerTween.SendClick();
			}
		}
		
		if (FiringTutorialObject.gameObject.activeInHierarchy) 
		{	
			// The finger is hidden without its tween if the character is gone or no longer
			// player-controlled.
			if (mCurrentTurnCharacter == null || mCurrentTurnCharacter.IsDestroyed() || !mCurrentTurnCharacter.IsPlayerControlled()) {
				FiringTutorialObject.gameObject.SetActive(false);
			}
			else {
				// World position to screen with the main camera, then screen to the UI camera's
				// world space, so the UI element sits over the 3D character.
				Vector2 screenPos = Camera.main.WorldToScreenPoint(mCurrentTurnCharacter.transform.position);
				FiringTutorialObject.position = BattleUICamera.ScreenToWorldPoint(screenPos);
			}
		}
	}
	
	public void OnTurnEnd()
	{
		ResetPortraitsTween.SendMessage("OnClick");
	}
	
	/// <summary>
	/// Queues the win reveal 2 seconds later and locks input so nothing can be pressed during that
	/// time.
	/// </summary>
	public void OnPlayerVictory()
	{
		mShowPlayerVictory = true;
		mShowVictoryDelay = 2.0f;

		UICamera.LockInput();

		// An open pause menu is closed and time is restored, otherwise Update would never count
		// the reveal delay down.
		if (mShowingPause) 
		{
			Time.timeScale = 1.0f;
			
			if (PlayerInfoScript.GetInstance().InPvpMatch())
			{
				HidePvpPauseTween.SendClick();
			}
			else {
				HidePauseTween.SendClick();
			}
			mShowingPause = false;
		}
	}
	
	/// <summary>
	/// Same as OnPlayerVictory, but Update then plays the enemy celebration and the failure tween.
	/// </summary>
	public void OnEnemyVictory()
	{
		mShowEnemyVictory = true;
		mShowVictoryDelay = 2.0f;

		UICamera.LockInput();
		
		if (mShowingPause) 
		{
			Time.timeScale = 1.0f;
			
			if (PlayerInfoScript.GetInstance().InPvpMatch())
			{
				HidePvpPauseTween.SendClick();
			}
			else {
				HidePauseTween.SendClick();
			}

			mShowingPause = false;
		}
	}

	/// <summary>
	/// Always takes the crate-count result test in Update; it closes only the normal pause menu.
	/// </summary>
	public void OnBonusStageEnd()
	{
		mBonusShowPlayerAComplete = true;
		mShowVictoryDelay = 2.0f;
		
		UICamera.LockInput();
		
		if (mShowingPause) 
		{
			Time.timeScale = 1.0f;

			HidePauseTween.SendClick();

			mShowingPause = false;
		}
	}

	/// <summary>
	/// Same steps as OnBonusStageEnd, so both end in the crate-count test in Update.
	/// </summary>
	public void OnBonusStageSuccess()
	{
		mBonusShowPlayerAComplete = true;
		mShowVictoryDelay = 2.0f;
		
		UICamera.LockInput();
		
		if (mShowingPause) 
		{
			Time.timeScale = 1.0f;
			
			HidePauseTween.SendClick();
			
			mShowingPause = false;
		}
	}

	public void OnButtonQuitClicked()
	{
		// During the guided tutorial the battle is left at once; otherwise a tip screen with a
		// loss tip is shown first.
		if (TutorialController.GetInstance().IsTutorialActive()) {
			ExitBattleTween.SendClick();
		}
		else {
			Singleton<StageResultController>.Instance.ShowTipTween.SendMessage("OnClick");
			DisplayTips("Lose");
			
		}
	}

	/// <summary>
	/// Displays the tips.
	/// </summary>
	private void DisplayTips(string strContext)
	{
		// Collects every tip whose context is the given one or "Universal"; if none match, the
		// battle is left at once.
		List<TipData> DisplayTipList = new List<TipData>();
		List<TipData> AllTips = TipsDataManager.Instance.GetDatabase();
		
		foreach (TipData tipData in AllTips)
		{
			if (tipData.TipContext == strContext || tipData.TipContext == "Universal")
			{
				DisplayTipList.Add(tipData);
			}
		}
		if (DisplayTipList.Count == 0)
		{
			ExitBattleTween.SendClick();
		}
		else
		{
			// Random.Range with integer bounds excludes the upper bound, so with 3 tips the index
			// is 0, 1 or 2.
			int rand = Random.Range(0, DisplayTipList.Count);
			Singleton<StageResultController>.Instance.TipLabel.text = DisplayTipList[rand].Tip;
		}
	}
	
	/// <summary>
	/// Reports the defeat to the server; StageEndCallback then returns to the front end on success.
	/// </summary>
	public void OnDefeatOKClicked()
	{
		LoadIconController.Show();
		BridaFenInterface.StageEndRequest reqObj = new BridaFenInterface.StageEndRequest();
		reqObj.PopulateFromGameState();
		
		// PvP sends both a PvP outcome and a stage outcome; a draw is reported as PvP_draw with
		// OutOfTurns.
		if (PlayerInfoScript.GetInstance().InPvpMatch())
		{
			if (Singleton<SeldeTor>.Instance.GetGameState() == SeldeTor.GameState.FinishedDraw)
			{
				reqObj.mPvpOutcome = BridaFenInterface.StageOutcome.PvP_draw;
				reqObj.mOutcome    = BridaFenInterface.StageOutcome.OutOfTurns;
			}
			else {
				reqObj.mPvpOutcome = BridaFenInterface.StageOutcome.PvP_lose;
				// A PvP loss is reported as PlayerCrewDied only when the crew died, and as
				// OutOfTurns otherwise.
				if ( Singleton<SeldeTor>.Instance.GetGameOverCause() == SeldeTor.GameOverCause.PlayerCrewDied )
				{
					reqObj.mOutcome = BridaFenInterface.StageOutcome.PlayerCrewDied;
				}
				else {
					reqObj.mOutcome = BridaFenInterface.StageOutcome.OutOfTurns;
				}
			}
			BridaFenInterface.CallPVPMatchEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageEndCallback), reqObj);
		}
		else {
			if ( Singleton<SeldeTor>.Instance.GetGameOverCause() == SeldeTor.GameOverCause.PlayerCrewDied )
			{
				reqObj.mOutcome = BridaFenInterface.StageOutcome.PlayerCrewDied;
			}
			else {
				reqObj.mOutcome = BridaFenInterface.StageOutcome.OutOfTurns;
			}
			// Stage results go through CallStageEnd and PvP results through CallPVPMatchEnd; both
			// share the same callback.
			BridaFenInterface.CallStageEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageEndCallback), reqObj);
		}
	}
	
	/// <summary>
	/// Retry first ends the current stage on the server; StageRetryCallback then asks for a new
	/// start of the same quest.
	/// </summary>
	public void OnDefeatRetryClicked()
	{
		BridaFenInterface.StageEndRequest stageEndObj = new BridaFenInterface.StageEndRequest();
		stageEndObj.PopulateFromGameState();
		
		if ( Singleton<SeldeTor>.Instance.GetGameOverCause() == SeldeTor.GameOverCause.PlayerCrewDied )
		{
			stageEndObj.mOutcome = BridaFenInterface.StageOutcome.PlayerCrewDied;
		}
		else {
			stageEndObj.mOutcome = BridaFenInterface.StageOutcome.OutOfTurns;
		}
		
		LoadIconController.Show();	
		
		BridaFenInterface.CallStageEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageRetryCallback), stageEndObj);
	}
	
	/// <summary>
	/// Second step of retry and restart: on a successful stage end it builds a stage-begin request
	/// from the active quest and current ship.
	/// </summary>
	private void StageRetryCallback(object resultObj)
	{		
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.StageEndResult result = resultObj as BridaFenInterface.StageEndResult;
		// On any other result code nothing more happens, and the loading icon is already hidden.
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			BridaFenInterface.StageBeginRequest reqObj = new BridaFenInterface.StageBeginRequest();
			reqObj.mQuestID = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest.DeNAID;
			Ship ship       = PlayerInfoScript.GetInstance().GetCurrentShip();
			reqObj.mSelectedShipID = ship.Data.DeNAID;
			// Always fills three pirate slots: assigned pirates give their character ID and slot,
			// and empty places send ID 0.
			for ( int i = 0; i < 3; i++)
			{
				if ( i < ship.AssignedPirates.Count )
				{
					reqObj.mSelectedPirateIDs[i] = ship.AssignedPirates[i].mPirate.Data.CharacterID;
					reqObj.mPirateSlots[i]       = ship.AssignedPirates[i].mSlot;
				}
				else {
					reqObj.mSelectedPirateIDs[i] = 0;
				}
			}
			
			LoadIconController.Show();
			
			BridaFenInterface.CallStageBegin(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageBeginCallback), reqObj);
		}
	}
	
	/// <summary>
	/// Last step of retry: on success it stores the loot drops, resets the HUD and reloads the
	/// battle with input locked.
	/// </summary>
	private void StageBeginCallback(object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.StageBeginResult result = resultObj as BridaFenInterface.StageBeginResult;
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			RewardManager.Instance.StorePirateLootDrops(result);
			
			UICamera.LockInput();
			// The lock is lifted by UpdateRoundCounter, which the reloaded battle is expected to
			// call.
			mReloading = true;
			Time.timeScale = 1.0f;
			// The HUD is reset before the battle reloads, so the first OnTurnStart of the new
			// battle finds cleared state.
			ResetHud();
			Singleton<SeldeTor>.Instance.Reload();
		}
	}

	/// <summary>
	/// Keeps the turn arrow over the current character and the portrait marker on its portrait, and
	/// clears the pressed-portrait arrow if that character has been destroyed.
	/// </summary>
	private void UpdateTurnIndicator()
	{
		if (mCurrentTurnCharacter != null) 
		{
			TurnIndicatorArrow.gameObject.SetActive(true);
			// Same camera-to-camera projection as the firing hint, using the attach point cached
			// at turn start.
			Vector2 screenPos = Camera.main.WorldToScreenPoint(mCurrentTurnCharacterAttachPoint.position);
			TurnIndicatorArrow.position = BattleUICamera.ScreenToWorldPoint(screenPos);
			
			PortraitTurnIndicator.gameObject.SetActive(true);
			PortraitTurnIndicator.position = mCurrentTurnCharacter.portraitObject.transform.position;
		}
		else 
		{
			TurnIndicatorArrow.gameObject.SetActive(false);
			PortraitTurnIndicator.gameObject.SetActive(false);
		}
		
		// The press arrow follows its character until the character is destroyed, then the stats
		// panel and arrow are removed.
		if (mCurrentPortraitPressedCharacter != null) {
			if (mCurrentPortraitPressedCharacter.IsDestroyed()) {
				ClearPortraitPressedCharacter();
			}
			else {
				Vector2 screenPos = Camera.main.WorldToScreenPoint(mCurrentPortraitPressedCharacterAttachPoint.position);
				PortraitPressArrow.transform.position = BattleUICamera.ScreenToWorldPoint(screenPos);		
			}
		}
	}
	
	/// <summary>
	/// Freezes time and opens the pause menu unless an ability sequence is running or a result
	/// reveal is pending.
	/// </summary>
	public void OnPause()
	{
		if (APAbilitySequencer.GetInstance().IsAbilityInAction()) {
			return;
		}

		// don't dismiss victory popups
		if (mShowEnemyVictory || mShowPlayerVictory) {
			// Returning here keeps a pending victory or failure reveal from being covered by the
			// pause menu.
			return;
		}
		
		// PvP and bonus matches share the PvP pause layout.
		if (PlayerInfoScript.GetInstance().InPvpMatch() || PlayerInfoScript.GetInstance().InBonusMatch())
		{
			PvpPauseTween.SendClick();
		}
		else {
			PauseTween.SendClick();
		}
		
		// Freezing time also holds Update's result countdown and the firing hint countdown.
		Time.timeScale = 0.0f;
		mShowingPause = true;
	}
	
	public void OnUnpause()
	{
		// Quit, restart and edit-deck set mDontUnpause, so closing the menu then does not restart
		// time while the server request runs.
		if (!mDontUnpause) 
		{
			Time.timeScale = 1.0f;
		}
		mShowingPause = false;
	
	}
	
	/// <summary>
	/// Closes the first-loot tutorial, which froze time through SpawnFlyingLoot.
	/// </summary>
	public void OnLootTutorialClosed()
	{
		Time.timeScale = 1.0f;
		
		// If a win is pending, input is locked again, since IncrementLootCounter unlocked it to
		// let the tutorial be closed.
		if (mShowPlayerVictory) 
		{	
			UICamera.LockInput();
		}
	}
	
	public void ShowPauseQuitConfirmation()
	{	
		Singleton<SimplePopupController>.Instance.ShowPrompt("Quit Battle", "Are you sure you want to leave the battle?", OnPauseQuitClicked, null,  SimplePopupController.PopupPriority.Normal, false);
	}
	
	/// <summary>
	/// Sends a Quit outcome to the server; normal and PvP stages go through StageEndCallback and
	/// bonus stages through BonusStageEndCallback.
	/// </summary>
	private void OnPauseQuitClicked()
	{
		// Keeps time frozen when the pause menu closes, until the callback restores it before the
		// scene change.
		mDontUnpause = true;
		if (!PlayerInfoScript.GetInstance().InBonusMatch())
		{
			// normal battle
			BridaFenInterface.StageEndRequest reqObj = new BridaFenInterface.StageEndRequest();
			// The request is filled from the current battle first, and then its outcome is
			// overwritten with Quit.
			reqObj.PopulateFromGameState();
			reqObj.mOutcome = BridaFenInterface.StageOutcome.Quit;

			LoadIconController.Show();

			// Quitting a PvP duel also counts as a PvP loss.
			if (PlayerInfoScript.GetInstance().InPvpMatch())
			{
				reqObj.mPvpOutcome = BridaFenInterface.StageOutcome.PvP_lose;
				BridaFenInterface.CallPVPMatchEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageEndCallback), reqObj);
			}
			else
			{
				BridaFenInterface.CallStageEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageEndCallback), reqObj);
			}
		}
		else
		{
			// bonus battle
			BridaFenInterface.BonusStageEndRequest reqObj = new BridaFenInterface.BonusStageEndRequest();
			reqObj.PopulateFromGameState();
			reqObj.mOutcome = BridaFenInterface.StageOutcome.Quit;
			// Bonus requests also carry the bonus stage instance ID kept in the player's state.
			reqObj.mStageInstanceID = PlayerInfoScript.GetInstance().StateData.mBonusInstanceID;
			
			LoadIconController.Show();
			
			BridaFenInterface.CallBonusStageEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(BonusStageEndCallback), reqObj);
		}
	}
	
	/// <summary>
	/// On success it restores time and loads the front-end scene, marking a PvP return first; on
	/// failure it only hides the loading icon.
	/// </summary>
	public void StageEndCallback(object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.StageEndResult result = resultObj as BridaFenInterface.StageEndResult;
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			if ( PlayerInfoScript.GetInstance().InPvpMatch() )
			{
				PlayerInfoScript.GetInstance().StateData.mReturningFromPvpBattle = true;
			}
			Time.timeScale = 1.0f;
			
			Singleton<SceneFlowManager>.Instance.LoadScene(SceneFlowManager.Scene.FrontEnd);
		}
	}
	
	/// <summary>
	/// Like StageEndCallback, but it marks a return from a bonus stage.
	/// </summary>
	public void BonusStageEndCallback(object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.BonusStageEndResult result = resultObj as BridaFenInterface.BonusStageEndResult;
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			PlayerInfoScript.GetInstance().StateData.mReturningFromBonusStage = true;

			Time.timeScale = 1.0f;

			Singleton<SceneFlowManager>.Instance.LoadScene(SceneFlowManager.Scene.FrontEnd);
		}
	}
	
	/// <summary>
	/// Restart ends the stage with a Restart outcome and then goes through the same retry callbacks
	/// as the defeat screen.
	/// </summary>
	public void OnPauseRestartClicked()
	{
		mDontUnpause = true;
		BridaFenInterface.StageEndRequest reqObj = new BridaFenInterface.StageEndRequest();
		reqObj.PopulateFromGameState();
		reqObj.mOutcome = BridaFenInterface.StageOutcome.Restart;
		LoadIconController.Show();
		
		BridaFenInterface.CallStageEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageRetryCallback), reqObj);
	}
	
	/// <summary>
	/// Puts the HUD back to a fresh-battle state for a retry or a continue: result flags, ability
	/// state, turn markers, portrait arrows and dial segments.
	/// </summary>
	public void ResetHud()
	{
		mShowPlayerVictory = false;
		mShowEnemyVictory = false;
		mFirstTurnStarted = false;
		mFirstCharacterBeganTurn = false;
		mShowingFinalRound = false;
		mConfirmingAbilityForCharacter = null;
		mTargetingAbility = null;

		// Clears the frozen-time hold set by the quit and restart paths, so later unpauses work
		// again.
		mDontUnpause = false;
		// Marks the HUD as reset, so the next OnTurnStart does not rerun FirstTurnSetup and the
		// intro tutorials are not offered again.
		mResetting = true;

		// Stops the old turn character's portrait highlight before the reference is dropped.
		if (mCurrentTurnCharacter != null) 
		{
			mCurrentTurnCharacter.portraitObject.TurnActiveTween.enabled = false;
		}

		mCurrentTurnCharacter = null;
		mCurrentTurnCharacterAttachPoint = null;
		
		ClearPortraitPressedCharacter();
		
		ResetPortraitsTween.SendMessage("OnClick");
		
		ResetHudTween.SendClick();
		
		// Only group-0 tweens on each segment are rewound, undoing the dimming that
		// UpdateRoundCounter played.
		for (int i = 0; i < ROUND_SEGMENTS; ++i) {
			foreach (UITweener tween in RoundCounterSegments[i].GetComponents<UITweener>()) {
				if (tween.tweenGroup == 0) {
					tween.ResetToBeginning();
				}
			}
		}
		// Only quests show reward skulls; PvP and bonus matches keep them hidden.
		if( !PlayerInfoScript.GetInstance().InPvpMatch()&& !PlayerInfoScript.GetInstance().InBonusMatch())
		{
			// After any continue, skulls 1 and 2 are hidden and only skull 0 stays, matching
			// UpdateRoundCounter, which then skips those tiers.
			if ( Singleton<SeldeTor>.Instance.GetTotalContinuesUsed() > 0 )
			{
				RoundCounterSkulls[1].gameObject.SetActive(false);	
				RoundCounterSkulls[2].gameObject.SetActive(false);	
			}
			else {
				RoundCounterSkulls[1].gameObject.SetActive(true);	
				RoundCounterSkulls[2].gameObject.SetActive(true);	
			}
		}
		
		HideFinalRoundTween.SendClick();
	}
	
	/// <summary>
	/// Shows the attack, HP and defense of the pressed character next to its portrait, using the P1
	/// panel for player characters and the P2 panel for enemies.
	/// </summary>
	public void SetPortraitPressedCharacter(SeldeTorCharacter character)
	{
		PortraitPressArrow.gameObject.SetActive(true);
		
		// The press arrow's bounce is played and then reset to its start, like the turn arrow.
		TweenPosition arrowPosTween = PortraitPressArrow.GetComponentInChildren<TweenPosition>();
		arrowPosTween.PlayForward();
		arrowPosTween.ResetToBeginning();
		
		if (character.IsPlayerControlled()) 
		{
			P1PirateAtk.text = character.Attack.ToString();
			P1PirateHP.text = character.currentHP.ToString();
			P1PirateDef.text = character.Defense.ToString();
			P1PirateStatsGroup.position = character.portraitObject.transform.position;
			// The matching hide tweens are disabled before the show is clicked, so a hide still
			// running does not play over the new panel.
			HideP1PirateStats.DisableTweens();
			ShowP1PirateStats.SendClick();
		}
		else 
		{
			P2PirateAtk.text = character.Attack.ToString();
			P2PirateHP.text = character.currentHP.ToString();
			P2PirateDef.text = character.Defense.ToString();
			P2PirateStatsGroup.position = character.portraitObject.transform.position;
			HideP2PirateStats.DisableTweens();
			ShowP2PirateStats.SendClick();
		}
		mCurrentPortraitPressedCharacter = character;
		// Cached so UpdateTurnIndicator can place the press arrow each frame without looking it up
		// again.
		mCurrentPortraitPressedCharacterAttachPoint = character.transform.FindChild("BottomUIAttachPoint");
	}
	
	/// <summary>
	/// Hides the stats panel for the side the pressed character was on, then clears the selection
	/// and hides the arrow; it does nothing harmful when nothing is selected.
	/// </summary>
	public void ClearPortraitPressedCharacter()
	{
		if (mCurrentPortraitPressedCharacter != null) {
			if (mCurrentPortraitPressedCharacter.IsPlayerControlled()) {
				HideP1PirateStats.SendClick();
			}
			else {
				HideP2PirateStats.SendClick();	
			}
		}
		
		mCurrentPortraitPressedCharacter = null;	
		mCurrentPortraitPressedCharacterAttachPoint = null;
		PortraitPressArrow.gameObject.SetActive(false);
	}
	
	public void OnShootDragStart()
	{
	}
	
	public void ResetLootCounter()
	{
		mDisplayedLootCount = 0;
		LootCounter.text = mDisplayedLootCount.ToString();
	}
	
	/// <summary>
	/// Called by the battle with the current round: it unlocks input after a reload, plays
	/// skull-loss effects, turns the needle and dims the segment for that round.
	/// </summary>
	public void UpdateRoundCounter(int currentRound)
	{
		if ( mReloading == true )
		{
			UICamera.UnlockInput();
			mReloading = false;
		}
		// After a continue only tier 0 is still tracked; tiers 1 and 2 are skipped.
		bool continuesMade = Singleton<SeldeTor>.Instance.GetTotalContinuesUsed() > 0;
		QuestData quest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
		
		for ( int i = 0; i < 3; i++)
		{
			if ( i > 0 && continuesMade )
			{
				continue;
			}
			// A tier with mRoundsLeft = 7 is lost when currentRound reaches 11 - 7 = 4.
			int roundForSkullLoss = 11 - quest.RewardData(i).mRoundsLeft;
			if ( currentRound == roundForSkullLoss )
			{
				StarLostTween[i].SendClick();
			}
		}
		bool inBonusMatch = PlayerInfoScript.GetInstance().InBonusMatch();
		// Bonus matches start the needle five rounds further on; bonus round 2 is drawn like round
		// 7, giving 180 + 0.75 * 180 = 315 degrees.
		float currentCrazyRotation = inBonusMatch ? GetRotationAtRound(currentRound + 5) : GetRotationAtRound(currentRound);
		RoundCounterNeedle.localRotation = Quaternion.Euler(0,0,currentCrazyRotation);

		// Round 0 only places the needle; from round 1 on, one segment is dimmed per call.
		if (currentRound > 0) {

			RoundAdvanceTween.SendClick();
	
			// Segments are dimmed from the end: normal round 4 dims index 10 - 4 = 6, and bonus
			// round 2 dims index 10 - 7 = 3.
			Transform segmentToDim = inBonusMatch ? RoundCounterSegments[ROUND_SEGMENTS - (currentRound + 5)] : RoundCounterSegments[ROUND_SEGMENTS - currentRound];
			foreach (UITweener tween in segmentToDim.GetComponents<UITweener>()) {
				if (tween.tweenGroup == 0) {
					tween.ResetToBeginning();
					tween.PlayForward();
				}
			}
		}

		// In bonus matches every segment at or past the quest's round limit is set to full alpha.
		if (inBonusMatch)
		{
			for(int i = 0; i < ROUND_SEGMENTS; ++i)
			{
				var rounds = RoundCounterSegments[i];
				if (rounds != null && i >= quest.RoundLimit)
				{
					foreach (UISprite tween in rounds.GetComponents<UISprite>()) {
						tween.alpha = 1.0f;
					}							
				}
			}			
		}
	}
	
	/// <summary>
	/// Maps a round to the dial angle: 180 plus 180 times (0.05 + round / 10), so round 0 gives 189
	/// degrees and round 10 gives 369.
	/// </summary>
	private float GetRotationAtRound(int round)
	{
		// Float division keeps fractions: round 3 gives 0.35, not 0.05.
		float pct = (0.05f + round/10.0f); // hack based on the final art
		float degreesOfArc = 180.0f;
		float rotationOverStart = 180;
		return rotationOverStart + pct * degreesOfArc;
	}
	
	/// <summary>
	/// Raises the shown loot count by one per call; ResetLootCounter sets it back to zero.
	/// </summary>
	public void IncrementLootCounter()
	{
		mDisplayedLootCount += 1;
		LootCounter.text = mDisplayedLootCount.ToString();
		LootReceivedTween.SendClick ();
		
		// This whole segment is a total hack to get it out quick for mobile.
		if (TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle3)
		{
			// In the Battle3 tutorial the first loot froze time and locked input; input is
			// unlocked so the player can close the loot tutorial.
			if (Time.timeScale == 0)
			{
				UICamera.UnlockInput();
			}

			// The loot tutorial is shown only for the first loot of this HUD's lifetime.
			if (!mLootTutorialShown)
			{
				if (mShowPlayerVictory) 
				{
					UICamera.UnlockInput();
				}

				mLootTutorialShown = true;
				LootTutorialTween.SendClick();
			}
		}
	}
	
	/// <summary>
	/// Spawns a damage popup under SpawnedPrefabParent, placed at the character's top attach point.
	/// </summary>
	public void ShowPirateDamage(int amount, SeldeTorCharacter character)
	{
		Transform showDamageObj = SpawnedPrefabParent.InstantiateAsChild(ShowDamagePrefab);
		ShowDamagePopup controller = showDamageObj.GetComponent<ShowDamagePopup>();
		Transform attachPoint = character.transform.FindChild("TopUIAttachPoint");
		controller.Init(amount, attachPoint.position, character);
	}
	
	/// <summary>
	/// Opens the ability picker for the character and lays out one slot per ability, up to three,
	/// centering the slots that are used.
	/// </summary>
	public void ShowAbilityConfirmation(SeldeTorCharacter character) 
	{
		// Opening the picker closes the ability tutorial finger if it is showing.
		if (mShowingAbilityTutorial) 
		{
			HideAbilityTutorialTween.SendClick();
			mShowingAbilityTutorial = false;
		}
		
		mConfirmingAbilityForCharacter = character;
		AbilitySelectorTween.SendClick();

		// In bonus matches, abilities not marked BonusStageUsable are shown greyed out and their
		// buttons are disabled.
		bool inBonusMatch = PlayerInfoScript.GetInstance().InBonusMatch();

		for (int abilityID = 0; abilityID < 3; abilityID++) 
		{
			if (abilityID < character.mCurrentAbilities.Count) 
			{
				AbilitySelectorGroups[abilityID].SetActive(true);
				AbilityData curAbility = character.mCurrentAbilities[abilityID];
				// The gear piece is found by comparing the ability with the weapon's, then the
				// armor's, then the accessory's; an ability on none of them gets no gear image or
				// colors.
				GearData equippedWithAbility = null;
				if (curAbility == character.pirateData.Weapon.Ability) 
				{
					equippedWithAbility = character.pirateData.Weapon;
				}
				else if (curAbility == character.pirateData.Armor.Ability) 
				{
					equippedWithAbility = character.pirateData.Armor;
				}
				else if (curAbility == character.pirateData.Accessory.Ability) 
				{
					equippedWithAbility = character.pirateData.Accessory;
				}
				if (equippedWithAbility != null) 
				{
					// The texture path is built from the gear type and its UI texture name under
					// an "Icons_" folder.
					AbilityGearImages[abilityID].ReplaceTexture("Icons_" + equippedWithAbility.Type.ToString() + "/" + equippedWithAbility.UITexture);

					AbilityIcons[abilityID].spriteName = equippedWithAbility.Ability.IconSpriteName;
					Color greyOut;
					// Usable abilities keep white elements and a frame tinted with the ability's
					// base color; others are drawn at 0.25 grey.
					if (!inBonusMatch || equippedWithAbility.Ability.BonusStageUsable)
					{
						greyOut = new Color(1,1,1);
						AbilityIconsFrame[abilityID].color = AbilityIconsFrame[abilityID].color = 
							AbilityGearFrames[abilityID].color = Singleton<SeldeTor>.Instance.GetColorFromJson (equippedWithAbility.Ability.BasePropertyColor);
					}
					else
					{
						greyOut = new Color(0.25f,0.25f,0.25f);
						AbilityIconsFrame[abilityID].color = greyOut;
					}

					var uiButtonMessages = AbilitySelectorGroups[abilityID].GetComponents<UIButtonMessage>();
					if(uiButtonMessages != null)
					{
						foreach(var msg in uiButtonMessages)
						{
							// Each button message component is enabled only when the ability can
							// be used in this match.
							msg.enabled = !inBonusMatch || equippedWithAbility.Ability.BonusStageUsable;
						}
					}
					AbilityIcons[abilityID].color = greyOut;
					AbilityGearImages[abilityID].color = greyOut;
					AbilityNames[abilityID].color = greyOut;
					AbilityDescriptions[abilityID].color = greyOut;
				}
				AbilityNames[abilityID].text = character.mCurrentAbilities[abilityID].Name;
				string abilityValue = AbilityProcessor.Instance.GetAbilityValue(character.mCurrentAbilities[abilityID]);
				// The "<val>" placeholder in the description is replaced with the value from
				// AbilityProcessor.
				AbilityDescriptions[abilityID].text = character.mCurrentAbilities[abilityID].Description.Replace("<val>", abilityValue);
				
			}
			else {
				// Slots beyond the character's ability count are hidden.
				AbilitySelectorGroups[abilityID].SetActive(false);
			}
		}
		
		// The spacing between slots is read from the scene, rounded to an int.
		int distanceBetweenAbilitySelectors = (int)(AbilitySelectorGroups[1].transform.localPosition.x - AbilitySelectorGroups[0].transform.localPosition.x);
		// Integer math: with 200 units between slots, two abilities shift all slots by 100 and one
		// ability by 200.
		int offsetXFromMissingGear = (3 - character.mCurrentAbilities.Count) * distanceBetweenAbilitySelectors / 2;
		
		for (int i = 0; i < 3; ++i) {
			Vector3 pos = mOriginalAbilitySelectorPos[i];
			pos.x += offsetXFromMissingGear;
			AbilitySelectorGroups[i].transform.localPosition = pos;
		}
		
		// With fewer than three abilities the panel is one slot narrower and the close button
		// moves left by half a slot.
		if (character.mCurrentAbilities.Count < 3) {
			AbilitySelectorBG.width = mOriginalAbilitySelectorPanelWidth - distanceBetweenAbilitySelectors;
			Vector3 closeButtonPos = mOriginalAbilitySelectorCloseButtonPos;
			closeButtonPos.x -= distanceBetweenAbilitySelectors / 2;
			AbilityCloseButton.localPosition = closeButtonPos;
			
		}
		else {
			// Three abilities restore the full width and the close button position saved in Awake.
			AbilitySelectorBG.width = mOriginalAbilitySelectorPanelWidth;
			AbilityCloseButton.localPosition = mOriginalAbilitySelectorCloseButtonPos;
		}
	}
	
	/// <summary>
	/// Only the confirm state is cleared here; the picker's own visuals are not changed.
	/// </summary>
	public void HideAbilityConfirmation()
	{
		mConfirmingAbilityForCharacter = null;	
	}
	
	public void OnConfirmAbility1()
	{
		OnConfirmAbility(0);
	}
	public void OnConfirmAbility2()
	{
		OnConfirmAbility(1);
	}
	public void OnConfirmAbility3()
	{
		OnConfirmAbility(2);
	}
	
	/// <summary>
	/// Runs the picked ability: the camera pose is stored for the ability sequence, the ability is
	/// activated and counted, and then targeting starts or the picker state is cleared.
	/// </summary>
	private void OnConfirmAbility(int index)
	{
		// Assumes the picker is open, so mConfirmingAbilityForCharacter is set and index is below
		// its ability count.
		AbilityData curAbility = mConfirmingAbilityForCharacter.mCurrentAbilities[index];

		// In bonus matches an unusable ability does nothing when picked.
		if (!PlayerInfoScript.GetInstance().InBonusMatch() || curAbility.BonusStageUsable)
		{
			// The camera position and size are stored before activation, presumably so the
			// sequence can return the camera afterwards.
			APAbilitySequencer.GetInstance().originalPos = Singleton<SeldeTorCamera>.Instance.transform.position;
			APAbilitySequencer.GetInstance().originalOrtho = Singleton<SeldeTorCamera>.Instance.camera.orthographicSize;
	
			mConfirmingAbilityForCharacter.ActivateAbility(index);
			mConfirmingAbilityForCharacter.portraitObject.UpdateAbilityTurnCounter();
			Singleton<SeldeTor>.Instance.OnAbilityUsed(mConfirmingAbilityForCharacter.indexOnTeam);
	
			AbilityTarget targetType = curAbility.TargetType;
			// Only ally, enemy and point targets wait for a tap; any other target type ends
			// confirmation at once.
			if (targetType == AbilityTarget.TargetAlly || targetType == AbilityTarget.TargetEnemy || targetType == AbilityTarget.TargetPoint) {
				// Keeping the ability here makes Update move the reticles each frame until
				// HideAbilityTargeting clears it.
				mTargetingAbility = curAbility;
				
				mConfirmingAbilityForCharacter.portraitObject.AbilityTargetStartTween.SendClick();
				
				AbilityTargetTextTween.SendClick();
				if (targetType == AbilityTarget.TargetAlly) {
					// Reticles are shown only for living team slots, the same null check
					// UpdateAbilityTargetingReticles uses.
					for (int i = 0; i < 3; ++i) {
						if (Singleton<SeldeTor>.Instance.PlayerCharacters[i] != null) {
							FriendTargetingReticles[i].gameObject.SetActive(true);
						}
					}
					AbilityTargetAlliesTween.SendClick();
					AbilityTargetText.text = "Tap an ally";
					Singleton<SeldeTor>.Instance.ZoomOnPlayers();
				}
				else if (targetType == AbilityTarget.TargetEnemy) {
					// Enemy targeting is not offered in bonus matches; mTargetingAbility is
					// cleared so no reticles are moved.
					if (!PlayerInfoScript.GetInstance().InBonusMatch())
					{
						for (int i = 0; i < 3; ++i) {
							if (Singleton<SeldeTor>.Instance.EnemyCharacters[i] != null) {
								EnemyTargetingReticles[i].gameObject.SetActive(true);
							}
						}
						AbilityTargetEnemiesTween.SendClick();
						AbilityTargetText.text = "Tap an enemy";
						Singleton<SeldeTor>.Instance.ZoomOnEnemies();
					}
					else
					{
						mTargetingAbility = null;
					}
				}
				else if (targetType == AbilityTarget.TargetPoint) {
					// Point targets show no reticles, only the hint text and a camera zoom that
					// covers both sides.
					AbilityTargetText.text = "Tap anywhere";
					Singleton<SeldeTor>.Instance.ZoomOnAll();
				}
			}
			else {
				mConfirmingAbilityForCharacter = null;
			}
		}
	}
	
	public void OnCancelAbility()
	{
		mConfirmingAbilityForCharacter = null;
	}
	
	/// <summary>
	/// Moves each shown reticle over its character every frame; point targets have no reticles to
	/// move.
	/// </summary>
	private void UpdateAbilityTargetingReticles()
	{
		if (mTargetingAbility.TargetType == AbilityTarget.TargetAlly) {
			for (int i = 0; i < 3; ++i) {
				if (Singleton<SeldeTor>.Instance.PlayerCharacters[i] != null) {
					Vector2 screenPos = Camera.main.WorldToScreenPoint(Singleton<SeldeTor>.Instance.PlayerCharacters[i].transform.position);
					FriendTargetingReticles[i].position = BattleUICamera.ScreenToWorldPoint(screenPos);
				}
			}
		}
		else if (mTargetingAbility.TargetType == AbilityTarget.TargetEnemy) {
			for (int i = 0; i < 3; ++i) {
				if (Singleton<SeldeTor>.Instance.EnemyCharacters[i] != null) {
					Vector2 screenPos = Camera.main.WorldToScreenPoint(Singleton<SeldeTor>.Instance.EnemyCharacters[i].transform.position);
					EnemyTargetingReticles[i].position = BattleUICamera.ScreenToWorldPoint(screenPos);
				}
			}
		}
	}
	
	/// <summary>
	/// Ends targeting: stops the portrait's target animation, hides the reticles for the target
	/// type and the hint text, and clears both ability fields.
	/// </summary>
	public void HideAbilityTargeting()
	{	
		// Requires both the confirming character and mTargetingAbility to be set, as
		// OnConfirmAbility leaves them for targeted abilities.
		mConfirmingAbilityForCharacter.portraitObject.AbilityTargetStopTween.SendClick();

		AbilityTarget targetType = mTargetingAbility.TargetType;
		if (targetType == AbilityTarget.TargetAlly) {
			AbilityTargetAlliesHideTween.SendClick();
		}
		else if (targetType == AbilityTarget.TargetEnemy) {
			AbilityTargetEnemiesHideTween.SendClick();
		}
		AbilityTargetTextHideTween.SendClick();
		mConfirmingAbilityForCharacter = null;
		mTargetingAbility = null;
	}
	
	public void StartAbilityActivationEffect(AbilityData ability)
	{
	}
	
	public void OnAbilityActiveTweenFinished()
	{
		
	}
	
	/// <summary>
	/// Spawns a loot icon at the destroyed object's screen position and sends it flying to the loot
	/// counter.
	/// </summary>
	public void SpawnFlyingLoot(SeldeTorDestructible source)
	{
		// The first loot in the Battle3 tutorial freezes time and locks input until the loot
		// tutorial is shown and closed.
		bool shouldSlowTime = !mLootTutorialShown 
												&& TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle3;
		
		if (shouldSlowTime)
		{
			Time.timeScale = 0;
			UICamera.LockInput();
		}
		
		Transform options = SpawnedPrefabParent.InstantiateAsChild(FlyingLootPrefab);
		FlyingLoot controller = options.GetComponent<FlyingLoot>();
		
		Vector2 screenPos = Camera.main.WorldToScreenPoint(source.transform.position);
		// The freeze flag is passed on so the flying loot knows time is stopped.
		controller.Init(BattleUICamera.ScreenToWorldPoint(screenPos), FlyingLootTarget.position, shouldSlowTime);
	}
	
	public void OnYouWinTweenFinished() 
	{
		Singleton<StageResultController>.Instance.WinTweenFinished();
	}
	
	/// <summary>
	/// A PvP loss or draw goes straight to the quit and tip flow; other battles first offer a paid
	/// continue.
	/// </summary>
	public void OnYouLoseOrDrawTweenFinished() 
	{
		if (PlayerInfoScript.GetInstance().InPvpMatch()) 
		{
			UICamera.UnlockInput();
			OnButtonQuitClicked();
		}
		else 
		{
			OnContinuePopupShown();
		}
	}
	
	/// <summary>
	/// Plays the draw result at once and closes any open pause menu with time restored.
	/// </summary>
	public void OnBattleDraw()
	{
		DrawTween.SendClick();
		UICamera.LockInput();
		
		if (mShowingPause) 
		{
			Time.timeScale = 1.0f;
			
			if (PlayerInfoScript.GetInstance().InPvpMatch()) 
			{
				HidePvpPauseTween.SendClick();
			}
			else {
				HidePauseTween.SendClick();
			}
			mShowingPause = false;
		}
	}
	
	/// <summary>
	/// The continue offer needs the store list, so it is fetched before the popup is shown.
	/// </summary>
	public void OnContinuePopupShown()
	{
		LoadIconController.Show();
		BridaFenInterface.FetchStoreListRequest reqObj = new BridaFenInterface.FetchStoreListRequest();
		BridaFenInterface.CallFetchStoreList(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StoreListResultCallback), reqObj);
	}
	
	private void StoreListResultCallback(object objResult)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.FetchStoreListResult result = objResult as BridaFenInterface.FetchStoreListResult;
		// On success the popup shows the coin balance and the continue price and unlocks input; on
		// failure the quest-failed panel is shown if one is wired.
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			ShowContinueTween.SendClick();
			ContinueCoins.text = PlayerInfoScript.GetInstance().SaveData.PremiumCoins.ToString();
			
			BridaFenInterface.StoreOffer offer = BridaFenInterface.GetContinueCostEntry();
			ContinueCoinsButtonLabel.text = offer.mCost.ToString();
			
			UICamera.UnlockInput();
		}
		else 
		{
			if (QuestFailedTween != null)
			{
				QuestFailedTween.SendClick();
			}
		}
	}
	
	/// <summary>
	/// Asks the player to confirm buying a continue at the store's current price; ConfirmContinue
	/// runs only if they accept.
	/// </summary>
	public void OnContinueCoinsClicked()
	{
		BridaFenInterface.StoreOffer offer = BridaFenInterface.GetContinueCostEntry();
		Singleton<SimplePopupController>.Instance.ShowPurchasePrompt("continue", offer.mCost, ConfirmContinue);
	}
	
	private void ConfirmContinue()
	{
		LoadIconController.Show();
		BridaFenInterface.ContinueRequest reqObj = new BridaFenInterface.ContinueRequest();
		// The continue is paid with premium coins.
		reqObj.mUseCoins = true;
		BridaFenInterface.CallContinue(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(ContinueCallback), reqObj);
	}

	private void ContinueCallback(object obj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();

		BridaFenInterface.TransactionResult result = obj as BridaFenInterface.TransactionResult;
		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			HideContinueTween.SendClick();
			// The battle is continued before the HUD is reset, so the new state is in place when
			// turns start again.
			Singleton<SeldeTor>.Instance.ContinueBattle();
			ResetHud();
		}
	}
		
	public void ShowBank()
	{
		Singleton<BankScreenController>.Instance.Show();
	}
	
	/// <summary>
	/// True when the player's character is past the Ready state or is dragging to aim; always false
	/// when no player character has the turn.
	/// </summary>
	public bool IsPlayerCurrentlyShooting()
	{
		if (mCurrentTurnCharacter == null) {
			return false;
		}
		else if (!mCurrentTurnCharacter.IsPlayerControlled()) {
			return false;
		}
		else if (mCurrentTurnCharacter.GetState() != SeldeTorCharacter.CharacterState.Ready) {
			// Any state other than Ready counts as shooting, for example while a shot is in
			// flight.
			return true;
		}
		// Player-controlled turn characters are cast to the player subclass to read the drag
		// state.
		SeldeTorCharacter_Player player = (SeldeTorCharacter_Player)mCurrentTurnCharacter;
		return player.CurrentlyDragging();
	}

	/// <summary>
	/// Drops the loading screen's texture reference before unloading unused assets, so the texture
	/// can be freed.
	/// </summary>
	public void DumpLoadingScreen() 
	{
		loadingScreen.mainTexture = null;
		// call to force UnityEngine.Resources.UnloadUnusedAssets()
		UnityEngine.Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Opens the weapon tutorial on request, but only for a living player character that is not
	/// aiming or choosing an ability, and not in bonus matches.
	/// </summary>
	public void OnHelpButtonPressed()
	{
		if (mCurrentTurnCharacter == null) {
			return;	
		}
		else if (mCurrentTurnCharacter.IsDestroyed()) {
			return;
		}
		else if (!mCurrentTurnCharacter.IsPlayerControlled()) {
			return;
		}
		else if (IsPlayerCurrentlyShooting()) {
			return;
		}
		else if (ConfirmingAbility()) {
			return;
		}
		else if (PlayerInfoScript.GetInstance().InBonusMatch())
		{
			return;
		}
		
		WeaponTutorialTween.SendClick();
		
		if (!PlayerInfoScript.GetInstance().InBonusMatch())
		{
			Singleton<APWeaponInstructionController>.Instance.TriggerWeaponInstruction(mCurrentTurnCharacter, false);
		}
		
		// Setting this hides the firing hint until OnWeaponTutorialFinished clears it.
		mShowingWeaponTutorial = true;
	}
	
	public void OnQuestFailPopupShown()
	{
		UICamera.UnlockInput();
	}
	
	/// <summary>
	/// Reports the help analytics and resumes the tutorial chain, which then reaches the final
	/// branch and starts the turn.
	/// </summary>
	public void OnWeaponHelpTutorialTweenFinished ()
	{
		TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.WeaponTutorialHelp);
		
		CheckTutorialState();
	}

	public void ShowPauseEditDeckConfirmation()
	{	
		Singleton<SimplePopupController>.Instance.ShowPrompt("Edit Crew", "Are you sure you want to leave the battle and edit your crew?", OnPauseEditDeckClicked, null,  SimplePopupController.PopupPriority.Normal, false);
	}
	
	/// <summary>
	/// Leaves the battle with a Quit outcome and flags the front end to open crew editing once
	/// StageEndCallback loads it.
	/// </summary>
	private void OnPauseEditDeckClicked()
	{
		PlayerInfoScript.GetInstance().StateData.mReturningToEditDeck = true;
		// Keeps time frozen when the pause menu closes, as with the quit path.
		mDontUnpause = true;
		BridaFenInterface.StageEndRequest reqObj = new BridaFenInterface.StageEndRequest();
		reqObj.PopulateFromGameState();
		reqObj.mOutcome = BridaFenInterface.StageOutcome.Quit;
		LoadIconController.Show();
		
		BridaFenInterface.CallStageEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageEndCallback), reqObj);
	}
	
	/// <summary>
	/// Same as the defeat OK path for normal stages, but it flags the front end to open crew
	/// editing.
	/// </summary>
	public void OnDefeatEditDeckClicked()
	{
		PlayerInfoScript.GetInstance().StateData.mReturningToEditDeck = true;
		BridaFenInterface.StageEndRequest stageEndObj = new BridaFenInterface.StageEndRequest();
		stageEndObj.PopulateFromGameState();
		
		if ( Singleton<SeldeTor>.Instance.GetGameOverCause() == SeldeTor.GameOverCause.PlayerCrewDied )
		{
			stageEndObj.mOutcome = BridaFenInterface.StageOutcome.PlayerCrewDied;
		}
		else {
			stageEndObj.mOutcome = BridaFenInterface.StageOutcome.OutOfTurns;
		}
		LoadIconController.Show();	
		
		BridaFenInterface.CallStageEnd(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(StageEndCallback), stageEndObj);
	}
	
	/// <summary>
	/// Reports the first drag with a freshly taught weapon; anchors and other groups report nothing
	/// here.
	/// </summary>
	public void IsFirstTimeWithWeaponAnalytics ()
	{
		if (mFirstTurnUsingCurrentWeapon) 
		{
			if (mCurrentTurnCharacter.pirateData.Weapon.Group == "Bow")
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.BowDrag);
			}
			else if (mCurrentTurnCharacter.pirateData.Weapon.Group == "Cannon")
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.CannonDrag);
			}
			else if (mCurrentTurnCharacter.pirateData.Weapon.Group == "Barrel")
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.BarrelDrag);
			}
		}
	}

	/// <summary>
	/// Shows or hides every child of each turn indicator except those named "TurnsReady_FX", which
	/// are left as they are.
	/// </summary>
	public void ToggleTurnIndicators(bool active = true)
	{
		foreach(GameObject obj in TurnIndicators)
		{
			int kids=obj.transform.childCount;
			for (int i=0; i<kids; ++i) {
				Transform sprite = obj.transform.GetChild(i);
				if (sprite != null && sprite.name != "TurnsReady_FX")
				{
					sprite.gameObject.SetActive(active);
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the singleton's static instance only if it still points to this object, so a newer
	/// instance is not removed.
	/// </summary>
	void OnDestroy() 
	{
		if (m_Instance == this) 
		{
			m_Instance = null;
		}
	}
}
