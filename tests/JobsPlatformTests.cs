using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MiniJSON;
using UnityEngine;
using Xunit;

/// <summary>The platform jobs through the running program: sign-in and sign-out, the master data version gate, the
/// player's data from the server, the Facebook link, news, tutorial saves, analytics and the network log, and the scene
/// flow with the busy icon and the back key.</summary>
[Collection("Jobs")]
public class JobsPlatformTests
{
	readonly GameSession mGame;

	public JobsPlatformTests(GameSession game) { mGame = game; }

	static BridaFenManager Manager { get { return BridaFenManager.GetInstance(); } }

	static SimplePopupController Popup { get { return Singleton<SimplePopupController>.Instance; } }

	/// <summary>The player's kept data (a struct: read it afresh).</summary>
	static PlayerData Data { get { return PlayerInfoScript.GetInstance().SaveData; } }

	/// <summary>
	/// Waits until no server call or picture download is under way, as before a player's tap (the busy icon locks input
	/// meanwhile): the client has one request in flight at a time.
	/// </summary>
	void WaitUntilIdle()
	{
		mGame.Frames(2);
		mGame.RunUntil(() => !LoadIconController.IsShowing() && Manager.IsImageFetchProcessEnd()
			&& CyreRia.BridaFenWebApi.gAccessResultCode != BridaFenInterface.ServerResultCode.Uninitialized
			&& CyreRia.BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.Uninitialized
			&& QuestMapController.Instance.MapNodes.SelectMany(nodes => nodes).All(node => string.IsNullOrEmpty(node.WaitingToLoadFriendIconId)));
	}

	/// <summary>Waits for the home screen to sign in again and show the map, and for the map's own calls.</summary>
	void WaitForTheMap()
	{
		mGame.RunUntil(() => !HomeScreenController.Instance.LoadScreen.activeSelf && PlayerInfoScript.GetInstance().isInitialized);
		WaitUntilIdle();
	}

	/// <summary>The player's data as the server has it now (gamer/state), the Gamer part.</summary>
	Dictionary<string, object> ServerGamer()
	{
		Manager.FetchFullUserData();
		mGame.RunUntil(() => Manager.CheckUserDataLoadStatus());
		Dictionary<string, object> reply = (Dictionary<string, object>)Json.Deserialize(Manager.GetUserData());
		return (Dictionary<string, object>)((Dictionary<string, object>)reply["updated"])["Gamer"];
	}

	/// <summary>Waits for the tutorial save's reply and for the manager to hand on its result.</summary>
	void WaitForTutorialSave()
	{
		mGame.RunUntil(() => BridaFenTutorial.BridaFenTutorialObject.TutorialStatus() != BridaFenManager.StatusCode.IN_PROGRESS
			&& CyreRia.BridaFenWebApi.gResultCode == BridaFenInterface.ServerResultCode.Uninitialized);
	}

	/// <summary>Signing out ends the session; signing in again with the same login type gives a session the server
	/// takes.</summary>
	[Fact]
	public void SigningOutAndInAgainKeepsTheLoginType()
	{
		WaitUntilIdle();
		BridaFenManager.LoginType type = Manager.GetLoginType();
		Manager.SetLogout();
		Manager.Logout();
		mGame.RunUntil(() => BridaFenLogin.BridaFenLoginObject.IsReady());
		Assert.Equal((false, true, BridaFenManager.LoginType.LOGIN_NONE), (Manager.IsLogin(), Manager.LogoutSuccess(), Manager.GetLoginType()));

		Manager.Login(type);
		mGame.RunUntil(() => Manager.CheckLoginCompleteStatus() == BridaFenManager.StatusCode.SUCCESS);
		Assert.Equal((true, type), (Manager.IsLogin(), Manager.GetLoginType()));
		Assert.Equal(Data.PlayerName, ServerGamer()["nickname"]);
		Assert.Equal((BridaFenManager.StatusCode.SUCCESS, false), (Manager.CheckLoginCompleteStatus(), Popup.PopupRoot.activeSelf));
	}

