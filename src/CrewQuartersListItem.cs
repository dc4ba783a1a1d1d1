/*
 * Crew quarters card: shows a pirate's portrait and name, or a black portrait with "???" when not
 * unveiled. It sets the hire and purchasable markers, registers tutorial colliders, and on click
 * opens crew details for unveiled crew.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CrewQuartersListItem : MonoBehaviour {

    public UILabel Name;
    public UISprite Portrait;
    public GameObject HireLabel;
	public GameObject PurchasableLabel;
    Pirate mPirateData;

    public void Populate(Pirate pirateData)
    {
        mPirateData = pirateData;
        
        Portrait.spriteName = pirateData.Data.HudSprite;
        if (pirateData.Unveiled)
        {
            Name.text = pirateData.Data.Name;
            Portrait.color = Color.white;
            
            // The hire marker shows only for unveiled crew who are not yet recruited.
            HireLabel.SetActive( !pirateData.Recruited );

			// For recruited crew the purchasable marker means an upgrade is possible: an upgrade
			// target exists, every recipe item is owned in the needed amount, and the pirate is at
			// MaxLevel. For example, level 4 of 5 keeps it hidden even with all items owned.
			bool canUpgrade = false;
            IList<CraftQuantity> upgradeRecipe = null;

			if (pirateData.Recruited)
			{
				// Check Upgradable
				if (pirateData.Data.UpgradesToPirate != null)
					upgradeRecipe = pirateData.Data.UpgradesToPirate.Recipe;

				if (upgradeRecipe != null)
				{                        
					bool hasMissingItem = false;
					for (int j = 0; j < upgradeRecipe.Count; j++)
					{
						int owned = PlayerInfoScript.GetInstance().GetOwnedCraftItemQuantity(upgradeRecipe[j].CraftItem.KFFID);
						if (owned < upgradeRecipe[j].Amount)
						{
							hasMissingItem = true;
						}
					}

					if (pirateData.Recruited && pirateData.Level != pirateData.Data.MaxLevel)
					{
						hasMissingItem = true;
					}

					canUpgrade = !hasMissingItem;
				}


	            PurchasableLabel.SetActive(canUpgrade);
			}
			else
			{
            	// For unrecruited crew the marker follows CanBePurchased.
            	PurchasableLabel.SetActive(pirateData.CanBePurchased());
			}
		}
        else
        {
            Name.text = "???";
            Portrait.color = Color.black;
            HireLabel.SetActive(false);
            PurchasableLabel.SetActive(pirateData.CanBePurchased());
        }

        // A non-empty tutorial state registers this card with both the normal and the blacksmith
        // tutorial colliders.
        if (pirateData.Data.TutorialButtonState.Length > 0)
        {
            TutorialController.GetInstance().SetStateCollider(pirateData.Data.TutorialButtonState, this.gameObject, true);
            TutorialController.GetInstance().SetBlacksmithStateCollider(pirateData.Data.TutorialButtonState, this.gameObject, true);
        }
    }

    void OnClick()
    {
        if (!mPirateData.Unveiled)
            return;

        CrewDetailsController.Instance.InPrepFlow = false;
        CrewDetailsController.Instance.Show(mPirateData);

    }
}
