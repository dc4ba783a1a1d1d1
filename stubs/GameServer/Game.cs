// Part of the game server stand-in (see Program.cs): the one in-memory player, the user JSON and reply envelope the
// client parses, the rewards the paths grant and the master data files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using static GameServer.MasterData;

namespace GameServer
{
	/// <summary>
	/// A character of the player or of a fake player: rank row (characterRankId), xp, status (0 hidden, 1 unveiled,
	/// 2 recruited) and the gear and gear xp of its three slots (weapon, armor, accessory).
	/// </summary>
	public class Character
	{
		public static readonly string[] SlotNames = { "weapon", "armor", "accessory" };
		public int Id;
		public int RankId;
		public int Xp;
		public int Status;
		public int[] Gear = new int[3];
		public int[] GearXp = new int[3];

		public JsonObject ToJson()
		{
			JsonObject json = new JsonObject { ["id"] = Id, ["characterRankId"] = RankId, ["xp"] = Xp, ["status"] = Status };
			for (int slot = 0; slot < 3; ++slot)
			{
				if (Gear[slot] != 0)
				{
					json[SlotNames[slot]] = new JsonObject { ["id"] = Gear[slot], ["xp"] = GearXp[slot] };
				}
			}
			return json;
		}
	}

	/// <summary>
	/// The game server's state: one player, built new from the master data at start, and a few fixed fake players.
	/// </summary>
	public partial class Game
	{
		const int CoinsId = 1001;
		const int KeysId = 2001;
		/// <summary>What a new player starts with besides the master data's crew, gear and ships.</summary>
		const int StartCoins = 500;
		const int StartKeys = 3;
		const int GiftLifetime = 7 * 24 * 3600;
		const int GamerId = 1;

		public readonly MasterData Master;
		readonly Random mRandom = new Random(1);

		string mNickname = "Captain";
		string mFbid = string.Empty;
		int mXp;
		int mRep;
		int mWeeklyRep;
		int mEnergyFullAt;
		int mLastPvpAttacked;
		int mLastHelpRequested;
		int mInviteBonusStart;
		/// <summary>
		/// tutorialStates: the main tutorial's step, the done bits (1 ability, 2 PvP, 4 blacksmith) and the weapon bits.
		/// The player has done the PvP tutorial, which opens the duel and friends screens.
		/// </summary>
		int[] mTutorial = { 0, 2, 0 };
		SortedDictionary<int, Character> mCharacters = new SortedDictionary<int, Character>();
		SortedDictionary<int, int> mItems = new SortedDictionary<int, int>();
		SortedDictionary<int, int> mShips = new SortedDictionary<int, int>();
		SortedDictionary<int, int> mStars = new SortedDictionary<int, int>();
		SortedDictionary<int, JsonObject> mGifts = new SortedDictionary<int, JsonObject>();
		List<JsonObject> mGiftHistory = new List<JsonObject>();
		int mNextGiftId = 1;

		/// <summary>Which parts of the user data the current request changed; they go in the reply's "updated".</summary>
		HashSet<string> mChanged = new HashSet<string>();
		List<int> mNewGifts = new List<int>();

