using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The battle manager of the battle scene. It spawns the player's crew from the current ship and the
/// stage's enemy crew (or the bonus crates), runs the rounds and turns, applies queued damage, keeps the
/// launched projectiles, trajectories and FX, moves the camera, and ends the battle with the state and
/// cause that BattleHudController and StageResultController read.
/// </summary>
public class SeldeTor : Singleton<SeldeTor>
{
	private const float SPAWN_SPACING = 3.0f;

	public enum GameState
	{
		Loading,
		Ready,
		AbilityTargetSelection,
		PlayerVictory,
		EnemyVictory,
		FinishedDraw
	}

	public enum GameOverCause
	{
		PlayerCrewDied,
		EnemyCrewDied,
		OutOfRounds
	}

	/// <summary>
	/// One slot per crew position; a slot stays null when nobody is assigned to it.
	/// </summary>
	public SeldeTorCharacter[] PlayerCharacters = new SeldeTorCharacter[CrewData.CREW_SIZE];
	public SeldeTorCharacter[] EnemyCharacters = new SeldeTorCharacter[CrewData.CREW_SIZE];

	public GameObject SplashFxPrefab;
	public GameObject jollyRogerPrefab;
	public LayerMask worldLayerMask;

	/// <summary>
	/// Cloned under portraitRoot for each character and bonus crate, players first.
	/// </summary>
	public PiratePortrait portraitPrefab;
	public Transform portraitRoot;

	/// <summary>
	/// Without it (or without a destructible on it) a blank crate that one hit breaks stands in.
	/// </summary>
	public GameObject bonusChestPrefab;
	public GameObject projectileSmokeFxPrefab;
	public GameObject weaponTapFxPrefab;
	public GameObject explosionDotPrefab;

	/// <summary>
	/// True while turns are being played; destructibles only fire their projectiles then.
	/// </summary>
	public static bool gameHasStarted;

	private static List<SeldeTorAbilityFX> g_abilityFX = new List<SeldeTorAbilityFX>();

	private struct QueuedDamage
	{
		public SeldeTorDestructible target;
		public int damage;
		public SeldeTorWeapon weapon;
		public GameObject damager;
	}

	/// <summary>
	/// A character's drawn shot paths (one line per projectile) and explosion dots.
	/// </summary>
	private class TrajectoryMarks
	{
		public Dictionary<SeldeTorProjectile, SeldeTorTrajectoryRenderer> lines = new Dictionary<SeldeTorProjectile, SeldeTorTrajectoryRenderer>();
		public List<GameObject> dots = new List<GameObject>();
	}

	private GameState mState = GameState.Loading;
	private GameOverCause mGameOverCause;
	private int mBeginFrame = -1;
	private bool mHideLoadingScreen;
	private List<SeldeTorCharacter> mNewCharacters = new List<SeldeTorCharacter>();
	private List<SeldeTorCharacter> mTurnOrder = new List<SeldeTorCharacter>();
	private SeldeTorCharacter mCurrentCharacter;
	private bool mTurnPending;
	private int mCurrentRound;
	private int mRoundsBeforeContinues;
	private int mContinuesUsed;
	private bool mTargetingPoint;
	private Vector2 mWindForce;
	private string mAmbientClip;
	private List<QueuedDamage> mDamageQueue = new List<QueuedDamage>();
	private List<SeldeTorProjectile> mLaunchedProjectiles = new List<SeldeTorProjectile>();
	private Dictionary<SeldeTorCharacter, TrajectoryMarks> mTrajectories = new Dictionary<SeldeTorCharacter, TrajectoryMarks>();
	private Dictionary<string, List<GameObject>> mParticleInstances = new Dictionary<string, List<GameObject>>();
	private List<PiratePortrait> mPortraits = new List<PiratePortrait>();
	private List<SeldeTorDestructible> mBonusCrates = new List<SeldeTorDestructible>();
	private List<string> mBonusCratesRemaining = new List<string>();

	#region battle flow

	void Start()
	{
		mHideLoadingScreen = true;
		BeginBattle();
	}

	void Update()
	{
		ApplyQueuedDamage();

		// Spawned characters run their Start on the next frame; the first round waits for it.
		if (mState == GameState.Loading)
		{
			if (Time.frameCount > mBeginFrame)
			{
				StartBattle();
			}
		}
		else if (mTurnPending && IsPlaying())
		{
			StartNextTurn();
		}
	}

	void OnDestroy()
	{
		if (IsPlaying())
		{
			gameHasStarted = false;
		}
		if (m_Instance == this)
		{
			m_Instance = null;
		}
	}

	/// <summary>
	/// Spawns both sides for the current quest and plays its music and ambience; the turns start once the
	/// spawned characters have started.
	/// </summary>
	private void BeginBattle()
	{
		QuestData quest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
		mCurrentRound = 0;
		mRoundsBeforeContinues = 0;
		mContinuesUsed = 0;
		RewardManager.Instance.Init();

		GameObject splash = LoadPrefab("VFX/", quest.SplashFX);
		if (splash != null)
		{
			SplashFxPrefab = splash;
		}

		SpawnPlayerCrew();
		if (PlayerInfoScript.GetInstance().InBonusMatch())
		{
			SpawnBonusCrates();
		}
		else
		{
			SpawnEnemyCrew(quest);
		}

		SLOTMusic music = SLOTMusic.Instance;
		if (music != null && !string.IsNullOrEmpty(quest.BattleMusic))
		{
			music.PlayTrack(quest.BattleMusic);
		}
		if (!string.IsNullOrEmpty(quest.AmbientAudioClipName))
		{
			mAmbientClip = quest.AmbientAudioClipName;
			SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlaySound(mAmbientClip);
		}

		WaitForSpawns();
	}

