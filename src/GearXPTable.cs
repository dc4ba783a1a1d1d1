/*
 * Lazily creates one shared GearXPTable whose FilePath, inherited from XPTable, points at
 * Blueprints/GearLevel.json.
 */
using System.IO;

public class GearXPTable : XPTable<XPTableElement>
{
	public GearXPTable(string path) {
		FilePath = path;
	}
	
	private static  GearXPTable _instance = null;
	public static GearXPTable Instance {
		get {
			if(_instance == null) {
				string path = Path.Combine("Blueprints", "GearLevel.json");
				_instance = new GearXPTable(path);
			}
			return _instance;
		}
	}
}
