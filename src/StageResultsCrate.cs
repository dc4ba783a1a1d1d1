using UnityEngine;

// Controls animation of icons on Stage Results crate reward panel.
public class StageResultsCrate : MonoBehaviour
{
    public UIPlayTween      OpenTween;
    public Transform        LootFx;
    public AudioClip        LootFxSound;
    public UILabel          LootAmount;     // Amount label (treasure or gear exp).
    public UISprite         LootIcon;       // Atlased prefab icon.
    public UITexture        LootIconTex;    // Gear/Treasure icon.
    public UISprite         IconCheck;
    public GameObject       sparkFXPrefab;  // if set, spawn sparkle fx when loot icon is shown
    private BridaFenInterface.ReceivedItem mReward;

    // Pair the icons on Crate Reward panel with icons form quest reward data.
    public void SetRewardIcons(QuestData.QuestRewardData rewardData, int n, BridaFenInterface.ReceivedItem reward, bool earnedAlready)
    {
        // A null reward keeps the previously stored reward, which OnFinished later reads.
        if(reward != null)
        {
            mReward = reward;
        }
        Reward rew = rewardData.mReward;

        LootFx.gameObject.SetActive(true);
        if (LootFxSound != null)
        {
            SLOTAudioManager.GetInstance().PlayOneShot(LootFxSound);
        }

        // The atlas is assigned for every type, even when the texture icon is the one shown.
        LootIcon.atlas = StageResultController.Instance.MainAtlas;

        bool bIsAtlas = false;
        if (rew.mType == RewardType.Coins)
        {
            LootIcon.spriteName = "Currency_Coin_Bronze";
            bIsAtlas = true;
        }
        else if (rew.mType == RewardType.PremiumCoins)
        {
            LootIcon.spriteName = "Currency_Coin_Gold";
            bIsAtlas = true;
        }
        else if (rew.mType == RewardType.SilverKeys)
        {
            LootIcon.spriteName = "Currency_Key_Silver";
            bIsAtlas = true;
        }
        else if (rew.mType == RewardType.CraftItem)
        {
            var data = CraftItemDataManager.Instance.GetData(rew.mItemIDBridaFen);
            if (data != null)
            {
                SQUtils.SetTexture(LootIconTex.gameObject,
                                   "Icons_Treasure/" + data.Icon);
            }

            bIsAtlas = false;
        }
        else
        {
            // Any type other than coins, premium coins, silver keys or craft items is looked up as
            // gear. If no data is found, the texture keeps whatever image it had before.
            var gear = GearDataManager.Instance.GetData(rew.mItemIDBridaFen);
            if (gear != null)
            {
                SQUtils.SetTexture(LootIconTex.gameObject,
                                   "Icons_" + gear.Type.ToString() +"/" + gear.UITexture);
            }

            bIsAtlas = false;
        }

        // Grey marks rewards not yet earned. Both icons are tinted because only one of them is
        // shown below.
        LootIcon.color      = earnedAlready ? Color.white : Color.grey;
        LootIconTex.color   = earnedAlready ? Color.white : Color.grey;

        // Exactly one of the sprite icon or the texture icon stays active.
        LootIcon.gameObject.SetActive(bIsAtlas);
        LootIconTex.gameObject.SetActive(!bIsAtlas);

        // if icon was already earned, we spawn sparkle fx and keep it
        if(earnedAlready && sparkFXPrefab != null)
        {
            // add spark fx gameobject as a child to this gameobject and properly position it
            GameObject fx = this.transform.InstantiateAsChild(sparkFXPrefab).gameObject;
            // The controller's fxObjs list holds these effects. No destroy timer is added here,
            // unlike in ShowReward.
            Singleton<StageResultController>.Instance.fxObjs.Add(fx);
            // The effect is positioned after parenting, so it sits on the texture icon even when
            // that icon is inactive.
            fx.transform.position = LootIconTex.transform.position;
        }

        IconCheck.gameObject.SetActive(earnedAlready);
    }

