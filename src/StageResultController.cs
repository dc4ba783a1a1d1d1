/*
 * Runs the end-of-battle results screen. It reports the stage, duel or bonus-stage end to the
 * server through BridaFenInterface, and waits for both the win tween and a successful reply. Then
 * it fills the matching panel and moves rewards into the save data frame by frame. Update steps a
 * ResultsState machine from coin and XP transfer, through score or rep count-up, crew unveiling
 * and crate opening, to the continue button. Popups and tweens set mPauseForTween, which freezes
 * the machine until a finish callback clears it. A screen tap sets a one-frame flag that skips
 * delays and jumps counts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StageResultController : Singleton<StageResultController>
{
    /// <summary>
    /// Count of round segments on the score dial. GetFillAmountAtSegment splits the 0..1 fill range
    /// into this many equal parts, and GetRotationAtRound and the segment tweens use the same ten
    /// steps.
    /// </summary>
    private const int ROUND_SEGMENTS = 10;
    /// <summary>
    /// Values of PvpClassData.Type checked in RepCountUp, UpdateValues and ShowNewFlag. Type 6
    /// unveils the pirate whose CharacterID equals RewardItemID. Type 7 adds RewardQuantity to
    /// PremiumCoins.
    /// </summary>
    private const int PVP_REWARD_TYPE_CHARACTER_UNLOCK = 6;
    private const int PVP_REWARD_TYPE_GOLD = 7;


    /// <summary>
    /// Steps of the results sequence run by Update. Only CoinsTransfer, ExpTransfer, ScoreCountUp,
    /// RepCountUp and OpenCrates do work each frame. WaitToOpenCrates, UnveilCrew and
    /// WaitToContinue sit idle until OnOpenCratesClicked, OnCrewUnveilFinished or a scene change
    /// moves things on.
    /// </summary>
    private enum ResultsState
    {
        CoinsTransfer,
        ExpTransfer,
        ScoreCountUp,
        RepCountUp,
        WaitToOpenCrates,
        OpenCrates,
        UnveilCrew,
        WaitToContinue
    }

    public UIAtlas MainAtlas;
    public UILabel StageResultsName;
    public UILabel ObtainedCoinsLabel;
    public UILabel TotalCoinsLabel;
    public UILabel ObtainedXpLabel;
    public UISprite RankXpBar;
    public UILabel RankLevelLabel;
    public UILabel NewShipTitle;
    public UITexture NewShipSpriteTex;
    public UILabel NewCrewName;
    public UISprite NewCrewPortrait;
    public UILabel NewPvpClassName;
    public UISprite NewPvpClassRewardIcon;
    public UILabel NewPvpClassRewardCount;
    /// <summary>
    /// Tweens are started either with SendClick on a UIPlayTween or by sending "OnClick" to a
    /// Transform's object. Both only trigger the animation; the state machine carries on by itself
    /// unless mPauseForTween is set.
    /// </summary>
    public UIPlayTween ShowResultsTween;
    public Transform LevelUpTween;
    public Transform ShowContinueButtonTween;
    public UIPlayTween ShowContinueButtonPvpTween;
    public Transform ShowTipTween;
    public Transform HideTipTween;
    public UIPlayTween ExitBattleTween;
    public Transform HideResultsTween;
    public Transform NewShipTween;
    public UIPlayTween UnveilCrewTween;
    public UIPlayTween ShowNewFlagTween;
    public UIPlayTween HideNewFlagTween;
    public UIPlayTween ShowDuelRewardTween;
    public UIPlayTween HideDuelRewardTween;
    public UIPlayTween NeedleBounceTween;
    public UILabel TipLabel;

    public AudioSource LoopingSoundSource;
    public AudioClip CoinFillSound;
    public AudioClip BarFillSound;
    public AudioClip newFlagSound;

    public GameObject SingleplayerGroup;
    /// <summary>
    /// Each crew array holds three entries indexed by ship slot, matching the order of
    /// mCurrentCrew.
    /// </summary>
    public Transform[] CrewGroups = new Transform[3];
    public UISprite[] CrewPortraits = new UISprite[3];
    public UILabel[] CrewNameLabels = new UILabel[3];
    public UILabel[] CrewLevelLabels = new UILabel[3];
    public UISprite[] CrewXPBars = new UISprite[3];
    public Transform[] CrewLevelUpTweens = new Transform[3];
    public UIGrid CrateGrid;
    public Transform RewardNeedle;
    /// <summary>
    /// Chests and skulls are indexed by quest star, 0 to 2, in the same order as
    /// mCurrentQuest.RewardData(i).
    /// </summary>
    public Transform[] RewardChests = new Transform[3];
    public Transform[] RewardSkulls = new Transform[3];
    public Transform[] RewardSkullSprites = new Transform[3];
    public Transform RewardSegmentParent;
    /// <summary>
    /// Filled in Awake from children of RewardSegmentParent; index i holds child Section_(i+1).
    /// </summary>
    private Transform[] RewardSegments = new Transform[ROUND_SEGMENTS];
    public Transform ShowCrateButtonTween;
    public Transform HideCrateButtonTween;
    public Transform CratePrefab;

    //Multiplayer
    public GameObject MultiplayerGroup;
    public UILabel MultiplayerScore;
    public UILabel MultiplayerRepTotal;
    public UILabel MultiplayerRepThisWeek;
    public UILabel MultiplayerClass;
    public GameObject MultiplayerClassRewardObject;
    public UILabel MultiplayerRepToNextClass;
    public UISprite MultiplayerClassRewardIcon;
    public UILabel MultiplayerClassRewardAmount;
    public UITexture MultiplayerFlagTex;

    /// <summary>
    /// Pirates from the current ship's first three slots, in slot order. Index i matches
    /// CrewXPBars, CrewLevelLabels and CrewLevelUpTweens index i.
    /// </summary>
    List<Pirate> mCurrentCrew = new List<Pirate>();
    /// <summary>
    /// One crate per mReceivedLoot entry, created by PopulateCrateGrid in the same order, so
    /// mCrateOpenIndex indexes both lists.
    /// </summary>
    public List<StageResultsCrate> mCrateObjects = new List<StageResultsCrate>();
    List<LootCrateListItem> mReceivedLoot = new List<LootCrateListItem>();
    /// <summary>
    /// Indexed by star number. Entries below the previously earned star count are null
    /// placeholders; later entries are the quest rewards the server just granted.
    /// </summary>
    private List<BridaFenInterface.ReceivedItem> mReceivedStarRewards = new List<BridaFenInterface.ReceivedItem>();


    private QuestData mCurrentQuest;
    private ResultsState mResultsState;
    /// <summary>
    /// Seconds left before the state machine may act again; -1 means no delay is pending.
    /// </summary>
    private float mDelayTimer;
    private bool mInitialized;
    /// <summary>
    /// While true the state machine does not advance, though UpdateValues still refreshes labels
    /// each frame. It is set when a popup or tween is shown, and cleared by OnPopupFinished,
    /// OnRewardPopupFinished, OnNewFlagFinished, OnCrewUnveilFinished, or GrantReward during
    /// tutorial states.
    /// </summary>
    private bool mPauseForTween;
    /// <summary>
    /// Index of the next quest star reward to reveal. It starts at the stars earned before this
    /// clear and increases in ScoreCountUp as each threshold is passed.
    /// </summary>
    private int mGrantedQuestRewardStar;


    public float InitialDelay = 3.5f;
    public float DelayBetweenStates = 1f;
    /// <summary>
    /// Target seconds for the whole coin transfer. The per-second rate is the total divided by
    /// this, so 100 coins over 4 s gives 25 per second.
    /// </summary>
    public float CoinTransferTime = 4f;
    /// <summary>
    /// Fraction of the player's current level XP moved per second. At 0.2, a full level fills in
    /// about five seconds.
    /// </summary>
    public float ExpTransferSpeed = 0.2f;
    public int MaxCrateGridWidth = 5;
    public float CrateOpenDelay = 0.2f;
    public float PvpScoreTransferTime = 4f;
    /// <summary>
    /// Seconds for the score needle to sweep the full 0..1 fill range.
    /// </summary>
    private float ScoreCountTime = 2.5f;

    /// <summary>
    /// Grid x position and cell width taken from the scene and cached in Awake, so
    /// PopulateCrateGrid lays out from the original values.
    /// </summary>
    private float mCrateGridStartX;
    private float mCrateGridStartWidth;

    /// <summary>
    /// Remaining amounts still to move into the save data; UpdateValues shows them as the shrinking
    /// "obtained" numbers.
    /// </summary>
    private int mCoinsToTransferToTotal;
    private int mCoinsToTransferPerSecond;
    private int mXPToTransferToTotal;
    /// <summary>
    /// In single-player this is the needle fill from 0 to 1. In PvP it is the rep points counted so
    /// far, shown as the duel score.
    /// </summary>
    private float mDisplayedScoreFillAmount;
    private int mRepToTransferPerSecond;
    private int mRepToTransferToTotal;
    public int mCrateOpenIndex;
    /// <summary>
    /// Set by OnScreenTap and cleared at the end of every Update pass after setup, so one tap
    /// affects only the next frame.
    /// </summary>
    private bool mHurryUpScreenTap;
    /// <summary>
    /// Guards that keep StartCoinSound and StartBarSound from restarting the looping clip every
    /// frame, and keep the stop calls from acting when nothing is playing.
    /// </summary>
    private bool mPlayingCoinTickSound, mPlayingBarTickSound;

    /// <summary>
    /// Pirate to reveal after the score count or after a PvP class-up. Null means no unveil.
    /// </summary>
    private PirateData mCrewToUnveil;

    /// <summary>
    /// Set by StageEndCallback. Update waits for it to be non-null with Success before building the
    /// screen.
    /// </summary>
    private BridaFenInterface.StageEndResult mStageEndResult;
    /// <summary>
    /// Set by WinTweenFinished and reset after setup, so the setup block in Update runs once per
    /// pairing of tween and reply.
    /// </summary>
    private bool mReadyToShowResults;

    //Bonus Stage
    public GameObject BonusStageGroup;
    public UISprite BonusRewardIcon;
    public UILabel BonusRewardAmount;
    public UITexture BonusRewardTexture;
    public GameObject BonusInviteFriendsPanel;
    public UIPlayTween ShowBonusInviteFriendsTween;
    public UIPlayTween HideBonusInviteFriendsTween;
    public UIPlayTween ShowBonusInviteFriendsButtonTween;
    public UIPlayTween HideBonusInviteFriendsButtonTween;
    public UIPlayTween BonusRewardReveal;

    public GameObject LeftPanel;
    public GameObject CratesPanel;
    public Transform DefaultCratesAnchor;
    public Transform BonusCratesAnchor;
    public GameObject[] ContinueButtons;
    public Transform ButtonsAnchorDefault;
    public Transform ButtonsAnchorBonus;
    public UISprite RepXpBar;
    public UITexture RepXpFlag;

    /// <summary>
    /// Set by BonusStageEndCallback. The setup block reads it only when mStageEndResult is null.
    /// </summary>
    private BridaFenInterface.BonusStageEndResult mBonusStageEndResult;
    public List<GameObject> fxObjs = new List<GameObject>();
    /// <summary>
    /// Created on the first ShowNewFlag, reused afterwards, and hidden by OnNewFlagFinished.
    /// </summary>
    GameObject flagObj;//Pirate class 3D flag

    /// <summary>
    /// Caches grid layout and looks up the ten segment children. "D2" pads the number, so i = 0
    /// finds Section_01 and i = 9 finds Section_10.
    /// </summary>
    private void Awake()
    {
        mCrateGridStartX = CrateGrid.transform.localPosition.x;
        mCrateGridStartWidth = CrateGrid.cellWidth;
        for (int i = 0; i < ROUND_SEGMENTS; ++i)
        {
            RewardSegments[i] = RewardSegmentParent.FindChild("Section_" + (i + 1).ToString("D2"));
        }
    }
    
    /// <summary>
    /// Resets the per-result flags and sends the end request. The screen appears only after
    /// StageEndCallback stores a result and WinTweenFinished has run, in either order. For PvP the
    /// outcome depends on why the game ended: EnemyCrewDied sends Cleared, and any other cause
    /// sends OutOfTurns.
    /// </summary>
    public void Initialize()
    {
        mReadyToShowResults = false;
        // Clearing the previous result keeps Update from showing data left over from an earlier
        // stage.
        mStageEndResult = null;
        mHurryUpScreenTap = false;
        mPauseForTween = false;
        mPlayingCoinTickSound = false;
        mPlayingBarTickSound = false;

        mCurrentQuest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;

        BridaFenInterface.StageEndRequest request = new BridaFenInterface.StageEndRequest();
        request.PopulateFromGameState();

        //Re-enable input because API calls cause us to lose focus.
        UICamera.UnlockInput();

        // The load icon stays up until StageEndCallback hides it.
        LoadIconController.Show();
        if (PlayerInfoScript.GetInstance().InPvpMatch())
        {
            request.mPvpOutcome = BridaFenInterface.StageOutcome.PvP_win;
            if (SeldeTor.Instance.GetGameOverCause() == SeldeTor.GameOverCause.EnemyCrewDied)
            {
                request.mOutcome = BridaFenInterface.StageOutcome.Cleared;
            }
            else
            {
                request.mOutcome = BridaFenInterface.StageOutcome.OutOfTurns;
            }

            BridaFenInterface.CallPVPMatchEnd(StageEndCallback, request);
        }
        else
        {
            request.mOutcome = BridaFenInterface.StageOutcome.Cleared;
            BridaFenInterface.CallStageEnd(StageEndCallback, request);
        }
    }
    
    /// <summary>
    /// Bonus-stage counterpart of Initialize. The outcome is Bonus_Cleared when
    /// SeldeTor.Instance.BonusClearedAll() returns true, and Bonus_Incomplete otherwise. The reply
    /// lands in mBonusStageEndResult.
    /// </summary>
    public void InitializeForBonusStage()
    {
        mReadyToShowResults = false;
        // mStageEndResult is cleared so that Update's checks, which test the stage result first,
        // fall through to the bonus result.
        mStageEndResult = null;
        mHurryUpScreenTap = false;
        mPauseForTween = false;
        mPlayingCoinTickSound = false;
        mPlayingBarTickSound = false;

        mCurrentQuest = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;

        BridaFenInterface.BonusStageEndRequest request = new BridaFenInterface.BonusStageEndRequest();
        request.PopulateFromGameState();

        //Re-enable input because API calls cause us to lose focus.
        UICamera.UnlockInput();

        LoadIconController.Show();
        if (SeldeTor.Instance.BonusClearedAll())
        {
            request.mOutcome = BridaFenInterface.StageOutcome.Bonus_Cleared;
        }
        else
        {
            request.mOutcome = BridaFenInterface.StageOutcome.Bonus_Incomplete;
        }
        BridaFenInterface.CallBonusStageEnd(BonusStageEndCallback, request);
    }

    /// <summary>
    /// Called when the win tween ends; this supplies half of the readiness check at the top of
    /// Update.
    /// </summary>
    public void WinTweenFinished()
    {
        mReadyToShowResults = true;
    }

    /// <summary>
    /// Re-enables the input that StageEndCallback and BonusStageEndCallback lock.
    /// </summary>
    public void OnStageResultsShown()
    {
        UICamera.UnlockInput();
    }

    /// <summary>
    /// Stores the reply. The as-cast gives null for any other type, and Update keeps waiting while
    /// the result is null or not Success.
    /// </summary>
    void StageEndCallback(object resultObj)
    {
        LoadIconController.Hide();

        //Disable input if there was no network connection.
        UICamera.LockInput();

        mStageEndResult = resultObj as BridaFenInterface.StageEndResult;
    }

    void BonusStageEndCallback(object resultObj)
    {
        LoadIconController.Hide();

        //Disable input if there was no network connection.
        UICamera.LockInput();

        mBonusStageEndResult = resultObj as BridaFenInterface.BonusStageEndResult;
    }

    /// <summary>
    /// First builds the results screen once both the win tween and a successful reply are in. On
    /// every frame after that, it counts down delays and advances at most one ResultsState step
    /// unless paused.
    /// </summary>
    void Update()
    {
        // Both flags need mReadyToShowResults, so the setup block waits for the win tween even
        // when the reply arrived first.
        bool apiSuccess = mReadyToShowResults && mStageEndResult != null && mStageEndResult.mResult == BridaFenInterface.ServerResultCode.Success;
        bool bonusApiSuccess = mReadyToShowResults && mBonusStageEndResult != null && mBonusStageEndResult.mResult == BridaFenInterface.ServerResultCode.Success;

        if (apiSuccess || bonusApiSuccess)
        {
            //Start quest-end music.
            SLOTMusic music = SLOTMusic.Instance;
            if (music != null)
            {
                music.PlayTrack("Audio_Music_QuestFinish");
            }

            ShowResultsTween.SendClick();

            // Layout depends on match type. PvP and single-player use the default crate and button
            // anchors; a bonus stage uses the bonus anchors and hides the left panel.
            Vector3 cratesPos;
            Vector3 nextButtonPos;
            if (PlayerInfoScript.GetInstance().InPvpMatch())
            {
                SingleplayerGroup.SetActive(false);
                MultiplayerGroup.SetActive(true);
                BonusStageGroup.SetActive(false);

                LeftPanel.SetActive(true);

                cratesPos = DefaultCratesAnchor.position;
                nextButtonPos = ButtonsAnchorDefault.position;

                StageResultsName.text = "Duel Results";
            }
            else if (PlayerInfoScript.GetInstance().InBonusMatch())
            {
                SingleplayerGroup.SetActive(false);
                MultiplayerGroup.SetActive(false);
                BonusStageGroup.SetActive(true);

                LeftPanel.SetActive(false);

                cratesPos = BonusCratesAnchor.position;
                nextButtonPos = ButtonsAnchorBonus.position;

                StageResultsName.text = "Bonus Stage";
            }
            else
            {
                SingleplayerGroup.SetActive(true);
                MultiplayerGroup.SetActive(false);
                BonusStageGroup.SetActive(false);
                
                LeftPanel.SetActive(true);

                cratesPos = DefaultCratesAnchor.position;
                nextButtonPos = ButtonsAnchorDefault.position;

                CratesPanel.transform.position = cratesPos;

                StageResultsName.text = mCurrentQuest.Name;
            }

            CratesPanel.transform.position = cratesPos;

            foreach (GameObject continueButton in ContinueButtons)
            {
                continueButton.transform.position = nextButtonPos;
            }


            // The first state waits InitialDelay seconds before any coins start moving.
            mDelayTimer = InitialDelay;
            mResultsState = ResultsState.CoinsTransfer;

            //Loot and rewards server data
            if (mStageEndResult != null)
            {
                mCoinsToTransferToTotal = mStageEndResult.mSilverCoinsChange;
                // Integer rate. Totals under 4 truncate to 0 per second, which the one-per-frame
                // minimum in CoinsTransfer covers.
                mCoinsToTransferPerSecond = (int)(mCoinsToTransferToTotal / CoinTransferTime);
                mXPToTransferToTotal = mStageEndResult.mPlayerAndPirateExpChange;
                mDisplayedScoreFillAmount = 0f;
                mCrateOpenIndex = 0;
                mRepToTransferToTotal = mStageEndResult.mRankPointsChange;
                mRepToTransferPerSecond = (int)(mRepToTransferToTotal / PvpScoreTransferTime);
            }
            else if (mBonusStageEndResult != null)
            {
                mCoinsToTransferToTotal = mBonusStageEndResult.mSilverCoinsChange;
                mCoinsToTransferPerSecond = (int)(mCoinsToTransferToTotal / CoinTransferTime);
                mXPToTransferToTotal = mBonusStageEndResult.mPlayerAndPirateExpChange;
                mDisplayedScoreFillAmount = 0f;
                mCrateOpenIndex = 0;

                // The bonus panel shows reward 0 of the quest. Currencies use an atlas sprite;
                // other item types load a texture from the folder that matches their type.
                QuestData.QuestRewardData reward = mCurrentQuest.RewardData(0);
                BonusRewardAmount.text = "x" + reward.mReward.mAmount;
                if (reward.mReward.mType == RewardType.Coins || reward.mReward.mType == RewardType.SilverKeys || reward.mReward.mType == RewardType.PremiumCoins)
                {
                    BonusRewardIcon.enabled = true;
                    BonusRewardIcon.spriteName = reward.mReward.GetItemTexture();
                    BonusRewardTexture.enabled = false;
                }
                else
                {
                    BonusRewardIcon.enabled = false;
                    BonusRewardTexture.enabled = true;
                    string texture = reward.mReward.GetItemTexture();
                    if (reward.mReward.mType == RewardType.CraftItem)
                    {
                        SQUtils.SetTexture(BonusRewardTexture.gameObject, "Icons_Treasure/" + texture);
                    }
                    else if (reward.mReward.mType == RewardType.Armor)
                    {
                        SQUtils.SetTexture(BonusRewardTexture.gameObject, "Icons_Armor/" + texture);
                    }
                    else if (reward.mReward.mType == RewardType.Accessory)
                    {
                        SQUtils.SetTexture(BonusRewardTexture.gameObject, "Icons_Accessory/" + texture);
                    }
                    else if (reward.mReward.mType == RewardType.Weapon)
                    {
                        SQUtils.SetTexture(BonusRewardTexture.gameObject, "Icons_Weapon/" + texture);
                    }
                }
            }

            if (!PlayerInfoScript.GetInstance().InPvpMatch() && !PlayerInfoScript.GetInstance().InBonusMatch())
            {
                // Read before OnCurrentQuestComplete receives the new stars, so this is the count
                // from earlier clears. For example, 1 earlier star gives the list [null, new
                // rewards...].
                mGrantedQuestRewardStar = PlayerInfoScript.GetInstance().GetQuestStars(mCurrentQuest.QuestIndex);
                mReceivedStarRewards.Clear();
                for (int i = 0; i < mGrantedQuestRewardStar; ++i)
                {
                    mReceivedStarRewards.Add(null);
                }

                // Single-player only, so mStageEndResult is the reply in use here.
                foreach (BridaFenInterface.ReceivedItem reward in mStageEndResult.mReceivedQuestRewards)
                {
                    mReceivedStarRewards.Add(reward);
                }


                // Chests for stars already earned start open and show their rewards at once. The
                // rest wait for ScoreCountUp to reach their thresholds.
                for (int i = 0; i < 3; ++i)
                {
                    StageResultsCrate crate = RewardChests[i].GetComponent<StageResultsCrate>();

                    BridaFenInterface.ReceivedItem reward = null;
                    if (i < mGrantedQuestRewardStar)
                    {
                        crate.JumpOpenTweenToEnd();
                        reward = mReceivedStarRewards[i];
                    }

                    crate.SetRewardIcons(mCurrentQuest.RewardData(i), i, reward, i < mGrantedQuestRewardStar);
                }

                // Called after the earlier star count has been read and the chests set up from it.
                PlayerInfoScript.GetInstance().OnCurrentQuestComplete(mStageEndResult.mStageStars);
            }


            mReceivedLoot.Clear();
            // Loot is skipped during the first two tutorial battles and their result screens.
            // mReceivedLoot then stays empty, so no crates are built.
            if (TutorialController.GetInstance().GetTutorialState() != TutorialState.Battle1 &&
                TutorialController.GetInstance().GetTutorialState() != TutorialState.BattleResults1 &&
                TutorialController.GetInstance().GetTutorialState() != TutorialState.Battle2 &&
                TutorialController.GetInstance().GetTutorialState() != TutorialState.BattleResults2)
            {
                List<BridaFenInterface.ReceivedItem> rewards = null;
                if (mStageEndResult != null)
                {
                    rewards = mStageEndResult.mReceivedLoot;
                }
                else if (mBonusStageEndResult != null)
                {
                    rewards = mBonusStageEndResult.mReceivedLoot;
                }

                // Every normal loot item becomes one list entry, and later one crate, in the
                // server's order.
                foreach (BridaFenInterface.ReceivedItem reward in rewards)
                {
                    LootCrateListItem listItem = new LootCrateListItem();
                    listItem.mItem = reward;
                    mReceivedLoot.Add(listItem);
                }
                // The loot chest reward goes last and is flagged as a collectable chest, so it is
                // the final crate opened.
                if (mStageEndResult != null && mStageEndResult.mLootChestReward != null)
                {
                    LootCrateListItem jackpotItem = new LootCrateListItem();
                    jackpotItem.mItem = mStageEndResult.mLootChestReward;
                    jackpotItem.mIsCollectableChest = true;
                    mReceivedLoot.Add(jackpotItem);
                }

                if (mBonusStageEndResult != null && mBonusStageEndResult.mLootChestReward != null)
                {
                    LootCrateListItem jackpotItem = new LootCrateListItem();
                    jackpotItem.mItem = mBonusStageEndResult.mLootChestReward;
                    jackpotItem.mIsCollectableChest = true;
                    mReceivedLoot.Add(jackpotItem);
                }
            }

            mCrewToUnveil = null;
            // The server sends the unveiled pirate as a string, so each database CharacterID is
            // turned into text for the comparison. No match leaves mCrewToUnveil null and skips
            // the unveil.
            if (mStageEndResult != null && mStageEndResult.mUnveiledPirateID != null)
            {
                List<PirateData> pirates = PirateDataManager.Instance.GetDatabase();
                foreach (PirateData pirate in pirates)
                {
                    if (pirate.CharacterID.ToString() == mStageEndResult.mUnveiledPirateID)
                    {
                        mCrewToUnveil = pirate;
                        break;
                    }
                }
            }

            if (!PlayerInfoScript.GetInstance().InPvpMatch() && !PlayerInfoScript.GetInstance().InBonusMatch())
            {
                // After any continue only skull 0 stays visible. This matches ScoreCountUp, which
                // then aims only for the first star threshold.
                bool showSkulls = SeldeTor.Instance.GetTotalContinuesUsed() > 0;
                for (int i = 0; i < 3; ++i)
                {
                    if (i > 0 && showSkulls)
                    {
                        RewardSkulls[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        RewardSkulls[i].gameObject.SetActive(true);
                        // A reward with mRoundsLeft L sits at round 10 - L. For L = 7 that is
                        // round 3, percent 0.35 and 243 degrees, the same angle the needle reaches
                        // at fill GetFillAmountAtSegment(6) = 0.65.
                        float rotation = GetRotationAtRound(ROUND_SEGMENTS - mCurrentQuest.RewardData(i).mRoundsLeft);
                        RewardSkulls[i].localRotation = Quaternion.Euler(0f, 0f, rotation);
                        // Counter-rotating the sprite keeps the skull upright while its parent
                        // turns.
                        RewardSkullSprites[i].localRotation = Quaternion.Euler(0f, 0f, -rotation);
                    }
                }

                // Four rounds taken leaves 6, so segments 6 to 9 play their tweens forward and 0
                // to 5 stay at their start. Every tween is reset first, so a retry starts from
                // scratch.
                int goodRoundsLeft = ROUND_SEGMENTS - SeldeTor.Instance.GetTotalRoundsTaken();
                for (int i = 0; i < ROUND_SEGMENTS; ++i)
                {
                    UITweener[] tweens = RewardSegments[i].GetComponents<UITweener>();
                    foreach (UITweener tween in tweens)
                    {
                        tween.ResetToBeginning();
                        if (i >= goodRoundsLeft)
                        {
                            tween.PlayForward();
                        }
                    }
                }
            }

            // Must run after mReceivedLoot is filled, since it builds one crate per entry.
            PopulateCrateGrid();

            // Unused crew groups are hidden, and mCurrentCrew holds only filled slots, so
            // ExpTransfer and UpdateValues loop over occupied slots only.
            Ship currentShip = PlayerInfoScript.GetInstance().GetCurrentShip();

            mCurrentCrew.Clear();
            for (int i = 0; i < 3; ++i)
            {
                if (i < currentShip.AssignedPirates.Count)
                {
                    CrewGroups[i].gameObject.SetActive(true);
                    Pirate pirate = currentShip.AssignedPirates[i].mPirate;
                    CrewPortraits[i].spriteName = pirate.Data.HudSprite;
                    CrewNameLabels[i].text = pirate.Data.Name;
                    mCurrentCrew.Add(pirate);
                }
                else
                {
                    CrewGroups[i].gameObject.SetActive(false);
                }
            }

            mInitialized = true;
            // Passing true also writes the level labels. Per-frame calls pass false, so labels
            // change only where a level-up is detected.
            UpdateValues(true);

            if (TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle1)
            {
                TutorialController.GetInstance().AdvanceState(true);
            }

            if (mCurrentQuest.DeNAID == 9)
            {
                // First completion of quest 9. Report quest completion analytics.

                TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest9Complete);
            }
            else if (mCurrentQuest.DeNAID == ROUND_SEGMENTS)
            {
                // First completion of quest 10. Report Quest Completion and Pirate Unlock analytics.

                TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest10Complete);
            }
            else if (mCurrentQuest.DeNAID == 11)
            {
                // First completion of quest 11. Report Quest Completion and Pirate Unlock analytics.

                TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest11Complete);
            }

            // Clears the flag so this setup block does not run again on the next frame.
            mReadyToShowResults = false;
        }

        if (mInitialized)
        {
            // A tap drops any pending delay so the current state acts this frame.
            if (mHurryUpScreenTap)
            {
                mDelayTimer = -1f;
            }

            // When the countdown crosses zero, the frame ends without a step; the state acts on
            // the next frame.
            if (mDelayTimer > 0f)
            {
                mDelayTimer -= Time.deltaTime;
                if (mDelayTimer <= 0f)
                {
                    mDelayTimer = -1f;
                }
            }
            else if (!mPauseForTween)
            {
                if (mResultsState == ResultsState.CoinsTransfer)
                {
                    // At 25 coins per second and 60 fps this gives 0.41, which truncates to 0 and
                    // is raised to 1, so small totals move one coin per frame. The clamp to the
                    // remainder stops the count going below zero. A total of 0 moves nothing and
                    // advances at once.
                    int transferThisFrame = (int)(Time.deltaTime * mCoinsToTransferPerSecond);
                    if (transferThisFrame < 1) transferThisFrame = 1;
                    if (mHurryUpScreenTap) transferThisFrame = mCoinsToTransferToTotal;
                    if (transferThisFrame > mCoinsToTransferToTotal) transferThisFrame = mCoinsToTransferToTotal;
                    // Coins go straight into the save data. UpdateValues then shows the shrinking
                    // remainder and the growing total.
                    PlayerInfoScript.GetInstance().SaveData.Coins += transferThisFrame;
                    mCoinsToTransferToTotal -= transferThisFrame;

                    if (mCoinsToTransferToTotal == 0)
                    {
                        StopCoinSound();
                        mDelayTimer = DelayBetweenStates;
                        mResultsState = ResultsState.ExpTransfer;
                    }
                    else
                    {
                        // Called every frame while coins remain; the guard flag keeps the loop
                        // from restarting.
                        StartCoinSound();
                    }
                }
                else if (mResultsState == ResultsState.ExpTransfer)
                {
                    // Level data is fetched fresh each frame because the previous frame may have
                    // added XP.
                    XPLevelData userLevelData = UserXPTable.Instance.GetLevelData(PlayerInfoScript.GetInstance().SaveData.XP, 0);
                    List<XPLevelData> pirateLevelDatas = new List<XPLevelData>();
                    foreach (Pirate crewMember in mCurrentCrew)
                    {
                        pirateLevelDatas.Add(PirateXPTable.Instance.GetLevelData(crewMember.XP, crewMember.Data.MaxLevel));
                    }

                    // The amount scales with the size of the player's current level. A 1000-XP
                    // level at 60 fps gives 0.0167 * 0.2 * 1000 = 3 XP a frame, about five seconds
                    // per level.
                    int transferThisFrame = (int)(Time.deltaTime * ExpTransferSpeed * userLevelData.mTotalXPInCurrentLevel);
                    if (transferThisFrame < 1) transferThisFrame = 1;
                    // A tap moves XP only up to the nearest level-up of the player or any crew
                    // member, so each level-up still gets its own label change and tween.
                    if (mHurryUpScreenTap)
                    {
                        transferThisFrame = mXPToTransferToTotal;
                        if (transferThisFrame > userLevelData.mRemainingXPToLevelUp) transferThisFrame = userLevelData.mRemainingXPToLevelUp;
                        foreach (XPLevelData crewLevelData in pirateLevelDatas)
                        {
                            if (transferThisFrame > crewLevelData.mRemainingXPToLevelUp) transferThisFrame = crewLevelData.mRemainingXPToLevelUp;
                        }
                    }
                    if (transferThisFrame > mXPToTransferToTotal) transferThisFrame = mXPToTransferToTotal;

                    // The same per-frame amount goes to the player and to each crew member not at
                    // max level; anyone at max level receives nothing.
                    if (!userLevelData.mIsAtMaxLevel)
                    {
                        PlayerInfoScript.GetInstance().SaveData.XP += transferThisFrame;
                        // Crossing the end of the current level refetches level data, so the label
                        // shows the new level as the level-up tween plays.
                        if (PlayerInfoScript.GetInstance().SaveData.XP >= userLevelData.mXPToPassCurrentLevel)
                        {
                            userLevelData = UserXPTable.Instance.GetLevelData(PlayerInfoScript.GetInstance().SaveData.XP, 0);
                            RankLevelLabel.text = userLevelData.mCurrentLevel.ToString();

                            LevelUpTween.SendMessage("OnClick");
                        }
                    }

                    // pirateLevelDatas was built in mCurrentCrew order, so index i refers to the
                    // same pirate in both lists.
                    for (int i = 0; i < mCurrentCrew.Count; ++i)
                    {
                        if (!pirateLevelDatas[i].mIsAtMaxLevel)
                        {
                            mCurrentCrew[i].XP += transferThisFrame;
                            if (mCurrentCrew[i].XP >= pirateLevelDatas[i].mXPToPassCurrentLevel)
                            {
                                pirateLevelDatas[i] = PirateXPTable.Instance.GetLevelData(mCurrentCrew[i].XP, 0);
                                CrewLevelLabels[i].text = pirateLevelDatas[i].mCurrentLevel.ToString();

                                CrewLevelUpTweens[i].SendMessage("OnClick");
                            }
                        }
                    }

                    // An XP total of 0 gives a transfer of 0, so the state advances on its first
                    // step.
                    mXPToTransferToTotal -= transferThisFrame;

                    // The next state depends on match type: PvP goes to RepCountUp, a bonus stage
                    // reveals its reward and goes to crates or the end, and single-player goes to
                    // ScoreCountUp.
                    if (mXPToTransferToTotal == 0)
                    {
                        StopBarSound();
                        mDelayTimer = DelayBetweenStates;

                        if (PlayerInfoScript.GetInstance().InPvpMatch())
                        {
                            mResultsState = ResultsState.RepCountUp;
                        }
                        else if (PlayerInfoScript.GetInstance().InBonusMatch())
                        {
                            // Player A needs at least five loot items for the bonus reward reveal.
                            // Other players need one per entry in bonusCratesRemaining. The reveal
                            // tween is also checked for null.
                            if (PlayerInfoScript.GetInstance().StateData.mIsBonusPlayerA)
                            {
                                if (mReceivedLoot.Count >= 5 && BonusRewardReveal)
                                {
                                    BonusRewardReveal.SendClick();
                                }
                            }
                            else
                            {
                                int crateCount =
                                    PlayerInfoScript.GetInstance().StateData.mBonusPayload.bonusCratesRemaining.Length;
                                if (mReceivedLoot.Count >= crateCount && BonusRewardReveal)
                                {
                                    BonusRewardReveal.SendClick();
                                }
                            }

                            if (mReceivedLoot.Count > 0)
                            {
                                mResultsState = ResultsState.WaitToOpenCrates;
                                ShowCrateButtonTween.SendMessage("OnClick");
                            }
                            else
                            {
                                EnterFinalState();
                            }
                        }
                        else
                        {
                            mResultsState = ResultsState.ScoreCountUp;
                        }

                        // A ship unveil from either reply (-1 means none) shows the new-ship popup
                        // and pauses until OnPopupFinished.
                        int unveiledShipID = 0;
                        bool unveiledShip = false;
                        if (mStageEndResult != null && mStageEndResult.mUnveiledShipID != -1)
                        {
                            unveiledShipID = mStageEndResult.mUnveiledShipID;
                            unveiledShip = true;
                        }
                        else if (mBonusStageEndResult != null && mBonusStageEndResult.mUnveiledShipID != -1)
                        {
                            unveiledShipID = mBonusStageEndResult.mUnveiledShipID;
                            unveiledShip = true;
                        }

                        if (unveiledShip)
                        {
                            PlayerInfoScript.GetInstance().OnShipPurchaseAvailable();

                            ShipData unveiledShipData = ShipDataManager.Instance.GetData(unveiledShipID);
                            NewShipTitle.text = unveiledShipData.Name + " is now available!";
                            SQUtils.SetTexture(NewShipSpriteTex.gameObject, "Icons_Ship/" + unveiledShipData.UITexture);
                            NewShipTween.SendMessage("OnClick");
                            mPauseForTween = true;
                        }
                    }
                }
                else if (mResultsState == ResultsState.ScoreCountUp)
                {
                    // 99999 is a threshold the fill never reaches, and stands for "no more star
                    // rewards to reveal".
                    float desiredQuestRewardScore = 99999f;
                    // && binds tighter than ||. A threshold is computed when fewer than three
                    // stars are granted and no continues were used, or when no star is granted
                    // yet, so after a continue only the first star can be reached.
                    if (mGrantedQuestRewardStar < 3 && SeldeTor.Instance.GetTotalContinuesUsed() == 0 || mGrantedQuestRewardStar == 0)
                    {
                        int roundCompleted = mCurrentQuest.RewardData(mGrantedQuestRewardStar).mRoundsLeft;
                        // A reward with mRoundsLeft 7 gives segment 6 and fill 0.65.
                        desiredQuestRewardScore = GetFillAmountAtSegment(roundCompleted - 1);
                    }

                    // The needle's final stop. Four rounds taken gives segment 5 and fill 0.55, so
                    // a star needing 7 rounds left is not reached.
                    float desiredScore = GetFillAmountAtSegment(ROUND_SEGMENTS - SeldeTor.Instance.GetTotalRoundsTaken() - 1);

                    // Without a tap the fill rises at 1/2.5 per second. A tap jumps straight to
                    // the next star threshold, still capped at the final stop.
                    float transferThisFrame = (Time.deltaTime / ScoreCountTime);
                    if (mHurryUpScreenTap) transferThisFrame = desiredQuestRewardScore - mDisplayedScoreFillAmount;
                    mDisplayedScoreFillAmount += transferThisFrame;
                    if (mDisplayedScoreFillAmount > desiredScore) mDisplayedScoreFillAmount = desiredScore;

                    // The star check runs before the final-stop check, so a threshold equal to the
                    // stop still grants its reward. The next frame recomputes the threshold for
                    // the following star.
                    if (mDisplayedScoreFillAmount >= desiredQuestRewardScore)
                    {
                        StopBarSound();

                        // If fewer rewards are listed than thresholds passed, no chest opens but
                        // the counter still moves on.
                        if (mGrantedQuestRewardStar < mReceivedStarRewards.Count)
                        {
                            BridaFenInterface.ReceivedItem reward = mReceivedStarRewards[mGrantedQuestRewardStar];

                            StageResultsCrate crate = RewardChests[mGrantedQuestRewardStar].GetComponent<StageResultsCrate>();
                            crate.ShowReward(reward);

                            // Gear rewards, and the first star in tutorial battles 2 and 4, pause
                            // until the reward popup or GrantReward clears the pause.
                            if (reward.IsGear())
                            {
                                mPauseForTween = true;
                            }
                            if (mGrantedQuestRewardStar == 0 && (TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle2 || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle4))
                            {
                                mPauseForTween = true;
                            }
                        }

                        mGrantedQuestRewardStar++;
                    }
                    else if (mDisplayedScoreFillAmount >= desiredScore)
                    {
                        // The needle has reached its final stop.
                        StopBarSound();
                        NeedleBounceTween.SendClick();


                        // At the final stop, a crew unveil comes first, then crates if there is
                        // loot, otherwise the continue button.
                        if (mCrewToUnveil != null)
                        {
                            ShowCrewUnveil();
                        }
                        else if (mReceivedLoot.Count > 0)
                        {
                            mResultsState = ResultsState.WaitToOpenCrates;
                            ShowCrateButtonTween.SendMessage("OnClick");
                        }
                        else
                        {
                            // With no crates to open, tutorial battles 2 to 5 advance the tutorial
                            // here instead of after the last crate.
                            if (TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle2
                                || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle3
                                || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle4
                                || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle5)
                            {
                                TutorialController.GetInstance().AdvanceState();
                            }

                            EnterFinalState();
                        }
                    }
                    else
                    {
                        //If timeScale is 0f we are paused, which happens when this screen is not on top when game loop ends forcefully.
                        if (Time.timeScale > 0f)
                        {
                            StartBarSound();
                        }
                        else
                        {
                            StopBarSound();
                        }
                    }
                }
                else if (mResultsState == ResultsState.RepCountUp)
                {
                    // Same per-frame rule as coins. 200 rep over 4 s gives 50 per second, under 1
                    // per frame at 60 fps, so it is raised to 1.
                    int transferThisFrame = (int)(Time.deltaTime * mRepToTransferPerSecond);
                    if (transferThisFrame < 1) transferThisFrame = 1;
                    if (mHurryUpScreenTap) transferThisFrame = mRepToTransferToTotal;
                    if (transferThisFrame > mRepToTransferToTotal) transferThisFrame = mRepToTransferToTotal;

                    XPLevelData classLevelData = PvpClassDataManager.Instance.GetLevelData(PlayerInfoScript.GetInstance().SaveData.RepPoints, 0);
                    // Capped at the rep left in the current class, so a class boundary is hit
                    // exactly and each new class gets its own flag popup.
                    if (transferThisFrame > classLevelData.mRemainingXPToLevelUp)
                    {
                        transferThisFrame = classLevelData.mRemainingXPToLevelUp;
                    }

                    // In PvP this field counts rep earned so far; UpdateValues shows it as the
                    // duel score.
                    mDisplayedScoreFillAmount += transferThisFrame;

                    PlayerInfoScript.GetInstance().SaveData.RepPoints += transferThisFrame;
                    PlayerInfoScript.GetInstance().SaveData.WeeklyRepPoints += transferThisFrame;
                    mRepToTransferToTotal -= transferThisFrame;

                    // Reaching the boundary grants the next class reward by type or item ID. Gold
                    // goes to PremiumCoins, type 6 queues a pirate unveil, item 1001 goes into
                    // Coins, item 2001 into StandardKeys, and otherwise to a craft item whose
                    // quantity exists in the save data.
                    if (PlayerInfoScript.GetInstance().SaveData.RepPoints >= classLevelData.mXPToPassCurrentLevel)
                    {
                        mPauseForTween = true;
                        // GetDataByIndex(mCurrentLevel) is the class after the current one;
                        // UpdateValues uses the same index for its next-class reward.
                        PvpClassData classData = PvpClassDataManager.Instance.GetDataByIndex(classLevelData.mCurrentLevel);
                        //Gold
                        if (classData.Type == PVP_REWARD_TYPE_GOLD)
                        {
                            PlayerInfoScript.GetInstance().SaveData.PremiumCoins += classData.RewardQuantity;
                        }
                        //Unveil Pirate
                        else if (classData.Type == PVP_REWARD_TYPE_CHARACTER_UNLOCK)
                        {
                            // The unveil itself waits until OnNewFlagFinished calls
                            // ShowCrewUnveil.
                            mCrewToUnveil = null;
                            List<PirateData> pirates = PirateDataManager.Instance.GetDatabase();
                            foreach (PirateData pirate in pirates)
                            {
                                if (pirate.CharacterID == classData.RewardItemID)
                                {
                                    mCrewToUnveil = pirate;
                                    break;
                                }
                            }
                        }
                        else if (classData.RewardItemID == 1001)
                        {
                            PlayerInfoScript.GetInstance().SaveData.Coins += classData.RewardQuantity;
                        }
                        else if (classData.RewardItemID == 2001)
                        {
                            PlayerInfoScript.GetInstance().SaveData.StandardKeys += classData.RewardQuantity;
                        }
                        else
                        {
                            //Item
                            CraftItemData itemData = CraftItemDataManager.Instance.GetData(classData.RewardItemID);
                            CraftQuantity craft = PlayerInfoScript.GetInstance().GetCraftQuantity(itemData);
                            if (craft != null)
                            {
                                craft.Amount += classData.RewardQuantity;
                            }
                        }

                        // ShowNewFlag sets the pause, so no more rep moves until
                        // OnNewFlagFinished.
                        ShowNewFlag(classData);
                        StopBarSound();
                    }
                    else
                    {
                        StartBarSound();
                    }

                    // When rep runs out the next state is chosen here, even on a frame that also
                    // opened a class popup.
                    if (mRepToTransferToTotal == 0)
                    {
                        StopBarSound();
                        if (mReceivedLoot.Count > 0)
                        {
                            mResultsState = ResultsState.WaitToOpenCrates;
                            ShowCrateButtonTween.SendMessage("OnClick");
                        }
                        else
                        {
                            EnterFinalState();
                        }
                    }
                }
                else if (mResultsState == ResultsState.OpenCrates)
                {
                    // One crate opens per step. Gear rewards wait for their popup; others wait
                    // CrateOpenDelay before the next crate.
                    if (mCrateOpenIndex < mCrateObjects.Count)
                    {
                        // mCrateObjects and mReceivedLoot share indices because PopulateCrateGrid
                        // built one crate per loot entry in order.
                        mCrateObjects[mCrateOpenIndex].ShowReward(mReceivedLoot[mCrateOpenIndex].mItem);

                        if (mReceivedLoot[mCrateOpenIndex].mItem.IsGear())
                        {
                            mPauseForTween = true;
                        }
                        else
                        {
                            mDelayTimer = CrateOpenDelay;
                        }

                        mCrateOpenIndex++;
                    }
                    else
                    {
                        // After the last crate, tutorial battles 2 to 5 advance the tutorial
                        // before the continue button appears.
                        if (TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle2
                                || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle3
                                || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle4
                                || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle5)
                        {
                            TutorialController.GetInstance().AdvanceState();
                        }

                        EnterFinalState();
                    }
                }
            }

            // Cleared every frame, so skipping another step needs another tap.
            mHurryUpScreenTap = false;
            UpdateValues(false);
        }
    }

    /// <summary>
    /// Redraws labels and bars from the save data and the remaining transfer counts. It runs every
    /// frame after setup, so values changed anywhere in the state machine appear without extra
    /// calls.
    /// </summary>
    private void UpdateValues(bool updateLevels)
    {
        XPLevelData userLevelData = UserXPTable.Instance.GetLevelData(PlayerInfoScript.GetInstance().SaveData.XP, 0);
        ObtainedCoinsLabel.text = mCoinsToTransferToTotal.ToString();
        TotalCoinsLabel.text = PlayerInfoScript.GetInstance().SaveData.Coins.ToString();
        ObtainedXpLabel.text = mXPToTransferToTotal.ToString();
        RankXpBar.fillAmount = userLevelData.mPercentThroughCurrentLevel;
        if (updateLevels)
        {
            RankLevelLabel.text = userLevelData.mCurrentLevel.ToString();
        }

        for (int i = 0; i < mCurrentCrew.Count; ++i)
        {
            XPLevelData crewLevelData = PirateXPTable.Instance.GetLevelData(mCurrentCrew[i].XP, 0);
            CrewXPBars[i].fillAmount = crewLevelData.mPercentThroughCurrentLevel;
            if (updateLevels)
            {
                CrewLevelLabels[i].text = crewLevelData.mCurrentLevel.ToString();
            }
        }


        if (PlayerInfoScript.GetInstance().InPvpMatch())
        {
            MultiplayerScore.text = mDisplayedScoreFillAmount.ToString();
            // The bracketed hex codes are NGUI colour tags: the caption is black and the number
            // white.
            MultiplayerRepTotal.text = "[000000]Total Rep Pt: [FFFFFF]" + PlayerInfoScript.GetInstance().SaveData.RepPoints.ToString();
            MultiplayerRepThisWeek.text = "[000000]This Week's Rep Pt: [FFFFFF]" + PlayerInfoScript.GetInstance().SaveData.WeeklyRepPoints.ToString();
            XPLevelData classLevelData = PvpClassDataManager.Instance.GetLevelData(PlayerInfoScript.GetInstance().SaveData.RepPoints, 0);
            // mCurrentLevel - 1 is the player's current class entry and mCurrentLevel the next
            // one. A null next entry hides the reward preview.
            PvpClassData classData = PvpClassDataManager.Instance.GetDataByIndex(classLevelData.mCurrentLevel - 1);

            if (RepXpBar != null)
            {
                int earnedRepPoints = PlayerInfoScript.GetInstance().SaveData.RepPoints;
                // 300 rep with 200 left to the next class gives 300 / 500 = 0.6.
                RepXpBar.fillAmount = ((float)earnedRepPoints) / (earnedRepPoints + classLevelData.mRemainingXPToLevelUp);
            }
            if (RepXpFlag != null)
            {
                SQUtils.SetTexture(RepXpFlag.gameObject, "Icons_Flag/" + classData.FlagUISpriteName);
            }

            MultiplayerClass.text = classData.Title;
            SQUtils.SetTexture(MultiplayerFlagTex.gameObject, "Icons_Flag/" + classData.FlagUISpriteName);
            PvpClassData nextClassData = PvpClassDataManager.Instance.GetDataByIndex(classLevelData.mCurrentLevel);
            if (nextClassData != null)
            {
                MultiplayerClassRewardObject.SetActive(true);
                MultiplayerRepToNextClass.text = classLevelData.mRemainingXPToLevelUp.ToString() + "[000000] Rep Pt to next Pirate Class";
                if (nextClassData.Type == PVP_REWARD_TYPE_GOLD)
                {
                    MultiplayerClassRewardIcon.spriteName = "Currency_Coin_Gold";
                }
                else if (nextClassData.Type == PVP_REWARD_TYPE_CHARACTER_UNLOCK)
                {
                    MultiplayerClassRewardIcon.spriteName = "Icon_PlayerPortrait";
                }
                else if (ItemDataManager.Instance.GetData(nextClassData.RewardItemID) != null)
                {
                    MultiplayerClassRewardIcon.spriteName = ItemDataManager.Instance.GetData(nextClassData.RewardItemID).UITexture;
                }

                MultiplayerClassRewardAmount.text = nextClassData.RewardQuantity.ToString();
            }
            else
            {
                MultiplayerClassRewardObject.SetActive(false);
            }
        }
        else if (!PlayerInfoScript.GetInstance().InBonusMatch())
        {
            // Fill 0 puts the needle at 360 degrees and fill 1 at 180, so 0.55 gives 261, and it
            // meets the skull angles from GetRotationAtRound.
            float rot = 360f - (mDisplayedScoreFillAmount * 180f);
            RewardNeedle.localRotation = Quaternion.Euler(0f, 0f, rot);
        }
    }

    /// <summary>
    /// Popup finish callback; releasing the pause lets the state machine continue on the next
    /// frame.
    /// </summary>
    public void OnPopupFinished()
    {
        mPauseForTween = false;
    }

    public void OnRankUpTweenFinished()
    {
    }
    
    public void OnCrewLevelUpTween1Finished()
    {
    }

    public void OnCrewLevelUpTween2Finished()
    {
    }

    public void OnCrewLevelUpTween3Finished()
    {
    }

    /// <summary>
    /// Shows a tip before leaving. A bonus-stage player A with fewer than five loot items first
    /// gets an invite prompt, and declining it shows the tip too. During a tutorial the exit tween
    /// plays at once.
    /// </summary>
    public void OnContinueClicked()
    {
        if (TutorialController.GetInstance().IsTutorialActive())
        {
            ExitBattleTween.SendClick();
        }
        else if (PlayerInfoScript.GetInstance().InBonusMatch())
        {
            if (mReceivedLoot.Count < 5 && PlayerInfoScript.GetInstance().StateData.mIsBonusPlayerA)
            {
                string title = "Invite Friends?";
                string message =
                    "You need to break all Five chests to earn the Special Reward. Do you want to invite some friends to help you finish?";

                Singleton<SimplePopupController>.Instance.ShowPrompt(title, message,
                    OnInviteFriendsClicked,
                    () =>
                    {
                        ShowTipTween.SendMessage("OnClick");
                        DisplayTips("Win");
                    });
            }
            else
            {
                ShowTipTween.SendMessage("OnClick");
                DisplayTips("Win");
            }
        }
        else
        {
            ShowTipTween.SendMessage("OnClick");
            DisplayTips("Win");
        }
    }

    /// <summary>
    /// Skips the tutorial and bonus checks and goes straight to the tip.
    /// </summary>
    public void OnForceContinue()
    {
        ShowTipTween.SendMessage("OnClick");
        DisplayTips("Win");
    }

    /// <summary>
    /// Picks a random tip whose context matches or is "Universal". Random.Range with ints excludes
    /// the upper bound, so k is always a valid index. With no tips it starts the exit tween at
    /// once.
    /// </summary>
    private void DisplayTips(string strContext)
    {
        List<TipData> list = new List<TipData>();
        List<TipData> db = TipsDataManager.Instance.GetDatabase();

        foreach (TipData data in db)
        {
            if (data.TipContext == strContext || data.TipContext == "Universal")
            {
                list.Add(data);
            }
        }

        if (list.Count == 0)
        {
            ExitBattleTween.SendClick();
        }
        else
        {
            int k = UnityEngine.Random.Range(0, list.Count);
            TipLabel.text = list[k].Tip;
        }
    }

    /// <summary>
    /// Enemy victory goes to the defeat handler. Otherwise the server may update user data again,
    /// PvP and bonus return flags are set for the front end, and the FrontEnd scene loads.
    /// </summary>
    public void ExitBattle()
    {
        if (SeldeTor.Instance.GetGameState() == SeldeTor.GameState.EnemyVictory)
        {
            BattleHudController.Instance.OnDefeatOKClicked();
        }
        else
        {
            //Tell the server the battle is over, and we can allow it to modify
            //user data again.
            BridaFenInterface.OkToUpdateUserData();

            //Let the PlayerInfoScript know they have come from a Pvp battle
            //so it can automatically start a new battle.
            if (PlayerInfoScript.GetInstance().InPvpMatch())
            {
                PlayerInfoScript.GetInstance().StateData.mReturningFromPvpBattle = true;
            }
            
            if(PlayerInfoScript.GetInstance().InBonusMatch())
            {
                PlayerInfoScript.GetInstance().StateData.mReturningFromBonusStage = true;
            }
            LocalNotificationManager.LocalNotificationManagerObject.ReadyToRate = true;
            SceneFlowManager.Instance.LoadScene(SceneFlowManager.Scene.FrontEnd);
        }
    }

    public void OnInviteFriendsClicked()
    {
        if (ShowBonusInviteFriendsTween != null)
        {
            ShowBonusInviteFriendsTween.SendMessage("OnClick");
        }
    }

    /// <summary>
    /// Destroys every object in fxObjs.
    /// </summary>
    public void RemoveGlitterFX()
    {
        if (fxObjs.Count > 0)
        {
            foreach (GameObject fx in fxObjs)
            {
                Destroy(fx);
            }
        }
    }

    /// <summary>
    /// Hides the invite panel, then continues as if Continue had been forced.
    /// </summary>
    public void MaxBonusInvitesSent()
    {
        HideBonusInviteFriendsTween.SendMessage("OnClick");
        OnForceContinue();
    }

    /// <summary>
    /// Requests a new start of the same quest with the current ship and up to three assigned
    /// pirates. Empty slots send pirate ID 0 and leave their mPirateSlots entry unchanged.
    /// StageBeginCallback finishes the restart.
    /// </summary>
    public void OnRetryClicked()
    {
        //Tell the server the battle is over, and we can allow it to modify
        //user data again.
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.StageBeginRequest request = new BridaFenInterface.StageBeginRequest();
        request.mQuestID = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest.DeNAID;
        Ship currentShip = PlayerInfoScript.GetInstance().GetCurrentShip();
        request.mSelectedShipID = currentShip.Data.DeNAID;
        for (int i = 0; i < 3; ++i)
        {
            if (i < currentShip.AssignedPirates.Count)
            {
                request.mSelectedPirateIDs[i] = currentShip.AssignedPirates[i].mPirate.Data.CharacterID;
                request.mPirateSlots[i] = currentShip.AssignedPirates[i].mSlot;
            }
            else
            {
                request.mSelectedPirateIDs[i] = 0;
            }
        }

        LoadIconController.Show();
        BridaFenInterface.CallStageBegin(StageBeginCallback, request);
    }

    /// <summary>
    /// On Success it stores the new loot drops, hides the results, reloads SeldeTor and resets the
    /// HUD. Any other result leaves the results screen up.
    /// </summary>
    private void StageBeginCallback(object resultObj)
    {
        LoadIconController.Hide();

        //Tell the server the battle is over, and we can allow it to modify
        //user data again.
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.StageBeginResult result = resultObj as BridaFenInterface.StageBeginResult;
        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            RewardManager.Instance.StorePirateLootDrops(result);

            HideResultsTween.SendMessage("OnClick");
            SeldeTor.Instance.Reload();
            BattleHudController.Instance.ResetHud();
        }
    }

    //Only called once at load time.
    private void PopulateCrateGrid()
    {
        // Old crates are collected first, so the grid's children are not destroyed while they are
        // being iterated.
        List<GameObject> deletables = new List<GameObject>();
        foreach (Transform child in CrateGrid.transform)
        {
            deletables.Add(child.gameObject);
        }
        deletables.ForEach((GameObject child) =>
        {
            // Unparenting matters because Destroy is deferred to the end of the frame; detached
            // crates are not counted when Reposition lays out the new ones.
            child.transform.parent = null;
            UnityEngine.Object.Destroy(child);
        });

        mCrateObjects.Clear();
        for (int i = 0; i < mReceivedLoot.Count; ++i)
        {
            Transform crate = CrateGrid.transform.InstantiateAsChild(CratePrefab);
            mCrateObjects.Add(crate.GetComponent<StageResultsCrate>());
        }

        // Above MaxCrateGridWidth crates the cells shrink to keep the row's span fixed. Eight
        // crates with a start width of 100 and a max of 5 give 400 / 7 ≈ 57.1 per cell.
        if (mCrateObjects.Count > MaxCrateGridWidth)
        {
            float gridWidth = mCrateGridStartWidth * (MaxCrateGridWidth - 1);
            CrateGrid.cellWidth = gridWidth / (mCrateObjects.Count - 1);
        }

        Vector3 pos = CrateGrid.transform.localPosition;
        // Centres the row on the original x. Three crates of width 100 shift it left by 100.
        pos.x = mCrateGridStartX - ((mCrateObjects.Count - 1) * CrateGrid.cellWidth) / 2f;
        CrateGrid.transform.localPosition = pos;
        CrateGrid.Reposition();
    }

    /// <summary>
    /// Acts only in WaitToOpenCrates, so extra clicks during or after opening are ignored.
    /// </summary>
    public void OnOpenCratesClicked()
    {
        if (mResultsState == ResultsState.WaitToOpenCrates)
        {
            mResultsState = ResultsState.OpenCrates;
            HideCrateButtonTween.SendMessage("OnClick");
        }
    }

    /// <summary>
    /// Called when a crate's open tween ends; hands that crate's reward to GrantReward.
    /// </summary>
    public void OnCrateOpenTweenFinished(BridaFenInterface.ReceivedItem reward)
    {
        GrantReward(reward);
    }

    /// <summary>
    /// Sets the hurry flag for the next Update.
    /// </summary>
    public void OnScreenTap()
    {
        mHurryUpScreenTap = true;
    }

    /// <summary>
    /// AddGearController shows the reward and calls OnRewardPopupFinished when done. In tutorial
    /// battles 2 and 4 the pause is released at once instead.
    /// </summary>
    void GrantReward(BridaFenInterface.ReceivedItem reward)
    {
        AddGearController.Instance.GrantReward(reward, OnRewardPopupFinished);

        if ((TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle2 || TutorialController.GetInstance().GetTutorialState() == TutorialState.Battle4))
        {
            mPauseForTween = false;
        }
    }

    public void OnRewardPopupFinished()
    {
        mPauseForTween = false;
    }

    /// <summary>
    /// Marks the player's copy of the pirate as unveiled, enters UnveilCrew and pauses until
    /// OnCrewUnveilFinished.
    /// </summary>
    void ShowCrewUnveil()
    {
        Pirate pirate = PlayerInfoScript.GetInstance().GetPirate(mCrewToUnveil.KFFID);
        pirate.Unveiled = true;

        mResultsState = ResultsState.UnveilCrew;
        mPauseForTween = true;
        NewCrewName.text = mCrewToUnveil.Name + " IS NOW AVAILABLE!";
        NewCrewPortrait.spriteName = mCrewToUnveil.HudSprite;

        if (mCurrentQuest.DeNAID == ROUND_SEGMENTS)
        {
            // first time reaching/completing quest10, unlocked/revealed Pirate, report analytics
            TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.PirateUnveiled);
        }

        UnveilCrewTween.SendClick();
    }

    /// <summary>
    /// Resumes where the unveil interrupted. It goes back to RepCountUp if rep remains after a PvP
    /// class-up, else to crates if there is loot, else to the continue button.
    /// </summary>
    public void OnCrewUnveilFinished()
    {
        mPauseForTween = false;

        if (mRepToTransferToTotal > 0)
        {
            StartBarSound();
            mResultsState = ResultsState.RepCountUp;
            // Clearing the pirate stops a later OnNewFlagFinished from unveiling the same pirate
            // again.
            mCrewToUnveil = null;
        }
        else if (mReceivedLoot.Count > 0)
        {
            mResultsState = ResultsState.WaitToOpenCrates;
            ShowCrateButtonTween.SendMessage("OnClick");
        }
        else
        {
            EnterFinalState();
        }
    }

    /// <summary>
    /// Shows the class-up popup with its reward icon, plus a 3D flag built from SeldeTor's jolly
    /// roger prefab. The flag is created once and reused.
    /// </summary>
    void ShowNewFlag(PvpClassData dataEntry)
    {
        mPauseForTween = true;
        StopBarSound();
        NewPvpClassName.text = dataEntry.Title;
        if (dataEntry.Type == PVP_REWARD_TYPE_GOLD)
        {
            NewPvpClassRewardIcon.spriteName = "Currency_Coin_Gold";
        }
        else if (dataEntry.Type == PVP_REWARD_TYPE_CHARACTER_UNLOCK)
        {
            NewPvpClassRewardIcon.spriteName = "Icon_PlayerPortrait";
        }
        else
        {
            ItemListData data = ItemDataManager.Instance.GetData(dataEntry.RewardItemID);
            NewPvpClassRewardIcon.spriteName = data.UITexture;
        }

        NewPvpClassRewardCount.text = dataEntry.RewardQuantity.ToString();

        if (flagObj == null)
        {
            flagObj = Instantiate(SeldeTor.Instance.jollyRogerPrefab, Vector3.zero, SeldeTor.Instance.jollyRogerPrefab.transform.rotation) as GameObject;
        }

        flagObj.SetActive(true);
        flagObj.transform.localScale = new Vector3(0.18f, 0.18f, 0.18f);
        flagObj.transform.localPosition = new Vector3(0f, 0.2f, -2f);
        SkinnedMeshRenderer flagMesh = flagObj.GetComponentInChildren<SkinnedMeshRenderer>();
        SeldeTor.Instance.Set3DFlagTextureName(flagMesh, "Flag_Model/Textures/" + dataEntry.FlagModelTextureName);

        // GetComponentsInChildren(true) includes inactive children, so every part of the flag
        // moves to ParticleLayer.
        Transform[] flagTransforms = flagObj.GetComponentsInChildren<Transform>(true);
        foreach (Transform trans in flagTransforms)
        {
            trans.gameObject.layer = LayerMask.NameToLayer("ParticleLayer");
        }

        SeldeTorFlag flag = flagObj.GetComponent<SeldeTorFlag>();
        Destroy(flag);

        SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlaySound(newFlagSound.name);
        ShowNewFlagTween.SendClick();
    }

    /// <summary>
    /// Hides the flag and releases the pause. A pirate from a type-6 class reward is unveiled next;
    /// otherwise the bar sound resumes if rep remains.
    /// </summary>
    public void OnNewFlagFinished()
    {
        if (flagObj != null)
        {
            flagObj.SetActive(false);
        }

        mPauseForTween = false;
        if (mCrewToUnveil != null)
        {
            ShowCrewUnveil();
        }
        else if (mRepToTransferToTotal > 0)
        {
            StartBarSound();
        }
    }

    /// <summary>
    /// Coin and bar sounds share LoopingSoundSource, and each start swaps in its own clip.
    /// </summary>
    public void StartBarSound()
    {
        if (mPlayingBarTickSound == false)
        {
            mPlayingBarTickSound = true;
            LoopingSoundSource.clip = BarFillSound;
            SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlaySound(LoopingSoundSource);
        }
    }

    public void StopBarSound()
    {
        if (mPlayingBarTickSound == true)
        {
            mPlayingBarTickSound = false;
            SLOTGameSingleton<SLOTAudioManager>.GetInstance().StopSound(BarFillSound.name);
        }
    }

    void StartCoinSound()
    {
        if (mPlayingCoinTickSound == false)
        {
            mPlayingCoinTickSound = true;
            LoopingSoundSource.clip = CoinFillSound;
            SLOTGameSingleton<SLOTAudioManager>.GetInstance().PlaySound(LoopingSoundSource);
        }
    }

    void StopCoinSound()
    {
        if (mPlayingCoinTickSound == true)
        {
            mPlayingCoinTickSound = false;
            SLOTGameSingleton<SLOTAudioManager>.GetInstance().StopSound(CoinFillSound.name);
        }
    }

    /// <summary>
    /// PvP uses its own continue-button tween; all other matches share ShowContinueButtonTween.
    /// </summary>
    void EnterFinalState()
    {
        mResultsState = ResultsState.WaitToContinue;
        if (PlayerInfoScript.GetInstance().InPvpMatch())
        {
            ShowContinueButtonPvpTween.SendClick();
        }
        else
        {
            ShowContinueButtonTween.SendMessage("OnClick");
        }
    }

    /// <summary>
    /// Maps a round to a dial angle from 189 to 351 degrees in 18-degree steps, centred in each
    /// segment. Round 3 gives percent 0.35 and 243 degrees.
    /// </summary>
    private float GetRotationAtRound(int round)
    {
        float percent = 0.05f + round / 10f;
        float angle = 180f + (percent * 180f);
        return angle;
    }
    
    /// <summary>
    /// Centre of a segment on a 0..1 bar where each segment is 0.1 wide. Segment 4 gives 0.05 + 0.4
    /// = 0.45, and segment -1 gives -0.05.
    /// </summary>
    private float GetFillAmountAtSegment(int segment)
    {       
        float width = (1f / ROUND_SEGMENTS);
        return ((width) / 2f) + (segment * width);
    }

    /// <summary>
    /// Pairs a received item with whether it is the loot chest reward.
    /// </summary>
    class LootCrateListItem
    {
        public BridaFenInterface.ReceivedItem mItem;
        public bool mIsCollectableChest = false;
    }

    /// <summary>
    /// Clears the singleton reference only when it still points to this object, so a newer instance
    /// keeps its reference.
    /// </summary>
    void OnDestroy()
    {
        if (Singleton<StageResultController>.m_Instance == this)
        {
            Singleton<StageResultController>.m_Instance = null;
        }
    }
}
