using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's local saved state: values by key, kept in memory and written to a JSON save file through
/// SaveStateExporter (Application.persistentDataPath). The game's save file is read on first use (and again by
/// load_game_state), so that a new start of the program finds what the last one saved.
/// </summary>
public static class SaveSystem
{
#region Constants

	/// <summary>The save file of the game's state.</summary>
	public const string SAVE_FILE_NAME = "TacticzSave";

	/// <summary>Dates are kept as round-trip strings (exact to the tick, with their kind).</summary>
	private const string DATE_FORMAT = "o";

#endregion

#region Events

	public static event Action on_load_game_state_started_event;
	public static event Action<bool> on_load_game_state_finished_event;
	public static event Action<bool> on_save_game_state_event;

#endregion

#region Properties

	/// <summary>True when the values came from the save file (false before the first save of a new install, or when it could not be read).</summary>
	public static bool IsDataLoaded
	{
		get
		{
			ensure_loaded();
			return s_is_data_loaded;
		}
	}

	/// <summary>True when a value changed since the save file was last read or written.</summary>
	public static bool IsDataModified
	{
		get
		{
			ensure_loaded();
			return s_is_data_modified;
		}
	}

	private static Dictionary<string, object> Data
	{
		get
		{
			ensure_loaded();
			return s_data;
		}
	}

#endregion

#region Loading and Saving

	/// <summary>Reads the game's save file again, replacing the values in memory when it holds any.</summary>
	public static void load_game_state()
	{
		ensure_loaded();

		if (on_load_game_state_started_event != null)
		{
			on_load_game_state_started_event();
		}

		bool success = load(SAVE_FILE_NAME);

		if (on_load_game_state_finished_event != null)
		{
			on_load_game_state_finished_event(success);
		}
	}

	/// <summary>Writes the values to the save file of that name; writing the game's save file clears IsDataModified.</summary>
	public static void save_game_state(string file_name)
	{
		bool success = SaveStateExporter.export(file_name, Data);

		if (success && file_name == SAVE_FILE_NAME)
		{
			s_is_data_modified = false;
		}

		if (!success)
		{
			Debug.LogWarning("SaveSystem: could not write the save file " + file_name);
		}

		if (on_save_game_state_event != null)
		{
			on_save_game_state_event(success);
		}
	}

	/// <summary>Forgets every value and deletes the save file.</summary>
	public static void delete_all(string file_name)
	{
		Data.Clear();
		s_is_data_loaded = false;
		s_is_data_modified = false;
		SaveStateExporter.delete(file_name);
	}

	/// <summary>Forgets the value of the key (every type of value is kept whole under its key).</summary>
	public static void delete_key(string key, SaveKeyType key_type)
	{
		if (key != null && Data.Remove(key))
		{
			s_is_data_modified = true;
		}
	}

	public static bool has_key(string key)
	{
		return key != null && Data.ContainsKey(key);
	}

#endregion

#region Getters

	/// <summary>The value of the key as it is kept (bool, long, float, double or string; dates and enum names are strings), or null.</summary>
	public static object get_value(string key)
	{
		object value;
		return key != null && Data.TryGetValue(key, out value) ? value : null;
	}

	public static bool get_bool(string key, bool default_value = false)
	{
		bool value;
		ObjectHelper.try_get_bool(get_value(key), out value, default_value);
		return value;
	}

	public static DateTime get_date(string key, DateTime default_value = default(DateTime))
	{
		// A missing value is not a date (ObjectHelper reads null as DateTime.MinValue).
		object obj = get_value(key);
		DateTime value;
		return obj != null && ObjectHelper.try_get_date_time(obj, out value, default_value) ? value : default_value;
	}

	public static double get_double(string key, double default_value = 0.0)
	{
		double value;
		ObjectHelper.try_get_double(get_value(key), out value, default_value);
		return value;
	}

	public static T get_enum<T>(string key, T default_value = default(T)) where T : struct, Enum
	{
		T value;
		ObjectHelper.try_get_enum(get_value(key), out value, default_value);
		return value;
	}

	public static float get_float(string key, float default_value = 0f)
	{
		float value;
		ObjectHelper.try_get_float(get_value(key), out value, default_value);
		return value;
	}

	public static int get_int(string key, int default_value = 0)
	{
		int value;
		ObjectHelper.try_get_int(get_value(key), out value, default_value);
		return value;
	}

	public static string get_string(string key, string default_value = null)
	{
		string value;
		ObjectHelper.try_get_object(get_value(key), out value, default_value);
		return value;
	}

#endregion

#region Setters

	public static void set_bool(string key, bool value)
	{
		bool current;
		if (!ObjectHelper.try_get_bool(get_value(key), out current) || current != value)
		{
			set_value(key, value);
		}
	}

	public static void set_date(string key, DateTime value)
	{
		set_string(key, value.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
	}

	public static void set_double(string key, double value)
	{
		double current;
		if (!ObjectHelper.try_get_double(get_value(key), out current) || current != value)
		{
			set_value(key, value);
		}
	}

	/// <summary>Keeps the value's name.</summary>
	public static void set_enum<T>(string key, T value) where T : struct, Enum
	{
		set_string(key, value.ToString());
	}

	public static void set_float(string key, float value)
	{
		float current;
		if (!ObjectHelper.try_get_float(get_value(key), out current) || current != value)
		{
			set_value(key, value);
		}
	}

	public static void set_int(string key, int value)
	{
		int current;
		if (!ObjectHelper.try_get_int(get_value(key), out current) || current != value)
		{
			set_value(key, (long)value);
		}
	}

	public static void set_string(string key, string value)
	{
		string current = get_value(key) as string;
		if (current == null || current != value)
		{
			set_value(key, value);
		}
	}

#endregion

#region Private Methods

	/// <summary>Reads the game's save file on first use, and again when the save file directory changed (another player's data).</summary>
	private static void ensure_loaded()
	{
		string directory = Application.persistentDataPath;
		if (s_data != null && s_data_directory == directory)
		{
			return;
		}

		s_data = new Dictionary<string, object>();
		s_data_directory = directory;
		s_is_data_loaded = false;
		s_is_data_modified = false;
		load(SAVE_FILE_NAME);
	}

	private static bool load(string file_name)
	{
		Dictionary<string, object> data;
		bool success = SaveStateExporter.import(file_name, out data);

		if (!success)
		{
			s_is_data_loaded = false;
			Debug.LogWarning("SaveSystem: could not read the save file " + file_name);
		}
		else if (data != null)
		{
			s_data = data;
			s_is_data_loaded = true;
			s_is_data_modified = false;
		}

		return success;
	}

	private static void set_value(string key, object value)
	{
		if (key == null)
		{
			return;
		}

		Data[key] = value;
		s_is_data_modified = true;
	}

#endregion

#region Variables

	private static Dictionary<string, object> s_data;
	private static string s_data_directory;
	private static bool s_is_data_loaded;
	private static bool s_is_data_modified;

#endregion
}
