/*
 * Drives the friends panel. On Show it either prompts a non-Facebook player to log in, or, for
 * Facebook logins, chains two server calls (friend activity history, then the friends list) and
 * plays ShowTween only once the friends list arrives. The list is reordered so entries with a
 * positive mGamerId come first, then split by ParsePages into fixed-size FriendPage objects. Each
 * Update reads the visible index range from the UICustomFriendGrid and hands it the matching slice
 * of the full list. Bulk invite results reach the grid through mInvites, and OnDisable resets
 * paging and scroll position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendListController : Singleton<FriendListController>
{
    /// <summary>
    /// Entries per FriendPage; ParsePages copies it into mPageSize, which GetPageContainingIndex
    /// and IsLastPage read.
    /// </summary>
    private const int PAGE_SIZE = 8;

    //members
    
    public Transform FriendListItemPrefab;
    public Transform FriendActivityPrefab;
    public UIGrid FriendListGrid;
    public UIGrid FriendActivityGrid;
    public UILabel NoFriendsLabel;
    public UILabel NoFriendActivityLabel;
    public Transform PromotionObject;
    public Transform SectionAfterPromotionObject;
    public UILabel PromotionDurationLabel;
    public UILabel FriendInviteCountLabel;
    public GameObject FBButtonNoFriends;
    public GameObject FBButtonNoFriendsActivity;
    public UIToggle InviteRewardsTab;

    public UIPlayTween ShowTween;
    /// <summary>
    /// Authored y of the section below the promotion; Show restores it when the promotion is
    /// visible and otherwise moves the section up to the promotion's own y.
    /// </summary>
    private float mSectionAfterPromotionBasePos;

    public Transform FriendsListSpawnParent;
    public UIPanel FriendsListScrollPanel;
    public UIScrollView FriendsListScrollView;
    /// <summary>
    /// Indices into this list are what the grid's visible bounds and the paging math refer to.
    /// </summary>
    private List<BridaFenInterface.FriendEntry> mFriendsList = new List<BridaFenInterface.FriendEntry>(); //full list of entries
    private UICustomFriendGrid mFriendsGrid = new UICustomFriendGrid();
    private List<FriendPage> mFetchedPages = new List<FriendPage>(); //list of pages
    /// <summary>
    /// Tracks the page being built inside ParsePages and is -1 whenever ParsePages is not running;
    /// Reset also sets it to -1.
    /// </summary>
    private int mFetchingPageIndex = -1; //this is what is currently being fetched by the grid
    /// <summary>
    /// Stays -1 until ParsePages runs, which makes GetPageContainingIndex return -1.
    /// </summary>
    private int mPageSize = -1;

    // Set when the invite rewards tab should be opened on the next update
    private bool mJumpToInviteRewardsTab;
    /// <summary>
    /// Captured in Start so Reset can put the scroll view back at its top.
    /// </summary>
    private Vector3 mScrollViewStartPos = Vector3.zero;
    /// <summary>
    /// Ids sent by the last InviteAllFriends call, kept so FriendInviteCallback knows which entries
    /// and grid rows to mark as invited.
    /// </summary>
    private List<string> mInvites = null;
    public UIPlayTween HideTween;
    public GameObject InviteStack;
    /// <summary>
    /// One tick per accepted invite: indices below the invite count are lit, so any count of 9 or
    /// more lights all of them.
    /// </summary>
    public GameObject[] InviteTicks = new GameObject[9];
    /// <summary>
    /// One checkmark per three accepted invites, e.g. 7 invites give 7 / 3 = 2 lit checkmarks.
    /// </summary>
    public GameObject[] InviteRewardCheckmarks = new GameObject[3];

    //public methods

    public void JumpToInviteRewardsTab()
    {
        // Deferred to Update, which keeps the flag set across frames until the toggle reports
        // IsStarted.
        mJumpToInviteRewardsTab = true;
    }

    //start
    void Start()
    {
        if (FriendsListScrollPanel != null)
        {
            mScrollViewStartPos = FriendsListScrollPanel.transform.localPosition;
        }

        // The grid must be initialized here before Update calls into it.
        mFriendsGrid.Init(FriendsListSpawnParent, FriendsListScrollPanel, FriendsListScrollView, FriendListItemPrefab);
    }

    //awake
    void Awake()
    {
        // Read in Awake so it holds the scene layout before Show moves the section.
        mSectionAfterPromotionBasePos = SectionAfterPromotionObject.localPosition.y;
    }

    //update
    void Update()
    {
        if (mJumpToInviteRewardsTab && InviteRewardsTab.IsStarted())
        {
            // Cleared before sending so OnClick is delivered only once.
            mJumpToInviteRewardsTab = false;
            InviteRewardsTab.SendMessage("OnClick");
        }

        if (PromotionDurationLabel.gameObject.activeInHierarchy)
        {
            // Redraws the countdown every frame from the saved seconds while the label is visible.
            UpdateInvitePromotionTimer(PlayerInfoScript.GetInstance().SaveData.FriendInviteEventTimeUntilEnd);
        }

        // Before ParsePages has filled mFetchedPages, or after Reset cleared it, the grid is left
        // untouched.
        if ((mFetchedPages == null) || (mFetchedPages.Count == 0) ||
            (mFetchedPages[0].mEntries.Count == 0))
        {
            return;
        }

        int startingEntry;
        int endingEntry;
        mFriendsGrid.GetVisibleEntryBounds(out startingEntry, out endingEntry);

        //pages containing visible entries
        List<int> fetchQueue = new List<int>();
        // With 8 per page, starting index 17 gives (17 - 1) / 8 = 2, so pages 2, 3 and 1 are
        // queued.
        int curPageIndex = GetPageContainingIndex(startingEntry);
        fetchQueue.Add(curPageIndex);
        fetchQueue.Add(curPageIndex + 1); //forward by 1
        if (curPageIndex > 0)
        {
            fetchQueue.Add(curPageIndex - 1); //backward by 1
        }
        List<BridaFenInterface.FriendEntry> gridEntries = new List<BridaFenInterface.FriendEntry>();

        // Inclusive range, stopping at the end of the list: bounds 16..23 on a 19-entry list yield
        // entries 16..18.
        for (int i = startingEntry; i <= endingEntry; i++)
        {
            BridaFenInterface.FriendEntry entry;
            if (i < mFriendsList.Count)
            {
                entry = mFriendsList[i];
            }
            else
            {
                break;
            }
            gridEntries.Add(entry);
        }
        mFriendsGrid.Update(gridEntries, mFriendsList);
    }

    /// <summary>
    /// Maps a list index to an entry by finding each page's first and last entry in mFriendsList
    /// with IndexOf and checking the range; returns null when no page covers it.
    /// </summary>
    private BridaFenInterface.FriendEntry GetEntry(int index)
    {
        foreach (FriendPage page in mFetchedPages)
        {
            if (page.mEntries.Count == 0) continue;
            int firstEntry = mFriendsList.IndexOf(page.mEntries[0]);
            int lastEntry = mFriendsList.IndexOf(page.mEntries[page.mEntries.Count - 1]);
            if ((index >= firstEntry) && (index <= lastEntry))
            {
                return page.mEntries[index - firstEntry];
            }
        }
        return null;
    }

    private FriendPage GetFetchedPage(int index)
    {
        return mFetchedPages.Find(page => { return page.mPageIndex == index; });
    }

    private bool PageFetched(int index)
    {
        return GetFetchedPage(index) != null;
    }

    private void UpdateInvitePromotionTimer(int secondsLeft)
    {
        // Hours do not wrap at 24: 3725 seconds gives 1 h, 62 % 60 = 2 min, 5 s, shown as
        // "1:02:05"; 90000 seconds shows "25:00:00".
        int timerSeconds = secondsLeft % 60;
        int timerMinutes = (secondsLeft / 60) % 60;
        int timerHours = secondsLeft / (60 * 60);
        PromotionDurationLabel.text = timerHours.ToString() + ":" + timerMinutes.ToString("D2") + ":" + timerSeconds.ToString("D2");
    }
    
    public void Show()
    {
        int inviteSecondsLeft = PlayerInfoScript.GetInstance().SaveData.FriendInviteEventTimeUntilEnd;
        // Zero or fewer seconds hides the promotion and moves the next section up to where the
        // promotion sits, closing the gap.
        if (inviteSecondsLeft > 0)
        {
            PromotionObject.gameObject.SetActive(true);
            SectionAfterPromotionObject.localPosition = new Vector2(SectionAfterPromotionObject.localPosition.x, mSectionAfterPromotionBasePos);
            UpdateInvitePromotionTimer(inviteSecondsLeft);
        }
        else
        {
            PromotionObject.gameObject.SetActive(false);
            SectionAfterPromotionObject.localPosition = new Vector2(SectionAfterPromotionObject.localPosition.x, PromotionObject.localPosition.y);
        }

        FriendListGrid.transform.DestroyAllChildren();
        FriendActivityGrid.transform.DestroyAllChildren();

        // For Facebook logins the panel tween plays later, in FetchFriendsListCallback.
        if (BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK)
        {
            NoFriendsLabel.text = "Add friends on Facebook for rewards";
            NoFriendActivityLabel.text = "You have no recent friend activities";
            NoFriendsLabel.gameObject.SetActive(false);
            NoFriendActivityLabel.gameObject.SetActive(false);
            FBButtonNoFriends.SetActive(false);
            FBButtonNoFriendsActivity.SetActive(false);
            // Hidden again in FetchFriendsListCallback, after the second of the two chained
            // requests.
            LoadIconController.Show();

            BridaFenInterface.FetchFriendActivityHistoryRequest request = new BridaFenInterface.FetchFriendActivityHistoryRequest();
            BridaFenInterface.CallFetchFriendActivityHistory(FetchFriendActivityCallback, request);
        }
        else
        {
            NoFriendsLabel.text = "Log in with Facebook to view your friends";
            NoFriendActivityLabel.text = "Log in with Facebook to view your friends";
            NoFriendsLabel.gameObject.SetActive(false);
            NoFriendActivityLabel.gameObject.SetActive(false);
            FBButtonNoFriends.SetActive(true);
            FBButtonNoFriendsActivity.SetActive(true);

            // Other logins get zeroed invite rewards and the panel tween at once, with no server
            // call.
            PopulateInviteRewards();
            ShowTween.SendClick();
        }

    }

    //fetch friend activities
    private void FetchFriendActivityCallback(object resultObj)
    {
        BridaFenInterface.OkToUpdateUserData();
        BridaFenInterface.FetchFriendActivityHistoryResult castedResult = (BridaFenInterface.FetchFriendActivityHistoryResult)resultObj;
        // A failed activity fetch is only logged; the friends list is still requested below.
        if (castedResult.mResult != BridaFenInterface.ServerResultCode.Success)
        {
            Debug.Log("FetchFriendsListCallback result = " + castedResult.mResult);
        }
        else if (castedResult.mEntries.Count > 0)
        {
            NoFriendActivityLabel.gameObject.SetActive(false);

            // Becomes true at the first entry whose mType is 2 with time left before expiry;
            // InviteStack is shown only then.
            bool inviteActive = false;
            foreach (BridaFenInterface.FriendActivityEntry entry in castedResult.mEntries)
            {
                Transform item = FriendActivityGrid.transform.InstantiateAsChild(FriendActivityPrefab);
                FriendActivityItem itemScript = item.GetComponent<FriendActivityItem>();
                itemScript.Populate(entry);
                if (!inviteActive)
                {
                    inviteActive = (entry.mType == 2 && entry.mSecondsUntilExpire > 0);
                }
            }

            if (InviteStack != null)
            {
                InviteStack.SetActive(inviteActive);
            }
        }
        else
        {
            NoFriendActivityLabel.gameObject.SetActive(true);
        }

        //request friends list after activities are added
        BridaFenInterface.FetchFriendsListRequest request = new BridaFenInterface.FetchFriendsListRequest();
        request.mStartIndex = 0;
        // Requests from index 0 with a count of 50.
        request.mCount = 50;
        BridaFenInterface.CallFetchFriendsList(FetchFriendsListCallback, request);
    }

    //fetch friends list
    private void FetchFriendsListCallback(object resultObj)
    {
        // Hidden before the result check, so a failed fetch clears the load icon but returns
        // without ShowTween or the invite display.
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();
        BridaFenInterface.FetchFriendsListResult castedResult = (BridaFenInterface.FetchFriendsListResult)resultObj;
        if (castedResult.mResult != BridaFenInterface.ServerResultCode.Success)
        {
            return;
        }

        BridaFenInterface.mFriendsList = castedResult.mEntries;



        ShowTween.SendClick();
        if (castedResult.mEntries.Count > 0)
        {
            NoFriendsLabel.gameObject.SetActive(false);
            mFriendsList.Clear();
            List<BridaFenInterface.FriendEntry> offlineFriends = new List<BridaFenInterface.FriendEntry>();
            List<BridaFenInterface.FriendEntry> onlineFriends = new List<BridaFenInterface.FriendEntry>();
            foreach (BridaFenInterface.FriendEntry entry in castedResult.mEntries)
            {
                // Entries with mGamerId of zero or less go after positive ones, keeping server
                // order in each group: ids [0, 5, -1, 9] become [5, 9, 0, -1].
                if (entry.mGamerId <= 0)
                {
                    offlineFriends.Add(entry);
                }
                else
                {
                    onlineFriends.Add(entry);
                }
            }
            mFriendsList.AddRange(onlineFriends);
            mFriendsList.AddRange(offlineFriends);
            ParsePages();

        }
        else
        {
            NoFriendsLabel.gameObject.SetActive(true);
        }

        int numInvites = PlayerInfoScript.GetInstance().SaveData.FriendInvitesAccepted;
        // NGUI color tags make the count green and the rest white; "friend" is singular only for
        // exactly 1.
        FriendInviteCountLabel.text = "You have invited [00FF00]" + numInvites.ToString() +
            (numInvites == 1 ? "[FFFFFF] friend" : "[FFFFFF] friends") + " so far.";

        for (int i = 0; i < InviteTicks.Length; i++)
        {
            InviteTicks[i].SetActive(i < numInvites);
        }

        for (int i = 0; i < InviteRewardCheckmarks.Length; i++)
        {
            InviteRewardCheckmarks[i].SetActive(i < numInvites / 3);
        }

        // Repositions both grids now that rows were added; PopulateInviteRewards leaves Facebook
        // logins untouched.
        OnTabChange();
    }

    void OnDisable()
    {
        // Clearing pages on disable makes Update idle until the next ParsePages.
        Reset();
    }

    public void Reset()
    {
        mFetchedPages.Clear();
        mFetchingPageIndex = -1;
        mPageSize = -1;
        mFriendsGrid.Reset();
        FriendsListScrollPanel.clipOffset = Vector2.zero;
        FriendsListScrollView.transform.localPosition = mScrollViewStartPos;
    }

    public void OnTabChange()
    {
        FriendActivityGrid.Reposition();
        FriendListGrid.Reposition();
        PopulateInviteRewards();
    }

    public void PopulateInviteRewards()
    {
        // Non-Facebook players always see zero invites, with every tick and checkmark off.
        if (BridaFenManager.GetInstance().GetLoginType() != BridaFenManager.LoginType.LOGIN_FACEBOOK)
        {
            int numInvites = 0;
            FriendInviteCountLabel.text = "You have invited [00FF00]" + numInvites.ToString() +
                (numInvites == 1 ? "[FFFFFF] friend" : "[FFFFFF] friends") + " so far.";

            for (int i = 0; i < InviteTicks.Length; i++)
            {
                InviteTicks[i].SetActive(i < numInvites);
            }

            for (int i = 0; i < InviteRewardCheckmarks.Length; i++)
            {
                InviteRewardCheckmarks[i].SetActive(i < numInvites / 3);
            }
        }
    }

    public void OnClickFacebookUpgrade()
    {
        PlayerInfoScript.GetInstance().AcceptUpgradeAccount();
    }

    private int GetPageContainingIndex(int index)
    {
        if (mPageSize < 1) return -1;
        // Index 0 or below maps to page 0, otherwise (index - 1) / mPageSize, e.g. index 9 with 8
        // per page gives 1.
        if (index < 1) return 0;
        return (index - 1) / mPageSize;
    }

    //parse pages
    private void ParsePages()
    {
        if (mFriendsList == null || mFriendsList.Count <= 0)
            return;

        mPageSize = PAGE_SIZE;

        int pageIndex = 0;
        FriendPage page = new FriendPage();
        page.mPageIndex = pageIndex;
        mFetchingPageIndex = 0;
        if (mFetchedPages != null)
        {
            mFetchedPages.Clear();
        }

        //splits the full list according to page size
        for (int i = 0; i < mFriendsList.Count; i++)
        {
            // A page closes each time i reaches a multiple of PAGE_SIZE, and the open page is
            // added after the last entry: 19 entries give pages 0, 1, 2 holding 8, 8 and 3.
            if (i != 0 && (i % PAGE_SIZE) == 0)
            {
                mFetchedPages.Add(page);
                pageIndex++;
                mFetchingPageIndex = pageIndex;
                page = new FriendPage();
                page.mPageIndex = pageIndex;
            }

            page.mEntries.Add(mFriendsList[i]);

            if (i + 1 == mFriendsList.Count)
            {
                mFetchedPages.Add(page);
            }
        }
        mFetchingPageIndex = -1;
    }

    public void InviteAllFriends()
    {
        if (mFriendsList == null || mFriendsList.Count <= 0)
        {
            return;
        }

        if (mInvites != null)
        {
            mInvites.Clear();
        }
        mInvites = new List<string>();

        // Only NotInvited entries are collected; if none remain, no request is sent and the load
        // icon stays hidden.
        foreach (BridaFenInterface.FriendEntry entry in mFriendsList)
        {
            if (entry.mInviteState == BridaFenInterface.FriendInviteState.NotInvited)
            {
                mInvites.Add(entry.mId);
            }
        }

        if (mInvites.Count <= 0)
        {
            return;
        }

        LoadIconController.Show();
        BridaFenInterface.FriendInviteRequest request = new BridaFenInterface.FriendInviteRequest();
        request.mPlayerIDList = mInvites;
        BridaFenInterface.CallMultiFriendInvite(FriendInviteCallback, request);
    }

    private void FriendInviteCallback(object resultObj)
    {
        LoadIconController.Hide();
        BridaFenInterface.OkToUpdateUserData();
        BridaFenInterface.FriendInviteResult castedResult = (BridaFenInterface.FriendInviteResult)resultObj;
        if (castedResult.mResult != BridaFenInterface.ServerResultCode.Success)
        {
            return;
        }

        // Marks every entry whose id was sent, then the grid updates its rows to match.
        foreach (BridaFenInterface.FriendEntry entry in mFriendsList)
        {
            foreach (string invitedId in mInvites)
            {
                if (entry.mId == invitedId)
                {
                    entry.mInviteState = BridaFenInterface.FriendInviteState.AlreadyInvited;
                }
            }
        }

        mFriendsGrid.UpdateInviteStatus(mInvites, BridaFenInterface.FriendInviteState.AlreadyInvited);
    }

    public void HidePanel()
    {
        if (HideTween != null)
        {
            HideTween.SendClick();
        }
    }

    void OnDestroy()
    {
        // Clears the shared instance only if it still points here, so a newer instance is not
        // unset.
        if (m_Instance == this) m_Instance = null;
    }

    private class FriendPage
    {
        public int mPageIndex;
        public List<BridaFenInterface.FriendEntry> mEntries = new List<BridaFenInterface.FriendEntry>();
        public bool IsLastPage()
        {
            // Last when empty or holding fewer entries than mPageSize, e.g. 3 of 8.
            return ((mEntries.Count == 0) || (Singleton<FriendListController>.Instance.mPageSize > mEntries.Count));
        }
    }
}
