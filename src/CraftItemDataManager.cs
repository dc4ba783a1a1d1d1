using System.IO;

/// <summary>
/// Our data container for the Blueprints/CraftItem.json: craft items (treasures), by KFFID or
/// by server item id.
/// </summary>
public class CraftItemDataManager : DataManager<CraftItemData>
{
	public CraftItemDataManager(string path)
	{
		FilePath = path;
	}

	private static CraftItemDataManager _instance = null;
	public static CraftItemDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CraftItemDataManager(Path.Combine("Blueprints", "CraftItem.json"));
			}
			return _instance;
		}
	}
}
