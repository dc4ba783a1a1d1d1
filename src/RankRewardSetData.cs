/*
 * Pairs a product id with a rank range, from MinRank to MaxRank, inside the reward set named by
 * RewardSetId; the ids come from a load-order counter rather than from the JSON.
 */
using System.Collections.Generic;

public class RankRewardSetData : ILoadableData
{
	private static int mEntryCount = 0;

	public string KFFID { get { return _KFFID; } }
	public int DeNAID { get { return _DeNAID; } }
	public int RewardSetId { get { return _RewardSetId; } }
	public int ProductId { get { return _ProductId; } }
	public int MinRank { get { return _MinRank; } }
	public int MaxRank { get { return _MaxRank; } }

	private string _KFFID = null;
	private int _DeNAID = 0;
	private int _RewardSetId = 0;
	private int _ProductId = 0;
	private int _MinRank = 0;
	private int _MaxRank = 0;

    /// <summary>
    /// Load data from our json source
    /// </summary>
	public void Populate( Dictionary<string, object> dict )
	{
		// The static counter is shared by all instances and never reset here, so entries get 0, 1,
		// 2 in load order as both DeNAID and KFFID; a reload keeps counting upward.
		_DeNAID = mEntryCount;
		_KFFID = mEntryCount.ToString();
		mEntryCount += 1;
		
		_RewardSetId = TFUtils.LoadInt(dict, "rankRewardSetId", 0);
		_ProductId = TFUtils.LoadInt(dict, "productId", 0);
		_MinRank = TFUtils.LoadInt(dict, "rankFrom", 0);
		_MaxRank = TFUtils.LoadInt(dict, "rankTo", 0);
	}
}
