/// <summary>
/// How an ability's effect is shown (AbilityData.FXType, given by name in the row).
/// </summary>
public enum AbilityFXType
{
	Crew,
	Area,
	Shield,
	Pull
}
