// Stand-in machinery (no game type): JSON text as the game's servers read and write it, with Newtonsoft.Json, in MiniJSON's value types
// (Dictionary<string, object>, List<object>, string, long, double, bool, null), which is what the client's parsing code and the handlers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class ServerJson
{
	/// <summary>How dates are written inside replies (the server's format, read back as UTC).</summary>
	public const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

	/// <summary>The value of the JSON text in plain types; throws JsonException where the text is not JSON.</summary>
	public static object read(string json)
	{
		using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
		{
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
				return integer is BigInteger big ? (object)(double)big : Convert.ToInt64(integer, CultureInfo.InvariantCulture);
			case JTokenType.Float:
				return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
			case JTokenType.Boolean:
				return (bool)token;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			case JTokenType.Date:
				return ((DateTime)token).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
			default:
				return (string)token;
		}
	}

	/// <summary>A deep copy of a plain value, so that what a reply carries never aliases the state or the game data.</summary>
	public static object copy(object value)
	{
		if (value is IDictionary dictionary)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in dictionary)
				result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = copy(entry.Value);
			return result;
		}
		if (value is IList list && !(value is string))
		{
			List<object> result = new List<object>();
			foreach (object item in list)
				result.Add(copy(item));
			return result;
		}
		return value;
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
		else if (value is int || value is long || value is short || value is sbyte || value is uint || value is ushort || value is byte)
			writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
		else if (value is DateTime date)
			writer.WriteValue(date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
		else
			writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
	}
}
