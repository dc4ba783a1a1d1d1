using System.IO;

/// <summary>
/// Our data container for the Blueprints/GearDescription.json: the weapon demo text of each
/// gear group, by group.
/// </summary>
public class GearDescriptionDataManager : DataManager<GearDescriptionData>
{
	public GearDescriptionDataManager(string path)
	{
		FilePath = path;
	}

	private static GearDescriptionDataManager _instance = null;
	public static GearDescriptionDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GearDescriptionDataManager(Path.Combine("Blueprints", "GearDescription.json"));
			}
			return _instance;
		}
	}
}
