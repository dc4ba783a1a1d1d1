// Part of the game server stand-in (see Program.cs): gacha, store and the bank's transactions, crew and gear
// upgrades, and gifts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using static GameServer.MasterData;

namespace GameServer
{
	public partial class Game
	{
		/// <summary>Gacha payment types and store product types, as the client reads them.</summary>
		const int PayGold = 1;
		const int PayKeys = 2;
		const int ProductItem = 1;
		const int ProductContinue = 2;
		const int ProductShip = 3;
		const int ProductEnergy = 4;
		const int ProductPack = 5;
		const int ProductPirate = 6;

		/// <summary>
		/// The gacha chests (chest ids as the client sorts them: 1000 silver, 2000 gold, 5000-5999 special), each with
		/// one offer. Gold offers need a paid bank transaction, which the unpaid bank never gives; the silver chest costs
		/// silver keys.
		/// </summary>
		static readonly (int Chest, string Name, int Offer, int Price, int Payment, bool Premium, int Days)[] GachaOffers = {
			(1000, "Silver Chest", 1, 1, PayKeys, false, 0),
			(2000, "Gold Chest", 2, 30, PayGold, true, 0),
			(5001, "Captain's Hoard", 3, 50, PayGold, true, 3),
		};

		int mNextTransaction = 1;
		readonly int mStartedAt = Now();

		Reply Shop(Request req)
		{
			switch (req.Path)
			{
			case "gacha/list":
				return GachaList();
			case "gacha/createTransaction":
				return CreateTransaction("gacha", req.Int("offerId"));
			case "gacha/spin":
				return Spin(req);
			case "store/list":
				return Ok(new JsonObject { ["data"] = new JsonArray(StoreOffers().ToArray()) });
			case "store/createTransaction":
				return CreateTransaction("store", req.Int("storeId"));
			case "store/buy":
				// A purchase needs its transaction paid by the bank, which is unpaid.
				return Refuse("The payment for this purchase has not been made.");
			case "character/unlock":
				return Recruit(req.Int("characterId"));
			case "character/upgrade":
				return Upgrade(req.Int("characterId"));
			case "gear/blacksmith":
				return Blacksmith(req.Int("gearId"), Math.Max(1, req.Int("count", 1)));
			case "gift/claim":
				return ClaimGift(req.Int("claimId")) ? Ok(null) : Refuse("No such gift, or it has expired.");
			case "gift/history":
				return Ok(new JsonObject { ["giftHistory"] = new JsonArray(mGiftHistory.Select(g => g.DeepClone()).ToArray()) });
			}
			return null;
		}

		Reply GachaList()
		{
			JsonArray data = new JsonArray();
			foreach (var chest in GachaOffers)
			{
				data.Add(new JsonObject
				{
					["id"] = chest.Chest,
					["name"] = chest.Name,
					["description"] = chest.Premium ? "Better gear, more often." : "Gear and treasure.",
					["endAt"] = chest.Days > 0 ? mStartedAt + chest.Days * 86400 : 0,
					["gachaOffers"] = new JsonArray(new JsonObject { ["id"] = chest.Offer, ["name"] = chest.Name, ["price"] = chest.Price, ["paymentType"] = chest.Payment })
				});
			}
			return Ok(new JsonObject { ["data"] = data });
		}

		/// <summary>
		/// The store: each ship not owned from the start, the continue and the battle energy refill, all for gold.
		/// </summary>
		List<JsonNode> StoreOffers()
		{
			List<JsonNode> offers = new List<JsonNode>();
			foreach (JsonObject ship in Master.Rows("Ship").Where(row => !Bool(row, "PurchasedByDefault")))
			{
				offers.Add(Offer(100 + Int(ship, "id"), ProductShip, Int(ship, "id"), 50 * Int(ship, "SortOrder", 1), Str(ship, "name"), "A bigger ship for your crew."));
			}
			offers.Add(Offer(201, ProductContinue, 0, 10, "Continue", "Keep fighting with a fresh crew."));
			offers.Add(Offer(202, ProductEnergy, 0, 15, "Battle Energy", "Refill your battle energy."));
			return offers;
		}

		static JsonObject Offer(int id, int productType, int productId, int price, string name, string description)
		{
			return new JsonObject
			{
				["ticketId"] = id,
				["id"] = id,
				["productType"] = productType,
				["paymentType"] = PayGold,
				["productId"] = productId,
				["price"] = price,
				["name"] = name,
				["description"] = description
			};
		}

