/// <summary>
/// What an ability is aimed at (AbilityData.TargetType, given by name in the row).
/// </summary>
public enum AbilityTarget
{
	None,
	Self,
	TargetAlly,
	TargetEnemy,
	AllAllies,
	AllEnemies,
	TargetPoint
}
