using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The player: quests and worlds opened by stars, craft items, a ship's crew, the popup's priority.</summary>
[Collection("Engine")]
public class PlayerTests : IDisposable
{
	public PlayerTests()
	{
		EngineLoop.Reset();
		EngineLoop.PersistentDataPath = Path.Combine(Path.GetTempPath(), "player-tests-" + Guid.NewGuid().ToString("N"));
		Dictionary<string, string> tables = new Dictionary<string, string>();
		CyreRia.Utils.DevideToIndividualJsons(File.ReadAllText(DataTests.MasterDataFile()), tables);
		foreach (KeyValuePair<string, string> table in tables)
		{
			CyreRia.Utils.SaveFile(Path.Combine(TFUtils.GetPersistentAssetsPath(), "Blueprints", table.Key + ".json"), table.Value);
		}
		DataManager.LoadAll();
	}

	public void Dispose()
	{
		EngineLoop.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		EngineLoop.Reset();
	}

	static T Part<T>() where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	static PlayerInfoScript NewPlayer()
	{
		PlayerInfoScript player = Part<PlayerInfoScript>();
		player.InitSaveData();
		return player;
	}

	/// <summary>A gamer/state reply (timestamp 1000), applied as the boot applies the sign-in's user data.</summary>
	static void ApplyUserData(string gamer, string progress)
	{
		BridaFenLogin.BridaFenLoginObject.RequestGamerStatusCB("{\"success\":true,\"timestamp\":1000,\"result\":{},\"updated\":{\"Gamer\":"
			+ gamer + ",\"GamerProgress\":" + progress + "}}");
		BridaFenInterface.UpdateInitialUserData();
	}

	static QuestData Quest(int id)
	{
		return QuestDataManager.Instance.GetData(id);
	}

	[Fact]
	public void StarsOpenTheNextQuestAndTheServersProgressOpensItsWorld()
	{
		PlayerInfoScript player = NewPlayer();
		ApplyUserData("{}", "{\"stages\":{\"1\":{\"stars\":3},\"2\":{\"stars\":1}}}");

		Assert.Equal((2, 3, 1, 0), (player.SaveData.TopCompletedQuestIndex, player.GetQuestStars(1), player.GetQuestStars(2), player.GetQuestStars(3)));
		Assert.Equal((true, true, false), (player.IsQuestUnlocked(Quest(1)), player.IsQuestUnlocked(Quest(3)), player.IsQuestUnlocked(Quest(4))));
		Assert.Equal((true, false), (player.IsWorldUnlocked(1), player.IsWorldUnlocked(2)));

		// A win keeps the best star count of the quest and opens the one after it.
		player.StateData.mCurrentActiveQuest = Quest(3);
		player.OnCurrentQuestComplete(2);
		player.OnCurrentQuestComplete(1);
		Assert.Equal((2, 3, true), (player.GetQuestStars(3), player.SaveData.TopCompletedQuestIndex, player.IsQuestUnlocked(Quest(4))));

		// The server's progress through world 1 opens world 2, where the next quest is.
		ApplyUserData("{}", "{\"stages\":{\"1\":{\"stars\":3},\"2\":{\"stars\":1},\"3\":{\"stars\":2},\"4\":{\"stars\":1},\"5\":{\"stars\":1},\"6\":{\"stars\":1}}}");
		Assert.Equal((true, true, false), (player.IsWorldUnlocked(2), player.IsQuestUnlocked(Quest(7)), player.IsQuestUnlocked(Quest(8))));
	}

	[Fact]
	public void CraftItemsAreCountedFromTheServerAndARecruitTakesItsRecipe()
	{
		PlayerInfoScript player = NewPlayer();
		// The captain recruited, the navigator (two pearls, 4002) unveiled; 500 coins (1001).
		ApplyUserData("{\"characters\":{\"1\":{\"status\":2},\"4\":{\"status\":1}},\"items\":{\"4002\":{\"quantity\":3},\"1001\":{\"quantity\":500}}}", "{\"stages\":{}}");

		Assert.Equal((3, 0, 500), (player.GetOwnedCraftItemQuantity("Gem_Pearl"), player.GetOwnedCraftItemQuantity("Gem_Ruby"), player.SaveData.Coins));
		// The captain's upgrade wants rubies, an idol and his top level, so only the recruit shows.
		Assert.Equal((true, false), (player.AnyCrewPurchasesAvailable(), player.AnyCrewUpgradesAvailable()));

		player.GetPirate("Pirate_Navigator").Recruit();
		Assert.Equal((1, false), (player.GetOwnedCraftItemQuantity("Gem_Pearl"), player.AnyCrewPurchasesAvailable()));
	}

