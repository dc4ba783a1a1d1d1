using System.IO;

/// <summary>
/// Our data container for the Blueprints/PvpClass.json. Rep points work as XP here: level N of
/// GetLevelData is the class at index N-1.
/// </summary>
public class PvpClassDataManager : XPTable<PvpClassData>
{
	public PvpClassDataManager(string path)
	{
		FilePath = path;
	}

	private static PvpClassDataManager _instance = null;
	public static PvpClassDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PvpClassDataManager(Path.Combine("Blueprints", "PvpClass.json"));
			}
			return _instance;
		}
	}

	public string GetUIFlagSpriteAtRepPoints(int repPoints)
	{
		return GetDataByIndex(GetCurrentLevel(repPoints) - 1).FlagUISpriteName;
	}
}