	private void WaitForSpawns()
	{
		mState = GameState.Loading;
		mBeginFrame = Time.frameCount;
		mTurnPending = false;
		mCurrentCharacter = null;
		gameHasStarted = false;
	}

	private void StartBattle()
	{
		foreach (SeldeTorCharacter character in mNewCharacters)
		{
			if (character != null)
			{
				character.Init();
			}
		}
		mNewCharacters.Clear();

		// The in-battle weapon demo fights a clone of the first enemy.
		APWeaponInstructionController weaponDemo = Singleton<APWeaponInstructionController>.Instance;
		if (weaponDemo != null && EnemyCharacters[0] != null)
		{
			weaponDemo.Init();
		}

		mState = GameState.Ready;
		gameHasStarted = true;
		// The stage load, timed from the map or the loading screen, ends with the battle ready.
		SLOTGame.GetInstance().EndAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_STAGE_LOAD);
		BattleHudController hud = Singleton<BattleHudController>.Instance;
		hud.UpdateRoundCounter(mCurrentRound);
		if (mHideLoadingScreen)
		{
			mHideLoadingScreen = false;
			hud.HideLoadingScreen.SendClick();
		}
		StartRound();
	}

	/// <summary>
	/// Restarts the stage from scratch (retry), with fresh crews and no continues.
	/// </summary>
	public void Reload()
	{
		StopAmbientAudio();
		ClearBattlefield(true);
		BeginBattle();
	}

	/// <summary>
	/// After a defeat bought back with a continue: the player's crew comes back at full health and the
	/// rounds count again from the first, while the rounds already played still count towards the total.
	/// </summary>
	public void ContinueBattle()
	{
		mContinuesUsed++;
		mRoundsBeforeContinues += mCurrentRound;
		mCurrentRound = 0;
		ClearBattlefield(false);
		SpawnPlayerCrew();
		WaitForSpawns();
	}

	/// <summary>
	/// Builds the round's turn order, alternating player and enemy by crew slot with the dead left out; a
	/// character with a turn bump moves ahead of those without.
	/// </summary>
	private void StartRound()
	{
		mTurnOrder.Clear();
		for (int i = 0; i < CrewData.CREW_SIZE; ++i)
		{
			if (IsAlive(PlayerCharacters[i]))
			{
				mTurnOrder.Add(PlayerCharacters[i]);
			}
			if (IsAlive(EnemyCharacters[i]))
			{
				mTurnOrder.Add(EnemyCharacters[i]);
			}
		}
		mTurnOrder = mTurnOrder.OrderByDescending(c => c.TurnBump).ToList();

		foreach (SeldeTorCharacter character in mTurnOrder)
		{
			character.StartRound();
		}
		mTurnPending = true;
	}

	private void StartNextTurn()
	{
		mTurnPending = false;
		mTurnOrder.RemoveAll(c => !IsAlive(c));
		if (mTurnOrder.Count == 0)
		{
			EndRound();
			return;
		}

		mCurrentCharacter = mTurnOrder[0];
		mTurnOrder.RemoveAt(0);
		UpdateWind();
		mCurrentCharacter.StartTurn();
	}

	/// <summary>
	/// Everyone has had a turn. The round counter advances; the quest's last round is announced, and once
	/// the rounds run out the battle ends.
	/// </summary>
	private void EndRound()
	{
		mCurrentRound++;
		BattleHudController hud = Singleton<BattleHudController>.Instance;
		hud.UpdateRoundCounter(mCurrentRound);

		int roundLimit = (int)PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest.RoundLimit;
		if (roundLimit > 0 && mCurrentRound >= roundLimit)
		{
			OnOutOfRounds();
			return;
		}
		if (mCurrentRound == roundLimit - 1)
		{
			hud.ShowFinalRoundTween.SendClick();
		}
		StartRound();
	}

	/// <summary>
	/// The current character's projectiles are done: its turn ends and the next one starts at the next
	/// battle update.
	/// </summary>
	public void NextTurn()
	{
		// Only the current character's finished shot counts; a shot left over from before a continue
		// does not end the new turn.
		if (mCurrentCharacter != null && mCurrentCharacter.GetState() == SeldeTorCharacter.CharacterState.Launched)
		{
			mCurrentCharacter.EndTurn();
			mCurrentCharacter = null;
			mTurnPending = true;
		}
	}

	/// <summary>
	/// A character died: it loses its turns, and the battle ends when a side has nobody left.
	/// </summary>
	public void RemoveFromTurnOrder(SeldeTorCharacter character)
	{
		mTurnOrder.Remove(character);
		CheckForGameOver();
	}

	private void CheckForGameOver()
	{
		if (!IsPlaying())
		{
			return;
		}

		BattleHudController hud = Singleton<BattleHudController>.Instance;
		bool playersAlive = PlayerCharacters.Any(IsAlive);
		if (PlayerInfoScript.GetInstance().InBonusMatch())
		{
			if (mBonusCratesRemaining.Count == 0)
			{
				EndBattle(GameState.PlayerVictory, GameOverCause.EnemyCrewDied);
				hud.OnBonusStageSuccess();
			}
			else if (!playersAlive)
			{
				EndBattle(GameState.PlayerVictory, GameOverCause.PlayerCrewDied);
				hud.OnBonusStageEnd();
			}
		}
		else if (!EnemyCharacters.Any(IsAlive))
		{
			EndBattle(GameState.PlayerVictory, GameOverCause.EnemyCrewDied);
			hud.OnPlayerVictory();
		}
		else if (!playersAlive)
		{
			EndBattle(GameState.EnemyVictory, GameOverCause.PlayerCrewDied);
			hud.OnEnemyVictory();
		}
	}

	/// <summary>
	/// A quest lost on rounds is a defeat and a bonus stage simply ends; a duel goes to the crew with more
	/// health left, a tie being a draw.
	/// </summary>
	private void OnOutOfRounds()
	{
		BattleHudController hud = Singleton<BattleHudController>.Instance;
		if (PlayerInfoScript.GetInstance().InBonusMatch())
		{
			EndBattle(GameState.PlayerVictory, GameOverCause.OutOfRounds);
			hud.OnBonusStageEnd();
			return;
		}

		int balance = PlayerInfoScript.GetInstance().InPvpMatch() ? TotalHP(PlayerCharacters) - TotalHP(EnemyCharacters) : -1;
		if (balance > 0)
		{
			EndBattle(GameState.PlayerVictory, GameOverCause.OutOfRounds);
			hud.OnPlayerVictory();
		}
		else if (balance < 0)
		{
			EndBattle(GameState.EnemyVictory, GameOverCause.OutOfRounds);
			hud.OnEnemyVictory();
		}
		else
		{
			EndBattle(GameState.FinishedDraw, GameOverCause.OutOfRounds);
			hud.OnBattleDraw();
		}
	}

	private void EndBattle(GameState state, GameOverCause cause)
	{
		mState = state;
		mGameOverCause = cause;
		mTurnPending = false;
		gameHasStarted = false;
	}

	private bool IsPlaying()
	{
		return mState == GameState.Ready || mState == GameState.AbilityTargetSelection;
	}

	private static bool IsAlive(SeldeTorDestructible character)
	{
		return character != null && !character.IsDestroyed() && character.currentHP > 0;
	}

	private static int TotalHP(SeldeTorCharacter[] characters)
	{
		return characters.Where(IsAlive).Sum(c => c.currentHP);
	}

	public GameState GetGameState()
	{
		return mState;
	}

	public GameOverCause GetGameOverCause()
	{
		return mGameOverCause;
	}

	/// <summary>
	/// Rounds completed in this battle, before and after any continue.
	/// </summary>
	public int GetTotalRoundsTaken()
	{
		return mRoundsBeforeContinues + mCurrentRound;
	}

	public int GetTotalContinuesUsed()
	{
		return mContinuesUsed;
	}

	/// <summary>
	/// The battle reports abilities used and hits on enemies and destructibles; nothing in the game reads them back.
	/// </summary>
	public void OnAbilityUsed(int indexOnTeam)
	{
	}

	public void ReportEnemyHit()
	{
	}

	public void ReportDestructibleHit()
	{
	}

	#endregion

	#region spawning

	private void SpawnPlayerCrew()
	{
		PlayerInfoScript info = PlayerInfoScript.GetInstance();
		Ship ship = info.GetCurrentShip();
		if (info.InBonusMatch() && info.StateData.mUsePlayerACrew)
		{
			// The ship and crew of the friend who owns the golden ship, lent for it.
			ship = new Ship();
			ship.DeserializeForBonusStage(info.StateData.mBonusPayload.bonusShipPlayerA);
		}
		for (int i = 0; i < ship.AssignedPirates.Count && i < CrewData.CREW_SIZE; ++i)
		{
			PlayerCharacters[i] = SpawnCharacter(ship.AssignedPirates[i].mPirate, ship.AssignedPirates[i].mSlot, i, false);
		}
	}

	/// <summary>
	/// A story stage arms its crew by the stage's gear rarities and sets their levels; a duel's crew comes
	/// armed from the opponent's data.
	/// </summary>
	private void SpawnEnemyCrew(QuestData quest)
	{
		int i = 0;
		foreach (Pirate pirate in quest.EnemyCrew.Crew)
		{
			if (pirate == null || i >= CrewData.CREW_SIZE)
			{
				++i;
				continue;
			}
			if (!quest.IsPvp)
			{
				int rarity = (int)quest.EnemyGearRarities[i];
				pirate.XP = PirateXPTable.Instance.GetXPToPassLevel((int)quest.EnemyLevels[i] - 1);
				GearData weapon = GearGroupManager.Instance.GetItem(pirate.Data.WeaponGroup, g => g.Rarity == rarity);
				GearData armor = GearGroupManager.Instance.GetItem(pirate.Data.ArmorGroup, g => g.Rarity == rarity);
				GearData accessory = GearGroupManager.Instance.GetItem(pirate.Data.AccessoryGroup, g => g.Rarity == rarity);
				if (weapon != null)
				{
					pirate.Weapon = weapon;
				}
				if (armor != null)
				{
					pirate.Armor = armor;
				}
				if (accessory != null)
				{
					pirate.Accessory = accessory;
				}
			}
			EnemyCharacters[i] = SpawnCharacter(pirate, i, i, true);
			++i;
		}
	}

	/// <summary>
	/// Builds a fighter as the weapon demo builds its clones: the crew model with the weapon, its animator
	/// controller, projectile, touch control, stats and gear abilities. Missing art gets blank stand-ins
	/// with the attach points the HUD looks for.
	/// </summary>
	private SeldeTorCharacter SpawnCharacter(Pirate pirate, int slot, int index, bool isAI)
	{
		Transform spawnPoint = GetSpawnPoint(isAI, "Spawn" + (slot + 1), slot);
		GameObject pirateInstance = Instantiate(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Crews/" + pirate.Data.Prefab), spawnPoint.position, spawnPoint.rotation) as GameObject;
		pirateInstance.name = (isAI ? "Enemy_" : "Player_") + (slot + 1) + "_" + pirate.Data.Name;
		GameObject weaponInstance = Instantiate(SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("Weapon/" + pirate.Weapon.Prefab), spawnPoint.position, spawnPoint.rotation) as GameObject;
		weaponInstance.transform.parent = pirateInstance.transform;
		SLOTGame.SetLayerRecursive(pirateInstance, LayerMask.NameToLayer(isAI ? "Enemy" : "Player"));

		Animator animator = pirateInstance.GetComponentInChildren<Animator>();
		animator.runtimeAnimatorController = CrewAnimController.GetInstance().GetWeaponAnimController(pirate.Weapon);
		animator.gameObject.transform.Rotate(new Vector3(0, isAI ? -105 : 105, 0));

		SeldeTorCharacter character;
		if (isAI)
		{
			animator.gameObject.transform.localScale = new Vector3(1, 1, -1);
			character = pirateInstance.AddComponent<SeldeTorCharacter_Enemy>();
		}
		else
		{
			SeldeTorCharacter_Player player = pirateInstance.AddComponent<SeldeTorCharacter_Player>();
			Transform indicatorRoot = pirateInstance.transform.FindChild("IndicatorRotationRoot");
			player.indicatorRotationRoot = (indicatorRoot != null) ? indicatorRoot.gameObject : null;
			player.launchVelocityIndicator = pirateInstance.GetComponentInChildren<LaunchVelocityIndicator>();
			player.launchTrajectoryIndicator = pirateInstance.GetComponentInChildren<LaunchTrajectoryIndicator>();
			if (player.launchTrajectoryIndicator != null)
			{
				player.launchTrajectoryIndicator.player = player;
			}
			character = player;
		}

		character.touchControl = pirateInstance.GetComponentInChildren<SeldeTorCharacterTouchControl>();
		character.touchControl.character = character;
		if (isAI)
		{
			character.touchControl.gameObject.SetActive(false);
		}

		character.objectMaterial = SeldeTorObject.ObjectMaterial.Flesh;
		character.pirateData = pirate;
		character.indexOnTeam = index;
		character.projectileOffset = new Vector3(0.65f, 0.9f, 0);
		character.Anim = animator;
		character.maxHP = pirate.MaxHP;
		if (character.rigidbody2D != null)
		{
			character.rigidbody2D.mass = pirate.Data.Mass;
		}

		character.weapon = weaponInstance.GetComponent<SeldeTorWeapon>();
		character.weapon.character = character;
		character.weapon.SetupWeaponPhysics(pirate.Weapon.WeaponPhysics);
		weaponInstance.transform.position = character.GetProjectileHeldPosition();
		character.projectile = weaponInstance.GetComponentInChildren<SeldeTorProjectile>();
		if (character.projectile == null)
		{
			GameObject projectilePrefab = LoadPrefab("Projectiles/", pirate.Weapon.ProjectilePrefabOption);
			if (projectilePrefab == null)
			{
				projectilePrefab = character.weapon.defaultProjectilePrefab;
			}
			GameObject projectileObj = SLOTGame.InstantiateFX(projectilePrefab) as GameObject;
			projectileObj.transform.parent = weaponInstance.transform;
			character.projectile = projectileObj.GetComponent<SeldeTorProjectile>();
		}
		character.projectile.character = character;
		character.projectile.weapon = character.weapon;
		SLOTGame.SetLayerRecursive(character.projectile.gameObject, LayerMask.NameToLayer(isAI ? "EnemyProjectile" : "PlayerProjectile"));
		ApplyRarityColorOnProjectile(pirate, character.projectile.gameObject);
		character.projectile.gameObject.SetActive(false);

		character.mCurrentAbilities.Clear();
		foreach (GearData gear in new GearData[] { pirate.Weapon, pirate.Armor, pirate.Accessory })
		{
			if (gear != null && gear.Ability != null)
			{
				character.mCurrentAbilities.Add(gear.Ability);
			}
		}
		character.mAbilityStock = 1;
		character.mAbilityCooldown = 0;

		character.portraitObject = GetPortrait(isAI ? CrewData.CREW_SIZE + index : index);
		if (character.portraitObject != null)
		{
			character.portraitObject.SetCharacter(character);
		}
		mNewCharacters.Add(character);
		return character;
	}

	/// <summary>
	/// The golden ship's crates at the drawn spawn nodes. A friend continuing the stage finds the crates
	/// they already broke gone, with their portraits marked.
	/// </summary>
	private void SpawnBonusCrates()
	{
		GameStateData state = PlayerInfoScript.GetInstance().StateData;
		List<string> spawned = new List<string>();
		List<string> remaining = new List<string>();
		if (!state.mIsBonusPlayerA && state.mBonusPayload != null)
		{
			spawned.AddRange(state.mBonusPayload.bonusSpawnedNodes);
			remaining.AddRange(state.mBonusPayload.bonusCratesRemaining);
		}
		else
		{
			spawned.AddRange(state.mBonusSpawns);
			remaining.AddRange(state.mBonusSpawns);
		}

		mBonusCratesRemaining.Clear();
		for (int i = 0; i < spawned.Count; ++i)
		{
			PiratePortrait portrait = GetPortrait(CrewData.CREW_SIZE + i);
			if (!remaining.Contains(spawned[i]))
			{
				if (portrait != null)
				{
					portrait.SetBonusLootCrate(null, true);
				}
				continue;
			}

			Transform node = GetSpawnPoint(true, spawned[i], i);
			GameObject crateObj = (bonusChestPrefab != null) ? Instantiate(bonusChestPrefab) as GameObject : new GameObject("BonusChest");
			crateObj.transform.position = node.position;
			SeldeTorDestructible crate = crateObj.GetComponent<SeldeTorDestructible>();
			if (crate == null)
			{
				crateObj.AddChild("TopUIAttachPoint", Vector3.zero);
				crateObj.AddComponent<CircleCollider2D>();
				crate = crateObj.AddComponent<SeldeTorDestructible>();
				crate.maxHP = 1;
			}
			crate.SetAsBonusChest(spawned[i], portrait);
			if (portrait != null)
			{
				portrait.SetBonusLootCrate(crate);
			}
			mBonusCrates.Add(crate);
			mBonusCratesRemaining.Add(spawned[i]);
		}
	}

	/// <summary>
	/// The node of that name under the side's ship position (APBattleStage, else a point of its own), or a
	/// new one spaced along the deck by index.
	/// </summary>
	private Transform GetSpawnPoint(bool enemySide, string nodeName, int index)
	{
		APBattleStage stage = APBattleStage.GetInstance();
		string side = enemySide ? "P2POS" : "P1POS";
		Transform root = (stage != null) ? (enemySide ? stage.P2POS : stage.P1POS) : transform.FindChild(side);
		if (root == null)
		{
			root = gameObject.AddChild(side, Vector3.zero).transform;
		}
		foreach (Transform t in root.GetComponentsInChildren<Transform>())
		{
			if (t.name == nodeName)
			{
				return t;
			}
		}
		return root.gameObject.AddChild(nodeName, new Vector3((enemySide ? 1 : -1) * index * SPAWN_SPACING, 0, 0)).transform;
	}

	private static GameObject LoadPrefab(string folder, string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		return SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource(folder + name) as GameObject;
	}

	private PiratePortrait GetPortrait(int index)
	{
		while (mPortraits.Count <= index)
		{
			PiratePortrait portrait = null;
			if (portraitPrefab != null)
			{
				portrait = Instantiate(portraitPrefab) as PiratePortrait;
				if (portraitRoot != null)
				{
					portrait.transform.parent = portraitRoot;
				}
			}
			mPortraits.Add(portrait);
		}
		return mPortraits[index];
	}

	/// <summary>
	/// Removes the characters, crates, shots and marks; the enemies stay unless the whole stage restarts.
	/// </summary>
	private void ClearBattlefield(bool enemiesToo)
	{
		ClearSide(PlayerCharacters);
		if (enemiesToo)
		{
			ClearSide(EnemyCharacters);
			foreach (SeldeTorDestructible crate in mBonusCrates)
			{
				if (crate != null)
				{
					Destroy(crate.gameObject);
				}
			}
			mBonusCrates.Clear();
		}
		foreach (SeldeTorProjectile projectile in mLaunchedProjectiles)
		{
			if (projectile != null)
			{
				Destroy(projectile.gameObject);
			}
		}
		mLaunchedProjectiles.Clear();
		mDamageQueue.Clear();
		mTurnOrder.Clear();
		mNewCharacters.Clear();
	}

	private void ClearSide(SeldeTorCharacter[] side)
	{
		for (int i = 0; i < side.Length; ++i)
		{
			if (side[i] != null)
			{
				ClearTrajectoriesForCharacter(side[i]);
				Destroy(side[i].gameObject);
			}
			side[i] = null;
		}
	}

	#endregion

	#region queries

	/// <summary>
	/// The living characters of that side (SeldeTorCharacter_Player or SeldeTorCharacter_Enemy).
	/// </summary>
	public List<SeldeTorCharacter> GetPirates(Type type)
	{
		return PlayerCharacters.Concat(EnemyCharacters).Where(c => IsAlive(c) && type.IsInstanceOfType(c)).ToList();
	}

	public SeldeTorCharacter_Player GetRandomPlayer()
	{
		List<SeldeTorCharacter> players = GetPirates(typeof(SeldeTorCharacter_Player));
		return (players.Count > 0) ? players[UnityEngine.Random.Range(0, players.Count)] as SeldeTorCharacter_Player : null;
	}

	/// <summary>
	/// The spawn node names of the bonus crates not yet broken.
	/// </summary>
	public string[] GetBonusCratesRemaining()
	{
		return mBonusCratesRemaining.ToArray();
	}

	public List<SeldeTorDestructible> GetBonusCrateObjects()
	{
		return mBonusCrates.Where(IsAlive).ToList();
	}

	public void BonusChestDestroyed(string spawnNodeName)
	{
		mBonusCratesRemaining.Remove(spawnNodeName);
		CheckForGameOver();
	}

	public bool BonusClearedAll()
	{
		return mBonusCratesRemaining.Count == 0;
	}

	public Vector2 GetWindForce()
	{
		return mWindForce;
	}

	/// <summary>
	/// Each turn the wind blows from one of the stage's directions with a strength between its minimum and
	/// maximum; the flags show it.
	/// </summary>
	private void UpdateWind()
	{
		QuestData quest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;
		string direction = quest.WindDirections[UnityEngine.Random.Range(0, quest.WindDirections.Length)];
		Vector2 axis = Vector2.zero;
		switch (direction)
		{
		case "LEFT": case "WEST": axis = new Vector2(-1, 0); break;
		case "RIGHT": case "EAST": axis = new Vector2(1, 0); break;
		case "UP": case "NORTH": axis = new Vector2(0, 1); break;
		case "DOWN": case "SOUTH": axis = new Vector2(0, -1); break;
		}
		mWindForce = axis * UnityEngine.Random.Range(quest.MinWindForce, quest.MaxWindForce);

		foreach (SeldeTorFlag flag in FindObjectsOfType(typeof(SeldeTorFlag)))
		{
			flag.SetWind(mWindForce);
		}
	}

	/// <summary>
	/// Reads a blueprint colour, "r,g,b" or "r,g,b,a" from 0 to 255; empty gives white.
	/// </summary>
	public Color GetColorFromJson(string json)
	{
		float[] rgba = { 255, 255, 255, 255 };
		if (!string.IsNullOrEmpty(json))
		{
			string[] parts = json.Split(',');
			for (int i = 0; i < parts.Length && i < 4; ++i)
			{
				float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out rgba[i]);
			}
		}
		return new Color(rgba[0] / 255.0f, rgba[1] / 255.0f, rgba[2] / 255.0f, rgba[3] / 255.0f);
	}

	#endregion

	#region damage and projectiles

	/// <summary>
	/// The damage lands at the next battle update, with the target's hit or death animation.
	/// </summary>
	public void QueueDamage(SeldeTorDestructible target, int damage, SeldeTorWeapon weapon, GameObject damager)
	{
		QueuedDamage entry = new QueuedDamage();
		entry.target = target;
		entry.damage = damage;
		entry.weapon = weapon;
		entry.damager = damager;
		mDamageQueue.Add(entry);
	}

	private void ApplyQueuedDamage()
	{
		QueuedDamage[] queue = mDamageQueue.ToArray();
		mDamageQueue.Clear();
		foreach (QueuedDamage entry in queue)
		{
			if (entry.target != null && !entry.target.IsDestroyed())
			{
				entry.target.ApplyDamage(entry.damage, entry.weapon);
				entry.target.PlayDamageAnimation(entry.damager);
			}
		}
	}

	/// <summary>
	/// Fires a projectile from a weapon's split (a child shot) or a destructible's launcher, set up with the
	/// weapon physics and the attack of whoever fired it. A character waits for the shots it fired before its
	/// turn ends.
	/// </summary>
	public static GameObject LaunchProjectile(GameObject prefab, Vector2 pos, Quaternion rot, float mass, Vector2 initialVelocity, float angularVelocity, int layer, float minExplosionRadius, float maxExplosionRadius, float explosionDuration, SeldeTorWeapon weapon, WeaponPhysicsData weaponPhysics, SeldeTorCharacter character, SeldeTorDestructible destructible, bool isChildProjectile)
	{
		GameObject go = Spawn(prefab, pos, rot, layer, weapon, weaponPhysics, character, destructible);
		if (go == null)
		{
			return null;
		}

		SeldeTorProjectile projectile = go.GetComponent<SeldeTorProjectile>();
		if (projectile != null)
		{
			projectile.IsChildProjectile = isChildProjectile;
			projectile.EnablePhysics(true);
			projectile.Launched = true;
			SeldeTorExplosion explosion = projectile as SeldeTorExplosion;
			if (explosion != null)
			{
				explosion.initialScale = minExplosionRadius;
				explosion.finalScale = maxExplosionRadius;
				explosion.duration = explosionDuration;
				go.transform.localScale = new Vector3(minExplosionRadius, minExplosionRadius, minExplosionRadius);
			}
			if (character != null)
			{
				character.AddLaunchedProjectileInstance(projectile);
				if (character.IsPlayerControlled())
				{
					Instance.AddLaunchedProjectile(projectile);
				}
			}
		}
		if (go.rigidbody2D != null)
		{
			go.rigidbody2D.mass = mass;
			go.rigidbody2D.velocity = initialVelocity;
			go.rigidbody2D.angularVelocity = angularVelocity;
		}
		return go;
	}

	/// <summary>
	/// Sets off an explosion on the explosion layer of the side that caused it.
	/// </summary>
	public static GameObject CreateExplosion(GameObject prefab, Vector3 pos, Quaternion rot, int layer, SeldeTorWeapon weapon, WeaponPhysicsData weaponPhysics, SeldeTorCharacter character, SeldeTorDestructible destructible)
	{
		if (layer == LayerMask.NameToLayer("PlayerProjectile") || layer == LayerMask.NameToLayer("PlayerObstacle"))
		{
			layer = LayerMask.NameToLayer("PlayerExplosion");
		}
		else if (layer == LayerMask.NameToLayer("EnemyProjectile") || layer == LayerMask.NameToLayer("EnemyObstacle"))
		{
			layer = LayerMask.NameToLayer("EnemyExplosion");
		}
		return Spawn(prefab, pos, rot, layer, weapon, weaponPhysics, character, destructible);
	}

	private static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot, int layer, SeldeTorWeapon weapon, WeaponPhysicsData weaponPhysics, SeldeTorCharacter character, SeldeTorDestructible destructible)
	{
		if (prefab == null)
		{
			return null;
		}
		GameObject go = SLOTGame.InstantiateFX(prefab, pos, rot) as GameObject;
		SLOTGame.SetLayerRecursive(go, layer);
		go.SetActive(true);

		SeldeTorProjectile projectile = go.GetComponent<SeldeTorProjectile>();
		if (projectile != null)
		{
			projectile.weapon = weapon;
			projectile.character = character;
			projectile.destructible = destructible;
			projectile.SetupWeaponPhysics(weaponPhysics);
			projectile.SaveAttack();
		}
		return go;
	}

	/// <summary>
	/// Keeps the player's flying projectiles, which a tap on the screen can set off.
	/// </summary>
	public void AddLaunchedProjectile(SeldeTorProjectile projectile)
	{
		mLaunchedProjectiles.Add(projectile);
	}

	public void ClearLaunchedProjectiles()
	{
		mLaunchedProjectiles.Clear();
	}

	/// <summary>
	/// A tap on the battle background (NGUI's OnClick): it picks the point of a point-targeted ability, or
	/// else fires the tap behaviour of the player's flying projectiles.
	/// </summary>
	void OnClick()
	{
		if (mState == GameState.AbilityTargetSelection && mTargetingPoint)
		{
			Vector3 point = Camera.main.ScreenToWorldPoint(UICamera.lastTouchPosition);
			point.z = 0;
			AbilityProcessor.Instance.SetTarget(point);
			return;
		}
		foreach (SeldeTorProjectile projectile in mLaunchedProjectiles.ToArray())
		{
			if (projectile != null && projectile.OnScreenTap())
			{
				AddWeaponTapFX(projectile.transform);
			}
		}
	}

	/// <summary>
	/// Tints the trails of a projectile with the colour of the pirate's weapon.
	/// </summary>
	public void ApplyRarityColorOnProjectile(Pirate pirate, GameObject projectile)
	{
		Color color = GetColorFromJson(pirate.Weapon.ProjectileTrailColor);
		foreach (TrailRenderer trail in projectile.GetComponentsInChildren<TrailRenderer>(true))
		{
			trail.material.SetColor("_TintColor", color);
		}
	}

	#endregion

	#region abilities

	/// <summary>
	/// The player picks an ability's target among the living characters of that side, whose touch controls
	/// take the tap.
	/// </summary>
	public void StartTargetSelection(Type type)
	{
		mState = GameState.AbilityTargetSelection;
		mTargetingPoint = false;
		foreach (SeldeTorCharacter character in GetPirates(type))
		{
			character.touchControl.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The player taps a point on the battlefield (see OnClick).
	/// </summary>
	public void StartTargetSelection()
	{
		mState = GameState.AbilityTargetSelection;
		mTargetingPoint = true;
	}

	public void EndTargetSelection(Type type)
	{
		foreach (SeldeTorCharacter character in GetPirates(type))
		{
			character.touchControl.gameObject.SetActive(false);
		}
		EndTargetSelection();
	}

	public void EndTargetSelection()
	{
		mTargetingPoint = false;
		if (mState == GameState.AbilityTargetSelection)
		{
			mState = GameState.Ready;
		}
	}

	/// <summary>
	/// The AI aims a point ability at a random player.
	/// </summary>
	public void AITargetSelection()
	{
		SeldeTorCharacter target = GetRandomPlayer();
		AbilityProcessor.Instance.SetTarget((target != null) ? target.transform.position : Vector3.zero);
	}

	/// <summary>
	/// The AI picks a living character of that side as the ability's rule says: at random, or the one with
	/// the least or the most health.
	/// </summary>
	public void AITargetSelection(Type type, AbilityData.AIRuleType rule)
	{
		List<SeldeTorCharacter> targets = GetPirates(type);
		SeldeTorCharacter target;
		if (rule == AbilityData.AIRuleType.LowestHealth)
		{
			target = targets.OrderBy(c => c.currentHP).First();
		}
		else if (rule == AbilityData.AIRuleType.HighestHealth)
		{
			target = targets.OrderByDescending(c => c.currentHP).First();
		}
		else
		{
			target = targets[UnityEngine.Random.Range(0, targets.Count)];
		}
		AbilityProcessor.Instance.SetTarget(target);
	}

	public static void AddAbilityFX(SeldeTorAbilityFX fx)
	{
		if (!g_abilityFX.Contains(fx))
		{
			g_abilityFX.Add(fx);
		}
	}

	public static void RemoveAbilityFX(SeldeTorAbilityFX fx)
	{
		g_abilityFX.Remove(fx);
	}

	/// <summary>
	/// The ability effects alive now, which newly created battle objects report to.
	/// </summary>
	public static List<SeldeTorAbilityFX> GetAbilityFXList()
	{
		return g_abilityFX;
	}

	#endregion

	#region camera, trajectories and FX

	public void ZoomOnPlayers()
	{
		ShowOnCamera(PlayerCharacters.Where(IsAlive).Select(c => c.gameObject));
	}

	/// <summary>
	/// The enemy crew, or in a bonus stage the crates left.
	/// </summary>
	public void ZoomOnEnemies()
	{
		ShowOnCamera(EnemyCharacters.Where(IsAlive).Concat(GetBonusCrateObjects()).Select(c => c.gameObject));
	}

	public void ZoomOnAll()
	{
		ShowOnCamera(PlayerCharacters.Concat(EnemyCharacters).Where(IsAlive).Concat(GetBonusCrateObjects()).Select(c => c.gameObject));
	}

	/// <summary>
	/// Frames the aiming character, zoomed in when asked.
	/// </summary>
	public void ShowCurrentTurnCharacter(SeldeTorCharacter_Player character, bool zoomIn)
	{
		SeldeTorCamera cameraController = Singleton<SeldeTorCamera>.Instance;
		if (cameraController != null)
		{
			cameraController.ShowObject(character.gameObject, zoomIn, false, true);
		}
	}

	private void ShowOnCamera(IEnumerable<GameObject> objects)
	{
		SeldeTorCamera cameraController = Singleton<SeldeTorCamera>.Instance;
		if (cameraController != null)
		{
			cameraController.ShowObjects(objects.ToArray(), true);
		}
	}

	private TrajectoryMarks GetMarks(SeldeTorCharacter character)
	{
		TrajectoryMarks marks;
		if (!mTrajectories.TryGetValue(character, out marks))
		{
			marks = new TrajectoryMarks();
			mTrajectories[character] = marks;
		}
		return marks;
	}

	/// <summary>
	/// Extends the drawn path of a player's projectile, one line per projectile.
	/// </summary>
	public void AddTrajectoryPointForCharacterAndProjectile(Vector3 point, SeldeTorCharacter character, SeldeTorProjectile projectile)
	{
		TrajectoryMarks marks = GetMarks(character);
		SeldeTorTrajectoryRenderer line;
		if (!marks.lines.TryGetValue(projectile, out line))
		{
			line = new GameObject("Trajectory").AddComponent<SeldeTorTrajectoryRenderer>();
			marks.lines[projectile] = line;
		}
		line.AddPoint(point);
	}

	public void AddExplosionDotForCharacter(Vector2 point, SeldeTorCharacter character)
	{
		if (explosionDotPrefab != null)
		{
			GetMarks(character).dots.Add(SLOTGame.InstantiateFX(explosionDotPrefab, point, Quaternion.identity) as GameObject);
		}
	}

	/// <summary>
	/// Removes the marks of the character's last shot, before it fires again.
	/// </summary>
	public void ClearTrajectoriesForCharacter(SeldeTorCharacter character)
	{
		TrajectoryMarks marks;
		if (mTrajectories.TryGetValue(character, out marks))
		{
			foreach (SeldeTorTrajectoryRenderer line in marks.lines.Values)
			{
				if (line != null)
				{
					Destroy(line.gameObject);
				}
			}
			foreach (GameObject dot in marks.dots)
			{
				if (dot != null)
				{
					Destroy(dot);
				}
			}
			mTrajectories.Remove(character);
		}
	}

	/// <summary>
	/// Fades the character's last shot marks in or out.
	/// </summary>
	public void ShowTrajectoriesForCharacter(SeldeTorCharacter character, bool show)
	{
		TrajectoryMarks marks;
		if (mTrajectories.TryGetValue(character, out marks))
		{
			foreach (SeldeTorTrajectoryRenderer line in marks.lines.Values)
			{
				if (line != null)
				{
					if (show)
					{
						line.FadeIn();
					}
					else
					{
						line.FadeOut();
					}
				}
			}
			foreach (GameObject dot in marks.dots)
			{
				if (dot != null)
				{
					dot.SetActive(show);
				}
			}
		}
	}

	public void HideTrajectories()
	{
		foreach (SeldeTorCharacter character in mTrajectories.Keys.ToArray())
		{
			ShowTrajectoriesForCharacter(character, false);
		}
	}

	public void AddProjectileSmokeFX(Transform at)
	{
		if (projectileSmokeFxPrefab != null)
		{
			SLOTGame.InstantiateFX(projectileSmokeFxPrefab, at.position, Quaternion.identity);
		}
	}

	public void AddWeaponTapFX(Transform at)
	{
		if (weaponTapFxPrefab != null)
		{
			SLOTGame.InstantiateFX(weaponTapFxPrefab, at.position, Quaternion.identity);
		}
	}

	/// <summary>
	/// Explosions whose particles outlive them are counted by name, so their number can be capped.
	/// </summary>
	public void AddParticleInstance(GameObject instance)
	{
		List<GameObject> instances;
		if (!mParticleInstances.TryGetValue(instance.name, out instances))
		{
			instances = new List<GameObject>();
			mParticleInstances[instance.name] = instances;
		}
		instances.Add(instance);
	}

	public int GetParticleInstanceCount(string name)
	{
		List<GameObject> instances;
		if (!mParticleInstances.TryGetValue(name, out instances))
		{
			return 0;
		}
		instances.RemoveAll(go => go == null);
		return instances.Count;
	}

	/// <summary>
	/// Puts the flag texture at that resource path on the 3D flag.
	/// </summary>
	public void Set3DFlagTextureName(SkinnedMeshRenderer flagMesh, string texturePath)
	{
		Texture texture = SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource(texturePath) as Texture;
		if (flagMesh != null && texture != null)
		{
			flagMesh.material.mainTexture = texture;
		}
	}

	public void StopAmbientAudio()
	{
		if (mAmbientClip != null)
		{
			SLOTGameSingleton<SLOTAudioManager>.GetInstance().StopSound(mAmbientClip);
			mAmbientClip = null;
		}
	}

	#endregion
}
