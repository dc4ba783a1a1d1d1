using System.Collections.Generic;

/// <summary>
/// One server item (currencies, keys, craft items) with the texture of its icon.
/// </summary>
public class ItemListData : ILoadableData
{
	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	public string UITexture { get { return _UITexture; } }

	private string _KFFID;
	private int _DeNAID;
	private string _UITexture;

	public void Populate(Dictionary<string, object> dict)
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_DeNAID = TFUtils.LoadInt(dict, "id", 0);
		_UITexture = TFUtils.LoadString(dict, "UITexture", string.Empty);
	}
}
