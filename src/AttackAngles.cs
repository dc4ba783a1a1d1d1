/// <summary>
/// The two launch angles, in radians, that reach a target at a given speed: the flat shot and the lob.
/// </summary>
public class AttackAngles
{
	public float minAngle;
	public float maxAngle;
}
