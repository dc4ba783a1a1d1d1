/*
 * Lazily creates one shared ability data manager, reading Ability.json under the Blueprints
 * folder.
 */
using System.IO;

/// <summary>
/// Our data container for the Blueprints/Ability.json
/// </summary>
public class AbilityDataManager : DataManager<AbilityData>
{
	/// <summary>
	/// The constructor only records the path.
	/// </summary>
	public AbilityDataManager(string path)
	{
		FilePath = path;
	}

	private static AbilityDataManager _instance = null;
	public static AbilityDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AbilityDataManager(Path.Combine("Blueprints", "Ability.json"));
			}
			return _instance;
		}
	}
}
