/*
 * Runs the battle scene in xUnit on tables the test writes itself. Each test instance writes a
 * small set of master-data tables under a fresh temp persistent path and loads them. StartBattle
 * then loads "BattleScene" and steps the engine in fixed 0.1 s frames until a turn character
 * exists. The tests drive turns by launching at Vector3.zero or by applying or queuing damage,
 * then check game state, game-over cause, HP, rounds and continues. Dispose resets the engine,
 * deletes the folder and fails the test if any frame recorded an exception.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle as the battle scene runs it (the host's scene table): SeldeTor with the HUD, two pirates on the
/// player's ship against the stage's two-pirate crew, the tables written where the master data download writes
/// them. Damage comes in through the game's own damage path.
/// </summary>
public class BattleTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own folder, tables and save
	/// data.
	/// </summary>
	readonly string mPath = Path.Combine(Path.GetTempPath(), "battle-tests-" + Guid.NewGuid().ToString("N"));
	SeldeTor mGame;
	BattleHudController mHud;

	public BattleTests()
	{
		Scenes.Fill();
		// Clearing first means the Assert.Empty in Dispose sees only this test's exceptions.
		EngineLoop.Exceptions.Clear();
		// This must be set before DataManager.LoadAll, since the tables are written under this
		// path.
		EngineLoop.PersistentDataPath = mPath;
		Directory.CreateDirectory(Path.Combine(mPath, "Contents", "Blueprints"));
		WriteTable("WeaponPhysics", "{\"KFFID\":\"Bow\",\"DamagePercent\":\"50\",\"NonProjectileCollisionDamagePercent\":\"50\",\"BounceCount\":\"0\",\"vsFlesh\":\"2\"}");
		WriteTable("Gear", "{\"KFFID\":\"W1\",\"id\":\"1\",\"name\":\"Bow\",\"Group\":\"Bow\",\"rarity\":\"1\",\"WeaponPhysics\":\"Bow\"}");
		// A level-1 pirate gets minHp and minAtk here. CollisionDamageFollowsTheWeaponData expects
		// Attack 10 and 100 HP, and the continue test expects HP back at 100.
		WriteTable("Character", "{\"KFFID\":\"P1\",\"id\":\"1\",\"characterId\":\"1\",\"name\":\"Ann\",\"WeaponGroup\":\"Bow\",\"minHp\":\"100\",\"maxHp\":\"200\",\"minAtk\":\"10\",\"maxAtk\":\"20\"}");
		WriteTable("CharacterLevel", "{\"level\":\"1\",\"xpToLevel\":\"0\"},{\"level\":\"2\",\"xpToLevel\":\"100\"}");
		WriteTable("GearLevel", "{\"level\":\"1\",\"xpToLevel\":\"0\"},{\"level\":\"2\",\"xpToLevel\":\"100\"}");
		WriteTable("Crew", "{\"KFFID\":\"C1\",\"Pirate1\":\"P1\",\"Pirate2\":\"P1\"}");
		// numRounds 2 is the round count WhenTheRoundsRunOutTheStageIsLost expects from
		// GetTotalRoundsTaken.
		WriteTable("Stage", "{\"KFFID\":\"1\",\"id\":\"1\",\"World\":\"1\",\"name\":\"Cove\",\"EnemyCrew\":\"C1\",\"numRounds\":\"2\"}");
		DataManager.LoadAll();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		// The folder is deleted before the assertion, so it is removed even when the assertion
		// fails.
		Directory.Delete(mPath, true);
		// The game code ran every frame without throwing.
		Assert.Empty(EngineLoop.Exceptions);
	}

	void WriteTable(string name, string rows)
	{
		// The rows are passed as comma-separated objects, and the brackets make them one JSON
		// array.
		File.WriteAllText(Path.Combine(mPath, "Contents", "Blueprints", name + ".json"), "[" + rows + "]");
	}

	/// <summary>
	/// Loads the battle as the stage start leaves it: quest chosen, ship crewed, tutorials done.
	/// </summary>
	void StartBattle()
	{
		TutorialController.GetInstance().GoToTutorialState(TutorialState.TutorialDone, false, false);
		PlayerInfoScript info = PlayerInfoScript.GetInstance();
		// Quest "1" is the Stage row written in the constructor, whose enemy crew is C1.
		info.StateData.mCurrentActiveQuest = QuestDataManager.Instance.GetData("1");
		RewardManager.Instance.ClearLootDrops();
		info.SaveData.AbilityTutorialShown = true;
		info.SaveData.HighlightedShipIndex = 0;
		Ship ship = new Ship();
		// Both slots hold a copy of P1 armed with W1, matching the two-pirate enemy crew.
		for (int slot = 0; slot < 2; ++slot)
		{
			Pirate pirate = new Pirate();
			pirate.InitializeNew(PirateDataManager.Instance.GetData("P1"));
			pirate.Weapon = GearDataManager.Instance.GetData("W1");
			pirate.WeaponTutorialShown = true;
			ship.AssignPirate(pirate, slot);
		}
		// This ship replaces the whole ship list, so HighlightedShipIndex 0 points at it.
		info.SaveData.Ships = new System.Collections.Generic.List<Ship> { ship };

		Application.LoadLevel("BattleScene");
		// FramesUntil does not fail when time runs out, so a scene that never starts shows up as
		// failures in the asserts that follow.
		FramesUntil(() => BattleHudController.Instance != null && BattleHudController.Instance.GetCurrentTurnCharacter() != null);
		Frames(1);
		mGame = SeldeTor.Instance;
		mHud = BattleHudController.Instance;
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; ++i)
		{
			EngineLoop.RunFrame(0.1f);
		}
	}

	/// <summary>Runs frames until the condition holds, for at most a minute of game time.</summary>
	static void FramesUntil(Func<bool> done)
	{
		// 600 frames of 0.1 s give 60 s of game time. The condition is checked before each frame,
		// so no frame runs if it already holds.
		for (int i = 0; i < 600 && !done(); ++i)
		{
			EngineLoop.RunFrame(0.1f);
		}
	}

	SeldeTorCharacter Current()
	{
		return mHud.GetCurrentTurnCharacter();
	}

	/// <summary>
	/// Plays turns until the battle is over: the player fires at once, the enemy AI by itself.
	/// </summary>
	void PlayOut()
	{
		// Play ends when the state leaves Ready, or after 500 frames as a cap.
		for (int i = 0; i < 500 && mGame.GetGameState() == SeldeTor.GameState.Ready; ++i)
		{
			SeldeTorCharacter_Player player = Current() as SeldeTorCharacter_Player;
			// The loop fires only while the current player is Ready. On enemy turns, or while a
			// shot is in flight, it only runs frames.
			if (player != null && player.GetState() == SeldeTorCharacter.CharacterState.Ready)
			{
				player.LaunchProjectile(Vector3.zero);
			}
			Frames(1);
		}
	}

	[Fact]
	public void TurnsAlternateSkipTheDeadAndTheLastEnemyDownWinsTheBattle()
	{
		StartBattle();
		SeldeTorCharacter[] players = mGame.PlayerCharacters, enemies = mGame.EnemyCharacters;
		Assert.Equal(SeldeTor.GameState.Ready, mGame.GetGameState());
		Assert.Same(players[0], Current());
		Assert.Equal(SeldeTorCharacter.CharacterState.Ready, players[0].GetState());

		// Killing enemies[0] before the first shot lets the test show that the turn after
		// players[1] skips it and goes to enemies[1].
		enemies[0].ApplyDamage(enemies[0].currentHP, null);
		players[0].LaunchProjectile(Vector3.zero);
		FramesUntil(() => Current() != players[0]);
		Assert.Same(players[1], Current());

		players[1].LaunchProjectile(Vector3.zero);
		FramesUntil(() => Current() != players[1]);
		Assert.Same(enemies[1], Current());

		// Queued damage is not applied at once: the state stays Ready until the next frame.
		mGame.QueueDamage(enemies[1], enemies[1].currentHP, null, null);
		Assert.Equal(SeldeTor.GameState.Ready, mGame.GetGameState());
		Frames(1);
		Assert.Equal(SeldeTor.GameState.PlayerVictory, mGame.GetGameState());
		Assert.Equal(SeldeTor.GameOverCause.EnemyCrewDied, mGame.GetGameOverCause());
	}

	[Fact]
	public void CollisionDamageFollowsTheWeaponData()
	{
		StartBattle();
		SeldeTorCharacter shooter = mGame.PlayerCharacters[0], target = mGame.EnemyCharacters[0];
		Assert.Equal(10, shooter.Attack);
		Assert.Equal(100, target.currentHP);

		// Attack 10, DamagePercent 50, vsFlesh 2: 10 damage.
		SeldeTorProjectile arrow = Shot(shooter);
		Assert.Equal(SeldeTorCollisionHandler.CollisionResult.Damaged, SeldeTorCollisionHandler.HandleCollision(arrow, target, Vector2.one, null, true));
		// The damage lands only after a frame has run.
		Frames(1);
		Assert.Equal(90, target.currentHP);

		// BounceCount 0: the arrow's bounce hurts no more.
		Assert.Equal(SeldeTorCollisionHandler.CollisionResult.NoCollision, SeldeTorCollisionHandler.HandleCollision(arrow, target, Vector2.one, null, true));
		Frames(1);
		Assert.Equal(90, target.currentHP);

		// A contact on a collider that is not the projectile's: NonProjectileCollisionDamagePercent 50 halves it.
		SeldeTorCollisionHandler.HandleCollision(Shot(shooter), target, Vector2.one, null, false);
		Frames(1);
		Assert.Equal(85, target.currentHP);
	}

	SeldeTorProjectile Shot(SeldeTorCharacter shooter)
	{
		// Each call makes a fresh projectile, so the third hit is not stopped by the first arrow's
		// used-up bounce.
		SeldeTorProjectile projectile = new GameObject("Arrow").AddComponent<SeldeTorProjectile>();
		projectile.character = shooter;
		projectile.weapon = shooter.weapon;
		projectile.SetupWeaponPhysics(shooter.weapon.WeaponPhysics);
		return projectile;
	}

	[Fact]
	public void WhenTheRoundsRunOutTheStageIsLost()
	{
		StartBattle();
		PlayOut();

		Assert.Equal(SeldeTor.GameState.EnemyVictory, mGame.GetGameState());
		Assert.Equal(SeldeTor.GameOverCause.OutOfRounds, mGame.GetGameOverCause());
		// Two rounds is the stage's numRounds.
		Assert.Equal(2, mGame.GetTotalRoundsTaken());
		// Every pirate is still alive, so the loss comes from running out of rounds and not from
		// the crew dying.
		Assert.All(mGame.PlayerCharacters, c => Assert.True(c == null || c.currentHP > 0));
	}

	[Fact]
	public void AContinueBringsTheCrewBackAndTheBattleGoesOn()
	{
		StartBattle();
		SeldeTorCharacter enemy = mGame.EnemyCharacters[0];
		// This 30 damage (100 to 70) must still be there after the continue.
		enemy.ApplyDamage(30, null);
		foreach (SeldeTorCharacter player in mGame.PlayerCharacters)
		{
			if (player != null)
			{
				player.ApplyDamage(player.currentHP, null);
			}
		}
		// Unlike QueueDamage in the first test, ApplyDamage needs no frame before the state is
		// checked.
		Assert.Equal(SeldeTor.GameState.EnemyVictory, mGame.GetGameState());
		Assert.Equal(SeldeTor.GameOverCause.PlayerCrewDied, mGame.GetGameOverCause());

		// The battle and the HUD are both reset, then three frames let the turn order start again.
		mGame.ContinueBattle();
		mHud.ResetHud();
		Frames(3);

		Assert.Equal(SeldeTor.GameState.Ready, mGame.GetGameState());
		Assert.Equal(1, mGame.GetTotalContinuesUsed());
		// The players come back at their full level-1 HP of 100, while the enemy keeps its damage.
		Assert.Equal(100, mGame.PlayerCharacters[0].currentHP);
		Assert.Equal(100, mGame.PlayerCharacters[1].currentHP);
		Assert.Equal(70, enemy.currentHP);
		Assert.Same(mGame.PlayerCharacters[0], Current());
	}
}
