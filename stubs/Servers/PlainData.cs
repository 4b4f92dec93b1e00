// Stand-in machinery (no game type): reads values out of plain JSON data (requests and the game's data files), converting what JSON may carry
// as a number or as its text.
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Reads typed values from a string-keyed dictionary, giving the default or null where the
/// dictionary is null, the key is absent or conversion fails; text parses invariantly, other values
/// go through Convert, and text counts as true only for "1" or any-case "true".
/// </summary>
public static class PlainData
{
	public static Dictionary<string, object> get_dictionary(Dictionary<string, object> data, string key)
	{
		return data != null && data.TryGetValue(key, out object value) ? value as Dictionary<string, object> : null;
	}

	public static List<object> get_list(Dictionary<string, object> data, string key)
	{
		return data != null && data.TryGetValue(key, out object value) ? value as List<object> : null;
	}

	public static string get_string(Dictionary<string, object> data, string key, string default_value = null)
	{
		if (data == null || !data.TryGetValue(key, out object value) || value == null)
			return default_value;
		return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public static int get_int(Dictionary<string, object> data, string key, int default_value = 0)
	{
		return data != null && data.TryGetValue(key, out object value) && try_get_int(value, out int result) ? result : default_value;
	}

	public static double get_double(Dictionary<string, object> data, string key, double default_value = 0)
	{
		if (data == null || !data.TryGetValue(key, out object value) || value == null)
			return default_value;
		if (value is string text)
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : default_value;
		try
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
		catch (Exception exception) when (exception is InvalidCastException || exception is FormatException || exception is OverflowException)
		{
			return default_value;
		}
	}

	public static bool get_bool(Dictionary<string, object> data, string key, bool default_value = false)
	{
		if (data == null || !data.TryGetValue(key, out object value) || value == null)
			return default_value;
		if (value is bool flag)
			return flag;
		if (value is string text)
			return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
		return try_get_int(value, out int number) ? number != 0 : default_value;
	}

	public static bool try_get_int(object value, out int result)
	{
		result = 0;
		if (value == null)
			return false;
		if (value is string text)
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
		try
		{
			result = Convert.ToInt32(value, CultureInfo.InvariantCulture);
			return true;
		}
		catch (Exception exception) when (exception is InvalidCastException || exception is FormatException || exception is OverflowException)
		{
			return false;
		}
	}
}
