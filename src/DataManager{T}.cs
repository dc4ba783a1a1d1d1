using System;
using System.Collections.Generic;

/// <summary>
/// A blueprint table of rows of type T, looked up by KFFID, by DeNAID or by position in the file.
/// </summary>
public class DataManager<T> : DataManager where T : ILoadableData
{
	/// <summary>
	/// Rows by KFFID; when several rows share one, the first is kept.
	/// </summary>
	protected Dictionary<string, T> Database = new Dictionary<string, T>();

	/// <summary>
	/// Every row, in file order.
	/// </summary>
	protected List<T> DatabaseArray = new List<T>();

	protected override void LoadRows(List<object> rows)
	{
		Database = new Dictionary<string, T>();
		DatabaseArray = new List<T>();
		foreach (object row in rows)
		{
			T data = Activator.CreateInstance<T>();
			data.Populate(row as Dictionary<string, object>);
			DatabaseArray.Add(data);
			if (!Database.ContainsKey(data.KFFID))
			{
				Database.Add(data.KFFID, data);
			}
		}
	}

	/// <summary>
	/// Null (default) when no row has this KFFID.
	/// </summary>
	public T GetData(string kffid)
	{
		T data;
		if (kffid != null && Database.TryGetValue(kffid, out data))
		{
			return data;
		}
		return default(T);
	}

	/// <summary>
	/// The first row with this DeNAID, or null.
	/// </summary>
	public T GetData(int denaId)
	{
		return DatabaseArray.Find(data => data.DeNAID == denaId);
	}

	/// <summary>
	/// Zero-based position in the file; null outside the table.
	/// </summary>
	public T GetDataByIndex(int index)
	{
		if (index < 0 || index >= DatabaseArray.Count)
		{
			return default(T);
		}
		return DatabaseArray[index];
	}

	public List<T> GetDatabase()
	{
		return DatabaseArray;
	}
}
