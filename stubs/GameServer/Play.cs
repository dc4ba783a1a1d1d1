// Part of the game server stand-in (see Program.cs): battles. stage/*, pvp/start and pvp/end, bonusstage/*.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using static GameServer.MasterData;

namespace GameServer
{
	public partial class Game
	{
		/// <summary>
		/// A started battle: its stage, the crew that plays, the loot each enemy (or bonus chest) will drop when
		/// beaten (null: none), the loot crates, and the PvP opponent or the bonus stage instance.
		/// </summary>
		class Battle
		{
			public int StageId;
			public int[] Crew;
			public (string, int, int)?[] Drops;
			public bool[] Chests = new bool[3];
			public Fake Opponent;
			public string Instance;
		}

		const int BonusStagesPerDay = 3;
		const int PvpShieldSeconds = 3600;

		Battle mOpenStage;
		Battle mOpenPvp;
		Dictionary<string, Battle> mOpenBonus = new Dictionary<string, Battle>();
		/// <summary>Bonus stage instances the player has played, which friends can be asked to help with.</summary>
		HashSet<string> mPlayedBonus = new HashSet<string>();
		List<int> mBonusStarts = new List<int>();
		int mNextInstance = 1;
		int mPvpWins;
		int mPvpLosses;
		int mPvpStreak;
		int mPvpBestStreak;
		int mPvpClass = 1;
		/// <summary>The deck of the last start, shown to others on leaderboards.</summary>
		int mDeckShip;
		List<int> mDeckCrew = new List<int>();

		Reply Play(Request req)
		{
			switch (req.Path)
			{
			case "stage/start":
				return StageStart(req);
			case "stage/end":
				return StageEnd(req);
			case "pvp/start":
				return PvpStart(req);
			case "pvp/end":
				return PvpEnd(req);
			case "bonusstage/start":
				return BonusStart(req);
			case "bonusstage/end":
				return BonusEnd(req);
			case "bonusstage/sendhelprequest":
				if (!mPlayedBonus.Contains(req.Param("bonusStageInstanceId") ?? string.Empty) || !mFakes.Any(f => f.Id == req.Int("targetGamerId") && f.Fbid != string.Empty))
				{
					return Refuse("No such bonus stage or friend.");
				}
				mLastHelpRequested = Now();
				mChanged.Add("help");
				return Ok(null);
			case "bonusstage/sendpendinghelprequest":
				if (!mPlayedBonus.Contains(req.Param("bonusStageInstanceId") ?? string.Empty) || !mNotInstalled.Any(f => f.Item1 == req.Param("targetFbid")))
				{
					return Refuse("No such bonus stage or friend.");
				}
				return Ok(null);
			}
			return null;
		}

		/// <summary>
		/// Reads the deck of a start request: an owned ship and one to three recruited characters. Returns why it is
		/// refused, or null.
		/// </summary>
		string ReadDeck(Request req, out int[] crew)
		{
			crew = req.Ints("characterIds").Where(id => id != 0).ToArray();
			Character character;
			if (mShips.GetValueOrDefault(req.Int("shipId")) != 2)
			{
				return "That ship is not yours.";
			}
			if (crew.Length == 0 || crew.Length > 3 || crew.Any(id => !mCharacters.TryGetValue(id, out character) || character.Status != 2))
			{
				return "That crew is not yours.";
			}
			mDeckShip = req.Int("shipId");
			mDeckCrew = crew.ToList();
			return null;
		}

		/// <summary>The story stages' ids in table order: the map's stages, the duel and the bonus stage aside.</summary>
		List<int> StoryStageIds()
		{
			return Master.Rows("Stage").Where(row => Int(row, "World") > 0 && !Bool(row, "isPvp")).Select(row => Int(row, "id")).ToList();
		}

		/// <summary>A stage is open once the story stage before it has a star.</summary>
		bool StageUnlocked(int stageId)
		{
			List<int> ids = StoryStageIds();
			int index = ids.IndexOf(stageId);
			return index == 0 || mStars.ContainsKey(stageId) || (index > 0 && mStars.ContainsKey(ids[index - 1]));
		}

		/// <summary>Rolls the stage's loot table for each enemy slot and its crate probability for the crates.</summary>
		Battle NewBattle(int stageId, int[] crew, int slots)
		{
			JsonObject stage = Master.Find("Stage", "id", stageId);
			Battle battle = new Battle { StageId = stageId, Crew = crew, Drops = new (string, int, int)?[slots] };
			for (int i = 0; i < slots; ++i)
			{
				battle.Drops[i] = RollLoot(Str(stage, "LootTable"));
			}
			for (int i = 0; i < 3; ++i)
			{
				battle.Chests[i] = mRandom.NextDouble() < Num(stage, "lootCratesProbability");
			}
			return battle;
		}

