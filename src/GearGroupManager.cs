using System;
using System.Collections.Generic;

/// <summary>
/// Gear rows by their Group, filled as Gear.json loads; enemies and the weapon demo take their
/// gear from a group.
/// </summary>
public class GearGroupManager
{
	private static GearGroupManager _instance = null;

	public static GearGroupManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GearGroupManager();
			}
			return _instance;
		}
	}

	private Dictionary<string, List<GearData>> mGroups = new Dictionary<string, List<GearData>>();

	public void AddItem(string group, GearData item)
	{
		List<GearData> items;
		if (!mGroups.TryGetValue(group, out items))
		{
			items = new List<GearData>();
			mGroups.Add(group, items);
		}
		items.Add(item);
	}

	/// <summary>
	/// The last gear added to the group that matches, so the rows of a reload win over older ones;
	/// null when the group is unknown or nothing matches.
	/// </summary>
	public GearData GetItem(string group, Predicate<GearData> match)
	{
		List<GearData> items;
		if (mGroups.TryGetValue(group, out items))
		{
			return items.FindLast(match);
		}
		return null;
	}
}
