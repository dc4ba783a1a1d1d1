/*
 * Runs the chest screen. Awake records each chest group's position; RefreshText either shows the
 * special chest with its name and expiry, or hides it and shifts the remaining groups; Update
 * keeps the key and coin counters current while the screen is visible. OnChestClicked checks
 * silver keys for the standard chest and routes coin chests through a purchase prompt, then
 * ConfirmGachaSpin sends the spin. OpenChestCallback locks input and hands the rewards to
 * GachaOpenSequencer; OnItemRewardComplete refetches the gacha list, and mReadyToSpin blocks
 * clicks until it returns.
 */
using UnityEngine;
using System;

/** 
    Gacha Screen Controller

    Controller for the 'Gacha' (chest) page. Serves three main purposes:
    -show/hide the page
    -send spin request to the server
    -play reward animations
**/
public class GachaScreenController : Singleton<GachaScreenController>
{
	public UIPlayTween ShowTween;
	public UIPlayTween StandardChestOpenTween;
	public UIPlayTween PremiumChestOpenTween;
    public UIPlayTween SpecialChestOpenTween;
    /// <summary>
    /// Indexed by GachaType cast to int, with length GachaType.Count, so the enum order must match
    /// the scene's chest groups.
    /// </summary>
    public Transform[] ChestGroups = new Transform[(int)BridaFenInterface.GachaType.Count];

	public UILabel SilverKeyCount;
	public UILabel PremiumCoinCount;
	public UILabel SpecialCoinCount;

	public GameObject StandardChestEventGroup;
	public UILabel StandardChestEventName;
	public UILabel StandardChestEventTimer;

	public GameObject PremiumChestEventGroup;
	public UILabel PremiumChestEventName;
	public UILabel PremiumChestEventTimer;

	public UILabel SpecialChestEventName;
	public UILabel SpecialChestEventTimer;
    public UILabel SpecialChestName;
    public UILabel SpecialChestDescTitle;
    public UILabel SpecialChestDesc;
    public UILabel SpecialChestExpire;

    // Descriptions under gacha options
    public UILabel StandardChestDesc;
    public UILabel PremiumChestDesc;

    /// <summary>
    /// Count stands for no chest chosen; OnChestClicked sets the real type, which ConfirmGachaSpin
    /// and OpenChestCallback read.
    /// </summary>
    private BridaFenInterface.GachaType mClickedGachaType = BridaFenInterface.GachaType.Count;
    private BridaFenInterface.ReceivedItem mRewardGear;
    private BridaFenInterface.ReceivedItem mRewardTreasure;
    /// <summary>
    /// Base layout for every reposition in RefreshText.
    /// </summary>
    private Vector3[] mOriginalChestPositions = new Vector3[(int)BridaFenInterface.GachaType.Count];

    private GachaOpenSequencer gachaOpenSqcr;
    /// <summary>
    /// False while the gacha list is refetched after a reward, so OnChestClicked ignores clicks.
    /// </summary>
    private bool mReadyToSpin = false;

    //Initialization
    void Awake()
    {
        for (int i = 0; i < (int)BridaFenInterface.GachaType.Count; i++)
        {
            mOriginalChestPositions[i] = ChestGroups[i].localPosition;
        }

        mReadyToSpin = true;
    }

    //Update Pages
	void Update()
	{
        // Counters refresh each frame, using PremiumCoinCount's active state as the visibility
        // test.
        if (PremiumCoinCount.gameObject.activeInHierarchy)
        {
            RefreshLabelContents();
        }
	}

	public void Show()
	{
		ShowTween.SendClick();
		RefreshText();
	}

