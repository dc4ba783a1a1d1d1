/*
 * Drives a crew member's detail screen. Show stores the pirate and fills the labels, bars and
 * icons. The gear panel, opened by the weapon, armor and accessory buttons, shows the one gear
 * piece chosen by mViewingItemType. Recruit, upgrade and blacksmith actions send a
 * BridaFenInterface request and do their work in its callback; the blacksmith callbacks only load
 * the XP and coin amounts, and Update then moves them onto the gear and off the player's coins a
 * little each frame until both reach zero. A value of -1 in the transfer fields means no transfer
 * is running, and blacksmith clicks are refused while one is. Input is locked when a success
 * callback begins and unlocked once its animation or transfer ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reached through Singleton&lt;CrewDetailsController&gt;; OnDestroy clears that static reference
/// when this instance goes away.
/// </summary>
public class CrewDetailsController : Singleton<CrewDetailsController>
{
	
	public Transform RecruitableBanner;
	
	public UILabel PirateName;
	public UITexture Portrait;
	public UILabel Position;
	public UILabel Description;
	
	public UILabel Level;
	public UILabel ExpLabel;
	public UISprite ExpBar;
	
	public UILabel HpLabel;
	public UISprite HpBar;
	public UILabel AtkLabel;
	public UISprite AtkBar;
	public UILabel DefLabel;
	public UISprite DefBar;

	public UITexture WeaponIconTex;
	public UITexture WeaponIconFrameTex;
	public UILabel WeaponLevel;
	public UILabel WeaponName;
	
	public UITexture ArmorIconTex;
	public UITexture ArmorIconFrameTex;
	public UILabel ArmorLevel;
	public UILabel ArmorName;

	public UITexture AccessoryIconTex;
	public UITexture AccessoryIconFrameTex;
	public UILabel AccessoryLevel;
	public UILabel AccessoryName;
	
	public Transform TreasureGroup;
	public UIGrid TreasureGrid;
	/// <summary>
	/// These four lists run in parallel, one entry per treasure slot; Populate indexes all of them
	/// with the same i and checks only TreasureIconsTex.Count, so they must have the same length.
	/// </summary>
	public List<Transform> TreasureIconGroups = new List<Transform>();
	public List<UITexture> TreasureIconsTex = new List<UITexture>();
	public List<UISprite> TreasureChecks = new List<UISprite>();
	public List<UILabel> TreasureAmounts = new List<UILabel>();
	
	public Transform UpgradeLock;
	public UILabel UpgradeButtonText;
	
	public UILabel RecruitTitleText;
	public UISprite RecruitIcon;
	public UILabel UpgradeTitleText;
	public UISprite UpgradeIcon;

	public UILabel GearDetailName;
	public UITexture GearDetailRarityFrameTex;
	public UITexture GearDetailIconTex;
	public UISprite GearDetailCrewIcon;
	public UILabel GearDetailCrewName;
	public UILabel GearDetailCrewLevel;
	public UILabel GearDetailType;
	
	public UILabel GearDetailLevel;
	public UILabel GearDetailXP;
	public UISprite GearDetailXPBar;
	
	public GameObject GearDetailHPGroup;
	public UILabel GearDetailHP;
	public UILabel GearDetailHPBoost;
	public UISprite GearDetailHPBar;
	
	public GameObject GearDetailAtkGroup;
	public UILabel GearDetailAtk;
	public UILabel GearDetailAtkBoost;
	public UISprite GearDetailAtkBar;
	
	public UILabel GearDetailDef;
	public UISprite GearDetailDefBar;
	
	public UILabel GearDetailPlayerCoins;
	public UILabel GearDetailBlacksmithCost;
	public Transform GearDetailBlacksmithGroup;

	public GameObject GearAbilityGroup;
	public UILabel GearAbilityName;
	public UILabel GearAbilityCooldown;
	public UILabel GearAbilityDesc;
	public UISprite GearAbilityIcon;
	public UISprite GearAbilityIconBG;
	public GameObject BlacksmithLock;

	public Transform GearStatsGroup;
	
	public Transform RecruitCrewTween;
	public Transform UpgradeCrewTween;
	public Transform ShowCrewDetailTween;
	public Transform ShowGearDetailTween;
	public UIPlayTween BlacksmithLevelUpTween;
	public UIPlayTween BlacksmithTutorialTween;

	public UILabel GearDetailBlacksmithCostX;
	public UILabel GearDetailBlacksmithLevelX;

	public float BlacksmithExpTransferSpeed = 1f;

	/// <summary>
	/// The grid's x position from Awake; Populate recentres the grid from this base each time, so
	/// shifts never pile up.
	/// </summary>
	private float mInitialTreasureGridPos;

	public Pirate mCurrentPirate;
	
	/// <summary>
	/// Which gear piece the detail panel, the blacksmith actions and Update work on: Weapon, Armor
	/// or Accessory. Any other value makes the GetViewed helpers return null.
	/// </summary>
	private RewardType mViewingItemType;
	
	/// <summary>
	/// XP still to add during a blacksmith transfer; -1 means no transfer is running, and Update
	/// does nothing with the blacksmith while it holds that value.
	/// </summary>
	private float mBlacksmithExpGainAmount = -1f;
	/// <summary>
	/// Coins still to deduct during a transfer; the blacksmith click handlers check this field for
	/// -1 to refuse a second request while one is running.
	/// </summary>
	private float mBlacksmithCoinTransferAmount = -1f;
	/// <summary>
	/// Coins deducted per point of XP, so the coin count falls in step with the XP bar and both
	/// finish together.
	/// </summary>
	private float mBlacksmithCoinsPerExp = 0f;
	
	private float mGearStatsGroupStartPos = 0f;

	/// <summary>
	/// Transfer speed for the multi-level blacksmith; BlacksmithXCallback copies it into
	/// BlacksmithExpTransferSpeed, and Update puts the speed back to 1 when the transfer ends.
	/// </summary>
	private float mBlacksmithXSpeed = 5f;

	/// <summary>
	/// Total XP and cost worked out by OnBlacksmithXClicked, kept until BlacksmithXCallback starts
	/// the transfer with them.
	/// </summary>
	private float mBlacksmithMultiExpGain = 0f;
	private float mBlacksmithMultiCost = 0f;

	private float infoTimer = 0f;
	private float infoTimeLimit = 1f;
	/// <summary>
	/// Set when the info popup opens; Update clears it after infoTimeLimit seconds, so repeat info
	/// clicks are ignored for that time.
	/// </summary>
	private bool showPirateInfo;

	/// <summary>
	/// These flags pick where OnPrevCrewClicked and OnNextCrewClicked find the next pirate, and
	/// which lists RefreshCrewImages rebuilds.
	/// </summary>
	public bool InPrepFlow = false;
	public bool IsInEdit = false;
	public bool IsFromRequired = false;

	public bool IsPvp = false;

	void Awake()
	{
		// Both starting positions are captured once, before any layout code moves these objects,
		// and serve as fixed bases from then on.
		mInitialTreasureGridPos = TreasureGrid.transform.localPosition.x;
		mGearStatsGroupStartPos = GearStatsGroup.localPosition.y;
	}

	void Update()
	{
		if(showPirateInfo)
		{
			// Counts up only while the flag is set; once one second has passed (the default
			// infoTimeLimit), both the flag and the timer are reset.
			infoTimer += Time.deltaTime;
			if(infoTimer >= infoTimeLimit)
			{
				showPirateInfo = false;
				infoTimer = 0f;
			}
		}

		// Shown every frame for as long as the blacksmith tutorial has not started.
		BlacksmithLock.SetActive(TutorialController.GetInstance ().GetBlacksmithTutorialState () == BlacksmithTutorialState.NotStarted);

		if (mBlacksmithExpGainAmount != -1) {

			// The level data is read again each frame, so when a multi-level transfer crosses a
			// level, the per-frame amount follows the new level's XP size.
			XPLevelData ald = GetViewedLevelData();
			// At speed 1 this moves one full level's worth of XP per second; for example, a 200 XP
			// level at 0.02 s per frame gives 4 XP per frame.
			float expTransferAmount = Time.deltaTime * BlacksmithExpTransferSpeed * ald.mTotalXPInCurrentLevel;
			float costTransferAmount = expTransferAmount * mBlacksmithCoinsPerExp;
			// This runs only when the speed is set below 1: the per-frame amount is cut to a whole
			// number, raised to at least 1, and kept to no more than the XP left in the current
			// level.
			if(BlacksmithExpTransferSpeed < 1f)
			{
				expTransferAmount = (int)(Time.deltaTime * BlacksmithExpTransferSpeed * ald.mTotalXPInCurrentLevel);
				costTransferAmount = expTransferAmount * mBlacksmithCoinsPerExp;
				if(expTransferAmount < 1)
				{
					expTransferAmount = 1f;
				}
				if(expTransferAmount > ald.mRemainingXPToLevelUp)
				{
					expTransferAmount = ald.mRemainingXPToLevelUp;
				}
			}
			if (expTransferAmount > mBlacksmithExpGainAmount) {
				expTransferAmount = mBlacksmithExpGainAmount;
			}
			// Only whole points are awarded. The cast value before the step minus the cast value
			// after it carries fractions over to later frames: from 10.0 a step of 2.5 leaves 7.5
			// and awards 3, the next step leaves 5.0 and awards 2, so the total awarded equals the
			// starting whole amount.
			int expTransferInt = (int)mBlacksmithExpGainAmount;
			mBlacksmithExpGainAmount -= expTransferAmount;
			int expTransferIntAmt = expTransferInt - (int)mBlacksmithExpGainAmount;
			int newXP = mCurrentPirate.GetGearXP (mViewingItemType) + expTransferIntAmt;
			mCurrentPirate.SetGearXP (mViewingItemType, newXP);

			// Coins use the same rule as XP: the step is capped at what is left, and the
			// whole-coin difference is what gets deducted.
			if (costTransferAmount > mBlacksmithCoinTransferAmount) {
				costTransferAmount = mBlacksmithCoinTransferAmount;
			}
			int costTransferInt = (int)mBlacksmithCoinTransferAmount;
			mBlacksmithCoinTransferAmount -= costTransferAmount;
			int costTransferIntAmt = costTransferInt - (int)mBlacksmithCoinTransferAmount;

			// Coins are taken off the local save here, bit by bit, after the server has already
			// accepted the request.
			PlayerInfoScript.GetInstance().SaveData.Coins -= costTransferIntAmt;

			// Both amounts reach zero together when mBlacksmithCoinsPerExp is exact; the reset
			// puts back the -1 markers and the normal speed, and releases the input lock taken in
			// the callback.
			if (mBlacksmithCoinTransferAmount <= 0 && mBlacksmithExpGainAmount <= 0) {
				// clear
				mBlacksmithCoinTransferAmount = -1;
				mBlacksmithExpGainAmount = -1;
				BlacksmithExpTransferSpeed = 1f;
				UICamera.UnlockInput();
				// The frozen view shows a full bar at the level just passed;
				// OnBlacksmithLevelUpTweenFinished then shows the real values once the level-up
				// tween ends.
				PopulateItemDetail (true);
				BlacksmithLevelUpTween.SendClick ();
			
				BridaFenInterface.OkToUpdateUserData ();
			} else {
				// While the transfer runs, the XP text, the bar and the coin counts are redrawn
				// from the values changed above.
				UpdateItemDetailExp (false);
				GearDetailBlacksmithCost.text = ((int)mBlacksmithCoinTransferAmount).ToString ();
				GearDetailPlayerCoins.text = PlayerInfoScript.GetInstance ().SaveData.Coins.ToString ();

				if(GearDetailBlacksmithCostX != null)
				{
					GearDetailBlacksmithCostX.text = ((int)mBlacksmithCoinTransferAmount).ToString();
				}
			}
		}
	}
	
	
	public void Show(Pirate pirateData)
	{
		// The pirate must be stored first, because Populate reads everything from mCurrentPirate.
		mCurrentPirate = pirateData;
		
		Populate();

		ShowCrewDetailTween.SendMessage("OnClick");
	}
	
	private void Populate()
	{
		// The banner is visible only for pirates not yet recruited.
		RecruitableBanner.gameObject.SetActive(!mCurrentPirate.Recruited);

		// The pirate's own level is capped at its data's MaxLevel. Gear levels are read with a cap
		// of 0, and only their current level is shown here.
		XPLevelData ldp = PirateXPTable.Instance.GetLevelData(mCurrentPirate.XP, mCurrentPirate.Data.MaxLevel);
		XPLevelData ldw = GearXPTable.Instance.GetLevelData(mCurrentPirate.WeaponXP, 0);
		XPLevelData lda = GearXPTable.Instance.GetLevelData(mCurrentPirate.ArmorXP, 0);
		XPLevelData ldac = GearXPTable.Instance.GetLevelData(mCurrentPirate.AccessoryXP, 0);
		
		PirateName.text = mCurrentPirate.Data.Name;

		Portrait.ReplaceTexture ("Crew_Bodies/" + mCurrentPirate.Data.FullBodyTexture);
		Position.text = mCurrentPirate.Data.PositionText;
		Description.text = mCurrentPirate.Data.DescriptionText;
		
		Level.text = ldp.mCurrentLevel.ToString();
		if(ldp.mIsAtMaxLevel)
		{
			ExpLabel.text = "MAX";
		}
		else
		{
			ExpLabel.text = mCurrentPirate.XP.ToString() + "/" + ldp.mXPToPassCurrentLevel.ToString();
		}
		
		ExpBar.fillAmount = (ldp.mPercentThroughCurrentLevel);
		
		HpLabel.text = mCurrentPirate.MaxHP.ToString();
		
		AtkLabel.text = mCurrentPirate.Attack.ToString();
		
		DefLabel.text = mCurrentPirate.Defense.ToString();
		
		SQUtils.SetTexture(WeaponIconTex.gameObject, "Icons_" + mCurrentPirate.Weapon.Type.ToString() + "/" + mCurrentPirate.Weapon.UITexture);
		SQUtils.SetTexture(WeaponIconFrameTex.gameObject, "UI/" + mCurrentPirate.Weapon.GetRarityFrameTexture());


		WeaponLevel.text = ldw.mCurrentLevel.ToString();

		WeaponName.text = mCurrentPirate.Weapon.Name;
		
		SQUtils.SetTexture(ArmorIconTex.gameObject, "Icons_" + mCurrentPirate.Armor.Type.ToString() + "/" + mCurrentPirate.Armor.UITexture);
		SQUtils.SetTexture(ArmorIconFrameTex.gameObject, "UI/" + mCurrentPirate.Armor.GetRarityFrameTexture());
		ArmorLevel.text = lda.mCurrentLevel.ToString();
		ArmorName.text = mCurrentPirate.Armor.Name;
		
		SQUtils.SetTexture(AccessoryIconTex.gameObject, "Icons_" + mCurrentPirate.Accessory.Type.ToString() + "/" + mCurrentPirate.Accessory.UITexture);
		SQUtils.SetTexture(AccessoryIconFrameTex.gameObject, "UI/" + mCurrentPirate.Accessory.GetRarityFrameTexture());
		AccessoryLevel.text = ldac.mCurrentLevel.ToString();
		AccessoryName.text = mCurrentPirate.Accessory.Name;

		// Requirements come from the pirate's own recipe if it is not recruited yet, or from the
		// next form's recipe if it can be upgraded; otherwise they stay null and the treasure
		// group is hidden.
		IList<CraftQuantity> upgradeRequirement = null;
		if(!mCurrentPirate.Recruited)
		{
			upgradeRequirement = mCurrentPirate.Data.Recipe;
			UpgradeButtonText.text = "RECRUIT";
		}
		else if (mCurrentPirate.Data.UpgradesToPirate != null)
		{
			upgradeRequirement = mCurrentPirate.Data.UpgradesToPirate.Recipe;
			UpgradeButtonText.text = "UPGRADE";
		}
		
		if(upgradeRequirement != null)
		{
			TreasureGroup.gameObject.SetActive (true);
			bool hasEnough = false;
			// All slots are hidden first, so slots left over from a pirate with more requirements
			// do not stay visible.
			foreach(Transform iconGroup in TreasureIconGroups)
			{
				iconGroup.gameObject.SetActive(false);
			}
			for(int i = 0; i < upgradeRequirement.Count; i++)
			{
				// Requirements beyond the number of slots are not shown.
				if(i >= TreasureIconsTex.Count)
				{
					break;
				}
				TreasureIconGroups[i].gameObject.SetActive(true);
				int treasureQuantity = PlayerInfoScript.GetInstance ().GetOwnedCraftItemQuantity (upgradeRequirement [i].CraftItem.KFFID);
				SQUtils.SetTexture(TreasureIconsTex[i].gameObject, "Icons_Treasure/" + upgradeRequirement[i].CraftItem.Icon);

				TreasureAmounts[i].text = treasureQuantity.ToString() + "/" + upgradeRequirement[i].Amount.ToString();
				if(treasureQuantity >= upgradeRequirement[i].Amount)
				{
					TreasureAmounts[i].color = Color.green;
				}
				else
				{
					TreasureAmounts[i].color = Color.red;
				}

				// The flag is set when any requirement is short. Later it turns the lock on, so it
				// means "blocked" rather than "enough".
				if(treasureQuantity < upgradeRequirement [i].Amount)
				{
					TreasureChecks[i].gameObject.SetActive(false);
					hasEnough = true;
				}
				else
				{
					TreasureChecks[i].gameObject.SetActive(true);
				}
			}
			
			// A recruited pirate below its max level is always blocked, whatever treasure the
			// player owns.
			if(mCurrentPirate.Recruited && (mCurrentPirate.Level != mCurrentPirate.Data.MaxLevel))
			{
				hasEnough = true;
			}

			// Centres the visible slots: with 4 slots, 2 requirements and a cell width of 100, the
			// grid moves 100 to the right of its starting x.
			float xShift = TreasureGrid.cellWidth * (TreasureIconsTex.Count - upgradeRequirement.Count) / 2f;
			Vector3 gridPosAdjusted = TreasureGrid.transform.localPosition;
			gridPosAdjusted.x = mInitialTreasureGridPos + xShift;
			TreasureGrid.transform.localPosition = gridPosAdjusted;

			UpgradeLock.gameObject.SetActive(hasEnough);
		}
		else
		{
			TreasureGroup.gameObject.SetActive (false);
		}
	}
	
	public void OnPurchaseClicked()
	{
		// Returns at or before the TutorialDone state; the purchase itself is in
		// OnPurchaseClickedAfterTutorial, which tutorial code can call directly.
		if (TutorialController.GetInstance ().GetTutorialState () <= TutorialState.TutorialDone) {
			return;
		}
		OnPurchaseClickedAfterTutorial ();
	}
	
	public void OnPurchaseClickedAfterTutorial()
	{
		// The lock state set by Populate is the gate, so this depends on Populate having run for
		// the current pirate. The message then gives the reason: the level, or missing treasure.
		if(UpgradeLock.gameObject.activeSelf)
		{
			if(mCurrentPirate.Recruited)
			{
				if(mCurrentPirate.Level != mCurrentPirate.Data.MaxLevel)
				{
					Singleton<SimplePopupController>.Instance.ShowMessage(mCurrentPirate.Data.Name, "This crewmate must be at maximum level to upgrade.");
				}
				else
				{
					Singleton<SimplePopupController>.Instance.ShowMessage(mCurrentPirate.Data.Name, "You don't have all of the treasure required to upgrade this crewmate.");
				}
			}
			else
			{
				Singleton<SimplePopupController>.Instance.ShowMessage(mCurrentPirate.Data.Name, "You don't have all of the treasure required to recruit this crewmate.");
			}
		}
		else if(!mCurrentPirate.Recruited)
		{
			BridaFenInterface.CharacterUnlockRequest request = new BridaFenInterface.CharacterUnlockRequest();
			request.mCharacterID = mCurrentPirate.Data.KFFID;
			request.mCharacterIDBridaFen = mCurrentPirate.Data.CharacterID;
			
			// The load icon stays up until the matching callback hides it, on success and on
			// failure alike.
			LoadIconController.Show();
			BridaFenInterface.CallCharacterUnlock(RecruitPirateCallback, request);
		}
		else
		{
			BridaFenInterface.CharacterUpgradeRequest request = new BridaFenInterface.CharacterUpgradeRequest();
			// An upgrade requests the ID of the form the pirate upgrades to, while the unlock
			// above requests the pirate's own ID.
			request.mCharacterID = mCurrentPirate.Data.UpgradesToID;
			request.mCharacterIDBridaFen = mCurrentPirate.Data.CharacterID;

			LoadIconController.Show();
			BridaFenInterface.CallCharacterUpgrade(UpgradePirateCallback, request);
		}
	}
	
	private void RecruitPirateCallback(object resultObj)
	{
		// On failure the callback only hides the load icon and changes nothing else.
		LoadIconController.Hide();

		BridaFenInterface.CharacterUnlockResult result = resultObj as BridaFenInterface.CharacterUnlockResult;
		if(result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			// Input stays locked until PlayVictoryAnimFor3Sec ends.
			UICamera.LockInput ();
			mCurrentPirate.Recruit();
			
			RecruitTitleText.text = mCurrentPirate.Data.Name + " has joined your crew!";
			RecruitIcon.spriteName = mCurrentPirate.Data.HudSprite;
			
			BridaFenInterface.OkToUpdateUserData();
			
			RecruitCrewTween.SendMessage("OnClick");
			// The crew list is rebuilt before Populate so the list shows the recruit too, and
			// Populate then hides the banner and switches the button to upgrade.
			Singleton<CrewQuartersController>.Instance.PopulateCrewList();
			Populate ();

			// play victory anim for 3 sec			
			StartCoroutine (PlayVictoryAnimFor3Sec(mCurrentPirate.Data));
		}
	}

	IEnumerator PlayVictoryAnimFor3Sec(PirateData pirateData)
	{
		GameObject pirateInstance = null;
		// Finds the spawned model whose key matches the pirate's ID; if there is none, no
		// animation plays, but input is still unlocked at the end.
		foreach(KeyValuePair<string, GameObject> kv in Singleton<CrewModelManager>.Instance.spawnedPirateInstances)
		{
			if(kv.Key == pirateData.KFFID){
				pirateInstance = kv.Value;
				break;
			}
		}

		if(pirateInstance != null){
			Singleton<GachaOpenSequencer>.Instance.PlayVictoryAnimOnChar(pirateInstance);
			yield return new WaitForSeconds(3f);
			var anim = pirateInstance.GetComponentInChildren<Animator>();
			// After three seconds the BackToIdle trigger is set and the victory variation is
			// reset; 0.3 s later the BackToIdle bool is cleared.
			anim.SetTrigger("BackToIdle");
			anim.SetInteger("VictoryVariation",0);
			yield return new WaitForSeconds(0.3f);
			anim.SetBool("BackToIdle",false);
		}
		UICamera.UnlockInput ();
	}
	
	private void UpgradePirateCallback(object resultObj)
	{
		LoadIconController.Hide();

		BridaFenInterface.CharacterUpgradeResult result = resultObj as BridaFenInterface.CharacterUpgradeResult;
		if(result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			UICamera.LockInput ();
			// Name and ID are saved before Upgrade, because after it Data belongs to the upgraded
			// form, and the old model is found by the old ID.
			string oldPirateName = mCurrentPirate.Data.Name;
			string pirateKFFID = mCurrentPirate.Data.KFFID;

			mCurrentPirate.Upgrade();
			
			UpgradeTitleText.text = oldPirateName + " has been upgraded!";
			UpgradeIcon.spriteName = mCurrentPirate.Data.HudSprite;
			
			BridaFenInterface.OkToUpdateUserData();
			
			UpgradeCrewTween.SendMessage("OnClick");
			Singleton<CrewQuartersController>.Instance.PopulateCrewList();
			Populate();


			//destroy old pirate model.. 
			Singleton<CrewModelManager>.Instance.ShowCrewOnCrewQuater();

			// The old model is destroyed inside the loop, but the dictionary entry is removed only
			// after it, since removing while iterating the dictionary throws.
			foreach(KeyValuePair<string, GameObject> kv in Singleton<CrewModelManager>.Instance.spawnedPirateInstances)
			{
				if(kv.Key == pirateKFFID){
					GameObject targetPirate = kv.Value;
					Destroy(targetPirate);
				}
			}
			Singleton<CrewModelManager>.Instance.spawnedPirateInstances.Remove(pirateKFFID);

			//play victory anim for a few sec;
			StartCoroutine(PlayVictoryAnimFor3Sec(mCurrentPirate.Data));
		}
	}
	
	public void ClickWeaponButton()
	{
		mViewingItemType = RewardType.Weapon;
		
		PopulateItemDetail(false);

		// Going into the gear panel during either of these blacksmith tutorial steps plays the
		// tutorial tween.
		if (TutorialController.GetInstance ().GetBlacksmithTutorialState () == BlacksmithTutorialState.BlacksmithCrewDetails ||
		    TutorialController.GetInstance ().GetBlacksmithTutorialState () == BlacksmithTutorialState.BlacksmithScreenGuide) {
			BlacksmithTutorialTween.SendClick ();
		}

	}

	public void OnShowBlacksmithTutorial2()
	{
		TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.BlacksmithScreenGuideStep2);
	}
	
	public void ClickArmorButton()
	{
		mViewingItemType = RewardType.Armor;
		
		PopulateItemDetail(false);
	}
	
	public void ClickAccessoryButton()
	{
		mViewingItemType = RewardType.Accessory;
		
		PopulateItemDetail(false);
	}
	
	/// <summary>
	/// Maps mViewingItemType to the pirate's gear piece; any other type returns null.
	/// </summary>
	private GearData GetViewedGearData()
	{
		if(mViewingItemType == RewardType.Weapon)
		{
			return mCurrentPirate.Weapon;
		}
		else if(mViewingItemType == RewardType.Armor)
		{
			return mCurrentPirate.Armor;
		}
		else if(mViewingItemType == RewardType.Accessory)
		{
			return mCurrentPirate.Accessory;
		}
		return null;
	}
	
	/// <summary>
	/// The level data of the viewed gear, from its current XP and capped at that gear's MaxLevel.
	/// </summary>
	private XPLevelData GetViewedLevelData()
	{
		if(mViewingItemType == RewardType.Weapon)
		{
			return GearXPTable.Instance.GetLevelData(mCurrentPirate.WeaponXP, mCurrentPirate.Weapon.MaxLevel);
		}
		else if(mViewingItemType == RewardType.Armor)
		{
			return GearXPTable.Instance.GetLevelData(mCurrentPirate.ArmorXP, mCurrentPirate.Armor.MaxLevel);
		}
		else if(mViewingItemType == RewardType.Accessory)
		{
			return GearXPTable.Instance.GetLevelData(mCurrentPirate.AccessoryXP, mCurrentPirate.Accessory.MaxLevel);
		}
		return null;
	}	
	
	/// <summary>
	/// The same lookup for any XP value; the multi-level cost loops use it to step through levels
	/// ahead of the gear's real XP.
	/// </summary>
	private XPLevelData GetViewedLevelDataForXP(int xp)
	{
		if(mViewingItemType == RewardType.Weapon)
		{
			return GearXPTable.Instance.GetLevelData(xp, mCurrentPirate.Weapon.MaxLevel);
		}
		else if(mViewingItemType == RewardType.Armor)
		{
			return GearXPTable.Instance.GetLevelData(xp, mCurrentPirate.Armor.MaxLevel);
		}
		else if(mViewingItemType == RewardType.Accessory)
		{
			return GearXPTable.Instance.GetLevelData(xp, mCurrentPirate.Accessory.MaxLevel);
		}
		return null;
	}
	
	private void PopulateItemDetail(bool freezeExp)
	{
		GearData gear = GetViewedGearData();
		XPLevelData xpldata = GetViewedLevelData();
		
		int pirateLevel = PirateXPTable.Instance.GetCurrentLevel(mCurrentPirate.XP);
		
		GearDetailName.text = gear.Name;
		SQUtils.SetTexture(GearDetailRarityFrameTex.gameObject, "UI/" + gear.GetRarityFrameTexture());
		SQUtils.SetTexture(GearDetailIconTex.gameObject, "Icons_" + gear.Type.ToString() + "/" + gear.UITexture);
		
		GearDetailCrewIcon.spriteName = mCurrentPirate.Data.HudSprite;
		GearDetailCrewName.text = mCurrentPirate.Data.Name;
		GearDetailCrewLevel.text = pirateLevel.ToString();
		
		GearDetailType.text = gear.GetItemTypeName();
		
		// Accessories show percentage boosts along with the absolute amounts added to the pirate;
		// for example, a boost of 0.125 reads "+12.5%".
		if(gear.Type == RewardType.Accessory)
		{
			GearDetailHPGroup.SetActive (true);
			
			GearDetailHP.text = "+" + (gear.GetHPBoostAtLevel(xpldata.mCurrentLevel) * 100f).ToString ("F1") + "%";
			GearDetailHPBoost.text = "(+" + mCurrentPirate.AccessoryHPAdd.ToString () + ")";
			
			GearDetailAtkGroup.SetActive (true);
			
			GearDetailAtk.text = "+" + (gear.GetAttackBoostAtLevel(xpldata.mCurrentLevel) * 100f).ToString ("F1") + "%";
			GearDetailAtkBoost.text = "(+" + mCurrentPirate.AccessoryAttackAdd.ToString () + ")";
		}
		else
		{
			// Weapons and armor show flat values, with "--" when a stat is 0 at this level.
			GearDetailHP.text = gear.GetHPAtLevel(xpldata.mCurrentLevel) == 0 ? "--" : "+" + gear.GetHPAtLevel(xpldata.mCurrentLevel).ToString();
			GearDetailHPBoost.text = string.Empty;

			GearDetailAtk.text = gear.GetAttackAtLevel(xpldata.mCurrentLevel) == 0 ? "--" : "+" + gear.GetAttackAtLevel(xpldata.mCurrentLevel).ToString ();
			GearDetailAtkBoost.text = string.Empty;
		}
		
		GearDetailDef.text = gear.GetDefenseAtLevel(xpldata.mCurrentLevel).ToString();

		if (gear.Ability != null) {
						
			GearAbilityGroup.SetActive(true);
			GearAbilityName.text = gear.Ability.Name;
		
			GearAbilityName.color = GetColorFromJson (gear.Ability.BasePropertyColor);

			string abilityValue = AbilityProcessor.Instance.GetAbilityValue(gear.Ability);
			GearAbilityDesc.text = gear.Ability.Description.Replace("<val>", abilityValue);

			// With an ability, the stats group goes back to its starting height; without one, the
			// group is moved 70 units from that start into the space left by the hidden ability
			// group.
			Vector3 stats = GearStatsGroup.localPosition;
			stats.y = mGearStatsGroupStartPos;
			GearStatsGroup.localPosition = stats;
			
			GearAbilityIcon.spriteName = gear.Ability.IconSpriteName;
			GearAbilityIconBG.color = GetColorFromJson(gear.Ability.BasePropertyColor);

		} else {
			GearAbilityGroup.SetActive(false);

			Vector3 stats = GearStatsGroup.localPosition;
			stats.y = mGearStatsGroupStartPos + 70f;
			GearStatsGroup.localPosition = stats;
		}
		
		UpdateItemDetailExp (freezeExp);
	
		if(xpldata.mIsAtMaxLevel)
		{
			GearDetailBlacksmithGroup.gameObject.SetActive(false);
		}
		else
		{
			GearDetailBlacksmithGroup.gameObject.SetActive(true);
			GearDetailBlacksmithCost.text = xpldata.mBlacksmithCostToPassCurrentLevel.ToString();
			int xarrayCost = 0;
			int xarrayXP = 0;
			int xatStartingXP = 0;
			if(mViewingItemType == RewardType.Weapon)
			{
				xarrayXP = mCurrentPirate.Weapon.MaxLevel;
				xatStartingXP = mCurrentPirate.WeaponXP;
			}
			else if(mViewingItemType == RewardType.Armor)
			{
				xarrayXP = mCurrentPirate.Armor.MaxLevel;
				xatStartingXP = mCurrentPirate.ArmorXP;
			}
			else
			{
				xarrayXP = mCurrentPirate.Accessory.MaxLevel;
				xatStartingXP = mCurrentPirate.AccessoryXP;
			}
			int tempIntvalue = xatStartingXP;
			// Previews at most five levels: at level 8 with a max of 10 it previews 2; at level 3
			// with a max of 20 it previews 5.
			int levelThreshold = (xarrayXP - xpldata.mCurrentLevel) < 5 ? xarrayXP - xpldata.mCurrentLevel : 5;
			// Each step adds the cost to pass the level the XP is in, then moves the XP to the
			// start of the next level, so the sum covers whole levels from the current one.
			for(int i = 0;i < levelThreshold; i++){
				XPLevelData xpldataLocal = GetViewedLevelDataForXP(tempIntvalue);
				xarrayCost += xpldataLocal.mBlacksmithCostToPassCurrentLevel;
				tempIntvalue += xpldataLocal.mRemainingXPToLevelUp;

			}

			if(GearDetailBlacksmithCostX != null)
			{
				GearDetailBlacksmithCostX.text = xarrayCost.ToString();
			}

			if(GearDetailBlacksmithLevelX != null)
			{
				GearDetailBlacksmithLevelX.text = "+Lv. " + levelThreshold.ToString();
			}

		}
		
		// Populate runs after the gear fields are set, so the crew summary and its gear levels are
		// redrawn as well.
		Populate();
		
		GearDetailPlayerCoins.text = PlayerInfoScript.GetInstance().SaveData.Coins.ToString();
	}
	
	private void UpdateItemDetailExp(bool freezeExp)
	{
		UILabel targetLevelLabel = null;
		if(mViewingItemType == RewardType.Weapon)
		{
			targetLevelLabel = WeaponLevel;
		}
		else if(mViewingItemType == RewardType.Armor)
		{
			targetLevelLabel = ArmorLevel;
		}
		else if(mViewingItemType == RewardType.Accessory)
		{
			targetLevelLabel = AccessoryLevel;
		}

		XPLevelData xpldata = GetViewedLevelData();
		if(xpldata.mIsAtMaxLevel)
		{
			GearDetailLevel.text = "Max";
			// Max level is shown as a colour halfway between yellow and red.
			GearDetailLevel.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
		}
		else
		{
			GearDetailLevel.text = xpldata.mCurrentLevel.ToString() + "/" + xpldata.mMaxLevel.ToString();
			GearDetailLevel.color = Color.white;
		}
		
		// The gear's row on the crew summary is given the same level text as the detail panel.
		targetLevelLabel.text = GearDetailLevel.text;
		
		if(xpldata.mIsAtMaxLevel)
		{
			GearDetailXP.text = "MAX";
		}
		else if(freezeExp)
		{
			// The frozen view shows the XP that reaches the current level over itself, with a full
			// bar below, so a level just gained looks completed.
			GearDetailXP.text = xpldata.mXPToReachCurrentLevel.ToString() + "/" + xpldata.mXPToReachCurrentLevel.ToString();	// stop at previous level
		}
		else
		{
			GearDetailXP.text = xpldata.mCurrentXP.ToString() + "/" + xpldata.mXPToPassCurrentLevel.ToString();
		}
		
		GearDetailXPBar.fillAmount = (freezeExp ? 1f : xpldata.mPercentThroughCurrentLevel);
	}
	
	public void OnBlacksmithClicked()
	{
		// Clicks are ignored until the blacksmith tutorial reaches the WeaponButton step.
		if (TutorialController.GetInstance ().GetBlacksmithTutorialState () < BlacksmithTutorialState.WeaponButton) {
			return;
		}
		OnBlacksmithClickedAfterTutorial ();
	}
	
	public void OnBlacksmithXClicked()
	{
		if (TutorialController.GetInstance ().GetBlacksmithTutorialState () < BlacksmithTutorialState.WeaponButton) {
			return;
		}
		
		if (mBlacksmithCoinTransferAmount != -1) {
			return;
		}
		
		XPLevelData xpldata = GetViewedLevelData();
		if(xpldata.mIsAtMaxLevel)
		{
			return;
		}
		
		int arrayCost = 0;
		int arrayXP = 0;
		int startingXP = 0;
		if(mViewingItemType == RewardType.Weapon)
		{
			arrayXP = mCurrentPirate.Weapon.MaxLevel;
			startingXP = mCurrentPirate.WeaponXP;
		}
		else if(mViewingItemType == RewardType.Armor)
		{
			arrayXP = mCurrentPirate.Armor.MaxLevel;
			startingXP = mCurrentPirate.ArmorXP;
		}
		else
		{
			arrayXP = mCurrentPirate.Accessory.MaxLevel;
			startingXP = mCurrentPirate.AccessoryXP;
		}
		int tempIValue = startingXP;
		// Uses the same five-level preview rule and cost sum as PopulateItemDetail, so the charge
		// matches the cost the panel shows.
		int levelThreshold = (arrayXP - xpldata.mCurrentLevel) < 5 ? arrayXP - xpldata.mCurrentLevel : 5;
		for(int i = 0;i < levelThreshold; i++){
			XPLevelData xpldataLocal = GetViewedLevelDataForXP(tempIValue);
			arrayCost += xpldataLocal.mBlacksmithCostToPassCurrentLevel;
			tempIValue += xpldataLocal.mRemainingXPToLevelUp;
		}
		
		if(PlayerInfoScript.GetInstance().SaveData.Coins >= arrayCost)
		{
			GearData gear = GetViewedGearData();
			
			BridaFenInterface.BlacksmithRequest request = new BridaFenInterface.BlacksmithRequest();
			request.mItemID = gear.KFFID;
			request.mItemIDBridaFen = gear.DeNAID;
			// The request asks for levelThreshold levels in one call.
			request.mCount = levelThreshold;
			
			// The total XP over those levels, measured from the gear's XP at the time of the
			// click, is kept with the cost for BlacksmithXCallback.
			mBlacksmithMultiExpGain = tempIValue - startingXP;
			mBlacksmithMultiCost = arrayCost;

			LoadIconController.Show();
			BridaFenInterface.CallBlacksmith(BlacksmithXCallback, request);
		}
		else
		{
			Singleton<SimplePopupController>.Instance.ShowMessage("Not enough Silver Coins", "You don't have enough Silver Coins to improve this item.");
		}
	}
	
	public void OnBlacksmithClickedAfterTutorial()
	{

		if (mBlacksmithCoinTransferAmount != -1) {
			return;
		}

		XPLevelData xpldata = GetViewedLevelData();
		if(xpldata.mIsAtMaxLevel)
		{
			return;
		}
		
		// A single step charges only the cost to pass the current level.
		int cost = xpldata.mBlacksmithCostToPassCurrentLevel;
		if(PlayerInfoScript.GetInstance().SaveData.Coins >= cost)
		{
			GearData gear = GetViewedGearData();
			
			BridaFenInterface.BlacksmithRequest request = new BridaFenInterface.BlacksmithRequest();
			request.mItemID = gear.KFFID;
			request.mItemIDBridaFen = gear.DeNAID;

			LoadIconController.Show();
			BridaFenInterface.CallBlacksmith(BlacksmithCallback, request);
		}
		else
		{
			Singleton<SimplePopupController>.Instance.ShowMessage("Not enough Silver Coins", "You don't have enough Silver Coins to improve this item.");
		}
	}
	
	public void BlacksmithCallback(object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.BlacksmithResult result = resultObj as BridaFenInterface.BlacksmithResult;
		if(result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			UICamera.LockInput ();

			XPLevelData xpldata = GetViewedLevelData();
			// The amounts are taken from the gear's local XP: exactly enough to pass the current
			// level, at its listed cost. For example, 300 coins over 150 XP gives 2 coins per XP
			// point.
			int cost = xpldata.mBlacksmithCostToPassCurrentLevel;
			
			mBlacksmithExpGainAmount = xpldata.mRemainingXPToLevelUp;
			mBlacksmithCoinTransferAmount = cost;
			mBlacksmithCoinsPerExp = mBlacksmithCoinTransferAmount / mBlacksmithExpGainAmount;
		}
	}

	public void BlacksmithXCallback(object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.BlacksmithResult result = resultObj as BridaFenInterface.BlacksmithResult;
		if(result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			UICamera.LockInput ();
			
			XPLevelData xpldata = GetViewedLevelData();
			int cost = xpldata.mBlacksmithCostToPassCurrentLevel;
			
			// Uses the totals saved at click time, not the current level data, and raises the
			// speed so several levels fill quickly.
			mBlacksmithExpGainAmount = mBlacksmithMultiExpGain;
			mBlacksmithCoinTransferAmount = mBlacksmithMultiCost;
			BlacksmithExpTransferSpeed = mBlacksmithXSpeed;
			mBlacksmithCoinsPerExp = mBlacksmithCoinTransferAmount / mBlacksmithExpGainAmount;
		}
	}

	public void OnBlacksmithLevelUpTweenFinished()
	{
		UpdateItemDetailExp (false);
	}

	public void OnInfoButtonClicked()
	{
		// A second click within the debounce time is ignored.
		if(!showPirateInfo)
		{
			showPirateInfo = true;
			Singleton<APWeaponInstructionController>.Instance.CallWeaponInstructionFromMenu(mCurrentPirate);
		}
	}

	public void OnWeaponInsturctionHideTweenFinished()
	{
		// Contents are removed only after the debounce time has passed.
		if(!showPirateInfo)
		{
			Singleton<APWeaponInstructionController>.Instance.RemoveTutorialContents();
		}
	}

	public void OnBlacksmithTutorialTweensFinished()
	{
		TutorialController.GetInstance ().AdvanceBlacksmithState();
	}

	private Color GetColorFromJson(string color)
	{
		Color colorReturn = Color.white;
		// Expects "r,g,b" or "r,g,b,a" with 0–255 parts; for example, "255,128,0" gives (1, 0.502,
		// 0) with alpha 1 from the white default. TryParse sets a part it cannot parse to 0.
		string[] colorSplit = color.Split(new char[]{','});
		float convertedNum = 255;
		float.TryParse(colorSplit[0], out convertedNum);
		colorReturn.r = convertedNum/255f;
		float.TryParse(colorSplit[1], out convertedNum);
		colorReturn.g = convertedNum/255f;
		float.TryParse(colorSplit[2], out convertedNum);
		colorReturn.b = convertedNum/255f;
		if(colorSplit.Length > 3){
			float.TryParse(colorSplit[3], out convertedNum);
			colorReturn.a = convertedNum/255f;
		}
		return colorReturn;
	}


	// Button to switch between crews
	public void OnPrevCrewClicked()
	{
		// In the prep flow the neighbour comes from the required list, the ship, or the duel ship;
		// otherwise from the crew-quarters list. Direction -1 goes back.
		if(InPrepFlow)
		{
			if(IsFromRequired)
			{
				mCurrentPirate = Singleton<QuestMapController>.Instance.GetAdjacentPirateOnRequired(mCurrentPirate, -1);
			}
			else if(!IsPvp)
			{
				mCurrentPirate = Singleton<QuestMapController>.Instance.GetAdjacentPirateOnShip(mCurrentPirate, -1);
			}
			else
			{
				mCurrentPirate = Singleton<DuelScreenController>.Instance.GetAdjacentPirateOnShip(mCurrentPirate, -1);
			}
		}
		else
		{
			mCurrentPirate = Singleton<CrewQuartersController>.Instance.GetAdjacentVisiblePirate(mCurrentPirate, -1);
		}

		// Hiding and then showing the crew models refreshes the models before Populate redraws the
		// panel for the new pirate.
		Singleton<CrewModelManager>.Instance.HideCrewOnCrewQuater ();
		Singleton<CrewModelManager>.Instance.ShowCrewOnCrewQuater ();
		Populate();
	}

	public void OnNextCrewClicked()
	{
		if(InPrepFlow)
		{
			if(IsFromRequired)
			{
				mCurrentPirate = Singleton<QuestMapController>.Instance.GetAdjacentPirateOnRequired(mCurrentPirate, 1);
			}
			else if(!IsPvp)
			{
				mCurrentPirate = Singleton<QuestMapController>.Instance.GetAdjacentPirateOnShip(mCurrentPirate, 1);
			}
			else
			{
				mCurrentPirate = Singleton<DuelScreenController>.Instance.GetAdjacentPirateOnShip(mCurrentPirate, 1);
			}

		}
		else
		{
			mCurrentPirate = Singleton<CrewQuartersController>.Instance.GetAdjacentVisiblePirate(mCurrentPirate, 1);
		}
		
		Singleton<CrewModelManager>.Instance.HideCrewOnCrewQuater ();
		Singleton<CrewModelManager>.Instance.ShowCrewOnCrewQuater ();
		Populate();

	}

	// Toggle between weapon, armor, accessory
	public void OnPrevGearClicked()
	{
		// Cycles backward, Weapon to Accessory to Armor to Weapon; OnNextGearClicked goes the
		// other way.
		if(mViewingItemType == RewardType.Weapon)
		{
			mViewingItemType = RewardType.Accessory;
		}
		else if(mViewingItemType == RewardType.Armor)
		{
			mViewingItemType = RewardType.Weapon;
		}
		else if(mViewingItemType == RewardType.Accessory)
		{
			mViewingItemType = RewardType.Armor;
		}
		
		PopulateItemDetail(false);
	}
	
	public void OnNextGearClicked()
	{
		if(mViewingItemType == RewardType.Weapon)
		{
			mViewingItemType = RewardType.Armor;
		}
		else if(mViewingItemType == RewardType.Armor)
		{
			mViewingItemType = RewardType.Accessory;
		}
		else if(mViewingItemType == RewardType.Accessory)
		{
			mViewingItemType = RewardType.Weapon;
		}
		
		PopulateItemDetail(false);
	}
	
	public void RefreshCrewImages()
	{
		if(InPrepFlow)
		{
			// Outside the prep flow nothing is refreshed. In edit mode the deck list is rebuilt
			// once, then the flag is cleared.
			if(!IsPvp)
			{
				if(IsInEdit)
				{
					Singleton<EditDeckController>.Instance.PopulateCrewList();
					IsInEdit = false;
				}
				Singleton<QuestMapController>.Instance.RefreshCrewImages(false);
			}
			else
			{
				Singleton<DuelScreenController>.Instance.RefreshCrewImages();
			}
		}
	}

	public void UnhideSkullFX()
	{
	}

	public void UnloadCrewModelAsync(){

		StartCoroutine (UnloadCrewModel());
	}

	IEnumerator UnloadCrewModel()
	{
		// Input is unlocked only once the unused assets have been unloaded.
		AsyncOperation unloadDone = Resources.UnloadUnusedAssets();
		yield return unloadDone;
		
		UICamera.UnlockInput();
	}

	void OnDestroy()
	{
		// Clears the static reference only if it still points to this instance, so a newer
		// instance stays registered.
		if(Singleton<CrewDetailsController>.m_Instance == this){
			Singleton<CrewDetailsController>.m_Instance = null;		
		}
	}
}