	/// <summary>A second start, with the platform's memory gone but the same device folder, restores the platform's
	/// session instead of signing in anew, and the server takes the session.</summary>
	[Fact]
	public void ASecondStartRestoresThePlatformsSession()
	{
		WaitUntilIdle();
		foreach (string field in new[] { "sUserId", "sLoginType" })
			typeof(Mobage.SocialService).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		BridaFenLogin.BridaFenLoginObject.InitializeBridaFen();
		mGame.RunUntil(() => Manager.CheckLoginCompleteStatus() == BridaFenManager.StatusCode.SUCCESS);
		Assert.True(Manager.IsReEstablished());
		Assert.Equal(Data.PlayerName, ServerGamer()["nickname"]);
	}

	/// <summary>The server's master data has moved on: a call is refused with the version, the game takes it, goes
	/// home, signs in again and downloads the master data again.</summary>
	[Fact]
	public void AMasterDataVersionConflictSendsTheGameHomeToDownloadItAgain()
	{
		WaitUntilIdle();
		int version = Manager.GetMasterVersionNo();
		string table = Path.Combine(TFUtils.GetPersistentAssetsPath(), "Blueprints", "World.json");
		File.Delete(table);
		BridaFenLogin.MasterVersionNo = version - 1;

		mGame.Tap("QuestMapController", "OnGachaChestClicked");
		mGame.RunUntil(() => Popup.PopupRoot.activeSelf);
		Assert.Equal(("Game Updated", "The game server has been updated. Returning to the home screen.", version, true),
			(Popup.TitleLabel.text, Popup.MessageLabel.text, Manager.GetMasterVersionNo(), Manager.WasVersionMismatch));

		mGame.Tap("SimplePopupController", "OnOkClicked");
		Assert.True(HomeScreenController.Instance.LoadScreen.activeSelf);
		WaitForTheMap();
		Assert.True(File.Exists(table));
		Assert.Equal((version, false, true), (Manager.GetMasterVersionNo(), Manager.WasVersionMismatch, QuestDataManager.Instance.IsLoaded));
	}

	/// <summary>An outdated client is held at the update prompt: its OK opens the store and asks again, and the
	/// back key does the same.</summary>
	[Fact]
	public void AnOutdatedClientIsHeldAtTheUpdatePrompt()
	{
		WaitUntilIdle();
		string clientVersion = ServerManager.ClientVersion;
		ServerManager.ClientVersion = "0.9.0";
		try
		{
			mGame.Tap("QuestMapController", "OnGachaChestClicked");
			mGame.RunUntil(() => Popup.PopupRoot.activeSelf);
			string update = "A new version of the game is available. Please download the new version and restart the game.";
			Assert.Equal(("Game Updated", update), (Popup.TitleLabel.text, Popup.MessageLabel.text));

			mGame.Tap("SimplePopupController", "OnOkClicked");
			mGame.Frames(1);
			Assert.Equal((true, update), (Popup.PopupRoot.activeSelf, Popup.MessageLabel.text));
			EngineLoop.PressKey(KeyCode.Escape);
			mGame.Frames(1);
			Assert.Equal((true, update), (Popup.PopupRoot.activeSelf, Popup.MessageLabel.text));
		}
		finally
		{
			ServerManager.ClientVersion = clientVersion;
			Popup.HideImmediately();
		}
	}

	/// <summary>A reply's delta (a silver key spin's, as the gacha screen asks for it) changes only what it carries;
	/// a full reload from gamer/state puts back what the device's copy lost.</summary>
	[Fact]
	public void ThePlayersDataComesFromTheServerAsADeltaAndWhole()
	{
		WaitUntilIdle();
		int keys = Data.StandardKeys;
		int ships = Data.Ships.Count(ship => ship.Purchased);

		object spun = null;
		Manager.GachaNonCostSpin(result => { spun = result; BridaFenInterface.OkToUpdateUserData(); }, 1, 1);
		mGame.RunUntil(() => spun != null);
		Assert.Equal((keys - 1, ships), (Data.StandardKeys, Data.Ships.Count(ship => ship.Purchased)));

		PlayerInfoScript.GetInstance().SaveData.StandardKeys = 0;
		BridaFenInterface.FetchFullUserDataAgain();
		mGame.RunUntil(() => Manager.CheckUserDataLoadStatus());
		BridaFenInterface.UpdateInitialUserData();
		mGame.Frames(1);
		Assert.Equal((keys - 1, ships), (Data.StandardKeys, Data.Ships.Count(ship => ship.Purchased)));
		Assert.Equal((keys - 1).ToString(), QuestMapController.Instance.PlayerStandardKeys.text);
	}

