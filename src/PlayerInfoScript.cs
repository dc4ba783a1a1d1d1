using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MiniJSON;

/// <summary>
/// The player: SaveData (what is kept) and StateData (this session), with the lookups and unlock
/// rules the screens use. Save keeps a copy on the device in PlayerPrefs; InitSaveData builds a new
/// player from the tables and reads that copy back. The server's user data is applied on top.
/// </summary>
public class PlayerInfoScript : SLOTGameSingleton<PlayerInfoScript>
{
	private const string SAVE_KEY = "PlayerInfo";

	public PlayerData SaveData;

	public GameStateData StateData = new GameStateData();

	/// <summary>
	/// Set once the player's data from the server has been applied; the quest map waits for it.
	/// </summary>
	public bool isInitialized = false;

	private bool mShipPurchaseAvailable = false;

	private bool mCrewPurchasesAvailable = false;

	private bool mCrewUpgradesAvailable = false;

	/// <summary>
	/// A new player: one pirate per character at its first rank (list index = character id - 1, as
	/// the server counts), every ship with its default purchase, nothing owned. Then the copy saved
	/// on this device, when it is of this version.
	/// </summary>
	public void InitSaveData()
	{
		isInitialized = false;
		SaveData = new PlayerData();
		SaveData.version = PlayerData.PLAYERINFO_VERSION;
		SaveData.PlayerName = string.Empty;
		SaveData.QuestStars = new List<int>();
		SaveData.Pirates = new List<Pirate>();
		SaveData.Ships = new List<Ship>();
		SaveData.CraftQuantities = new List<CraftQuantity>();
		SaveData.ReadNewsItems = new List<int>();
		SaveData.Gifts = new List<BridaFenInterface.UnclaimedGift>();
		foreach (PirateData data in PirateDataManager.Instance.GetDatabase())
		{
			if (!SaveData.Pirates.Exists(p => p.Data.CharacterID == data.CharacterID))
			{
				Pirate pirate = new Pirate();
				pirate.InitializeNew(data);
				SaveData.Pirates.Add(pirate);
			}
		}
		foreach (ShipData data in ShipDataManager.Instance.GetDatabase())
		{
			Ship ship = new Ship();
			ship.Data = data;
			ship.Purchased = ship.Unveiled = data.PurchasedByDefault;
			SaveData.Ships.Add(ship);
		}
		SaveData.HighlightedShipIndex = Math.Max(0, SaveData.Ships.FindIndex(s => s.Purchased));

		if (PlayerPrefs.HasKey(SAVE_KEY))
		{
			Load(Json.Deserialize(PlayerPrefs.GetString(SAVE_KEY)) as Dictionary<string, object>);
		}
	}

