using UnityEngine;
using Xunit;

[Collection("Jobs")]
public class JobsBootTests
{
	readonly GameSession mGame;

	public JobsBootTests(GameSession game) { mGame = game; }

	/// <summary>The platform starts, the guest signs in, the master data is downloaded and loaded, and the
	/// player's data from the server is on the map.</summary>
	[Fact]
	public void BootSignsInAsGuestAndShowsThePlayerOnTheMap()
	{
		Assert.True(BridaFenManager.GetInstance().IsLogin());
		Assert.True(QuestDataManager.Instance.IsLoaded);
		Assert.NotEmpty(PlayerInfoScript.GetInstance().SaveData.Pirates);
		Assert.Equal(PlayerInfoScript.GetInstance().SaveData.Coins.ToString(), QuestMapController.Instance.PlayerStandardCoins.text);
	}
}
