// Stand-in for MiniJSON (the single-file JSON reader/writer, class MiniJSON.Json): Deserialize and Serialize
// only, with the same value shapes, parsing handed on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	/// <summary>
	/// Reads JSON into objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, integers as long,
	/// other numbers as double, strings, bools and null; writes those shapes (and other dictionaries, lists and
	/// numbers) back as compact JSON.
	/// </summary>
	public static class Json
	{
		static readonly JsonWriterOptions sWriterOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>
		/// Returns the value of the JSON text, or null when the text is null or not valid JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
				{
					return ToValue(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToValue(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> table = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					table[p.Name] = ToValue(p.Value);
				}
				return table;
			case JsonValueKind.Array:
				List<object> array = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					array.Add(ToValue(item));
				}
				return array;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				string raw = e.GetRawText();
				long integer;
				if (raw.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out integer))
				{
					return integer;
				}
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		/// <summary>
		/// Writes a value as compact JSON. Dictionaries become objects (keys as text), other enumerables arrays,
		/// numbers numbers, and any other object its ToString() as a string.
		/// </summary>
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, sWriterOptions))
				{
					WriteValue(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void WriteValue(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
			case null:
				writer.WriteNullValue();
				break;
			case string s:
				writer.WriteStringValue(s);
				break;
			case bool b:
				writer.WriteBooleanValue(b);
				break;
			case char c:
				writer.WriteStringValue(c.ToString());
				break;
			case IDictionary dict:
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
				break;
			case IEnumerable list:
				writer.WriteStartArray();
				foreach (object item in list)
				{
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
				break;
			case float f:
				if (float.IsFinite(f)) writer.WriteNumberValue(f); else writer.WriteNullValue();
				break;
			case double d:
				if (double.IsFinite(d)) writer.WriteNumberValue(d); else writer.WriteNullValue();
				break;
			case decimal m:
				writer.WriteNumberValue(m);
				break;
			case ulong ul:
				writer.WriteNumberValue(ul);
				break;
			case sbyte or byte or short or ushort or int or uint or long:
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				break;
			default:
				writer.WriteStringValue(value.ToString());
				break;
			}
		}
	}
}
