using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Blueprint helpers: typed reads from a table row, whose values arrive as strings, and the
/// folders the tables are kept in.
/// </summary>
public static class TFUtils
{
	/// <summary>
	/// A missing, null or empty value gives the default.
	/// </summary>
	public static string LoadString(Dictionary<string, object> dict, string key, string defaultValue)
	{
		object value;
		if (dict.TryGetValue(key, out value) && value != null)
		{
			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			if (text.Length > 0)
			{
				return text;
			}
		}
		return defaultValue;
	}

	public static int LoadInt(Dictionary<string, object> dict, string key)
	{
		return LoadInt(dict, key, 0);
	}

	/// <summary>
	/// Whole numbers in invariant form; a value that is not one throws.
	/// </summary>
	public static int LoadInt(Dictionary<string, object> dict, string key, int defaultValue)
	{
		string text = LoadString(dict, key, null);
		return text != null ? int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture) : defaultValue;
	}

	public static float LoadFloat(Dictionary<string, object> dict, string key, float defaultValue)
	{
		string text = LoadString(dict, key, null);
		return text != null ? float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) : defaultValue;
	}

	/// <summary>
	/// "1" and "true" (any case) are true; any other value is false.
	/// </summary>
	public static bool LoadBool(Dictionary<string, object> dict, string key, bool defaultValue)
	{
		string text = LoadString(dict, key, null);
		if (text == null)
		{
			return defaultValue;
		}
		return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Where downloaded data is kept: the Contents folder of the persistent data path (the
	/// temporary downloads go to TempContents beside it).
	/// </summary>
	public static string GetPersistentAssetsPath()
	{
		return Path.Combine(Application.persistentDataPath, "Contents");
	}

	public static string GetStreamingAssetsPath()
	{
		return Application.streamingAssetsPath;
	}
}
