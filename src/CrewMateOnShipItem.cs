/*
 * Crew portrait shown on the ship in prep screens. Populate fills the head, weapon and stat
 * widgets from mPirate and darkens crew who are not unveiled or not recruited.
 * ToggleGroupVisibility picks which of head, weapon or stats shows. A click opens
 * CrewDetailsController in a mode chosen by the duel or quest map's mShowingCrewWeaponStats
 * counter. The widgets are found by child name on the first Populate.
 */
using UnityEngine;

public class CrewMateOnShipItem : MonoBehaviour
{
	public UISprite PrepPirateHead;
	public UITexture PrepPirateWeapon;
	public UITexture PrepPirateWeaponFrame;
	public UILabel PrepPirateStatsATK;
	public UILabel PrepPirateStatsHP;
	public GameObject PrepPirateWeaponGroup;
	public GameObject PrepPirateStatsGroup;
	public Pirate mPirate;
	public bool IsEnemy;
	public bool IsInEdit;
	public bool IsInRequiredPrep = false;
    public bool ShouldDisplayStats = true;
	public UISprite IconCheckForRequired;
	public UISprite IconGlowForRequired;
	bool initDone = false;
	
	void Init()
	{
		// Searches children, inactive ones too, by name; the group fields take the parents of the
		// weapon icon and the ATK label, and when several children match, the last one found wins.
		UITexture[] textures = GetComponentsInChildren<UITexture>(true);
		foreach(UITexture texture in textures)
		{
			if(texture.name == "Icon_Weapon")
			{
				PrepPirateWeapon = texture;
				PrepPirateWeaponGroup = texture.transform.parent.gameObject;
			}
			else if(texture.name == "BG")
			{
				PrepPirateWeaponFrame = texture;
			}
		}
		UILabel[] labels = GetComponentsInChildren<UILabel>(true);
		foreach(UILabel label in labels)
		{
			if(label.name.StartsWith("ATK"))
			{
				PrepPirateStatsATK = label;
				PrepPirateStatsGroup = label.transform.parent.gameObject;
			}
			else if(label.name.StartsWith("HP"))
			{
				PrepPirateStatsHP = label;
			}
		}
		UISprite[] sprites = GetComponentsInChildren<UISprite>(true);
		foreach(UISprite sprite in sprites)
		{
			if (sprite.name == "CrewMate_Portrait" || sprite.name.EndsWith("CrewMate"))
			{
				PrepPirateHead = sprite;
			}
			
			if(sprite.name == "CheckMark")
			{
				IconCheckForRequired = sprite;
			}
			
			if(sprite.name == "Required_Glow")
			{
				IconGlowForRequired = sprite;
			}
		}
		initDone = true;
	}

	public void Populate(bool forceShow = false)
	{
		if(!initDone)
			Init();

        if (mPirate == null)
            return;

		Color spriteColor = Color.white;
		// Enemies and forceShow calls keep full color; own crew not yet unveiled turn black, and
		// unveiled but unrecruited crew turn dark gray, halfway between black and gray.
		if(!IsEnemy && !forceShow)
		{
			// Grey out icon
			if(!mPirate.Unveiled)  
				spriteColor = Color.black;
			else if(!mPirate.Recruited)
				spriteColor = Color.Lerp(Color.black, Color.gray, 0.5f);
		}
        PrepPirateHead.spriteName = mPirate.Data.HudSprite;

        // Without a weapon, the weapon and frame textures keep whatever they showed before.
        if(mPirate.Weapon != null)
        {
		  SQUtils.SetTexture(PrepPirateWeapon.gameObject, "Icons_Weapon/"+mPirate.Weapon.UITexture);
          SQUtils.SetTexture(PrepPirateWeaponFrame.gameObject, "UI/"+mPirate.Weapon.GetRarityFrameTexture());
        }
        PrepPirateStatsATK.text = mPirate.Attack.ToString();
        PrepPirateStatsHP.text = mPirate.MaxHP.ToString();
        PrepPirateHead.color = PrepPirateWeaponFrame.color = PrepPirateWeapon.color = spriteColor;
	}

	/// <summary>
	/// surp picks the view: 0 head, 1 weapon, 2 stats; with ShouldDisplayStats off, both 1 and 2
	/// show the weapon. Any other value, such as 3, hides all of them.
	/// </summary>
	public void ToggleGroupVisibility(int surp, bool forceShow = false)
	{
	    Populate(forceShow);
	    // Populate runs even when the object is inactive, but visibility is only changed on an
	    // active object.
	    if (!gameObject.activeSelf)
	        return;

        
        PrepPirateHead.gameObject.SetActive(surp == 0);
        
        if(ShouldDisplayStats)
        {
            PrepPirateStatsGroup.SetActive (surp == 2);
            PrepPirateWeaponGroup.gameObject.SetActive (surp == 1);
        }
        else
        {
            PrepPirateWeaponGroup.gameObject.SetActive (surp == 2 || surp == 1);
        }

	}

    void OnClick()
    {
        if (!mPirate.Unveiled)
            return;

        CrewDetailsController.Instance.InPrepFlow = true;
        CrewDetailsController.Instance.mCurrentPirate = mPirate;
        CrewDetailsController.Instance.IsInEdit = IsInEdit;
        CrewDetailsController.Instance.IsFromRequired = IsInRequiredPrep;

        // The counter taken mod 3 follows the same cycle as surp: 0 opens the crew details, 1
        // opens gear details and the weapon view, 2 does nothing.
        int state = 0;
        if (CrewDetailsController.Instance.IsPvp)
        {
            state = DuelScreenController.Instance.mShowingCrewWeaponStats % 3;
        }
        else
        {
            state = QuestMapController.Instance.mShowingCrewWeaponStats % 3;
        }

        switch (state)
        {
            case 0:
                CrewDetailsController.Instance.Show(mPirate);
                break;

            case 1:
                CrewDetailsController.Instance.ShowGearDetailTween.SendMessage("OnClick");
                CrewDetailsController.Instance.ClickWeaponButton();
                break;

            case 2:
                break;
		}
	}
}
