/*
 * Runs the duel (PvP) screen in four stages: the main panel with rep points, class progress and
 * weekly ranking; an opponent list chosen by tab; a prep view of the chosen match with both ships
 * and crews; and the fight start, plus battle energy refill, history, gacha and leaderboards.
 * Button handlers send BridaFenInterface requests, and each callback hides the load icon, calls
 * OkToUpdateUserData and acts only when the result is Success. ShowOpponentForMatch stores
 * mSelectedMatch and baseRepPoints, which SpawnPrepShips, Update and OnClickFight later read, so
 * it must run before them. Update polls every frame to refresh energy, timers and recommended
 * pirates, and to recompute the rep reward preview as the crew changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DuelScreenController : Singleton<DuelScreenController>
{
    private class AssignedPirateSprite
    {
        public int mSlot;
        public string mUISprite;
    }
    /// <summary>
    /// Added to the depth of every UIWidget in each spawned prep ship prefab, inactive ones
    /// included, so the ship draws in NGUI's depth order above the panel. With the default of 15, a
    /// widget at depth 3 ends up at 18.
    /// </summary>
    public int DepthAddForShipPrefab = 15;

    // if this to change, need to update prefab inorder to adjust the UI accordingly
    private enum MatchmakingTab
    {
        Neighbors,
        Friends,
        Rivals
    }

    public Transform OpponentListPrefab;
    public Transform DuelHistoryPrefab;

    /// <summary>
    /// SpawnPrepShips fills these in crew node order, packed by a running count that skips empty
    /// slots, not by slot number. RefreshCrewImages reads them. The shown code relies on a ship
    /// having no more than three assigned pirates.
    /// </summary>
    public CrewMateOnShipItem[] PrepPlayerPiratesItems = new CrewMateOnShipItem[3];
    public CrewMateOnShipItem[] PrepEnemyPiratesItems = new CrewMateOnShipItem[3];
    /// <summary>
    /// Rebuilt from the player's ship on the player pass of each SpawnPrepShips call, in crew node
    /// order. GetAdjacentPirateOnShip cycles through this list.
    /// </summary>
    public List<Pirate> mCurrentShipPirates = new List<Pirate>();
    
    public UIPlayTween ShowTween;
    public UIPlayTween ShowOpponentListTween;
    public UIPlayTween ShowDuelHistoryTween;
    public UIPlayTween ShowOpponentForMatchTween;
    public UIPlayTween BattleEnergyPurchasePromptTween;
    public UIPlayTween BattleEnergyPurchasePromptHideTween;
    public UIPlayTween PvpTutorialTween;
    public UIPlayTween ShowLeaderboardsTween;

    public UILabel BattleEnergy;
    public UILabel BattleEnergyTimer;
    public UILabel PrepBattleEnergy;
    public UILabel RepPoints;
	public UILabel RepPointsThisWeek;
    public UILabel WeeklyRanking;
	public UILabel WeeklyRankingTimer;
    public UISprite[] WeeklyRecommendedPirates = new UISprite[3];
    public UISprite[] PrepWeeklyRecommendedPirates = new UISprite[3];

    public GameObject RepRewardObject;
    public UILabel RepPointsToNextClass;
    public UILabel RepClassReward;
    public UILabel RepClass;
    public UITexture RepFlagTex;
    public UISprite RepReward;
    public UISprite RepPirateReward;
    public UILabel PossibleRepPoints;
    public UIGrid OpponentPickerList;
    public UIScrollView OpponentPickerScrollView;
    public UIPanel OpponentPickerPanel;

    private MatchmakingTab mCurrentTab;

    /// <summary>
    /// Set in ShowOpponentForMatch before SpawnPrepShips runs, because SpawnPrepShips reads its
    /// PrepBG and PrepBGWave to dress the prep background.
    /// </summary>
    private QuestData mLastClickedQuestData;

    public UILabel PrepName1;
    public UILabel PrepLevel1;
    public Transform PrepShipNode1;
    public UILabel PrepName2;
    public UILabel PrepLevel2;
    public Transform PrepShipNode2;
    /// <summary>
    /// Index 0 holds the player's ship instance and index 1 the opponent's. Each SpawnPrepShips
    /// call destroys and replaces both.
    /// </summary>
    private GameObject[] mSpawnedPrepShipPrefab = new GameObject[2];
    public UISprite[] PrepCrewHeadshots = new UISprite[2];
    public UITexture[] PrepRepFlag = new UITexture[2];
    public UISprite[] PrepWeeklyRecommendedCheck = new UISprite[3];
    /// <summary>
    /// Filled by ShowOpponentForMatch from the current weekly reward set. Update compares each
    /// entry by KFFID against the player's current crew to turn the recommended check marks on or
    /// off.
    /// </summary>
    private PirateData[] mRecommendedCrew = new PirateData[3];

    public UITexture PrepBg;

    public UISprite[] PrepBgWaves;

    /// <summary>
    /// Incremented by ClickCrewImagesToggle. Only its value modulo 3 is used, so a count of 4
    /// selects panel 1.
    /// </summary>
    public int mShowingCrewWeaponStats = 0;
    public UILabel PrepCrewImagesToggleButtonText;

    public UIGrid DuelHistoryList;

    public UILabel BattleEnergyRefillCostLabel;
    public UILabel BattleEnergyRefillAmountLabel;

    /// <summary>
    /// Null until ShowOpponentForMatch sets it. Update uses it as the gate for the per-frame rep
    /// preview, and SpawnPrepShips and OnClickFight read the opponent's ship, pirates and player ID
    /// from it.
    /// </summary>
    private BridaFenInterface.MatchmakingResult mSelectedMatch;

    public GameObject DuelHistoryStack;
    public GameObject RivalsStack;

    public GameObject FriendLeaderboardLoginObject;
    public GameObject FriendOpponentsLoginObject;
    public GameObject FriendOpponentsNoFriendsObject;
    
    public UILabel DuelHistoryStats;
    public UILabel DuelHistoryStreak;

    public UISprite ToNextRepClassSprite;
    public UILabel ToNextRepClassLabel;
    public UITexture ToNextRepFlagTex;

    public Transform ClassRewardPrefab;
    public UIGrid ClassRewardGrid;
    
    private double _RepPointsMultiplier;
    /// <summary>
    /// The bonus fraction applied on top of the base reward, as base plus base times multiplier.
    /// Both ShowOpponentForMatch and Update rewrite it from GetPvpRepRecommendedMultiplier.
    /// </summary>
    public double RepPointsMultiplier
    { 
        set {
            _RepPointsMultiplier = value;  
        }
        get {
            return _RepPointsMultiplier;
        }
    }

    /// <summary>
    /// The reward before the recommended-crew bonus, computed once per selected match from enemy
    /// crew HP. It is kept so Update can reapply a fresh multiplier when the crew is edited.
    /// </summary>
    private double baseRepPoints;

  
    /// <summary>
    /// Each text is written only while its label is active in the hierarchy, so hidden panels cost
    /// no string work.
    /// </summary>
    void Update()
    {
         if (BattleEnergy.gameObject.activeInHierarchy == true)
        {
            BattleEnergy.text = PlayerInfoScript.GetInstance().SaveData.BattleEnergy.ToString();
        }
        if (BattleEnergyTimer.gameObject.activeInHierarchy == true)
        {
            BattleEnergyTimer.text = PlayerInfoScript.GetInstance().SaveData.GetTimeUntilBattleEnergyTick();
        }
        if (PrepBattleEnergy.gameObject.activeInHierarchy == true)
        {
            PrepBattleEnergy.text = PlayerInfoScript.GetInstance().SaveData.BattleEnergy.ToString();
        }
        // Both stacks follow the same WasIAttacked flag, which is re-read every frame.
        DuelHistoryStack.SetActive(PlayerInfoScript.GetInstance().WasIAttacked());
        RivalsStack.SetActive(PlayerInfoScript.GetInstance().WasIAttacked());

		if (WeeklyRankingTimer.gameObject.activeInHierarchy == true)
		{
            UpdateWeekTimer();
		}
    
        // Index 0 being set is used as the sign that these sprites are wired for this screen.
        if (WeeklyRecommendedPirates != null && WeeklyRecommendedPirates[0] != null)
        {
            // Every sprite is hidden first and then shown only when its ID resolves to a pirate,
            // so an entry that fails to resolve leaves its slot blank.
            foreach (UISprite sprite in WeeklyRecommendedPirates)
            {
                if(sprite != null)
                {
                    sprite.gameObject.SetActive(false);
                }
            }

            // Current UTC time as whole seconds since the Unix epoch, which is the form
            // GetCurrentRewardSet takes.
            int currTime = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
            WeeklyLeaderboardRewardData data = WeeklyLeaderboardRewardDataManager.Instance.GetCurrentRewardSet(currTime);

            if (data != null)
            {
                for(int i=0;i<data.RecommendedPirates.Length;i++)
                {
                    PirateData pirate = PirateDataManager.Instance.GetData(data.RecommendedPirates[i]);

                    if(WeeklyRecommendedPirates[i] != null && pirate != null)
                    {
                        WeeklyRecommendedPirates[i].spriteName = pirate.HudSprite;
                        WeeklyRecommendedPirates[i].gameObject.SetActive(true);
                    }
                }


            }
        }

        // Recomputed every frame after a match is chosen, so edits to the deck change the preview
        // at once. If the boost were 0.25 and the base 40, the label would show Math.Round(40 +
        // 10) = 50.
        if(mSelectedMatch != null)
        {

            List<Ship.AssignedPirate> currCrew = PlayerInfoScript.GetInstance().GetCurrentShip().AssignedPirates;

            RepPointsMultiplier = GetPvpRepRecommendedMultiplier(currCrew);

            double repPoints = baseRepPoints + (baseRepPoints * RepPointsMultiplier);

            if (PossibleRepPoints != null)
            {
                PossibleRepPoints.text = "Beat the pirate and earn \n[00ff00]" + Math.Round(repPoints).ToString() + "[FFFFFF] Rep PT!";
            }

            if(mRecommendedCrew != null)
            {
                // Each check mark is first turned off and then turned on if any current crew
                // member's base pirate has the same KFFID as that recommended pirate.
                for (int i = 0; i < mRecommendedCrew.Length;i++)
                {
                    if(PrepWeeklyRecommendedCheck[i] != null)
                    {
                        PrepWeeklyRecommendedCheck[i].gameObject.SetActive(false);
                        if (mRecommendedCrew[i] != null)
                        {
                            foreach (Ship.AssignedPirate pirate in currCrew)
                            {
                                // Compared through the base pirate so that an upgraded form still
                                // counts as the recommended one.
                                PirateData basePirate = GetBasePirate(pirate);

                                if (mRecommendedCrew[i].KFFID == basePirate.KFFID)
                                {
                                    PrepWeeklyRecommendedCheck[i].gameObject.SetActive(true);
                                }
                            }
                        }
                    }

                }
            }
            
        }
    }

    /// <summary>
    /// Splits the remaining seconds into whole days, hours and minutes and drops the seconds. For
    /// example, 200000 seconds gives 2 days, (200000/3600)%24 = 7 hours and (200000/60)%60 = 33
    /// minutes, shown as "2 D 7 H 33 M ".
    /// </summary>
    void UpdateWeekTimer()
    {
        int timeUntilEnd = PlayerInfoScript.GetInstance().SaveData.WeeklyRankTimeUntilEnd;
		
		int timer = timeUntilEnd;
		int minutes = (timer / 60) % 60;
		int hours = (timer / (60 * 60)) % 24;
		int days = (int)(timer / (60 * 60 * 24));
        
		WeeklyRankingTimer.text = days.ToString() + " D " + 
				hours.ToString() + " H " + 
				minutes.ToString() + " M ";
    }
    
    /// <summary>
    /// Plays the show tween and fills the panel. The tutorial overlay is triggered only while the
    /// PvP tutorial is at its screen-guide step.
    /// </summary>
    public void OnDuelButtonClicked()
    {
        ShowTween.SendClick();
        PopulateMainPanel();
        if (TutorialController.GetInstance().GetPvpTutorialState() == PvpTutorialState.PvpScreenGuide)
        {
            PvpTutorialTween.SendClick();
        }
    }

    /// <summary>
    /// Called when the tutorial guide finishes, and moves the PvP tutorial on to its next state.
    /// </summary>
    public void OnTutorialGuideFinished()
    {
        TutorialController.GetInstance().AdvancePvpState();
    }

    /// <summary>
    /// Fills the main duel panel from save data: total and weekly rep points, rank, week timer,
    /// current class and the reward for the next class.
    /// </summary>
    private void PopulateMainPanel()
    {
        int mainRepPoints = PlayerInfoScript.GetInstance().SaveData.RepPoints;

        if (RepPoints != null)
        {
            RepPoints.text = "[FFFFFF]Total Rep Pt: [00FF00]" + mainRepPoints.ToString();
        }
        if (RepPointsThisWeek != null)
        {

            int pointThisWeek = PlayerInfoScript.GetInstance().SaveData.WeeklyRepPoints;
            RepPointsThisWeek.text = "[FFFFFF]This week's Rep Pt: [00FF00]" + pointThisWeek.ToString();
        }

		int playerRank = PlayerInfoScript.GetInstance().SaveData.PlayerRank;
        if (WeeklyRanking != null)
        {
        	// A rank of zero or less is treated as no rank.
        	WeeklyRanking.text = playerRank > 0 ? playerRank.ToString() : "(Not Ranked)";
        }

		// leaderboard count down
        UpdateWeekTimer();

        if (PvpClassDataManager.Instance != null)
        {
            // GetLevelData gives a one-based level, so level - 1 indexes the current class and
            // level indexes the next one.
            XPLevelData levelData = PvpClassDataManager.Instance.GetLevelData(mainRepPoints, 0);
            PvpClassData data = PvpClassDataManager.Instance.GetDataByIndex(levelData.mCurrentLevel - 1);
            RepClass.text = data.Title;
            SQUtils.SetTexture(RepFlagTex.gameObject, "Icons_Flag/" + data.FlagUISpriteName);

            SQUtils.SetTexture(ToNextRepFlagTex.gameObject, "Icons_Flag/" + data.FlagUISpriteName);   

            PvpClassData nextData = PvpClassDataManager.Instance.GetDataByIndex(levelData.mCurrentLevel);

            // A null next class means the player is already in the last class, so the reward block
            // is hidden.
            if (nextData != null)
            {
                if (RepRewardObject != null)
                {
                    RepRewardObject.SetActive(true);
                }
                if (RepPointsToNextClass != null)
                {
                    RepPointsToNextClass.text = "[00FF00]" + levelData.mRemainingXPToLevelUp.ToString() + " [FFFFFF]Rep Pt to next Pirate Class";    
                }
                
                if (RepClassReward != null)
                {
                    RepClassReward.text = "X " + nextData.RewardQuantity.ToString();
                }
                if (ToNextRepClassLabel != null)
                {
                    // The progress is measured from zero, not from the start of the current class.
                    // With 300 points and 200 still needed, the label reads "300/500" and the fill
                    // is 0.6.
                    ToNextRepClassLabel.text = mainRepPoints + "/" + (mainRepPoints + levelData.mRemainingXPToLevelUp).ToString();
                }
                if (ToNextRepClassSprite != null)
                {
                    ToNextRepClassSprite.fillAmount = (float)mainRepPoints/(float)(mainRepPoints + levelData.mRemainingXPToLevelUp);
                }
                // The reward type picks the icon: currency uses a fixed coin sprite, a pirate uses
                // that pirate's HUD sprite found by character ID, and any other type uses the
                // item's UITexture if the item is found.
                if (nextData.Type == (int)ItemTypeEnum.Currency)
                {
                    RepPirateReward.gameObject.SetActive(false);
                    RepReward.gameObject.SetActive(true);
                    RepReward.spriteName = "Currency_Coin_Gold";
                }
                else if(nextData.Type == (int)ItemTypeEnum.Pirate)
                {
                    RepReward.gameObject.SetActive(false);
                    RepPirateReward.gameObject.SetActive(true);
                    PirateData pirateData = PirateDataManager.Instance.GetByCharacterId(nextData.RewardItemID);
                    RepPirateReward.spriteName = pirateData.HudSprite;
                }
                else
                {
                    RepPirateReward.gameObject.SetActive(false);
                    RepReward.gameObject.SetActive(true);
                    if (ItemDataManager.Instance.GetData(nextData.RewardItemID) != null)
                    {
                        RepReward.spriteName = ItemDataManager.Instance.GetData(nextData.RewardItemID).UITexture;
                    }
                }

            }
            else
            {
                if (RepRewardObject != null)
                {
                    RepRewardObject.SetActive(false);
                }
            }
        }
        else
        {
            if (RepRewardObject != null)
            {
                RepRewardObject.SetActive(false);
            }
        }

        // The class reward list is built only while the grid has no children, so later visits
        // reuse it.
        if (ClassRewardGrid != null && ClassRewardGrid.transform.childCount <= 0)
        {
            PopulatePvpClassPanel();
        }
    }

    /// <summary>
    /// Rebuilds the class reward list with one prefab instance per non-null class entry, in
    /// database order. Each instance gets its entry before Populate is called.
    /// </summary>
    private void PopulatePvpClassPanel()
    {
        if (ClassRewardGrid != null)
        {
            this.ClassRewardGrid.transform.DestroyAllChildren();
            List<PvpClassData> database = PvpClassDataManager.Instance.GetDatabase();

            foreach (PvpClassData data in database)
            {
                if (data != null)
                {
                    Transform classObj = this.ClassRewardGrid.transform.InstantiateAsChild(ClassRewardPrefab);
                    PvpClassRewardItem classRewardItem = classObj.GetComponent<PvpClassRewardItem>();
                    if (classRewardItem != null)
                    {
                        classRewardItem.mEntry = data;
                        classRewardItem.Populate();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the old entries and resets the panel clip offset and scroll view position, so a new
    /// list starts at the top.
    /// </summary>
    private void ResetOpponentList()
    {
        this.OpponentPickerList.transform.DestroyAllChildren();
        OpponentPickerPanel.clipOffset = Vector2.zero;
        OpponentPickerScrollView.transform.localPosition = Vector3.zero;
    }
    
    /// <summary>
    /// Opens the opponent list and loads it for the tab last selected, Neighbors by default.
    /// </summary>
    public void OnMatchmakeClicked()
    {
        ShowOpponentListTween.SendClick();
        OnClickRefreshMatchmaking();
    }

    /// <summary>
    /// Each tab handler stores the tab first, because OnClickRefreshMatchmaking branches on
    /// mCurrentTab.
    /// </summary>
    public void OnNeighborsTabClicked ()
    {
        mCurrentTab = MatchmakingTab.Neighbors;
        OnClickRefreshMatchmaking();
    }
    
    public void OnFriendsTabClicked ()
    {
        mCurrentTab = MatchmakingTab.Friends;
        OnClickRefreshMatchmaking();
    }

    public void OnRivalsTabClicked()
    {
        mCurrentTab = MatchmakingTab.Rivals;
        OnClickRefreshMatchmaking();
    }

    /// <summary>
    /// The load icon shown here is hidden by whichever callback answers, or directly on the Friends
    /// branch when no request is sent.
    /// </summary>
    public void OnClickRefreshMatchmaking ()
    {
        ResetOpponentList();
        LoadIconController.Show();
        if(mCurrentTab == MatchmakingTab.Neighbors)
        {
            var matchRequest = new BridaFenInterface.StartMatchmakingRequest();
            
            BridaFenInterface.CallStartMatchmaking(MatchmakingCallback, matchRequest);
        }
        else if(mCurrentTab == MatchmakingTab.Friends)
        {
            // Friend opponents are fetched only for the LOGIN_FACEBOOK login type. Otherwise the
            // login prompt object is shown and the list stays empty.
            if (BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK)
            {
                FriendOpponentsNoFriendsObject.SetActive(false);
                FriendOpponentsLoginObject.SetActive(false);
                BridaFenInterface.CallFindOpponentFriends(FetchFriendsCallback);
            }
            else
            {
                LoadIconController.Hide();
                FriendOpponentsNoFriendsObject.SetActive(false);
                FriendOpponentsLoginObject.SetActive(true);
            }

        }
        else if(mCurrentTab == MatchmakingTab.Rivals)
        {
            var fetchRequest = new BridaFenInterface.FetchMyDuelHistoryRequest();
            BridaFenInterface.CallFetchMyDuelHistory(FetchRivalsCallback, fetchRequest);
        }
    }

    /// <summary>
    /// Builds one list item per match. Only the first item gets true as its second Populate
    /// argument. When the result is not Success, the list stays empty because ResetOpponentList has
    /// already cleared it.
    /// </summary>
    private void MatchmakingCallback(System.Object resultObj)
    {
        LoadIconController.Hide();

        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.StartMatchmakingResult result = resultObj as BridaFenInterface.StartMatchmakingResult;

        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            bool first = true;
            foreach (BridaFenInterface.MatchmakingResult match in result.mResults)
            {
                Transform LI = this.OpponentPickerList.transform.InstantiateAsChild(this.OpponentListPrefab);
                OpponentListItem OLI = LI.GetComponent<OpponentListItem>();
                OLI.Populate(match, first, false);

                first = false;
            }

            this.OpponentPickerList.Reposition();
        }
    }
    /// <summary>
    /// Shows the no-friends object only when the server returns an empty list. Every item is
    /// populated with false and true as its two flags.
    /// </summary>
    private void FetchFriendsCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.FBFindOpponentFriendsResult result = resultObj as BridaFenInterface.FBFindOpponentFriendsResult;

        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            FriendOpponentsNoFriendsObject.SetActive(result.mOpponentList.Count == 0);

            foreach (BridaFenInterface.MatchmakingResult match in result.mOpponentList)
            {
                Transform LI = this.OpponentPickerList.transform.InstantiateAsChild(this.OpponentListPrefab);
                OpponentListItem OLI = LI.GetComponent<OpponentListItem>();
                OLI.Populate(match, false, true);
            }

            this.OpponentPickerList.Reposition();
        }
    }

    /// <summary>
    /// The Rivals tab reuses the duel history call and lists the enemy info from each history entry
    /// as an opponent.
    /// </summary>
    private void FetchRivalsCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.FetchMyDuelHistoryResult result = resultObj as BridaFenInterface.FetchMyDuelHistoryResult;

        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            foreach (BridaFenInterface.DuelHistoryEntry match in result.mEntries)
            {
                Transform LI = this.OpponentPickerList.transform.InstantiateAsChild(this.OpponentListPrefab);
                OpponentListItem OLI = LI.GetComponent<OpponentListItem>();
                OLI.Populate(match.mEnemyInfo, false, false);
            }

            this.OpponentPickerList.Reposition();
        }
    }
    
    /// <summary>
    /// Fetches duel history. The history panel opens only in the callback, once the result is known
    /// to be Success.
    /// </summary>
    public void OnHistoryClicked()
    {
        LoadIconController.Show();
        var historyRequest = new BridaFenInterface.FetchMyDuelHistoryRequest();
        
        BridaFenInterface.CallFetchMyDuelHistory(FetchHistoryCallback, historyRequest);
    }

    private void FetchHistoryCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.FetchMyDuelHistoryResult result = resultObj as BridaFenInterface.FetchMyDuelHistoryResult;

        if(result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            // Win and loss totals and streaks from the server are copied into save data first, and
            // the labels below are built from those stored values.
            PlayerData saveData = PlayerInfoScript.GetInstance().SaveData;
            saveData.TotalPVPWins = result.TotalPVPWins;
            saveData.TotalPVPLosses = result.TotalPVPLosses;
            saveData.BestPVPWinStreak = result.BestPVPWinStreak;
            saveData.CurrentPVPWinStreak = result.CurrentPVPWinStreak;

            ShowDuelHistoryTween.SendClick();

            // Old entries are removed so that each fetch shows only the latest history.
            this.DuelHistoryList.transform.DestroyAllChildren();

            foreach (BridaFenInterface.DuelHistoryEntry entry in result.mEntries)
            {
                Transform history = this.DuelHistoryList.transform.InstantiateAsChild(this.DuelHistoryPrefab);
                DuelHistoryEntryScript HES = history.GetComponent<DuelHistoryEntryScript>();
                HES.Populate(entry);
            }

            // Win/Loss total for each player's victory
            if (DuelHistoryStats != null)
            {
                System.Text.StringBuilder duelRecordString = new System.Text.StringBuilder();
                duelRecordString.Append("Duel Record: [FF0000]").Append(saveData.TotalPVPWins.ToString());
                duelRecordString.Append("[FFFFFF] Wins [0000FF]").Append(saveData.TotalPVPLosses.ToString());
                duelRecordString.Append("[FFFFFF] Losses");
                DuelHistoryStats.text = duelRecordString.ToString();
            }

            if (DuelHistoryStreak != null)
            {
                System.Text.StringBuilder duelStreakString = new System.Text.StringBuilder();
                duelStreakString.Append("Current Win Streak: [FF0000]").Append(saveData.CurrentPVPWinStreak.ToString());
                duelStreakString.Append("[FFFFFF] Best Win Streak: [0000FF]").Append(saveData.BestPVPWinStreak.ToString());
                DuelHistoryStreak.text = duelStreakString.ToString();
            }

            this.DuelHistoryList.Reposition();
        }
    }
    
    /// <summary>
    /// The order of steps matters: mSelectedMatch and mLastClickedQuestData must be set before
    /// SpawnPrepShips, which reads the opponent's ship and pirates and the prep background.
    /// </summary>
    public void ShowOpponentForMatch (BridaFenInterface.MatchmakingResult match)
    {
        mSelectedMatch = match;
        
        // Marks the crew details view as being used for PvP while the prep screen is open.
        Singleton<CrewDetailsController>.Instance.IsPvp = true;

        mLastClickedQuestData = this.GetLastClickedQuestData();
        ShowOpponentForMatchTween.SendClick();

        PrepName1.text = PlayerInfoScript.GetInstance().SaveData.PlayerName;
        int localXp = UserXPTable.Instance.GetCurrentLevel(PlayerInfoScript.GetInstance().SaveData.XP);
        PrepLevel1.text = localXp.ToString();
        
        PrepName2.text = mSelectedMatch.mPlayerEntry.mPlayerName;
        int oppXp = UserXPTable.Instance.GetCurrentLevel(mSelectedMatch.mPlayerEntry.mXp);
        PrepLevel2.text = oppXp.ToString();

        SpawnPrepShips();

        // PVP stage 1 is used to hold the enemy crew so that their HP can be summed. The loop
        // expects match.mPirates to have at least three entries.
        QuestData stage = QuestDataManager.Instance.GetPVPStage(1);

        for (int i = 0; i < 3; ++i)
        {
            BridaFenInterface.EnemyPirate enemyPirate = match.mPirates[i];
            enemyPirate.mID = match.mPirates[i].mID;
            enemyPirate.mSlot = match.mPirates[i].mSlot;
            // The slot is passed plus one, so a zero-based slot 0 is given as 1.
            stage.EnemyCrew.AssignCrewByStats(
                i,
                enemyPirate.mID,
                enemyPirate.mXP,
                enemyPirate.mWeaponID,
                enemyPirate.mWeaponXP,
                enemyPirate.mArmorID,
                enemyPirate.mArmorXP,
                enemyPirate.mAccessoryID,
                enemyPirate.mAccessoryXP,
                enemyPirate.mSlot + 1);
        }

        int totalCrewHP = 0;
        foreach (Pirate pirate in stage.EnemyCrew.Crew)
        {
            totalCrewHP += pirate.BaseHP;
        }

        List<Ship.AssignedPirate> crew = PlayerInfoScript.GetInstance().GetCurrentShip().AssignedPirates;

        double a = KeyValuesDataManager.Instance.GetPvpReppointCoefficient();
        double b = KeyValuesDataManager.Instance.GetPvpReppointExponent();

        // The base reward is floor(a * HP^b). For example, a = 2, b = 0.5 and a total HP of 400
        // give floor(2 * 20) = 40.
        double repPoints = System.Math.Floor(( a * System.Math.Pow(totalCrewHP,b)));
        RepPointsMultiplier = GetPvpRepRecommendedMultiplier(crew);
        baseRepPoints = repPoints;
        repPoints = repPoints + (repPoints * RepPointsMultiplier);

        if(PossibleRepPoints != null)
        {
            // The double is shown here without rounding. Update replaces this text on the next
            // frame with a rounded value.
            PossibleRepPoints.text = "Beat the pirate and earn \n[00ff00]"+repPoints+"[FFFFFF] Rep PT!";
        }

        if (PrepWeeklyRecommendedPirates != null)
        {
            int currTime = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
            WeeklyLeaderboardRewardData data = WeeklyLeaderboardRewardDataManager.Instance.GetCurrentRewardSet(currTime);

            foreach (UISprite sprite in PrepWeeklyRecommendedPirates)
            {
                if (sprite != null)
                {
                    sprite.gameObject.SetActive(false);
                }
            }

            if (data != null)
            {
                // mRecommendedCrew is filled from the same weekly set, so Update can later mark
                // which recommended pirates are in the crew.
                for (int i = 0; i < data.RecommendedPirates.Length; i++)
                {
                    PirateData pirate = PirateDataManager.Instance.GetData(data.RecommendedPirates[i]);
                    mRecommendedCrew[i] = pirate;
                    if (pirate != null && PrepWeeklyRecommendedPirates[i] != null)
                    {
                        PrepWeeklyRecommendedPirates[i].spriteName = pirate.HudSprite;
                        PrepWeeklyRecommendedPirates[i].gameObject.SetActive(true);
                    }
                }
            }
        }

        // Both headshots are hidden. Flag 0 comes from the player's own rep class, and flag 1 from
        // the opponent's rep points through GetUIFlagSpriteAtRepPoints.
        for (int i = 0; i < 2; ++i)
        {
            if(PrepCrewHeadshots != null && PrepCrewHeadshots[i] != null)
            {
                PrepCrewHeadshots[i].gameObject.SetActive(false);
            }

            if(PrepRepFlag != null && PrepRepFlag[i] != null)
            {
                string textureName;
                if(i == 0)
                {
                    int point = PlayerInfoScript.GetInstance().SaveData.RepPoints;
                    XPLevelData levelData = PvpClassDataManager.Instance.GetLevelData(point, 0);
                    PvpClassData data = PvpClassDataManager.Instance.GetDataByIndex(levelData.mCurrentLevel - 1);
                    textureName = "Icons_Flag/" + data.FlagUISpriteName;
                }
                else
                {
                    textureName = "Icons_Flag/" + PvpClassDataManager.Instance.GetUIFlagSpriteAtRepPoints(match.mPlayerEntry.mRepPoints);
                }
                SQUtils.SetTexture(PrepRepFlag[i].gameObject, textureName);
            }
        }
    }

    /// <summary>
    /// Returns the PVP stage with id 1, which supplies the prep background and wave sprites that
    /// SpawnPrepShips applies.
    /// </summary>
    private QuestData GetLastClickedQuestData()
    {
        QuestData lastClickedPvpQuestData = null;
        if (mSelectedMatch != null && mSelectedMatch.mLastStageId != 0)
            lastClickedPvpQuestData = QuestDataManager.Instance.GetData(mSelectedMatch.mLastStageId);

        int id = 1;
        QuestData pvpQuestData = QuestDataManager.Instance.GetPVPStage(id); 

        return pvpQuestData;
    }

    /// <summary>
    /// Pass 0 builds the player's current ship and pass 1 builds an enemy ship from mSelectedMatch.
    /// Each pass loads the ship's UI prefab, raises its widget depths and binds pirates to its crew
    /// nodes.
    /// </summary>
    private void SpawnPrepShips()
    {
        for(int i = 0; i < 2; ++i)
        {
            // The previous instance is destroyed first, so repeated calls, such as after editing
            // the deck, do not leave stacked ships.
            if (mSpawnedPrepShipPrefab[i] != null)
			{
				Destroy(mSpawnedPrepShipPrefab[i]);
				mSpawnedPrepShipPrefab[i] = null;
			}
			
			Ship ship = PlayerInfoScript.GetInstance().GetCurrentShip();
			
			if (i != 0)
			{
				// A fresh Ship is built from match data on every call. Each of the three pirates
				// gets its data, XP and three gear items with their XP, and is assigned to its
				// match slot.
				Ship enemyShip = new Ship();
				enemyShip.Data = ShipDataManager.Instance.GetData(mSelectedMatch.mShipID);
				
				for (int piratePosition = 0; piratePosition < 3; ++piratePosition)
				{	
					Pirate assignedPirate = new Pirate();
					
					assignedPirate.Data = PirateDataManager.Instance.GetData(mSelectedMatch.mPirates[piratePosition].mID);
					assignedPirate.XP = mSelectedMatch.mPirates[piratePosition].mXP;
					assignedPirate.Weapon = GearDataManager.Instance.GetData(mSelectedMatch.mPirates[piratePosition].mWeaponID);
					assignedPirate.WeaponXP = mSelectedMatch.mPirates[piratePosition].mWeaponXP;
		            assignedPirate.Armor = GearDataManager.Instance.GetData(mSelectedMatch.mPirates[piratePosition].mArmorID);
		            assignedPirate.ArmorXP = mSelectedMatch.mPirates[piratePosition].mArmorXP;
		            assignedPirate.Accessory = GearDataManager.Instance.GetData(mSelectedMatch.mPirates[piratePosition].mAccessoryID);
		            assignedPirate.AccessoryXP = mSelectedMatch.mPirates[piratePosition].mAccessoryXP;
					
					enemyShip.AssignPirate(assignedPirate, mSelectedMatch.mPirates[piratePosition].mSlot);
	            }
				
				ship = enemyShip;
			}

            // The prefab is loaded from the "UI/" folder under the ship data's UIPrefabName.
            GameObject shipPrefab = (GameObject) SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("UI/" + ship.Data.UIPrefabName);
            Transform prepShipNode = i == 0 ? PrepShipNode1 : PrepShipNode2;
            mSpawnedPrepShipPrefab[i] = prepShipNode.InstantiateAsChild(shipPrefab);
            UIWidget[] allWidgets = mSpawnedPrepShipPrefab[i].GetComponentsInChildren<UIWidget>(true);
            foreach(UIWidget w in allWidgets)
            {
                 w.depth += DepthAddForShipPrefab;    
            }
                

            // Only the player pass clears this list, so it holds the player's pirates only.
            if(i == 0) mCurrentShipPirates.Clear();
			int pirateCount = 0;
			// Crew nodes are probed by name starting at 1 until one is missing, while crewSpot
			// stays zero-based to match mSlot. If nodes 1 to 3 exist and node 4 does not, crewSpot
			// runs 0 to 2 and the loop stops at 3.
			for (int crewSpot = 0; ; ++crewSpot)
			{
				var nodeName = "Nodes/Button_Postion_" + (crewSpot + 1).ToString() + "_CrewMate";
				var node = mSpawnedPrepShipPrefab[i].transform.Find(nodeName);
				
				if (node == null)
				{
					break;
				}
				var sprite = node.GetComponentInChildren<UISprite>();
				// An empty slot hides its sprite. An occupied slot shows the pirate's HUD sprite
				// at full colour and alpha.
				var assignedPirate = ship.AssignedPirates.Find(assigned => assigned.mSlot == crewSpot);
                if (assignedPirate != null)
                {
                    sprite.spriteName = assignedPirate.mPirate.Data.HudSprite;
                    sprite.color = Color.white;
                    sprite.alpha = 1;
                    // Only the player's crew nodes get their colliders enabled, so only the
                    // player's crew respond to clicks.
                    if(node.collider != null && i == 0)
                    {
                        node.collider.enabled = true;    
                    }

                    CrewMateOnShipItem crewMate = node.GetComponent<CrewMateOnShipItem>();
                    if (crewMate != null)
                    {
                        crewMate.mPirate = assignedPirate.mPirate;

                        if(i == 0)
                        {
                            PrepPlayerPiratesItems[pirateCount] = crewMate;
                            mCurrentShipPirates.Add(assignedPirate.mPirate);
                        }
                        else
                        {
                            PrepEnemyPiratesItems[pirateCount] = crewMate;
                        }
                        // The item is marked as enemy on pass 1 before Populate runs.
                        crewMate.IsEnemy = (i == 0) ? false : true;
                        crewMate.Populate(false);

                        // flip the screen for the enemy pirates
                        if (i == 1)
                        {
                            // flip the stats
                            Vector3 scale = crewMate.PrepPirateStatsGroup.transform.localScale;
                            scale.x *= -1;
                            crewMate.PrepPirateStatsGroup.transform.localScale = scale;

                            // flip the weapon
                            scale = crewMate.PrepPirateWeaponGroup.transform.localScale;
                            scale.x *= -1;
                            crewMate.PrepPirateWeaponGroup.transform.localScale = scale;
                        }
                    }

                    // Counts only occupied slots, which is why the item arrays are packed rather
                    // than indexed by slot.
                    pirateCount++;
                }
                else
                {
                    sprite.gameObject.SetActive(false);
                }
				
				
			}
            
            foreach (var item in PrepBgWaves)
            {
                item.spriteName = mLastClickedQuestData.PrepBGWave;
            }

            // The old texture is detached and unloaded with Resources.UnloadAsset before the new
            // one is set. This happens only when PrepBG is not empty.
            if (mLastClickedQuestData.PrepBG != string.Empty)
            {
                Texture lastTex = PrepBg.mainTexture;
                if (lastTex != null)
                {
                    PrepBg.mainTexture = null;
                    Resources.UnloadAsset(lastTex);
                }
                SQUtils.SetTexture(PrepBg.gameObject, "UI/" + mLastClickedQuestData.PrepBG);
            }
        
            
        }
        // Called after both ships exist, so the current crew view applies to the new item
        // instances.
        RefreshCrewImages();
    }

    /// <summary>
    /// Maps the counter to panel 0, 1 or 2 and sets the toggle button's text to match: 0, 1, 2, 3
    /// give panels 0, 1, 2, 0. The panel is applied to every prep crew item.
    /// </summary>
    public void RefreshCrewImages()
    {
        int aShownPanel = mShowingCrewWeaponStats % 3;
        string labelName = string.Empty;
        switch(aShownPanel)
        {
            case 0:
                labelName = "View Weapons";
            break;
            case 1:
                labelName = "View Stats";
            break;
            case 2:
                labelName = "View Crew";
            break;
        }

        PrepCrewImagesToggleButtonText.text = labelName;
        
        for (int i = 0; i < 3; ++i)
        {
            if (PrepEnemyPiratesItems[i] != null)
            {
                PrepEnemyPiratesItems[i].ToggleGroupVisibility(aShownPanel, false);
            }
            if (PrepPlayerPiratesItems[i] != null)
            {
                PrepPlayerPiratesItems[i].ToggleGroupVisibility(aShownPanel, false);
            }

        }

        for (int aShipPrefabIndex = 0; aShipPrefabIndex < 2; ++aShipPrefabIndex)
        {
            if (mSpawnedPrepShipPrefab[aShipPrefabIndex] != null)
            {
                // Triggers the first UIPlayTween found in each spawned ship by sending it OnClick.
                UIPlayTween tween = mSpawnedPrepShipPrefab[aShipPrefabIndex].GetComponentInChildren<UIPlayTween>();

                if (tween != null)
                {
                    tween.gameObject.SendMessage("OnClick");
                }
            }
        }
    }

    /// <summary>
    /// Finds currentPirate by reference, then steps by direction with wraparound until it reaches a
    /// pirate that is Unveiled or Recruited. With three pirates, going +1 from index 2 gives (3 +
    /// 3) % 3 = 0, and going -1 from index 0 gives (-1 + 3) % 3 = 2. It returns null if
    /// currentPirate is not in the list.
    /// </summary>
    public Pirate GetAdjacentPirateOnShip(Pirate currentPirate, int direction)
    {
        for (int i = 0; i < mCurrentShipPirates.Count; ++i)
        {
            if (mCurrentShipPirates[i] == currentPirate)
            {
                int offset = direction;

                while (true)
                {
                    int newIndex = i + offset;
                    newIndex = (newIndex + mCurrentShipPirates.Count) % mCurrentShipPirates.Count;

                    if (mCurrentShipPirates[newIndex].Unveiled || mCurrentShipPirates[newIndex].Recruited)
                    {
                        return mCurrentShipPirates[newIndex];
                    }

                    offset += direction;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Moves to the next crew view and reapplies it to every item.
    /// </summary>
    public void ClickCrewImagesToggle()
    {
        mShowingCrewWeaponStats++;
        RefreshCrewImages();
    }

    /// <summary>
    /// Sets the edit deck controller to PvP mode and not bonus mode, then fetches the store list.
    /// The callback opens the deck editor only when that fetch succeeds.
    /// </summary>
    public void OnClickEditDeck()
    {
        LoadIconController.Show();

        Singleton<EditDeckController>.Instance.IsPvp = true;
        Singleton<EditDeckController>.Instance.IsBonus = false;
            
        var storeRequest = new BridaFenInterface.FetchStoreListRequest();
        BridaFenInterface.CallFetchStoreList(EditDeckFetchStoreCallback, storeRequest);
    }

    private void EditDeckFetchStoreCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.FetchStoreListResult result = resultObj as BridaFenInterface.FetchStoreListResult;

        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            // SpawnPrepShips is handed to ShowEditDeck as a callback, so the prep ships can be
            // rebuilt from the edited crew.
            Singleton<EditDeckController>.Instance.ShowEditDeck(SpawnPrepShips, false);
        }
    }

    public void OnClickBattleEnergy()
    {
        ShowBattleEnergyPurchasePrompt();
    }

    /// <summary>
    /// With less than one battle energy, the purchase prompt opens instead of a request being sent.
    /// </summary>
    public void OnClickFight()
    {
        if (PlayerInfoScript.GetInstance().SaveData.BattleEnergy < 1)
        {
            ShowBattleEnergyPurchasePrompt();
            return;
        }
        
        var request = new BridaFenInterface.StageBeginRequest();
        request.mOpponentPlayerID = mSelectedMatch.mPlayerEntry.mPlayerID;

        Ship ship = PlayerInfoScript.GetInstance().GetCurrentShip();
        request.mSelectedShipID = ship.Data.DeNAID;
        // Reads indices 0 to 2 of AssignedPirates, so the current ship must have three assigned
        // pirates.
        for (int i = 0; i < 3; ++i)
        {
            request.mSelectedPirateIDs[i] = ship.AssignedPirates[i].mPirate.Data.CharacterID;
            request.mPirateSlots[i] = ship.AssignedPirates[i].mSlot;
        }

        LoadIconController.Show();
        BridaFenInterface.CallPVPMatchBegin(FightCallback, request);
    }

    /// <summary>
    /// Sets up the battle stage from the server result and stores the quest, the opponent and the
    /// mode flags in StateData before playing the load screen tween.
    /// </summary>
    private void FightCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.StageBeginResult result = resultObj as BridaFenInterface.StageBeginResult;

        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            // Picks a map from 1 to mPvpWorld inclusive. A value of 4 gives Next(1, 5), which
            // returns 1 to 4, and any value of 1 or less uses map 1.
            int randomMapID = result.mPvpWorld;
            if (randomMapID > 1)
                randomMapID = new System.Random().Next(1, randomMapID + 1);
            else
                randomMapID = 1;

            QuestData quest = QuestDataManager.Instance.GetPVPStage(randomMapID); 
            

            for (int i = 0; i < 3; ++i)
            {
                // The ID and slot come from the selected match, while XP and gear come from the
                // server result.
                BridaFenInterface.EnemyPirate enemyPirate = result.mPvpEnemyPirates[i];
                enemyPirate.mID = mSelectedMatch.mPirates[i].mID;
                enemyPirate.mSlot = mSelectedMatch.mPirates[i].mSlot;
                quest.EnemyCrew.AssignCrewByStats(
                    i,
                    enemyPirate.mID,
                    enemyPirate.mXP,
                    enemyPirate.mWeaponID,
                    enemyPirate.mWeaponXP,
                    enemyPirate.mArmorID,
                    enemyPirate.mArmorXP,
                    enemyPirate.mAccessoryID,
                    enemyPirate.mAccessoryXP,
                    enemyPirate.mSlot + 1);
            }

            PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest = quest;

            PlayerInfoScript.GetInstance().StateData.mCurrentPvpOpponent = mSelectedMatch;

            PlayerInfoScript.GetInstance().StateData.mIsInBonusStage = false;
            // The tutorial duel flag follows whether the PvP tutorial is still active.
            PlayerInfoScript.GetInstance().StateData.mIsInTutorialDuel = TutorialController.GetInstance().IsPvpTutorialActive();
            RewardManager.Instance.StorePirateLootDrops(result);
            Singleton<QuestMapController>.Instance.ShowLoadScreenTween.SendClick();
        }
    }

    /// <summary>
    /// At or above the maximum battle energy, a message is shown and the prompt does not open.
    /// </summary>
    public void ClickBattleEnergyRefill()
    {
        if (PlayerInfoScript.GetInstance().SaveData.BattleEnergy >= KeyValuesDataManager.Instance.GetMaxBattleEnergy())
        {
            Singleton<SimplePopupController>.Instance.ShowMessage("Battle Energy", "You are already at maximum Battle Energy.");
            return;
        }

        ShowBattleEnergyPurchasePrompt();
    }

    /// <summary>
    /// Opens the refill prompt showing current energy and the refill cost entry's mCost.
    /// </summary>
    private void ShowBattleEnergyPurchasePrompt()
    {
        BattleEnergyPurchasePromptTween.SendClick();
        BattleEnergyRefillAmountLabel.text = PlayerInfoScript.GetInstance().SaveData.BattleEnergy.ToString();
        BattleEnergyRefillCostLabel.text = BridaFenInterface.GetBattleEnergyRefillCostEntry().mCost.ToString();
    }

    /// <summary>
    /// Shows a purchase confirmation at the refill cost. ConfirmBattleEnergyPurchase runs only if
    /// the player confirms.
    /// </summary>
    public void OnClickPurchaseBattleEnergy()
    {
        Singleton<SimplePopupController>.Instance.ShowPurchasePrompt("refill your Battle Energy", BridaFenInterface.GetBattleEnergyRefillCostEntry().mCost, ConfirmBattleEnergyPurchase);
    }

    private void ConfirmBattleEnergyPurchase()
    {
        LoadIconController.Show();
        var request = new BridaFenInterface.RefillBattleEnergyRequest();
        BridaFenInterface.CallRefillBattleEnergy(PurchaseBattleEnergyCallback, request);
    }

    private void PurchaseBattleEnergyCallback(System.Object obj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.TransactionResult result = obj as BridaFenInterface.TransactionResult;

        // On Success, hides the prompt and sets the energy label at once, because Update refreshes
        // it only while it is active.
        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            BattleEnergyPurchasePromptHideTween.SendClick();
            BattleEnergy.text = PlayerInfoScript.GetInstance().SaveData.BattleEnergy.ToString();
        }
    }

    /// <summary>
    /// Fetches the gacha list first and opens the gacha screen only on a successful result.
    /// </summary>
    public void OnPrepGachaChestClicked ()
    {
        LoadIconController.Show();
        var request = new BridaFenInterface.FetchGachaListRequest();
        BridaFenInterface.CallFetchGachaList(PrepGachaListResultCallback, request);
    }

    private void PrepGachaListResultCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.FetchGachaListResult result = resultObj as BridaFenInterface.FetchGachaListResult;

        if (result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            Singleton<GachaScreenController>.Instance.Show();
        }
    }

    /// <summary>
    /// Leaderboards take two steps: the gift history is fetched first, then, for the LOGIN_FACEBOOK
    /// login type, the friends leaderboard before the panel is shown.
    /// </summary>
    public void OnClickLeaderboards()
    {
        LoadIconController.Show();
        BridaFenInterface.CallGiftHistory(FetchLeaderboardsRewardHistoryCallback);
    }

    private void FetchLeaderboardsRewardHistoryCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.GiftHistoryResult result = resultObj as BridaFenInterface.GiftHistoryResult;

        if (result.mResult != BridaFenInterface.ServerResultCode.Success)
            return;

        // The reward history is stored on LeaderboardsController before either branch shows the
        // panel.
        LeaderboardsController.RewardHistory = result.mEntries;
        
        if (BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK)
        {
            // The load icon is shown again because a second request follows.
            LoadIconController.Show();
            BridaFenInterface.CallFetchLeaderboardFriends(FetchLeaderboardFriendsCallback);
            FriendLeaderboardLoginObject.SetActive(false);
        }
        else
        {
            // Without that login type, the panel opens right away with the friend login prompt
            // visible.
            ShowLeaderboardsTween.SendClick();
            FriendLeaderboardLoginObject.SetActive(true);
        }
    }

    private void FetchLeaderboardFriendsCallback(System.Object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();

        BridaFenInterface.FBFindLeaderboardFriendsResult result = resultObj as BridaFenInterface.FBFindLeaderboardFriendsResult;

        // The panel opens only when the friends fetch succeeds.
        if(result.mResult == BridaFenInterface.ServerResultCode.Success)
        {
            LeaderboardsController.FriendsLeaderboard = result.mLeaderboardList;
            ShowLeaderboardsTween.SendClick();
        }
    }

    /// <summary>
    /// These handlers only report tutorial analytics for each guide step shown.
    /// </summary>
    public void OnShowDuelTutorial2()
    {
        TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.PvpScreenGuide2);
    }

    public void OnShowDuelTutorial3()
    {
        TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.PvpScreenGuide3);
    }

    public void OnShowDuelTutorial4()
    {
        TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.PvpScreenGuide4);
    }



    /// <summary>
    /// Null until ShowOpponentForMatch has run.
    /// </summary>
    public QuestData GetLastClickedQuest()
    {
        return mLastClickedQuestData;
    }
    
    public void OnClickFacebookUpgrade()
    {
        PlayerInfoScript.GetInstance().AcceptUpgradeAccount();
    }

    private void OnDestroy()
    {
        // The static instance is cleared only if it still points at this object.
        if (Singleton<DuelScreenController>.m_Instance == this)
        {
            Singleton<DuelScreenController>.m_Instance = null;
        }
    }

    // return the base pirate from the given crew
    private PirateData GetBasePirate(Ship.AssignedPirate aPirate)
    {
        // Returns null for a null assigned pirate or pirate. When UpgradesToID is null, or does
        // not contain the pirate's own KFFID, it looks for the pirate that upgrades into this one;
        // otherwise it returns the pirate's own data.
        Pirate pirate = aPirate != null ? aPirate.mPirate : null;

        if (pirate != null)
        {
            PirateData retPirate = null;
            string upgradeTo = pirate.Data.UpgradesToID;
            string KFFID = pirate.Data.KFFID;
            // if this pirate has been upgraded from wherever then we need to iterate through
            // to find the base pirate
            if ((upgradeTo == null || (KFFID != null && !upgradeTo.Contains(KFFID))))
            {
                retPirate = GetNonUpgradedPirate(pirate);
            }
            else
            {
                retPirate = pirate.Data;
            }

            return retPirate;
        }
        return null;
    }

    // given the current crew return the multiplier based on the current weekly leaderboard pirates
    public double GetPvpRepRecommendedMultiplier(List<Ship.AssignedPirate> crew)
    {
        // Counts every crew member whose base pirate's KFFID matches a recommended ID. An ID
        // listed twice counts twice, and no weekly data gives a count of 0. If two of three crew
        // members match, the boost comes from GetRecommendedCharRepBoost(2).
        int currTime = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
        WeeklyLeaderboardRewardData weeklyLeaderboard = WeeklyLeaderboardRewardDataManager.Instance.GetCurrentRewardSet(currTime);
        int numRecommended = 0;

        if (weeklyLeaderboard != null)
        {
            foreach(Ship.AssignedPirate aPirate in crew)
            {
                PirateData pirate = GetBasePirate(aPirate);
                
                foreach(string aid in weeklyLeaderboard.RecommendedPirates)
                {
                    if(aid == pirate.KFFID)
                    {
                        numRecommended++;
                    }
                }
            }
        }
        return KeyValuesDataManager.Instance.GetRecommendedCharRepBoost(numRecommended);
    }

    // given the currently leveled up pirate return the base pirate
    private PirateData GetNonUpgradedPirate(Pirate pirate)
    {
        // Returns the first database pirate whose UpgradesToID equals this pirate's KFFID, or the
        // pirate's own data if none matches. It steps back only once: with A upgrading to B and B
        // to C, a pirate C yields B.
        PirateData retPirate = pirate.Data;
        List<PirateData> database = PirateDataManager.Instance.GetDatabase();
        foreach(PirateData aPirate in database)
        {
            if(pirate.Data.KFFID == aPirate.UpgradesToID)
            {
                retPirate = aPirate;
                break;
            }
        }
        return retPirate;
    }
}
