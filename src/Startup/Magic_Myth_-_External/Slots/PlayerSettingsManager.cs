using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's settings kept on the game server: values by key, loaded with player_settings/retrieve_data and written
/// back with player_settings/set_data. A changed setting is dirty until the server has taken it; dirty settings win over
/// the server's values when they load, and are sent once the settings are loaded.
/// Values are kept as the server's JSON holds them: bool, long (int), double (float and double), string (strings,
/// enum names and dates in round-trip form).
/// </summary>
public class PlayerSettingsManager : IServerDataManager
{
#region Constants

	private const string KEY_KEYS = "keys";
	private const string KEY_SETTINGS = "settings";

	private const string DATE_FORMAT = "o";

#endregion

#region Events

	public event Action<IServerDataManager, bool> on_loaded_event;

#endregion

#region Properties

	public bool IsReadyToLoad
	{
		get { return true; }
	}

	public bool IsSetup { get; private set; }

	/// <summary>The settings by key (null before setup).</summary>
	public Dictionary<string, PlayerSetting> Settings { get; private set; }

#endregion

#region IServerDataManager

	public void load()
	{
		if (IsSetup || !IsReadyToLoad)
		{
			return;
		}

		if (RESTfulServerCallManager.send(RESTfulActionType.PlayerSettingsRetrieveData, on_load_call_finished) == null)
		{
			invoke_on_loaded_event(false);
		}
	}

	public void setup()
	{
		if (IsSetup)
		{
			return;
		}

		if (Settings == null)
		{
			Settings = new Dictionary<string, PlayerSetting>();
		}
	}

	public void shutdown()
	{
		IsSetup = false;
		Settings = null;
	}

#endregion

#region Public Methods

	public bool has_key(string key)
	{
		return key != null && Settings != null && Settings.ContainsKey(key);
	}

	/// <summary>Asks the server again for the values of the keys (that it changes itself).</summary>
	public void refresh(string[] keys)
	{
		if (!IsSetup || keys == null || keys.Length == 0)
		{
			return;
		}

		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_KEYS] = new List<object>(keys);
		RESTfulServerCallManager.send(RESTfulActionType.PlayerSettingsRetrieveData, request, relay => on_refresh_call_finished(relay, keys));
	}

	/// <summary>
	/// Copies the value of the key from the local save (SaveSystem) read as T, when the local save has it and the
	/// settings do not yet (or always, with overwrite).
	/// </summary>
	public void copy_from_local_save<T>(string key, bool overwrite = false)
	{
		if (!should_copy_from_local_save(key, overwrite))
		{
			return;
		}

		Type type = typeof(T);
		if (type == typeof(bool))
		{
			set_bool(key, SaveSystem.get_bool(key));
		}
		else if (type == typeof(int))
		{
			set_int(key, SaveSystem.get_int(key));
		}
		else if (type == typeof(float))
		{
			set_float(key, SaveSystem.get_float(key));
		}
		else if (type == typeof(double))
		{
			set_double(key, SaveSystem.get_double(key));
		}
		else if (type == typeof(DateTime))
		{
			set_date_time(key, SaveSystem.get_date(key));
		}
		else if (type == typeof(string) || type.IsEnum)
		{
			// Both keep strings and enum names as strings.
			set_string(key, SaveSystem.get_string(key));
		}
		else
		{
			Debug.LogWarning("PlayerSettingsManager: cannot copy a " + type.Name + " from the local save (" + key + ")");
		}
	}

	/// <summary>Copies the value of the key from the local save as it is kept there (see copy_from_local_save&lt;T&gt;).</summary>
	public void copy_from_local_save(string key, bool overwrite)
	{
		if (!should_copy_from_local_save(key, overwrite))
		{
			return;
		}

		set_value(key, to_setting_value(SaveSystem.get_value(key)));
	}

#endregion

#region Getters

	public bool get_bool(string key, bool default_value = false)
	{
		bool value;
		ObjectHelper.try_get_bool(get_value(key), out value, default_value);
		return value;
	}

	public DateTime get_date_time(string key, DateTime default_value = default(DateTime))
	{
		// A missing value is not a date (ObjectHelper reads null as DateTime.MinValue).
		object obj = get_value(key);
		DateTime value;
		return obj != null && ObjectHelper.try_get_date_time(obj, out value, default_value) ? value : default_value;
	}

	public double get_double(string key, double default_value = 0.0)
	{
		double value;
		ObjectHelper.try_get_double(get_value(key), out value, default_value);
		return value;
	}

	public T get_enum<T>(string key, T default_value = default(T)) where T : struct, Enum
	{
		T value;
		ObjectHelper.try_get_enum(get_value(key), out value, default_value);
		return value;
	}

	public float get_float(string key, float default_value = 0f)
	{
		float value;
		ObjectHelper.try_get_float(get_value(key), out value, default_value);
		return value;
	}

	public int get_int(string key, int default_value = 0)
	{
		int value;
		ObjectHelper.try_get_int(get_value(key), out value, default_value);
		return value;
	}

	public string get_string(string key, string default_value = null)
	{
		string value;
		ObjectHelper.try_get_object(get_value(key), out value, default_value);
		return value;
	}

