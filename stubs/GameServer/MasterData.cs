// Part of the game server stand-in (see Program.cs): the master data file it serves and builds its replies from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// client_master.json: "version", the store links, and one list of rows per table; row values are numbers or text.
	/// </summary>
	public class MasterData
	{
		public readonly string Text;
		public readonly int Version;
		readonly JsonObject mRoot;

		public MasterData(string text)
		{
			Text = text;
			mRoot = JsonNode.Parse(text).AsObject();
			Version = Int(mRoot, "version", 1);
		}

		/// <summary>The rows of a table, none when the table is missing.</summary>
		public List<JsonObject> Rows(string table)
		{
			JsonArray rows = mRoot[table] as JsonArray;
			return rows == null ? new List<JsonObject>() : rows.OfType<JsonObject>().ToList();
		}

		/// <summary>The first row of a table whose field has the value, or null.</summary>
		public JsonObject Find(string table, string field, object value)
		{
			return Rows(table).FirstOrDefault(row => Str(row, field) == Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public static string Str(JsonNode row, string field)
		{
			JsonNode node = row != null ? row[field] : null;
			return node == null ? null : (node is JsonValue ? node.ToString() : node.ToJsonString());
		}

		public static double Num(JsonNode row, string field, double fallback = 0)
		{
			double value;
			return double.TryParse(Str(row, field), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		public static int Int(JsonNode row, string field, int fallback = 0)
		{
			return (int)Num(row, field, fallback);
		}

		public static bool Bool(JsonNode row, string field)
		{
			string text = Str(row, field);
			return text != null && (text.ToLowerInvariant() == "true" || text == "1");
		}
	}
}
