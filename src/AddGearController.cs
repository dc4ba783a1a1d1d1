/*
 * Shows a reward popup's gear or treasure panel and applies the reward to the player's save data.
 * FillExistingGearData first fills the labels with the equipped gear or the treasure's held count.
 * GrantReward then applies the reward: currencies are added directly, treasure stacks grow, and
 * gear is sold, turned into XP on the equipped item, or equipped in its place. XP is not applied
 * at once: GrantReward stores the amount and Update moves it into the gear over several frames,
 * refreshing the labels and playing level-up animations. The mPauseForTween and mPauseForGearTween
 * flags gate both of these; tween callbacks and screen taps release or speed them up, and
 * OnPopupFinished runs the stored callback.
 */
using System;
using UnityEngine;

public class AddGearController : Singleton<AddGearController>
{
    /// <summary>
    /// Signature of the callback that GrantReward stores and OnPopupFinished invokes.
    /// </summary>
    public delegate void CallbackDelegate();

	#region References
	public UISprite PirateIcon;
	public UILabel PirateName;
	public UILabel PirateLevel;
	public UILabel BetterGearName;
	public UITexture BetterGearOldIconTex;
	public UITexture BetterGearOldRarityFrameTex;
	public UILabel BetterGearLevel;
	public UILabel BetterGearXP;
	public UISprite BetterGearXPBar;
	public UILabel BetterGearHP;
	public UILabel BetterGearHPBoost;
	public UISprite BetterGearHPBar;
	public UILabel BetterGearAtk;
	public UILabel BetterGearAtkBoost;
	public UISprite BetterGearAtkBar;
	public UILabel BetterGearDef;
	public UISprite BetterGearDefBar;
	public UILabel BetterGearType;
	public UITexture BetterGearPirate;
	public UILabel SellGearPrice;
	public UISprite SellCoinIcon;
	public UITexture TreasureIcon;
	public UILabel TreasureCount;
	public UILabel TreasureLabel;
	public UIPlayTween NewGearTween;
	public UIPlayTween HideNewGearTween;
	public UIPlayTween ShowTreasureTween;
	public UIPlayTween HideTreasureTween;
	// Fraction of a level's XP transferred per second
	public float GearExpTransferSpeed = 0.5f;
	#endregion
	#region Private Members
	
	#region HurryUpDude
	/// <summary>
	/// Set by OnFuseGearScreenTap while XP is pending. It makes the next Update transfer all
	/// remaining XP in one step, still capped at one level, and Update clears it at the end of
	/// every frame.
	/// </summary>
	private bool mHurryUpScreenTap;
	#endregion
	#region Gear Members
	/// <summary>
	/// Gear named by the last reward passed to GetExistingGearData. Update uses its Type to find
	/// the equipped slot and skips the label refresh while it is null.
	/// </summary>
	public GearData mCurrentGear;
	private CraftItemData mCurrentTreasure;
	/// <summary>
	/// Pirate found from mCurrentGear; its XP for that gear's slot is what Update increases.
	/// </summary>
	private Pirate mOwnerOfCurrentGear;

	// how much gear exp to transfer still
	private int mGearExpToTransfer;
	// should we freeze the XP bar at full for this tween
	private bool mFreezeGearXPBarAtFull;
	// we should pause the incoming message (assumption is that we are mid tweening)
	public bool mPauseForTween;
	// we should also pause the incoming messages because we are waiting for opengl to update the gear
	public bool mPauseForGearTween;

	/// <summary>
	/// Label colours captured in Start so they can be passed to stat animations and restored in
	/// FillExistingGearData.
	/// </summary>
	Color hpColor;
	Color atkColor;
	Color defColor;

	// the gear level shown before the latest update
	private int mPrevGearLevel;
	private int mCurrentGearLevel;
	public bool holdUpdateStatsFlag;

	#endregion
	/// <summary>
	/// Stored by GrantReward and invoked by OnPopupFinished; when it is null, nothing is called.
	/// </summary>
	private CallbackDelegate mCallback;
	#endregion

	#region UnityObject