		/// <summary>A gold purchase starts with a transaction the bank is then asked to pay.</summary>
		Reply CreateTransaction(string kind, int offerId)
		{
			if (kind == "gacha" ? !GachaOffers.Any(o => o.Offer == offerId && o.Payment == PayGold) : !StoreOffers().Any(o => Int(o, "id") == offerId))
			{
				return Refuse("No such offer for gold.");
			}
			JsonNode offer = StoreOffers().FirstOrDefault(o => Int(o, "id") == offerId);
			if (kind == "store" && Int(offer, "productType") == ProductShip && mShips.GetValueOrDefault(Int(offer, "productId")) == 2)
			{
				return Refuse("You own that ship already.");
			}
			if (kind == "store" && Int(offer, "productType") == ProductEnergy && Energy() >= KeyValue("MaxBattleEnergy"))
			{
				return Refuse("Your battle energy is full.");
			}
			if (kind == "store" && Int(offer, "productType") == ProductContinue && mOpenStage == null && mOpenPvp == null && mOpenBonus.Count == 0)
			{
				return Refuse("There is no battle to continue.");
			}
			return Ok(new JsonObject { ["transactionId"] = "tx" + mNextTransaction++ });
		}

		/// <summary>A spin paid with silver keys from the player's balance; one paid with gold is refused, unpaid.</summary>
		Reply Spin(Request req)
		{
			int count = Math.Max(1, req.Int("spinCount", 1));
			var offer = GachaOffers.FirstOrDefault(o => o.Offer == req.Int("offerId"));
			if (offer.Offer == 0)
			{
				return Refuse("No such offer.");
			}
			if (!string.IsNullOrEmpty(req.Param("transactionId")) || offer.Payment == PayGold)
			{
				return Refuse("The payment for this spin has not been made.");
			}
			if (mItems.GetValueOrDefault(KeysId) < offer.Price * count)
			{
				return Refuse("Not enough silver keys.");
			}
			mItems[KeysId] -= offer.Price * count;
			mChanged.Add("items");
			JsonArray spins = new JsonArray();
			for (int i = 0; i < count; ++i)
			{
				spins.Add(SpinChest(offer.Premium, 1));
			}
			return Ok(spins);
		}

		/// <summary>
		/// Draws a chest's contents, a gear and a treasure per chest; gold chests favour higher rarities.
		/// </summary>
		JsonObject SpinChest(bool premium, int chests)
		{
			JsonArray gears = new JsonArray();
			JsonArray items = new JsonArray();
			List<JsonObject> pool = Master.Rows("Gear");
			List<JsonObject> treasures = Master.Rows("CraftItem");
			for (int i = 0; i < chests; ++i)
			{
				List<int> weights = pool.Select(g => premium ? Int(g, "rarity", 1) : Math.Max(1, 3 - Int(g, "rarity", 1))).ToList();
				int roll = mRandom.Next(weights.Sum());
				int pick = 0;
				while (roll >= weights[pick])
				{
					roll -= weights[pick++];
				}
				gears.Add(GrantGear(Int(pool[pick], "id")));
				if (treasures.Count > 0)
				{
					items.Add(GrantItem(Int(treasures[mRandom.Next(treasures.Count)], "id"), 1));
				}
			}
			return new JsonObject { ["gears"] = gears, ["items"] = items };
		}

		/// <summary>Gives a product (a gift or a pack's content) by its server product type.</summary>
		void GrantProduct(int type, int id, int quantity)
		{
			switch (type)
			{
			case ProductItem:
				GrantItem(id, quantity);
				break;
			case ProductShip:
				mShips[id] = 2;
				mChanged.Add("ships");
				break;
			case ProductPack:
				foreach (JsonObject row in Master.Rows("StoreSetProduct").Where(row => Int(row, "setId") == id))
				{
					GrantProduct(Int(row, "productType"), Int(row, "productId"), Int(row, "quantity") * quantity);
				}
				break;
			case ProductPirate:
				if (mCharacters.ContainsKey(id))
				{
					mCharacters[id].Status = 2;
					mChanged.Add("characters");
				}
				break;
			}
			// Continue and battle energy are sold for gold only, and gold (type 7) is the platform bank's.
		}