		public Game(MasterData master)
		{
			Master = master;
			int now = Now();
			mEnergyFullAt = now;
			mInviteBonusStart = now;
			mItems[CoinsId] = StartCoins;
			mItems[KeysId] = StartKeys;
			foreach (JsonObject row in Master.Rows("CraftItem"))
			{
				mItems[Int(row, "id")] = 0;
			}
			// Each character starts at its first rank with the lowest-rarity gear of its groups; one that costs
			// treasures to recruit starts hidden, the others recruited.
			foreach (JsonObject row in Master.Rows("Character"))
			{
				int id = Int(row, "characterId");
				if (!mCharacters.ContainsKey(id))
				{
					Character character = NewCharacter(row);
					character.Status = Str(row, "RecipeItem1") == null ? 2 : 0;
					mCharacters[id] = character;
				}
			}
			// The new player's grant: the first character that costs treasures to recruit is unveiled, the first that
			// upgrades is at its top level, and the treasures of that recruit and that upgrade are given.
			Character recruit = mCharacters.Values.First(c => c.Status == 0);
			JsonObject upgrading = mCharacters.Values.Select(c => Master.Find("Character", "id", c.RankId)).First(r => Str(r, "UpgradesTo") != null);
			recruit.Status = 1;
			mCharacters[Int(upgrading, "characterId")].Xp = XpCap("CharacterLevel", Int(upgrading, "maxLevel", 2));
			foreach ((int item, int quantity) in Recipe(Master.Find("Character", "id", recruit.RankId)).Concat(Recipe(Master.Find("Character", "KFFID", Str(upgrading, "UpgradesTo")))))
			{
				mItems[item] += quantity;
			}
			foreach (JsonObject row in Master.Rows("Ship"))
			{
				mShips[Int(row, "id")] = Bool(row, "PurchasedByDefault") ? 2 : (Int(row, "unveilLevel", 1) <= 1 ? 1 : 0);
			}
			AddGift(1, CoinsId, 100, "Welcome aboard!");
			AddGift(1, KeysId, 2, string.Empty);
			if (Master.Rows("StoreSetProduct").Count > 0)
			{
				AddGift(5, Int(Master.Rows("StoreSetProduct")[0], "setId"), 1, string.Empty);
			}
			BuildFakes(now);
			mChanged.Clear();
			mNewGifts.Clear();
		}

