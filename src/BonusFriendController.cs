/*
 * Shows a scrollable list of the player's friends for sending bonus invites, with at most five
 * counted as sent. When the object is enabled, Show either asks BridaFenInterface for the first 50
 * friends or, for other login types, shows the Facebook button. The fetch callback puts logged-in
 * friends first and splits the list into pages of eight. Update then passes the slice visible in
 * the scroll view to a UIBonusFriendGrid, together with the invite count and the ids already sent.
 * OnDisable resets the pages, the grid and the scroll position, so the next enable starts from
 * scratch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// For BridaFen platform ONLY
public class BonusFriendController : Singleton<BonusFriendController> {
    
    const int PAGE_SIZE = 8;
    /// <summary>
    /// Once mCurrInvites reaches this value, the grid is told that no more invites can be sent.
    /// Reaching it exactly also calls MaxBonusInvitesSent once.
    /// </summary>
    private const int MAX_INVITES = 5;

    public Transform FriendListItemPrefab;
    public UIGrid FriendListGrid;
    public UILabel NoFriendsLabel;
    public UILabel FriendInviteCountLabel;
    public UIPlayTween ShowTween;
    public GameObject[] InviteTicks = new GameObject[9];
    public GameObject[] InviteRewardCheckmarks = new GameObject[3];
    public Transform FriendsListSpawnParent;
    public UIPanel FriendsListScrollPanel;
    public UIScrollView FriendsListScrollView;
    public GameObject FacebookButton;
    /// <summary>
    /// Captured in Start from the scroll panel's local position, and restored onto the scroll view
    /// by Reset.
    /// </summary>
    private Vector3 mScrollViewStartPos;

    private class FriendPage
    {
        public int mPageIndex;
        public List<BridaFenInterface.FriendEntry> mEntries = new List<BridaFenInterface.FriendEntry>();
        public bool IsLastPage()
        {
            // A page is the last one when it is empty or shorter than mPageSize. With size 8, a
            // page of 3 entries is last and a full page of 8 is not. While mPageSize is still -1,
            // only an empty page counts as last.
            return mEntries.Count == 0 || Singleton<BonusFriendController>.Instance.mPageSize > mEntries.Count;
        }
    }

    private List<BridaFenInterface.FriendEntry> mFriendsList = new List<BridaFenInterface.FriendEntry>();
    private UIBonusFriendGrid mFriendsGrid = new UIBonusFriendGrid();
    private List<FriendPage> mFetchedPages = new List<FriendPage>();
    private int mFetchingPageIndex = -1;
    /// <summary>
    /// Stays -1 until ParsePages sets it to PAGE_SIZE, and Reset puts it back to -1. While it is
    /// -1, GetPageContainingIndex returns -1.
    /// </summary>
    private int mPageSize = -1;
    private int mCurrInvites = 0;

    /// <summary>
    /// Ids of friends already invited, passed to the grid on each Update so rows can show their
    /// sent state.
    /// </summary>
    private List<string> mInvites = new List<string>();


    void Start()
    {
        if(FriendsListScrollPanel != null)
        {
            mScrollViewStartPos = FriendsListScrollPanel.transform.localPosition;
        }
        mInvites = new List<string>();
        mFriendsGrid.Init(FriendsListSpawnParent, FriendsListScrollPanel, FriendsListScrollView, FriendListItemPrefab);
    }

    /// <summary>
    /// Unity calls Awake, then OnEnable, then Start on first activation. Show therefore runs before
    /// Start has set up the grid and stored the scroll start position.
    /// </summary>
    void Awake()
    {
        mCurrInvites = 0;
    }

    void OnEnable()
    {
        Show();
    }

    void Update()
    {
        // Nothing is drawn until ParsePages has produced a non-empty first page.
        if(mFetchedPages == null || mFetchedPages.Count == 0 || mFetchedPages[0].mEntries.Count == 0)
        {
            return;
        }

        int desiredMinIndex, desiredMaxIndex;

        mFriendsGrid.GetVisibleEntryBounds(out desiredMinIndex, out desiredMaxIndex);
        List<int> potentialPages = new List<int>();
        int currDesiredPage = GetPageContainingIndex(desiredMinIndex);
        potentialPages.Add(currDesiredPage);
        potentialPages.Add(currDesiredPage+1);
        if(currDesiredPage > 0)
        {
            potentialPages.Add(currDesiredPage-1);
        }

        List<BridaFenInterface.FriendEntry> desiredEntries = new List<BridaFenInterface.FriendEntry>();

        // The visible window can run past the end of the list, so the loop stops at the last
        // friend. With 10 friends and a window of 3..11, it collects entries 3..9.
        for(int i = desiredMinIndex; i <= desiredMaxIndex; i++)
        {
            BridaFenInterface.FriendEntry currEntry;
            if(i < mFriendsList.Count)
            {
                currEntry = mFriendsList[i];
            }
            else
            {
                break;
            }

            desiredEntries.Add(currEntry);
        }

        mFriendsGrid.Update(desiredEntries, mFriendsList, mCurrInvites >= MAX_INVITES, mInvites);

        if(FriendInviteCountLabel != null)
        {
            FriendInviteCountLabel.gameObject.SetActive(true);
            // For example, 1 gives "1/5 request sent" and 3 gives "3/5 requests sent".
            FriendInviteCountLabel.text = string.Empty + mCurrInvites.ToString() + "/" + MAX_INVITES + " " + (mCurrInvites == 1 ? "request" : "requests") + " sent";
        }     
    }

    private BridaFenInterface.FriendEntry GetEntry(int index)
    {
        foreach(FriendPage page in mFetchedPages)
        {
            if(page.mEntries.Count == 0)
            {
                continue;
            }
            // Page bounds come from IndexOf in mFriendsList, which works because ParsePages fills
            // each page with a contiguous run of that list. An index outside every page returns
            // null.
            int pageMin = mFriendsList.IndexOf(page.mEntries[0]);
            int pageMax = mFriendsList.IndexOf(page.mEntries[page.mEntries.Count-1]);
            if(index >= pageMin && index <= pageMax)
            {
                return page.mEntries[index - pageMin];
            }
        }
        return null;
    }

    private FriendPage GetFetchedPage(int index)
    {
        return mFetchedPages.Find(page => page.mPageIndex == index);
    }

    private bool PageFetched(int index)
    {
        return GetFetchedPage(index) != null;
    }

    public void Show()
    {    
        // Old rows under FriendListGrid are removed before either branch runs.
        FriendListGrid.transform.DestroyAllChildren();
        if(BridaFenManager.GetInstance().GetLoginType() == BridaFenManager.LoginType.LOGIN_FACEBOOK)
        {
            if(NoFriendsLabel != null)
            {
                NoFriendsLabel.text = "Add friends on Facebook for rewards";
                NoFriendsLabel.gameObject.SetActive(false);
            }

            if(FacebookButton != null)
            {
                FacebookButton.SetActive(false);
            }
            
            LoadIconController.Show();
            BridaFenInterface.FetchFriendsListRequest request = new BridaFenInterface.FetchFriendsListRequest();
            request.mStartIndex = 0;
            // One call covers friends 0 to 49. All paging below is done locally on this single
            // result.
            request.mCount = 50;
            BridaFenInterface.CallFetchFriendsList(FetchFriendsListCallback, request);
        }
        else
        {
            if(NoFriendsLabel != null)
            {
                NoFriendsLabel.gameObject.SetActive(false);
            }

            if(FacebookButton != null)
            {
                FacebookButton.SetActive(true);
            }
            
            if(ShowTween != null)
            {
                ShowTween.SendClick();
            }
        }
    }

    private void FetchFriendsListCallback(object resultObj)
    {
        LoadIconController.Hide();

        // This runs before the result is checked, so it also happens when the fetch fails.
        BridaFenInterface.OkToUpdateUserData();
        
        BridaFenInterface.FetchFriendsListResult result = resultObj as BridaFenInterface.FetchFriendsListResult;
        // On failure the earlier list and pages are kept, and the grid is not repositioned.
        if(result.mResult != BridaFenInterface.ServerResultCode.Success)
        {
            return;
        }

        if(result.mEntries.Count > 0)
        {
            if(NoFriendsLabel != null)
            {
                NoFriendsLabel.gameObject.SetActive(false);
            }

            mFriendsList.Clear();

            List<BridaFenInterface.FriendEntry> listOfNoLogin = new List<BridaFenInterface.FriendEntry>();
            List<BridaFenInterface.FriendEntry> listOfLogin = new List<BridaFenInterface.FriendEntry>();

            foreach(BridaFenInterface.FriendEntry entry in result.mEntries)
            {
                // A gamer id of zero or less is treated as a friend who has not logged in. Both
                // groups keep the order in which they were received.
                if(entry.mGamerId <= 0)
                {
                    listOfNoLogin.Add(entry);
                }
                else
                {
                    listOfLogin.Add(entry);
                }
            }
            
            // list of logged in friends first, then not logged in friends
            mFriendsList.AddRange(listOfLogin);
            mFriendsList.AddRange(listOfNoLogin);

            ParsePages();
        }
        else
        {
            if(NoFriendsLabel != null)
            {
                // An empty result only shows the no-friends label and leaves mFriendsList as it
                // was.
                NoFriendsLabel.gameObject.SetActive(true);
            }
        }

        int x = PlayerInfoScript.GetInstance().SaveData.FriendInvitesAccepted;
        OnTabChange();
    }

    void OnDisable()
    {
        Reset();
    }

    public void Reset()
    {
        // Clearing the pages makes Update return early until the next successful fetch. This
        // method uses the scroll panel and scroll view without null checks.
        mFetchedPages.Clear();
        mFetchingPageIndex = -1;
        mPageSize = -1;        
        mFriendsGrid.Reset();
        FriendsListScrollPanel.clipOffset = Vector2.zero;
        FriendsListScrollView.transform.localPosition = mScrollViewStartPos;
    }

    public void OnTabChange()
    {
        FriendListGrid.Reposition();
    }

    public void OnClickFacebookUpgrade()
    {
        PlayerInfoScript.GetInstance().AcceptUpgradeAccount();
    }

    private int GetPageContainingIndex(int index)
    {
        if(mPageSize < 1)
        {
            return -1;
        }
        // Examples: index 0 gives page 0, 8 gives 7/8 = 0, 9 gives 1, and 17 gives 2.
        if(index < 1)
        {
            return 0;
        }
        return (index - 1) / mPageSize;
    }

    private void ParsePages()
    {
        if(mFriendsList == null || mFriendsList.Count == 0)
        {
            return;
        }
        else
        {
            mPageSize = PAGE_SIZE;
        }

        int newPageIndex = 0;
        FriendPage newPage = new FriendPage();
        newPage.mPageIndex = newPageIndex;
        mFetchingPageIndex = 0;
        if(mFetchedPages != null)
        {
            mFetchedPages.Clear();
        }        
        for(int i = 0; i < mFriendsList.Count; i++)
        {
            // A new page starts at every multiple of 8, and the final partial page is added when i
            // reaches the last index. For example, 19 friends become pages of 8, 8 and 3.
            if(i != 0 && i % PAGE_SIZE == 0)
            {
                mFetchedPages.Add(newPage);
                newPageIndex++;
                mFetchingPageIndex = newPageIndex;
                newPage = new FriendPage();
                newPage.mPageIndex = newPageIndex;
            }
            newPage.mEntries.Add(mFriendsList[i]);
            if((i+1) == mFriendsList.Count)
            {
                mFetchedPages.Add(newPage);
            }
        }
        // All pages are built in this one pass, so the fetching index goes back to -1.
        mFetchingPageIndex = -1;
    }

    public void FriendInviteSent(string id)
    {
        mCurrInvites++;
        // This fires only on the call that brings the count to exactly MAX_INVITES, and later
        // calls do not fire it again.
        if(mCurrInvites == MAX_INVITES)
        {
            StageResultController.Instance.MaxBonusInvitesSent();
        }
        mInvites.Add(id);
    }

    void OnDestroy()
    {
        // The singleton is cleared only if it refers to this object, so destroying a second copy
        // leaves the active one in place.
        if(m_Instance == this)
        {
            m_Instance = null;
        }
    }
}
