/*
 * Holds mutable session state for quests, PvP and bonus stages as public fields that other code
 * reads and writes directly. The only computed member is the bonus stage countdown.
 */
using static BridaFenInterface;

public class GameStateData : object
{
	public int prevStarCount = -1;

	public int prevTopCompletedQuestIndex = -1;

	public QuestData mCurrentActiveQuest;

	public MatchmakingResult mCurrentPvpOpponent;

	public bool mIsInTutorialDuel;

	public bool mReturningFromPvpBattle;

	public bool mReturningFromBonusStage;

	public bool mReturningToEditDeck;

	public bool mCoinsJustPurchased;

	public bool mUpgradingToFacebook;

	public bool mIsInBonusStage;

	public bool mIsBonusPlayerA;

	public PlayerToPlayerPayload mBonusPayload;

	public string[] mBonusSpawns;

	public BonusStageInfo mBonusStageInfo;

	public bool mUsePlayerACrew;

	public string mBonusInstanceID = string.Empty;

	public int BonusStageTimeRemaining
	{
		get
		{
			if (this.mBonusStageInfo != null)
			{
				// mSecondsUntilEnd is read as a point on the realtime clock. For example, 130.0
				// minus 100.4 gives 29 after truncation. Past the end the result goes negative,
				// and with no info it is 0.
				return (int)(this.mBonusStageInfo.mSecondsUntilEnd - UnityEngine.Time.realtimeSinceStartup);
			}
			return 0;
		}
	}
}