	public bool IsResultFlow;
	#region GearIcon
	// Use this for initialization
	void Start ()
	{
		// -1 means no transfer is in progress, so Update's transfer branch stays idle until
		// GrantReward sets an amount.
		mGearExpToTransfer = -1;
		mPauseForTween = false;
		// Reads the colours as configured on the labels in the scene; Start must run before any
		// stat animation uses them.
		hpColor = BetterGearHP.color;
		atkColor = BetterGearAtk.color;
		defColor = BetterGearDef.color;
	}

	
	/// <summary>
	/// Adds the specified gear.
	/// Expects to be called at the proper moment to update gear values.
	/// Treasure updating is then allowed to happen when reward popup closes until next call.
	/// </summary>
	public bool GrantReward(BridaFenInterface.ReceivedItem reward)
	{
		// Same as the two-argument overload, with no completion callback.
		return GrantReward(reward, null);
	}

	/// <summary>
	/// Adds the specified gear.
	/// Expects to be called at the proper moment to update gear values.
	/// Treasure updating is then allowed to happen when reward popup closes until next call.
	/// </summary>
	public bool GrantReward(BridaFenInterface.ReceivedItem reward, CallbackDelegate completeCallback)
	{
		// Replaces any earlier callback, so only the latest one runs in OnPopupFinished.
		mCallback = completeCallback;
		// Both pause flags go up first, so Update neither transfers XP nor refreshes labels. Only
		// the XP branch below lowers them again.
		mPauseForTween = true;
		mPauseForGearTween = true;
		bool isGear = false;

		// Currency rewards only change save data; they touch no label and return false.
		if (reward.mItemType == RewardType.Coins)
		{
			PlayerInfoScript.GetInstance().SaveData.Coins += reward.mQuantityChange;
		}
		else if (reward.mItemType == RewardType.SilverKeys)
		{
			PlayerInfoScript.GetInstance().SaveData.StandardKeys += reward.mQuantityChange;
		}
		else if (reward.mItemType == RewardType.PremiumCoins)
		{
			PlayerInfoScript.GetInstance().SaveData.PremiumCoins += reward.mQuantityChange;
		}
		else if (reward.mItemType == RewardType.CraftItem)
		{
			CraftItemData newTreasure = CraftItemDataManager.Instance.GetData(reward.mItemIDBridaFen);
			CraftQuantity amount = PlayerInfoScript.GetInstance().GetCraftQuantity(newTreasure);
			// When none of this treasure is held, only the count label is set, to "1"; the summary
			// label keeps whatever it showed.
			if (amount == null)
			{
				TreasureCount.text = "1";
			}
			else
			{
				// Adds to the held stack in place. For example, 4 held plus a change of 3 shows
				// "7" and "YOU GOT <name> X 3".
				amount.Amount += reward.mQuantityChange;
				TreasureCount.text = amount.Amount.ToString();

				TreasureLabel.gameObject.SetActive(true);
				TreasureLabel.text = "YOU GOT " + amount.CraftItem.Name + " X " + reward.mQuantityChange;
			}
		}
		else if (reward.IsGear())
		{
			isGear = true;
			// Also sets mCurrentGear and mOwnerOfCurrentGear, which the rest of this branch and
			// Update depend on.
			GearData existingGear = GetExistingGearData(reward);
			// get the gear xp
			int mNowGearXP = mOwnerOfCurrentGear.GetGearXP(mCurrentGear.Type);
			XPLevelData mNowGearLevelData = GearXPTable.Instance.GetLevelData(mNowGearXP, existingGear.MaxLevel);

			// sell
			if (reward.mSilverCoinsChange > 0)
			{
				// A sale pays coins and leaves the equipped gear and its XP unchanged.
				PlayerInfoScript.GetInstance().SaveData.Coins += reward.mSilverCoinsChange;
				BetterGearName.gameObject.SetActive(true);
				BetterGearName.text = mCurrentGear.Name + " SOLD!";
				SellGearPrice.text = (PlayerInfoScript.GetInstance().SaveData.Coins + mCurrentGear.SellPrice) + " COINS";
			}
			else if (reward.mExpChange > 0 && mCurrentGear.Rarity <= existingGear.Rarity)
			{
				// XP is granted when the new item is no rarer than the equipped one. Input is
				// unlocked so a tap can hurry the count-up.
				UICamera.UnlockInput();
				BetterGearName.gameObject.SetActive(true);
				BetterGearName.text = "YOUR GEAR GOT XP!";
				// count up the gear
				mGearExpToTransfer = reward.mExpChange;
				mPrevGearLevel = mNowGearLevelData.mCurrentLevel;
				
				// Lowering both flags here lets the transfer start on the next Update.
				mPauseForTween = false;
				mPauseForGearTween = false;
				SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlaySound(audio);				
			}
			else
			{
				// Otherwise the new item is equipped in place of the old one.
				mOwnerOfCurrentGear.SetGearItem(reward.mItemType, mCurrentGear);
				// The XP read before equipping is measured again against the new item's MaxLevel,
				// so the same XP can give a different level or max state.
				XPLevelData mNewGearLevelData = GearXPTable.Instance.GetLevelData(mNowGearXP, mCurrentGear.MaxLevel);

				BetterGearName.gameObject.SetActive(true);
				BetterGearName.text = "NEW GEAR!";
				SQUtils.SetTexture(BetterGearOldIconTex.gameObject, "Icons_" + mCurrentGear.Type + "/" + mCurrentGear.UITexture);
				SQUtils.SetTexture(BetterGearOldRarityFrameTex.gameObject, "UI/" + mCurrentGear.GetRarityFrameTexture());
				// right hand side labels
				if (mNewGearLevelData.mIsAtMaxLevel)
				{
					BetterGearLevel.text = "Max";
					// Max level is shown in orange, the midpoint between yellow and red.
					BetterGearLevel.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
				}
				else
				{
					BetterGearLevel.text = mNewGearLevelData.mCurrentLevel + "/" + mCurrentGear.MaxLevel;
					BetterGearLevel.color = Color.white;
				}

				// Shows progress within the level against the cumulative target. For example, 250
				// XP with 200 needed to reach the level and 400 to pass it reads "50/400".
				BetterGearXP.text = mNewGearLevelData.mIsAtMaxLevel ? "MAX" : (mNewGearLevelData.mCurrentXP - mNewGearLevelData.mXPToReachCurrentLevel) + "/" + mNewGearLevelData.mXPToPassCurrentLevel;
				// Fraction through the level, already clamped to 0..1 by the XP table.
				BetterGearXPBar.fillAmount = mNewGearLevelData.mPercentThroughCurrentLevel;
				
				// Pulsating stat anims
				if (BetterGearHP.text != ("+" + mCurrentGear.GetHPAtLevel(mNewGearLevelData.mCurrentLevel).ToString()))
				{
					// The labels still hold the previous item's values here. HP pulses if it
					// differs from the new value; otherwise attack is checked, so at most one stat
					// pulses.
					Singleton<GachaOpenSequencer>.Instance.GearStatsUpAnim(BetterGearHP, hpColor);
				}
				else if (BetterGearAtk.text != ("+" + mCurrentGear.GetAttackAtLevel(mNewGearLevelData.mCurrentLevel).ToString()))
				{
					Singleton<GachaOpenSequencer>.Instance.GearStatsUpAnim(BetterGearAtk, atkColor);
				}

				// Only now are the labels rewritten with the new item's stats at its computed
				// level.
				BetterGearLabelsUpdate(mCurrentGear, mOwnerOfCurrentGear, mNewGearLevelData.mCurrentLevel);
				
				BetterGearType.text = mCurrentGear.GetItemTypeName();
				// Shows the owning pirate's full-body art.
				BetterGearPirate.ReplaceTexture("Crew_Bodies/" + mOwnerOfCurrentGear.Data.FullBodyTexture);
			}
		}
		
		// True for every gear reward, whether sold, turned into XP or equipped.
		return isGear;
	}