#endregion

#region Setters

	public void set_bool(string key, bool value)
	{
		set_value(key, value);
	}

	public void set_date_time(string key, DateTime value)
	{
		set_value(key, to_setting_value(value));
	}

	public void set_double(string key, double value)
	{
		set_value(key, value);
	}

	public void set_enum<T>(string key, T value) where T : struct, Enum
	{
		set_value(key, to_setting_value(value));
	}

	public void set_float(string key, float value)
	{
		set_value(key, (double)value);
	}

	public void set_int(string key, int value)
	{
		set_value(key, (long)value);
	}

	public void set_string(string key, string value)
	{
		set_value(key, value);
	}

#endregion

#region Private Methods

	private object get_value(string key)
	{
		PlayerSetting setting;
		return key != null && Settings != null && Settings.TryGetValue(key, out setting) ? setting.Value : null;
	}

	private void set_value(string key, object value)
	{
		if (key == null || Settings == null)
		{
			return;
		}

		PlayerSetting setting;
		if (Settings.TryGetValue(key, out setting))
		{
			if (Equals(setting.Value, value))
			{
				return;
			}
			setting.Value = value;
		}
		else
		{
			setting = new PlayerSetting(key, value);
			Settings[key] = setting;
		}

		setting.IsDirty = true;
		send_dirty_settings();
	}

	/// <summary>The form in which the settings (and the server) keep a value.</summary>
	private static object to_setting_value(object value)
	{
		if (value is DateTime)
		{
			return ((DateTime)value).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
		}
		if (value is Enum)
		{
			return value.ToString();
		}
		if (value is int || value is short || value is sbyte || value is uint || value is ushort || value is byte)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}
		if (value is float)
		{
			return (double)(float)value;
		}
		return value;
	}

	private bool should_copy_from_local_save(string key, bool overwrite)
	{
		return Settings != null && SaveSystem.has_key(key) && (overwrite || !has_key(key));
	}

	/// <summary>Sends the dirty settings to the server, once the settings are loaded.</summary>
	private void send_dirty_settings()
	{
		if (!IsSetup)
		{
			return;
		}

		Dictionary<string, object> values = new Dictionary<string, object>();
		foreach (KeyValuePair<string, PlayerSetting> pair in Settings)
		{
			if (pair.Value.IsDirty)
			{
				values[pair.Key] = pair.Value.Value;
			}
		}

		if (values.Count == 0)
		{
			return;
		}

		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_SETTINGS] = values;
		RESTfulServerCallManager.send(RESTfulActionType.PlayerSettingsSetData, request, relay => on_set_data_call_finished(relay, values));
	}

	/// <summary>Takes the server's values, except over dirty settings.</summary>
	private void apply_settings(IDictionary values)
	{
		foreach (DictionaryEntry entry in values)
		{
			string key = entry.Key as string;
			if (key == null)
			{
				continue;
			}

			PlayerSetting setting;
			if (!Settings.TryGetValue(key, out setting))
			{
				Settings[key] = new PlayerSetting(key, entry.Value);
			}
			else if (!setting.IsDirty)
			{
				setting.Value = entry.Value;
			}
		}
	}

	private void invoke_on_loaded_event(bool success)
	{
		if (on_loaded_event != null)
		{
			on_loaded_event(this, success);
		}
	}

	private void on_load_call_finished(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		IDictionary values;
		if (Settings == null
			|| !RESTfulServerCallManager.validate_response(server_call, KEY_SETTINGS)
			|| !DictHelper.try_get_object(server_call.ResponseData, KEY_SETTINGS, out values, true))
		{
			invoke_on_loaded_event(false);
			return;
		}

		apply_settings(values);
		IsSetup = true;
		invoke_on_loaded_event(true);

		// Settings changed before the load.
		send_dirty_settings();
	}

	private void on_refresh_call_finished(object obj, string[] keys)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		IDictionary values;
		if (!IsSetup
			|| !RESTfulServerCallManager.validate_response(server_call, KEY_SETTINGS)
			|| !DictHelper.try_get_object(server_call.ResponseData, KEY_SETTINGS, out values, true))
		{
			return;
		}

		apply_settings(values);

		// A key that the server no longer holds has gone back to its default.
		for (int i = 0; i < keys.Length; ++i)
		{
			PlayerSetting setting;
			if (keys[i] != null && !values.Contains(keys[i]) && Settings.TryGetValue(keys[i], out setting) && !setting.IsDirty)
			{
				Settings.Remove(keys[i]);
			}
		}
	}

	private void on_set_data_call_finished(object obj, Dictionary<string, object> sent_values)
	{
		// On failure the settings stay dirty, and go with the next change.
		if (Settings == null || !RESTfulServerCallManager.validate_response(obj as RESTfulServerCallBase))
		{
			return;
		}

		foreach (KeyValuePair<string, object> pair in sent_values)
		{
			PlayerSetting setting;
			if (Settings.TryGetValue(pair.Key, out setting) && Equals(setting.Value, pair.Value))
			{
				setting.IsDirty = false;
			}
		}
	}

#endregion
}
