// Part of the game server stand-in (see Program.cs): the fixed fake players (PvP opponents, Facebook friends,
// leaderboard rows, friend activity), matchmaking, duel history, friends and leaderboards.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using static GameServer.MasterData;

namespace GameServer
{
	/// <summary>Another player, made up at start from the master data; the first three are the player's Facebook friends.</summary>
	public class Fake
	{
		public int Id;
		public string Name;
		public string Fbid = string.Empty;
		public int Xp;
		public int Level;
		public int Rep;
		public int WeeklyRep;
		public int ShipId;
		public int LastStageId;
		public int LastLogin;
		public int ShieldUntil;
		public List<Character> Crew = new List<Character>();
	}

	public partial class Game
	{
		static readonly string[] FakeNames = { "Salty Pete", "Red Anne", "One-Eyed Jack", "Mad Molly", "Barnacle Bill" };

		List<Fake> mFakes = new List<Fake>();
		/// <summary>Facebook friends who do not play, and those the player has invited.</summary>
		List<(string, string)> mNotInstalled = new List<(string, string)> { ("100000000000101", "Long John"), ("100000000000102", "Calico Kate") };
		HashSet<string> mInvited = new HashSet<string>();
		/// <summary>Duels, newest first: the other player, whether the player won, whether the player attacked, when.</summary>
		List<(Fake, bool, bool, int)> mDuels = new List<(Fake, bool, bool, int)>();
		/// <summary>A friend's bonus stage the player is asked to help with (friend activity); null once played.</summary>
		Battle mHelpOffer;
		Fake mHelpFriend;
		/// <summary>
		/// Its crates, as the client's bonus stage end describes them (bonusSpawnedNodes, bonusCratesRemaining): the
		/// spawn nodes the friend's crates stood on, and those still standing.
		/// </summary>
		string[] mHelpSpawnedNodes;
		string[] mHelpCratesRemaining;

		/// <summary>
		/// Five players with levels, rep points, ships and crews (each character's first rank and gear) taken in turn
		/// from the master data; one of them attacked the player an hour ago and one friend asks for help.
		/// </summary>
		void BuildFakes(int now)
		{
			List<JsonObject> ranks = Master.Rows("Character").GroupBy(row => Int(row, "characterId")).Select(g => g.First()).ToList();
			List<int> stages = StoryStageIds();
			List<JsonObject> levels = Master.Rows("Level");
			List<JsonObject> crewLevels = Master.Rows("CharacterLevel");
			for (int i = 0; i < FakeNames.Length; ++i)
			{
				Fake fake = new Fake
				{
					Id = 1001 + i,
					Name = FakeNames[i],
					Fbid = i < 3 ? (100000000000001L + i).ToString() : string.Empty,
					Xp = Int(levels[Math.Min(i + 1, levels.Count - 1)], "xpToLevel"),
					Rep = 40 + 60 * i,
					ShipId = Int(Master.Rows("Ship")[i % Master.Rows("Ship").Count], "id"),
					LastStageId = stages[(2 * i) % stages.Count],
					LastLogin = now - 3600 * (i + 1)
				};
				fake.Level = LevelOf("Level", fake.Xp);
				fake.WeeklyRep = fake.Rep / 2;
				for (int k = 0; k < 3; ++k)
				{
					Character character = NewCharacter(ranks[(i + k) % ranks.Count]);
					character.Status = 2;
					character.Xp = Int(crewLevels[Math.Min(i + 1, crewLevels.Count - 1)], "xpToLevel");
					fake.Crew.Add(character);
				}
				mFakes.Add(fake);
			}
			mLastPvpAttacked = now - 3600;
			mDuels.Add((mFakes[1], true, false, mLastPvpAttacked));
			mHelpFriend = mFakes[0];
			mHelpOffer = new Battle { StageId = BonusStageId(), Instance = "help-" + mHelpFriend.Id };
			// Five crates on distinct nodes among Spawn01 to Spawn12, as the client draws them; the friend broke two.
			mHelpSpawnedNodes = Enumerable.Range(1, 12).OrderBy(n => mRandom.Next()).Take(5).Select(n => "Spawn" + n.ToString("D2")).ToArray();
			mHelpCratesRemaining = mHelpSpawnedNodes.Skip(2).ToArray();
		}

