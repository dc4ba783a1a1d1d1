/// <summary>
/// Carries experience and level progress values as plain public fields; nothing here computes them
/// or keeps them consistent with each other.
/// </summary>
public class XPLevelData
{
	public int mCurrentXP;

	public int mCurrentLevel;

	public int mXPToReachCurrentLevel;

	public int mXPToPassCurrentLevel;

	public int mTotalXPInCurrentLevel;

	public int mRemainingXPToLevelUp;

	public float mPercentThroughCurrentLevel;

	public bool mIsAtMaxLevel;

	public int mMaxLevel;

	public int mBlacksmithCostToPassCurrentLevel;
}
