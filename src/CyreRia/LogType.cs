namespace CyreRia
{
	/// <summary>
	/// Kind of a network log record.
	/// </summary>
	public enum LogType
	{
		SendJson,
		ReceiveJson,
		ErrorReceive
	}
}