		Reply Social(Request req)
		{
			switch (req.Path)
			{
			case "pvp/findOpponent":
				return Ok(new JsonObject { ["opponentDatas"] = Opponents(mFakes) });
			case "pvp/findOpponent/friends":
				return Ok(new JsonObject { ["opponentDatas"] = Opponents(Friends()) });
			case "pvp/rivals":
				return Rivals();
			case "pvp/leaderboard/myrank":
				return Ok(new JsonObject { ["rank"] = Ranked(false).FindIndex(row => Int(row, "opponentId") == GamerId) + 1 });
			case "pvp/leaderboard/friends":
				// The client turns this list around, so it comes lowest first.
				List<JsonObject> friends = Ranked(true);
				friends.Reverse();
				return Ok(new JsonObject { ["opponentDatas"] = new JsonArray(friends.ToArray()) });
			case "fb/friendslist":
				return FriendsList();
			case "fb/invite":
				List<string> invitees = (req.Json?["to"] as JsonArray ?? new JsonArray()).Select(id => id?.ToString()).ToList();
				if (invitees.Count == 0 || invitees.Any(id => !mNotInstalled.Any(f => f.Item1 == id)))
				{
					return Refuse("Only Facebook friends who do not play yet can be invited.");
				}
				mInvited.UnionWith(invitees);
				return Ok(null);
			case "feed/friendactivity":
				return FriendActivity();
			}
			return null;
		}

		/// <summary>The fakes who are the player's Facebook friends; none while the player is not linked to Facebook.</summary>
		List<Fake> Friends()
		{
			return mFbid == string.Empty ? new List<Fake>() : mFakes.Where(f => f.Fbid != string.Empty).ToList();
		}

		JsonObject Opponent(Fake fake)
		{
			return new JsonObject
			{
				["opponentId"] = fake.Id,
				["nickname"] = fake.Name,
				["xp"] = fake.Xp,
				["playerPortrait"] = string.Empty,
				["pvpRank"] = 0,
				["repPoints"] = fake.Rep,
				["weeklyRepPoints"] = fake.WeeklyRep,
				["shipId"] = fake.ShipId,
				["pvpShieldTimestamp"] = fake.ShieldUntil,
				["slotIds"] = new JsonArray(0, 1, 2),
				["lastStageId"] = fake.LastStageId,
				["characters"] = new JsonArray(fake.Crew.Select(c => (JsonNode)c.ToJson()).ToArray())
			};
		}

		JsonArray Opponents(IEnumerable<Fake> fakes)
		{
			return new JsonArray(fakes.Select(f => (JsonNode)Opponent(f)).ToArray());
		}

		Reply Rivals()
		{
			JsonArray rows = new JsonArray();
			foreach ((Fake fake, bool won, bool challenger, int time) in mDuels)
			{
				JsonObject row = Opponent(fake);
				row["gamerId"] = fake.Id;
				row["isWon"] = won;
				row["isChallenger"] = challenger;
				row["timestamp"] = time;
				rows.Add(row);
			}
			return Ok(new JsonObject
			{
				["opponentDatas"] = rows,
				["pvpStats"] = new JsonObject
				{
					["pvpWins"] = mPvpWins,
					["pvpLosses"] = mPvpLosses,
					["pvpCurrWinStreak"] = mPvpStreak,
					["pvpLongestWinStreak"] = mPvpBestStreak
				}
			});
		}

		/// <summary>Leaderboard rows of the player and the fakes (or only the Facebook friends), best weekly rep first.</summary>
		List<JsonObject> Ranked(bool friendsOnly)
		{
			List<Fake> players = friendsOnly ? Friends() : mFakes.ToList();
			players.Add(new Fake
			{
				Id = GamerId,
				Name = mNickname,
				Xp = mXp,
				Rep = mRep,
				WeeklyRep = mWeeklyRep,
				ShipId = mDeckShip != 0 ? mDeckShip : mShips.FirstOrDefault(s => s.Value == 2).Key,
				Crew = (mDeckCrew.Count > 0 ? mDeckCrew : mCharacters.Keys.Where(id => mCharacters[id].Status == 2).Take(3)).Select(id => mCharacters[id]).ToList()
			});
			List<JsonObject> rows = new List<JsonObject>();
			foreach (Fake player in players.OrderByDescending(p => p.WeeklyRep).ThenBy(p => p.Id))
			{
				rows.Add(new JsonObject
				{
					["opponentId"] = player.Id,
					["nickname"] = player.Name,
					["xp"] = player.Xp,
					["playerPortrait"] = string.Empty,
					["rank"] = rows.Count + 1,
					["repPoints"] = player.Rep,
					["weeklyRepPoints"] = player.WeeklyRep,
					["shipId"] = player.ShipId,
					["slotIds"] = new JsonArray(player.Crew.Select((c, slot) => (JsonNode)slot).ToArray()),
					["characters"] = new JsonArray(player.Crew.Select(c => (JsonNode)new JsonObject
					{
						["id"] = c.Id,
						["rank"] = LevelOf("CharacterLevel", c.Xp),
						["characterRankId"] = c.RankId
					}).ToArray())
				});
			}
			return rows;
		}

