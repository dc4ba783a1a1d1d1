/*
 * Crew quarters screen. Show plays its tween, rebuilds the crew grid from save data sorted by
 * SortOrder and fills the treasure counts, which Update then refreshes every frame.
 * GetAdjacentVisiblePirate steps through that same sorted list for next and previous navigation,
 * skipping crew that are neither unveiled nor recruited.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrewQuartersController : Singleton<CrewQuartersController> {

	public Transform CrewCardPrefab;
	public UIGrid CrewListGrid;
	public UIScrollView CrewScrollView;
	public UIPlayTween ShowTween;

	List<Pirate> mDisplayedPirates = new List<Pirate>();
	public List<UILabel> TreasureValues = new List<UILabel>();

	public void Show()
	{
		ShowTween.SendClick();
		PopulateCrewList();
		PopulateGemAmounts();

		if (CrewScrollView != null)
			CrewScrollView.enabled = !TutorialController.GetInstance().IsTutorialActive();
	}
	
	/// <summary>
	/// Destroys and rebuilds every card on each call, so repeated Show calls don't duplicate
	/// entries.
	/// </summary>
	public void PopulateCrewList()
	{
        // Cleanup
		CrewListGrid.transform.DestroyAllChildren();
        mDisplayedPirates.Clear();

		// Copy list
		foreach(Pirate p in PlayerInfoScript.GetInstance().SaveData.Pirates)
			mDisplayedPirates.Add(p);

		// Sort list
		mDisplayedPirates.Sort(
			delegate(Pirate x, Pirate y)
		   {
				return x.Data.SortOrder.CompareTo(y.Data.SortOrder);
			}
		);

		// Instantiate icons for each pirate
		int count = 0;
		foreach(Pirate p in mDisplayedPirates)
		{
			Transform entry = CrewListGrid.transform.InstantiateAsChild(CrewCardPrefab);
			// Cards are named 001, 002 and so on, zero-padded so that their names order the same
			// way as the sorted list.
			entry.name = (count+1).ToString("D3");
			CrewQuartersListItem crewItem = entry.GetComponent< CrewQuartersListItem >();
			crewItem.Populate(p);
			count++;
		}
		CrewListGrid.Reposition();
	}

    /// <summary>
    /// Steps from currentPirate by direction, wrapping at both ends, and returns the first pirate
    /// that is unveiled or recruited; returns null when currentPirate is not in the displayed list.
    /// </summary>
    public Pirate GetAdjacentVisiblePirate(Pirate currentPirate, int direction)
    {
        for(int i = 0; i < mDisplayedPirates.Count; i++)
        {
            if (mDisplayedPirates[i] == currentPirate)
            {
                int searchIndex = direction;
                while (true)
                {
                    int newIndex = (i + searchIndex);             
                    // Adding Count keeps the index non-negative when stepping back; for example,
                    // with 5 pirates, index 0 and direction -1 gives (-1 + 5) % 5 = 4.
                    newIndex = (newIndex + mDisplayedPirates.Count) % mDisplayedPirates.Count;

                    if (mDisplayedPirates[newIndex].Unveiled || mDisplayedPirates[newIndex].Recruited)
                        return mDisplayedPirates[newIndex];

                    searchIndex += direction;
                }
            }
        }

        return null;
    }


    void Update()
    {
        PopulateGemAmounts();
    }
    
	public void PopulateGemAmounts()
	{
		if(TreasureValues != null)
		{
			// Label i shows the owned quantity of the craft item at index i; when there is no data
			// for that index it shows 0.
			for (int i = 0; i < TreasureValues.Count; ++i)
			{
				if (TreasureValues[i] != null)
				{
					var CIdata = CraftItemDataManager.Instance.GetDataByIndex(i);
					var n = CIdata != null ? PlayerInfoScript.GetInstance().GetOwnedCraftItemQuantity(CIdata.KFFID) : 0;
					TreasureValues[i].text = n.ToString();
				}
			}
		}
	}

    void OnDestroy()
    {
        // Clears the singleton only when it still points at this instance.
        if (Singleton<CrewQuartersController>.m_Instance == this)
            Singleton<CrewQuartersController>.m_Instance = null;
    }

}
