/// <summary>
/// The three gear slots of a pirate.
/// </summary>
public enum GearType
{
	Weapon,
	Armor,
	Accessory
}