		JsonObject PvpInfo(Fake fake)
		{
			return new JsonObject
			{
				["opponentId"] = fake.Id,
				["nickname"] = fake.Name,
				["xp"] = fake.Xp,
				["repPoints"] = fake.Rep,
				["playerPortrait"] = string.Empty,
				["lastStageId"] = fake.LastStageId,
				["lastLogin"] = fake.LastLogin,
				["bonusStageStartTimestamps"] = new JsonArray()
			};
		}

		Reply FriendsList()
		{
			JsonArray notInstalled = new JsonArray();
			JsonArray installed = new JsonArray();
			if (mFbid != string.Empty)
			{
				foreach ((string fbid, string name) in mNotInstalled)
				{
					notInstalled.Add(new JsonObject { ["fbid"] = fbid, ["fbname"] = name, ["invited"] = mInvited.Contains(fbid) });
				}
				foreach (Fake friend in Friends())
				{
					installed.Add(new JsonObject
					{
						["fbid"] = friend.Fbid,
						["fbname"] = friend.Name,
						["isShownOnMap"] = true,
						["isInvitingBonusStage"] = mHelpOffer != null && friend == mHelpFriend,
						["pvpInfo"] = PvpInfo(friend)
					});
				}
			}
			return Ok(new JsonObject { ["notInstalled"] = notInstalled, ["installed"] = installed });
		}

		/// <summary>
		/// What the Facebook friends did: a plain entry each (type 1), and the open help request (type 2) with the
		/// friend's deck and the stage as they left it (clientData in the shape BridaFenInterface.PlayerToPlayerPayload
		/// reads).
		/// </summary>
		Reply FriendActivity()
		{
			JsonArray feed = new JsonArray();
			foreach (Fake friend in Friends())
			{
				JsonObject data = new JsonObject { ["type"] = 1 };
				if (mHelpOffer != null && friend == mHelpFriend)
				{
					JsonObject stage = Master.Find("Stage", "id", mHelpOffer.StageId);
					JsonObject enemies = Master.Find("Crew", "KFFID", Str(stage, "EnemyCrew"));
					JsonArray crew = new JsonArray();
					foreach (Character c in friend.Crew)
					{
						crew.Add(new JsonObject
						{
							["DataID"] = Str(Master.Find("Character", "id", c.RankId), "KFFID"),
							["WeaponID"] = Str(Master.Find("Gear", "id", c.Gear[0]), "KFFID"),
							["ArmorID"] = Str(Master.Find("Gear", "id", c.Gear[1]), "KFFID"),
							["AccessoryID"] = Str(Master.Find("Gear", "id", c.Gear[2]), "KFFID"),
							["XP"] = c.Xp,
							["WeaponXP"] = c.GearXp[0],
							["ArmorXP"] = c.GearXp[1],
							["AccessoryXP"] = c.GearXp[2],
							["Unveiled"] = 1,
							["Recruited"] = 1,
							["WeaponTutorialShown"] = 1
						}.ToJsonString(Reply.Options));
					}
					JsonObject payload = new JsonObject
					{
						["bonusStageID"] = mHelpOffer.StageId,
						["bonusShipPlayerA"] = new JsonObject { ["DataID"] = Str(Master.Find("Ship", "id", friend.ShipId), "KFFID"), ["Slots"] = new JsonArray(0, 1, 2), ["Crew"] = crew.DeepClone() }.ToJsonString(Reply.Options),
						["bonusCrewPlayerA"] = crew,
						["bonusSpawnedNodes"] = new JsonArray(mHelpSpawnedNodes.Select(n => (JsonNode)n).ToArray()),
						["bonusCratesRemaining"] = new JsonArray(mHelpCratesRemaining.Select(n => (JsonNode)n).ToArray())
					};
					data = new JsonObject
					{
						["type"] = 2,
						["bonusStageInstanceId"] = mHelpOffer.Instance,
						["stageId"] = mHelpOffer.StageId,
						["enemyHps"] = new JsonArray(Enumerable.Range(1, 3).Select(i => Master.Find("Character", "KFFID", Str(enemies, "Pirate" + i)))
							.Select(rank => (JsonNode)(rank == null ? 0 : Hp(rank, Int(stage, "enemyLevel1", 1)))).ToArray()),
						["end"] = (Now() / 86400 + 1) * 86400,
						["gamerDeck"] = new JsonObject { ["shipId"] = friend.ShipId, ["characterIds"] = new JsonArray(friend.Crew.Select(c => (JsonNode)c.Id).ToArray()), ["slotIds"] = new JsonArray(0, 1, 2) },
						["clientData"] = payload.ToJsonString(Reply.Options)
					};
				}
				feed.Add(new JsonObject { ["id"] = "feed-" + friend.Id, ["data"] = data, ["pvpInfo"] = PvpInfo(friend) });
			}
			return Ok(new JsonObject { ["feed"] = feed });
		}
	}
}
