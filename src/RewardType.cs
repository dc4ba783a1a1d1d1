/// <summary>
/// Kinds of reward and item. Gear rows give theirs as the number in "gearType" (1 weapon, 2 armor,
/// 3 accessory); loot tables give it by name.
/// </summary>
public enum RewardType
{
	None = 0,
	Weapon = 1,
	Armor = 2,
	Accessory = 3,
	Coins = 4,
	PremiumCoins = 5,
	SilverKeys = 6,
	CraftItem = 7,
	Ship = 8
}
