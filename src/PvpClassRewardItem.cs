using UnityEngine;

/// <summary>
/// A row of the PvP class list: the class's flag and title and the reward for reaching it.
/// </summary>
public class PvpClassRewardItem : MonoBehaviour
{
	public UILabel Title;

	public UITexture FlagTex;

	public UILabel RewardQuantity;

	public UISprite RewardIcon;

	public PvpClassData mEntry;

	/// <summary>
	/// The reward icon follows the duel screen's rule: gold for currency, the pirate's HUD sprite,
	/// else the item's texture.
	/// </summary>
	public void Populate()
	{
		Title.text = mEntry.Title;
		SQUtils.SetTexture(FlagTex.gameObject, "Icons_Flag/" + mEntry.FlagUISpriteName);
		RewardQuantity.text = "X " + mEntry.RewardQuantity.ToString();
		if (mEntry.Type == (int)ItemTypeEnum.Currency)
		{
			RewardIcon.spriteName = "Currency_Coin_Gold";
		}
		else if (mEntry.Type == (int)ItemTypeEnum.Pirate)
		{
			RewardIcon.spriteName = PirateDataManager.Instance.GetByCharacterId(mEntry.RewardItemID).HudSprite;
		}
		else
		{
			RewardIcon.spriteName = ItemDataManager.Instance.GetData(mEntry.RewardItemID).UITexture;
		}
	}
}
