/*
 * One row in the duel history list. Populate shows how long ago the duel was, the opponent's level
 * from XP, name and flag from rep points, a result line built from the challenger and win flags,
 * and a portrait from the first enemy pirate. While the opponent's shield time is positive, a
 * countdown replaces the rematch button, and OnRematchClicked opens a match against that opponent
 * only when no shield time remains.
 */
using UnityEngine;

public class DuelHistoryEntryScript : MonoBehaviour {

	public UILabel TimeAgo;
	public UISprite Portrait;
	public UILabel Level;
    public UITexture FlagTex;
	public UILabel Name;
	public UILabel Result;
    public GameObject RematchButton;
    public GameObject ShieldGroup;
    public UILabel ShieldTimer;

	BridaFenInterface.DuelHistoryEntry mEntry;
	public void Populate(BridaFenInterface.DuelHistoryEntry entry)
	{
		mEntry = entry;
		TimeAgo.text = PlayerInfoScript.FormatTimeString(entry.mMinutesAgo);
		Level.text = UserXPTable.Instance.GetCurrentLevel( entry.mEnemyInfo.mPlayerEntry.mXp ).ToString();
		Name.text = entry.mEnemyInfo.mPlayerEntry.mPlayerName;
		// The text is from the player's side: when the opponent challenged and the player won, the
		// opponent "lost".
		if (entry.mWasITheChallenger && entry.mDidIWin)
			Result.text = "Challenged them and won";
		else if (entry.mWasITheChallenger && !entry.mDidIWin)
			Result.text = "Challenged them and lost";
		else if (!entry.mWasITheChallenger && entry.mDidIWin)
			Result.text = "Challenged me and lost";
		else if (!entry.mWasITheChallenger && !entry.mDidIWin)
			Result.text = "Challenged me and won";

        int secondsUntilAvailable = entry.mEnemyInfo.mPlayerEntry.mSecondsUntilAvailable;
        if (secondsUntilAvailable > 0)
        {
            RematchButton.SetActive(false);
            ShieldGroup.SetActive(true);
            
            // For example, 5430 seconds gives 1 H 30 M; hours are not wrapped, minutes are taken
            // within the hour, and leftover seconds are dropped.
            int min = (secondsUntilAvailable/60)%60;
            int hrs = secondsUntilAvailable/3600;
            ShieldTimer.text = hrs.ToString() + " H "+min.ToString()+" M ";
        }
        else
        {
            ShieldGroup.SetActive(false);
            RematchButton.SetActive(true);
        }

        // Find portrait
        if (Portrait != null && entry.mEnemyInfo.mPirates.Count > 0)
        {
            System.Collections.Generic.List<PirateData> database = PirateDataManager.Instance.GetDatabase();
            PirateData data = null;
                
            foreach (var pnode in database)
            {
                if (entry.mEnemyInfo.mPirates[ 0 ].mID == pnode.DeNAID)
                {
                    data = pnode;
                    break;
                }
            }

            if (data != null)
            {
                Portrait.spriteName = data.HudSprite;
            }
        }

		SQUtils.SetTexture(FlagTex.gameObject, "Icons_Flag/" + PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints( entry.mEnemyInfo.mPlayerEntry.mRepPoints ));
	}
    public void OnRematchClicked()
    {
        // Uses the same rule as the button's visibility: no rematch while the stored entry's
        // shield seconds are positive.
        if (mEntry.mEnemyInfo.mPlayerEntry.mSecondsUntilAvailable > 0)
        {
            return;
        }
        DuelScreenController.Instance.ShowOpponentForMatch( mEntry.mEnemyInfo );
    }

}