    // Swap treasure icon with animated item (gear or quantity-based).
    public void ShowReward(BridaFenInterface.ReceivedItem reward)
    {
        // This replaces any reward stored by SetRewardIcons, and OnFinished acts on it.
        mReward = reward;

        LootFx.gameObject.SetActive(true);
        LootAmount.gameObject.SetActive(true);
        // Resets any grey tint that SetRewardIcons applied for unearned rewards.
        LootIcon.color = Color.white;
        LootIconTex.color = Color.white;
        LootIcon.atlas = StageResultController.Instance.MainAtlas;

        bool bIsAtlas = false;
        if (reward.mItemType == RewardType.Coins)
        {
            LootAmount.text = "x" + reward.mQuantityChange.ToString();
            LootIcon.spriteName = "Currency_Coin_Bronze";
            bIsAtlas = true;
        }
        if (reward.mItemType == RewardType.PremiumCoins)
        {
            LootAmount.text = "x" + reward.mQuantityChange.ToString();
            LootIcon.spriteName = "Currency_Coin_Gold";
            bIsAtlas = true;
        }
        else if (reward.mItemType == RewardType.SilverKeys)
        {
            LootAmount.text = "x" + reward.mQuantityChange.ToString();
            LootIcon.spriteName = "Currency_Key_Silver";
            bIsAtlas = true;
        }
        else if(reward.mItemType == RewardType.CraftItem)
        {
            LootAmount.text = "x" + reward.mQuantityChange.ToString();
            var data = CraftItemDataManager.Instance.GetData(reward.mItemIDBridaFen);
            if (data != null)
            {
                SQUtils.SetTexture(LootIconTex.gameObject,
                                   "Icons_Treasure/" + data.Icon);
            }

            bIsAtlas = false;
        }
        else if(reward.IsGear())
        {
            // Gear shows no amount.
            LootAmount.text = string.Empty;
            var gear = GearDataManager.Instance.GetData(reward.mItemIDBridaFen);
            if (gear != null)
            {
                SQUtils.SetTexture(LootIconTex.gameObject,
                                   "Icons_" + gear.Type.ToString() +"/" + gear.UITexture);
            }

            bIsAtlas = false;
        }

        LootIcon.gameObject.SetActive(bIsAtlas);
        LootIconTex.gameObject.SetActive(!bIsAtlas);

        if (sparkFXPrefab != null)
        {
            GameObject fx = this.transform.InstantiateAsChild(sparkFXPrefab).gameObject;
            Singleton<StageResultController>.Instance.fxObjs.Add(fx);
            // Play spark fx audio.
            SLOTAudioManager.GetInstance().PlayOneShot(fx.audio, fx.audio.clip);
            fx.transform.position = LootIconTex.transform.position;

            // Kill spark fx after 5s
            CWDestroyObject destroyer = fx.AddComponent<CWDestroyObject>();
            destroyer.timer = 5f;
        }

        // The open tween starts last, once the icon and effects are in place.
        OpenTween.SendClick();
    }

    public void JumpOpenTweenToEnd()
    {
        // We do this in places where we want to know that this tween has finished.
        OpenTween.JumpAllTweensToEnd();
    }

    // Configured as the OnFinish callback for the TweenMove component.
    public void OnFinished()
    {
        // open gear rares
        if (mReward.IsGear())
        {
            // Gear goes to the gacha reveal instead of the controller's crate-finished handler.
            Singleton<GachaOpenSequencer>.Instance.TriggerGachaAtResult(mReward);
        }
        else
        {
            Singleton<StageResultController>.Instance.OnCrateOpenTweenFinished(mReward);
        }
    }

    public void OnLootFullVisible()
    {
        // If the tutorial is at the second or fourth battle, pop the next tutorial step
        if (TutorialState.Battle2 == TutorialController.GetInstance().GetTutorialState() ||
                TutorialState.Battle4 == TutorialController.GetInstance().GetTutorialState())
        {
            TutorialController.GetInstance().AdvanceState();
            TutorialController.GetInstance().EnablePopupCollision();
            // Freezing scaled time holds the results screen behind the tutorial popup. Nothing in
            // this class sets timeScale back.
            Time.timeScale = 0.0f;
        }
    }
}