	/// <summary>
	/// Writes the player to PlayerPrefs under key (the player's own key when null).
	/// </summary>
	public void Save(string key = null)
	{
		StringBuilder sb = new StringBuilder("{");
		sb.Append(MakeJS("version", SaveData.version) + ",");
		sb.Append(MakeJS("PlayerName", SaveData.PlayerName) + ",");
		sb.Append(MakeJS("XP", SaveData.XP) + ",");
		sb.Append(MakeJS("Coins", SaveData.Coins) + ",");
		sb.Append(MakeJS("PremiumCoins", SaveData.PremiumCoins) + ",");
		sb.Append(MakeJS("StandardKeys", SaveData.StandardKeys) + ",");
		sb.Append(MakeJS("HighlightedShipIndex", SaveData.HighlightedShipIndex) + ",");
		sb.Append(MakeJS("ViewingWorldIndex", SaveData.ViewingWorldIndex) + ",");
		sb.Append(MakeJS("TopCompletedQuestIndex", SaveData.TopCompletedQuestIndex) + ",");
		sb.Append(MakeJS("TopUnlockedWorldIndex", SaveData.TopUnlockedWorldIndex) + ",");
		sb.Append(MakeJS("TutorialState", SaveData.TutorialState) + ",");
		sb.Append(MakeJS("SoundDisabled", SaveData.SoundDisabled) + ",");
		sb.Append(MakeJS("MusicDisabled", SaveData.MusicDisabled) + ",");
		sb.Append("\"QuestStars\":[" + string.Join(",", SaveData.QuestStars) + "],");
		sb.Append("\"Pirates\":[" + string.Join(",", SaveData.Pirates.ConvertAll(p => p.Serialize())) + "],");
		sb.Append("\"CraftQuantities\":[" + string.Join(",", SaveData.CraftQuantities.ConvertAll(c => c.Serialize())) + "],");
		// A ship's crew is kept as the crew's indices in Pirates, slot by slot.
		sb.Append("\"Ships\":[" + string.Join(",", SaveData.Ships.ConvertAll(s => "{" + MakeJS("Purchased", s.Purchased) + "," + MakeJS("Unveiled", s.Unveiled)
			+ ",\"Crew\":[" + string.Join(",", s.AssignedPirates.ConvertAll(a => SaveData.Pirates.IndexOf(a.mPirate)))
			+ "],\"Slots\":[" + string.Join(",", s.AssignedPirates.ConvertAll(a => a.mSlot)) + "]}")) + "]");
		sb.Append("}");
		PlayerPrefs.SetString((key != null) ? key : SAVE_KEY, sb.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Applies a copy written by Save; one of another version is dropped. Ships are in table order.
	/// </summary>
	private void Load(Dictionary<string, object> dict)
	{
		if (Convert.ToInt32(dict["version"]) != PlayerData.PLAYERINFO_VERSION)
		{
			PlayerPrefs.DeleteKey(SAVE_KEY);
			return;
		}
		SaveData.PlayerName = (string)dict["PlayerName"];
		SaveData.XP = Convert.ToInt32(dict["XP"]);
		SaveData.Coins = Convert.ToInt32(dict["Coins"]);
		SaveData.PremiumCoins = Convert.ToInt32(dict["PremiumCoins"]);
		SaveData.StandardKeys = Convert.ToInt32(dict["StandardKeys"]);
		SaveData.HighlightedShipIndex = Convert.ToInt32(dict["HighlightedShipIndex"]);
		SaveData.ViewingWorldIndex = Convert.ToInt32(dict["ViewingWorldIndex"]);
		SaveData.TopCompletedQuestIndex = Convert.ToInt32(dict["TopCompletedQuestIndex"]);
		SaveData.TopUnlockedWorldIndex = Convert.ToInt32(dict["TopUnlockedWorldIndex"]);
		SaveData.TutorialState = Convert.ToInt32(dict["TutorialState"]);
		SaveData.SoundDisabled = Convert.ToInt32(dict["SoundDisabled"]) == 1;
		SaveData.MusicDisabled = Convert.ToInt32(dict["MusicDisabled"]) == 1;
		SaveData.QuestStars = ((List<object>)dict["QuestStars"]).ConvertAll(Convert.ToInt32);
		List<object> pirates = (List<object>)dict["Pirates"];
		for (int i = 0; i < pirates.Count; ++i)
		{
			SaveData.Pirates[i].Deserialize((Dictionary<string, object>)pirates[i]);
		}
		foreach (object entry in (List<object>)dict["CraftQuantities"])
		{
			CraftQuantity quantity = new CraftQuantity();
			quantity.Deserialize((Dictionary<string, object>)entry);
			SaveData.CraftQuantities.Add(quantity);
		}
		List<object> ships = (List<object>)dict["Ships"];
		for (int i = 0; i < ships.Count; ++i)
		{
			Dictionary<string, object> shipDict = (Dictionary<string, object>)ships[i];
			Ship ship = SaveData.Ships[i];
			ship.Purchased = Convert.ToInt32(shipDict["Purchased"]) == 1;
			ship.Unveiled = Convert.ToInt32(shipDict["Unveiled"]) == 1;
			List<object> crew = (List<object>)shipDict["Crew"];
			List<object> slots = (List<object>)shipDict["Slots"];
			for (int j = 0; j < crew.Count; ++j)
			{
				ship.AssignPirate(SaveData.Pirates[Convert.ToInt32(crew[j])], Convert.ToInt32(slots[j]));
			}
		}
	}

	public static string MakeJS(string key, string value)
	{
		return "\"" + key + "\":\"" + value + "\"";
	}

	public static string MakeJS(string key, int value)
	{
		return "\"" + key + "\":" + value;
	}

	/// <summary>
	/// Flags are written as 1 or 0; the readers take only 1 as true.
	/// </summary>
	public static string MakeJS(string key, bool value)
	{
		return MakeJS(key, value ? 1 : 0);
	}

	/// <summary>
	/// How long ago, from minutes: "Just now", "5 min ago", "2 hours ago", "3 days ago".
	/// </summary>
	public static string FormatTimeString(int minutes)
	{
		if (minutes < 1)
		{
			return "Just now";
		}
		if (minutes < 60)
		{
			return minutes + " min ago";
		}
		if (minutes < 60 * 24)
		{
			return (minutes / 60) + (minutes < 120 ? " hour ago" : " hours ago");
		}
		return (minutes / (60 * 24)) + (minutes < 60 * 48 ? " day ago" : " days ago");
	}

	public bool InPvpMatch()
	{
		return StateData.mCurrentPvpOpponent != null;
	}

	public bool InBonusMatch()
	{
		return StateData.mIsInBonusStage;
	}

	public Pirate GetPirate(string kffid)
	{
		return SaveData.Pirates.Find(p => p.Data.KFFID == kffid);
	}

	/// <summary>
	/// By list index: the server's character id - 1.
	/// </summary>
	public Pirate GetPirate(int index)
	{
		return SaveData.Pirates[index];
	}

	/// <summary>
	/// The pirate whose slot for this gear's type takes its group (each character has its own groups),
	/// whether or not the pirate wears this very gear.
	/// </summary>
	public Pirate GetOwnerOfGear(GearData gear)
	{
		return SaveData.Pirates.Find(p => gear.Group == (gear.Type == RewardType.Weapon ? p.Data.WeaponGroup
			: gear.Type == RewardType.Armor ? p.Data.ArmorGroup : p.Data.AccessoryGroup));
	}

	public Ship GetShip(string kffid)
	{
		return SaveData.Ships.Find(s => s.Data.KFFID == kffid);
	}

	public Ship GetCurrentShip()
	{
		return SaveData.Ships[SaveData.HighlightedShipIndex];
	}

	/// <summary>
	/// The last position, in SortOrder order, of a ship the player may look at: owned, or not hidden
	/// until owned.
	/// </summary>
	public int GetHighestVisibleShipIndex()
	{
		List<Ship> sorted = new List<Ship>(SaveData.Ships);
		sorted.Sort((x, y) => x.Data.SortOrder.CompareTo(y.Data.SortOrder));
		return sorted.FindLastIndex(s => s.Purchased || !s.Data.HideUntilOwned);
	}

	/// <summary>
	/// The player's count of the item, added at 0 the first time the item is asked for.
	/// </summary>
	public CraftQuantity GetCraftQuantity(CraftItemData item)
	{
		CraftQuantity quantity = SaveData.CraftQuantities.Find(c => c.CraftItem.KFFID == item.KFFID);
		if (quantity == null)
		{
			quantity = new CraftQuantity();
			quantity.CraftItem = item;
			SaveData.CraftQuantities.Add(quantity);
		}
		return quantity;
	}

	public int GetOwnedCraftItemQuantity(string kffid)
	{
		CraftQuantity quantity = SaveData.CraftQuantities.Find(c => c.CraftItem.KFFID == kffid);
		return (quantity != null) ? quantity.Amount : 0;
	}

	/// <summary>
	/// Takes a recipe's items from the player's counts.
	/// </summary>
	public void DeductCraftItems(IList<CraftQuantity> recipe)
	{
		foreach (CraftQuantity cost in recipe)
		{
			GetCraftQuantity(cost.CraftItem).Amount -= cost.Amount;
		}
	}

	/// <summary>
	/// Works out again whether some crewmate can be recruited or upgraded now, for the crew badge.
	/// Recipes set their amounts while the tables load, before there is a player; that changes
	/// nothing.
	/// </summary>
	public void OnCrewPurchasesChanged()
	{
		if (SaveData.Pirates == null)
		{
			return;
		}
		mCrewPurchasesAvailable = SaveData.Pirates.Exists(p => !p.Recruited && p.CanBePurchased());
		mCrewUpgradesAvailable = SaveData.Pirates.Exists(p => p.Recruited && p.CanBePurchased());
	}

	public bool AnyCrewPurchasesAvailable()
	{
		return mCrewPurchasesAvailable;
	}

	public bool AnyCrewUpgradesAvailable()
	{
		return mCrewUpgradesAvailable;
	}

	/// <summary>
	/// True when the keys open the standard chest; false until the chest list has been fetched.
	/// </summary>
	public bool AnyGachaPurchasesAvailable()
	{
		BridaFenInterface.GachaListEntry entry = BridaFenInterface.GetGachaEntry(BridaFenInterface.GachaType.Standard);
		return entry != null && SaveData.StandardKeys >= entry.mCost;
	}

	/// <summary>
	/// A ship was unveiled; the store badge shows until the store is opened.
	/// </summary>
	public void OnShipPurchaseAvailable()
	{
		mShipPurchaseAvailable = true;
	}

	public void OnShipPurchasesViewed()
	{
		mShipPurchaseAvailable = false;
	}

	public bool AnyShipPurchasesAvailable()
	{
		return mShipPurchaseAvailable;
	}

	public bool AnyUnclaimedGifts()
	{
		return SaveData.Gifts.Count > 0;
	}

	/// <summary>
	/// Attacked in PvP since the duel history was last looked at.
	/// </summary>
	public bool WasIAttacked()
	{
		return SaveData.LastTimeAttacked > SaveData.LastTimeAttackChecked;
	}

	/// <summary>
	/// Asked for bonus stage help since the friend activity was last looked at.
	/// </summary>
	public bool WasIHelpRequested()
	{
		return SaveData.LastTimeBonusHelpRequested > SaveData.LastTimeBonusHelpRequestedChecked;
	}

	/// <summary>
	/// Unread news: an item of the master data's News table whose id is not among the read ones.
	/// </summary>
	public void CheckUnreadNews()
	{
		string newsJson = BridaFenManager.GetInstance().GetJson("News");
		List<object> news = Json.Deserialize((newsJson != null) ? newsJson : "[]") as List<object>;
		SaveData.AnyUnreadNews = news.Exists(item => !SaveData.ReadNewsItems.Contains(Convert.ToInt32(((Dictionary<string, object>)item)["id"])));
	}

	public int GetQuestStars(int questIndex)
	{
		return (questIndex >= 0 && questIndex < SaveData.QuestStars.Count) ? SaveData.QuestStars[questIndex] : 0;
	}

	/// <summary>
	/// QuestStars is indexed by quest index; it grows with zeros up to the quest.
	/// </summary>
	public void SetQuestStars(int questIndex, int stars)
	{
		while (SaveData.QuestStars.Count <= questIndex)
		{
			SaveData.QuestStars.Add(0);
		}
		SaveData.QuestStars[questIndex] = stars;
	}

	/// <summary>
	/// The first quest is open from the start; every other opens once the quest before it has a
	/// star.
	/// </summary>
	public bool IsQuestUnlocked(QuestData quest)
	{
		return quest.QuestIndex <= 1 || GetQuestStars(quest.QuestIndex - 1) > 0;
	}

	/// <summary>
	/// world is the 1-based world number; TopUnlockedWorldIndex is 0-based, so world 1 is always
	/// open.
	/// </summary>
	public bool IsWorldUnlocked(int world)
	{
		return world - 1 <= SaveData.TopUnlockedWorldIndex;
	}

	public void SetWorldAsUnlocked(int world)
	{
		SaveData.TopUnlockedWorldIndex = Math.Max(SaveData.TopUnlockedWorldIndex, world - 1);
	}

	/// <summary>
	/// The current quest was won with stars: its best star count and the top completed quest move
	/// up, and the player is saved.
	/// </summary>
	public void OnCurrentQuestComplete(int stars)
	{
		QuestData quest = StateData.mCurrentActiveQuest;
		SetQuestStars(quest.QuestIndex, Math.Max(stars, GetQuestStars(quest.QuestIndex)));
		SaveData.TopCompletedQuestIndex = Math.Max(SaveData.TopCompletedQuestIndex, quest.QuestIndex);
		Save();
	}

	/// <summary>
	/// The player agreed to link Facebook: the home screen runs the upgrade.
	/// </summary>
	public void AcceptUpgradeAccount()
	{
		StateData.mUpgradingToFacebook = true;
		Singleton<SceneFlowManager>.Instance.ReturnToHomeScreen();
	}
}
