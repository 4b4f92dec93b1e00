using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One analytics event: its name, up to three type levels (e.g. "UI" / "Dialogs" / "Shop"), an optional numeric
/// value, and the additional data (string keys and values) that the game and Metrics add to it.
/// </summary>
public class MetricEventData
{
	#region Members
	private readonly double m_event_value;
	#endregion

	#region Constructors
	public MetricEventData(string event_name, string primary_type, Dictionary<string, string> additional_data)
		: this(event_name, primary_type, null, null, additional_data)
	{
	}

	public MetricEventData(string event_name, string primary_type, string secondary_type, Dictionary<string, string> additional_data)
		: this(event_name, primary_type, secondary_type, null, additional_data)
	{
	}

	public MetricEventData(string event_name, string primary_type, string secondary_type, string tertiary_type, Dictionary<string, string> additional_data)
	{
		EventName = event_name;
		PrimaryType = primary_type;
		SecondaryType = secondary_type;
		TertiaryType = tertiary_type;

		// Copied: the game adds its own keys to every event, and callers reuse their dictionaries.
		AdditionalData = additional_data != null ? new Dictionary<string, string>(additional_data) : new Dictionary<string, string>();
	}

	public MetricEventData(string event_name, string primary_type, string secondary_type, string tertiary_type, Dictionary<string, string> additional_data, double event_value)
		: this(event_name, primary_type, secondary_type, tertiary_type, additional_data)
	{
		m_event_value = event_value;
		HasEventValue = true;
	}
	#endregion

	#region Properties
	public string EventName { get; private set; }
	public string PrimaryType { get; private set; }
	public string SecondaryType { get; private set; }
	public string TertiaryType { get; private set; }
	public Dictionary<string, string> AdditionalData { get; private set; }
	public bool HasEventValue { get; private set; }

	/// <summary>
	/// The event's value as text (empty when it has none).
	/// </summary>
	public string ValueToString
	{
		get { return HasEventValue ? m_event_value.ToString(CultureInfo.InvariantCulture) : string.Empty; }
	}
	#endregion
}
