using System.Collections.Generic;
using System.Text;

/// <summary>
/// The game's side of analytics. Global event data (session number, player level, network type, ...) is added to
/// every tracked event; events tracked before initialize (which needs the advertiser id) wait in a queue. The
/// analytics service itself is not part of this build: a sent event is logged under the "GameMetrics"
/// system in development builds, and dropped.
/// </summary>
public class Metrics : Singleton<Metrics>
{
	#region Constants
	private const string LOG_SYSTEM_ID = "GameMetrics";
	private const int MAX_QUEUED_EVENTS = 256;
	#endregion

	#region Members
	private static readonly Dictionary<string, string> s_global_event_data = new Dictionary<string, string>();
	private static readonly Queue<KeyValuePair<MetricEventData, MetricsLevel>> s_queued_events = new Queue<KeyValuePair<MetricEventData, MetricsLevel>>();
	private static bool s_is_initialized;
	private static bool s_is_debug;
	private static string s_user_id;
	#endregion

	#region Properties
	/// <summary>
	/// The game's tracker, which decorates events with the game's state (set by Main to GameMetrics).
	/// </summary>
	public static ITrackMetricEvent MetricsWrapper { get; set; }
	#endregion

	#region Static
	/// <summary>
	/// Sets a key that every event tracked from now on carries (an event's own value for the key wins).
	/// </summary>
	public static void add_global_event_data(string key, string value)
	{
		if (string.IsNullOrEmpty(key))
		{
			return;
		}

		s_global_event_data[key] = value;
	}

	/// <summary>
	/// Starts the session for the given user (the advertiser id) and sends the events that waited for it.
	/// </summary>
	public static void initialize(string user_id, bool is_first_session, bool is_debug)
	{
		s_user_id = user_id;
		s_is_debug = is_debug;
		s_is_initialized = true;

		if (s_is_debug)
		{
			DebugManager.log(LogLevel.Debug, LOG_SYSTEM_ID, string.Format("Metrics initialized: user {0}, first session {1}, {2} queued events", user_id, is_first_session, s_queued_events.Count));
		}

		while (s_queued_events.Count > 0)
		{
			KeyValuePair<MetricEventData, MetricsLevel> queued = s_queued_events.Dequeue();
			send(queued.Key, queued.Value);
		}
	}
	#endregion

	#region Public
	/// <summary>
	/// Adds the global event data to the event and sends it (or queues it until initialize).
	/// </summary>
	public void track_metric_event(MetricEventData data, MetricsLevel level)
	{
		if (data == null)
		{
			return;
		}

		foreach (KeyValuePair<string, string> entry in s_global_event_data)
		{
			if (!data.AdditionalData.ContainsKey(entry.Key))
			{
				data.AdditionalData[entry.Key] = entry.Value;
			}
		}

		if (!s_is_initialized)
		{
			if (s_queued_events.Count >= MAX_QUEUED_EVENTS)
			{
				s_queued_events.Dequeue();
			}

			s_queued_events.Enqueue(new KeyValuePair<MetricEventData, MetricsLevel>(data, level));
			return;
		}

		send(data, level);
	}
	#endregion

	#region Private
	private static void send(MetricEventData data, MetricsLevel level)
	{
		// The analytics service is not part of this build: the event ends here.
		if (s_is_debug)
		{
			DebugManager.log(LogLevel.Debug, LOG_SYSTEM_ID, describe(data, level));
		}
	}

	private static string describe(MetricEventData data, MetricsLevel level)
	{
		StringBuilder builder = new StringBuilder(256);
		builder.Append("Event ");
		if (!string.IsNullOrEmpty(data.PrimaryType))
		{
			builder.Append(data.PrimaryType).Append('/');
		}
		if (!string.IsNullOrEmpty(data.SecondaryType))
		{
			builder.Append(data.SecondaryType).Append('/');
		}
		if (!string.IsNullOrEmpty(data.TertiaryType))
		{
			builder.Append(data.TertiaryType).Append('/');
		}
		builder.Append(data.EventName);
		if (data.HasEventValue)
		{
			builder.Append(": ").Append(data.ValueToString);
		}
		builder.Append(" (").Append(level).Append(", user ").Append(s_user_id).Append(')');

		if (data.AdditionalData.Count > 0)
		{
			builder.Append(" [");
			foreach (KeyValuePair<string, string> entry in data.AdditionalData)
			{
				builder.Append(' ').Append(entry.Key).Append('=').Append(entry.Value);
			}
			builder.Append(" ]");
		}

		return builder.ToString();
	}
	#endregion
}
