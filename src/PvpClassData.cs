using System.Collections.Generic;

/// <summary>
/// One PvP class (Blueprints/PvpClass.json), read like an XP table row: "level" is the class
/// number and "xpToLevel" the rep points at which the class starts; the reward is given on
/// reaching it.
/// </summary>
public class PvpClassData : XPTableElement, ILoadableData
{
	public string Title { get { return _Title; } }
	public string FlagUISpriteName { get { return _FlagUISpriteName; } }
	public string FlagModelTextureName { get { return _FlagModelTextureName; } }
	/// <summary>Server product type of the reward: 6 a pirate (by CharacterID), 7 gold, else an item.</summary>
	public int Type { get { return _Type; } }
	public int RewardItemID { get { return _RewardItemID; } }
	public int RewardQuantity { get { return _RewardQuantity; } }

	private string _Title;
	private string _FlagUISpriteName;
	private string _FlagModelTextureName;
	private int _Type;
	private int _RewardItemID;
	private int _RewardQuantity;

	public new void Populate(Dictionary<string, object> dict)
	{
		base.Populate(dict);
		_Title = TFUtils.LoadString(dict, "title", string.Empty);
		_FlagUISpriteName = TFUtils.LoadString(dict, "FlagUISpriteName", string.Empty);
		_FlagModelTextureName = TFUtils.LoadString(dict, "FlagModelTextureName", string.Empty);
		_Type = TFUtils.LoadInt(dict, "rewardType", 0);
		_RewardItemID = TFUtils.LoadInt(dict, "rewardId", 0);
		_RewardQuantity = TFUtils.LoadInt(dict, "rewardQuantity", 0);
	}
}
