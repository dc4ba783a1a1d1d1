/*
 * Shows one friend row: Populate copies name, level from XP and a flag from rep points, sets the
 * invite widgets from the entry's invite state, and starts an asynchronous portrait download.
 * Inviting from the row sends a single invite and, on success, marks the entry AlreadyInvited;
 * UpdateInviteState applies bulk invite results to a matching row. CompareTo orders rows with a
 * positive mGamerId first, then by mIndex, and OnDestroy releases the portrait texture.
 */
using UnityEngine;
using System;

public class FriendListItem : MonoBehaviour, IComparable
{
    public UITexture Portrait;
    public UITexture Flag;
    public UILabel Level;
    public UILabel Name;
    public GameObject InviteButton;
    public GameObject InvitedLabel;
    public UILabel LastAccess;

    /// <summary>
    /// Tie-breaker used by CompareTo within the same group.
    /// </summary>
    public int mIndex;

    private BridaFenInterface.FriendEntry mEntry;

    /// <summary>
    /// Remembers the texture built from downloaded bytes, so OnDestroy can tell it apart from any
    /// other texture on Portrait.
    /// </summary>
    Texture2D mPortraitIcon;

    public string GetName()
    {
        if (mEntry != null)
        {
            return mEntry.mName;
        }
        return string.Empty;
    }

    public void Populate(BridaFenInterface.FriendEntry entry)
    {
        mEntry = entry;
        SQUtils.SetTexture(Flag.gameObject, "Icons_Flag/" + PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints(entry.mRepPoints));
        Level.text = UserXPTable.Instance.GetCurrentLevel(entry.mXp).ToString();
        Name.text = entry.mName;
        displayInviteState();
        // The portrait arrives later through FetchFacebookIconCallback; until then Portrait keeps
        // its current texture.
        BridaFenManager.GetInstance().FetchFacebookIconById(FetchFacebookIconCallback, mEntry.mId);
    }

    private void displayInviteState()
    {
        // Each known state shows exactly one of the three widgets; any other state leaves them as
        // they were.
        if (mEntry.mInviteState == BridaFenInterface.FriendInviteState.NotInvited)
        {
            InviteButton.SetActive(true);
            InvitedLabel.SetActive(false);
            LastAccess.gameObject.SetActive(false);            
        }
        else if (mEntry.mInviteState == BridaFenInterface.FriendInviteState.AlreadyInvited)
        {
            InviteButton.SetActive(false);
            InvitedLabel.SetActive(true);
            LastAccess.gameObject.SetActive(false);
        }
        else if (mEntry.mInviteState == BridaFenInterface.FriendInviteState.AlreadyPlaying)
        {
            InviteButton.SetActive(false);
            InvitedLabel.SetActive(false);
            LastAccess.gameObject.SetActive(true);
            LastAccess.text = "Active " + PlayerInfoScript.FormatTimeString(mEntry.mLastAccessMinutesAgo);
        }
    }

    public void OnClickInvite()
    {
        // Repeat clicks after a successful invite do nothing.
        if (mEntry.mInviteState != BridaFenInterface.FriendInviteState.NotInvited)
        {
            return;
        }
		LoadIconController.Show();
        BridaFenInterface.FriendInviteRequest request = new BridaFenInterface.FriendInviteRequest();
        request.mPlayerID = mEntry.mId;
        BridaFenInterface.CallFriendInvite(FriendInviteCallback, request);
    }

    private void FriendInviteCallback(object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();
        BridaFenInterface.FriendInviteResult castedResult = (BridaFenInterface.FriendInviteResult)resultObj;
        if (castedResult.mResult != BridaFenInterface.ServerResultCode.Success)
        {
            return;
        }
        // On failure nothing changes; on success the row switches from the button to the invited
        // label.
        mEntry.mInviteState = BridaFenInterface.FriendInviteState.AlreadyInvited;        
        InviteButton.SetActive(false);
        InvitedLabel.SetActive(true);
    }

    private void FetchFacebookIconCallback(object resultObj)
    {
        BridaFenInterface.BridaFenBinaryResult castedResult = (BridaFenInterface.BridaFenBinaryResult)resultObj;
        if (castedResult.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            // Unity's LoadImage resizes this 1x1 texture to the decoded image's size.
            Texture2D iconTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            iconTexture.LoadImage(castedResult.mBinarydata);
            Portrait.mainTexture = iconTexture;
            mPortraitIcon = iconTexture;
        }
    }

    void OnDestroy()
    {
        if (Portrait.mainTexture != null)
        {
            Texture toDestroy = Portrait.mainTexture;
            Portrait.mainTexture = null;
            // The texture made from downloaded bytes is destroyed; any other texture is unloaded
            // as an asset.
            if (toDestroy == mPortraitIcon)
            {
                Destroy(toDestroy);
            }
            else
            {
                Resources.UnloadAsset(toDestroy);
            }
        }
    }

    public int CompareTo(object obj)
    {
        FriendListItem castedObj = obj as FriendListItem;

        // A null argument, or one without an entry, sorts this row after it. A row with id 5
        // against one with id 0 gives -1; two positive ids compare mIndex, e.g. 3 vs 7 gives -1.
        if (castedObj != null && castedObj.mEntry != null)
        {
            if (mEntry.mGamerId <= 0 && castedObj.mEntry.mGamerId <= 0) //both offline, compare by index
            {
                return mIndex.CompareTo(castedObj.mIndex);
            }
            else if (mEntry.mGamerId <= 0 && castedObj.mEntry.mGamerId > 0) //test offline, castedObj online, test comes later
            {
                return 1;
            }
            else if (castedObj.mEntry.mGamerId <= 0 && mEntry.mGamerId > 0) //test online, castedObj offline, test comes first
            {
                return -1;
            }
            else //both online, compare by index
            {
                return mIndex.CompareTo(castedObj.mIndex);
            }
        }
        else
        {
            return 1;
        }

    }

    public void UpdateInviteState(string id, BridaFenInterface.FriendInviteState inviteState)
    {
        // Rows whose entry id does not match ignore the call.
        if (mEntry != null && mEntry.mId == id)
        {
            mEntry.mInviteState = inviteState;
            displayInviteState();
        }
    }
}
