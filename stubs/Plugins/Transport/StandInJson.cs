// Stand-in machinery (no plugin type): JSON text as the transports carry it, written and read as MiniJSON does, with Newtonsoft.Json.
// Written: any IDictionary as an object, any IList as an array, numbers, bools, null and strings as they are, dates as "yyyy-MM-dd HH:mm:ss", anything
// else (enums, ...) as its string. Read: Dictionary<string, object>, List<object>, string, long for integers, double for other numbers, bool, null,
// which is what the game's parsing code expects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class StandInJson
{
	/// <summary>The JSON text of a value made of plain types (any IDictionary, IList, string, number, bool, DateTime, null).</summary>
	public static string write(object value)
	{
		using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
		{
			using (JsonTextWriter writer = new JsonTextWriter(text))
				write(writer, value);
			return text.ToString();
		}
	}

	private static void write(JsonTextWriter writer, object value)
	{
		if (value == null)
			writer.WriteNull();
		else if (value is string || value is bool)
			writer.WriteValue(value);
		else if (value is IDictionary dictionary)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in dictionary)
			{
				writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				write(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is IList list)
		{
			writer.WriteStartArray();
			foreach (object item in list)
				write(writer, item);
			writer.WriteEndArray();
		}
		else if (value is float || value is double || value is decimal)
			writer.WriteValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
		else if (value is ulong)
			writer.WriteValue((ulong)value);
		else if (value is int || value is long || value is short || value is sbyte || value is uint || value is ushort || value is byte)
			writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
		else if (value is DateTime date)
			writer.WriteValue(date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
		else
			writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
	}

	/// <summary>The value of the JSON text; throws JsonException where the text is not JSON.</summary>
	public static object read(string json)
	{
		using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
		{
			// Dates stay strings (the game parses them itself), non-integral numbers are doubles.
			reader.DateParseHandling = DateParseHandling.None;
			reader.FloatParseHandling = FloatParseHandling.Double;
			JToken token = JToken.ReadFrom(reader);
			while (reader.Read())
			{
				if (reader.TokenType != JsonToken.Comment)
					throw new JsonReaderException("Additional text after the JSON value.");
			}
			return plain(token);
		}
	}

	/// <summary>A JSON token as plain types.</summary>
	public static object plain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties())
					dictionary[property.Name] = plain(property.Value);
				return dictionary;
			case JTokenType.Array:
				List<object> list = new List<object>();
				foreach (JToken item in (JArray)token)
					list.Add(plain(item));
				return list;
			case JTokenType.Integer:
				object integer = ((JValue)token).Value;
				return integer is BigInteger big ? (object)(double)big : Convert.ToInt64(integer);
			case JTokenType.Float:
				return Convert.ToDouble(((JValue)token).Value);
			case JTokenType.Boolean:
				return (bool)token;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			case JTokenType.Date:
				return ((DateTime)token).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			default:
				return (string)token;
		}
	}
}
