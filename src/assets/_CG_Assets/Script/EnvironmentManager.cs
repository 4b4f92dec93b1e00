using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The server environments the game can talk to, by name, from the Environments data file in Resources: each names the
/// URL of the REST game server, of the accounts API and of the battle server. The current one is the file's "current"
/// environment, unless the debug menu chose another (it takes effect at the next start). A version override from the REST server (VersionOverride) moves the REST calls to that API version.
/// The Leanplum environment attribute is the current environment's name unless a debug setting names another.
/// </summary>
public static class EnvironmentManager
{
	#region Types
	private class EnvironmentInfo
	{
		public string Name;
		public string RESTfulURL;
		public string AccountsURL;
		public string BattleURL;
	}
	#endregion

	#region Constants
	/// <summary>The attribute value that stands for "the environment's own attribute".</summary>
	public const string DEFAULT_LEANPLUM_ATTRIBUTE = "DEFAULT";

	private const string ENVIRONMENTS_RESOURCE = "Environments";
	private const string KEY_CURRENT = "current";
	private const string KEY_ENVIRONMENTS = "environments";
	private const string KEY_NAME = "name";
	private const string KEY_RESTFUL_URL = "restful_url";
	private const string KEY_ACCOUNTS_URL = "accounts_url";
	private const string KEY_BATTLE_URL = "battle_url";

	private const string SAVE_KEY_LEANPLUM_ATTRIBUTE = "EnvironmentManager::LeanplumAttribute";
	private const string SAVE_KEY_ENVIRONMENT_NAME = "EnvironmentManager::EnvironmentName";
	#endregion

	#region Fields
	private static readonly List<EnvironmentInfo> s_environments = new List<EnvironmentInfo>();
	private static EnvironmentInfo s_current;
	private static string s_version_override = string.Empty;
	#endregion

	#region Events
	/// <summary>(old override, new override) when VersionOverride changes.</summary>
	public static event Action<string, string> on_version_override_set_event;
	#endregion

	#region Properties
	public static string EnvironmentName
	{
		get { return Current.Name; }
		set
		{
			PlayerPrefs.SetString(SAVE_KEY_ENVIRONMENT_NAME, value ?? string.Empty);
			PlayerPrefs.Save();
		}
	}

	public static List<string> EnvironmentNames
	{
		get
		{
			ensure_setup();
			List<string> names = new List<string>(s_environments.Count);
			for (int i = 0; i < s_environments.Count; ++i)
			{
				names.Add(s_environments[i].Name);
			}
			return names;
		}
	}

	/// <summary>The REST game server's URL, under the API version that the server asked for when it set an override.</summary>
	public static string RESTfulURL
	{
		get
		{
			string url = Current.RESTfulURL;
			if (string.IsNullOrEmpty(s_version_override))
			{
				return url;
			}
			return url.TrimEnd('/') + "/v" + s_version_override;
		}
	}

	public static string AccountsURL
	{
		get { return Current.AccountsURL; }
	}

	public static string BattleURL
	{
		get { return Current.BattleURL; }
	}

	/// <summary>The API version the REST server moved the game to (empty for none).</summary>
	public static string VersionOverride
	{
		get { return s_version_override; }
		set
		{
			string new_value = value ?? string.Empty;
			if (new_value == s_version_override)
			{
				return;
			}

			string old_value = s_version_override;
			s_version_override = new_value;
			if (on_version_override_set_event != null)
			{
				on_version_override_set_event(old_value, new_value);
			}
		}
	}

	private static EnvironmentInfo Current
	{
		get
		{
			ensure_setup();
			return s_current;
		}
	}
	#endregion

	#region Public
	/// <summary>Reads the environments and picks the current one.</summary>
	public static void setup()
	{
		s_environments.Clear();
		s_current = null;

		TextAsset asset = Resources.Load<TextAsset>(ENVIRONMENTS_RESOURCE);
		Dictionary<string, object> data = asset != null ? asset.text.dictionary_from_json() : null;
		List<object> environments = null;
		if (data == null || !DictHelper.try_get_object(data, KEY_ENVIRONMENTS, out environments, true))
		{
			Debug.LogError("EnvironmentManager - no environments in Resources/" + ENVIRONMENTS_RESOURCE);
			environments = new List<object>();
		}

		for (int i = 0; i < environments.Count; ++i)
		{
			Dictionary<string, object> entry = environments[i] as Dictionary<string, object>;
			EnvironmentInfo info = new EnvironmentInfo();
			if (entry == null
				|| !DictHelper.try_get_object(entry, KEY_NAME, out info.Name, true)
				|| !DictHelper.try_get_object(entry, KEY_RESTFUL_URL, out info.RESTfulURL, true)
				|| !DictHelper.try_get_object(entry, KEY_ACCOUNTS_URL, out info.AccountsURL, true)
				|| !DictHelper.try_get_object(entry, KEY_BATTLE_URL, out info.BattleURL, true))
			{
				continue;
			}
			s_environments.Add(info);
		}

		string current_name = PlayerPrefs.GetString(SAVE_KEY_ENVIRONMENT_NAME, string.Empty);
		if (current_name == string.Empty && data != null)
		{
			DictHelper.try_get_object(data, KEY_CURRENT, out current_name, true);
		}
		s_current = s_environments.Find(x => x.Name == current_name);
		if (s_current == null && s_environments.Count > 0)
		{
			s_current = s_environments[0];
		}
		if (s_current == null)
		{
			// With no environment the game has no server to reach: its calls go nowhere and time out.
			s_current = new EnvironmentInfo { Name = "None", RESTfulURL = string.Empty, AccountsURL = string.Empty, BattleURL = string.Empty };
		}
	}

	public static string get_leanplum_attribute()
	{
		bool setting_explicitly;
		return get_leanplum_attribute(out setting_explicitly);
	}

	/// <summary>The Leanplum environment attribute (an environment's name); setting_explicitly is true where a debug setting chose it rather than the environment.</summary>
	public static string get_leanplum_attribute(out bool setting_explicitly)
	{
		string saved = PlayerPrefs.GetString(SAVE_KEY_LEANPLUM_ATTRIBUTE, string.Empty);
		setting_explicitly = !string.IsNullOrEmpty(saved) && saved != DEFAULT_LEANPLUM_ATTRIBUTE;
		return setting_explicitly ? saved : Current.Name;
	}

	/// <summary>Chooses the Leanplum environment attribute (DEFAULT_LEANPLUM_ATTRIBUTE for the environment's own); it takes effect at the next start.</summary>
	public static void set_leanplum_attribute(string attribute)
	{
		PlayerPrefs.SetString(SAVE_KEY_LEANPLUM_ATTRIBUTE, attribute == DEFAULT_LEANPLUM_ATTRIBUTE ? string.Empty : (attribute ?? string.Empty));
		PlayerPrefs.Save();
	}
	#endregion

	#region Private
	private static void ensure_setup()
	{
		if (s_current == null)
		{
			setup();
		}
	}
	#endregion
}
