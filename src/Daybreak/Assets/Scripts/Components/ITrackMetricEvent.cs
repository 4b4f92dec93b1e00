/// <summary>
/// Something that takes metric events to track (GameMetrics, which adds the game's state to each event before
/// handing it to Metrics).
/// </summary>
public interface ITrackMetricEvent
{
	void track_metric_event(MetricEventData data, MetricsLevel level);
}