    public void RefreshText()
    {
        // set the Special Chest text to use specified string.
        BridaFenInterface.GachaListEntry specialCoinGachaEntry = BridaFenInterface.GetGachaEntry(BridaFenInterface.GachaType.SpecialCoins);
        if (specialCoinGachaEntry != null)
        {
            ChestGroups[(int)BridaFenInterface.GachaType.SpecialCoins].gameObject.SetActive(true);
            // With the special chest present, all groups return to their recorded positions.
            for (int i = 0; i < (int)BridaFenInterface.GachaType.Count; i++)
            {
                ChestGroups[i].localPosition = mOriginalChestPositions[i];
            }

            SpecialChestName.text = specialCoinGachaEntry.mName;
            SpecialChestDescTitle.text = specialCoinGachaEntry.mName;
            SpecialChestDesc.text = specialCoinGachaEntry.mDescription;
            int expireSeconds = specialCoinGachaEntry.mEventTimeRemaining;
            int timerSeconds = expireSeconds % 60;
            int timerMinutes = (expireSeconds / 60) % 60;
            // Hours wrap at 24 here because days are shown separately: 90061 seconds prints "1D 1H
            // ", while 3725 seconds, under a day, prints "1H 2M ".
            int timerHour = (expireSeconds / (60 * 60)) % 24;
            int timerDay = (expireSeconds / (24 * 60  * 60));
            string outputText = String.Empty;
            if (expireSeconds >= (24 * 60 * 60))
            {
                outputText = timerDay.ToString() + "D " + timerHour.ToString() + "H ";
            }
            else
            {
                outputText = timerHour.ToString() + "H " + timerMinutes.ToString() + "M ";
            }

            SpecialChestExpire.text = "Expires in [00ff00]" + outputText + "[FFFFFF]";
        }
        else
        {
            ChestGroups[(int)BridaFenInterface.GachaType.SpecialCoins].gameObject.SetActive(false);
            // Every group shifts by half the current premium-to-standard gap. Standard at -200 and
            // premium at 0 give a gap of 200 and a 100-unit shift; integer division makes a gap of
            // 201 shift by 100 too.
            int gachaDiff = (int)(ChestGroups[(int)BridaFenInterface.GachaType.PremiumCoins].localPosition.x - ChestGroups[(int)BridaFenInterface.GachaType.Standard].localPosition.x);
            for (int i = 0; i < (int)BridaFenInterface.GachaType.Count; i++)
            {
                Vector3 newGachaPos = mOriginalChestPositions[i];
                newGachaPos.x += (gachaDiff / 2);
                ChestGroups[i].localPosition = newGachaPos;
            }
        }

        RefreshLabelContents();
	}

    private void RefreshLabelContents()
    {
        PlayerData saveData = PlayerInfoScript.GetInstance().SaveData;
        BridaFenInterface.GachaListEntry gachaEntry = BridaFenInterface.GetGachaEntry(BridaFenInterface.GachaType.Standard);
        // Owned silver keys against the standard chest cost, e.g. "3 / 5".
        SilverKeyCount.text = saveData.StandardKeys + " / " + gachaEntry.mCost;

        if (StandardChestDesc != null)
    	{
            StandardChestDesc.text = gachaEntry.mDescription;
		}

        gachaEntry = BridaFenInterface.GetGachaEntry(BridaFenInterface.GachaType.PremiumCoins);
        if (gachaEntry != null)
        {
            PremiumCoinCount.text = saveData.PremiumCoins + " / " + gachaEntry.mCost;

            if (PremiumChestDesc != null)
            {
                PremiumChestDesc.text = gachaEntry.mDescription;
            }
        }

        gachaEntry = BridaFenInterface.GetGachaEntry(BridaFenInterface.GachaType.SpecialCoins);
        if (gachaEntry != null)
        {
            SpecialCoinCount.text = saveData.PremiumCoins + " / " + gachaEntry.mCost;
        }
    }
	
    // Fetch updated gacha prices from server after reward animation
	public void OnItemRewardComplete()
	{
        // Spinning stays blocked until FetchGachaCallback has refreshed prices.
        mReadyToSpin = false;
        LoadIconController.Show();
        BridaFenInterface.OkToUpdateUserData();
        BridaFenInterface.FetchGachaListRequest request = new BridaFenInterface.FetchGachaListRequest();
        BridaFenInterface.CallFetchGachaList(FetchGachaCallback, request);	
	}	

