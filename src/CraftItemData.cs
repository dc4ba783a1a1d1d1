using System.Collections.Generic;

/// <summary>
/// One craft item (treasure) row: recipes and rewards use it; its id is the server's item id.
/// </summary>
public class CraftItemData : ILoadableData
{
	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	public string Name { get { return _Name; } }
	public string Icon { get { return _Icon; } }

	private string _KFFID;
	private int _DeNAID;
	private string _Name;
	private string _Icon;

	public void Populate(Dictionary<string, object> dict)
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		_Name = TFUtils.LoadString(dict, "name", string.Empty);
		_Icon = TFUtils.LoadString(dict, "Icon", string.Empty);
	}
}
