using System;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// One of the player's ships: its row, whether it is unveiled and purchased, and the crew on its
/// slots (a slot is a crew node of the ship, from 0).
/// </summary>
public class Ship
{
	public class AssignedPirate
	{
		public Pirate mPirate;

		public int mSlot;
	}

	public ShipData Data;

	public bool Purchased;

	public bool Unveiled;

	public List<AssignedPirate> AssignedPirates = new List<AssignedPirate>();

	public void AssignPirate(Pirate pirate, int slot)
	{
		AssignedPirate assigned = new AssignedPirate();
		assigned.mPirate = pirate;
		assigned.mSlot = slot;
		AssignedPirates.Add(assigned);
	}

	/// <summary>
	/// Drops crew who are not among the player's recruited pirates, then fills free slots, lowest
	/// first, with recruited pirates not yet aboard until the crew is full.
	/// </summary>
	public void VerifyAgainstUnlockedPirates()
	{
		List<Pirate> unlocked = PlayerInfoScript.GetInstance().SaveData.Pirates.FindAll(p => p.Recruited);
		AssignedPirates.RemoveAll(a => !unlocked.Contains(a.mPirate));
		foreach (Pirate pirate in unlocked)
		{
			if (AssignedPirates.Count >= CrewData.CREW_SIZE)
			{
				break;
			}
			if (AssignedPirates.Exists(a => a.mPirate == pirate))
			{
				continue;
			}
			int slot = 0;
			while (AssignedPirates.Exists(a => a.mSlot == slot))
			{
				++slot;
			}
			AssignPirate(pirate, slot);
		}
	}

	/// <summary>
	/// Another player's ship for a bonus stage, as BonusStageEndRequest writes it: {"DataID": ship
	/// KFFID, "Slots": [slot, ...], "Crew": [pirate, ...]}, each pirate in the text form of
	/// Pirate.SerializeForBonusStage, in slot order.
	/// </summary>
	public void DeserializeForBonusStage(string json)
	{
		Dictionary<string, object> dict = (Dictionary<string, object>)Json.Deserialize(json);
		Data = ShipDataManager.Instance.GetData((string)dict["DataID"]);
		List<object> slots = (List<object>)dict["Slots"];
		List<object> crew = (List<object>)dict["Crew"];
		AssignedPirates.Clear();
		for (int i = 0; i < slots.Count; ++i)
		{
			Pirate pirate = new Pirate();
			pirate.DeserializeForBonusStage((string)crew[i]);
			AssignPirate(pirate, Convert.ToInt32(slots[i]));
		}
	}
}
