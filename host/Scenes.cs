using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the scene files would hold: each level the game loads, with the game's root components in it, and the game
/// server stand-in the client is pointed at.
/// </summary>
public static class Scenes
{
	public static string FrontEnd;

	/// <summary>Fills the engine's scene table under the names SceneFlowManager gives its scenes.</summary>
	public static void Fill()
	{
		string[] names = SceneNames();
		FrontEnd = names[(int)SceneFlowManager.Scene.FrontEnd];
		EngineLoop.Scenes[FrontEnd] = new Type[] {
			typeof(SceneFlowManager), typeof(HomeScreenController), typeof(SimplePopupController),
			typeof(InfoPopupController), typeof(LoadIconController), typeof(AndroidBackDetection), typeof(BusyIcon),
			typeof(SLOTGame), typeof(DebugFlagsScript), typeof(SLOTMusic), typeof(QuestMapController), typeof(APMapPath),
			typeof(APWeaponInstructionController), typeof(GachaScreenController), typeof(GachaOpenSequencer),
			typeof(AddGearController), typeof(CrewQuartersController), typeof(CrewDetailsController), typeof(CrewModelManager),
			typeof(EditDeckController), typeof(StoreScreenController), typeof(BankScreenController),
			typeof(FriendListController), typeof(DuelScreenController), typeof(LeaderboardsController), typeof(TutorialController) };
		EngineLoop.Scenes[names[(int)SceneFlowManager.Scene.Battle]] = new Type[] {
			typeof(SeldeTor), typeof(SeldeTorCamera), typeof(BattleHudController), typeof(StageResultController),
			typeof(APAbilitySequencer), typeof(BonusFriendController), typeof(AddGearController), typeof(GachaOpenSequencer),
			typeof(SimplePopupController), typeof(SLOTGame), typeof(SLOTMusic), typeof(DebugFlagsScript),
			typeof(APWeaponInstructionController), typeof(SeldeTorWater) };
		EngineLoop.Scenes[names[(int)SceneFlowManager.Scene.StageScene]] = new Type[] { typeof(LoadingScreenScript) };
		EngineLoop.SceneBuilt = Wire;
		// The project's 2D layer rules: a side's shots and blasts pass through its own crew and each other.
		foreach (string[] side in new[] { new[] { "Player", "PlayerProjectile", "PlayerExplosion" },
			new[] { "Enemy", "EnemyProjectile", "EnemyExplosion" }, new[] { "TutorialPlayer", "TutorialProjectile" } })
			foreach (string a in side)
				foreach (string b in side)
					Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(a), LayerMask.NameToLayer(b));
	}

	/// <summary>How far each ship's deck stands from the middle of the battle scene, and its crew spots from each other.</summary>
	const float DeckOffset = 2.5f, CrewSpacing = 1.5f, CrewStep = 1f;

	/// <summary>The stage numbers on each world's map, as the front end's scene lays them out.</summary>
	static readonly int[][] MapNodes = { new int[] { 1, 2, 3, 4, 5, 6 }, new int[] { 7, 8, 9 } };

	/// <summary>What the scene files hold beyond plain placeholders: the prefabs the screens copy and the map's nodes.</summary>
	static void Wire(string scene, Component[] roots)
	{
		foreach (Component root in roots)
		{
			if (root is QuestMapController map)
			{
				QuestMapNode node = EngineLoop.Prefab(typeof(QuestMapNode), "QuestMapNode").GetComponent<QuestMapNode>();
				// A node's friend portrait and its locked mark are hidden until a friend is placed on it.
				node.FriendPortrait.transform.parent = node.FriendPortraitObject.transform;
				node.FriendPortraitObject.SetActive(false);
				node.LockedFriendNodeObject.SetActive(false);
				map.NodePrefab = node.transform;
				map.earnedStarFxPrefab = EngineLoop.Prefab(typeof(AudioSource), "EarnedStarFX");
				map.PrepScreenBonusCrates = BonusCrates(map.transform);
				map.PrePrepScreenBonusCrates = BonusCrates(map.transform);
				map.ShowLoadScreenTween.onFinished.Add(new EventDelegate(map, "LoadScreenTweenFinished"));
				foreach (Transform tween in new[] { map.ShowMapTween, map.PreparationShowTween, map.HideMainMenuTween, map.NextWorldTween,
					map.ResetWorldLockTween, map.UnlockWorldTween, map.PrepIconSwapTween, map.BonusPrePreparationShowTween.transform,
					map.BonusPrePreparationHideTween.transform })
					tween.gameObject.AddComponent<UIPlayTween>();
				// The world change's tween ends with the map arriving at the world and setting its arrows. The arrows are
				// its buttons: each plays it and sends the map its handler, as the unlock's world change does.
				Finished(map.NextWorldTween.GetComponent<UIPlayTween>(), map, "OnArriveAtWorld");
				Finished(map.NextWorldTween.GetComponent<UIPlayTween>(), map, "UpdateArrows");
				foreach (UISprite arrow in new[] { map.MapLeftArrow, map.MapRightArrow })
				{
					UIButtonMessage play = arrow.gameObject.AddComponent<UIButtonMessage>();
					play.target = map.NextWorldTween.gameObject;
					play.functionName = "OnClick";
					UIButtonMessage change = arrow.gameObject.AddComponent<UIButtonMessage>();
					change.target = map.gameObject;
					change.functionName = arrow == map.MapLeftArrow ? "OnClickPreviousWorld" : "OnClickNextWorld";
				}
				foreach (int[] world in MapNodes)
				{
					Transform group = new GameObject("World" + (map.MapNodeGroups.Count + 1)).transform;
					group.parent = map.BaseNodeParent;
					foreach (int stage in world)
					{
						GameObject position = new GameObject("Node" + stage);
						position.transform.parent = group;
						position.AddComponent<QuestMapNodePosition>().NodeID = stage;
					}
					map.MapNodeGroups.Add(group);
				}
			}
			else if (root is SceneFlowManager flow)
			{
				// The scene flow lives for the whole run, as it remembers the scene it came from; a front end
				// loaded again keeps the first one.
				if (SceneFlowManager.Instance == null)
					UnityEngine.Object.DontDestroyOnLoad(flow.gameObject);
				else
					UnityEngine.Object.Destroy(flow.gameObject);
			}
			else if (root is SeldeTor battle)
			{
				// The ships' decks and their crew spots, each further back a step higher up the stern: the player's on the
				// left, the enemy's on the right.
				GameObject deck = null;
				foreach (float side in new[] { -1f, 1f })
				{
					deck = battle.gameObject.AddChild(side < 0 ? "P1POS" : "P2POS", new Vector3(side * DeckOffset, 0, 0));
					for (int slot = 0; slot < CrewData.CREW_SIZE; slot++)
						deck.AddChild("Spawn" + (slot + 1), new Vector3(side * slot * CrewSpacing, slot * CrewStep, 0));
				}
				// The golden ship's twelve crate spots, Spawn01..Spawn12, in rows of four on the enemy's deck.
				for (int spot = 0; spot < 12; spot++)
					deck.AddChild(string.Format("Spawn{0:D2}", spot + 1), new Vector3(spot % 4 * CrewSpacing, spot / 4 * CrewStep, 0));
				UnityEngine.Object.Destroy(battle.portraitPrefab.gameObject);
				battle.portraitPrefab = EngineLoop.Prefab(typeof(PiratePortrait), "PiratePortrait").GetComponent<PiratePortrait>();
				battle.portraitPrefab.Portrait.gameObject.AddComponent<TweenScale>();
				foreach (Transform tween in new[] { battle.portraitPrefab.PlayerTurnTween, battle.portraitPrefab.PortraitTurnTween,
					battle.portraitPrefab.DamageTween, battle.portraitPrefab.DeathTween })
					tween.gameObject.AddComponent<UIPlayTween>();
			}
			else if (root is SeldeTorWater sea)
			{
				// The sea below the decks takes what falls into it.
				sea.gameObject.layer = LayerMask.NameToLayer("Water");
				BoxCollider2D water = sea.gameObject.AddComponent<BoxCollider2D>();
				water.isTrigger = true;
				water.center = new Vector2(0, -11);
				water.size = new Vector2(200, 20);
			}
			else if (root is APAbilitySequencer abilities)
			{
				// Its own camera shows the ability's title card, with the line in the ability's colour.
				abilities.gameObject.AddComponent<Camera>().enabled = false;
				abilities.abilityLine.material = new Material((Shader)null);
				// The label over a target that shows the value the ability changes, and its name.
				Parts<UILabel>(abilities.basePropertyPrefab.transform, "Base", 1);
				Parts<UILabel>(abilities.basePropertyPrefab.transform, "PropertyName", 1);
			}
			else if (root is SeldeTorCamera battleCamera)
			{
				battleCamera.gameObject.AddComponent<Camera>();
				battleCamera.gameObject.tag = "MainCamera";
			}
			else if (root is BattleHudController hud)
			{
				Segments(hud.RoundCounterSegmentParent);
				foreach (Transform tween in new[] { hud.ResetPortraitsTween, hud.ShowHealthbarsTween, hud.HideHealthbarsTween })
					tween.gameObject.AddComponent<UIPlayTween>();
				hud.TurnIndicatorArrow.gameObject.AddComponent<TweenPosition>();
				hud.ShowDamagePrefab = EngineLoop.Prefab(typeof(ShowDamagePopup), "ShowDamage").transform;
				hud.FlyingLootPrefab = EngineLoop.Prefab(typeof(FlyingLoot), "FlyingLoot").transform;
				Finished(hud.VictoryTween.gameObject.AddComponent<UIPlayTween>(), hud, "OnYouWinTweenFinished");
				Finished(hud.FailureTween.gameObject.AddComponent<UIPlayTween>(), hud, "OnYouLoseOrDrawTweenFinished");
				Finished(hud.DrawTween, hud, "OnYouLoseOrDrawTweenFinished");
				Finished(hud.BonusVictoryTween.gameObject.AddComponent<UIPlayTween>(), hud, "OnYouWinTweenFinished");
				Finished(hud.BonusFailureTween.gameObject.AddComponent<UIPlayTween>(), hud, "OnYouWinTweenFinished");
				Finished(hud.ExitBattleTween, (StageResultController)Array.Find(roots, r => r is StageResultController), "ExitBattle");
			}
			else if (root is StageResultController results)
			{
				Segments(results.RewardSegmentParent);
				foreach (Transform tween in new[] { results.LevelUpTween, results.ShowTipTween, results.HideTipTween, results.HideResultsTween,
					results.NewShipTween, results.ShowCrateButtonTween, results.HideCrateButtonTween })
					tween.gameObject.AddComponent<UIPlayTween>();
				Finished(results.ExitBattleTween, results, "ExitBattle");
				Finished(results.ShowResultsTween, results, "OnStageResultsShown");
				// The Continue button comes up once the results have been counted.
				GameObject continueButton = new GameObject("ContinueButton");
				continueButton.transform.parent = results.transform;
				continueButton.SetActive(false);
				results.ContinueButtons = new GameObject[] { continueButton };
				UIPlayTween showContinue = results.ShowContinueButtonTween.gameObject.AddComponent<UIPlayTween>();
				showContinue.tweenTarget = continueButton;
				showContinue.ifDisabledOnPlay = AnimationOrTween.EnableCondition.EnableThenPlay;
				// The bonus stage's invite panel holds the friend list and stays hidden until its button shows it.
				BonusFriendController invites = (BonusFriendController)Array.Find(roots, r => r is BonusFriendController);
				invites.transform.parent = results.BonusInviteFriendsPanel.transform;
				invites.FriendListItemPrefab = EngineLoop.Prefab(typeof(FriendBonusInviteItem), "FriendBonusInviteItem").transform;
				results.BonusInviteFriendsPanel.SetActive(false);
				results.ShowBonusInviteFriendsTween.tweenTarget = results.BonusInviteFriendsPanel;
				results.ShowBonusInviteFriendsTween.ifDisabledOnPlay = AnimationOrTween.EnableCondition.EnableThenPlay;
				results.HideBonusInviteFriendsTween.tweenTarget = results.BonusInviteFriendsPanel;
				results.HideBonusInviteFriendsTween.disableWhenFinished = AnimationOrTween.DisableCondition.DisableAfterForward;
				results.CratePrefab = Crate().transform;
				for (int i = 0; i < results.RewardChests.Length; i++)
					results.RewardChests[i] = results.transform.InstantiateAsChild(results.CratePrefab);
			}
			else if (root is APWeaponInstructionController weaponDemo)
			{
				weaponDemo.gameObject.AddComponent<Camera>().enabled = false;
				// The projectile the demo plays with is set as it runs; a scene holds none.
				weaponDemo.currentProjectile.gameObject.SetActive(false);
				weaponDemo.currentProjectile = null;
				// The launch indicator its pirate aims with: the strength arrows and the trajectory's dots.
				// Its pirate is set as it aims; a prefab holds none.
				weaponDemo.launchIndicatorPrefab = EngineLoop.Prefab(typeof(LaunchVelocityIndicator), "LaunchIndicator");
				LaunchTrajectoryIndicator trajectory = EngineLoop.Prefab(typeof(LaunchTrajectoryIndicator), "LaunchTrajectory").GetComponent<LaunchTrajectoryIndicator>();
				UnityEngine.Object.Destroy(trajectory.player.gameObject);
				trajectory.player = null;
				trajectory.transform.parent = weaponDemo.launchIndicatorPrefab.transform;
				// The demo's own stage, far from the battle: its two crew spots face each other on the tutorial layers.
				weaponDemo.transform.position = new Vector3(1000, 0, 0);
				weaponDemo.playerSpawnPoint.localPosition = new Vector3(-DeckOffset, 0, 0);
				weaponDemo.playerSpawnPoint.gameObject.layer = LayerMask.NameToLayer("TutorialPlayer");
				weaponDemo.enemySpawnPoint.localPosition = new Vector3(DeckOffset, 0, 0);
				weaponDemo.enemySpawnPoint.gameObject.layer = LayerMask.NameToLayer("TutorialEnemy");
			}
			else if (root is StoreScreenController store)
			{
				store.ListItemPrefab = EngineLoop.Prefab(typeof(StoreListItem), "StoreListItem").transform;
			}
			else if (root is BankScreenController bank)
			{
				bank.ListItemPrefab = EngineLoop.Prefab(typeof(StoreListItem), "StoreListItem").transform;
			}
			else if (root is FriendListController friends)
			{
				friends.FriendListItemPrefab = EngineLoop.Prefab(typeof(FriendListItem), "FriendListItem").transform;
				friends.FriendActivityPrefab = EngineLoop.Prefab(typeof(FriendActivityItem), "FriendActivityItem").transform;
			}
			else if (root is GachaScreenController chests)
			{
				chests.ShowTween.tweenTarget = Panel(chests, chests.ShowTween);
			}
			else if (root is GachaOpenSequencer gacha)
			{
				gacha.gachaPrefab = GachaChest();
			}
			else if (root is AddGearController addGear)
			{
				addGear.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "GearFuse" };
				UISprite frame = Parts<UISprite>(addGear, "BetterGearOldIconFrame", 1)[0];
				addGear.BetterGearOldIconTex.transform.parent = frame.transform;
			}
			else if (root is CrewDetailsController details)
			{
				// A slot for each treasure of a recipe.
				details.TreasureIconGroups.AddRange(Parts<Transform>(details, "TreasureIconGroup", 3));
				details.TreasureIconsTex.AddRange(Parts<UITexture>(details, "TreasureIconTex", 3));
				details.TreasureChecks.AddRange(Parts<UISprite>(details, "TreasureCheck", 3));
				details.TreasureAmounts.AddRange(Parts<UILabel>(details, "TreasureAmount", 3));
				Finished(details.BlacksmithLevelUpTween, details, "OnBlacksmithLevelUpTweenFinished");
				foreach (Transform tween in new[] { details.ShowCrewDetailTween, details.ShowGearDetailTween, details.RecruitCrewTween, details.UpgradeCrewTween })
					tween.gameObject.AddComponent<UIPlayTween>();
			}
			else if (root is CrewQuartersController quarters)
			{
				quarters.CrewCardPrefab = EngineLoop.Prefab(typeof(CrewQuartersListItem), "CrewQuartersListItem").transform;
				quarters.TreasureValues.AddRange(Parts<UILabel>(quarters, "TreasureValue", 3));
			}
			else if (root is EditDeckController deck)
			{
				deck.CrewCardPrefab = EngineLoop.Prefab(typeof(CrewListDragDropItem), "CrewListDragDropItem").transform;
				deck.PrepBgWaves = Parts<UISprite>(deck, "PrepBgWave", 2);
				// Crew cards dropped on the ship go under the reparent target, whence they snap to the nearest crew spot.
				deck.EditDeckShipSpawnNode.gameObject.AddComponent<UIDragDropContainer>().reparentTarget = deck.CrewListReparentTarget;
			}
			else if (root is DuelScreenController duel)
			{
				duel.OpponentListPrefab = EngineLoop.Prefab(typeof(OpponentListItem), "OpponentListItem").transform;
				duel.DuelHistoryPrefab = EngineLoop.Prefab(typeof(DuelHistoryEntryScript), "DuelHistoryEntry").transform;
				duel.ClassRewardPrefab = EngineLoop.Prefab(typeof(PvpClassRewardItem), "PvpClassRewardItem").transform;
			}
			else if (root is TutorialController tutorial)
			{
				// The step's popup with its text, hidden until a step with text shows it. The tutorial lives for the whole
				// run with its popup; a front end loaded again keeps the first one.
				tutorial.PopupLabel.transform.parent = tutorial.Popup.transform;
				tutorial.Popup.SetActive(false);
				if (UnityEngine.Object.FindObjectOfType(typeof(TutorialController)) == null)
					UnityEngine.Object.DontDestroyOnLoad(tutorial.gameObject);
				else
					UnityEngine.Object.Destroy(tutorial.gameObject);
			}
			else if (root is SimplePopupController popup)
			{
				// Hidden until shown, with its texts and buttons; while it shows, the back key answers it.
				popup.PopupRoot.SetActive(false);
				foreach (Component part in new Component[] { popup.TitleLabel, popup.MessageLabel, popup.OkButtonLabel, popup.CancelButton.transform })
					part.transform.parent = popup.PopupRoot.transform;
				popup.CancelButtonLabel.transform.parent = popup.CancelButton.transform;
				popup.PopupRoot.AddComponent<BoxCollider>();
				popup.PopupRoot.AddComponent<AndroidBackButton>();
				UIButtonMessage back = popup.PopupRoot.AddComponent<UIButtonMessage>();
				back.target = popup.gameObject;
				back.functionName = "OnBackClicked";
			}
		}
	}

	static void Finished(UIPlayTween tween, MonoBehaviour target, string method)
	{
		tween.onFinished.Add(new EventDelegate(target, method));
	}

	/// <summary>The results' crate, whose opening tween tells it when it is open.</summary>
	static StageResultsCrate Crate()
	{
		StageResultsCrate crate = EngineLoop.Prefab(typeof(StageResultsCrate), "StageResultsCrate").GetComponent<StageResultsCrate>();
		crate.sparkFXPrefab = EngineLoop.Prefab(typeof(AudioSource), "SparkFX");
		Finished(crate.OpenTween, crate, "OnFinished");
		return crate;
	}

	/// <summary>The round and reward counters' ten segments, Section_01..Section_10.</summary>
	static void Segments(Transform parent)
	{
		for (int i = 1; i <= 10; i++)
			new GameObject("Section_" + i.ToString("D2")).transform.parent = parent;
	}

	/// <summary>The bonus stage's twelve crate spots, Spawn01..Spawn12, each with its "Completed" mark.</summary>
	static GameObject[] BonusCrates(Transform parent)
	{
		GameObject[] crates = new GameObject[12];
		for (int i = 0; i < crates.Length; i++)
		{
			crates[i] = new GameObject(string.Format("Spawn{0:D2}", i + 1));
			crates[i].transform.parent = parent;
			new GameObject("Completed").transform.parent = crates[i].transform;
		}
		return crates;
	}

	/// <summary>The chest the gacha opens: its lid, the question marks that tween to the centre and away, and the
	/// path the revealed rewards fly along, with an icon, frame, count and trail for each of the two rewards.</summary>
	static GameObject GachaChest()
	{
		GachaObjectSet chest = EngineLoop.Prefab(typeof(GachaObjectSet), "gachaPrefab").GetComponent<GachaObjectSet>();
		chest.chestMesh.material = new Material((Shader)null);
		chest.questionObj1.AddComponent<TweenTransform>().enabled = false;
		chest.questionObj2.AddComponent<TweenTransform>().enabled = false;
		chest.blackPanel.AddComponent<TweenAlpha>().enabled = false;
		chest.questionDests = Parts<Transform>(chest, "questionDest", 3);
		chest.path = Parts<Transform>(chest, "path", 4);
		chest.pathShort = Parts<Transform>(chest, "pathShort", 3);
		chest.uiTextures.AddRange(Parts<UITexture>(chest, "uiTexture", 2));
		chest.uiIconSprites.AddRange(Parts<UISprite>(chest, "uiIconSprite", 2));
		chest.uiRarityTexs.AddRange(Parts<UITexture>(chest, "uiRarityTex", 2));
		chest.trails.AddRange(Parts<TrailRenderer>(chest, "trail", 2));
		chest.uiItemCountLabels.AddRange(Parts<UILabel>(chest, "uiItemCountLabel", 2));
		return chest.gameObject;
	}

	/// <summary>A screen's panel: its widgets moved under an inactive object that the screen's show tween opens.</summary>
	static GameObject Panel(Component screen, UIPlayTween show)
	{
		GameObject panel = new GameObject("Panel");
		foreach (Transform widget in screen.transform.Cast<Transform>().ToArray())
			if (widget != show.transform)
				widget.parent = panel.transform;
		panel.transform.parent = screen.transform;
		panel.SetActive(false);
		show.ifDisabledOnPlay = AnimationOrTween.EnableCondition.EnableThenPlay;
		return panel;
	}

	/// <summary>Children of the component's object, each holding a T, named after the field they fill.</summary>
	static T[] Parts<T>(Component owner, string name, int count) where T : Component
	{
		T[] parts = new T[count];
		for (int i = 0; i < count; i++)
		{
			GameObject part = new GameObject(name + i);
			part.transform.parent = owner.transform;
			parts[i] = part.GetComponent<T>() ?? part.AddComponent<T>();
		}
		return parts;
	}

	/// <summary>The level names SceneFlowManager maps its scenes to, read from it once its Start has run.</summary>
	static string[] SceneNames()
	{
		GameObject probe = new GameObject("SceneNames");
		probe.SetActive(false);
		SceneFlowManager flow = probe.AddComponent<SceneFlowManager>();
		try
		{
			typeof(SceneFlowManager).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(flow, null);
		}
		catch (TargetInvocationException)
		{
		}
		string[] names = (string[])typeof(SceneFlowManager).GetField("mSceneMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(flow);
		EngineLoop.Reset();
		return names;
	}

	/// <summary>Starts the game server stand-in on a free port of this machine and points the client at it.</summary>
	public static Process StartServer(bool echo)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		string server = Path.Combine(AppContext.BaseDirectory, "GameServer.dll");
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + server + "\" " + port) { RedirectStandardOutput = true, UseShellExecute = false };
		Process process = Process.Start(start);
		process.StandardOutput.ReadLine();
		new System.Threading.Thread(() =>
		{
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null)
				if (echo)
					Console.WriteLine("server: " + line);
		})
		{ IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port + "/");
		return process;
	}
}