	/// <summary>
	/// Looks up the reward's gear and its owner, stores both in fields as a side effect, and
	/// returns what that owner has equipped in the reward's slot type.
	/// </summary>
	public GearData GetExistingGearData(BridaFenInterface.ReceivedItem reward)
	{
		mCurrentGear = GearDataManager.Instance.GetData(reward.mItemIDBridaFen);
		mOwnerOfCurrentGear = PlayerInfoScript.GetInstance().GetOwnerOfGear(mCurrentGear);

		// get the item that is already equiped
		GearData existingGear = mOwnerOfCurrentGear.GetGearItem(reward.mItemType);

		return existingGear;
	}

	/// <summary>
	/// Accessories show a percentage boost with the owner's flat bonus in brackets; for example,
	/// 0.125 shows "+12.5%". Other gear shows flat HP and attack, or "--" when the value at that
	/// level is 0, and clears the boost labels.
	/// </summary>
	private void BetterGearLabelsUpdate(GearData gearData, Pirate pirate, int currentLevel)
	{

		if (gearData.Type == RewardType.Accessory)
		{
			// boosted first (modulated by level)
			BetterGearHPBoost.text = "(+" + pirate.AccessoryHPAdd + ")";
			BetterGearHP.text = "+" + (gearData.GetHPBoostAtLevel(currentLevel) * 100.0f).ToString("F1") + "%";
				
			BetterGearAtkBoost.text = "(+" + pirate.AccessoryAttackAdd + ")";
			BetterGearAtk.text = "+" + (gearData.GetAttackBoostAtLevel(currentLevel) * 100.0f).ToString("F1") + "%";
		}
		else
		{
			// non-boosted first (modulated by level)
			BetterGearHP.text = gearData.GetHPAtLevel(currentLevel) == 0 ? "--" : "+" + gearData.GetHPAtLevel(currentLevel);
			BetterGearHPBoost.text = string.Empty;

			BetterGearAtk.text = gearData.GetAttackAtLevel(currentLevel) == 0 ? "--" : "+" + gearData.GetAttackAtLevel(currentLevel);
			BetterGearAtkBoost.text = string.Empty;
		}
	}

