using System.Collections.Generic;

/// <summary>
/// The weapon demo of one gear group: its KFFID is the group, with the text shown and the
/// weapon physics the demo shot uses.
/// </summary>
public class GearDescriptionData : ILoadableData
{
	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	public string Name { get { return _Name; } }
	public string Description { get { return _Description; } }
	public string WeaponPhysicsName { get { return _WeaponPhysicsName; } }

	private string _KFFID;
	private int _DeNAID;
	private string _Name;
	private string _Description;
	private string _WeaponPhysicsName;

	public void Populate(Dictionary<string, object> dict)
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		_Name = TFUtils.LoadString(dict, "name", string.Empty);
		_Description = TFUtils.LoadString(dict, "description", string.Empty);
		_WeaponPhysicsName = TFUtils.LoadString(dict, "WeaponPhysics", string.Empty);
	}
}
