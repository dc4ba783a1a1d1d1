using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiniJSON;
using UnityEngine;
using Xunit;

/// <summary>Gacha, reward popup, crew quarters and details, blacksmith, edit deck.</summary>
[Collection("Jobs")]
public class JobsCrewTests
{
	readonly GameSession mGame;

	public JobsCrewTests(GameSession game) { mGame = game; }

	static PlayerData Save { get { return PlayerInfoScript.GetInstance().SaveData; } }

	static Pirate Crew(string kffid) { return Save.Pirates.Find(p => p.Data.KFFID.StartsWith(kffid)); }

	static int Treasure(string kffid) { return PlayerInfoScript.GetInstance().GetOwnedCraftItemQuantity(kffid); }

	static int Treasures() { return Save.CraftQuantities.Sum(c => c.Amount); }

	/// <summary>Loads the player's data from the server again, as the game does after a battle.</summary>
	void Reload()
	{
		BridaFenInterface.FetchFullUserDataAgain();
		mGame.RunUntil(() => BridaFenManager.GetInstance().CheckUserDataLoadStatus());
		BridaFenInterface.UpdateInitialUserData();
		mGame.Frames(1);
	}

	/// <summary>A tap on this very list item, as the host sends it.</summary>
	void Tap(Component item, string handler)
	{
		mGame.Tap(item.GetType().Name, handler, Index(item));
	}

	/// <summary>Where the item stands among the live objects of its type, as the host counts them.</summary>
	static int Index(Component item)
	{
		return Array.IndexOf(UnityEngine.Object.FindObjectsOfType(item.GetType()), item);
	}

	void OpenCrewDetails(string kffid)
	{
		mGame.Tap("QuestMapController", "OnCrewQuartersClicked");
		mGame.Frames(1);
		Tap(CrewQuartersController.Instance.CrewListGrid.GetComponentsInChildren<CrewQuartersListItem>()
			.First(card => card.Name.text == Crew(kffid).Data.Name), "OnClick");
		Assert.Same(Crew(kffid), CrewDetailsController.Instance.mCurrentPirate);
	}

	void WaitIdle()
	{
		mGame.RunUntil(() => !UICamera.IsInputLocked() && !LoadIconController.IsShowing(), 60f);
	}

