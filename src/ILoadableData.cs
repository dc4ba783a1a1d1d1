using System.Collections.Generic;

/// <summary>
/// One row of a blueprint table: its string key, its numeric server id, and how it reads itself
/// from the row's fields.
/// </summary>
public interface ILoadableData
{
	string KFFID { get; }

	int DeNAID { get; }

	void Populate(Dictionary<string, object> dict);
}