	/// <summary>
	/// Fills the panel with the state before a reward is applied: the equipped gear and its owner,
	/// or the treasure's held count. A null reward does nothing.
	/// </summary>
	public void FillExistingGearData(BridaFenInterface.ReceivedItem reward)
	{
		if (reward == null)
		{
			return;
		}

		if (reward.IsGear())
		{
			GearData existingGear = GetExistingGearData(reward);
			// get the gear xp
			int mNowGearXP = mOwnerOfCurrentGear.GetGearXP(mCurrentGear.Type);
			XPLevelData mNowGearLevelData = GearXPTable.Instance.GetLevelData(mNowGearXP, existingGear.MaxLevel);
			
			// Seeds the level that Update compares against, so the first refresh does not treat
			// the current level as a level-up.
			mPrevGearLevel = mNowGearLevelData.mCurrentLevel;
			
			// The result title stays hidden until GrantReward sets its text.
			BetterGearName.gameObject.SetActive(false);
			
			SQUtils.SetTexture(BetterGearOldIconTex.gameObject, "Icons_" + mCurrentGear.Type + "/" + existingGear.UITexture);
			SQUtils.SetTexture(BetterGearOldRarityFrameTex.gameObject, "UI/" + existingGear.GetRarityFrameTexture());
			
			SellGearPrice.text = PlayerInfoScript.GetInstance().SaveData.Coins + " COINS";
			
			PirateIcon.spriteName = mOwnerOfCurrentGear.Data.HudSprite;
			PirateName.text = mOwnerOfCurrentGear.Data.Name;
			PirateLevel.text = mOwnerOfCurrentGear.Level.ToString();
			
			BetterGearType.text = existingGear.Type.ToString();

			// right hand side labels
			if (mNowGearLevelData.mCurrentLevel >= existingGear.MaxLevel)
			{
				BetterGearLevel.text = "Max";
				BetterGearLevel.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
			}
			else
			{
				BetterGearLevel.text = mNowGearLevelData.mCurrentLevel + "/" + existingGear.MaxLevel;
				BetterGearLevel.color = Color.white;
			}
			BetterGearXP.text = mNowGearLevelData.mIsAtMaxLevel ? "MAX" : (mNowGearLevelData.mCurrentXP - mNowGearLevelData.mXPToReachCurrentLevel) + "/" + mNowGearLevelData.mXPToPassCurrentLevel;
			BetterGearXPBar.fillAmount = mNowGearLevelData.mPercentThroughCurrentLevel;
			
			bool statExists = existingGear.GetAttackAtLevel(mNowGearLevelData.mCurrentLevel) != 0;
			
			if (existingGear.Type == RewardType.Accessory)
			{
				// accessories can only have boosts
				statExists = mOwnerOfCurrentGear.AccessoryAttackAdd != 0;
			}
			
			// Puts the attack and HP labels back to the colours captured in Start.
			BetterGearAtk.color = atkColor;
			
			statExists = existingGear.GetHPAtLevel(mNowGearLevelData.mCurrentLevel) != 0;
			
			if (existingGear.Type == RewardType.Accessory)
			{
				// accessories can only have boosts
				statExists = mOwnerOfCurrentGear.AccessoryHPAdd != 0;
			}
			
			BetterGearHP.color = hpColor;
			
			BetterGearLabelsUpdate(existingGear, mOwnerOfCurrentGear, mNowGearLevelData.mCurrentLevel);
		}
		else
		{
			// Non-gear rewards show the treasure icon and the held count, "0" when none is held,
			// and clear the summary label.
			mCurrentTreasure = CraftItemDataManager.Instance.GetData(reward.mItemIDBridaFen);
			SQUtils.SetTexture(TreasureIcon.gameObject, "Icons_Treasure/" + mCurrentTreasure.Icon);
			CraftQuantity amount = PlayerInfoScript.GetInstance().GetCraftQuantity(mCurrentTreasure);
			if (amount != null)
			{
				TreasureCount.text = amount.Amount.ToString();
			}
			else
			{
				TreasureCount.text = "0";
			}
			
			TreasureLabel.text = string.Empty;
		}
	}
	