	/// <summary>Linking Facebook from the friends screen goes home, connects the account and signs it in with
	/// Facebook; the map then shows the player's Facebook friends at their stages. Linking again does the same.</summary>
	[Fact]
	public void LinkingFacebookSignsTheAccountInWithFacebook()
	{
		WaitUntilIdle();
		mGame.Tap("FriendListController", "OnClickFacebookUpgrade");
		Assert.True(HomeScreenController.Instance.LoadScreen.activeSelf);
		WaitForTheMap();
		Assert.Equal((true, false, BridaFenManager.LoginType.LOGIN_FACEBOOK), (Manager.CheckUpgrade(), Manager.CheckUpgradeError(), Manager.GetLoginType()));
		Assert.NotEmpty(BridaFenLogin.BridaFenLoginObject.FBToken);
		Assert.NotEmpty(BridaFenInterface.mFriendsList);
		Assert.Contains(QuestMapController.Instance.MapNodes.SelectMany(nodes => nodes), node => node.DisplayedFriendId != null);
	}

	/// <summary>The News table loads with the master data, and the map's news check finds its news unread (the
	/// game never marks news read).</summary>
	[Fact]
	public void TheNewsTableLoadsAndTheMapFindsItsNewsUnread()
	{
		WaitUntilIdle();
		List<int> unread = ((List<object>)Json.Deserialize(Manager.GetJson("News"))).Select(row => Convert.ToInt32(((Dictionary<string, object>)row)["id"]))
			.Where(id => !Data.ReadNewsItems.Contains(id)).ToList();
		Assert.NotEmpty(unread);
		mGame.Tap("QuestMapController", "CheckNews");
		Assert.True(Data.AnyUnreadNews);
	}

	/// <summary>At a new player's first step the popup shows the step's text; its tap moves the tutorial on and saves
	/// it on the server (with the PvP tutorial's bit, 2, while that one is under way) and on the device. Finishing the PvP
	/// tutorial saves its bit.</summary>
	[Fact]
	public void ATappedTutorialStepIsSavedOnTheServer()
	{
		WaitUntilIdle();
		TutorialController tutorial = TutorialController.GetInstance();
		TutorialState start = tutorial.GetTutorialState();
		PvpTutorialState pvpStart = tutorial.GetPvpTutorialState();
		tutorial.GoToPvpTutorialState(PvpTutorialState.PvpScreenGuide, false, false);
		tutorial.GoToTutorialState(TutorialState.JustStarted, false, false);
		try
		{
			Assert.True(tutorial.PopupLabel.gameObject.activeInHierarchy);
			Assert.Equal(TutorialDataManager.Instance.GetData("JustStarted").PopupText, tutorial.PopupLabel.text);
			mGame.Tap("TutorialController", "OnPopupClicked");
			Assert.Equal((TutorialState.Battle1, (int)TutorialState.Battle1), (tutorial.GetTutorialState(), Data.TutorialState));
			WaitForTutorialSave();
			List<object> states = (List<object>)ServerGamer()["tutorialStates"];
			Assert.Equal(((int)TutorialState.Battle1, 0), (Convert.ToInt32(states[0]), Convert.ToInt32(states[1]) & 2));
			Dictionary<string, object> device = (Dictionary<string, object>)Json.Deserialize(PlayerPrefs.GetString("PlayerInfo"));
			Assert.Equal((int)TutorialState.Battle1, Convert.ToInt32(device["TutorialState"]));

			// The duel screen's guide ends, then the PvP battle's HUD finishes the tutorial.
			mGame.Tap("DuelScreenController", "OnTutorialGuideFinished");
			Assert.Equal(PvpTutorialState.PvpBattle, tutorial.GetPvpTutorialState());
			tutorial.AdvancePvpState();
			WaitForTutorialSave();
			Assert.Equal((PvpTutorialState.TutorialFinished, 2), (tutorial.GetPvpTutorialState(), Convert.ToInt32(((List<object>)ServerGamer()["tutorialStates"])[1]) & 2));
		}
		finally
		{
			tutorial.GoToPvpTutorialState(pvpStart, false, false);
			tutorial.GoToTutorialState(start, true, false);
			WaitForTutorialSave();
		}
	}