		static JsonArray Flags(IEnumerable<bool> flags)
		{
			return new JsonArray(flags.Select(flag => (JsonNode)flag).ToArray());
		}

		/// <summary>Grants the loot every beaten enemy drops: one lootDropRewards entry each.</summary>
		JsonArray GrantDrops(Battle battle)
		{
			JsonArray rewards = new JsonArray();
			foreach ((string, int, int)? drop in battle.Drops.Where(d => d != null))
			{
				rewards.Add(Grant(drop.Value.Item1, drop.Value.Item2, drop.Value.Item3));
			}
			return rewards;
		}

		/// <summary>
		/// xp and coins of a cleared stage: its coefficients times its first enemy level, times 20 xp and 10 coins.
		/// </summary>
		(int, int) StagePay(JsonObject stage)
		{
			int level = Math.Max(1, Int(stage, "enemyLevel1", Int(stage, "enemyLevel", 1)));
			return (Int(stage, "xpCoefficient", 1) * level * 20, Int(stage, "coinCoefficient", 1) * level * 10);
		}

		/// <summary>HP of a character rank at a level, from min at level 1 to max at its maxLevel.</summary>
		int Hp(JsonObject rank, int level)
		{
			int maxLevel = Math.Max(2, Int(rank, "maxLevel", 2));
			return Int(rank, "minHp") + (level - 1) * (Int(rank, "maxHp") - Int(rank, "minHp")) / (maxLevel - 1);
		}

		Reply StageStart(Request req)
		{
			int stageId = req.Int("stageId");
			JsonObject stage = Master.Find("Stage", "id", stageId);
			int[] crew;
			if (stage == null || Bool(stage, "isPvp") || !StageUnlocked(stageId))
			{
				return Refuse("That stage is not open.");
			}
			string refusal = ReadDeck(req, out crew);
			if (refusal != null)
			{
				return Refuse(refusal);
			}
			JsonObject enemies = Master.Find("Crew", "KFFID", Str(stage, "EnemyCrew"));
			mOpenStage = NewBattle(stageId, crew, 3);
			for (int i = 0; i < 3; ++i)
			{
				if (enemies != null && Str(enemies, "Pirate" + (i + 1)) == null)
				{
					mOpenStage.Drops[i] = null;
				}
			}
			return Ok(new JsonObject { ["lootDrops"] = Flags(mOpenStage.Drops.Select(d => d != null)), ["lootChests"] = Flags(mOpenStage.Chests) });
		}

		/// <summary>
		/// A clear pays xp and coins, drops the promised loot and crates, and adds one star (at most three) with that
		/// star's reward; the stage's UnveilPirate is unveiled. Any other outcome pays nothing.
		/// </summary>
		Reply StageEnd(Request req)
		{
			Battle battle = mOpenStage;
			if (battle == null || battle.StageId != req.Int("stageId"))
			{
				return Refuse("That stage was not started.");
			}
			mOpenStage = null;
			JsonObject stage = Master.Find("Stage", "id", battle.StageId);
			int stars = mStars.GetValueOrDefault(battle.StageId);
			JsonObject result = new JsonObject { ["xp"] = 0, ["coin"] = 0, ["stars"] = stars };
			if (req.Param("outcome") != "Cleared")
			{
				return Ok(result);
			}
			(int xp, int coin) = StagePay(stage);
			GrantItem(CoinsId, coin);
			JsonArray starRewards = new JsonArray();
			if (stars < 3)
			{
				int type = Int(stage, "starRewardType" + (stars + 1));
				int id = Int(stage, "starRewardId" + (stars + 1));
				int quantity = Int(stage, "starRewardQuantity" + (stars + 1));
				if (quantity > 0)
				{
					starRewards.Add(type == 7 ? Grant("PremiumCoins", id, quantity) : Master.Find("Gear", "id", id) != null ? Grant("Weapon", id, 1) : Grant("Item", id, quantity));
				}
				mStars[battle.StageId] = ++stars;
				mChanged.Add("stages");
			}
			JsonArray unveiled = new JsonArray();
			JsonObject unveil = Master.Find("Character", "KFFID", Str(stage, "UnveilPirate"));
			if (unveil != null && mCharacters[Int(unveil, "characterId")].Status == 0)
			{
				mCharacters[Int(unveil, "characterId")].Status = 1;
				unveiled.Add(Int(unveil, "characterId"));
			}
			result["xp"] = xp;
			result["coin"] = coin;
			result["stars"] = stars;
			result["lootDropRewards"] = GrantDrops(battle);
			result["starRewards"] = starRewards;
			result["unlockedShipIds"] = AddXp(xp, battle.Crew);
			result["unveiledCharacterIds"] = unveiled;
			if (battle.Chests.Any(chest => chest))
			{
				result["lootChestReward"] = SpinChest(false, battle.Chests.Count(chest => chest));
			}
			return Ok(result);
		}