	#region GearLevelUpNumberAnimation
	/// <summary>
	/// Records the new level as shown, so Update's level-change check fires once per level reached,
	/// then animates the level label.
	/// </summary>
	private void GearLevelUpNumberAnim(XPLevelData itemLevelData)
	{
		mPrevGearLevel = itemLevelData.mCurrentLevel;
		Singleton<GachaOpenSequencer>.Instance.GearLevelUpAnim(BetterGearLevel.gameObject);
	}
	#endregion

	// Update is called once per frame
	void Update()
	{
		// transfer the gear exp a bit at a time
		if (!mPauseForTween && mGearExpToTransfer != -1 && !mPauseForGearTween)
		{
			// The slot's XP and the equipped item's level data are read fresh each frame, because
			// the previous frame may have changed them.
			int gearXP = mOwnerOfCurrentGear.GetGearXP(mCurrentGear.Type);
			GearData gear = mOwnerOfCurrentGear.GetGearItem(mCurrentGear.Type);
			XPLevelData gearLevelData = GearXPTable.Instance.GetLevelData(gearXP, gear.MaxLevel);

			if (gearLevelData.mIsAtMaxLevel)
			{
				// nothing more can be transferred
				mGearExpToTransfer = 0;
				// At max level the pending XP is dropped, and the level label shows Max.
				BetterGearLevel.text = "Max";
				BetterGearLevel.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
			}
			else
			{
				// The step is a fraction of the level's size. At 60 fps, speed 0.5 and a 300-XP
				// level, 0.0167 × 0.5 × 300 ≈ 2.5 truncates to 2 XP per frame, so a level takes
				// about two seconds.
				int xpStep = (int)(Time.deltaTime * GearExpTransferSpeed * gearLevelData.mTotalXPInCurrentLevel);
				if (xpStep < 1)
				{
					// At least 1 XP per frame, so small levels or short frames still make
					// progress.
					xpStep = 1;
				}

				if (mHurryUpScreenTap)
				{
					// A tap asks for everything that is left at once.
					xpStep = mGearExpToTransfer;
				}

				if (xpStep > mGearExpToTransfer)
				{
					// Never more than is pending.
					xpStep = mGearExpToTransfer;
				}

				// never pass more than one level per step
				if (xpStep > gearLevelData.mRemainingXPToLevelUp)
				{
					// For example, with 120 pending and 30 left to the next level, only 30 moves
					// this frame, so the refresh below sees every level passed.
					xpStep = gearLevelData.mRemainingXPToLevelUp;
				}

				gearXP += xpStep;
				// Written back each frame; the refresh block below reads it.
				mOwnerOfCurrentGear.SetGearXP(mCurrentGear.Type, gearXP);
				mGearExpToTransfer -= xpStep;
			}

			if (mGearExpToTransfer == 0)
			{
				// Returns to the idle -1 and raises both flags, which also stops label refreshes,
				// then stops the sound started in GrantReward.
				mGearExpToTransfer = -1;
				mPauseForTween = true;
				mPauseForGearTween = true;
				SLOTGameSingleton<SLOTAudioManager>.GetInstance().StopSound(audio.clip.name);
			}
		}

		// refresh the gear labels
		if (mCurrentGear != null && !mPauseForGearTween)
		{
			// Runs every frame while gear is set and mPauseForGearTween is down, whether or not a
			// transfer is active.
			int gearXP = mOwnerOfCurrentGear.GetGearXP(mCurrentGear.Type);
			GearData gear = mOwnerOfCurrentGear.GetGearItem(mCurrentGear.Type);
			XPLevelData gearLevelData = GearXPTable.Instance.GetLevelData(gearXP, gear.MaxLevel);

			if (gearLevelData.mIsAtMaxLevel)
			{
				BetterGearLevel.text = "Max";
				BetterGearLevel.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
			}
			else
			{
				BetterGearLevel.text = gearLevelData.mCurrentLevel + "/" + gear.MaxLevel;
				BetterGearLevel.color = Color.white;
			}

			BetterGearXP.text = gearLevelData.mIsAtMaxLevel ? "Max" : (gearLevelData.mCurrentXP - gearLevelData.mXPToReachCurrentLevel) + "/" + gearLevelData.mXPToPassCurrentLevel;
			// While mFreezeGearXPBarAtFull is set the bar stays full;
			// OnFuseGearLevelUpTweenFinished clears it.
			BetterGearXPBar.fillAmount = mFreezeGearXPBarAtFull ? 1.0f : gearLevelData.mPercentThroughCurrentLevel;

			// A level different from the last one shown rewrites the stat labels and plays the
			// level-up animation.
			if (gearLevelData.mCurrentLevel != mPrevGearLevel)
			{
				BetterGearLabelsUpdate(gear, mOwnerOfCurrentGear, gearLevelData.mCurrentLevel);
				GearLevelUpNumberAnim(gearLevelData);

				if (BetterGearHP.text != gear.GetHPAtLevel(gearLevelData.mCurrentLevel).ToString() || BetterGearHP.text != "--")
				{
					Singleton<GachaOpenSequencer>.Instance.GearStatsUpAnim(BetterGearHP, hpColor);
				}

				if (BetterGearAtk.text != gear.GetAttackAtLevel(gearLevelData.mCurrentLevel).ToString() || BetterGearAtk.text != "--")
				{
					Singleton<GachaOpenSequencer>.Instance.GearStatsUpAnim(BetterGearAtk, atkColor);
				}
			}
		}

		// A tap request lasts only one frame.
		mHurryUpScreenTap = false;
	}

