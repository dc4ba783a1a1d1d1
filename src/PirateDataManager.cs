using System.IO;

/// <summary>
/// Our data container for the Blueprints/Character.json: pirates by KFFID, by rank id (DeNAID)
/// or by character.
/// </summary>
public class PirateDataManager : DataManager<PirateData>
{
	public PirateDataManager(string path)
	{
		FilePath = path;
	}

	private static PirateDataManager _instance = null;
	public static PirateDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PirateDataManager(Path.Combine("Blueprints", "Character.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The character's first row in the file, its base rank; null when unknown.
	/// </summary>
	public PirateData GetByCharacterId(int characterId)
	{
		return DatabaseArray.Find(data => data.CharacterID == characterId);
	}
}
