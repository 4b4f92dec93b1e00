// Stand-in for the AppsFlyer attribution SDK (through the game's track_event wrapper): analytics events are dropped here.
public static class AppsFlyer
{
	/// <summary>Reports an in-app event to AppsFlyer; dropped.</summary>
	public static void track_event(string event_name)
	{
	}
}
