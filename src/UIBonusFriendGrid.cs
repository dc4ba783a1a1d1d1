/*
 * Keeps alive only the friend rows near the visible part of a scroll view, placed 85 units apart
 * under a spawn parent. The owner calls Init once, then Update each frame with the visible slice
 * of the full friend list. GetVisibleEntryBounds turns the scroll position into an index window;
 * rows outside it are destroyed and missing rows are created. mFirstEntryOffset counts the slots
 * above the first live row, so rows stay at their list positions. Reset clears all rows and
 * scrolls back to the top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBonusFriendGrid
{
    const int Spacing = 85;

    private Transform mSpawnParent;
    private UIPanel mScrollPanel;
    private UIScrollView mScrollView;
    private int mFirstEntryOffset;
    private Transform mEntryPrefab;
    
    public void Init(Transform spawnParent, UIPanel scrollPanel, UIScrollView scrollView, Transform entryPrefab)
    {
        mSpawnParent = spawnParent;
        mScrollPanel = scrollPanel;
        mScrollView = scrollView;
        mEntryPrefab = entryPrefab;
    }

    public void Reset()
    {
        mFirstEntryOffset = 0;
        // Sets the scroll y to 0 and keeps x and z, matching the offset of zero.
        mScrollView.transform.localPosition = new Vector3(mScrollView.transform.localPosition.x, 0, mScrollView.transform.localPosition.z);
        if(mSpawnParent != null)
        {
            mSpawnParent.DestroyAllChildren();
        }
    }

    public void GetVisibleEntryBounds(out int minIndex, out int maxIndex)
    {
        // For example, a panel height of 340 gives 340/85 = 4, plus 5, so 9 rows.
        int numberOfVisible = 5 + (int)(mScrollPanel.height / Spacing);
        // For example, scroll y 425 gives 425/85 = 5, minus 2, so the window starts at 3. With 9
        // rows, maxIndex is 3 + 9 - 1 = 11.
        minIndex = ((int)(mScrollView.transform.localPosition.y / Spacing)) - 2;
        if(minIndex < 0)
        {
            minIndex = 0;
        }
        maxIndex = minIndex + numberOfVisible - 1;
    }

    public void Update(List<BridaFenInterface.FriendEntry> desiredEntries, List<BridaFenInterface.FriendEntry> friendsList, bool noMoreInvites, List<string> sentAlready)
    {
        if(desiredEntries == null || desiredEntries.Count == 0)
        {
            return;
        }
        if(friendsList == null || friendsList.Count == 0)
        {
            return;
        }
        // No rows are created while the spawn parent is inactive in the hierarchy.
        if(mSpawnParent == null || !mSpawnParent.gameObject.activeInHierarchy)
        {
            return;
        }

        List<FriendBonusInviteItem> currentEntries = new List<FriendBonusInviteItem>(mSpawnParent.GetComponentsInChildren<FriendBonusInviteItem>());
        if(currentEntries.Count == 0)
        {
            foreach(BridaFenInterface.FriendEntry entry in desiredEntries)
            {
                Transform tform = mSpawnParent.InstantiateAsChild(mEntryPrefab);
                FriendBonusInviteItem script = tform.GetComponent<FriendBonusInviteItem>();
                script.Populate(entry, noMoreInvites, sentAlready);
                // Rows made on the first fill are numbered from 0 by their place in
                // desiredEntries.
                script.mIndex = desiredEntries.IndexOf(entry);
                currentEntries.Add(script);
            }
        }
        else
        {
            int desiredMinIndex, desiredMaxIndex;
            GetVisibleEntryBounds(out desiredMinIndex, out desiredMaxIndex);

            // Kill entries out of the viewing area
            currentEntries.RemoveAll
            ((FriendBonusInviteItem entry) =>
                {
                    // Each row removed from above the window adds one to mFirstEntryOffset, so the
                    // rows that remain keep their y positions.
                    if(entry.mIndex < desiredMinIndex)
                    {
                        GameObject.Destroy(entry.gameObject);
                        mFirstEntryOffset++;
                        return true;
                    }
                    if(entry.mIndex > desiredMaxIndex)
                    {
                        GameObject.Destroy(entry.gameObject);
                        return true;
                    }
                    return false;
                }
            );

            // Add entries needed that aren't there now
            foreach(BridaFenInterface.FriendEntry entry in desiredEntries)
            {
                // Presence is checked by name, so two friends with the same mName share one row.
                if(currentEntries.Find(scriptEntry => scriptEntry.GetName() == entry.mName) == null)
                {
                    Transform tform = mSpawnParent.transform.InstantiateAsChild(mEntryPrefab);
                    FriendBonusInviteItem script = tform.GetComponent<FriendBonusInviteItem>();
                    script.Populate(entry, noMoreInvites, sentAlready);
                    script.mIndex = friendsList.IndexOf(entry);
                    currentEntries.Add(script);
                    // If the new row's list index comes before the index of the first element in
                    // currentEntries, the offset drops by one to make room above.
                    if(friendsList.IndexOf(entry) < currentEntries[0].mIndex)
                    {
                        mFirstEntryOffset--;
                    }
                }
            }
        }

        // Reset positions
        currentEntries.Sort();
        // Rows are laid out in the order Sort leaves them: row i gets y = -85 * (offset + i). With
        // offset 3 and i = 0, y is -255.
        for(int i = 0; i < currentEntries.Count; i++)
        {
            // While invites are exhausted, every live row is marked invalid again on each Update.
            if(noMoreInvites)
            {
                currentEntries[i].SetInvalidInvite();
            }
            Vector2 pos = currentEntries[i].transform.localPosition;
            pos.y = -Spacing * (mFirstEntryOffset + i);
            currentEntries[i].transform.localPosition = pos;
        }
    }

    public void UpdateInviteStatus(List<string> ids, BridaFenInterface.FriendInviteState inviteState)
    {
        if(mSpawnParent != null)
        {
            FriendBonusInviteItem[] currentEntries = mSpawnParent.GetComponentsInChildren<FriendBonusInviteItem>();
            foreach(var scriptEntry in currentEntries)
            {
                //update that entry for each id
                foreach(var id in ids)
                {
                    // Every row is called once per id, so each row decides which of the ids apply
                    // to it.
                    scriptEntry.UpdateInviteState(id, inviteState);
                }
            }
        }
    }
}
