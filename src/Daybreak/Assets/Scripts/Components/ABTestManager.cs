using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// The game's side of the A/B test service (Leanplum): it is started with the user, downloads the variables the
/// dashboard assigns that user, tracks the state (screen or popup) the player is in, and reports the variables'
/// values. The service is not part of this build: a download finishes at once and assigns nothing, so every
/// variable keeps its default, unless the file overrides (ABVariableFileOverrides) set one.
/// </summary>
public class ABTestManager : Singleton<ABTestManager>
{
	#region Nested Types
	public enum VariableValueType
	{
		/// <summary>Per variable: its local name, dashboard value, current value and whether an override sets it.</summary>
		ALL_WITH_RULES,
		/// <summary>The values the game reads now.</summary>
		Current,
		/// <summary>The values the dashboard gives.</summary>
		Dashboard,
	}

	public class ABVariableData
	{
		/// <summary>The dashboard name, "Category.Name".</summary>
		public string LeanplumName { get; set; }

		/// <summary>The name of the variable in ABVariables (with the index for an array's element).</summary>
		public string LocalName { get; set; }

		/// <summary>The value the dashboard gives.</summary>
		public object RawValue { get; set; }
	}
	#endregion

	#region Constants
	private const string LOG_SYSTEM_ID = "ABTestManager";
	#endregion

	#region Events
	/// <summary>
	/// Raised when the variables of the current user have been downloaded.
	/// </summary>
	public static event Action OnDownloadsFinished;
	#endregion

	#region Members
	private static Dictionary<ABVariableBase, string> s_local_names;

	private string m_user_id;
	private string m_advertiser_id;
	private Dictionary<string, object> m_user_attributes;
	private float m_download_timeout;
	private float m_start_timeout;
	private string m_state;
	#endregion

	#region Properties
	public bool Initialized { get; private set; }

	/// <summary>
	/// The user whose variables are used; setting it once initialized downloads that user's variables again.
	/// </summary>
	public string user_id
	{
		get { return m_user_id; }
		set
		{
			m_user_id = value;
			if (Initialized)
			{
				download_variables();
			}
		}
	}

	/// <summary>
	/// Every variable's names and dashboard value (a new list each time).
	/// </summary>
	public static List<ABVariableData> all_ab_variable_data
	{
		get
		{
			Dictionary<ABVariableBase, string> local_names = get_local_names();
			return ABVariableBase.get_all().Select(x => new ABVariableData
			{
				LeanplumName = x.Name,
				LocalName = local_names[x],
				RawValue = x.RawDefaultValue,
			}).ToList();
		}
	}
	#endregion

	#region Public
	/// <summary>
	/// Starts the service for the user and downloads the user's variables.
	/// </summary>
	public void initialize(string user_id, string advertiser_id, Dictionary<string, object> attributes)
	{
		m_user_id = user_id;
		m_advertiser_id = advertiser_id;
		m_user_attributes = attributes != null ? new Dictionary<string, object>(attributes) : new Dictionary<string, object>();
		Initialized = true;

		DebugManager.log(LogLevel.Diagnostic, LOG_SYSTEM_ID, string.Format("Started for user {0} (advertiser {1}, attributes {2}, timeouts {3}s / {4}s)",
			m_user_id, m_advertiser_id, JsonConvert.SerializeObject(m_user_attributes), m_start_timeout, m_download_timeout));

		download_variables();
	}

	/// <summary>
	/// How long the service may take to start and to download the variables.
	/// </summary>
	public void set_network_timeout(float download_timeout, float start_timeout)
	{
		m_download_timeout = download_timeout;
		m_start_timeout = start_timeout;
	}

	/// <summary>
	/// Tells the service which state (screen or popup id; null: none) the player is in now.
	/// </summary>
	public void advance_to_state(string state)
	{
		if (m_state == state)
		{
			return;
		}

		DebugManager.log(LogLevel.Diagnostic, LOG_SYSTEM_ID, string.Format("State {0} -> {1}", m_state ?? "none", state ?? "none"));
		m_state = state;
	}

