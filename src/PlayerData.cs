/*
 * Stores a player's saved profile as a value type: currencies, progress indices, owned pirates,
 * ships and crafts, tutorial and sound flags, news, gifts and PvP statistics. Timers are kept as
 * private deadlines on Time.realtimeSinceStartup; setters turn a remaining-seconds count into a
 * deadline and getters turn it back. Battle energy is derived from its deadline using the max
 * energy and per-point recovery time from KeyValuesDataManager. Setting WeeklyRepPoints also
 * recomputes the weekly reset deadline and the current leaderboard reward set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public struct PlayerData
{
    public const int PLAYERINFO_VERSION = 1;

    public int version;
    
    public string PlayerName;
    
    public int XP;
    
    public int Coins;
    
    public int PremiumCoins;

    public int StandardKeys;

    public int HighlightedShipIndex;

    public int ViewingWorldIndex;

    public int TopCompletedQuestIndex;

    public int TopUnlockedWorldIndex;

    public List<int> QuestStars;
    
    public List<Pirate> Pirates;
    
    public List<Ship> Ships;
    
    public List<CraftQuantity> CraftQuantities;
    
    public int TutorialState;
    
    public bool PvpTutorialFinished;
    
    public bool BlacksmithTutorialFinished;
    
    public bool AbilityTutorialShown;

    public int RepPoints;

    public int PlayerRank;

    public List<int> ReadNewsItems;
    
    public bool AnyUnreadNews;

    //Gifts
    public List<BridaFenInterface.UnclaimedGift> Gifts;

    public int LastTimeAttacked;

    public int LastTimeAttackChecked;

    public int FriendInvitesAccepted;

    public bool SoundDisabled;

    public bool MusicDisabled;

    public int CurrentLeaderboardRewardSet;
                
    public int TotalPVPWins;

    public int TotalPVPLosses;

    public int BestPVPWinStreak;

    public int CurrentPVPWinStreak;

    public int LastTimeBonusHelpRequested;

    public int LastTimeBonusHelpRequestedChecked;


    public int BattleEnergySecondsUntilMax { 
        get {
            // Not clamped, so this returns negative values once the deadline has passed, unlike
            // the other timer getters.
            return (int)(BattleEnergyMaxTime - Time.realtimeSinceStartup);
        }
        set
        {
            BattleEnergyMaxTime = value + Time.realtimeSinceStartup;
        }
    }
    
    private float BattleEnergyMaxTime; // time since startup, in seconds, when energy is full again

    public int BattleEnergy
    {
        get
        {   
            float timeUntilMax = BattleEnergyMaxTime - Time.realtimeSinceStartup;
            if (timeUntilMax <= 0) return KeyValuesDataManager.Instance.GetMaxBattleEnergy(); // everything is already finished
            // A partly recovered point counts as missing: max 10, recovery 300 s and 650 s left
            // give 10 - ceil(650/300) = 10 - 3 = 7.
            int energy = KeyValuesDataManager.Instance.GetMaxBattleEnergy() - (int)Math.Ceiling(timeUntilMax / KeyValuesDataManager.Instance.GetBattleEnergyRecoverTime());
            return energy;
        }
    }

    public string GetTimeUntilBattleEnergyTick()
    {
        // Zero means energy is full, because GetTimeUntilBattleEnergyTickInt returns 0 only when
        // the deadline has passed.
        int StillMissing = GetTimeUntilBattleEnergyTickInt();
        if(StillMissing == 0)
        {
            return "Full";
        }
        else
        {
            // Formats minutes and zero-padded seconds, so 125 seconds becomes "2:05".
            return (StillMissing / 60).ToString() + ":" + (StillMissing % 60).ToString("D2");
        }
    }

    public int GetTimeUntilBattleEnergyTickInt()
    {
        float timeUntilMax = BattleEnergyMaxTime - Time.realtimeSinceStartup;
        if (timeUntilMax <= 0) return 0; // everything is already finished
        // The remainder is the time until the next single point, not until full: 650 % 300 leaves
        // 50 seconds.
        float stillMissing = timeUntilMax % KeyValuesDataManager.Instance.GetBattleEnergyRecoverTime();
        return (int)Math.Ceiling(stillMissing);
    }


    public int FriendInviteEventTimeUntilEnd
    {
        get
        {
            float timeUntilMax = FriendInviteEventEndTime - Time.realtimeSinceStartup;
            // Truncated toward zero and floored at zero once the event has ended.
            if (timeUntilMax > 0) return (int)timeUntilMax;
            return 0;
        }
        set
        {
            FriendInviteEventEndTime = value + Time.realtimeSinceStartup;
        }
    }
    
    private float FriendInviteEventEndTime; // time since startup, in seconds, when the event ends
    
    private int _WeeklyRepPoints;
    public int WeeklyRepPoints // on a setter, it updates the reset timer
    {
        get
        {
            return _WeeklyRepPoints;   
        }
        set
        {
            _WeeklyRepPoints = value;
            // weekly ends on Monday at 19:00 UTC
            DateTime now = DateTime.UtcNow;
            // Gives 8 - DayOfWeek, so Sunday yields 8, Monday 7 and Saturday 2.
            int daysToMonday = 1 - (int)now.DayOfWeek + 7; // this will be AT LEAST 2!
            DateTime whenToEnd = now;
            whenToEnd = whenToEnd.Subtract(whenToEnd.TimeOfDay);
            whenToEnd = whenToEnd.AddHours(19);
            // Midnight today plus 19 hours plus the day offset lands on a Monday at 19:00 UTC, one
            // to eight days ahead.
            whenToEnd = whenToEnd.AddDays(daysToMonday);
            TimeSpan timeUntilNextReset = whenToEnd - now;
            int weeklySeconds = 7 * 24 * 60 * 60; // 1 week
            // The modulo folds an offset longer than a week back: Monday 10:00 gives 7 days 9
            // hours, reduced to 9 hours, so the reset is this evening.
            WeeklyRankEndTime = (float)(timeUntilNextReset.TotalSeconds % weeklySeconds) + Time.realtimeSinceStartup;
            // Unix-epoch seconds, used to look up the reward set active right now.
            int currentTime = (int)now.Subtract(new DateTime(1970,1,1)).TotalSeconds;
            CurrentLeaderboardRewardSet = WeeklyLeaderboardRewardDataManager.Instance.GetCurrentRewardSetId(currentTime);
        }
    }
    
    public int WeeklyRankTimeUntilEnd
    {
        get
        {
            float timeUntilEnd = WeeklyRankEndTime - Time.realtimeSinceStartup;
            if (timeUntilEnd > 0) return (int)timeUntilEnd;
            return 0;
        }
    }
    
    private float WeeklyRankEndTime; // time since startup, in seconds, when it resets
}
