using UnityEngine;

public struct Reward 
{
	public RewardType mType;
	public int mItemIDBridaFen;
	
	public int mAmount;
	
	/// <summary>
	/// Returns the icon texture name for this reward. Types with no branch here return an empty
	/// string.
	/// </summary>
	public string GetItemTexture()
	{
		if(mType == RewardType.Coins)
		{
			return "Currency_Coin_Bronze";
		}
		else if(mType == RewardType.PremiumCoins)
		{
			return "Currency_Coin_Gold";
		}
		else if(mType == RewardType.SilverKeys)
		{
			return "Currency_Key_Silver";
		}
		else if(mType == RewardType.CraftItem)
		{
			// Craft items and gear look up the icon by mItemIDBridaFen. The result of GetData is
			// used without a null check.
			CraftItemData data = CraftItemDataManager.Instance.GetData(mItemIDBridaFen);
			return data.Icon;
		}
		else if(mType == RewardType.Weapon 
			|| mType == RewardType.Armor
			|| mType == RewardType.Accessory)
		{
			GearData gear = GearDataManager.Instance.GetData(mItemIDBridaFen);
			return gear.UITexture;
		}
		return string.Empty;
	}
}
