namespace CyreRia
{
	/// <summary>
	/// The last request or reply to log; mRequest is set while it waits for BridaFenManager.Update
	/// to write it.
	/// </summary>
	public class LogInfo
	{
		public bool mRequest;
		public string mCaller;
		public LogType mType;
		public string mJson;
	}
}
