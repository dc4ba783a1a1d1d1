using System.IO;

/// <summary>
/// Our data container for the Blueprints/Item.json: every server item with its icon, by
/// server item id.
/// </summary>
public class ItemDataManager : DataManager<ItemListData>
{
	public ItemDataManager(string path)
	{
		FilePath = path;
	}

	private static ItemDataManager _instance = null;
	public static ItemDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ItemDataManager(Path.Combine("Blueprints", "Item.json"));
			}
			return _instance;
		}
	}
}
