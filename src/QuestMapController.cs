/*
 * Drives the quest world map screen and its pre-battle preparation popup. Update waits until quest
 * and player data are loaded, then builds one list of QuestMapNode per entry in MapNodeGroups and
 * picks which world to show. After that it refreshes the HUD labels, locks, badges, bonus-stage
 * marker and queued friend portraits on every frame. Pressing a story node or bonus node fills the
 * preparation popup from QuestData and from the player's own ship or a borrowed one. The play
 * button sends a stage-begin request; its callback stores the active quest in
 * PlayerInfoScript.StateData and fires the load-screen tween, and LoadScreenTweenFinished then
 * loads that quest's battle scene. Map textures for the shown world and its neighbours are cached
 * in WorldMapLists, so LoadCurrentMap can only show a world that PreLoadNeigborMaps has already
 * loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestMapController : Singleton<QuestMapController>
{
	/// <summary>
	/// One transform per world, indexed by zero-based world index. InitNodes builds MapNodes in the
	/// same order, and UpdateArrows treats the last entry as the final world.
	/// </summary>
	public List<UnityEngine.Transform> MapNodeGroups = new List<UnityEngine.Transform>();
	public UnityEngine.Transform NodePrefab;
	public UIPlayTween ShowLoadScreenTween;
	public UnityEngine.Transform HideMainMenuTween;
	public UnityEngine.Transform PreparationShowTween;
	public UnityEngine.Transform ShowMapTween;
	public UnityEngine.Transform NextWorldTween;
	public UnityEngine.Transform UnlockWorldTween;
	public UnityEngine.Transform ResetWorldLockTween;
	public UnityEngine.Transform PrepIconSwapTween;
	public UIPlayTween HideHudTween;
	public UIPlayTween HideArrowsTween;
	public UITexture CurrentMap;
	public UITexture LeavingMap;
	public UnityEngine.Transform CurrentLockOverlay;
	public UnityEngine.Transform LeavingLockOverlay;
	public UnityEngine.Transform BaseNodeParent;
	public UISprite MapLeftArrow;
	public UISprite MapRightArrow;
	public UILabel MapTitle;
	public UILabel MapWorldNumber;
	public UILabel PlayerLevel;
	public UISprite PlayerXPBar;
	public UILabel PlayerStandardCoins;
	public UILabel PlayerPremiumCoins;
	public UILabel PlayerStandardKeys;
	public UILabel PlayerBattleEnergy;
	public UILabel PlayerName;
	public GameObject DuelLock;
	public BoxCollider DuelLockCollider;
	public GameObject FriendsLock;
	public BoxCollider FriendsLockCollider;
	public UILabel PrepHeader;
	public UILabel PrepObjective;
	/// <summary>
	/// Story quest whose preparation popup is open. OnPlayClicked, StageBeginCallback, HasRequired
	/// and the non-bonus path of PopulatePreparationPopup dereference it, so it must be set before
	/// any of them runs.
	/// </summary>
	private QuestData mLastClickedNodeData;
	public UnityEngine.Transform PrepShipSpawnNode;
	public UILabel PrepRequiredLabel;
	public UISprite[] PrepSkulls = new UISprite[3];
	public UISprite[] PrepChests = new UISprite[3];
	public UITexture[] PrepChestsTex = new UITexture[3];
	public UISprite[] IconChecks = new UISprite[3];
	public UILabel[] RewardCounts = new UILabel[3];
	public UILabel PrepCrewImagesToggleButtonText;
	public UITexture PrepBg;
	public UISprite PrepBgWavePlayer;
	public UISprite PrepBgWaveEnemy;
	public UITexture PrepEnemyTerrain;
	public GameObject PrepButtonPlay;
	public GameObject PrepButtonRequired;
	public string LockedNodeTexture;
	public GameObject InfoStack;
	public GameObject ChestStack;
	public GameObject CrewStack;
	public GameObject FriendStack;
	public GameObject StoreStack;
	public GameObject DuelStack;
	public GameObject earnedStarFxPrefab;

	/// <summary>
	/// Quest loaded for the bonus stage being prepared. It replaces mLastClickedNodeData wherever
	/// mIsBonusPrep is true.
	/// </summary>
	private QuestData mCurrentBonusQuest;
	/// <summary>
	/// Set once the path animations finish with an unlock pending. OnArriveAtWorld then marks world
	/// mWorldOnScreen + 1 unlocked, saves, and clears the flag.
	/// </summary>
	private bool mUnlockWorldOnArrival = false;
	/// <summary>
	/// -1 means no unlock is pending. Otherwise it holds the zero-based index of a world whose
	/// first quest is already unlocked while the world itself is still locked. PopulateNodePosition
	/// sets it during InitNodes.
	/// </summary>
	private int mShowWorldUnlockAnim = -1;
	/// <summary>
	/// Zero-based index of the world currently shown. -1 tells Update to choose a world and call
	/// LoadCurrentMap on the next frame.
	/// </summary>
	private int mWorldOnScreen = -1;
	/// <summary>
	/// These three flags gate Update in stages: nodes built, map arrival reported through
	/// OnArrivedAtMap, and one-time arrival work done. ResetMap clears all three so the sequence
	/// runs again.
	/// </summary>
	private bool mMapInitialized = false;
	private bool mMapActive = false;
	private bool mMapFinalized = false;
	/// <summary>
	/// Map textures keyed "Map1" to "Map8". LoadCurrentMap indexes this dictionary with the world's
	/// MapTexture, so that name must match one of these keys and must already be loaded.
	/// </summary>
	private Dictionary<string, Texture> WorldMapLists = new Dictionary<string, Texture>();
	private GameObject mSpawnedPrepShipPrefab;
	/// <summary>
	/// Node whose friend portrait is being downloaded. While it is set, CheckForFriendMapIcons
	/// starts no other download, so at most one runs at a time.
	/// </summary>
	private QuestMapNode mDownloadingFriendIconForNode = null;
	private bool mFriendsListRefreshed = false;
	private bool mShowingCrewWeapons = false;
	/// <summary>
	/// Counts presses of the crew view toggle. RefreshCrewImages uses the value modulo 3 to pick
	/// which of the three crew views to show.
	/// </summary>
	public int mShowingCrewWeaponStats = 0;
	private bool mShowingCrewWeaponsInEdit = false;
	/// <summary>
	/// Built by InitNodes, with the same indexing as MapNodeGroups. It stays null until Update has
	/// initialised the map, and several methods index it with mWorldOnScreen.
	/// </summary>
	public List<QuestMapNode>[] MapNodes;
	public float MapNodeUnlockTweenDelay = 0.2f;
    public List<GameObject> earnedStarFXObjs = new List<GameObject>(3);
	
	private List<Pirate> RequiredPirates = new List<Pirate>();
	private List<Pirate> RecommentedPirates = new List<Pirate>();
	
	// Bonus Stage Preparation Screen
	public GameObject PrepBonusRewardPanel;
	public UISprite PrepBonusRewardIcon;
	public UITexture PrepBonusRewardTex;
	public UILabel PrepBonusRewardVal;

	public GameObject PrepStoryRewardPanel;
	public GameObject[] PrepScreenBonusCrates;
	
	/// <summary>
	/// True while the preparation popup is showing a bonus stage. PopulatePreparationPopup,
	/// HasRequired, RefreshCrewImages and OnClickEditDeck all branch on it.
	/// </summary>
	private bool mIsBonusPrep = false;
    /// <summary>
    /// While false, Update clears the bonus markers and looks again for a bonus node on each frame.
    /// Once set, it stays true until BonusStageTimeRemaining reaches zero.
    /// </summary>
    private bool mShowingBonusStage = false;
	private BridaFenInterface.PlayerToPlayerPayload mBonusPayload = null;


	public GameObject PrePrepBonusRewardPanel;
	public UISprite PrePrepBonusRewardIcon;
	public UITexture PrePrepBonusRewardTex;
	public UILabel PrePrepBonusRewardVal;
	public GameObject[] PrePrepScreenBonusCrates;
	public UILabel PrePrepHeader;
	public UITexture PrePrepBg;
	public UISprite PrePrepBgWavePlayer;
	public UISprite PrePrepBgWaveEnemy;
	public UITexture PrePrepEnemyTerrain;
	public GameObject BonusPrePreparationShowTween;
	public GameObject BonusPrePreparationHideTween;
	public UnityEngine.Transform PrePrepShipSpawnNode;
	public UILabel PrePrepResultDesc;
	/// <summary>
	/// An empty value means Player A's own bonus run, with crates spawned locally. The fixed string
	/// set in OnBonusNodePressed is tested for separately in PopulatePreparationPopup and
	/// BonusStageBeginCallback.
	/// </summary>
	private string mBonusInstanceID = string.Empty;
	public GameObject PrepEditDeckButton;
	public GameObject PrepToggleViewButton;

    // Player Stuff
    public List<Pirate> currentShipPirates = new List<Pirate>();
	public List<Pirate> mRequiredPirates = new List<Pirate>();
	/// <summary>
	/// Filled by PopulatePreparationPopup. A non-empty list swaps the play button for the required
	/// button, and OnRequiredButtonClicked lists its entries.
	/// </summary>
	private List<PirateData> MissingPirates = new List<PirateData>();
	/// <summary>
	/// Each of these arrays has three slots. PopulatePreparationPopup fills PrepPlayerPiratesItems
	/// in order of occupied ship slots, so any slot past the crew count keeps whatever it held
	/// before.
	/// </summary>
	public CrewMateOnShipItem[] PrepPlayerPiratesItems = new CrewMateOnShipItem[3];
	public CrewMateOnShipItem[] PrepEnemyPiratesItems = new CrewMateOnShipItem[3];
	public CrewMateOnShipItem[] PrepRequiredPiratesItems = new CrewMateOnShipItem[3];
	public CrewMateOnShipItem[] PrePrepPlayerPiratesItems = new CrewMateOnShipItem[3];
	/// <summary>
	/// Set in Start when user data is fetched again after a battle. Update does nothing with return
	/// state, and does not refresh the friends list, until BridaFenManager reports that the data
	/// has loaded.
	/// </summary>
	private bool mLocked = false;
	/// <summary>
	/// Name inserted into the bonus pre-prep text and the crew-choice popup. Only
	/// OnBonusLoadPlayerB sets it.
	/// </summary>
	private string mNamePlayerA = string.Empty;

	private void Start()
	{
		// On return from a battle the map tween is replayed first, so the edit-deck or duel
		// screens that follow open on top of the map.
		if (SceneFlowManager.Instance.PreviousScene == SceneFlowManager.Scene.Battle)
		{
			ShowMapTween.SendMessage("OnClick");
			
			bool returnToEditDeck = PlayerInfoScript.GetInstance ().StateData.mReturningToEditDeck;
			
			if (returnToEditDeck)
			{
			}
			else if (PlayerInfoScript.GetInstance().StateData.mReturningFromPvpBattle)
			{

			}

			
			// Once the PvP tutorial is finished, the full user data is fetched again and the
			// edit-deck and PvP return handling moves to Update, which runs it after the fetch
			// finishes. Before that point, only the edit-deck return is handled here.
			if (TutorialController.GetInstance().GetPvpTutorialState() == PvpTutorialState.TutorialFinished)
			{
				PlayerInfoScript.GetInstance().StateData.mReturningFromBonusStage = false;

				BridaFenInterface.FetchFullUserDataAgain();
				mLocked = true;
			}
			else if (returnToEditDeck)
			{
				// The flag is cleared before the screens are reopened, so a later scene load does
				// not reopen them a second time.
				PlayerInfoScript.GetInstance().StateData.mReturningToEditDeck = false;
                Singleton<CrewDetailsController>.Instance.IsPvp = false;

				HideArrowsTween.SendClick();
	            PreparationShowTween.SendMessage("OnClick");
				mLastClickedNodeData = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;	
				PopulatePreparationPopup(mLastClickedNodeData);
				
				OnClickEditDeck();
			}
		}
		
		// Every node group is parked off-screen before the first world is picked.
		ClearMap();
		int viewingWorldIndex = PlayerInfoScript.GetInstance().SaveData.ViewingWorldIndex;
	}

	/// <summary>
	/// Keeps cached only the textures for the world at currentWorldIdx and its two neighbours, and
	/// drops the rest. For example, index 3 keeps or loads Map3, Map4 and Map5 and removes Map1,
	/// Map2 and Map6 to Map8. The loop stops at eight worlds.
	/// </summary>
	private void PreLoadNeigborMaps(int currentWorldIdx)
	{
		for(int i=0; i<8; i++)
		{
			if(i<=currentWorldIdx+1 && i>=currentWorldIdx-1)
			{
				// The delegate is called right away within the same iteration, so the i it
				// captures still holds that iteration's value.
				System.Action<string> loadMapDel = delegate(string value) {
					if(WorldMapLists.ContainsKey("Map"+(i+1))==false)
					{
						WorldMapLists.Add("Map"+(i+1), (Texture)SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("UI/Map"+(i+1)));
					}
				};
				loadMapDel(null);
			}
			else
			{
				// Dictionary.Remove on a key that is absent just returns false, so calling this
				// repeatedly is harmless.
				WorldMapLists.Remove("Map"+(i+1));
			}
		}
	}
	
	public void UnloadResourceAfterTween()
	{
		Resources.UnloadUnusedAssets();
	}


    /// <summary>
    /// Puts the controller back into its pre-initialisation state so Update rebuilds the nodes and
    /// picks a world again. The node instances under each position are destroyed here, and
    /// PopulateNodePosition creates new ones.
    /// </summary>
    public void ResetMap()
    {       
        mLastClickedNodeData = null;
        mShowWorldUnlockAnim = -1;
        mUnlockWorldOnArrival = false;
        mWorldOnScreen = -1;
        mMapInitialized = false;
        mMapActive = false;
        mMapFinalized = false;
        mFriendsListRefreshed = false;

        // reset map nodes
        APMapPath.Instance.Reset();

        // cleanup materials
        for (int ii = 0; ii < MapNodeGroups.Count; ++ii)
        {
            // Each child of a group is a QuestMapNodePosition, and its children are the node
            // instances created from NodePrefab.
            for (int ij = 0; ij < MapNodeGroups[ii].childCount; ++ij)
            {
                MapNodeGroups[ii].GetChild(ij).DestroyAllChildren();
            }
        }
    }


	/// <summary>
	/// Runs as a staged state machine. It handles the deferred post-battle work, initialises once
	/// the data is ready, refreshes the HUD, then picks the world to show. After OnArrivedAtMap it
	/// finalises arrival once, runs the world-unlock move after the path animations, and finally
	/// checks tutorials, friends and bonus state.
	/// </summary>
	private void Update()
	{
		// This runs once, on the first frame after the data fetch started in Start has completed.
		if (mLocked && BridaFenManager.GetInstance().CheckUserDataLoadStatus())
		{
			mLocked = false;

			bool returnFromPvp = PlayerInfoScript.GetInstance().StateData.mReturningFromPvpBattle;
			bool returnToEditDeck = PlayerInfoScript.GetInstance().StateData.mReturningToEditDeck;


			// The user data is applied before StateData is used below.
			BridaFenInterface.UpdateInitialUserData();
			
			if (returnToEditDeck)
			{
				PlayerInfoScript.GetInstance().StateData.mReturningToEditDeck = false;
                Singleton<CrewDetailsController>.Instance.IsPvp = false;

				HideArrowsTween.SendClick();
				PreparationShowTween.SendMessage("OnClick");
				mLastClickedNodeData = PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest;	
				PopulatePreparationPopup(mLastClickedNodeData);
				
				OnClickEditDeck();
			}

			// A tutorial duel leads to the friends screen on its invite-rewards tab. Any other PvP
			// return fetches the player's ranking, and DuelGetMyRankingCallback then reopens the
			// duel screen.
			if (returnFromPvp)
			{
				PlayerInfoScript.GetInstance().StateData.mReturningFromPvpBattle = false;
            
            	if (PlayerInfoScript.GetInstance().StateData.mIsInTutorialDuel)
            	{
                	PlayerInfoScript.GetInstance().StateData.mIsInTutorialDuel = false;

					HideArrowsTween.SendClick();
					Singleton<FriendListController>.Instance.JumpToInviteRewardsTab();
					OnFriendsButtonClicked();
            	}
	            else
	            {
					LoadIconController.Show();
	            	BridaFenInterface.CallGetMyRanking(DuelGetMyRankingCallback);
	            }			
			}
		}

		PlayerData data = PlayerInfoScript.GetInstance().SaveData;
		
		// InitNodes must run before the world-selection block further down, because
		// PopulateNodePosition sets mShowWorldUnlockAnim, which that block reads. APMapPath.Init
		// runs only after the nodes exist.
		if (!mMapInitialized && QuestDataManager.Instance.IsLoaded && PlayerInfoScript.GetInstance().isInitialized)
		{
			InitNodes();
			mMapInitialized = true;
			APMapPath.Instance.Init();
			PlayerInfoScript.GetInstance().CheckUnreadNews();
		}
		
		// Everything below needs MapNodes and loaded quest data.
		if (!mMapInitialized || !QuestDataManager.Instance.IsLoaded)
		{
			return;	
		}
		
		// UserXPTable converts total XP into a level and a fraction through that level, and the
		// fraction is used directly as the bar fill.
		XPLevelData levelData = UserXPTable.Instance.GetLevelData(data.XP, 0);
		PlayerLevel.text = (levelData.mCurrentLevel).ToString();
		PlayerXPBar.fillAmount = levelData.mPercentThroughCurrentLevel;
		
		PlayerStandardCoins.text = data.Coins.ToString();
		PlayerPremiumCoins.text = data.PremiumCoins.ToString();
		PlayerStandardKeys.text = data.StandardKeys.ToString();
		PlayerName.text = data.PlayerName;
		if (PlayerBattleEnergy.gameObject.activeInHierarchy)
		{
			PlayerBattleEnergy.text = PlayerInfoScript.GetInstance().SaveData.BattleEnergy.ToString();
		}

		// The duel button stays locked and its collider disabled until the PvP tutorial has at
		// least started. The friends button below stays locked until that tutorial is finished.
		if (TutorialController.GetInstance().GetPvpTutorialState() == PvpTutorialState.NotStarted)
		{
			DuelLock.SetActive(true);
			DuelLockCollider.enabled = false;
		}
		else
		{
			DuelLock.SetActive(false);
			DuelLockCollider.enabled = true;
		}
		
		if (TutorialController.GetInstance().GetPvpTutorialState() != PvpTutorialState.TutorialFinished)
		{
			FriendsLock.SetActive(true);
			FriendsLockCollider.enabled = false;
		}
		else
		{
			FriendsLock.SetActive(false);
			FriendsLockCollider.enabled = true;
		}
		
		UpdateMenuBarStackCounts();
		
		// This runs only on the first frame after initialisation or a reset, and chooses which
		// world to show.
		if (mWorldOnScreen == -1)
		{
			// A pending unlock opens the world before the locked one, so the move forward can be
			// played. For example, if world 3 is locked while its quest is unlocked,
			// mShowWorldUnlockAnim is 2 and the viewing index becomes 1, which is world 2.
			if (mShowWorldUnlockAnim != -1)
			{
				// show the world you are going to unlock
				data.ViewingWorldIndex = mShowWorldUnlockAnim - 1;
			}
			else
			{
				// Steps the saved viewing index back while its world is locked, but never below 0.
				// For example, index 4 with worlds 5 and 4 locked and world 3 unlocked ends at 2.
				// IsWorldUnlocked takes a one-based world number.
				while (data.ViewingWorldIndex > 0 && !PlayerInfoScript.GetInstance().IsWorldUnlocked(data.ViewingWorldIndex + 1))
				{
					// go back until we find an unlocked world
					data.ViewingWorldIndex -= 1;
				} 
			}
			// The textures must be cached before LoadCurrentMap, because it reads WorldMapLists
			// without checking the key.
			PreLoadNeigborMaps(data.ViewingWorldIndex);
			mWorldOnScreen = data.ViewingWorldIndex;
			
			LoadCurrentMap(-1);
			UpdateArrows();
		}

        // While no bonus node is showing, markers are cleared and a random unlocked node on the
        // shown world is tried on each frame. The search stops as soon as one is marked.
        if (!mShowingBonusStage)
        {
            ClearBonusStage();
            if (mWorldOnScreen >= 0 && mWorldOnScreen < MapNodes.Length)
            {
                mShowingBonusStage = CheckBonusStageAvailablity();
            }
        }
        else
        {
            mShowingBonusStage = PlayerInfoScript.GetInstance().StateData.BonusStageTimeRemaining > 0;
        }

		// mMapActive is set only by OnArrivedAtMap, so nothing below runs before the map has
		// arrived.
		if (!mMapActive)
		{
			return;	
		}
	
		// One-time arrival work. When an unlock is pending, OnArriveAtWorld waits until the move
		// to the next world is done.
		if (!mMapFinalized)
		{
			if (mShowWorldUnlockAnim == -1)
			{
				OnArriveAtWorld();	
			}
			
			if (APMapPath.Instance.IsInProgress())
			{
				APMapPath.Instance.BeginAnims();	
			}
			
			mMapFinalized = true;
		}
		
		// Path animations block everything below. When they finish and an unlock is pending, the
		// map moves to the next world and the unlock is flagged for OnArriveAtWorld.
		if (APMapPath.Instance.IsInProgress())
		{
			return;
		}
		else if (mShowWorldUnlockAnim != -1)
		{
			mShowWorldUnlockAnim = -1;
			mUnlockWorldOnArrival = true;
			NextWorldTween.SendMessage("OnClick");
			OnClickNextWorld();
		}

		// Tutorials advance once the top completed quest index reaches 9 for the blacksmith and 11
		// for PvP, each only from its not-started state.
		if(TutorialController.GetInstance().GetBlacksmithTutorialState() == BlacksmithTutorialState.NotStarted
			&& data.TopCompletedQuestIndex >= 9
			)
		{
			TutorialController.GetInstance().AdvanceBlacksmithState();
		}

		if (TutorialController.GetInstance().GetPvpTutorialState() == PvpTutorialState.NotStarted
			&& data.TopCompletedQuestIndex >= 11
			)
		{
			TutorialController.GetInstance().AdvancePvpState();
		}

		// The friends list is fetched at most once per map session, and only after a Facebook
		// login, with no loading icon showing and no user-data fetch pending.
		if (!mFriendsListRefreshed && !LoadIconController.IsShowing() &&
		    BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK && mLocked == false)
		{
			mFriendsListRefreshed = true;
			LoadIconController.Show();

			BridaFenInterface.FetchFriendsListRequest request = new BridaFenInterface.FetchFriendsListRequest();
			BridaFenInterface.CallFetchFriendsList(FetchFriendsListCallback, request);
		}
		
		CheckForFriendMapIcons();

		// The enemy crew row is hidden on every frame during bonus prep, which overrides anything
		// that turned it back on.
		if (mIsBonusPrep)
		{
			foreach (CrewMateOnShipItem item in PrepEnemyPiratesItems)
			{
				item.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Stores the friends list and queues portraits for the shown world. On failure the list is
	/// left as it was, but the loading icon and the update gate are still released.
	/// </summary>
	private void FetchFriendsListCallback(System.Object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.FetchFriendsListResult result = resultObj as BridaFenInterface.FetchFriendsListResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		BridaFenInterface.mFriendsList = result.mEntries;
		SetFriendIconsToFetch();
	}

	/// <summary>
	/// Builds one node list per world from the QuestMapNodePosition children of each group. A
	/// position whose NodeID has no quest data is skipped. Each group is then deactivated until
	/// LoadCurrentMap shows it.
	/// </summary>
	public void InitNodes()
	{
		MapNodes = new List<QuestMapNode>[MapNodeGroups.Count];
		for (int ug = 0; ug < MapNodeGroups.Count; ++ug)
		{
			MapNodes[ug] = new List<QuestMapNode>();
			
			for (int uj = 0; uj < MapNodeGroups[ug].childCount; ++uj)
			{
				Transform child = MapNodeGroups[ug].GetChild(uj);
				QuestMapNodePosition questMapPos = child.GetComponent<QuestMapNodePosition>();
				if (questMapPos != null)
				{
					QuestMapNode node = PopulateNodePosition(questMapPos);
					if (node != null)
					{
						MapNodes[ug].Add(node);
					}
				}
			}
			
			MapNodeGroups[ug].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Replaces any node instance under the position with a fresh copy of NodePrefab bound to its
	/// quest. It then sets visibility and skull count from the player's progress. Returns null, and
	/// leaves the position untouched, when the quest ID is unknown.
	/// </summary>
	public QuestMapNode PopulateNodePosition(QuestMapNodePosition nodePos)
	{
		QuestData data = QuestDataManager.Instance.GetData(nodePos.NodeID.ToString());
		
		if (data == null)
		{
			return null;	
		}
		
		bool worldIsUnlocked = PlayerInfoScript.GetInstance().IsWorldUnlocked(data.World);
		// Destroy is deferred until the end of the frame, so the old instance is unparented first
		// and does not sit next to the new child under the same position.
		if (nodePos.transform.childCount > 0)
		{
			Transform prefabInstance = nodePos.transform.GetChild(0);
			prefabInstance.parent = null;
			UnityEngine.Object.Destroy(prefabInstance.gameObject);
		}
		Transform nodeInstance = nodePos.transform.InstantiateAsChild(NodePrefab);
		QuestMapNode node = nodeInstance.GetComponent<QuestMapNode>();
		node.SetQuestData(data);
		
		PlayerInfoScript playerInfo = PlayerInfoScript.GetInstance();
		
		// True for the node right after a quest that was just cleared for the first time. For
		// example, after playing quest 4 with 0 stars before and 2 now, where
		// TopCompletedQuestIndex is 4, node 5 starts hidden so the path animation can reveal it.
		bool needToWaitForStarTweens = playerInfo.StateData.mCurrentActiveQuest != null &&
			playerInfo.SaveData.TopCompletedQuestIndex == data.QuestIndex - 1 &&
			playerInfo.SaveData.TopCompletedQuestIndex == playerInfo.StateData.mCurrentActiveQuest.QuestIndex &&
			playerInfo.StateData.prevStarCount == 0 &&
			playerInfo.GetQuestStars(data.QuestIndex - 1) > 0 &&
			worldIsUnlocked;
		
		if (playerInfo.IsQuestUnlocked(data))
		{
			if (needToWaitForStarTweens)
			{
				node.Hide();
			}
			else
			{
				node.Show();
			}
			
			// An unlocked quest in a locked world marks that world for the unlock animation,
			// stored as a zero-based index.
			if (!worldIsUnlocked)
			{
				mShowWorldUnlockAnim = data.World - 1;
			}
		}
		else
		{
			node.Hide();
		}
		
		// Enables one skull per star earned. For example, 2 stars lights the first two of three
		// skull sprites.
		int starCount = playerInfo.GetQuestStars(data.QuestIndex);
		for (int ff = 0; ff < node.SkullSprites.Length; ++ff)
		{
			if (starCount > ff)
			{
				node.SkullSprites[ff].enabled = true;
			}
			else
			{
				node.SkullSprites[ff].enabled = false;
			}
		}
		
		return node;
	}
	
	/// <summary>
	/// Ignores locked quests. Otherwise it stores the quest, leaves bonus mode, opens the
	/// preparation popup and fills it.
	/// </summary>
	public void OnNodePressed(QuestMapNode node)
	{
		QuestData data = node.GetQuestData();
		
		if (!PlayerInfoScript.GetInstance().IsQuestUnlocked(data))
		{
			return;	
		}

        Singleton<CrewDetailsController>.Instance.IsPvp = false;

		mLastClickedNodeData = data;
        mIsBonusPrep = false;
		PreparationShowTween.SendMessage("OnClick");
		
		PopulatePreparationPopup(data);
	}

	public void OnBonusNodePressed()
	{
        OnBonusNodePressed(null, string.Empty);
	}

    /// <summary>
    /// Without a payload, the stage comes from StateData.mBonusStageInfo. When that is missing or
    /// its ID is 0 or less, stage 5001 and the fixed instance-ID string are used. With a payload,
    /// the payload's stage ID and the caller's instance ID are used.
    /// </summary>
    public void OnBonusNodePressed(BridaFenInterface.PlayerToPlayerPayload payload, string instanceID)
    {
        int bonusStageIDToUse;

        if (payload == null)
        {
            if (PlayerInfoScript.GetInstance().StateData == null ||
                PlayerInfoScript.GetInstance().StateData.mBonusStageInfo == null)
            {
                bonusStageIDToUse = 0;
            }
            else
            {
                bonusStageIDToUse = PlayerInfoScript.GetInstance().StateData.mBonusStageInfo.mStageID;
            }

            if (bonusStageIDToUse <= 0)
            {
                bonusStageIDToUse = 5001; // Just a dummy Bonus Stage ID from the csv
                instanceID = "ThisIsDummyBonusStageInstanceId"; // Magic String Flag
            }
        }
        else
        {
            bonusStageIDToUse = payload.bonusStageID;
        }

		mBonusPayload = payload;

       	mIsBonusPrep = true;
		mCurrentBonusQuest = QuestDataManager.Instance.GetData(bonusStageIDToUse);
		Singleton<CrewDetailsController>.Instance.IsPvp = false;
        mBonusInstanceID = instanceID;
		PreparationShowTween.SendMessage("OnClick");
		
		PopulatePreparationPopup(mCurrentBonusQuest, true, payload, false);
	}

	/// <summary>
	/// Opens the pre-prep screen that shows Player A's ship for a shared bonus stage. A null
	/// payload does nothing.
	/// </summary>
	public void OnBonusLoadPlayerB(BridaFenInterface.PlayerToPlayerPayload payload, string instanceID, string name)
	{
		if (payload == null)
		{
			return;
		}
		int bonusStageIDToUse = payload.bonusStageID;
		mNamePlayerA = name;
		mBonusPayload = payload;

		mIsBonusPrep = true;
		mCurrentBonusQuest = QuestDataManager.Instance.GetData(bonusStageIDToUse);
		Singleton<CrewDetailsController>.Instance.IsPvp = false;
		mBonusInstanceID = instanceID;
		BonusPrePreparationShowTween.SendMessage("OnClick");
		
		PopulateBonusPrePrepPopup(mCurrentBonusQuest, payload);
	}
	
	/// <summary>
	/// Sends the stage-begin request for the story quest, with the current ship and up to three
	/// assigned pirates. Slots past the crew count get pirate ID 0 and keep their default slot
	/// value.
	/// </summary>
	public void OnPlayClicked()
	{
		BridaFenManager.GetInstance().CancelFetchImages();

		BridaFenInterface.StageBeginRequest request = new BridaFenInterface.StageBeginRequest();
		request.mQuestID = mLastClickedNodeData.DeNAID;
		
		Ship selectedShip = PlayerInfoScript.GetInstance().GetCurrentShip();
		request.mSelectedShipID = selectedShip.Data.DeNAID;
		for (int uj = 0; uj < 3; ++uj)
		{
			if (uj < selectedShip.AssignedPirates.Count)
			{
				request.mSelectedPirateIDs[uj] = selectedShip.AssignedPirates[uj].mPirate.Data.CharacterID;
				request.mPirateSlots[uj] = selectedShip.AssignedPirates[uj].mSlot;
			}
			else
			{
				request.mSelectedPirateIDs[uj] = 0;
			}
		}
		
		LoadIconController.Show();
		BridaFenInterface.CallStageBegin(StageBeginCallback, request);
	}
	
	/// <summary>
	/// On success, stores the loot drops, saves, and records the active quest together with its
	/// star count and top completed index from before the battle. PopulateNodePosition reads these
	/// values after the return to decide which node to hide. On failure it only releases the
	/// loading icon.
	/// </summary>
	private void StageBeginCallback(System.Object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.StageBeginResult result = resultObj as BridaFenInterface.StageBeginResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		RewardManager.Instance.StorePirateLootDrops(result);

		PlayerInfoScript.GetInstance().Save(null);
        PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest = mLastClickedNodeData;
        PlayerInfoScript.GetInstance().StateData.mCurrentPvpOpponent = null;
        PlayerInfoScript.GetInstance().StateData.mIsInBonusStage = false;

		int starCount = PlayerInfoScript.GetInstance().GetQuestStars(mLastClickedNodeData.QuestIndex);
		PlayerInfoScript.GetInstance().StateData.prevStarCount = starCount;
		PlayerInfoScript.GetInstance().StateData.prevTopCompletedQuestIndex = PlayerInfoScript.GetInstance().SaveData.TopCompletedQuestIndex;
	
		// Tutorial analytics are reported only for the first attempt, with 0 stars, of the quests
		// whose ID field is 6 to 12.
		if (starCount == 0)
		{
			if (mLastClickedNodeData.DeNAID == 6)
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest6Start);
			}
			else if (mLastClickedNodeData.DeNAID == 7)
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest7Start);
			}
			else if (mLastClickedNodeData.DeNAID == 8)
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest8Start);
			}
			else if (mLastClickedNodeData.DeNAID == 9)
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest9Start);
			}
			else if (mLastClickedNodeData.DeNAID == 10)
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest10Start);
			}
			else if (mLastClickedNodeData.DeNAID == 11)
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest11Start);
			}
			else if (mLastClickedNodeData.DeNAID == 12)
			{
				TutorialController.GetInstance().ReportAnalytics(MiscTutorialState.Quest12Start);
			}
		}
		
		ShowLoadScreenTween.SendClick();
	}
	
	/// <summary>
	/// Same request building as OnPlayClicked, but through the bonus-stage endpoint and with the
	/// stored bonus instance ID.
	/// </summary>
	public void OnBonusPlayClicked()
    {
        BridaFenManager.GetInstance().CancelFetchImages();
		BridaFenInterface.BonusStageBeginRequest request = new BridaFenInterface.BonusStageBeginRequest();
		request.mStageID = mCurrentBonusQuest.DeNAID;
        
		Ship selectedShip = PlayerInfoScript.GetInstance().GetCurrentShip();
		request.mShipID = selectedShip.Data.DeNAID;

		for (int uj = 0; uj < 3; ++uj)
		{
			if (uj < selectedShip.AssignedPirates.Count)
			{
				request.mSelectedPirateIDs[uj] = selectedShip.AssignedPirates[uj].mPirate.Data.CharacterID;
				request.mPirateSlots[uj] = selectedShip.AssignedPirates[uj].mSlot;
			}
			else
			{
				request.mSelectedPirateIDs[uj] = 0;
			}
		}

        request.mStageInstanceID = mBonusInstanceID;

		LoadIconController.Show();
		BridaFenInterface.CallBonusStageBegin(BonusStageBeginCallback, request);
    }
    
    /// <summary>
    /// Any result other than success leaves the popup open, with no state changed.
    /// </summary>
    private void BonusStageBeginCallback(System.Object resultObj)
    {
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.BonusStageBeginResult result = resultObj as BridaFenInterface.BonusStageBeginResult;

		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			RewardManager.Instance.StorePirateLootDrops(result);
			PlayerInfoScript.GetInstance().Save(null);
			PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest = mCurrentBonusQuest;
			PlayerInfoScript.GetInstance().StateData.mCurrentPvpOpponent = null;
			PlayerInfoScript.GetInstance().StateData.mIsInBonusStage = true;
            // The player counts as Player A for an empty instance ID, or for the fixed instance-ID
            // string when no payload was given.
            bool isPlayerA = mBonusInstanceID == string.Empty || (mBonusInstanceID == "ThisIsDummyBonusStageInstanceId" && mBonusPayload == null);
            PlayerInfoScript.GetInstance().StateData.mIsBonusPlayerA = isPlayerA;
            PlayerInfoScript.GetInstance().StateData.mBonusInstanceID = result.mStageInstanceID;
            PlayerInfoScript.GetInstance().StateData.mUsePlayerACrew = false;
			ShowLoadScreenTween.SendClick();
		}
    }

	/// <summary>
	/// Sets up the bonus state from the payload, then starts the stage straight away with Player
	/// A's ship and crew, skipping the preparation popup. The payload must be non-null.
	/// </summary>
	public void LaunchPlayerACrewBonusStage(BridaFenInterface.PlayerToPlayerPayload payload, string instanceID)
	{
		int bonusStageIDToUse = payload.bonusStageID;

		mBonusPayload = payload;

		mIsBonusPrep = true;
		mCurrentBonusQuest = QuestDataManager.Instance.GetData(bonusStageIDToUse);
		Singleton<CrewDetailsController>.Instance.IsPvp = false;
		mBonusInstanceID = instanceID;
		OnBonusStagePlayerAClicked();
	}
	
	public void OnBonusStagePlayerAClicked()
	{
		BridaFenManager.GetInstance().CancelFetchImages();

		BridaFenInterface.BonusStageBeginRequest request = new BridaFenInterface.BonusStageBeginRequest();
		request.mStageID = mCurrentBonusQuest.DeNAID;
		request.mStageInstanceID = mBonusInstanceID;

		// Player A's ship and pirates are rebuilt from the payload strings. Their IDs go into the
		// request with mBorrowingGamerDeck set, and the slots come from the rebuilt ship.
		Ship ship = new Ship();
		ship.DeserializeForBonusStage(mBonusPayload.bonusShipPlayerA);

		request.mShipID = ship.Data.DeNAID;
		request.mBorrowingGamerDeck = true;
		
		for (int uj = 0; uj < 3; ++uj)
		{
			if (uj < ship.AssignedPirates.Count)
			{
				Pirate borrowedPirate = new Pirate();
				borrowedPirate.DeserializeForBonusStage(mBonusPayload.bonusCrewPlayerA[uj]);
				request.mSelectedPirateIDs[uj] = borrowedPirate.Data.CharacterID;
				request.mPirateSlots[uj] = ship.AssignedPirates[uj].mSlot;
			}
			else
			{
				request.mSelectedPirateIDs[uj] = 0;
			}
		}
		
		LoadIconController.Show();
		BridaFenInterface.CallBonusStageBegin(AutoBonusStageBeginCallback, request);	
	}
	
	/// <summary>
	/// Like BonusStageBeginCallback, but it marks the run as using Player A's crew and keeps the
	/// payload in StateData.
	/// </summary>
	private void AutoBonusStageBeginCallback(System.Object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();

		BridaFenInterface.BonusStageBeginResult result = resultObj as BridaFenInterface.BonusStageBeginResult;

		if (result.mResult == BridaFenInterface.ServerResultCode.Success)
		{
			RewardManager.Instance.StorePirateLootDrops(result);

			PlayerInfoScript.GetInstance().Save(null);

			PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest = mCurrentBonusQuest;
			PlayerInfoScript.GetInstance().StateData.mCurrentPvpOpponent = null;
			PlayerInfoScript.GetInstance().StateData.mIsInBonusStage = true;
			PlayerInfoScript.GetInstance().StateData.mIsBonusPlayerA = mBonusInstanceID == string.Empty;
			PlayerInfoScript.GetInstance().StateData.mBonusInstanceID = result.mStageInstanceID;
			PlayerInfoScript.GetInstance().StateData.mUsePlayerACrew = true;
			PlayerInfoScript.GetInstance().StateData.mBonusPayload = mBonusPayload;
			ShowLoadScreenTween.SendClick();
		}
	}

	/// <summary>
	/// Builds Player A's pirates from the payload and asks whether to use them. The two callbacks
	/// open the preparation popup with either Player A's crew or the player's own. Nothing is shown
	/// when the payload has no crew array.
	/// </summary>
	public void OnNextBonusPrepClicked()
	{
		string title = "Golden Ship Start";
		string desc = "Do you want to use "+mNamePlayerA+"'s Crew to complete the Golden Ship?";

		List<Pirate> TwinPirate = new List<Pirate>();
		string[] twinPirate = mBonusPayload.bonusCrewPlayerA;

		if(twinPirate!=null)
		{
			foreach(var pirate in twinPirate)
			{
				Pirate p = new Pirate();
 				p.DeserializeForBonusStage(pirate);
				TwinPirate.Add(p);
			}
			Singleton<SimplePopupController>.Instance.ShowMessageForBonusStageCrew(title, desc, TwinPirate, BonusBranchToPlayerACrew, BonusBranchToPlayerBCrew);
		}
	}

	public void BonusBranchToPlayerACrew()
	{
		BonusPrePreparationHideTween.SendMessage("OnClick");
		PreparationShowTween.SendMessage("OnClick");
		PopulatePreparationPopup(mCurrentBonusQuest, true, mBonusPayload, true);
	}
	
	public void BonusBranchToPlayerBCrew()
	{
		BonusPrePreparationHideTween.SendMessage("OnClick");
		PreparationShowTween.SendMessage("OnClick");
		PopulatePreparationPopup(mCurrentBonusQuest, true, mBonusPayload, false);
	}

	/// <summary>
	/// Loads the battle scene of the quest that the stage-begin callbacks stored as active.
	/// </summary>
	public void LoadScreenTweenFinished()
	{
		SLOTGame.GetInstance().StartAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_STAGE_LOAD);
		
		SceneFlowManager.Instance.LoadScene(PlayerInfoScript.GetInstance().StateData.mCurrentActiveQuest.BattleScene);
	}
	
	public QuestData GetLastClickedNodeQuest()
	{
		return mLastClickedNodeData;	
	}
	
	public QuestData GetBonusClickedNodeQuest()
	{
		return mCurrentBonusQuest;	
	}
	
	public bool IsBonusPrep()
	{
		return mIsBonusPrep;	
	}
	
	public void PopulatePreparationPopup()
	{
		PopulatePreparationPopup(mLastClickedNodeData);
	}

    public void PopulatePreparationPopup(QuestData questData)
    {
        PopulatePreparationPopup(questData, false, null, false);
    }

    /// <summary>
    /// Rebuilds the whole preparation popup: header, rewards, ship and crew, enemy crew or bonus
    /// crates, backdrop, required pirates and play-button routing. A call with isBonus false while
    /// mIsBonusPrep is set, such as the parameterless overload used after editing the deck, is
    /// redirected to the bonus quest.
    /// </summary>
    public void PopulatePreparationPopup(QuestData questData, bool isBonus,
        BridaFenInterface.PlayerToPlayerPayload payload = null, bool usePlayerACrew = false)
    {
		if (!isBonus && mIsBonusPrep)
		{
			isBonus = mIsBonusPrep;
			questData = mCurrentBonusQuest;	
		}
        if (!isBonus)
        {
            PrepHeader.text = mLastClickedNodeData.Name;
            PrepObjective.text = mLastClickedNodeData.ObjectiveText;
        }
        else
        {
            PrepHeader.text = mCurrentBonusQuest.Name;
            PrepObjective.text = mCurrentBonusQuest.ObjectiveText;
            if (payload != null)
            {
                PlayerInfoScript.GetInstance().StateData.mBonusPayload = payload;
            }
        }

		if (PrepEditDeckButton != null)
		{
			PrepEditDeckButton.SetActive(!usePlayerACrew);
		}
		
		if (PrepToggleViewButton != null)
		{
			PrepToggleViewButton.SetActive(!usePlayerACrew);
		}

        // The star effects are created under the reward textures once, on the first call, and
        // reused after that.
        if (earnedStarFXObjs.Count == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject temp = PrepChestsTex[i].transform.parent.InstantiateAsChild(earnedStarFxPrefab).gameObject;
                temp.audio.mute = true;
                earnedStarFXObjs.Add(temp);
                temp.transform.position = PrepChestsTex[i].transform.position;
            }
        }
        
        if (!isBonus)
        {
            if (PrepStoryRewardPanel)
            {
                PrepStoryRewardPanel.SetActive(true);
            }
            
            if (PrepBonusRewardPanel != null)
            {
                PrepBonusRewardPanel.SetActive(false);
            }
			
            // Reward i counts as earned when the star count is above i. For example, 1 star shows
            // the check and effect on the first reward only, and greys out the other two.
            int starCount = PlayerInfoScript.GetInstance().GetQuestStars(mLastClickedNodeData.QuestIndex);
            for (int i = 0; i < 3; ++i)
            {
                PrepSkulls[i].gameObject.SetActive(starCount > i);
                
                if (questData != null)
                {
                    QuestData.QuestRewardData rewardData = questData.RewardData(i);
                
                    string rewardIcon = rewardData.mReward.GetItemTexture();
                    bool isSprite = false;
                    
                    // Coin and key rewards use atlas sprites, with a fixed sprite name for premium
                    // coins. Craft items load a texture from Icons_Treasure, and any other type
                    // loads from a folder named after the reward type.
                    if (rewardData.mReward.mType == RewardType.Coins ||
			            rewardData.mReward.mType == RewardType.SilverKeys)
			        {
                        PrepChests[i].spriteName = rewardIcon;
                        isSprite = true;
			        }
                    else if (rewardData.mReward.mType == RewardType.PremiumCoins)
			        {
                        PrepChests[i].spriteName = "Currency_Coin_Gold";
                        isSprite = true;
			        }
                    else if (rewardData.mReward.mType == RewardType.CraftItem)
			        {
                        SQUtils.SetTexture(PrepChestsTex[i].gameObject, "Icons_Treasure/" + rewardIcon);
                        isSprite = false;
			        }
			        else
			        {
                        SQUtils.SetTexture(PrepChestsTex[i].gameObject, "Icons_" + rewardData.mReward.mType.ToString() + "/" + rewardIcon);
                        isSprite = false;
			        }
					
					Color grayed = starCount > i ? Color.white : Color.gray;
					RewardCounts[i].color = grayed;
					PrepChestsTex[i].color = grayed;
					PrepChests[i].color = grayed;

                    earnedStarFXObjs[i].SetActive(starCount > i);
                    IconChecks[i].gameObject.SetActive(starCount > i);
                    RewardCounts[i].text = "x " + rewardData.mReward.mAmount.ToString();
                    PrepChests[i].gameObject.SetActive(isSprite);
                    PrepChestsTex[i].gameObject.SetActive(!isSprite);
                    // The render-queue modifier follows whichever widget is visible, so the effect
                    // draws relative to that widget.
                    var rmf = earnedStarFXObjs[i].GetComponent<RenderQueueModifier>();

                    if (rmf != null)
                        rmf.m_target = isSprite ? PrepChests[i] : PrepChestsTex[i] as UIWidget;
                }
            }
        }
        else
        {
            if (PrepStoryRewardPanel)
            {
                PrepStoryRewardPanel.SetActive(false);
            }

            if (PrepBonusRewardPanel != null)
            {
                PrepBonusRewardPanel.SetActive(true);
            }
            // Spawn nodes are rolled only when StateData has none, so the crates stay the same
            // while the popup is reopened.
            if (PlayerInfoScript.GetInstance().StateData.mBonusSpawns == null)
            {
                RandomizeBonusSpawnNodes();
            }
            QuestData.QuestRewardData rewardData = questData.RewardData(0);
            if (rewardData.mReward.mType == RewardType.Coins ||
			            rewardData.mReward.mType == RewardType.SilverKeys ||
                         rewardData.mReward.mType == RewardType.PremiumCoins)
			{
				PrepBonusRewardIcon.enabled = true;
                PrepBonusRewardIcon.spriteName = rewardData.mReward.GetItemTexture();
				PrepBonusRewardTex.enabled = false;
			}
			else {
				PrepBonusRewardIcon.enabled = false;
				PrepBonusRewardTex.enabled = true;
            }
            PrepBonusRewardVal.text = "x" + rewardData.mReward.mAmount.ToString();
        }
        
        // The old ship preview is destroyed first, so only one ship prefab sits under the spawn
        // node.
        if (mSpawnedPrepShipPrefab != null)
        {
            GameObject.Destroy(mSpawnedPrepShipPrefab);
        }
        Ship playerShip;

        if (!usePlayerACrew)
        {
            playerShip = PlayerInfoScript.GetInstance().GetCurrentShip();
            playerShip.VerifyAgainstUnlockedPirates();
        }
        else
        {
            playerShip = new Ship();
            playerShip.DeserializeForBonusStage(payload.bonusShipPlayerA);
        }


		GameObject shipPrefab = (GameObject)SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("UI/" + playerShip.Data.UIPrefabName);
		mSpawnedPrepShipPrefab = PrepShipSpawnNode.InstantiateAsChild(shipPrefab);
		
		int pirateIndex = 0;
        currentShipPirates.Clear();
		// Walks the crew-mate anchors named Button_Postion_1, 2 and so on until a name is missing.
		// Slot cs matches the pirate whose mSlot equals cs, and an empty slot hides its sprite.
		for (int cs = 0;; ++cs)
		{
			string crewMateTransform = "Nodes/Button_Postion_" + (cs + 1).ToString() + "_CrewMate";
			Transform findTransform = mSpawnedPrepShipPrefab.transform.Find(crewMateTransform);
			if (findTransform == null)
			{
				break;	
			}
			
			UISprite pirateSprite = findTransform.GetComponentInChildren<UISprite>();
			Ship.AssignedPirate assignedPirate = playerShip.AssignedPirates.Find(
				delegate(Ship.AssignedPirate assigned)
				{
					return assigned.mSlot == cs;
				});
			if (assignedPirate != null)
			{
				currentShipPirates.Add(assignedPirate.mPirate);
				pirateSprite.spriteName = assignedPirate.mPirate.Data.HudSprite;
				pirateSprite.color = Color.white;
				pirateSprite.alpha = 1.0f;
				
				if (findTransform.collider != null)
				{
					findTransform.collider.enabled = true;
				}
				
				CrewMateOnShipItem pirateControl = findTransform.GetComponent<CrewMateOnShipItem>();
				if (pirateControl != null)
				{
					pirateControl.mPirate = assignedPirate.mPirate;
					// pirateIndex counts only occupied slots. For example, pirates in slots 0 and
					// 2 fill PrepPlayerPiratesItems[0] and [1].
					PrepPlayerPiratesItems[pirateIndex] = pirateControl;
					pirateControl.Populate(usePlayerACrew);
				}
				
				++pirateIndex;
			}
			else
			{
				pirateSprite.gameObject.SetActive(false);
			}
		}

		if (!isBonus)
		{
			// Expects at least three entries in EnemyCrew.Crew, EnemyGearRarities and EnemyLevels.
			// Each enemy gets gear of its listed rarity and XP taken from the tables for its level
			// minus one, so level 5 reads entry 4.
			for (int f = 0; f < 3; ++f)
			{
				Pirate enemyPirate = questData.EnemyCrew.Crew[f] as Pirate;
	
				enemyPirate.Weapon = GearGroupManager.Instance.GetItem(
				enemyPirate.Data.WeaponGroup, delegate(GearData weapon) {
					return weapon.Rarity == (int)questData.EnemyGearRarities[f];
				});
				enemyPirate.Armor = GearGroupManager.Instance.GetItem(
				enemyPirate.Data.ArmorGroup, delegate(GearData armor) {
					return armor.Rarity == (int)questData.EnemyGearRarities[f];
				});
				enemyPirate.Accessory = GearGroupManager.Instance.GetItem(
				enemyPirate.Data.AccessoryGroup, delegate(GearData accessory) {
					return accessory.Rarity == (int)questData.EnemyGearRarities[f];
				});
				
				enemyPirate.XP = PirateXPTable.Instance.GetXPToPassLevel((int)questData.EnemyLevels[f] - 1);
			
				enemyPirate.WeaponXP = GearXPTable.Instance.GetXPToPassLevel((int)questData.EnemyLevels[f] - 1);
				enemyPirate.ArmorXP = GearXPTable.Instance.GetXPToPassLevel((int)questData.EnemyLevels[f] - 1);
				enemyPirate.AccessoryXP = GearXPTable.Instance.GetXPToPassLevel((int)questData.EnemyLevels[f] - 1);
				
				PrepEnemyPiratesItems[f].gameObject.SetActive(true);
				PrepEnemyPiratesItems[f].mPirate = enemyPirate;
				PrepEnemyPiratesItems[f].IsEnemy = true;
				PrepEnemyPiratesItems[f].Populate(false);
			}

			// Bonus crates are hidden for story quests.
			foreach (GameObject crate in PrepScreenBonusCrates)
			{
				crate.SetActive(false);
			}
		}
		else
		{
			for (int ck = 0; ck < 3; ++ck)
			{
				PrepEnemyPiratesItems[ck].gameObject.SetActive(false);
			}

            // Crates whose GameObject names appear among the spawned node names are shown. Their
            // Completed child marks crates that are spawned but not listed as remaining in the
            // payload.
            List<string> spawnedNodes = new List<string>();

            // Turn on the crates that are spawned in
            if (mBonusInstanceID == string.Empty)
            {
                // Player A's bonus stage, so spawn locally
                spawnedNodes.AddRange(PlayerInfoScript.GetInstance().StateData.mBonusSpawns);
                for (int ic = 0; ic < PrepScreenBonusCrates.Length; ic++)
                {
                    var isActive = spawnedNodes.Contains(PrepScreenBonusCrates[ic].name);
                    PrepScreenBonusCrates[ic].SetActive(isActive);
                    if (isActive)
                    {
                        PrepScreenBonusCrates[ic].transform.FindChild("Completed").gameObject.SetActive(false);
                    }
                }
            }
            else if (payload != null)
            {
                // Player B's bonus stage (before or after)
                spawnedNodes.AddRange(payload.bonusSpawnedNodes);
                List<string> cratesRemaining = new List<string>();
                cratesRemaining.AddRange(payload.bonusCratesRemaining);
                for (int bd = 0; bd < PrepScreenBonusCrates.Length; bd++)
                {
                    var isActive = spawnedNodes.Contains(PrepScreenBonusCrates[bd].name);
                    PrepScreenBonusCrates[bd].SetActive(isActive);
                    if (isActive)
                    {
                        var collected = cratesRemaining != null ? !cratesRemaining.Contains(PrepScreenBonusCrates[bd].name) : false;
                        PrepScreenBonusCrates[bd].transform.FindChild("Completed").gameObject.SetActive(collected);
                    }
                }
            }
            else if (mBonusInstanceID == "ThisIsDummyBonusStageInstanceId")
            {
                // Player played with no internet, so use dummy data
                spawnedNodes.AddRange(PlayerInfoScript.GetInstance().StateData.mBonusSpawns);
                for (int ic = 0; ic < PrepScreenBonusCrates.Length; ic++)
                {
                    var isActive = spawnedNodes.Contains(PrepScreenBonusCrates[ic].name);
                    PrepScreenBonusCrates[ic].SetActive(isActive);
                    if (isActive)
                    {
                        PrepScreenBonusCrates[ic].transform.FindChild("Completed").gameObject.SetActive(false);
                    }
                }
            }
		}
		
		// Names that contain "Ship" load a 512 by 328 ship icon, mirrored on x by a -0.9 scale
		// outside bonus prep. Any other name loads a 256 by 128 UI texture at unit scale. The
		// previous texture is unloaded after the swap.
		if (questData.PrepEnemyTerrain != string.Empty)
		{
			Texture tex = PrepEnemyTerrain.mainTexture;
			if (questData.PrepEnemyTerrain.Contains("Ship"))
			{
				SQUtils.SetTexture(PrepEnemyTerrain.gameObject, "Icons_Ship/" + questData.PrepEnemyTerrain);
				PrepEnemyTerrain.width = 512;
				PrepEnemyTerrain.height = 328;
				if(!mIsBonusPrep){
					Vector3 terrainScale = new Vector3(-0.9f, 0.9f, 0.9f);
					PrepEnemyTerrain.transform.localScale = terrainScale;
				}
			}
			else{
				SQUtils.SetTexture(PrepEnemyTerrain.gameObject, "UI/" + questData.PrepEnemyTerrain);
				PrepEnemyTerrain.width = 256;
				PrepEnemyTerrain.height = 128;
				PrepEnemyTerrain.transform.localScale = Vector3.one;
			}

			Resources.UnloadAsset(tex);
		}
		
		if (questData.PrepBGWave != string.Empty)
		{
			PrepBgWavePlayer.spriteName = questData.PrepBGWave;
			PrepBgWaveEnemy.spriteName = questData.PrepBGWave;
		}
		
		// The old background texture is detached and unloaded before the new one is loaded.
		if (questData.PrepBG != string.Empty)
		{
			Texture tex = PrepBg.mainTexture;
			if (tex != null)
			{
				PrepBg.mainTexture = null;
				Resources.UnloadAsset(tex);
			}
			SQUtils.SetTexture(PrepBg.gameObject, "UI/" + questData.PrepBG);
		}

		pirateIndex = 0;
		mRequiredPirates.Clear();
		// Up to three required pirate IDs fill the required-crew items in order. GetRealPirate
		// resolves each one to the player's copy, or to the copy of its upgrade.
		foreach (string pirateID in questData.RequiredPirates)
		{
			if(pirateID != string.Empty)
        	{
				Pirate p = GetRealPirate(pirateID);
            	PrepRequiredPiratesItems[pirateIndex].mPirate = p;
				mRequiredPirates.Add(p);
				pirateIndex++;
				
				PrepRequiredLabel.text = "Required";
				PrepRequiredLabel.color = Color.red;
			}
		}
		
		// Recommended pirates are shown only when the quest has no required ones. Their label
		// colour is the halfway lerp between red and yellow.
		if (pirateIndex == 0)
		{
			foreach (string pirateID in questData.RecommendedPirates)
			{
				if(pirateID != string.Empty)
       		 	{
					Pirate p = GetRealPirate(pirateID);
            		PrepRequiredPiratesItems[pirateIndex].mPirate = p;
					mRequiredPirates.Add(p);
					pirateIndex++;
					
					PrepRequiredLabel.text = "Recommended";
					PrepRequiredLabel.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
				}
			}
		}

		PrepRequiredLabel.gameObject.SetActive(pirateIndex != 0);

		for (int y = 0; y < 3; ++y)
		{
			if (y < pirateIndex)
			{
			    PrepRequiredPiratesItems[y].Populate(false);
				PrepRequiredPiratesItems[y].IsInRequiredPrep = true;
				PrepRequiredPiratesItems[y].gameObject.SetActive(true);
			}
			else
			{
				PrepRequiredPiratesItems[y].gameObject.SetActive(false);
			}
		}
		
		MissingPirates.Clear();
		// Missing pirates are checked against the quest actually being prepared, using
		// currentShipPirates as filled above.
		QuestData preparingQuest = isBonus ? mCurrentBonusQuest :
			(mIsBonusPrep ? mCurrentBonusQuest : mLastClickedNodeData);
		for (int i = 0; i < preparingQuest.RequiredPirates.Length; i++)
		{
			string s = preparingQuest.RequiredPirates[i];
			if (s != string.Empty)
			{
				PirateData requiredPirate = PirateDataManager.Instance.GetData(s);
				// A required pirate counts as present if the ship holds it or its upgrade. For
				// example, if A upgrades to A+ and A+ is aboard, A is not missing.
				bool needed = requiredPirate != null && requiredPirate.UpgradesToID != string.Empty ? !HasRequired(requiredPirate.UpgradesToID) : true;
				if (needed && !HasRequired(s))
				{
					MissingPirates.Add(requiredPirate);
				}
			}
		}
		
		PrepButtonPlay.SetActive(MissingPirates.Count == 0);
		PrepButtonRequired.SetActive(MissingPirates.Count != 0);
		// The play button's message is retargeted here, so one button starts the story stage, the
		// bonus stage with the player's own crew, or the bonus stage with Player A's crew.
		UIButtonMessage[] buttonMessages = PrepButtonPlay.GetComponents<UIButtonMessage>();
		foreach (UIButtonMessage buttonMessage in buttonMessages)
		{
			if (buttonMessage.target == gameObject)
			{
				if (isBonus)
				{
					if (!usePlayerACrew)
					{
						buttonMessage.functionName = "OnBonusPlayClicked";
					}
					else
					{
						buttonMessage.functionName = "OnBonusStagePlayerAClicked";
					}
				}
				else
				{
					buttonMessage.functionName = "OnPlayClicked";
				}
			}
		}
		
		UpdateRequiredStatusOnRequiredPirate();

		// Player A's crew items are forced visible in every view.
		RefreshCrewImages(isBonus && usePlayerACrew);
    }

    /// <summary>
    /// Fills the bonus pre-prep screen with Player A's ship, reward and crate state. The payload
    /// must be non-null, because the ship is rebuilt from it.
    /// </summary>
    public void PopulateBonusPrePrepPopup(QuestData questData, BridaFenInterface.PlayerToPlayerPayload payload = null)
    {
        PrePrepHeader.text = mCurrentBonusQuest.Name;
        // The "<Player A>" token in the label's current text is replaced with the stored name.
        PrePrepResultDesc.text = PrePrepResultDesc.text.Replace("<Player A>", mNamePlayerA);

        if (payload != null)
        {
            PlayerInfoScript.GetInstance().StateData.mBonusPayload = payload;
        }

        QuestData.QuestRewardData rewardData = questData.RewardData(0);
        if (rewardData.mReward.mType == RewardType.Coins ||
                    rewardData.mReward.mType == RewardType.SilverKeys ||
                     rewardData.mReward.mType == RewardType.PremiumCoins)
        {
            PrePrepBonusRewardIcon.enabled = true;
            PrePrepBonusRewardIcon.spriteName = rewardData.mReward.GetItemTexture();
            PrePrepBonusRewardTex.enabled = false;
        }
        else
        {
            PrePrepBonusRewardIcon.enabled = false;
            PrePrepBonusRewardTex.enabled = true;
        }
        PrePrepBonusRewardVal.text = "x" + rewardData.mReward.mAmount.ToString();

        if (mSpawnedPrepShipPrefab != null)
        {
            GameObject.Destroy(mSpawnedPrepShipPrefab);
        }
        Ship playerShip;

        playerShip = new Ship();
        playerShip.DeserializeForBonusStage(payload.bonusShipPlayerA);

		GameObject shipPrefab = (GameObject)SLOTGameSingleton<SLOTResourceManager>.GetInstance().LoadResource("UI/" + playerShip.Data.UIPrefabName);
		mSpawnedPrepShipPrefab = PrePrepShipSpawnNode.InstantiateAsChild(shipPrefab);

        int pirateIndex = 0;
        currentShipPirates.Clear();
        for (int cs = 0; ; ++cs)
        {
            string crewMateTransform = "Nodes/Button_Postion_" + (cs + 1).ToString() + "_CrewMate";
            Transform findTransform = mSpawnedPrepShipPrefab.transform.Find(crewMateTransform);
            if (findTransform == null)
            {
                break;
            }

            UISprite pirateSprite = findTransform.GetComponentInChildren<UISprite>();
            Ship.AssignedPirate assignedPirate = playerShip.AssignedPirates.Find(
                delegate(Ship.AssignedPirate assigned)
                {
                    return assigned.mSlot == cs;
                });
            if (assignedPirate != null)
            {
                currentShipPirates.Add(assignedPirate.mPirate);
                pirateSprite.spriteName = assignedPirate.mPirate.Data.HudSprite;
                pirateSprite.color = Color.white;
                pirateSprite.alpha = 1.0f;

                if (findTransform.collider != null)
                {
                    findTransform.collider.enabled = true;
                }

                CrewMateOnShipItem pirateControl = findTransform.GetComponent<CrewMateOnShipItem>();
                if (pirateControl != null)
                {
                    pirateControl.mPirate = assignedPirate.mPirate;
                    PrePrepPlayerPiratesItems[pirateIndex] = pirateControl;
                    // Player A's crew items are always populated in their borrowed state here.
                    pirateControl.Populate(true);
                }

                ++pirateIndex;
            }
            else
            {
                pirateSprite.gameObject.SetActive(false);
            }
        }

        List<string> spawnedNodes = new List<string>();
        // Turn on the crates that are spawned in
        if (payload != null)
        {
            // Player B's bonus stage (before or after)
            spawnedNodes.AddRange(payload.bonusSpawnedNodes);
            List<string> cratesRemaining = new List<string>();
            cratesRemaining.AddRange(payload.bonusCratesRemaining);
            for (int bd = 0; bd < PrePrepScreenBonusCrates.Length; bd++)
            {
                var isActive = spawnedNodes.Contains(PrePrepScreenBonusCrates[bd].name);
                PrePrepScreenBonusCrates[bd].SetActive(isActive);
                if (isActive)
                {
                    var collected = cratesRemaining != null ? !cratesRemaining.Contains(PrePrepScreenBonusCrates[bd].name) : false;
                    PrePrepScreenBonusCrates[bd].transform.FindChild("Completed").gameObject.SetActive(collected);
                }
            }
        }

        if (questData.PrepEnemyTerrain != string.Empty)
        {
            Texture tex = PrePrepEnemyTerrain.mainTexture;
            if (questData.PrepEnemyTerrain.Contains("Ship"))
            {
                SQUtils.SetTexture(PrePrepEnemyTerrain.gameObject, "Icons_Ship/" + questData.PrepEnemyTerrain);
                PrePrepEnemyTerrain.width = 512;
                PrePrepEnemyTerrain.height = 328;
                if (!mIsBonusPrep)
                {
                    Vector3 terrainScale = new Vector3(-0.9f, 0.9f, 0.9f);
                    PrePrepEnemyTerrain.transform.localScale = terrainScale;
                }
            }
            else
            {
                SQUtils.SetTexture(PrePrepEnemyTerrain.gameObject, "UI/" + questData.PrepEnemyTerrain);
                PrePrepEnemyTerrain.width = 256;
                PrePrepEnemyTerrain.height = 128;
                PrePrepEnemyTerrain.transform.localScale = Vector3.one;
            }

            Resources.UnloadAsset(tex);
        }

        if (questData.PrepBGWave != string.Empty)
        {
            PrePrepBgWavePlayer.spriteName = questData.PrepBGWave;
            PrePrepBgWaveEnemy.spriteName = questData.PrepBGWave;
        }

        if (questData.PrepBG != string.Empty)
        {
            Texture tex = PrePrepBg.mainTexture;
            if (tex != null)
            {
                PrePrepBg.mainTexture = null;
                Resources.UnloadAsset(tex);
            }
            SQUtils.SetTexture(PrePrepBg.gameObject, "UI/" + questData.PrepBG);
        }
    }

	/// <summary>
	/// Returns the player's copy of the pirate or, failing that, the copy of its upgrade. The
	/// result can still be null if the player owns neither.
	/// </summary>
	private Pirate GetRealPirate(string str)
	{
		Pirate p = PlayerInfoScript.GetInstance().GetPirate(str);
		if (p == null)
		{
			PirateData pData = PirateDataManager.Instance.GetData(str);
			p = PlayerInfoScript.GetInstance().GetPirate(pData.UpgradesToID);
		}
		return p;
	}

	/// <summary>
	/// Applies the current crew view to the enemy, required and player items, then replays the
	/// icon-swap and ship tweens. For example, a count of 4 gives view 1 and the button text "View
	/// Stats".
	/// </summary>
	public void RefreshCrewImages(bool forceShow = false)
	{
		int dmod = mShowingCrewWeaponStats % 3;
		string buttonText = string.Empty;
		switch (dmod)
		{
		case 0:
			buttonText = "View Weapons";
			break;
		case 1:
			buttonText = "View Stats";
			break;
		case 2:
			buttonText = "View Crew";
			break;
		}

		PrepCrewImagesToggleButtonText.text = buttonText;

		for (int v = 0; v < 3; ++v)
		{
		    // During bonus prep the enemy items are hidden instead of switched.
		    if(!mIsBonusPrep)   PrepEnemyPiratesItems[v].ToggleGroupVisibility(dmod, false);
            else PrepEnemyPiratesItems[v].gameObject.SetActive(false);
			PrepRequiredPiratesItems[v].ToggleGroupVisibility(dmod, false);
			PrepPlayerPiratesItems[v].ToggleGroupVisibility(dmod, forceShow);
		}

		PrepIconSwapTween.SendMessage("OnClick");

		// Expects a ship preview to exist, so PopulatePreparationPopup must have run first.
		UIPlayTween[] tweens = mSpawnedPrepShipPrefab.GetComponentsInChildren<UIPlayTween>();
		foreach (UIPlayTween tween in tweens)
		{
			tween.gameObject.SendMessage("OnClick");
		}
	}

	/// <summary>
	/// Returns true when the ship holds the pirate with this KFFID. It also returns true whenever
	/// the quest's first required entry is empty.
	/// </summary>
	private bool HasRequired(string pirateId)
	{
		bool hasRequired = ((mIsBonusPrep ? mCurrentBonusQuest : mLastClickedNodeData).RequiredPirates[0] == string.Empty);
		
		foreach (Pirate pirate in currentShipPirates)
		{
			if (pirate.Data.KFFID == pirateId)
			{
				hasRequired = true;
			}
		}
		
		return hasRequired;
	}

	/// <summary>
	/// Same check as HasRequired, but against the recommended list.
	/// </summary>
	private bool HasRecommended(string pirateId)
	{
		bool hasRecommended = ((mIsBonusPrep ? mCurrentBonusQuest : mLastClickedNodeData).RecommendedPirates[0] == string.Empty);
		
		foreach (Pirate pirate in currentShipPirates)
		{
			if (pirate.Data.KFFID == pirateId)
			{
				hasRecommended = true;
			}
		}
		
		return hasRecommended;
	}
	
	private void UpdateRequiredStatusOnRequiredPirate()
	{
		foreach (CrewMateOnShipItem crewItem in PrepRequiredPiratesItems)
		{
			if (crewItem.mPirate != null)
			{
				// A required-crew item shows its check only when the pirate passes both the
				// required and the recommended check.
				bool missing = !HasRequired(crewItem.mPirate.Data.KFFID) || !HasRecommended(crewItem.mPirate.Data.KFFID);
				
				crewItem.IconGlowForRequired.gameObject.SetActive(false);
				crewItem.IconCheckForRequired.gameObject.SetActive(!missing);
			}
		}
	}

	/// <summary>
	/// Steps through currentShipPirates in the given direction with wraparound, and returns the
	/// first one that is unveiled or recruited. For example, from index 0 with 3 pirates and
	/// direction -1, it checks index 2. Returns null if currentPirate is not on the ship.
	/// </summary>
	public Pirate GetAdjacentPirateOnShip(Pirate currentPirate, int direction)
	{
        for (int i = 0; i < currentShipPirates.Count; ++i)
		{
            Pirate p = currentShipPirates[i];
			if (p == currentPirate)
			{
				int offset = direction;
				while (true)
				{
					int idx = i + offset;
                    idx = (idx + currentShipPirates.Count) % currentShipPirates.Count;
                    p = currentShipPirates[idx];
					if (p.Unveiled || p.Recruited)
					{
						return p;
					}
					offset += direction;
				}
			}
		}

		return null;
	}
	
	/// <summary>
	/// Same wraparound search as GetAdjacentPirateOnShip, but over the required and recommended
	/// list.
	/// </summary>
	public Pirate GetAdjacentPirateOnRequired(Pirate currentPirate, int direction)
	{
		for (int i = 0; i < mRequiredPirates.Count; ++i)
		{
			Pirate p = mRequiredPirates[i];
			if (p == currentPirate)
			{
				int offset = direction;
				while (true)
				{
					int idx = i + offset;
					idx = (idx + mRequiredPirates.Count) % mRequiredPirates.Count;
					p = mRequiredPirates[idx];
					if (p.Unveiled || p.Recruited)
					{
						return p;
					}
					offset += direction;
				}
			}
		}
		
		return null;
	}

	public void OnRequiredButtonClicked()
	{
		if (MissingPirates.Count != 0)
		{
			Singleton<SimplePopupController>.Instance.ShowMessageForMissingPirates("Pirate Missing", "You don't have all the required Pirates.", MissingPirates);
		}
	}

	/// <summary>
	/// The counter only ever increments, and RefreshCrewImages reduces it modulo 3.
	/// </summary>
	public void ClickCrewImagesToggle()
	{
		mShowingCrewWeaponStats = (mShowingCrewWeaponStats + 1);
		RefreshCrewImages();
	}

	public void UnhideSkullFX()
	{
		
	}

	public void HideSkullStarFX()
	{
		
	}
	
	
	/// <summary>
	/// Shows a notification badge on each menu button when PlayerInfoScript reports something
	/// pending. The info and store badges stay hidden during any tutorial, and the duel badge stays
	/// hidden until the PvP tutorial starts.
	/// </summary>
	private void UpdateMenuBarStackCounts()
	{
		if (TutorialController.GetInstance().IsTutorialActive())
        {
			InfoStack.SetActive(false);
			StoreStack.SetActive(false);
		}
		else
		{
			InfoStack.SetActive(PlayerInfoScript.GetInstance().SaveData.AnyUnreadNews ||
				PlayerInfoScript.GetInstance().AnyUnclaimedGifts() );
			StoreStack.SetActive( PlayerInfoScript.GetInstance().AnyShipPurchasesAvailable());
		}

		if (TutorialController.GetInstance().GetPvpTutorialState() == PvpTutorialState.NotStarted)
		{
			DuelStack.SetActive(false);
		}
		else
		{
			DuelStack.SetActive( PlayerInfoScript.GetInstance().WasIAttacked() );
		}
		
		CrewStack.SetActive( PlayerInfoScript.GetInstance().AnyCrewPurchasesAvailable()
			|| PlayerInfoScript.GetInstance().AnyCrewUpgradesAvailable() );
		ChestStack.SetActive( PlayerInfoScript.GetInstance().AnyGachaPurchasesAvailable() );
		FriendStack.SetActive( PlayerInfoScript.GetInstance().WasIHelpRequested() );
	}
	
	/// <summary>
	/// Moves one world forward without bounds checks, and relies on UpdateArrows hiding the arrow
	/// at the last world. The target texture must already be cached, which PreLoadNeigborMaps
	/// guarantees for neighbours.
	/// </summary>
	public void OnClickNextWorld()
	{
		int previous = mWorldOnScreen;
		mWorldOnScreen = mWorldOnScreen + 1;
		PlayerInfoScript.GetInstance().SaveData.ViewingWorldIndex = mWorldOnScreen;
		
		UnloadAllFriendIcons();
		
		LoadCurrentMap(previous);
	}
	
	/// <summary>
	/// Mirror of OnClickNextWorld, one world back.
	/// </summary>
	public void OnClickPreviousWorld()
	{
		int previous = mWorldOnScreen;
		mWorldOnScreen = mWorldOnScreen - 1;
		PlayerInfoScript.GetInstance().SaveData.ViewingWorldIndex = mWorldOnScreen;
		
		UnloadAllFriendIcons();
		
		LoadCurrentMap(previous);
	}
	
	private void ClearMap()
	{
		MapLeftArrow.gameObject.SetActive(false);
		MapRightArrow.gameObject.SetActive(false);
		
		for (int ii = 0; ii < MapNodeGroups.Count; ++ii)
		{
			MapNodeGroups[ii].parent = BaseNodeParent;
			MapNodeGroups[ii].localPosition = new Vector3(0.0f, 2000.0f);
		}
	}
	
	/// <summary>
	/// Puts the previous world's group under LeavingMap and the new world's group under CurrentMap.
	/// All other groups are parked off-screen and inactive. The old texture is copied to
	/// LeavingMap, so both maps show during the transition. Pass -1 when there is no previous
	/// world.
	/// </summary>
	private void LoadCurrentMap(int previousWorld)
	{
		if (previousWorld != -1)
		{
			// Idle tweens on the nodes being left are reset.
			foreach (QuestMapNode node in MapNodes[previousWorld])
			{
				node.IdleTween.ResetTweens();
			}
		}
		
		WorldData currentWorld;
		if (previousWorld != -1)
		{
			currentWorld = WorldDataManager.Instance.GetDataByIndex(previousWorld);
		}
		
		WorldData newWorld = WorldDataManager.Instance.GetDataByIndex(mWorldOnScreen);
		
		MapWorldNumber.text = "World " + (mWorldOnScreen + 1).ToString();
		MapTitle.text = newWorld.Name;
		for (int ii = 0; ii < MapNodeGroups.Count; ++ii)
		{
			if (ii == previousWorld)
			{
				MapNodeGroups[ii].gameObject.SetActive(true);
				MapNodeGroups[ii].parent = LeavingMap.transform;
				MapNodeGroups[ii].localPosition = Vector3.zero;
			}
			else if (ii == mWorldOnScreen)
			{
				MapNodeGroups[ii].gameObject.SetActive(true);
				MapNodeGroups[ii].parent = CurrentMap.transform;
				MapNodeGroups[ii].localPosition = Vector3.zero;
			}
			else
			{
				MapNodeGroups[ii].gameObject.SetActive(false);
				MapNodeGroups[ii].parent = BaseNodeParent;
				MapNodeGroups[ii].localPosition = new Vector3(0.0f, 2000.0f);
			}
		}
		
		// The lock overlay covers a locked world, and ResetWorldLockTween replays its animation.
		bool currentWorldUnlocked = PlayerInfoScript.GetInstance().IsWorldUnlocked(mWorldOnScreen + 1);
		if (!currentWorldUnlocked)
		{
			CurrentLockOverlay.gameObject.SetActive(true);
			CurrentLockOverlay.parent = CurrentMap.transform;
			CurrentLockOverlay.localPosition = Vector3.zero;

			ResetWorldLockTween.SendMessage("OnClick");
		}
		else
		{
			CurrentLockOverlay.gameObject.SetActive(false);
		}
		
		// With previousWorld -1 this checks world 0.
		if (!PlayerInfoScript.GetInstance().IsWorldUnlocked(previousWorld + 1))
		{
			LeavingLockOverlay.gameObject.SetActive(true);
			LeavingLockOverlay.parent = LeavingMap.transform;
			LeavingLockOverlay.localPosition = Vector3.zero;
		}
		else
		{
			LeavingLockOverlay.gameObject.SetActive(false);
		}
		
		if (LeavingMap.mainTexture != null)
		{
			LeavingMap.mainTexture = null;
		}
		
		if (previousWorld != -1)
		{
			LeavingMap.mainTexture = CurrentMap.mainTexture;
		}
		// Throws if the world's MapTexture key was not preloaded.
		CurrentMap.mainTexture = WorldMapLists[newWorld.MapTexture];
		
		if (currentWorldUnlocked && BridaFenInterface.mFriendsList != null)
		{
			SetFriendIconsToFetch();
		}
	}

	/// <summary>
	/// Queues one portrait per friend whose completed stage lies in the shown world, on that
	/// stage's node. If two friends share a node, the later entry wins.
	/// </summary>
	private void SetFriendIconsToFetch()
	{
		foreach (BridaFenInterface.FriendEntry friend in BridaFenInterface.mFriendsList)
		{
			if (!friend.mShowOnMap || friend.mCompletedStageId < 1)	
			{	continue;	}

			QuestData data = QuestDataManager.Instance.GetData(friend.mCompletedStageId);
			if (data == null)
			{	continue;	}
			
			if (data.World - 1 != mWorldOnScreen)
			{	continue; }

			QuestMapNode node = MapNodes[data.World - 1][data.QuestIndexInWorld];
			node.WaitingToLoadFriendIconId = friend.mId;
		}
	}
	
	/// <summary>
	/// Applies a pending world unlock, saves, deactivates every group except the shown one, and
	/// trims the texture cache to the new neighbours.
	/// </summary>
	public void OnArriveAtWorld()
	{
		if (mUnlockWorldOnArrival)
		{
			PlayerInfoScript.GetInstance().SetWorldAsUnlocked(mWorldOnScreen + 1);
			PlayerInfoScript.GetInstance().Save(null);
			UnlockWorldTween.SendMessage("OnClick");
			mUnlockWorldOnArrival = false;
		}
		
		for (int ii = 0; ii < MapNodeGroups.Count; ++ii)
		{
			if (ii != mWorldOnScreen)
			{
				MapNodeGroups[ii].gameObject.SetActive(false);
			}
		}

		PreLoadNeigborMaps(mWorldOnScreen);
	}
	
	public void OnUnlockWorldTweenFinished()
	{
		
	}
	
	/// <summary>
	/// The left arrow is hidden at world index 0, and the right arrow at the last MapNodeGroups
	/// index.
	/// </summary>
	public void UpdateArrows()
	{
		if (mWorldOnScreen == 0)
		{
			MapLeftArrow.alpha = 0.0f;
			MapLeftArrow.gameObject.SetActive(false);
		}
		else
		{
			MapLeftArrow.gameObject.SetActive(true);
		}
		
		if (mWorldOnScreen >= MapNodeGroups.Count - 1)
		{
			MapRightArrow.alpha = 0.0f;
			MapRightArrow.gameObject.SetActive(false);
		}
		else
		{
			MapRightArrow.gameObject.SetActive(true);
		}
	}
	
	public void OnArrivedAtMap()
	{
		mMapActive = true;
	}

	public void OnHomeClicked()
	{
	}
	
	/// <summary>
	/// Clears running tweens before the map is shown again.
	/// </summary>
	public void OnMapButtonClicked()
	{
		TweenControl.CallCleanupTweens();
	}
	
	public void OnGachaChestClicked()
	{
		LoadIconController.Show();
		
		BridaFenInterface.FetchGachaListRequest request = new BridaFenInterface.FetchGachaListRequest();
		BridaFenInterface.CallFetchGachaList(GachaListResultCallback, request);
	}
	
	/// <summary>
	/// The gacha screen opens only on success, after the tweens have been cleared.
	/// </summary>
	private void GachaListResultCallback(System.Object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.FetchGachaListResult result = resultObj as BridaFenInterface.FetchGachaListResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		TweenControl.CallCleanupTweens();
		GachaScreenController.Instance.Show();
	}

	public void OnPrepGachaChestClicked()
	{
		LoadIconController.Show();
		
		BridaFenInterface.FetchGachaListRequest request = new BridaFenInterface.FetchGachaListRequest();
		BridaFenInterface.CallFetchGachaList(PrepGachaListResultCallback, request);
	}
	
	private void PrepGachaListResultCallback(System.Object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.FetchGachaListResult result = resultObj as BridaFenInterface.FetchGachaListResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		GachaScreenController.Instance.Show();
	}

	public void OnCrewQuartersClicked()
	{
		TweenControl.CallCleanupTweens();
		CrewQuartersController.Instance.Show();
	}

	public void OnFriendsButtonClicked()
	{
		TweenControl.CallCleanupTweens();
		FriendListController.Instance.Show();
	}

	public void OnStoreButtonClicked()
	{
		TweenControl.CallCleanupTweens();

		LoadIconController.Show();	
		BridaFenInterface.FetchStoreListRequest request = new BridaFenInterface.FetchStoreListRequest();
		BridaFenInterface.CallFetchStoreList(StoreListResultCallback, request);	
	}

	/// <summary>
	/// A successful store-list fetch is chained into the ASC item list fetch, and the store opens
	/// after both succeed.
	/// </summary>
	private void StoreListResultCallback(System.Object objResult)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.FetchStoreListResult result = objResult as BridaFenInterface.FetchStoreListResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		LoadIconController.Show();	
		BridaFenInterface.CallFetchASCItemList(BankListResultCallback);
	}

	private void BankListResultCallback(System.Object objResult)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.FetchASCItemListResult result = objResult as BridaFenInterface.FetchASCItemListResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		BridaFenInterface.SetASCList(result.mItemList);
		
		StoreScreenController.Instance.Show();
	}

	public void OnDuelButtonClicked()
	{
		TweenControl.CallCleanupTweens();

		LoadIconController.Show();	
		BridaFenInterface.FetchStoreListRequest request = new BridaFenInterface.FetchStoreListRequest();
		BridaFenInterface.CallFetchStoreList(DuelStoreListResultCallback, request);
	}

	/// <summary>
	/// The duel screen needs the store list and then the player's ranking, fetched in that order.
	/// </summary>
	private void DuelStoreListResultCallback(System.Object objResult)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.FetchStoreListResult result = objResult as BridaFenInterface.FetchStoreListResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		LoadIconController.Show();	
		BridaFenInterface.CallGetMyRanking(DuelGetMyRankingCallback);
	}

	/// <summary>
	/// Stores the rank, hides the HUD and arrows, opens the duel screen, and then fetches the
	/// friends list again after a Facebook login.
	/// </summary>
	private void DuelGetMyRankingCallback(System.Object objResult)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();
		
		BridaFenInterface.GetMyRankResult result = objResult as BridaFenInterface.GetMyRankResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		PlayerInfoScript.GetInstance().SaveData.PlayerRank = result.mMyRanking;
		HideHudTween.SendClick();
		HideArrowsTween.SendClick();
		DuelScreenController.Instance.OnDuelButtonClicked();

		if (BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK)
		{
			mFriendsListRefreshed = true;
			LoadIconController.Show();

			BridaFenInterface.FetchFriendsListRequest request = new BridaFenInterface.FetchFriendsListRequest();
			BridaFenInterface.CallFetchFriendsList(FetchFriendsListCallback, request);
		}
	}

	/// <summary>
	/// Marks the edit-deck screen for story or bonus use, and opens it only after the store list
	/// has been fetched.
	/// </summary>
	public void OnClickEditDeck()
	{
		LoadIconController.Show();
        Singleton<EditDeckController>.Instance.IsPvp = false;
        Singleton<EditDeckController>.Instance.IsBonus = mIsBonusPrep;
			
    	BridaFenInterface.FetchStoreListRequest request = new BridaFenInterface.FetchStoreListRequest();
		BridaFenInterface.CallFetchStoreList(EditDeckFetchStoreCallback, request);
	}
	
	private void EditDeckFetchStoreCallback(System.Object resultObj)
	{
		LoadIconController.Hide();
		BridaFenInterface.OkToUpdateUserData();

		BridaFenInterface.FetchStoreListResult result = resultObj as BridaFenInterface.FetchStoreListResult;
		if (result.mResult != BridaFenInterface.ServerResultCode.Success)
		{
			return;	
		}
		
		bool inTutorialRevamp = (TutorialController.GetInstance().GetTutorialState() == TutorialState.EditDeck
									|| TutorialController.GetInstance().GetTutorialState() == TutorialState.Prep3a);
        // PopulatePreparationPopup is passed as the callback, so the prep screen is rebuilt from
        // the edited deck. The tutorial flag is true only in the EditDeck and Prep3a tutorial
        // states.
        Singleton<EditDeckController>.Instance.ShowEditDeck(PopulatePreparationPopup, inTutorialRevamp);
    }

	public void ShowBank()
	{
		BankScreenController.Instance.Show();	
	}

	public void OnClickBE()
	{
		DuelScreenController.Instance.ClickBattleEnergyRefill();
	}
	
	public void CheckNews()
	{
        BridaFenManager.GetInstance().CancelFetchImages();
		PlayerInfoScript.GetInstance().CheckUnreadNews();
	}

	/// <summary>
	/// Starts a download for the first node in the shown world that has a queued friend ID, but
	/// only while no other download is running.
	/// </summary>
	private void CheckForFriendMapIcons()
	{
		if (mDownloadingFriendIconForNode != null)
		{
			return;	
		}
		
		List<QuestMapNode> currentWorldNodes = MapNodes[mWorldOnScreen];
		foreach (QuestMapNode node in currentWorldNodes)
		{
			if (node.WaitingToLoadFriendIconId != null && node.WaitingToLoadFriendIconId.Length > 0)
			{
				mDownloadingFriendIconForNode = node;
				BridaFenManager.GetInstance().FetchFacebookIconById(FetchFacebookIconCallback,
					node.WaitingToLoadFriendIconId);
				break;	
			}	
		}
	}
	
	/// <summary>
	/// Applies the downloaded image only if the node's world is still on screen and the request
	/// succeeded. In every case it clears the in-flight node, so the next queued portrait can
	/// start.
	/// </summary>
	private void FetchFacebookIconCallback(System.Object resultObj)
	{
		if (mDownloadingFriendIconForNode.GetQuestData().World - 1 == mWorldOnScreen)
		{
			BridaFenInterface.BridaFenBinaryResult result = resultObj as BridaFenInterface.BridaFenBinaryResult;
			if (result.mResult == BridaFenInterface.ServerResultCode.Success)
			{
				UITexture tex = mDownloadingFriendIconForNode.FriendPortrait;
		        mDownloadingFriendIconForNode.ReleaseFriendPortrait();
		        mDownloadingFriendIconForNode.FriendPortraitObject.SetActive(true);
				if (PlayerInfoScript.GetInstance().IsQuestUnlocked(mDownloadingFriendIconForNode.GetQuestData()))
				{
					mDownloadingFriendIconForNode.LockedFriendNodeObject.SetActive(false);
				}
				else
				{
					mDownloadingFriendIconForNode.LockedFriendNodeObject.SetActive(true);
				}
	
				
				mDownloadingFriendIconForNode.DisplayedFriendId = mDownloadingFriendIconForNode.WaitingToLoadFriendIconId;
				mDownloadingFriendIconForNode.WaitingToLoadFriendIconId = null;
	
				// LoadImage resizes the 1 by 1 texture to the decoded image.
				Texture2D texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
				texture.LoadImage(result.mBinarydata);
				
				tex.mainTexture = texture;
				mDownloadingFriendIconForNode.DownloadedPortrait = texture;
			}
		}
		
		mDownloadingFriendIconForNode = null;
	}
	
	/// <summary>
	/// Cancels pending image fetches and clears portraits and queued IDs on every node in every
	/// world.
	/// </summary>
	public void UnloadAllFriendIcons()
	{
        BridaFenManager.GetInstance().CancelFetchImages();
		
		for (var ff = 0; ff < MapNodes.Length; ++ff)
		{
			foreach (QuestMapNode node in MapNodes[ff])
			{
		        node.ReleaseFriendPortrait();
				node.FriendPortraitObject.SetActive(false);
				node.LockedFriendNodeObject.SetActive(false);
				node.DisplayedFriendId = null;
				node.WaitingToLoadFriendIconId = null;
			}
		}
	}

    /// <summary>
    /// Turns bonus markers on or off on every node. Turning them on also stores stage 5005 with an
    /// end value of 60 plus the time since startup.
    /// </summary>
    public void SetBonusStageOn(bool toggle)
    {
        mShowingBonusStage = toggle;
        if(toggle)
        {
            var data = new BridaFenInterface.BonusStageInfo();
            data.mStageID = 5005;
            data.mSecondsUntilEnd = (int)(60 + Time.realtimeSinceStartup);
            PlayerInfoScript.GetInstance().StateData.mBonusStageInfo = data;
        }
        foreach (var nodeGroup in MapNodes)
        {
            foreach (var node in nodeGroup)
            {
                node.SetBonusState(toggle);
            }
        }
    }

    /// <summary>
    /// Clears bonus markers on all nodes, but only while bonus info exists.
    /// </summary>
    public void ClearBonusStage()
    {
        if (PlayerInfoScript.GetInstance().StateData.mBonusStageInfo != null)
        {
            BridaFenInterface.BonusStageInfo bonusInfo = PlayerInfoScript.GetInstance().StateData.mBonusStageInfo;
            foreach (var nodeGroup in MapNodes)
            {
                foreach (var node in nodeGroup)
                {
                    node.SetBonusState(false);
                }
            }
        }
    }

    /// <summary>
    /// Marks a random unlocked quest node in the shown world as the bonus node. This happens only
    /// when bonus info says a stage is available, the world is unlocked and time remains. Returns
    /// whether a node was marked.
    /// </summary>
    public bool CheckBonusStageAvailablity()
    {
        if (PlayerInfoScript.GetInstance().StateData.mBonusStageInfo != null && PlayerInfoScript.GetInstance().StateData.mBonusStageInfo.isStageAvailable())
        {
            BridaFenInterface.BonusStageInfo bonusInfo = PlayerInfoScript.GetInstance().StateData.mBonusStageInfo;

            if (PlayerInfoScript.GetInstance().IsWorldUnlocked(mWorldOnScreen + 1))
            {
                // take nodes on the current world
                List<QuestMapNode> nodes = MapNodes[mWorldOnScreen];

                // find the random unlocked one
                int rand = UnityEngine.Random.Range(0, nodes.Count);
                // Random draws repeat until they land on an unlocked quest.
                while (!(PlayerInfoScript.GetInstance().IsQuestUnlocked(nodes[rand].GetQuestData())))
                {
                    rand = UnityEngine.Random.Range(0, nodes.Count);
                }

                QuestMapNode targetNode = nodes[rand];
                if (PlayerInfoScript.GetInstance().StateData.BonusStageTimeRemaining > 0)
                {
                    targetNode.SetBonusState(true);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Picks five distinct spawn names from Spawn01 to Spawn12 and stores them in StateData.
    /// Duplicates are avoided by redrawing each index until it differs from every earlier one.
    /// </summary>
    private void RandomizeBonusSpawnNodes()
    {
        // give a list of all nodes
        string[] allNodes = new string[12];
        for (int ii = 1; ii <= 12; ++ii)
        {
            // D2 pads to two digits, so 1 becomes "01". The names must match the crate GameObject
            // names.
            var iiStr = string.Format("{0:D2}", ii);
            allNodes[ii-1] = "Spawn" + iiStr;
        }

        int[] indexes = new int[5];
        indexes[0] = new System.Random().Next(0, allNodes.Length);
        indexes[1] = new System.Random().Next(0, allNodes.Length);
        indexes[2] = new System.Random().Next(0, allNodes.Length);
        indexes[3] = new System.Random().Next(0, allNodes.Length);
        indexes[4] = new System.Random().Next(0, allNodes.Length);
        while (indexes[0] == indexes[1])
        {
            // regenerate
            indexes[1] = new System.Random().Next(0, allNodes.Length);
        }
        while (indexes[0] == indexes[2] || indexes[1] == indexes[2])
        {
            // regenerate
            indexes[2] = new System.Random().Next(0, allNodes.Length);
        }
        while (indexes[0] == indexes[3] || indexes[1] == indexes[3] || indexes[2] == indexes[3])
        {
            // regenerate
            indexes[3] = new System.Random().Next(0, allNodes.Length);
        }
        while (indexes[0] == indexes[4] || indexes[1] == indexes[4] || indexes[2] == indexes[4] || indexes[3] == indexes[4])
        {
            // regenerate
            indexes[4] = new System.Random().Next(0, allNodes.Length);
        }

        string[] spawnNodes = new string[5];
        for (int ii = 0; ii < spawnNodes.Length; ++ii)
        {
            spawnNodes[ii] = allNodes[indexes[ii]];
        }

        PlayerInfoScript.GetInstance().StateData.mBonusSpawns = spawnNodes;
    }

    /// <summary>
    /// The shared instance is cleared only if it still refers to this object.
    /// </summary>
    private void OnDestroy()
    {
        if (this == Singleton<QuestMapController>.m_Instance)
            Singleton<QuestMapController>.m_Instance = null;
    }
}
