using System;
using UnityEngine;

/// <summary>
/// Encodes values to JSON text and decodes JSON text to MiniJSON's value types (see MiniJsonExtensions).
/// </summary>
public static class JSONUtility
{
	/// <summary>The value of the JSON text (Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool), or null when it is not JSON.</summary>
	public static object decode_json(string json, bool log_errors = true)
	{
		Exception error;
		object value = MiniJsonExtensions.decode(json, out error);

		if (error != null && log_errors)
		{
			Debug.LogWarning("JSONUtility: could not decode JSON: " + error.Message);
		}

		return value;
	}

	public static string encode_json(object value)
	{
		return MiniJsonExtensions.encode(value);
	}
}
