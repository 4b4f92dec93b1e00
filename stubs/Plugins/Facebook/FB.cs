// Stand-in for the Facebook SDK for Unity's FB: the app's Facebook id. No FacebookSettings asset ships here and nothing initializes the SDK, so the id is empty.
namespace Facebook.Unity
{
	public static class FB
	{
		public static string AppId { get; private set; } = string.Empty;
	}
}
