using UnityEngine;

/// <summary>
/// A row of the duel screen's opponent list; its fight button opens the match preparation against
/// that opponent.
/// </summary>
public class OpponentListItem : MonoBehaviour
{
	public UILabel Name;

	public UILabel Level;

	public UILabel RepPoints;

	public UISprite Portrait;

	public UITexture FlagTex;

	public GameObject Highlight;

	public GameObject FriendIcon;

	private BridaFenInterface.MatchmakingResult mMatch;

	/// <summary>
	/// highlight marks the first opponent suggested; isFriend a Facebook friend. The portrait is the
	/// opponent's first pirate.
	/// </summary>
	public void Populate(BridaFenInterface.MatchmakingResult match, bool highlight, bool isFriend)
	{
		mMatch = match;
		BridaFenInterface.LeaderboardEntry player = match.mPlayerEntry;
		Name.text = player.mPlayerName;
		Level.text = UserXPTable.Instance.GetCurrentLevel(player.mXp).ToString();
		RepPoints.text = player.mRepPoints.ToString();
		Highlight.SetActive(highlight);
		FriendIcon.SetActive(isFriend);
		if (match.mPirates.Count > 0)
		{
			Portrait.spriteName = PirateDataManager.Instance.GetData(match.mPirates[0].mID).HudSprite;
		}
		SQUtils.SetTexture(FlagTex.gameObject, "Icons_Flag/" + PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints(player.mRepPoints));
	}

	/// <summary>
	/// A shielded opponent can't be challenged until the shield is down.
	/// </summary>
	public void OnFightClicked()
	{
		if (mMatch.mPlayerEntry.mSecondsUntilAvailable > 0)
		{
			return;
		}
		DuelScreenController.Instance.ShowOpponentForMatch(mMatch);
	}
}
