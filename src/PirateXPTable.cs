/*
 * Lazily creates one shared PirateXPTable whose FilePath, inherited from XPTable, points at
 * Blueprints/CharacterLevel.json.
 */
using System.IO;

public class PirateXPTable : XPTable<XPTableElement>
{
	public PirateXPTable(string path) {
		FilePath = path;
	}

	private static  PirateXPTable _instance = null;
	public static PirateXPTable Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "CharacterLevel.json");
				_instance = new PirateXPTable(path);
			}
			return _instance;
		}
	}
}
