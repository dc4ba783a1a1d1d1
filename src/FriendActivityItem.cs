/*
 * Fills one row of a friend activity list from a server entry: the flag comes from reputation
 * points and the level from XP, while mType selects the action text, the timestamp format and
 * whether the accept button shows. Populate also starts an asynchronous portrait download. The
 * download callback keeps the decoded texture in mDownloadedIcon, so OnDestroy can tell a
 * downloaded texture, which it destroys, from a loaded asset, which it unloads. The bonus stage
 * methods read the stored entry and hand its client data and stage instance id to the quest map
 * controller.
 */
using UnityEngine;
using System;

public class FriendActivityItem : MonoBehaviour 
{
	public UILabel Timestamp;
	public UITexture Portrait;
	public UITexture Flag;
	public UILabel Level;
	public UILabel Name;
	public UILabel Action;
	
	/// <summary>
	/// Entry from the last Populate call; the bonus stage methods read its type, client data, stage
	/// instance id, expiry and name.
	/// </summary>
	BridaFenInterface.FriendActivityEntry mEntry;

	/// <summary>
	/// Set only by FetchFacebookIconCallback; OnDestroy compares the portrait against it to choose
	/// Destroy over Resources.UnloadAsset.
	/// </summary>
	Texture2D mDownloadedIcon;

    public GameObject AcceptRequestButton;

	public FriendActivityItem()
	{
	}
	
	public void Populate(BridaFenInterface.FriendActivityEntry entry)
	{
		mEntry = entry;
		
		SQUtils.SetTexture(Flag.gameObject, "Icons_Flag/" + PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints(entry.mRepPoints));
		
		Level.text = UserXPTable.Instance.GetCurrentLevel(entry.mXp).ToString();
		
		Name.text = entry.mName;
		
		// Types 1, 2 and 3 each set the action text, the timestamp and the button; any other value
		// leaves those as they were, though flag, level and name are still updated and the
		// portrait is still requested.
		if ( entry.mType == 1 )
		{
			// The bracketed hex prefix is NGUI label colour markup.
			Action.text = "[FFFFFF]Accepted your invite to play Pirate Bash";
			Timestamp.text = PlayerInfoScript.FormatTimeString(entry.mMinutesAgo);
            if (AcceptRequestButton != null)
            {
                AcceptRequestButton.SetActive(false);
            }
		}
		else if ( entry.mType == 2 )
		{
			Action.text = "[FF0000]Needs help with Bonus Stage!";
			// Type 2 shows time remaining rather than time elapsed, e.g. 90 seconds gives "Expires
			// in 1 Minute".
			Timestamp.text = FormatExpireTimeString(entry.mSecondsUntilExpire);
            if (AcceptRequestButton != null)
            {
                AcceptRequestButton.SetActive(true);
            }
		}
		else if ( entry.mType == 3 )
		{
			Action.text = "[FFFFFF]Has accepted your Bonus Stage help request";
			Timestamp.text = string.Empty;

            if (AcceptRequestButton != null)
            {
                AcceptRequestButton.SetActive(false);
            }
		}

        // Requested for every entry type; the texture arrives later through
        // FetchFacebookIconCallback.
        BridaFenManager.GetInstance().FetchFacebookIconByUri(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(FetchFacebookIconCallback), mEntry.mPortraitUri);
	}

    private void FetchFacebookIconCallback(object resultObj)
    {
        BridaFenInterface.BridaFenBinaryResult result = resultObj as BridaFenInterface.BridaFenBinaryResult;
        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            // Starts at 1x1 because LoadImage resizes the texture to the decoded image; on failure
            // the portrait keeps its current texture.
            Texture2D icon = new Texture2D(1, 1, TextureFormat.RGB24, false);
            icon.LoadImage(result.mBinarydata);
            Portrait.mainTexture = icon;
            mDownloadedIcon = icon;
        }
    }

    void OnDestroy()
    {
        if (Portrait.mainTexture != null)
        {
            Texture texToToss = Portrait.mainTexture;
            // Cleared before release so the widget no longer refers to a freed texture.
            Portrait.mainTexture = null;
            if (texToToss == mDownloadedIcon)
            {
                Destroy(texToToss);
            }
            else
            {
                Resources.UnloadAsset(texToToss);
            }
        }
    }

	public void OnClicked()
	{
    } 

	public void ContinueBonusStage()
	{
		// Requires type 2, client data and a positive expiry; when the player's own bonus stage is
		// unavailable, a popup shows the time until it is next available.
		if ( mEntry != null && mEntry.mType == 2 && mEntry.mClientData != null && mEntry.mSecondsUntilExpire > 0 )
		{
            if (PlayerInfoScript.GetInstance().StateData.mBonusStageInfo.isStageAvailable())
            {
                Singleton<QuestMapController>.Instance.OnBonusLoadPlayerB(mEntry.mClientData, mEntry.mBonusStageInstanceId, mEntry.mName);
				Singleton<FriendListController>.Instance.HidePanel();
            }
            else
            {
                string title = "Golden Ship Limit Reached";
                string text = "You have reached your Golden Ship limit for the day. Come back in " + PlayerInfoScript.GetInstance().StateData.mBonusStageInfo.GetNextAvailableTimeString();

                Singleton<SimplePopupController>.Instance.ShowMessage(title, text);
            }
		}
	}

    public void BonusStageAutoLaunch()
    {
        // Passes the stored entry straight to the quest map, with none of the checks that the
        // other two bonus methods apply.
        Singleton<QuestMapController>.Instance.LaunchPlayerACrewBonusStage(mEntry.mClientData, mEntry.mBonusStageInstanceId);
    }

    public void BonusStagePrep()
    {
        // Unlike ContinueBonusStage, this does not check expiry or the player's stage
        // availability.
        if (mEntry != null && mEntry.mType == 2 && mEntry.mClientData != null)
        {
            Singleton<QuestMapController>.Instance.OnBonusNodePressed(mEntry.mClientData, mEntry.mBonusStageInstanceId);
            Singleton<FriendListController>.Instance.HidePanel();
        }
    }

	/// <summary>
	/// Uses the largest unit whose truncated count fits, and the singular only when the count is
	/// exactly 1: 3599 gives "59 Minutes", 7200 gives "2 Hours", 90000 gives "1 Day", and zero or
	/// less gives "Expired".
	/// </summary>
	static public string FormatExpireTimeString( int seconds )
	{
		if ( seconds <= 0 )
		{
			return "Expired";
		}
		else if ( seconds < 60 )
		{
            return "Expires in " + (seconds).ToString() + (seconds == 1 ? " Second" : " Seconds");
		}
		else if ( seconds / 60 < 60 )
		{
            return "Expires in " + (seconds / 60).ToString() + ((seconds / 60) == 1 ? " Minute" : " Minutes");
		}
		else if ( seconds / (60*60) < 24 )
		{
            return "Expires in " + (seconds / (60*60)).ToString() + ((seconds / (60 * 60)) == 1 ? " Hour" : " Hours");
		}
		
		return "Expires in " + (seconds / (60*60*24)).ToString() + ((seconds / (60 * 60 * 24)) == 1 ? " Day" : " Days");
	}
}