    private void FetchGachaCallback(object resultObj)
    {
        // Whatever the result, the text is refreshed and spinning re-enabled.
        BridaFenInterface.OkToUpdateUserData(); 
        LoadIconController.Hide();
        RefreshText();
        mReadyToSpin = true;
    }

    public void OnClickStandard()
    {
        // Ignored until the tutorial is past THIRD_GEAR_REROLL_COMPLETED;
        // OnClickStandardAfterTutorial skips this check.
        if (TutorialController.GetInstance().GetTutorialState() <= TutorialController.TutorialState.THIRD_GEAR_REROLL_COMPLETED)
        {
            return;
        }
        OnClickStandardAfterTutorial();
    }

    public void OnClickStandardAfterTutorial()
    {
        OnChestClicked(BridaFenInterface.GachaType.Standard);
    }

    public void OnClickPremiumCoins()
    {
        OnChestClicked(BridaFenInterface.GachaType.PremiumCoins);
    }

    public void OnClickSpecialCoins()
    {
        OnChestClicked(BridaFenInterface.GachaType.SpecialCoins);
    }

    private void OnChestClicked(BridaFenInterface.GachaType type)
    {
        if (!mReadyToSpin)
        {
            return;
        }

        mClickedGachaType = type;
        BridaFenInterface.GachaListEntry entry = BridaFenInterface.GetGachaEntry(type);

        if (type == BridaFenInterface.GachaType.Standard)
        {
            // Only the standard chest checks its cost here; the coin chests pass their cost to the
            // purchase prompt along with ConfirmGachaSpin as its button callback.
            if (PlayerInfoScript.GetInstance().SaveData.StandardKeys < entry.mCost)
            {
                Singleton<SimplePopupController>.Instance.ShowMessage("Silver Chest", "You don't have enough Silver Keys to open this chest.");
            }
            else
            {
                ConfirmGachaSpin();
            }
        }
        else
        {
            Singleton<SimplePopupController>.Instance.ShowPurchasePrompt((type == BridaFenInterface.GachaType.PremiumCoins) ? "open the Gold Chest" :
                                                                                                                            "open the Special Chest", 
                                                                            entry.mCost,
                                                                            new SimplePopupController.PopupButtonCallback(ConfirmGachaSpin));
        }
    }

    private void ConfirmGachaSpin()
    {
        // Ended in OpenChestCallback before the result is checked.
        SLOTGame.GetInstance().StartAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_GACHA);
        BridaFenInterface.GachaSpinRequest request = new BridaFenInterface.GachaSpinRequest();
        request.mGachaType = mClickedGachaType;
        LoadIconController.Show();
        BridaFenInterface.CallGachaSpin(OpenChestCallback, request);
    }

    private void OpenChestCallback(object resultObj)
    {
        SLOTGame.GetInstance().EndAnalyticsTask(SLOTGame.AnalyticsTaskID.TASKID_GACHA);
        LoadIconController.Hide();
        BridaFenInterface.GachaSpinResult castedResult = resultObj as BridaFenInterface.GachaSpinResult;
        // A wrong result type or a failed spin returns with input unlocked and no animation.
        if (castedResult == null || castedResult.mResult != BridaFenInterface.ServerResultCode.Success)
        {
            return;
        }
        mRewardGear = castedResult.mReceivedGear;
        mRewardTreasure = castedResult.mReceivedTreasure;
        // Input is locked before the reward sequence starts.
        UICamera.LockInput();
        Singleton<GachaOpenSequencer>.Instance.TriggerGachaSequence(mClickedGachaType, mRewardGear, mRewardTreasure);
    }

    public void ShowBank()
    {
        Singleton<BankScreenController>.Instance.Show();
    }

    void OnDestroy()
    {
        // Clears the shared instance only if it still points here.
        if (m_Instance == this) m_Instance = null;
    }
}
