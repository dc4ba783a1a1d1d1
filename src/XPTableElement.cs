using System.Collections.Generic;

/// <summary>
/// Definition for the elements in the gear and player XP tables
/// </summary>
public class XPTableElement : ILoadableData
{
	protected string _Level;
	protected int _XPToLevel;
	protected int _BlacksmithCost;

	/// <summary>
	/// The level string doubles as this row's lookup key.
	/// </summary>
	public string KFFID
	{
		get { return _Level; }
	}

	// Unused
	public int DeNAID
	{
		get { return 0; }
	}

	// The total xp the user/gear must have to complete this level
	public int XPToLevel
	{
		get { return _XPToLevel; }
	}

	// The cost of blacksmith items the player must pay to complete this level
	public int BlacksmithCost
	{
		get { return _BlacksmithCost; }
	}

	public void Populate(Dictionary<string, object> dict)
	{
		// Missing fields fall back to an empty key and zero amounts.
		_Level = TFUtils.LoadString(dict, "level", string.Empty);
		_XPToLevel = TFUtils.LoadInt(dict, "xpToLevel", 0);
		_BlacksmithCost = TFUtils.LoadInt(dict, "blacksmithItemQuantity", 0);
	}
}