	public void OnFuseGearIntroTweenFinished()
	{
		// Resumes the XP transfer, provided mPauseForGearTween is also down.
		mPauseForTween = false;
	}

	public void OnFuseGearLevelUpTweenFinished()
	{
		// Releases the full XP bar and resumes the transfer.
		mFreezeGearXPBarAtFull = false;
		mPauseForTween = false;
	}
	#region HurryUpDude
	/// <summary>
	/// Sets the boolean to cause the gtransfer speed to go faster once per call
	/// </summary>
	public void OnFuseGearScreenTap()
	{
		// Taps count only while XP is pending; at -1 or 0 they are ignored.
		if (mGearExpToTransfer > 0)
		{
			mHurryUpScreenTap = true;
		}
	}

	#endregion

	#region PostMessageFromDialogue

	/// <summary>
	/// This should only be called when the dialogue hides (when the "Next" button is clicked)
	/// </summary>
	public void OnPopupFinished()
	{
		if (mCallback != null)
		{
			// Runs the stored callback, then unlocks input whether or not a callback was set.
			mCallback();
		}
		UICamera.UnlockInput();
	}
	#endregion
	#endregion
	#region DestroyMethod
	private void OnDestroy()
	{
		// Clears the singleton only if it points to this object, so destroying a duplicate does
		// not wipe the live instance.
		if(m_Instance == this)
		{
			m_Instance = null;
		}
	}
	#endregion
	
	#endregion // UnityObject
}
