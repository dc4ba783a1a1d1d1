using System.IO;

/// <summary>
/// Our data container for the Blueprints/Crew.json: enemy crews by KFFID. Their pirates come from
/// the pirate table, so it loads first.
/// </summary>
public class CrewDataManager : DataManager<CrewData>
{
	public CrewDataManager(string path)
	{
		FilePath = path;
		AddDependency(PirateDataManager.Instance);
	}

	private static CrewDataManager _instance = null;
	public static CrewDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CrewDataManager(Path.Combine("Blueprints", "Crew.json"));
			}
			return _instance;
		}
	}
}
