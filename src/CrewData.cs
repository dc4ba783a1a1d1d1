using System.Collections.Generic;

/// <summary>
/// An enemy crew (Blueprints/Crew.json): Pirate1..3 name pirate KFFIDs and IsBoss1..3 mark the
/// bosses. A PvP stage's crew is filled from the opponent's pirates instead.
/// </summary>
public class CrewData : ILoadableData
{
	public const int CREW_SIZE = 3;

	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	/// <summary>By crew slot; a slot with no pirate is null.</summary>
	public Pirate[] Crew { get { return _Crew; } }

	private string _KFFID = string.Empty;
	private int _DeNAID = 0;
	private Pirate[] _Crew = new Pirate[CREW_SIZE];

	public void Populate(Dictionary<string, object> dict)
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		for (int i = 0; i < CREW_SIZE; ++i)
		{
			PirateData data = PirateDataManager.Instance.GetData(TFUtils.LoadString(dict, "Pirate" + (i + 1), string.Empty));
			if (data != null)
			{
				_Crew[i] = new Pirate();
				_Crew[i].InitializeNew(data);
				_Crew[i].IsBoss = TFUtils.LoadBool(dict, "IsBoss" + (i + 1), false);
			}
		}
	}

	/// <summary>
	/// Puts a PvP opponent's pirate in crew slot slotIdx, from the server's ids (rank id and gear
	/// ids) and XP. The ship position the server gave (slot) is not kept: the battle places the
	/// crew by slot index.
	/// </summary>
	public void AssignCrewByStats(int slotIdx, int id, int xp, int weaponId, int weaponXp, int armorId, int armorXp, int accId, int accXp, int slot)
	{
		Pirate pirate = new Pirate();
		pirate.InitializeNew(PirateDataManager.Instance.GetData(id));
		pirate.XP = xp;
		pirate.Weapon = GearDataManager.Instance.GetData(weaponId);
		pirate.WeaponXP = weaponXp;
		pirate.Armor = GearDataManager.Instance.GetData(armorId);
		pirate.ArmorXP = armorXp;
		pirate.Accessory = GearDataManager.Instance.GetData(accId);
		pirate.AccessoryXP = accXp;
		_Crew[slotIdx] = pirate;
	}
}
