using UnityEngine;
using System;

/// <summary>
/// This class defines and controls the behavior for a single gift in the TreasureGiftImport.
/// </summary>
public class TreasureGift : MonoBehaviour
{
	/// <summary>Reference to the image for the gift. Will be activated if the gift is common.</summary>
	public UISprite TreasureIcon;
	/// <summary>Reference to the texture for the gift. Will be activated if the gift is a ship texture.</summary>
	public UITexture TreasureTex;
	public UILabel TreasureLabel;
	
	/// <summary>Holds the information used to populate the visual elements.</summary>
	private StoreSetProductData mGift;
	
	/// <summary>
	/// Receives treasure gift data from the shop set, and sets visual information accordingly.
	/// </summary>
	/// <param name="set">
	/// A <see cref="StoreSetProductData"/>: Contains the information about the content for the visual elements.
	/// </param>
	public void Populate(StoreSetProductData set)
	{
		mGift = set;
		
		// Decides which element shows: true shows the TreasureIcon sprite, false shows the
		// TreasureTex texture.
		bool common = true;
		
		// Determine the resource type first.
		if(set.ProductType == RewardType.Coins) 
		{
			TreasureIcon.spriteName = "Currency_Coin_Bronze";
			common = true;
		}
		
		else if(set.ProductType == RewardType.PremiumCoins)
		{
			TreasureIcon.spriteName = "Currency_Coin_Gold";
			common = true;
		}
		
		else if(set.ProductType == RewardType.SilverKeys) 
		{
			TreasureIcon.spriteName = "Currency_Key_Silver";
			common = true;
		}
		
		// If not a resource, find an icon.
		else if(set.ProductType == RewardType.CraftItem)
		{
			CraftItemData cData = CraftItemDataManager.Instance.GetData(set.ProductID);
			if(cData != null)
			{
				SQUtils.SetTexture(TreasureTex.gameObject, "Icons_Treasure/" + cData.Icon);
			}
			common = false;
		}
		else if(set.ProductType == RewardType.Ship)
		{
			ShipData sData = ShipDataManager.Instance.GetData(set.ProductID);
			if(sData != null)
			{
				SQUtils.SetTexture(TreasureTex.gameObject, "Icons_Ship/" + sData.UITexture);
				common = false;
			}
			else
			{
				// An unknown ship ID falls back to a generic ship sprite instead of a texture.
				TreasureIcon.spriteName = "Ui_Ship_Icon";
				common = true;
			}
		}
		else
		{
			// Any product type not matched above is looked up as gear. The path is "Icons_", then
			// the gear Type name, then "/" and the UITexture.
			GearData gData = GearDataManager.Instance.GetData(set.ProductID);
			if(gData != null)
			{
				SQUtils.SetTexture(TreasureTex.gameObject, "Icons_" + gData.Type.ToString() + "/" + gData.UITexture);
			}
			common = false;
		}
		
		// For example, a Quantity of 5 shows as "x5".
		TreasureLabel.text = "x" + set.Quantity.ToString();
        
        // Exactly one of the icon and the texture stays active.
        TreasureIcon.gameObject.SetActive(common);
        TreasureTex.gameObject.SetActive(!common);
    }
	
	void Update()
	{
	}
}
