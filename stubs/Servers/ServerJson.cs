// Stand-in machinery (no game type): JSON text as the game's servers read and write it (the transports' StandInJson), in MiniJSON's value types
// (Dictionary<string, object>, List<object>, string, long, double, bool, null), which is what the client's parsing code and the handlers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

public static class ServerJson
{
	/// <summary>How dates are written inside replies (the server's format, read back as UTC).</summary>
	public const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

	/// <summary>The value of the JSON text in plain types; throws JsonException where the text is not JSON.</summary>
	public static object read(string json)
	{
		return StandInJson.read(json);
	}

	/// <summary>The JSON text of a value made of plain types (any IDictionary, IList, string, number, bool, DateTime, null).</summary>
	public static string write(object value)
	{
		return StandInJson.write(value);
	}

	/// <summary>A JSON token as plain types.</summary>
	public static object plain(JToken token)
	{
		return StandInJson.plain(token);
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
}
