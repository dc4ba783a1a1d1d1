using UnityEngine;

/// <summary>
/// The debug switches, all off. BridaFenManager copies the stored debug flags into the server ones.
/// </summary>
public class DebugFlagsScript : SLOTGameSingleton<DebugFlagsScript>
{
	public bool _ServerSwitch_UseDummyServerData;
	public bool _ServerSwitch_ForceCMSVersionUpdateError;
	public bool _ServerSwitch_ProbablisticConnectionFail;
	/// <summary>Index of the server in BridaFenManager's list.</summary>
	public int _Online_Server;
	public bool _Battle_GodMode;
	public bool _Battle_EnemyGodMode;
	public bool _Battle_OneHitKills;
	public bool _DebugExplosionCollision;
}