	/// <summary>A silver key opens the silver chest, whose gear and treasure fly to the reward popup and are
	/// granted; the gold chest asks for gold, and the unpaid bank refuses it: nothing is granted.</summary>
	[Fact]
	public void GachaSilverKeySpinGrantsGearAndTreasureAndGoldSpinIsRefusedUnpaid()
	{
		mGame.Tap("QuestMapController", "OnGachaChestClicked");
		GachaScreenController gacha = GachaScreenController.Instance;
		WaitIdle();
		int keys = Save.StandardKeys;
		Assert.Equal(keys + " / 1", gacha.SilverKeyCount.text);
		Assert.True(gacha.SilverKeyCount.gameObject.activeInHierarchy);
		int coins = Save.Coins;
		int treasures = Treasures();
		Dictionary<Pirate, int[]> xp = Save.Pirates.ToDictionary(p => p, p => new[] { p.WeaponXP, p.ArmorXP, p.AccessoryXP });

		mGame.Tap("GachaScreenController", "OnClickStandardAfterTutorial");
		mGame.RunUntil(() => Save.StandardKeys == keys - 1 && gacha.SilverKeyCount.text == (keys - 1) + " / 1", 60f);
		WaitIdle();
		Assert.Equal(treasures + 1, Treasures());
		AddGearController popup = AddGearController.Instance;
		GearData gear = popup.mCurrentGear;
		Pirate owner = PlayerInfoScript.GetInstance().GetOwnerOfGear(gear);
		int slot = (int)gear.Type - (int)RewardType.Weapon;
		if (popup.BetterGearName.text == "NEW GEAR!")
			Assert.Same(gear, owner.GetGearItem(gear.Type));
		else if (popup.BetterGearName.text == "YOUR GEAR GOT XP!")
			Assert.True(owner.GetGearXP(gear.Type) > xp[owner][slot]);
		else
			Assert.Equal(gear.Name + " SOLD!", popup.BetterGearName.text);
		Assert.Equal(popup.BetterGearName.text.EndsWith("SOLD!") ? coins + gear.SellPrice : coins, Save.Coins);

		int premium = Save.PremiumCoins;
		treasures = Treasures();
		GearData[] gears = Save.Pirates.SelectMany(p => new[] { p.Weapon, p.Armor, p.Accessory }).ToArray();
		mGame.Tap("GachaScreenController", "OnClickPremiumCoins");
		Assert.Equal("Do you want to open the Gold Chest for 30 Gold Coins?", SimplePopupController.Instance.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		Assert.True(BridaFenManager.GetInstance().GachaProcessFlag);
		mGame.RunUntil(() => !BridaFenManager.GetInstance().GachaProcessFlag);
		WaitIdle();
		Assert.NotEqual(BridaFenManager.StatusCode.SUCCESS, BridaFenManager.GetInstance().GachaTransactionResult());
		Reload();
		Assert.Equal(premium, Save.PremiumCoins);
		Assert.Equal(keys - 1, Save.StandardKeys);
		Assert.Equal(treasures, Treasures());
		Assert.Equal(gears, Save.Pirates.SelectMany(p => new[] { p.Weapon, p.Armor, p.Accessory }));
	}

	/// <summary>The reward popup adds coins, keys and treasure, and sells, fuses (XP a little each frame) or equips
	/// gear as the reward says. It shows what the server has already applied, so the player's data is loaded again
	/// after.</summary>
	[Fact]
	public void RewardPopupAddsCurrencyAndTreasureAndSellsFusesOrEquipsGear()
	{
		AddGearController popup = AddGearController.Instance;
		Pirate captain = Crew("Pirate_Captain");
		GearData worn = captain.Weapon;
		GearData other = GearDataManager.Instance.GetDatabase().First(g => g.Group == worn.Group && g != worn);
		int coins = Save.Coins, keys = Save.StandardKeys, rubies = Treasure("Gem_Ruby"), xp = captain.WeaponXP;
		try
		{
			Grant(RewardType.Coins, 1001, 25, -1, -1);
			Grant(RewardType.SilverKeys, 2001, 2, -1, -1);
			Grant(RewardType.CraftItem, 4001, 2, -1, -1);
			Assert.Equal(coins + 25, Save.Coins);
			Assert.Equal(keys + 2, Save.StandardKeys);
			Assert.Equal(rubies + 2, Treasure("Gem_Ruby"));
			Assert.Equal((rubies + 2).ToString(), popup.TreasureCount.text);

			Grant(worn.Type, worn.DeNAID, 1, -1, worn.SellPrice);
			Assert.Equal(worn.Name + " SOLD!", popup.BetterGearName.text);
			Assert.Equal(coins + 25 + worn.SellPrice, Save.Coins);

			Grant(worn.Type, worn.DeNAID, 1, 10, -1);
			Assert.Equal("YOUR GEAR GOT XP!", popup.BetterGearName.text);
			mGame.RunUntil(() => captain.WeaponXP == xp + 10);
			Assert.Same(worn, captain.Weapon);

			Grant(other.Type, other.DeNAID, 1, -1, -1);
			Assert.Equal("NEW GEAR!", popup.BetterGearName.text);
			Assert.Same(other, captain.Weapon);

			// A charm's HP boost is a share of the HP before boosts.
			GearData charm = GearDataManager.Instance.GetDatabase().First(g => g.Group == captain.Data.AccessoryGroup && g != captain.Accessory);
			Grant(charm.Type, charm.DeNAID, 1, -1, -1);
			Assert.Same(charm, captain.Accessory);
			Assert.Equal(captain.FlatMaxHP + (int)(captain.FlatMaxHP * charm.GetHPBoostAtLevel(captain.AccessoryLevel)), captain.MaxHP);
		}
		finally
		{
			Reload();
		}
	}

	void Grant(RewardType type, int id, int quantity, int xp, int coins)
	{
		BridaFenInterface.ReceivedItem reward = new BridaFenInterface.ReceivedItem
		{
			mItemType = type,
			mItemIDBridaFen = id,
			mQuantityChange = quantity,
			mExpChange = xp,
			mSilverCoinsChange = coins
		};
		if (reward.IsGear() || type == RewardType.CraftItem)
			AddGearController.Instance.FillExistingGearData(reward);
		AddGearController.Instance.GrantReward(reward);
	}

	/// <summary>The purchase tapped while the server is in maintenance: OK on its popup hands the details the failed
	/// reply, and the input is free again.</summary>
	void PurchaseInMaintenance()
	{
		mGame.TapInMaintenance("CrewDetailsController", "OnPurchaseClickedAfterTutorial");
		Assert.Equal("Under Mainenance", SimplePopupController.Instance.TitleLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		mGame.Frames(1);
		Assert.False(UICamera.IsInputLocked());
	}

	/// <summary>The crew quarters list the crew; the details recruit the unveiled navigator for his treasure, show
	/// the captain's weapon in the demo with a pirate armed as in battle, and upgrade the captain, at his top level, for
	/// the next rank's, and the server agrees. A new recruit below his top
	/// level, and the upgraded captain without the next rank's treasure, are refused. A recruit or upgrade that meets
	/// the server's maintenance leaves the input free.</summary>
	[Fact]
	public void CrewDetailsRecruitAndUpgradeForTreasureOnlyAtTheTopLevel()
	{
		CrewDetailsController details = CrewDetailsController.Instance;
		SimplePopupController popup = SimplePopupController.Instance;
		int pearls = Treasure("Gem_Pearl"), rubies = Treasure("Gem_Ruby"), idols = Treasure("Gold_Idol");
		OpenCrewDetails("Pirate_Navigator");
		Assert.Equal("RECRUIT", details.UpgradeButtonText.text);
		PurchaseInMaintenance();
		mGame.Tap("CrewDetailsController", "OnPurchaseClickedAfterTutorial");
		mGame.RunUntil(() => Crew("Pirate_Navigator").Recruited);
		WaitIdle();
		Assert.Equal("The Navigator has joined your crew!", details.RecruitTitleText.text);
		Assert.Equal(pearls - 2, Treasure("Gem_Pearl"));
		Assert.Equal("UPGRADE", details.UpgradeButtonText.text);
		mGame.Tap("CrewDetailsController", "OnPurchaseClickedAfterTutorial");
		Assert.Equal("This crewmate must be at maximum level to upgrade.", popup.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");

		OpenCrewDetails("Pirate_Captain");
		APWeaponInstructionController demo = APWeaponInstructionController.Instance;
		mGame.Tap("CrewDetailsController", "OnInfoButtonClicked");
		Assert.Equal("Anchor", demo.weaponName.text);
		Assert.True(demo.mCurrentPirate.weapon != null && demo.mCurrentPirate.projectile != null);
		mGame.RunUntil(() => { mGame.Tap("CrewDetailsController", "OnWeaponInsturctionHideTweenFinished"); return demo.mCurrentPirate == null; });
		PurchaseInMaintenance();
		mGame.Tap("CrewDetailsController", "OnPurchaseClickedAfterTutorial");
		mGame.RunUntil(() => Crew("Pirate_Captain").Data.KFFID == "Pirate_Captain_Up");
		WaitIdle();
		Assert.Equal("The Captain has been upgraded!", details.UpgradeTitleText.text);
		mGame.Tap("CrewDetailsController", "OnPurchaseClickedAfterTutorial");
		Assert.Equal("You don't have all of the treasure required to upgrade this crewmate.", popup.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		mGame.Frames(10);

		Reload();
		Assert.True(Crew("Pirate_Navigator").Recruited);
		Assert.Equal("Pirate_Captain_Up", Crew("Pirate_Captain").Data.KFFID);
		Assert.Equal((pearls - 2, rubies - 3, idols - 1), (Treasure("Gem_Pearl"), Treasure("Gem_Ruby"), Treasure("Gold_Idol")));
	}

	/// <summary>The blacksmith takes the coins one level of the gunner's armor costs and raises that armor (not the
	/// captain's) to the next level, as the server does; it goes on levelling the gunner's gear until the coins are short
	/// of the next level's cost, and then refuses.</summary>
	[Fact]
	public void BlacksmithSpendsCoinsOnAGearLevelAndRefusesWhenCoinsAreShort()
	{
		OpenCrewDetails("Pirate_Gunner");
		mGame.Tap("CrewDetailsController", "ClickArmorButton");
		CrewDetailsController details = CrewDetailsController.Instance;
		Pirate gunner = Crew("Pirate_Gunner");
		int coins = Save.Coins, captainXp = Crew("Pirate_Captain").ArmorXP;
		RewardType slot = RewardType.Armor;
		XPLevelData level = GearXPTable.Instance.GetLevelData(gunner.ArmorXP, gunner.Armor.MaxLevel);
		Assert.Equal(level.mBlacksmithCostToPassCurrentLevel.ToString(), details.GearDetailBlacksmithCost.text);

		void Level()
		{
			int xp = gunner.GetGearXP(slot), gain = level.mRemainingXPToLevelUp;
			mGame.Tap("CrewDetailsController", "OnBlacksmithClickedAfterTutorial");
			mGame.RunUntil(() => gunner.GetGearXP(slot) == xp + gain && BridaFenInterface.UpdatedUserData == string.Empty && !UICamera.IsInputLocked());
		}

		Level();
		Assert.Equal(coins - level.mBlacksmithCostToPassCurrentLevel, Save.Coins);
		Assert.Equal(Save.Coins.ToString(), details.GearDetailPlayerCoins.text);
		Assert.Equal(captainXp, Crew("Pirate_Captain").ArmorXP);

		while (true)
		{
			level = GearXPTable.Instance.GetLevelData(gunner.GetGearXP(slot), gunner.GetGearItem(slot).MaxLevel);
			if (level.mIsAtMaxLevel)
			{
				Assert.NotEqual(RewardType.Accessory, slot);
				slot = slot == RewardType.Armor ? RewardType.Weapon : RewardType.Accessory;
				mGame.Tap("CrewDetailsController", "Click" + slot + "Button");
			}
			else if (level.mBlacksmithCostToPassCurrentLevel <= Save.Coins)
				Level();
			else
				break;
		}
		(int, int) kept = (gunner.GetGearXP(slot), Save.Coins);
		mGame.Tap("CrewDetailsController", "OnBlacksmithClickedAfterTutorial");
		Assert.Equal("You don't have enough Silver Coins to improve this item.", SimplePopupController.Instance.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		mGame.Frames(10);
		Assert.Equal(kept, (gunner.GetGearXP(slot), Save.Coins));
	}

	/// <summary>On the stage's edit deck, a crew card dragged onto another's spot swaps the two, OK keeps the ship
	/// on the device; the brig is offered for gold, which the unpaid bank refuses.</summary>
	[Fact]
	public void EditDeckSwapsTwoCrewmatesKeepsTheShipAndRefusesTheBrigUnpaid()
	{
		Tap(UnityEngine.Object.FindObjectsOfType(typeof(QuestMapNode)).Cast<QuestMapNode>().First(n => n.GetQuestData().DeNAID == 1), "OnNodeClicked");
		mGame.Tap("QuestMapController", "OnClickEditDeck");
		EditDeckController deck = EditDeckController.Instance;
		WaitIdle();
		Ship ship = PlayerInfoScript.GetInstance().GetCurrentShip();
		List<Ship.AssignedPirate> crew = ship.AssignedPirates.ToList();
		CrewListDragDropItem card = deck.CrewListReparentTarget.GetComponentsInChildren<CrewListDragDropItem>().First(c => c.GetPirateData() == crew[0].mPirate);
		Transform spot = deck.EditDeckShipSpawnNode.GetComponentsInChildren<Transform>().First(t => t.name == "Button_Postion_" + (crew[1].mSlot + 1) + "_CrewMate");
		try
		{
			Vector3 move = spot.position - card.transform.position;
			Program.Drag(new[] { "drag", "CrewListDragDropItem", Index(card).ToString(),
				move.x.ToString(CultureInfo.InvariantCulture), move.y.ToString(CultureInfo.InvariantCulture), "UIDragDropContainer", "0" });
			Assert.True(deck.EditDeckOKButton.gameObject.activeSelf);
			mGame.Tap("EditDeckController", "OnClickOk");
			Assert.Equal(crew[1].mSlot, ship.AssignedPirates.Find(a => a.mPirate == crew[0].mPirate).mSlot);
			Assert.Equal(crew[0].mSlot, ship.AssignedPirates.Find(a => a.mPirate == crew[1].mPirate).mSlot);
			Dictionary<string, object> saved = (Dictionary<string, object>)((List<object>)((Dictionary<string, object>)Json.Deserialize(PlayerPrefs.GetString("PlayerInfo")))["Ships"])[Save.Ships.IndexOf(ship)];
			List<object> savedCrew = (List<object>)saved["Crew"], savedSlots = (List<object>)saved["Slots"];
			Assert.Equal(crew[1].mSlot, Convert.ToInt32(savedSlots[savedCrew.IndexOf((long)Save.Pirates.IndexOf(crew[0].mPirate))]));

			int premium = Save.PremiumCoins;
			Ship brig = PlayerInfoScript.GetInstance().GetShip("Ship_Brig");
			mGame.Tap("QuestMapController", "OnClickEditDeck");
			WaitIdle();
			mGame.Tap("EditDeckController", "OnNextShipClicked");
			Assert.Equal("Brig", deck.CrewListShipName.text);
			Assert.True(deck.EditDeckPurchaseButton.gameObject.activeSelf);
			mGame.Tap("EditDeckController", "OnPurchaseClicked");
			Assert.Equal("Do you want to purchase Brig for " + brig.Data.PurchaseCost + " Gold Coins?", SimplePopupController.Instance.MessageLabel.text);
			mGame.Tap("SimplePopupController", "OnOkClicked");
			WaitIdle();
			Assert.False(brig.Purchased);
			Assert.Equal(premium, Save.PremiumCoins);
			Assert.Equal(premium.ToString(), deck.EditDeckPlayerCoins.text);
			mGame.Tap("EditDeckController", "OnPrevShipClicked");
		}
		finally
		{
			ship.AssignedPirates.Clear();
			crew.ForEach(a => ship.AssignPirate(a.mPirate, a.mSlot));
			PlayerInfoScript.GetInstance().Save();
		}
	}
}
