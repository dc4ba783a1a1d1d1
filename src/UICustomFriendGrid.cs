/*
 * Keeps a scrolling column of FriendListItem rows under a spawn parent and creates rows only near
 * the visible window. Init must run before the other methods. The first Update spawns every
 * desired entry. Later calls destroy rows outside GetVisibleEntryBounds and spawn missing ones,
 * then sort the rows and place them at Spacing intervals, shifted by mFirstEntryOffset, the number
 * of slots above the first live row. Reset clears the rows, the offset and the scroll position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UICustomFriendGrid
{
	/// <summary>
	/// Row height in pixels, used both for layout and for turning scroll position into a row index.
	/// </summary>
	const int Spacing = 85;
	Transform mSpawnParent;
	UIPanel mScrollPanel;
	UIScrollView mScrollView;
	/// <summary>
	/// Goes up when a row above the window is destroyed and down when a row is spawned above the
	/// first remaining one.
	/// </summary>
	int mFirstEntryOffset = 0;
	Transform mEntryPrefab;

	public UICustomFriendGrid()
	{
	}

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
		
		Vector3 pos = mScrollView.transform.localPosition;
		pos.y = 0.0f;
		mScrollView.transform.localPosition = pos;

		if ( mSpawnParent != null )
		{
			mSpawnParent.DestroyAllChildren();
		}
	}
	
	public void GetVisibleEntryBounds( out int minIndex, out int maxIndex )
	{
		// E.g. panel height 400 gives 5 + 4 = 9 slots, and scroll y 850 gives 10 - 2 = 8, so the
		// bounds are 8 to 16; the extra slots keep rows beyond both edges.
		int visibleEntryCapacity = 5 + (int)(mScrollPanel.height / UICustomFriendGrid.Spacing);
		minIndex = (int)(mScrollView.transform.localPosition.y / UICustomFriendGrid.Spacing) - 2;
		if ( minIndex < 0 )
		{
			minIndex = 0;
		}

		maxIndex = minIndex + visibleEntryCapacity - 1;
	}
	
	public void Update(List<BridaFenInterface.FriendEntry> desiredEntries, List<BridaFenInterface.FriendEntry> friendsList)
	{
		if ( desiredEntries == null || desiredEntries.Count == 0 )
		{
			return;
		}

		if (friendsList == null || friendsList.Count == 0 )
		{
			return;
		}

		if ( mSpawnParent == null || ! mSpawnParent.gameObject.activeInHierarchy )
		{
			return;
		}

		List<FriendListItem> currentContents = new List<FriendListItem>(mSpawnParent.GetComponentsInChildren<FriendListItem>());
		
		if ( currentContents.Count == 0 )
		{
			foreach ( BridaFenInterface.FriendEntry entry in desiredEntries )
			{
				Transform go = mSpawnParent.InstantiateAsChild(mEntryPrefab);
				FriendListItem script = go.GetComponent<FriendListItem>();
				script.Populate(entry);
				// On the first fill the index is the position in desiredEntries; later spawns use
				// the position in friendsList.
				script.mIndex = desiredEntries.IndexOf(entry);
				currentContents.Add(script);
			}
		}
		else
		{
			int desiredMinIndex, desiredMaxIndex;
			GetVisibleEntryBounds(out desiredMinIndex, out desiredMaxIndex);

			// Removal also destroys the row, and each row cut from above adds one slot to the
			// offset so the remaining rows stay in place.
			currentContents.RemoveAll(delegate(FriendListItem entry) 
			{ 
			  	if ( entry.mIndex < desiredMinIndex )
				{
					GameObject.Destroy(entry.gameObject);
					mFirstEntryOffset++;
					return true;
				}
				else if ( entry.mIndex > desiredMaxIndex )
				{
					GameObject.Destroy(entry.gameObject);
					return true;
				}

			  	return false;
			});
			
			foreach ( BridaFenInterface.FriendEntry entry in desiredEntries )
			{
				// Rows match entries by comparing GetName with mName, so an entry whose name
				// matches an existing row is not spawned again.
				if ( null == currentContents.Find(delegate(FriendListItem scriptEntry)
				{
					return scriptEntry.GetName() == entry.mName;
				}))
				{
					Transform go = mSpawnParent.transform.InstantiateAsChild(mEntryPrefab);
					FriendListItem script = go.GetComponent<FriendListItem>();
					script.Populate(entry);
					script.mIndex = friendsList.IndexOf(entry);
					currentContents.Add(script);
					if ( friendsList.IndexOf(entry) < currentContents[0].mIndex )
					{
						mFirstEntryOffset--;
					}
				}
			}
		}
		
		// After sorting, row i sits at y = -Spacing * (offset + i); e.g. offset 8 puts the first
		// row at -680.
		currentContents.Sort();
		
		for ( int i = 0; i < currentContents.Count; ++i )
		{
			Vector2 pos = currentContents[i].transform.localPosition;
			pos.y = -1 * UICustomFriendGrid.Spacing * (mFirstEntryOffset + i);
			currentContents[i].transform.localPosition = pos;
		}
	}

	public void UpdateInviteStatus(List<string> ids, BridaFenInterface.FriendInviteState inviteState)
	{
		if ( mSpawnParent != null )
		{
			// Each id is sent to every row, and each row ignores ids that are not its own.
			FriendListItem[] items = mSpawnParent.GetComponentsInChildren<FriendListItem>();

			foreach ( FriendListItem item in items )
			{
				foreach ( string id in ids )
				{
					item.UpdateInviteState(id, inviteState);
				}
			}
		}
	}
}
