using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The stages as a player runs them from the quest map: a stage's preparation screen, the battle scene and its
/// turns, the results and the way back. The aim-and-launch drag goes to the pirate's touch control as the host sends
/// it, and the shots fly and hit; the bonus stage's crates are broken through the game's own damage queue.
/// </summary>
[Collection("Jobs")]
public class JobsBattleTests
{
	readonly GameSession mGame;

	public JobsBattleTests(GameSession game) { mGame = game; }

	static PlayerInfoScript Player { get { return PlayerInfoScript.GetInstance(); } }

	static PlayerData Data { get { return Player.SaveData; } }

	static T[] Live<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
	}

	/// <summary>Taps the handler on that map node, found among the live nodes as the host counts them.</summary>
	void TapNode(QuestMapNode node, string handler)
	{
		mGame.Tap("QuestMapNode", handler, Array.IndexOf(Live<QuestMapNode>(), node));
	}

	/// <summary>Taps a map arrow, found among the live buttons as the host counts them, and lets the world change end.</summary>
	void TapArrow(UISprite arrow)
	{
		mGame.Tap("UIButtonMessage", "OnClick", Array.IndexOf(Live<UIButtonMessage>(), arrow.GetComponent<UIButtonMessage>()));
		mGame.Frames(1);
	}

	/// <summary>The first stage's node, then Play: the battle scene is loaded and its turns begin.</summary>
	QuestData StartStage()
	{
		QuestMapNode node = QuestMapController.Instance.MapNodes[0][0];
		TapNode(node, "OnNodeClicked");
		mGame.Tap("QuestMapController", "OnPlayClicked");
		mGame.RunUntil(() => SeldeTor.Instance != null && SeldeTor.Instance.GetGameState() == SeldeTor.GameState.Ready);
		return node.GetQuestData();
	}

	/// <summary>Waits for a player's turn; a weapon used for the first time shows its demo once, which the player
	/// then closes.</summary>
	SeldeTorCharacter_Player PlayerTurn()
	{
		BattleHudController hud = BattleHudController.Instance;
		mGame.RunUntil(() => hud.GetCurrentTurnCharacter() is SeldeTorCharacter_Player player
			&& player.GetState() == SeldeTorCharacter.CharacterState.Ready, 60f);
		if (APWeaponInstructionController.Instance.mCurrentPirate != null)
		{
			mGame.RunUntil(() => !UICamera.IsInputLocked());
			mGame.Tap("BattleHudController", "RemoveWeaponHelper");
			mGame.Tap("BattleHudController", "OnWeaponTutorialFinished");
		}
		return (SeldeTorCharacter_Player)hud.GetCurrentTurnCharacter();
	}

	/// <summary>A typed drag on the touch control of the pirate whose turn it is, pulled by that many pixels.</summary>
	static void Drag(int dx, int dy)
	{
		Program.Drag(new[] { "drag", "SeldeTorCharacterTouchControl", "0", dx.ToString(), dy.ToString() });
	}

	/// <summary>The aimed pull: full strength, 47 degrees up to the right, on which each pirate's shot lands on an
	/// enemy whatever the wind.</summary>
	static void Fire()
	{
		Drag(-477, -512);
	}

	/// <summary>Plays the player's turns with the pull until the battle is over, the enemy's by their AI. The scene's
	/// debug switch for one-hit kills is on, so that a hit fells its target.</summary>
	void FightToTheEnd(Action pull)
	{
		SeldeTor battle = SeldeTor.Instance;
		DebugFlagsScript.GetInstance()._Battle_OneHitKills = true;
		while (battle.GetGameState() == SeldeTor.GameState.Ready)
		{
			mGame.RunUntil(() => battle.GetGameState() != SeldeTor.GameState.Ready || BattleHudController.Instance.GetCurrentTurnCharacter()
				is SeldeTorCharacter_Player player && player.GetState() == SeldeTorCharacter.CharacterState.Ready, 60f);
			if (battle.GetGameState() == SeldeTor.GameState.Ready)
			{
				PlayerTurn();
				pull();
			}
		}
	}

	/// <summary>Deals each target its remaining health through the battle's damage queue, as a hit by the pirate.</summary>
	static void Hit(SeldeTorDestructible[] targets, SeldeTorCharacter_Player by)
	{
		foreach (SeldeTorDestructible target in targets.Where(t => t != null && t.currentHP > 0))
			SeldeTor.Instance.QueueDamage(target, target.currentHP, by.weapon, by.gameObject);
	}

	/// <summary>Taps through the results (the screen to hurry the count, the button to open the crates) until the
	/// Continue button comes up.</summary>
	void OpenTheCrates(StageResultController results)
	{
		mGame.RunUntil(() =>
		{
			mGame.Tap("StageResultController", "OnScreenTap");
			mGame.Tap("StageResultController", "OnOpenCratesClicked");
			return results.ContinueButtons[0].activeSelf;
		});
		Assert.All(results.mCrateObjects, crate => Assert.True(crate.LootAmount.gameObject.activeSelf));
	}

	/// <summary>The front end is shown again, and a Facebook session's friend list has been fetched for it.</summary>
	void BackOnTheMap()
	{
		mGame.RunUntil(() => Application.loadedLevelName == Scenes.FrontEnd && QuestMapController.Instance != null
			&& QuestMapController.Instance.MapNodes != null && !HomeScreenController.Instance.LoadScreen.activeSelf);
		mGame.Frames(5);
		mGame.RunUntil(() => !LoadIconController.IsShowing());
	}

	/// <summary>A stage's node opens its preparation with the stage's name, objective, star rewards and enemy crew;
	/// the forward arrow shows the next world's name under the lock, where a node opens nothing, and the back arrow
	/// brings the previous world back; each world shows only the arrows that lead somewhere.</summary>
	[Fact]
	public void TheMapOpensAStagesPreparationAndStepsBetweenWorlds()
	{
		QuestMapController map = QuestMapController.Instance;
		QuestData stage = map.MapNodes[0][0].GetQuestData();
		Assert.False(Player.IsWorldUnlocked(2));

		TapNode(map.MapNodes[0][0], "OnNodeClicked");
		Assert.Equal((stage.Name, stage.ObjectiveText), (map.PrepHeader.text, map.PrepObjective.text));
		Assert.Equal(Enumerable.Range(0, 3).Select(i => "x " + stage.RewardData(i).mReward.mAmount), map.RewardCounts.Select(label => label.text));
		Assert.Equal(stage.EnemyCrew.Crew.Cast<Pirate>(), map.PrepEnemyPiratesItems.Select(item => item.mPirate));

		TapArrow(map.MapRightArrow);
		Assert.Equal(("World 2", WorldDataManager.Instance.GetDataByIndex(1).Name), (map.MapWorldNumber.text, map.MapTitle.text));
		Assert.True(map.CurrentLockOverlay.gameObject.activeSelf);
		Assert.Equal((true, false), (map.MapLeftArrow.gameObject.activeSelf, map.MapRightArrow.gameObject.activeSelf));
		map.PrepHeader.text = string.Empty;
		TapNode(map.MapNodes[1][0], "OnNodeClicked");
		Assert.Equal(string.Empty, map.PrepHeader.text);

		TapArrow(map.MapLeftArrow);
		Assert.Equal(("World 1", 0), (map.MapWorldNumber.text, Data.ViewingWorldIndex));
		Assert.False(map.CurrentLockOverlay.gameObject.activeSelf);
		Assert.Equal((false, true), (map.MapLeftArrow.gameObject.activeSelf, map.MapRightArrow.gameObject.activeSelf));
	}

	/// <summary>The stage starts on the server, its battle scene spawns both crews and the load time goes to
	/// analytics; a drag too short to fire leaves the pirate aiming, a long one fires, its shot hits an enemy and the
	/// turn passes to the enemy, whose AI fires back. From the pause menu a restart begins the stage afresh and quitting ends it on the server and
	/// goes back to the map.</summary>
	[Fact]
	public void ADragFiresTheTurnsPassAndThePauseMenuRestartsAndQuits()
	{
		int stars = Player.GetQuestStars(1);
		int reported = Mobage.Analytics.ReportedEvents.Count;
		StartStage();
		SeldeTor battle = SeldeTor.Instance;
		Assert.Equal(3, battle.EnemyCharacters.Count(enemy => enemy != null));
		SeldeTorCharacter_Player player = PlayerTurn();
		Assert.Contains(Mobage.Analytics.ReportedEvents.Skip(reported), e => e.name == "TASKID_STAGE_LOAD");

		Drag(-60, -50);
		Assert.Equal(SeldeTorCharacter.CharacterState.Ready, player.GetState());
		Fire();
		Assert.Equal(SeldeTorCharacter.CharacterState.Launched, player.GetState());
		mGame.RunUntil(() => BattleHudController.Instance.GetCurrentTurnCharacter() is SeldeTorCharacter_Enemy);
		Assert.Contains(battle.EnemyCharacters, hit => hit.currentHP == hit.maxHP - (player.Attack - hit.pirateData.Defense));
		SeldeTorCharacter enemy = BattleHudController.Instance.GetCurrentTurnCharacter();
		mGame.RunUntil(() => enemy.GetState() == SeldeTorCharacter.CharacterState.Launched);
		PlayerTurn();

		mGame.Tap("BattleHudController", "OnPause");
		Assert.Equal(0f, Time.timeScale);
		mGame.Tap("BattleHudController", "OnPauseRestartClicked");
		mGame.RunUntil(() => battle.GetGameState() == SeldeTor.GameState.Ready && battle.PlayerCharacters[0] != player);
		Assert.Equal((1f, 0), (Time.timeScale, battle.GetTotalRoundsTaken()));

		PlayerTurn();
		mGame.Tap("BattleHudController", "OnPause");
		mGame.Tap("BattleHudController", "ShowPauseQuitConfirmation");
		mGame.Tap("SimplePopupController", "OnOkClicked");
		BackOnTheMap();
		Assert.Equal((stars, 1f), (Player.GetQuestStars(1), Time.timeScale));
	}

	/// <summary>Shots pulled out to sea miss, and the enemy's fell the crew; the continue offer shows the gold held
	/// and the price; the continue is paid through the platform's bank, which is unpaid, so it is refused and the defeat
	/// stands; OK ends the stage.</summary>
	[Fact]
	public void WithoutGoldTheContinueIsRefusedAndTheDefeatEndsTheStage()
	{
		int gold = Data.PremiumCoins;
		StartStage();
		SeldeTor battle = SeldeTor.Instance;
		BattleHudController hud = BattleHudController.Instance;
		FightToTheEnd(() => Drag(300, -300));
		mGame.RunUntil(() => hud.ContinueCoinsButtonLabel.text != string.Empty);
		Assert.Equal(SeldeTor.GameState.EnemyVictory, battle.GetGameState());
		int price = BridaFenInterface.GetContinueCostEntry().mCost;
		Assert.Equal((gold.ToString(), price.ToString()), (hud.ContinueCoins.text, hud.ContinueCoinsButtonLabel.text));

		mGame.Tap("BattleHudController", "OnContinueCoinsClicked");
		Assert.Equal("Do you want to continue for " + price + " Gold Coins?", SimplePopupController.Instance.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		mGame.RunUntil(() => !UICamera.IsInputLocked());
		Assert.Equal((SeldeTor.GameState.EnemyVictory, 0, gold), (battle.GetGameState(), battle.GetTotalContinuesUsed(), Data.PremiumCoins));

		mGame.Tap("BattleHudController", "OnDefeatOKClicked");
		BackOnTheMap();
	}

	/// <summary>Beating the enemy crew with aimed shots ends the stage on the server; the results count the coins and XP into the
	/// player, grant the stage's star and open the loot crates. Retry starts the stage again; the next win's Continue
	/// goes back to the map, which shows the player's coins.</summary>
	[Fact]
	public void AWinShowsTheResultsGrantsTheRewardsAndGoesBackToTheMap()
	{
		(int coins, int xp) = (Data.Coins, Data.XP);
		QuestData stage = StartStage();
		SeldeTor battle = SeldeTor.Instance;
		StageResultController results = StageResultController.Instance;
		FightToTheEnd(Fire);
		mGame.RunUntil(() => results.StageResultsName.text == stage.Name);
		OpenTheCrates(results);
		Assert.True(Data.Coins > coins && Data.XP > xp);
		Assert.Equal(Data.Coins.ToString(), results.TotalCoinsLabel.text);
		Assert.True(Player.GetQuestStars(stage.QuestIndex) >= 1 && Data.TopCompletedQuestIndex >= stage.QuestIndex);

		mGame.Tap("StageResultController", "OnRetryClicked");
		mGame.RunUntil(() => battle.GetGameState() == SeldeTor.GameState.Ready && battle.EnemyCharacters.All(enemy => enemy != null && enemy.currentHP > 0));
		coins = Data.Coins;
		results.ContinueButtons[0].SetActive(false);
		FightToTheEnd(Fire);
		OpenTheCrates(results);
		mGame.Tap("StageResultController", "OnContinueClicked");
		BackOnTheMap();
		Assert.True(Data.Coins > coins);
		Assert.Equal(Data.Coins.ToString(), QuestMapController.Instance.PlayerStandardCoins.text);
	}

	/// <summary>With the account linked to Facebook (through the game's own upgrade when it is not), the golden
	/// ship's node opens its preparation with the drawn crate spots; the bonus battle puts the crates there. Two broken
	/// and the shots after them pulled out to sea, the stage's rounds run out and it ends on the server, and the results' invite asks a friend who plays for help. A
	/// friend's request for help, from the activity feed, starts the friend's golden ship with the crates left on it.</summary>
	[Fact]
	public void TheBonusStageEndsWithCratesLeftAndAFriendIsAskedForHelp()
	{
		if (BridaFenManager.GetInstance().GetLoginType() != BridaFenManager.LoginType.LOGIN_FACEBOOK)
		{
			mGame.Tap("FriendListController", "OnClickFacebookUpgrade");
			BackOnTheMap();
		}
		Assert.Equal(BridaFenManager.LoginType.LOGIN_FACEBOOK, BridaFenManager.GetInstance().GetLoginType());
		QuestMapController map = QuestMapController.Instance;
		mGame.RunUntil(() => map.MapNodes[0].Any(node => node.BonusContents.gameObject.activeSelf));
		TapNode(map.MapNodes[0].First(node => node.BonusContents.gameObject.activeSelf), "OnBonusNodePressed");
		QuestData stage = map.GetBonusClickedNodeQuest();
		string[] spots = Player.StateData.mBonusSpawns;
		Assert.Equal(stage.Name, map.PrepHeader.text);
		Assert.Equal(spots.OrderBy(spot => spot), map.PrepScreenBonusCrates.Where(crate => crate.activeSelf).Select(crate => crate.name));

		mGame.Tap("QuestMapController", "OnBonusPlayClicked");
		mGame.RunUntil(() => SeldeTor.Instance != null && SeldeTor.Instance.GetGameState() == SeldeTor.GameState.Ready);
		SeldeTor battle = SeldeTor.Instance;
		Assert.True(Player.InBonusMatch());
		Assert.Equal(spots.OrderBy(spot => spot), battle.GetBonusCratesRemaining().OrderBy(spot => spot));
		SeldeTorCharacter_Player player = PlayerTurn();
		Hit(battle.GetBonusCrateObjects().Take(2).ToArray(), player);
		mGame.Frames(2);
		Assert.Equal(3, battle.GetBonusCratesRemaining().Length);
		FightToTheEnd(() => Drag(300, -300));
		Assert.Equal((SeldeTor.GameOverCause.OutOfRounds, stage.RoundLimit), (battle.GetGameOverCause(), battle.GetTotalRoundsTaken()));
		Assert.Equal(3, battle.GetBonusCratesRemaining().Length);
		StageResultController results = StageResultController.Instance;
		mGame.RunUntil(() => results.StageResultsName.text == "Bonus Stage");

		mGame.Tap("StageResultController", "OnInviteFriendsClicked");
		mGame.RunUntil(() => Live<FriendBonusInviteItem>().Length > 0);
		FriendBonusInviteItem friend = Live<FriendBonusInviteItem>()[0];
		Assert.True(friend.InviteButton.activeSelf);
		mGame.Tap("FriendBonusInviteItem", "OnClickInvite");
		mGame.RunUntil(() => friend.InvitedLabel.activeSelf);
		Assert.Equal("1/5 request sent", BonusFriendController.Instance.FriendInviteCountLabel.text);

		mGame.Tap("StageResultController", "OnForceContinue");
		mGame.Tap("StageResultController", "ExitBattle");
		BackOnTheMap();

		mGame.Tap("QuestMapController", "OnFriendsButtonClicked");
		mGame.RunUntil(() => Live<FriendActivityItem>().Any(item => item.Action.text.Contains("Needs help")) && !LoadIconController.IsShowing());
		FriendActivityItem help = Live<FriendActivityItem>().First(item => item.Action.text.Contains("Needs help"));
		mGame.Tap("FriendActivityItem", "ContinueBonusStage", Array.IndexOf(Live<FriendActivityItem>(), help));
		mGame.Tap("QuestMapController", "OnBonusPlayClicked");
		mGame.RunUntil(() => SeldeTor.Instance != null && SeldeTor.Instance.GetGameState() == SeldeTor.GameState.Ready);
		string[] left = Player.StateData.mBonusPayload.bonusCratesRemaining;
		Assert.NotEmpty(left);
		Assert.Equal(left.OrderBy(spot => spot), SeldeTor.Instance.GetBonusCratesRemaining().OrderBy(spot => spot));
		mGame.Tap("BattleHudController", "ShowPauseQuitConfirmation");
		mGame.Tap("SimplePopupController", "OnOkClicked");
		BackOnTheMap();
	}
}
