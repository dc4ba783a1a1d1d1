using System.Globalization;
using System.IO;

/// <summary>
/// Our data container for the Blueprints/MiscParams.json: further named tuning values.
/// </summary>
public class MiscParamsDataManager : DataManager<KeyValueData>
{
	public MiscParamsDataManager(string path)
	{
		FilePath = path;
	}

	private static MiscParamsDataManager _instance = null;
	public static MiscParamsDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MiscParamsDataManager(Path.Combine("Blueprints", "MiscParams.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The default when the table has no such value.
	/// </summary>
	public float GetFloatValue(string key, float defaultValue)
	{
		KeyValueData data = GetData(key);
		return data != null ? float.Parse(data.Value, CultureInfo.InvariantCulture) : defaultValue;
	}
}
