using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The social jobs through the running program: the store and the bank against the unpaid bank, the friends
/// screen on a Facebook-linked session, the gift inbox, and the duel screen with a fight.</summary>
[Collection("Jobs")]
public class JobsSocialTests
{
	readonly GameSession mGame;

	public JobsSocialTests(GameSession game) { mGame = game; }

	/// <summary>The player's data (a struct, so read afresh).</summary>
	static PlayerData Save { get { return PlayerInfoScript.GetInstance().SaveData; } }

	/// <summary>The rows a screen's grid holds now.</summary>
	static T[] Live<T>(Component parent) where T : Component
	{
		return parent.GetComponentsInChildren<T>();
	}

	/// <summary>Links the guest to Facebook through the game's own path when the session is not linked yet.</summary>
	void LinkFacebook()
	{
		if (BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK)
			return;
		mGame.Tap("FriendListController", "OnClickFacebookUpgrade");
		mGame.RunUntil(() => BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK
			&& !HomeScreenController.Instance.LoadScreen.activeSelf && !LoadIconController.IsShowing(), 30f);
	}

	/// <summary>The store lists the server's offers and the bank's gold packs; a ship bought for gold goes to the
	/// bank, which is unpaid and refuses, so the ship stays unbought and the gold as it was.</summary>
	[Fact]
	public void StoreListsOffersAndTheUnpaidBankRefusesAShip()
	{
		Ship brig = Save.Ships.First(s => s.Unveiled && !s.Purchased);
		int gold = Save.PremiumCoins;
		StoreScreenController store = StoreScreenController.Instance;
		mGame.Tap("QuestMapController", "OnStoreButtonClicked");
		mGame.RunUntil(() => Live<StoreListItem>(store.BankGrid).Length > 0);
		Assert.Equal(BridaFenInterface.GetBattleEnergyRefillCostEntry().mCost.ToString(), Live<StoreListItem>(store.BattleEnergyGrid).Single().CostLabel.text);
		Assert.Equal(Save.Ships.Select(s => s.Data.Name), Live<StoreListItem>(store.ShipGrid).Select(r => r.ItemName.text));
		Assert.Equal("100 Gold Coins", Live<StoreListItem>(store.BankGrid).First().ItemName.text);

		Live<StoreListItem>(store.ShipGrid).Single(r => r.ItemName.text == brig.Data.Name).gameObject.SendMessage("OnClick");
		Assert.Equal("Do you want to purchase Brig for " + brig.Data.PurchaseCost + " Gold Coins?", SimplePopupController.Instance.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		Assert.True(LoadIconController.IsShowing());
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		Assert.Equal((false, gold, false), (brig.Purchased, Save.PremiumCoins, SimplePopupController.Instance.PopupRoot.activeSelf));
		mGame.Tap("StoreScreenController", "OnClose");
		mGame.Frames(1);
		Assert.Empty(Live<StoreListItem>(store.ShipGrid));
	}

	/// <summary>The store's rows refuse before any purchase: an owned ship does nothing, a locked one says so, and a refill at
	/// full battle energy is turned down.</summary>
	[Fact]
	public void StoreRowsRefuseOwnedAndLockedShipsAndARefillAtFullEnergy()
	{
		StoreScreenController store = StoreScreenController.Instance;
		mGame.Tap("QuestMapController", "OnStoreButtonClicked");
		mGame.RunUntil(() => Live<StoreListItem>(store.BankGrid).Length > 0);
		StoreListItem Row(System.Func<Ship, bool> which) =>
			Live<StoreListItem>(store.ShipGrid).Single(r => r.ItemName.text == Save.Ships.First(which).Data.Name);

		Row(s => s.Purchased).gameObject.SendMessage("OnClick");
		Assert.False(SimplePopupController.Instance.PopupRoot.activeSelf);
		Row(s => !s.Unveiled).gameObject.SendMessage("OnClick");
		Assert.Equal("You have not yet unlocked this ship.", SimplePopupController.Instance.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		// Energy spent in a duel comes back with time: the player waits for it.
		for (int wait = 0; wait < 360 && Save.BattleEnergy < KeyValuesDataManager.Instance.GetMaxBattleEnergy(); wait++)
			EngineLoop.RunFrame(10f);
		Live<StoreListItem>(store.BattleEnergyGrid).Single().gameObject.SendMessage("OnClick");
		Assert.Equal("You are already at maximum Battle Energy.", SimplePopupController.Instance.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		mGame.Tap("StoreScreenController", "OnClose");
	}

	/// <summary>The bank lists the platform's gold packs; buying one is refused by the unpaid bank and the balance
	/// stays as it was.</summary>
	[Fact]
	public void BankListsGoldPacksAndRefusesThePurchase()
	{
		int balance = Save.PremiumCoins;
		BankScreenController bank = BankScreenController.Instance;
		mGame.Tap("QuestMapController", "ShowBank");
		mGame.RunUntil(() => Live<StoreListItem>(bank.BankGrid).Length > 0);
		Assert.Equal(new[] { "100 Gold Coins", "550 Gold Coins", "1200 Gold Coins" }, Live<StoreListItem>(bank.BankGrid).Select(r => r.ItemName.text));
		Assert.Equal("$0.99", Live<StoreListItem>(bank.BankGrid).First().BankItemCost.text);

		Live<StoreListItem>(bank.BankGrid).First().gameObject.SendMessage("OnClick");
		Assert.True(LoadIconController.IsShowing());
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		Assert.Equal(balance, Save.PremiumCoins);
		Assert.Equal(balance.ToString(), bank.GoldCoinCount.text);
		Assert.False(SimplePopupController.Instance.PopupRoot.activeSelf);
		mGame.Tap("BankScreenController", "OnClose");
	}

	/// <summary>On a Facebook-linked session the map shows a portrait only on a node where a friend is placed; the
	/// friends screen shows the friends' activity and the friends, those who play first; inviting one who does not play
	/// sends the invite and marks the row invited.</summary>
	[Fact]
	public void FriendsScreenListsFriendsAndInvitesOne()
	{
		LinkFacebook();
		FriendListController friends = FriendListController.Instance;
		mGame.RunUntil(() => QuestMapController.Instance.FriendsLockCollider.enabled);
		Assert.All(QuestMapController.Instance.MapNodes[0], node => Assert.Equal(node.DisplayedFriendId != null, node.FriendPortraitObject.activeSelf));
		mGame.Tap("QuestMapController", "OnFriendsButtonClicked");
		mGame.RunUntil(() => Live<FriendListItem>(friends.FriendsListSpawnParent).Length > 0 && !LoadIconController.IsShowing());

		FriendActivityItem[] activity = Live<FriendActivityItem>(friends.FriendActivityGrid);
		Assert.Contains(activity, a => a.Action.text == "[FF0000]Needs help with Bonus Stage!");
		FriendListItem[] rows = Live<FriendListItem>(friends.FriendsListSpawnParent).OrderByDescending(r => r.transform.localPosition.y).ToArray();
		Assert.StartsWith("Active ", rows[0].LastAccess.text);
		FriendListItem invitee = rows.Last(r => r.InviteButton.activeSelf);
		Assert.False(invitee.LastAccess.gameObject.activeSelf);

		invitee.gameObject.SendMessage("OnClickInvite");
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		Assert.True(invitee.InvitedLabel.activeSelf);
		Assert.False(invitee.InviteButton.activeSelf);
		Assert.Equal(BridaFenInterface.FriendInviteState.AlreadyInvited,
			BridaFenInterface.mFriendsList.Single(f => f.mName == invitee.Name.text).mInviteState);
		mGame.Tap("FriendListController", "HidePanel");
	}

	/// <summary>A gift's row claims it: the server grants its coins, which the reply brings, and the gift leaves the
	/// inbox.</summary>
	[Fact]
	public void ClaimingAGiftGrantsItsRewardAndRemovesIt()
	{
		BridaFenInterface.UnclaimedGift gift = Save.Gifts.First(g => g.mGiftType == BridaFenInterface.GiftType.CurrencyGift && g.mValue == 1001);
		int coins = Save.Coins;
		GameObject row = (GameObject)Object.Instantiate(EngineLoop.Prefab(typeof(GiftListItem), "GiftListItem"));
		row.GetComponent<GiftListItem>().Populate(gift);
		Assert.Equal(gift.mName, row.GetComponent<GiftListItem>().Name.text);

		row.SendMessage("OnClick");
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		Assert.Equal(coins + gift.mQuantity, Save.Coins);
		Assert.DoesNotContain(gift, Save.Gifts);
		Object.Destroy(row);
	}

	/// <summary>The duel screen, open since the player's PvP tutorial is done, shows the rank and the player's rep;
	/// matchmaking, friends and rivals fill the opponent list, the history shows past duels and the leaderboards their
	/// reward history.</summary>
	[Fact]
	public void DuelScreenListsOpponentsHistoryAndLeaderboards()
	{
		LinkFacebook();
		DuelScreenController duel = DuelScreenController.Instance;
		Assert.True(QuestMapController.Instance.DuelLockCollider.enabled);
		mGame.Tap("QuestMapController", "OnDuelButtonClicked");
		mGame.RunUntil(() => duel.WeeklyRanking.text != string.Empty && !LoadIconController.IsShowing());
		Assert.Equal(PlayerInfoScript.GetInstance().SaveData.PlayerRank.ToString(), duel.WeeklyRanking.text);

		mGame.Tap("DuelScreenController", "OnMatchmakeClicked");
		mGame.RunUntil(() => Live<OpponentListItem>(duel.OpponentPickerList).Length > 0 && !LoadIconController.IsShowing());
		Assert.Equal(5, Live<OpponentListItem>(duel.OpponentPickerList).Length);
		mGame.Tap("DuelScreenController", "OnFriendsTabClicked");
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		mGame.Frames(1);
		Assert.All(Live<OpponentListItem>(duel.OpponentPickerList), o => Assert.True(o.FriendIcon.activeSelf));
		mGame.Tap("DuelScreenController", "OnRivalsTabClicked");
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		mGame.Frames(1);
		Assert.Contains(Live<OpponentListItem>(duel.OpponentPickerList), o => o.Name.text == "Red Anne");

		mGame.Tap("DuelScreenController", "OnHistoryClicked");
		mGame.RunUntil(() => Live<DuelHistoryEntryScript>(duel.DuelHistoryList).Length > 0 && !LoadIconController.IsShowing());
		Assert.Contains(Live<DuelHistoryEntryScript>(duel.DuelHistoryList), h => h.Result.text == "Challenged me and lost");
		Assert.StartsWith("Duel Record: ", duel.DuelHistoryStats.text);

		LeaderboardsController.RewardHistory = null;
		mGame.Tap("DuelScreenController", "OnClickLeaderboards");
		mGame.RunUntil(() => LeaderboardsController.FriendsLeaderboard != null && !LoadIconController.IsShowing());
		Assert.NotEmpty(LeaderboardsController.RewardHistory);
		Assert.Contains(LeaderboardsController.FriendsLeaderboard, e => e.mPlayerName == Save.PlayerName);
	}

	/// <summary>A fight against a matched opponent, with the crew the ship carries from the start: pvp/start spends a battle
	/// energy and the duel's battle begins; quitting it loses the duel and brings the player back to the duel screen.
	/// The store's refill of that energy, for gold, is then refused by the unpaid bank.</summary>
	[Fact]
	public void AFightSpendsBattleEnergyThatTheUnpaidBankWillNotRefill()
	{
		mGame.Tap("QuestMapController", "OnDuelButtonClicked");
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		mGame.Tap("DuelScreenController", "OnMatchmakeClicked");
		mGame.RunUntil(() => Live<OpponentListItem>(DuelScreenController.Instance.OpponentPickerList).Length > 0 && !LoadIconController.IsShowing());
		// An opponent fought lately is shielded and cannot be challenged; the first one open is.
		OpponentListItem opponent = Live<OpponentListItem>(DuelScreenController.Instance.OpponentPickerList).First(o =>
		{
			o.gameObject.SendMessage("OnFightClicked");
			return DuelScreenController.Instance.PrepName2.text == o.Name.text;
		});
		int energy = Save.BattleEnergy;
		mGame.Tap("DuelScreenController", "OnClickFight");
		mGame.RunUntil(() => BattleHudController.Instance != null, 30f);
		int spent = Save.BattleEnergy;
		Assert.True(spent < energy);
		Assert.Equal(opponent.Name.text, PlayerInfoScript.GetInstance().StateData.mCurrentPvpOpponent.mPlayerEntry.mPlayerName);
		Assert.True(PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest.IsPvp);

		mGame.Tap("BattleHudController", "ShowPauseQuitConfirmation");
		mGame.Tap("SimplePopupController", "OnOkClicked");
		mGame.RunUntil(() => Application.loadedLevelName == Scenes.FrontEnd && QuestMapController.Instance != null
			&& !PlayerInfoScript.GetInstance().StateData.mReturningFromPvpBattle && !LoadIconController.IsShowing(), 30f);
		Assert.NotEqual(string.Empty, DuelScreenController.Instance.WeeklyRanking.text);

		mGame.Tap("QuestMapController", "OnStoreButtonClicked");
		mGame.RunUntil(() => Live<StoreListItem>(StoreScreenController.Instance.BattleEnergyGrid).Length > 0 && !LoadIconController.IsShowing());
		Live<StoreListItem>(StoreScreenController.Instance.BattleEnergyGrid).Single().gameObject.SendMessage("OnClick");
		Assert.Equal("Do you want to refill your Battle Energy for " + BridaFenInterface.GetBattleEnergyRefillCostEntry().mCost + " Gold Coins?",
			SimplePopupController.Instance.MessageLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		Assert.True(LoadIconController.IsShowing());
		mGame.RunUntil(() => !LoadIconController.IsShowing());
		Assert.Equal((spent, false), (Save.BattleEnergy, SimplePopupController.Instance.PopupRoot.activeSelf));
		mGame.Tap("StoreScreenController", "OnClose");
	}
}
