/*
 * Holds reward state for one stage in a single lazily created instance: a chest-destroyed flag, a
 * coin count and three per-pirate loot flags. The flags are copied from a stage-begin or
 * bonus-stage-begin server result. Init resets only the chest flag and the HUD loot counter, while
 * ClearLootDrops resets the loot flags. A static helper maps a reward type to a texture name,
 * looking up craft or gear data by id.
 */
using UnityEngine;

public class RewardManager
{
	/*******************************
	 * Properties
	 *******************************/
	private static RewardManager	_instance;
	/// <summary>
	/// One flag per pirate slot, so ShouldPirateDropLoot accepts indices 0 to 2 and throws outside
	/// them.
	/// </summary>
	private bool[]			mPirateDropsLoot		= new bool[3];
	
	public RewardManager ()
	{

	}
	
	/*******************************
	 * Methods
	 *******************************/
	public static RewardManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RewardManager ();
			}
			return _instance;
		}
	}
	
	public bool CollectableChestDestroyed
	{
		get;
		set;
	}
	
	public int CoinsCollected
	{
		get;
		set;
	}
	
	public void Init ()
	{
		CollectableChestDestroyed = false;
		
		Singleton<BattleHudController>.Instance.ResetLootCounter();
	}
	
	public void StorePirateLootDrops(BridaFenInterface.StageBeginResult serverResult)
	{
		// Copies exactly three entries, so the result's array needs at least three.
		for (int i = 0; i < 3; i++)
		{
			mPirateDropsLoot[i] = serverResult.mPirateDropsLoot[i];
		}
	}
	
	public void StorePirateLootDrops(BridaFenInterface.BonusStageBeginResult serverResult)
	{
		for (int i = 0; i < 3; i++)
		{
			mPirateDropsLoot[i] = serverResult.mPirateDropsLoot[i];
		}
	}
	
	public void ClearLootDrops()
	{
		for (int i = 0; i < 3; i++)
		{
			mPirateDropsLoot[i] = false;
		}
	}
	
	public bool ShouldPirateDropLoot (int index)
	{
		return mPirateDropsLoot[index];
	}

	/// <summary>
	/// bridafenID is read only for craft items and gear.
	/// </summary>
	public static string GetItemTexture (RewardType type, int bridafenID)
	{
		if (type == RewardType.Coins)
		{
			return "Currency_Coin_Bronze";
		}
		else if (type == RewardType.PremiumCoins)
		{
			return "Currency_Coin_Gold";
		}
		else if (type == RewardType.SilverKeys)
		{
			return "Currency_Key_Silver";
		}
		else if (type == RewardType.CraftItem)
		{
			CraftItemData data = CraftItemDataManager.Instance.GetData (bridafenID);
			return data.Icon;
		}
		else if (type == RewardType.Weapon || type == RewardType.Armor || type == RewardType.Accessory)
		{
			GearData data = GearDataManager.Instance.GetData (bridafenID);
			return data.UITexture;
		}
		// Types not matched above return an empty string rather than null.
		return string.Empty;
	}
}
