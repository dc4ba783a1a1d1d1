/*
 * Lazily creates one shared UserXPTable whose FilePath, inherited from XPTable, points at
 * Blueprints/Level.json.
 */
using System.IO;

public class UserXPTable : XPTable<XPTableElement>
{
	public UserXPTable(string path) {
		FilePath = path;
	}

	private static  UserXPTable _instance = null;
	public static UserXPTable Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "Level.json");
				_instance = new UserXPTable(path);
			}
			return _instance;
		}
	}
}
