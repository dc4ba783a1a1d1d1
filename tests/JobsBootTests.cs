using UnityEngine;
using Xunit;

[Collection("Jobs")]
public class JobsBootTests
{
	readonly GameSession mGame;

	public JobsBootTests(GameSession game) { mGame = game; }

	/// <summary>J1-J3: the platform starts, the guest signs in, the master data is downloaded and loaded, and the
	/// player's data from the server is on the map.</summary>
	[Fact]
	public void BootSignsInAsGuestAndShowsThePlayerOnTheMap()
	{
		BridaFenManager manager = BridaFenManager.GetInstance();
		Assert.Equal(BridaFenManager.LoginType.LOGIN_GUEST, manager.GetLoginType());
		Assert.True(QuestDataManager.Instance.IsLoaded);
		Assert.Equal(500, PlayerInfoScript.GetInstance().SaveData.Coins);
		Assert.Equal("500", QuestMapController.Instance.PlayerStandardCoins.text);
	}
}