		bool ClaimGift(int id)
		{
			JsonObject gift;
			if (!mGifts.TryGetValue(id, out gift))
			{
				return false;
			}
			mGifts.Remove(id);
			if (Int(gift, "expireAt") < Now())
			{
				return false;
			}
			GrantProduct(Int(gift, "type"), Int(gift, "value"), Int(gift, "quantity"));
			return true;
		}

		/// <summary>A rank's recipe (RecipeItem1..3 craft item KFFIDs, RecipeQuantity1..3) as craft item ids and quantities.</summary>
		List<(int, int)> Recipe(JsonObject rank)
		{
			List<(int, int)> cost = new List<(int, int)>();
			for (int i = 1; i <= 3; ++i)
			{
				if (Str(rank, "RecipeItem" + i) != null)
				{
					cost.Add((Int(Master.Find("CraftItem", "KFFID", Str(rank, "RecipeItem" + i)), "id"), Int(rank, "RecipeQuantity" + i)));
				}
			}
			return cost;
		}

		/// <summary>Takes a rank's recipe; false when short.</summary>
		bool PayRecipe(JsonObject rank)
		{
			List<(int, int)> cost = Recipe(rank);
			if (cost.Any(c => mItems.GetValueOrDefault(c.Item1) < c.Item2))
			{
				return false;
			}
			foreach ((int item, int quantity) in cost)
			{
				mItems[item] -= quantity;
			}
			mChanged.Add("items");
			return true;
		}

		/// <summary>Recruits an unveiled character for its first rank's recipe.</summary>
		Reply Recruit(int characterId)
		{
			Character character;
			if (!mCharacters.TryGetValue(characterId, out character) || character.Status != 1)
			{
				return Refuse("That pirate cannot be recruited.");
			}
			if (!PayRecipe(Master.Find("Character", "id", character.RankId)))
			{
				return Refuse("Not enough treasures.");
			}
			character.Status = 2;
			mChanged.Add("characters");
			return Ok(null);
		}

		/// <summary>Raises a recruited character at its top level to the next rank, for that rank's recipe; xp stays.</summary>
		Reply Upgrade(int characterId)
		{
			Character character;
			if (!mCharacters.TryGetValue(characterId, out character) || character.Status != 2)
			{
				return Refuse("That pirate is not in your crew.");
			}
			JsonObject rank = Master.Find("Character", "id", character.RankId);
			JsonObject next = Master.Find("Character", "KFFID", Str(rank, "UpgradesTo"));
			if (next == null || LevelOf("CharacterLevel", character.Xp) < Int(rank, "maxLevel", 2))
			{
				return Refuse("That pirate cannot be upgraded yet.");
			}
			if (!PayRecipe(next))
			{
				return Refuse("Not enough treasures.");
			}
			character.RankId = Int(next, "id");
			mChanged.Add("characters");
			return Ok(null);
		}

		/// <summary>
		/// Levels an equipped gear up by count levels (fewer at its top level) for coins: each level costs its
		/// GearLevel blacksmithItemQuantity, less the share of the level already filled, as the client works it out.
		/// </summary>
		Reply Blacksmith(int gearId, int count)
		{
			Character owner = mCharacters.Values.FirstOrDefault(c => c.Status == 2 && c.Gear.Contains(gearId));
			if (owner == null)
			{
				return Refuse("That gear is not equipped by your crew.");
			}
			int slot = Array.IndexOf(owner.Gear, gearId);
			int maxLevel = Int(Master.Find("Gear", "id", gearId), "maxLevel", 2);
			List<JsonObject> rows = Master.Rows("GearLevel");
			int xp = owner.GearXp[slot];
			int cost = 0;
			int levels = 0;
			for (; levels < count; ++levels)
			{
				int level = LevelOf("GearLevel", xp);
				if (level >= maxLevel || level >= rows.Count)
				{
					break;
				}
				int reach = Int(rows[level - 1], "xpToLevel");
				int pass = Int(rows[level], "xpToLevel");
				float filled = Math.Clamp((float)(xp - reach) / (float)(pass - reach), 0f, 1f);
				cost += (int)Math.Ceiling(Int(rows[level], "blacksmithItemQuantity") * (1.0f - filled));
				xp = pass;
			}
			if (levels == 0)
			{
				return Refuse("That gear is at its top level.");
			}
			if (mItems[CoinsId] < cost)
			{
				return Refuse("Not enough silver coins.");
			}
			mItems[CoinsId] -= cost;
			owner.GearXp[slot] = xp;
			mChanged.UnionWith(new[] { "items", "characters" });
			return Ok(null);
		}
	}
}
