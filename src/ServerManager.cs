/// <summary>
/// Build settings of the server connection.
/// </summary>
public static class ServerManager
{
	/// <summary>
	/// 0 (BridaFenManager.SERVERINDEX) takes the server from the stored MasterServerURL flag; any
	/// other value indexes the server list directly.
	/// </summary>
	public static int ServerIndex = 0;

	/// <summary>
	/// Sent with every API call; the server refuses an outdated client.
	/// </summary>
	public static string ClientVersion = "1.0.0";
}
