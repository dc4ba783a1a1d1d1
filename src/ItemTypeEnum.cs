/// <summary>
/// Server product types that a PvP class reward can have (PvpClassData.Type).
/// </summary>
public enum ItemTypeEnum
{
	Pirate = 6,
	Currency = 7
}