	/// <summary>A tutorial step reaches the platform's analytics (one reported in the same frame is dropped), and a
	/// server call's request and reply are written to the network log.</summary>
	[Fact]
	public void StepsGoToAnalyticsAndServerCallsToTheNetworkLog()
	{
		WaitUntilIdle();
		List<Mobage.Analytics.ReportedEvent> events = Mobage.Analytics.ReportedEvents;
		mGame.Frames(1);
		int reported = events.Count;
		TutorialController.GetInstance().ReportAnalytics(TutorialState.Battle2);
		TutorialController.GetInstance().ReportAnalytics(TutorialState.EditDeck);
		mGame.Frames(2);
		Assert.Equal(new[] { "game:tutorial_battle2|3| " }, events.Skip(reported).Select(e => e.ToString()));

		BridaFenInterface.SaveTutorialProgress(null);
		WaitForTutorialSave();
		mGame.Frames(2);
		string log = File.ReadAllText(Path.Combine(Application.persistentDataPath, BridaFenMasterData.LOG_FOLDER, "network.log"));
		string states = "[" + Data.TutorialState + ",";
		Assert.Contains(" SendJson tutorialstate: {\"states\":" + states, log);
		Assert.Contains(" ReceiveJson tutorialstate: {\"success\":true", log);
	}

	/// <summary>With the server in maintenance the chest list fails; OK on the maintenance popup hands the map
	/// the failed list, and the map stays.</summary>
	[Fact]
	public void OkOnTheMaintenancePopupHandsTheMapAFailedChestList()
	{
		WaitUntilIdle();
		int errors = EngineLoop.Exceptions.Count;
		mGame.TapInMaintenance("QuestMapController", "OnGachaChestClicked");
		Assert.Equal("Under Mainenance", Popup.TitleLabel.text);
		mGame.Tap("SimplePopupController", "OnOkClicked");
		mGame.Frames(1);
		Assert.Equal((errors, false, false), (EngineLoop.Exceptions.Count, Popup.PopupRoot.activeSelf, LoadIconController.IsShowing()));
	}

	/// <summary>A call to a server that cannot be reached runs under the busy icon, which locks input, and ends in
	/// the server error popup; the back key answers it with Quit, and the game goes home and signs in again under the
	/// load screen and the busy icon.</summary>
	[Fact]
	public void TheBackKeyQuitsAServerErrorAndTheGameSignsInAgain()
	{
		WaitUntilIdle();
		BridaFenManager.LoginType type = Manager.GetLoginType();
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		closed.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/");
		try
		{
			mGame.Tap("QuestMapController", "OnGachaChestClicked");
			Assert.True(LoadIconController.IsShowing() && UICamera.IsInputLocked());
			mGame.RunUntil(() => Popup.PopupRoot.activeSelf);
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		}
		mGame.RunUntil(() => !LoadIconController.IsShowing() && !UICamera.IsInputLocked(), 5f);
		Assert.Equal(("Server Error", "Retry", "Quit", false, false),
			(Popup.TitleLabel.text, Popup.OkButtonLabel.text, Popup.CancelButtonLabel.text, LoadIconController.IsShowing(), UICamera.IsInputLocked()));

		EngineLoop.PressKey(KeyCode.Escape);
		mGame.Frames(1);
		Assert.Equal((false, true, true), (Popup.PopupRoot.activeSelf, HomeScreenController.Instance.LoadScreen.activeSelf, UICamera.IsInputLocked()));
		WaitForTheMap();
		Assert.Equal((BridaFenManager.StatusCode.SUCCESS, type), (Manager.CheckLoginCompleteStatus(), Manager.GetLoginType()));
	}
}