		/// <summary>Battle energy now: the maximum less one for each recovery period still to run.</summary>
		int Energy()
		{
			int recover = Math.Max(1, KeyValue("BattleEnergyRecoverTime"));
			return KeyValue("MaxBattleEnergy") - (int)Math.Ceiling(Math.Max(0, mEnergyFullAt - Now()) / (double)recover);
		}

		/// <summary>How many worlds, from the first on, have a PvP stage; the client picks its PvP map among them.</summary>
		int PvpWorlds()
		{
			int worlds = 0;
			while (Master.Rows("Stage").Any(row => Bool(row, "isPvp") && Int(row, "World") == worlds + 1))
			{
				++worlds;
			}
			return Math.Max(1, worlds);
		}

		Reply PvpStart(Request req)
		{
			Fake opponent = mFakes.FirstOrDefault(f => f.Id == req.Int("opponentId"));
			JsonObject stage = Master.Rows("Stage").FirstOrDefault(row => Bool(row, "isPvp"));
			int[] crew;
			if (opponent == null || stage == null)
			{
				return Refuse("No such opponent.");
			}
			if (opponent.ShieldUntil > Now())
			{
				return Refuse("That player is shielded from attacks for now.");
			}
			string refusal = ReadDeck(req, out crew);
			if (refusal != null)
			{
				return Refuse(refusal);
			}
			if (Energy() < 1)
			{
				return Refuse("Not enough battle energy.");
			}
			mEnergyFullAt = Math.Max(mEnergyFullAt, Now()) + Math.Max(1, KeyValue("BattleEnergyRecoverTime"));
			mChanged.Add("stats");
			mOpenPvp = NewBattle(Int(stage, "id"), crew, 3);
			mOpenPvp.Opponent = opponent;
			return Ok(new JsonObject
			{
				["lootDrops"] = Flags(mOpenPvp.Drops.Select(d => d != null)),
				["worldId"] = PvpWorlds(),
				["opponentInfo"] = new JsonObject { ["shipId"] = opponent.ShipId, ["characters"] = new JsonArray(opponent.Crew.Select(c => (JsonNode)c.ToJson()).ToArray()) }
			});
		}

