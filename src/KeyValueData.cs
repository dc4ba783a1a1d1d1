using System.Collections.Generic;

/// <summary>
/// One named tuning value (KeyValues.json and MiscParams.json rows): the KFFID is the name.
/// </summary>
public class KeyValueData : ILoadableData
{
	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return 0; } }
	public string Value { get { return _Value; } }

	private string _KFFID;
	private string _Value;

	public void Populate(Dictionary<string, object> dict)
	{
		_KFFID = TFUtils.LoadString(dict, "KFFID", string.Empty);
		_Value = TFUtils.LoadString(dict, "Value", "0");
	}
}