	static string[] Crew(Ship ship)
	{
		List<Ship.AssignedPirate> crew = new List<Ship.AssignedPirate>(ship.AssignedPirates);
		crew.Sort((x, y) => x.mSlot.CompareTo(y.mSlot));
		return crew.ConvertAll(a => a.mSlot + ":" + a.mPirate.Data.KFFID).ToArray();
	}

	[Fact]
	public void AShipsCrewKeepsRecruitedPiratesFillsUpFromThemAndIsKeptOnTheDevice()
	{
		PlayerInfoScript player = NewPlayer();
		// Captain, gunner and navigator recruited; the cook only unveiled.
		ApplyUserData("{\"characters\":{\"1\":{\"status\":2},\"2\":{\"status\":2},\"3\":{\"status\":1},\"4\":{\"status\":2}}}", "{\"stages\":{}}");
		Ship ship = player.GetCurrentShip();
		Assert.Equal("Ship_Sloop", ship.Data.KFFID);

		ship.AssignPirate(player.GetPirate("Pirate_Cook"), 0);
		ship.AssignPirate(player.GetPirate("Pirate_Navigator"), 2);
		ship.VerifyAgainstUnlockedPirates();
		string[] expected = { "0:Pirate_Captain", "1:Pirate_Gunner", "2:Pirate_Navigator" };
		Assert.Equal(expected, Crew(ship));

		// The deck is only kept on the device: a new start reads it back onto the player's own pirates.
		player.Save();
		EngineLoop.Reset();
		player = NewPlayer();
		Assert.Equal(expected, Crew(player.GetCurrentShip()));
		Assert.Same(player.GetPirate("Pirate_Gunner"), player.GetCurrentShip().AssignedPirates.Find(a => a.mSlot == 1).mPirate);
	}

	[Fact]
	public void AServerErrorPopupIsNotReplacedByANormalOne()
	{
		SimplePopupController popup = Part<SimplePopupController>();
		popup.PopupRoot = new GameObject("PopupRoot");
		popup.TitleLabel = Part<UILabel>();
		popup.MessageLabel = Part<UILabel>();
		popup.OkButtonLabel = Part<UILabel>();
		popup.CancelButtonLabel = Part<UILabel>();
		popup.CancelButton = new GameObject("Cancel");
		BridaFenManager manager = BridaFenManager.GetInstance();
		manager.ReadyToCheckErrors = true;

		// A failed request comes back: the manager asks to retry or quit, as a server error.
		CyreRia.BridaFenWebApi.gResultCode = BridaFenInterface.ServerResultCode.UnknownError;
		EngineLoop.RunFrame(0.02f);
		Assert.Equal(("Server Error", SimplePopupController.SERVER_ERROR, "Retry", "Quit", true),
			(popup.TitleLabel.text, popup.MessageLabel.text, popup.OkButtonLabel.text, popup.CancelButtonLabel.text, popup.PopupRoot.activeSelf));

		// A normal popup asked for meanwhile is dropped.
		EngineLoop.Reachability = NetworkReachability.NotReachable;
		Assert.False(manager.TestInternetConnection());
		Assert.Equal(("Server Error", SimplePopupController.SERVER_ERROR), (popup.TitleLabel.text, popup.MessageLabel.text));

		// Quitting in a battle asks again: one server error takes the other's place.
		Part<SceneFlowManager>().OverrideCurrentScene(SceneFlowManager.Scene.Battle);
		popup.OnCancelClicked();
		Assert.Equal(("Server Error", "Are you sure you want to quit? You will lose your progress in the current battle.", true),
			(popup.TitleLabel.text, popup.MessageLabel.text, popup.PopupRoot.activeSelf));
		Assert.Empty(EngineLoop.Exceptions);
	}
}