		/// <summary>
		/// A win pays rep points floor(PvpReppointCoefficient * enemy crew HP ^ PvpReppointExponent), raised by the
		/// week's recommended pirates in the crew, xp and the promised loot; a loss costs half that rep; a draw nothing.
		/// The opponent is then shielded for a while, and a newly reached PvP class sends its reward as a gift.
		/// </summary>
		Reply PvpEnd(Request req)
		{
			Battle battle = mOpenPvp;
			if (battle == null || battle.Opponent.Id != req.Int("opponentId"))
			{
				return Refuse("That match was not started.");
			}
			mOpenPvp = null;
			string outcome = req.Param("outcome");
			bool won = outcome == "PvP_win";
			Fake opponent = battle.Opponent;
			int hp = opponent.Crew.Sum(c => { JsonObject rank = Master.Find("Character", "id", c.RankId); return Hp(rank, LevelOf("CharacterLevel", c.Xp)); });
			int reward = (int)Math.Floor(Num(Master.Find("KeyValues", "KFFID", "PvpReppointCoefficient"), "Value")
				* Math.Pow(hp, Num(Master.Find("KeyValues", "KFFID", "PvpReppointExponent"), "Value")));
			JsonObject week = Master.Rows("WeeklyLeaderboardReward").Where(row => Int(row, "startAt") <= Now()).OrderBy(row => Int(row, "startAt")).LastOrDefault();
			List<string> recommended = Enumerable.Range(1, 3).Select(i => Str(week, "RecommendedPirate" + i)).Where(k => k != null).ToList();
			int boosted = battle.Crew.Count(id => recommended.Any(k => Str(Master.Find("Character", "id", mCharacters[id].RankId), "KFFID").Contains(k)));
			reward = (int)(reward * (1 + boosted * Num(Master.Find("KeyValues", "KFFID", "RecommendedCharRepBoost"), "Value")));
			int rep = won ? reward : (outcome == "PvP_draw" ? 0 : -Math.Min(reward / 2, mRep));
			mRep += rep;
			mWeeklyRep = Math.Max(0, mWeeklyRep + rep);
			mChanged.Add("rep");
			if (won)
			{
				++mPvpWins;
				mPvpBestStreak = Math.Max(mPvpBestStreak, ++mPvpStreak);
			}
			else if (outcome != "PvP_draw")
			{
				++mPvpLosses;
				mPvpStreak = 0;
			}
			mDuels.Insert(0, (opponent, won, true, Now()));
			opponent.ShieldUntil = Now() + PvpShieldSeconds;
			foreach (JsonObject row in Master.Rows("PvpClass").Where(row => Int(row, "level") > mPvpClass && Int(row, "xpToLevel") <= mRep))
			{
				if (Int(row, "rewardQuantity") > 0)
				{
					AddGift(Int(row, "rewardType"), Int(row, "rewardId"), Int(row, "rewardQuantity"), "PvP class reached: " + Str(row, "title"));
				}
				mPvpClass = Int(row, "level");
			}
			int xp = won ? 10 * opponent.Level : 0;
			return Ok(new JsonObject
			{
				["xp"] = xp,
				["coin"] = 0,
				["repPoints"] = rep,
				["lootDropRewards"] = won ? GrantDrops(battle) : new JsonArray(),
				["unlockedShipIds"] = AddXp(xp, battle.Crew)
			});
		}

		/// <summary>The stage the bonus stage ("Golden Ship") runs on: the stage table's row in no world that is no duel.</summary>
		int BonusStageId()
		{
			return Int(Master.Rows("Stage").First(row => Int(row, "World") == 0 && !Bool(row, "isPvp")), "id");
		}

		/// <summary>
		/// Starts the player's own bonus stage (at most three a day, on its bonus stage row), or, with a friend's instance
		/// from the activity feed, the friend's one. A refusal is an HTTP error, which the client shows as "not
		/// available".
		/// </summary>
		Reply BonusStart(Request req)
		{
			string instance = req.Param("bonusStageInstanceId");
			int stageId = req.Int("stageId");
			int[] crew = new int[0];
			bool helping = !string.IsNullOrEmpty(instance);
			if (helping ? mHelpOffer == null || mHelpOffer.Instance != instance
				: BonusStarts().Length >= BonusStagesPerDay || stageId != BonusStageId())
			{
				return Reply.Message(400, "The bonus stage is not available.");
			}
			if (req.Param("borrowingGamerDeck")?.ToLowerInvariant() != "true")
			{
				string refusal = ReadDeck(req, out crew);
				if (refusal != null)
				{
					return Reply.Message(400, refusal);
				}
			}
			if (helping)
			{
				stageId = mHelpOffer.StageId;
				mHelpOffer = null;
			}
			else
			{
				instance = "bonus-" + mNextInstance++;
				mBonusStarts.Add(Now());
			}
			Battle battle = NewBattle(stageId, crew, 6);
			battle.Instance = instance;
			mOpenBonus[instance] = battle;
			return Ok(new JsonObject { ["lootDrops"] = Flags(battle.Drops.Select(d => d != null)), ["bonusStageInstanceId"] = instance });
		}

		/// <summary>A clear pays like a stage clear plus the jackpot chest and the chests' loot; otherwise xp and coins only.</summary>
		Reply BonusEnd(Request req)
		{
			string instance = req.Param("bonusStageInstanceId") ?? string.Empty;
			Battle battle;
			if (!mOpenBonus.TryGetValue(instance, out battle))
			{
				return Refuse("That bonus stage was not started.");
			}
			mOpenBonus.Remove(instance);
			mPlayedBonus.Add(instance);
			(int xp, int coin) = StagePay(Master.Find("Stage", "id", battle.StageId));
			GrantItem(CoinsId, coin);
			JsonObject result = new JsonObject { ["xp"] = xp, ["coin"] = coin };
			if (req.Param("outcome") == "Bonus_Cleared")
			{
				result["lootDropRewards"] = GrantDrops(battle);
				result["lootChestReward"] = SpinChest(true, 1);
			}
			result["unlockedShipIds"] = AddXp(xp, battle.Crew);
			return Ok(result);
		}
	}
}
