using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

/// <summary>
/// JSON text to and from MiniJSON's value types: objects are Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
/// integers long, other numbers double, and strings, bools and null as they are. Writing takes any IDictionary and IList;
/// other values (enums, dates, ...) are written as strings. Text that is not JSON reads as null.
/// </summary>
public static class MiniJsonExtensions
{
#region Constants

	/// <summary>Dates are written in the server's format.</summary>
	private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

#endregion

#region Reading

	public static Dictionary<string, object> dictionary_from_json(this string json)
	{
		return decode(json) as Dictionary<string, object>;
	}

	public static List<object> list_from_json(this string json)
	{
		return decode(json) as List<object>;
	}

	/// <summary>The value of the JSON text; null for text that is not JSON (see the exception).</summary>
	public static object decode(string json, out Exception error)
	{
		error = null;
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}

		try
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;

				if (!read_token(reader))
				{
					return null;
				}

				object value = read_value(reader);
				if (read_token(reader))
				{
					throw new JsonReaderException("Additional text after the JSON value, at position " + reader.LinePosition);
				}
				return value;
			}
		}
		catch (JsonException e)
		{
			error = e;
			return null;
		}
	}

	public static object decode(string json)
	{
		Exception error;
		return decode(json, out error);
	}

#endregion

#region Writing

	public static string to_json(this IDictionary obj)
	{
		return encode(obj);
	}

	public static string to_json(this IList obj)
	{
		return encode(obj);
	}

	public static string encode(object value)
	{
		StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
		using (JsonTextWriter writer = new JsonTextWriter(text))
		{
			writer.Formatting = Formatting.None;
			write_value(writer, value);
		}
		return text.ToString();
	}

#endregion

#region Private Methods

	/// <summary>Moves to the next token that is not a comment; false at the end of the text.</summary>
	private static bool read_token(JsonReader reader)
	{
		while (reader.Read())
		{
			if (reader.TokenType != JsonToken.Comment)
			{
				return true;
			}
		}
		return false;
	}

	private static object read_value(JsonReader reader)
	{
		switch (reader.TokenType)
		{
			case JsonToken.StartObject:
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				while (read_token(reader) && reader.TokenType != JsonToken.EndObject)
				{
					string key = (string)reader.Value;
					if (!read_token(reader))
					{
						throw new JsonReaderException("Unexpected end of the JSON text in an object");
					}
					dict[key] = read_value(reader);
				}
				return dict;
			}

			case JsonToken.StartArray:
			{
				List<object> list = new List<object>();
				while (read_token(reader) && reader.TokenType != JsonToken.EndArray)
				{
					list.Add(read_value(reader));
				}
				return list;
			}

			case JsonToken.Integer:
				// Integers too big for a long read as doubles.
				if (reader.Value is BigInteger)
				{
					return (double)(BigInteger)reader.Value;
				}
				return Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);

			case JsonToken.Float:
				return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);

			case JsonToken.String:
			case JsonToken.Boolean:
				return reader.Value;

			case JsonToken.Null:
			case JsonToken.Undefined:
				return null;

			default:
				throw new JsonReaderException("Unexpected JSON token " + reader.TokenType);
		}
	}

	private static void write_value(JsonWriter writer, object value)
	{
		if (value == null)
		{
			writer.WriteNull();
		}
		else if (value is string || value is char)
		{
			writer.WriteValue(value.ToString());
		}
		else if (value is bool)
		{
			writer.WriteValue((bool)value);
		}
		else if (value is IDictionary)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				write_value(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is IList)
		{
			writer.WriteStartArray();
			foreach (object item in (IList)value)
			{
				write_value(writer, item);
			}
			writer.WriteEndArray();
		}
		else if (value is float)
		{
			writer.WriteValue((float)value);
		}
		else if (value is double || value is decimal)
		{
			writer.WriteValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
		}
		else if (value is ulong)
		{
			writer.WriteValue((ulong)value);
		}
		else if (value is int || value is long || value is short || value is sbyte || value is uint || value is ushort || value is byte)
		{
			writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
		}
		else if (value is DateTime)
		{
			writer.WriteValue(((DateTime)value).ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
		}
		else
		{
			writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}

#endregion
}
