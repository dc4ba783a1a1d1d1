/*
 * Shows one friend as a possible helper for a bonus stage. Populate records the entry, whether the
 * invite limit is reached and whether this friend's id was already sent an invite.
 * displayInviteState then shows one of three states: a sent label, "Max Invites Sent", or an
 * invite button that is dimmed when the friend's daily cap is used. OnClickInvite sends one of two
 * server requests, chosen by the friend's gamer id. A successful reply marks the row as sent and
 * reports the id to BonusFriendController. Portrait download and cleanup follow the same rule for
 * downloaded textures versus loaded assets as the activity row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendBonusInviteItem : MonoBehaviour, IComparable
{
	public UITexture Portrait;
	public UITexture Flag;
	public UILabel Level;
	public UILabel Name;

	public GameObject InviteButton;
	public GameObject InvitedLabel;

	public UILabel LastAccess;
	/// <summary>
	/// Order key set by whoever builds the list; both CompareTo overloads fall back to it.
	/// </summary>
	public int mIndex;
	
	BridaFenInterface.FriendEntry mEntry;

	/// <summary>
	/// A sent invite takes priority over mInvalidInvite in displayInviteState.
	/// </summary>
	bool mSentInvite = false;
	bool mInvalidInvite = false;

	Texture2D mPortraitIcon;

	public FriendBonusInviteItem()
	{
	}

	public string GetName()
	{
		if ( mEntry != null )
		{
			return mEntry.mName;
		}
		
		return string.Empty;
	}
	
	public void Populate(BridaFenInterface.FriendEntry entry, bool noMoreInvites, List<string> sentAlready )
	{
		mEntry = entry;

		mInvalidInvite = noMoreInvites;
		// Matched by string equality on the entry id, so sentAlready must not be null.
		mSentInvite = sentAlready.Contains(entry.mId);

		SQUtils.SetTexture(Flag.gameObject, "Icons_Flag/" + PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints(entry.mRepPoints));
		
		Level.text = UserXPTable.Instance.GetCurrentLevel(entry.mXp).ToString();
		
		Name.text = entry.mName;
		
		displayInviteState();

	   
        BridaFenManager.GetInstance().FetchFacebookIconById(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(FetchFacebookIconCallback), mEntry.mId);
	}

	void displayInviteState()
	{
		if ( mSentInvite )
		{
			InviteButton.SetActive(false);
			InvitedLabel.SetActive(true);
			LastAccess.gameObject.SetActive(false);			
		}
		else if ( mInvalidInvite )
		{
			InviteButton.SetActive(false);
			InvitedLabel.SetActive(false);
			LastAccess.gameObject.SetActive(true);			
			LastAccess.text = "Max Invites Sent";
		}
		else
		{
			InviteButton.SetActive(true);
			InvitedLabel.SetActive(false);			

			UISprite sprite = InviteButton.GetComponentInChildren<UISprite>();
			UILabel label = InviteButton.GetComponentInChildren<UILabel>();
			
			Color fill;
			Color text;
			
			// The button stays active even when dimmed; OnClickInvite checks availability again
			// and ignores the click.
			if ( mEntry.isBonusStageAvailable() )
			{
				LastAccess.gameObject.SetActive(false);
				fill = Color.white;
				text = Color.white;
			}
			else
			{
				LastAccess.gameObject.SetActive(true);				
				LastAccess.text = "Daily Cap Reached";
				fill = new Color(0.25f, 0.25f, 0.25f);				
				text = Color.gray;
			}
			if ( sprite != null  )
			{
				sprite.color = fill;
			}
			if ( label != null )
			{
				label.color = text;
				
				// A positive gamer id shows the request-only label; zero or a negative id shows
				// the combined label.
				if ( mEntry.mGamerId > 0 )
				{
					label.text = "Request";
				}
				else
				{
					label.text = "Invite & Request";
				}
			}
		}
	}
	
	public void OnClickInvite()
	{
		// Clicks are ignored once an invite has been sent or while the friend's bonus stage is
		// unavailable.
		if ( mSentInvite )
		{
			return;
		}

		if ( ! mEntry.isBonusStageAvailable() )
		{
			return;
		}

		// Hidden by whichever callback receives the reply.
		LoadIconController.Show();

		// With no gamer id the request targets the entry's mId; otherwise it targets the gamer id.
		// Both requests carry the player's current bonus instance id.
		if ( mEntry.mGamerId == 0 ) 
		{
			BridaFenInterface.BonusStagePendingHelpRequest request = new BridaFenInterface.BonusStagePendingHelpRequest();

			request.mTargetFBID = mEntry.mId;
			request.mStageInstanceID = PlayerInfoScript.GetInstance().StateData.mBonusInstanceID;

			BridaFenInterface.CallBonusStagePendingHelpRequest(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(PendingFriendInviteCallback), request);
		}
		else
		{
			BridaFenInterface.BonusStageHelpRequest request = new BridaFenInterface.BonusStageHelpRequest();

			request.mTargetGamerID = mEntry.mGamerId;
			request.mStageInstanceID = PlayerInfoScript.GetInstance().StateData.mBonusInstanceID;

            BridaFenInterface.CallBonusStageHelpRequest(new BridaFenInterface.BridaFenInterfaceOnCompleteCallback(FriendInviteCallback), request);
		}
	}
	
	void FriendInviteCallback(object resultObj)
	{
		// The loading icon is hidden and user data updates are released before the result is
		// checked, so both happen on failure too; on failure the button stays for a retry.
		LoadIconController.Hide();

		BridaFenInterface.OkToUpdateUserData();	

		BridaFenInterface.BonusStageHelpResult response = resultObj as BridaFenInterface.BonusStageHelpResult;

		if (response.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;
		}

		UpdateInviteStatus();
	}

	void PendingFriendInviteCallback(object resultObj)
	{
		LoadIconController.Hide();
		
		BridaFenInterface.OkToUpdateUserData();	
		
		BridaFenInterface.BonusStagePendingHelpResult response = resultObj as BridaFenInterface.BonusStagePendingHelpResult;
		
		if (response.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;
		}

		UpdateInviteStatus();
	}

	void UpdateInviteStatus()
	{
		// The flag makes later redraws keep the sent state and makes OnClickInvite ignore further
		// clicks.
		mSentInvite = true;
		
		Singleton<BonusFriendController>.Instance.FriendInviteSent(mEntry.mId);
		
		InviteButton.SetActive(false);
		InvitedLabel.SetActive(true);
	}

    void FetchFacebookIconCallback(object resultObj)
    {
        BridaFenInterface.BridaFenBinaryResult result = resultObj as BridaFenInterface.BridaFenBinaryResult;
        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            Texture2D icon = new Texture2D(1, 1, TextureFormat.RGB24, false);
            icon.LoadImage(result.mBinarydata);
            mPortraitIcon = icon;
            Portrait.mainTexture = icon;
        }
    }

    void OnDestroy()
    {
        if (Portrait.mainTexture != null)
        {
            Texture texToToss = Portrait.mainTexture;
            Portrait.mainTexture = null;
            if (texToToss == mPortraitIcon)
            {
                Destroy(texToToss);
            }
            else
            {
                Resources.UnloadAsset(texToToss);
            }
        }
    }

	/// <summary>
	/// The class implements only the non-generic IComparable, so default sorting calls this
	/// overload and orders rows purely by mIndex.
	/// </summary>
	public int CompareTo(object obj)
	{
		FriendBonusInviteItem other = obj as FriendBonusInviteItem;
		return this.mIndex.CompareTo(other.mIndex);
	}

	/// <summary>
	/// Rows with a positive gamer id sort before rows without one, with ties broken by mIndex; e.g.
	/// this gamer id 0 against another row's 5 returns 1. A null row or entry makes this row sort
	/// after it.
	/// </summary>
	public int CompareTo(FriendBonusInviteItem otherEntry)
	{
		if ( otherEntry != null && otherEntry.mEntry != null )
		{
			if ( this.mEntry.mGamerId <= 0 && otherEntry.mEntry.mGamerId <= 0 )
			{
				return this.mIndex.CompareTo(otherEntry.mIndex);
			}
			else if ( this.mEntry.mGamerId <= 0 && otherEntry.mEntry.mGamerId > 0 )
			{
				return 1;
			}
			else if ( otherEntry.mEntry.mGamerId <= 0 && this.mEntry.mGamerId > 0 )
			{
				return -1;
			}
			return this.mIndex.CompareTo(otherEntry.mIndex);
		}

		return 1;
	}

	public void UpdateInviteState(string id, BridaFenInterface.FriendInviteState inviteState)
	{
		// Every row receives every id; only the row whose entry id matches redraws from its stored
		// flags.
		if ( mEntry == null || mEntry.mId != id )
		{
			return;
		}
		
		displayInviteState();
	}

	public void SetInvalidInvite()
	{
		// A row already marked as sent still shows the sent label, because displayInviteState
		// checks that flag first.
		mInvalidInvite = true;
		
		displayInviteState();
	}
}