	/// <summary>
	/// Makes every variable resolve its value again on its next read.
	/// </summary>
	public void mark_all_variables_dirty()
	{
		IList<ABVariableBase> variables = ABVariableBase.get_all();
		for (int i = 0; i < variables.Count; ++i)
		{
			variables[i].mark_dirty();
		}
	}

	/// <summary>
	/// The variables' values as JSON objects keyed by dashboard name, split into chunks of at most max_length
	/// characters (a single variable longer than that gets a chunk of its own).
	/// </summary>
	public static List<string> get_all_variables_as_json(int max_length, VariableValueType value_type)
	{
		Dictionary<ABVariableBase, string> local_names = get_local_names();
		List<ABVariableBase> variables = ABVariableBase.get_all().OrderBy(x => x.Name, StringComparer.Ordinal).ToList();

		List<string> chunks = new List<string>();
		StringBuilder chunk = new StringBuilder();
		for (int i = 0; i < variables.Count; ++i)
		{
			ABVariableBase variable = variables[i];
			string entry = JsonConvert.SerializeObject(variable.Name) + ":" + JsonConvert.SerializeObject(get_value(variable, local_names[variable], value_type));

			// "{" + entries joined by "," + "}"
			if (chunk.Length > 0 && chunk.Length + 1 + entry.Length + 1 > max_length)
			{
				chunks.Add(chunk.Append('}').ToString());
				chunk.Clear();
			}

			chunk.Append(chunk.Length == 0 ? '{' : ',').Append(entry);
		}

		if (chunk.Length > 0)
		{
			chunks.Add(chunk.Append('}').ToString());
		}

		return chunks;
	}
	#endregion

	#region Private
	/// <summary>
	/// Downloads the current user's variables. There is no A/B test service here: the download assigns nothing and
	/// finishes at once; the file overrides are applied, the variables resolve again, and the download is announced.
	/// </summary>
	private void download_variables()
	{
		int num_overrides = Singleton<ABVariableFileOverrides>.Instance.apply_overrides();
		mark_all_variables_dirty();

		DebugManager.log(LogLevel.Diagnostic, LOG_SYSTEM_ID, string.Format("Variables downloaded for user {0}: {1} overridden from file", m_user_id, num_overrides));

		if (OnDownloadsFinished != null)
		{
			OnDownloadsFinished();
		}
	}

	private static object get_value(ABVariableBase variable, string local_name, VariableValueType value_type)
	{
		switch (value_type)
		{
			case VariableValueType.Dashboard:
				return variable.RawDefaultValue;
			case VariableValueType.Current:
				return variable.RawValue;
			default:
				return new Dictionary<string, object>
				{
					{ "local_name", local_name },
					{ "dashboard", variable.RawDefaultValue },
					{ "current", variable.RawValue },
					{ "override", variable.OverrideEnabled },
				};
		}
	}

	/// <summary>
	/// The ABVariables field that holds each variable ("NAME", or "NAME[i]" for an array's element).
	/// </summary>
	private static Dictionary<ABVariableBase, string> get_local_names()
	{
		if (s_local_names != null)
		{
			return s_local_names;
		}

		Dictionary<ABVariableBase, string> local_names = new Dictionary<ABVariableBase, string>();
		foreach (FieldInfo field in typeof(ABVariables).GetFields(BindingFlags.Public | BindingFlags.Static))
		{
			object value = field.GetValue(null);

			ABVariableBase variable = value as ABVariableBase;
			if (variable != null)
			{
				local_names[variable] = field.Name;
				continue;
			}

			ABVariableBase[] array = value as ABVariableBase[];
			if (array != null)
			{
				for (int i = 0; i < array.Length; ++i)
				{
					local_names[array[i]] = field.Name + "[" + i + "]";
				}
			}
		}

		// Variables declared elsewhere are known by their dashboard name alone.
		IList<ABVariableBase> variables = ABVariableBase.get_all();
		for (int i = 0; i < variables.Count; ++i)
		{
			if (!local_names.ContainsKey(variables[i]))
			{
				local_names[variables[i]] = variables[i].Name;
			}
		}

		s_local_names = local_names;
		return s_local_names;
	}
	#endregion
}
