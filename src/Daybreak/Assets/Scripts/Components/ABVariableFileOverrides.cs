using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A/B variable overrides kept in a file for development: ab_variable_overrides.json in Application.persistentDataPath,
/// a JSON object of dashboard names and values ({"Battles.UnitSpeedCoefficient": 2}). ABTestManager applies it after
/// each download. export_variable_state writes the variables' state in the same form (a "Current" export, renamed,
/// is an overrides file).
/// </summary>
public class ABVariableFileOverrides : Singleton<ABVariableFileOverrides>
{
	#region Constants
	private const string OVERRIDES_FILE_NAME = "ab_variable_overrides.json";
	private const string EXPORT_FILE_NAME_FORMAT = "ab_variables_{0}.json";
	#endregion

	#region Properties
	public string OverridesFilePath { get { return Path.Combine(Application.persistentDataPath, OVERRIDES_FILE_NAME); } }
	#endregion

	#region Public
	/// <summary>
	/// Writes the variables' values of the given kind to file_path (empty: ab_variables_[kind].json in
	/// Application.persistentDataPath). Returns the path written, or null when it could not be written.
	/// </summary>
	public string export_variable_state(string file_path, ABTestManager.VariableValueType value_type)
	{
		if (string.IsNullOrEmpty(file_path))
		{
			file_path = Path.Combine(Application.persistentDataPath, string.Format(EXPORT_FILE_NAME_FORMAT, value_type));
		}

		List<string> chunks = ABTestManager.get_all_variables_as_json(int.MaxValue, value_type);
		string json = chunks.Count > 0 ? JToken.Parse(chunks[0]).ToString(Formatting.Indented) : "{}";

		try
		{
			string directory = Path.GetDirectoryName(file_path);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}

			File.WriteAllText(file_path, json);
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Debug.LogWarning("ABVariableFileOverrides: could not export to " + file_path + ": " + e.Message);
			return null;
		}

		Debug.Log("ABVariableFileOverrides: exported " + value_type + " values to " + file_path);
		return file_path;
	}

	/// <summary>
	/// Sets the overrides the file holds, and clears the others. Returns how many variables it overrides.
	/// </summary>
	public int apply_overrides()
	{
		Dictionary<string, object> overrides = read_overrides();

		int num_overridden = 0;
		IList<ABVariableBase> variables = ABVariableBase.get_all();
		for (int i = 0; i < variables.Count; ++i)
		{
			ABVariableBase variable = variables[i];

			object raw_value;
			if (overrides.TryGetValue(variable.Name, out raw_value) && variable.set_override_raw(raw_value))
			{
				++num_overridden;
			}
			else if (variable.OverrideEnabled)
			{
				variable.clear_override();
			}
		}

		foreach (string name in overrides.Keys)
		{
			if (ABVariableBase.find(name) == null)
			{
				Debug.LogWarning("ABVariableFileOverrides: no variable is named " + name);
			}
		}

		return num_overridden;
	}
	#endregion

	#region Private
	private Dictionary<string, object> read_overrides()
	{
		Dictionary<string, object> overrides = new Dictionary<string, object>(StringComparer.Ordinal);

		string path = OverridesFilePath;
		if (!File.Exists(path))
		{
			return overrides;
		}

		try
		{
			JObject root = JObject.Parse(File.ReadAllText(path));
			foreach (JProperty property in root.Properties())
			{
				JValue value = property.Value as JValue;
				if (value != null)
				{
					overrides[property.Name] = value.Value;
				}
			}
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
		{
			Debug.LogWarning("ABVariableFileOverrides: could not read " + path + ": " + e.Message);
		}

		return overrides;
	}
	#endregion
}
