using System;

/// <summary>
/// Row N holds the cumulative XP needed to finish level N. Levels start at 1.
/// </summary>
public class XPTable<T> : DataManager<T> where T : XPTableElement
{
	public XPTable()
	{
	}

	/// <summary>
	/// Returns the level that someone with the specified amount of XP would be
	/// </summary>
	/// <param name="currentXP">Amount of XP you have</param>
	/// <returns>The level you should be</returns>
	public int GetCurrentLevel(int currentXP)
	{
		// Scans rows upward from index 1. A null row ends the scan, so XP past the last row gives
		// one level beyond it. Example: rows of 100 and 250 with 150 XP gives level 2.
		int level = 1;
		while(true)
		{
			XPTableElement currentLevel = (XPTableElement)GetDataByIndex(level);
			if (currentLevel == null || currentXP < currentLevel.XPToLevel)
			{
				return level;
			}

			++level;
		}
	}

	/// <summary>
	/// Given a level, gets the amount of XP you will have after completing that level (XPToLevel)
	/// </summary>
	/// <param name="level">Level you want to complete</param>
	/// <returns>Amount of XP you will have after completing that level</returns>
	public int GetXPToPassLevel(int level)
	{
		// No row is read for level 0. Passing it costs 0, so level 1 starts at 0 XP.
		if (level == 0)
		{
			return 0;
		}

		XPTableElement currentLevel = (XPTableElement)GetDataByIndex(level);
		return (int)currentLevel.XPToLevel;
	}

	/// <summary>
	/// Builds an XPLevelData structure containing all kinds of relavant information on a player's progress, and returns it
	/// </summary>
	/// <param name="currentXP">The current amount of XP the user has</param>
	/// <param name="levelCap">An artificial maximum level beyond which users cannot grow</param>
	/// <returns>An XPLevelData structure containing all kinds of relavant information on a player's progress</returns>
	public XPLevelData GetLevelData(int currentXP, int levelCap = 0)
	{
		XPLevelData levelData = new XPLevelData();
		
		levelData.mCurrentXP = currentXP;
		levelData.mCurrentLevel = GetCurrentLevel(currentXP);

		levelData.mXPToReachCurrentLevel = GetXPToPassLevel(levelData.mCurrentLevel - 1);
		// A cap of zero or below means no cap, and the row count becomes the top level.
		if (levelCap > 0)
		{
			levelData.mIsAtMaxLevel = levelData.mCurrentLevel >= levelCap;
			levelData.mMaxLevel = levelCap;
		}
		else
		{
			levelData.mIsAtMaxLevel = levelData.mCurrentLevel >= this.Database.Count;
			levelData.mMaxLevel = this.Database.Count;
		}

		XPTableElement currentLevel = (XPTableElement)GetDataByIndex(levelData.mCurrentLevel - 1);

		if (levelData.mIsAtMaxLevel)
		{
			// int.MaxValue marks that no next level exists. Check mIsAtMaxLevel before doing
			// arithmetic with these.
			levelData.mXPToPassCurrentLevel = int.MaxValue;
			levelData.mRemainingXPToLevelUp = int.MaxValue;
			levelData.mTotalXPInCurrentLevel = levelData.mXPToReachCurrentLevel - GetXPToPassLevel(Math.Max(levelData.mCurrentLevel - 2, 0));
			levelData.mPercentThroughCurrentLevel = 1.0f;
			levelData.mBlacksmithCostToPassCurrentLevel = 0;
		}
		else
		{
			levelData.mXPToPassCurrentLevel = GetXPToPassLevel(levelData.mCurrentLevel);
			levelData.mTotalXPInCurrentLevel = levelData.mXPToPassCurrentLevel - levelData.mXPToReachCurrentLevel;
			levelData.mRemainingXPToLevelUp = levelData.mXPToPassCurrentLevel - currentXP;
			// Example: reach 100, pass 250 and 150 XP gives 50/150, about 0.33.
			levelData.mPercentThroughCurrentLevel = (float)(currentXP - levelData.mXPToReachCurrentLevel) / (float)levelData.mTotalXPInCurrentLevel;

			// Clamped so a bar fill always stays within 0..1.
			if (levelData.mPercentThroughCurrentLevel < 0)
			{
				levelData.mPercentThroughCurrentLevel = 0;
			}
			else if (levelData.mPercentThroughCurrentLevel > 1)
			{
				levelData.mPercentThroughCurrentLevel = 1;
			}

			XPTableElement nextLevel = (XPTableElement)GetDataByIndex(levelData.mCurrentLevel);
			
			// The next row's cost is scaled by the share of the level still left. Cost 10 at 0.33
			// through gives ceil(6.67) = 7.
			levelData.mBlacksmithCostToPassCurrentLevel = (int)Math.Ceiling(nextLevel.BlacksmithCost * (1.0f - levelData.mPercentThroughCurrentLevel));
		}

		return levelData;
	}
}
