// Stand-in for the in-house TapjoyAdapter over the Tapjoy SDK: pay-per-engagement actions are analytics here and are dropped; SupportURL is Tapjoy's page for missing currency.
public static class TapjoyAdapter
{
	public const string SUPPORT_URL = "https://www.tapjoy.com/support/";

	public static string SupportURL { get { return SUPPORT_URL; } }

	/// <summary>Tells Tapjoy that the player completed a pay-per-engagement action; dropped.</summary>
	public static void action_complete(string action_id)
	{
	}
}
