/*
 * Reads typed values out of IDictionary data by key, and adds two helpers on keys. Each getter
 * fetches the raw object through try_get_value, then converts it through ObjectHelper. Any failure
 * goes to fail, which hands back the default and returns false. A missing key warns in
 * try_get_value, and a value that is present but unreadable warns in fail, both only when
 * log_warning is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads the values of dictionaries decoded from server replies (MiniJSON's value types) by key.
/// Each try_get_* is false, and gives the type's default value, when the key is missing or its value cannot be read as
/// the wanted type; log_warning reports that case (set it for the keys that a reply must hold).
/// </summary>
public static class DictHelper
{
#region Keys

	/// <summary>
	/// A null keys array means nothing to check and gives true. A null dict, or a null entry among
	/// the keys, gives false.
	/// </summary>
	public static bool contains_all_keys(this IDictionary dict, params string[] keys)
	{
		if (dict == null)
		{
			return false;
		}

		if (keys == null)
		{
			return true;
		}

		for (int i = 0; i < keys.Length; ++i)
		{
			if (keys[i] == null || !dict.Contains(keys[i]))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Reverses a table, e.g. SHOP_POSITIONS into a position-to-name table. A null dict gives null.
	/// </summary>
	public static Dictionary<TValue, TKey> transpose<TKey, TValue>(this Dictionary<TKey, TValue> dict, IEqualityComparer<TValue> comparer = null)
	{
		if (dict == null)
		{
			return null;
		}

		// The comparer decides which values collapse into one key of the result. Without one, the
		// value type's default equality is used.
		Dictionary<TValue, TKey> result = new Dictionary<TValue, TKey>(dict.Count, comparer ?? EqualityComparer<TValue>.Default);
		foreach (KeyValuePair<TKey, TValue> pair in dict)
		{
			// The first key of a value wins.
			if (!result.ContainsKey(pair.Value))
			{
				result.Add(pair.Value, pair.Key);
			}
		}

		return result;
	}

#endregion

#region Getters

	public static bool try_get_bool(this IDictionary dict, string key, out bool value, bool log_warning = false)
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning) && ObjectHelper.try_get_bool(obj, out value))
		{
			return true;
		}

		// A key present with a null value also ends here without a warning, since obj is null, as
		// it is for a missing key that already warned.
		return fail(key, typeof(bool), log_warning && obj != null, out value);
	}

	public static bool try_get_date_time(this IDictionary dict, string key, out DateTime value, bool log_warning = false)
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning) && ObjectHelper.try_get_date_time(obj, out value))
		{
			return true;
		}

		return fail(key, typeof(DateTime), log_warning && obj != null, out value);
	}

	public static bool try_get_double(this IDictionary dict, string key, out double value, bool log_warning = false)
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning) && ObjectHelper.try_get_double(obj, out value))
		{
			return true;
		}

		return fail(key, typeof(double), log_warning && obj != null, out value);
	}

	public static bool try_get_enum<T>(this IDictionary dict, string key, out T value, bool log_warning = false) where T : struct, Enum
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning) && ObjectHelper.try_get_enum(obj, out value))
		{
			return true;
		}

		return fail(key, typeof(T), log_warning && obj != null, out value);
	}

	/// <summary>Reads a value that the server names by a string of the given table.</summary>
	public static bool try_get_enum<T>(this IDictionary dict, string key, Dictionary<string, T> names, out T value, bool log_warning = false) where T : struct, Enum
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning))
		{
			// Only a string found in the table succeeds. Any other value, a number included, fails
			// and warns when asked.
			string name = obj as string;
			if (name != null && names != null && names.TryGetValue(name, out value))
			{
				return true;
			}
		}

		return fail(key, typeof(T), log_warning && obj != null, out value);
	}

	public static bool try_get_float(this IDictionary dict, string key, out float value, bool log_warning = false)
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning) && ObjectHelper.try_get_float(obj, out value))
		{
			return true;
		}

		return fail(key, typeof(float), log_warning && obj != null, out value);
	}

	public static bool try_get_int(this IDictionary dict, string key, out int value, bool log_warning = false)
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning) && ObjectHelper.try_get_int(obj, out value))
		{
			return true;
		}

		return fail(key, typeof(int), log_warning && obj != null, out value);
	}

	public static bool try_get_object<T>(this IDictionary dict, string key, out T value, bool log_warning = false)
	{
		object obj;
		if (try_get_value(dict, key, out obj, log_warning) && ObjectHelper.try_get_object(obj, out value))
		{
			return true;
		}

		return fail(key, typeof(T), log_warning && obj != null, out value);
	}

#endregion

#region Private Methods

	private static bool try_get_value(IDictionary dict, string key, out object value, bool log_warning)
	{
		value = null;

		// Checked before Contains, since a Dictionary throws on a null key.
		if (dict == null || key == null)
		{
			if (log_warning)
			{
				Debug.LogWarning("DictHelper: no data to read '" + key + "' from");
			}
			return false;
		}

		// Contains is tested first because the non-generic indexer gives null for a missing key,
		// which would look like a present null value.
		if (!dict.Contains(key))
		{
			if (log_warning)
			{
				Debug.LogWarning("DictHelper: missing key '" + key + "'");
			}
			return false;
		}

		value = dict[key];
		return true;
	}

	private static bool fail<T>(string key, Type type, bool log_warning, out T value)
	{
		if (log_warning)
		{
			Debug.LogWarning("DictHelper: the value of '" + key + "' is not a " + type.Name);
		}

		// An out parameter must be set on every path, so a failure always hands back default(T):
		// false, 0, null or the enum's zero value.
		value = default(T);
		return false;
	}

#endregion
}