		public static int Now()
		{
			return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		int KeyValue(string name)
		{
			return Int(Master.Find("KeyValues", "KFFID", name), "Value");
		}

		/// <summary>A character at the given rank row with, in each slot, the lowest-rarity gear of the row's group.</summary>
		Character NewCharacter(JsonObject rank)
		{
			Character character = new Character { Id = Int(rank, "characterId"), RankId = Int(rank, "id") };
			string[] groups = { Str(rank, "WeaponGroup"), Str(rank, "ArmorGroup"), Str(rank, "AccessoryGroup") };
			for (int slot = 0; slot < 3; ++slot)
			{
				JsonObject gear = Master.Rows("Gear").Where(g => Int(g, "gearType") == slot + 1 && Str(g, "Group") == groups[slot]
					&& (Int(g, "characterId") == 0 || Int(g, "characterId") == character.Id)).OrderBy(g => Int(g, "rarity")).FirstOrDefault();
				character.Gear[slot] = Int(gear, "id");
			}
			return character;
		}

		//************************************
		// Levels
		//************************************

		/// <summary>The level a total xp reaches in an XP table (Level, CharacterLevel, GearLevel).</summary>
		int LevelOf(string table, int xp)
		{
			return Math.Max(1, Master.Rows(table).Count(row => Int(row, "xpToLevel") <= xp));
		}

		/// <summary>The xp at which a level cap is reached, the most xp kept.</summary>
		int XpCap(string table, int maxLevel)
		{
			List<JsonObject> rows = Master.Rows(table);
			return Int(rows[Math.Clamp(maxLevel, 1, rows.Count) - 1], "xpToLevel");
		}

		int PlayerLevel()
		{
			return LevelOf("Level", mXp);
		}

		/// <summary>Adds xp to the player and to the crew that played; ships unveiled by the new level are returned.</summary>
		JsonArray AddXp(int xp, IEnumerable<int> crew)
		{
			mXp += xp;
			foreach (int id in crew)
			{
				Character character;
				if (xp > 0 && mCharacters.TryGetValue(id, out character))
				{
					character.Xp = Math.Min(character.Xp + xp, XpCap("CharacterLevel", Int(Master.Find("Character", "id", character.RankId), "maxLevel", 2)));
				}
			}
			JsonArray unveiled = new JsonArray();
			foreach (JsonObject row in Master.Rows("Ship"))
			{
				int id = Int(row, "id");
				if (mShips[id] == 0 && Int(row, "unveilLevel", 1) <= PlayerLevel())
				{
					mShips[id] = 1;
					unveiled.Add(id);
				}
			}
			mChanged.UnionWith(new[] { "stats", "characters", "ships" });
			return unveiled;
		}

		//************************************
		// Rewards
		//************************************

		/// <summary>
		/// Adds an item (1001 coins, 2001 silver keys, else a craft item) and returns its reward entry. Gold (type 7) is
		/// the platform bank's: the entry tells of it, but the server keeps no gold.
		/// </summary>
		JsonObject GrantItem(int id, int quantity, int type = 1)
		{
			if (type != 7)
			{
				mItems[id] = mItems.GetValueOrDefault(id) + quantity;
				mChanged.Add("items");
			}
			return new JsonObject { ["id"] = id, ["type"] = type, ["quantity"] = quantity, ["message"] = string.Empty };
		}

		/// <summary>
		/// Gives a gear to its owner: the character it names, else the first recruited character whose group for that
		/// slot is the gear's. Better rarity is equipped (the slot keeps its xp); otherwise it is fused into the slot
		/// (xpForAutoFuse), or sold (coinForAutoSell) when the slot is at its top level.
		/// </summary>
		JsonObject GrantGear(int gearId)
		{
			JsonObject gear = Master.Find("Gear", "id", gearId);
			JsonObject entry = new JsonObject { ["id"] = gearId };
			int slot = Int(gear, "gearType") - 1;
			string[] groupFields = { "WeaponGroup", "ArmorGroup", "AccessoryGroup" };
			Character owner = null;
			if (slot >= 0 && slot < 3)
			{
				owner = mCharacters.Values.Where(c => Int(gear, "characterId") != 0 ? c.Id == Int(gear, "characterId")
					: Str(Master.Find("Character", "id", c.RankId), groupFields[slot]) == Str(gear, "Group")).OrderBy(c => c.Status == 2 ? 0 : 1).FirstOrDefault();
			}
			if (owner == null)
			{
				return entry;
			}
			JsonObject equipped = Master.Find("Gear", "id", owner.Gear[slot]);
			int cap = XpCap("GearLevel", Int(equipped, "maxLevel", 2));
			if (equipped == null || Int(gear, "rarity") > Int(equipped, "rarity"))
			{
				owner.Gear[slot] = gearId;
			}
			else if (owner.GearXp[slot] < cap)
			{
				owner.GearXp[slot] = Math.Min(owner.GearXp[slot] + Int(gear, "FuseXP"), cap);
				entry["xpForAutoFuse"] = Int(gear, "FuseXP");
			}
			else
			{
				GrantItem(CoinsId, Int(gear, "SellPrice"));
				entry["coinForAutoSell"] = Int(gear, "SellPrice");
			}
			mChanged.Add("characters");
			return entry;
		}

		/// <summary>One reward as a loot entry: {"gears": [...]} for gear, else {"items": [...]}.</summary>
		JsonObject Grant(string rewardType, int id, int quantity)
		{
			switch (rewardType)
			{
			case "Weapon":
			case "Armor":
			case "Accessory":
				return new JsonObject { ["gears"] = new JsonArray(GrantGear(id)) };
			case "Coins":
				return new JsonObject { ["items"] = new JsonArray(GrantItem(CoinsId, quantity)) };
			case "SilverKeys":
				return new JsonObject { ["items"] = new JsonArray(GrantItem(KeysId, quantity)) };
			case "PremiumCoins":
				return new JsonObject { ["items"] = new JsonArray(GrantItem(id, quantity, 7)) };
			}
			return new JsonObject { ["items"] = new JsonArray(GrantItem(id, quantity)) };
		}

		/// <summary>
		/// Rolls a loot table once: each row drops with its DropChance (percent); the roll may drop nothing. Returns
		/// the row and amount to grant later, or null.
		/// </summary>
		(string, int, int)? RollLoot(string table)
		{
			double roll = mRandom.NextDouble() * 100;
			foreach (JsonObject row in Master.Rows("LootTables").Where(r => Str(r, "TableName") == table))
			{
				roll -= Num(row, "DropChance");
				if (roll < 0)
				{
					return (Str(row, "RewardType"), Int(row, "ItemID"), mRandom.Next(Int(row, "MinAmount", 1), Int(row, "MaxAmount", 1) + 1));
				}
			}
			return null;
		}

		void AddGift(int type, int value, int quantity, string message)
		{
			int now = Now();
			JsonObject gift = new JsonObject
			{
				["type"] = type,
				["value"] = value,
				["quantity"] = quantity,
				["expireAt"] = now + GiftLifetime,
				["receivedAt"] = now,
				["msg"] = message
			};
			mGifts[mNextGiftId] = gift;
			mNewGifts.Add(mNextGiftId++);
			mGiftHistory.Insert(0, new JsonObject
			{
				["quantity"] = quantity,
				["productType"] = type,
				["productId"] = value,
				["expireAt"] = now + GiftLifetime,
				["receivedAt"] = now,
				["msg"] = message
			});
		}

		//************************************
		// User data and envelope
		//************************************

		JsonObject IdMap(SortedDictionary<int, int> map, string idField, string valueField)
		{
			JsonObject json = new JsonObject();
			foreach (KeyValuePair<int, int> pair in map)
			{
				json[pair.Key.ToString()] = new JsonObject { [idField] = pair.Key, [valueField] = pair.Value };
			}
			return json;
		}

		int[] BonusStarts()
		{
			return mBonusStarts.Where(t => t > Now() - 24 * 3600).ToArray();
		}

		/// <summary>
		/// The "updated" part: all of the user data, or (a delta) only the parts this request changed, in the shape
		/// BridaFenInterfaceUser reads. Gifts are a list the client appends to, so a delta carries only new ones.
		/// </summary>
		JsonObject Updated(bool full)
		{
			JsonObject gamer = new JsonObject();
			if (full || mChanged.Contains("characters"))
			{
				JsonObject characters = new JsonObject();
				foreach (Character character in mCharacters.Values)
				{
					characters[character.Id.ToString()] = character.ToJson();
				}
				gamer["characters"] = characters;
			}
			if (full || mChanged.Contains("items"))
			{
				gamer["items"] = IdMap(mItems, "itemId", "quantity");
			}
			if (full || mChanged.Contains("ships"))
			{
				gamer["ships"] = IdMap(mShips, "id", "status");
			}
			if (full || mChanged.Contains("stats"))
			{
				gamer["stats"] = new JsonObject { ["battleEnergyRecoverAt"] = mEnergyFullAt, ["xp"] = mXp };
			}
			if (full || mChanged.Contains("rep"))
			{
				gamer["repPoints"] = mRep;
				gamer["weeklyRepPoints"] = mWeeklyRep;
			}
			if (full || mChanged.Contains("help"))
			{
				gamer["lastHelpRequested"] = mLastHelpRequested;
			}
			if (full)
			{
				gamer["nickname"] = mNickname;
				gamer["tutorialStates"] = new JsonArray(mTutorial.Select(s => (JsonNode)s).ToArray());
				gamer["lastPvpAttacked"] = mLastPvpAttacked;
				gamer["inviteStampCount"] = 0;
				gamer["inviteBonusStart"] = mInviteBonusStart;
				gamer["bonusStage"] = new JsonObject
				{
					["stageId"] = BonusStageId(),
					["end"] = (Now() / 86400 + 1) * 86400,
					["startTimestamps"] = new JsonArray(BonusStarts().Select(t => (JsonNode)t).ToArray())
				};
			}
			JsonObject progress = new JsonObject();
			if (full || mChanged.Contains("stages"))
			{
				JsonObject stages = new JsonObject();
				foreach (KeyValuePair<int, int> pair in mStars)
				{
					stages[pair.Key.ToString()] = new JsonObject { ["stageId"] = pair.Key, ["stars"] = pair.Value };
				}
				progress["stages"] = stages;
			}
			JsonObject updated = new JsonObject { ["Gamer"] = gamer, ["GamerProgress"] = progress };
			List<int> gifts = full ? mGifts.Keys.ToList() : mNewGifts.Where(mGifts.ContainsKey).ToList();
			if (gifts.Count > 0)
			{
				JsonObject giftMap = new JsonObject();
				foreach (int id in gifts)
				{
					giftMap[id.ToString()] = mGifts[id].DeepClone();
				}
				updated["GamerGifts"] = new JsonObject { ["gifts"] = giftMap };
			}
			bool any = gamer.Count > 0 || progress.Count > 0 || gifts.Count > 0;
			mChanged.Clear();
			mNewGifts.Clear();
			return full || any ? updated : null;
		}

		/// <summary>The reply envelope: success, the server's time, the result and what the request changed.</summary>
		JsonObject Envelope(JsonNode result, bool full)
		{
			JsonObject json = new JsonObject { ["success"] = true, ["timestamp"] = Now(), ["result"] = result ?? new JsonObject() };
			JsonObject updated = Updated(full);
			if (updated != null)
			{
				json["updated"] = updated;
			}
			return json;
		}

		Reply Ok(JsonNode result)
		{
			return Reply.Json(Envelope(result, false));
		}

		/// <summary>A refused request: the envelope with success false and the reason; nothing has changed.</summary>
		Reply Refuse(string message)
		{
			mChanged.Clear();
			mNewGifts.Clear();
			return Reply.Json(new JsonObject { ["success"] = false, ["timestamp"] = Now(), ["message"] = message });
		}

		/// <summary>The login and gamer/state reply: all of the user data and the master data version.</summary>
		public JsonObject FullUserReply()
		{
			JsonObject json = Envelope(null, true);
			json["masterDataVersion"] = Master.Version;
			return json;
		}

		/// <summary>A sign-in with a Facebook id links the player to it.</summary>
		public void SignIn(string fbid)
		{
			if (!string.IsNullOrEmpty(fbid))
			{
				mFbid = fbid;
			}
		}

		//************************************
		// Paths
		//************************************

		/// <summary>Answers a signed API path; null for an unknown one.</summary>
		public Reply Call(Request req)
		{
			switch (req.Path)
			{
			case "gamer/state":
				return Reply.Json(FullUserReply());
			case "fb/connect":
				if (string.IsNullOrEmpty(req.Param("fbid")) || string.IsNullOrEmpty(req.Param("fbtoken")))
				{
					return Refuse("No Facebook account to connect.");
				}
				mFbid = req.Param("fbid");
				return Ok(null);
			case "tutorial/store":
				List<int> states = req.Ints("states");
				for (int i = 0; i < 3 && i < states.Count; ++i)
				{
					mTutorial[i] = states[i];
				}
				return Ok(null);
			}
			return Play(req) ?? Shop(req) ?? Social(req);
		}

		/// <summary>The master data files at files/client/build_&lt;version&gt;_client/&lt;name&gt;.</summary>
		public Reply ServeFile(string path)
		{
			string folder = "files/client/build_" + Master.Version + "_client/";
			switch (path.StartsWith(folder) ? path.Substring(folder.Length) : string.Empty)
			{
			case "manifest.json":
				return Reply.Json(new JsonObject { ["version"] = Master.Version, ["files"] = new JsonArray("client_master.json") });
			case "asset_manifest.json":
				return Reply.Json(new JsonObject { ["version"] = Master.Version, ["assets"] = new JsonArray() });
			case "client_master.json":
				return new Reply { Body = Master.Text };
			}
			return Reply.Message(404, "No such file: " + path);
		}
	}
}
