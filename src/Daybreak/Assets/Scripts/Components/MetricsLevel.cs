/// <summary>
/// How important a tracked metric event is: BASIC events are the ones every build tracks.
/// </summary>
public enum MetricsLevel
{
	BASIC = 0,
}
