// Stand-in for the GC framework's Google Play Games sign-in manager: initialized when first used, signed in to the local account made from the device's id.
public class GCGooglePlayGamesManager
{
	private static GCGooglePlayGamesManager s_instance;

	public static GCGooglePlayGamesManager Instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new GCGooglePlayGamesManager();
			return s_instance;
		}
	}

	private GCGooglePlayGamesManager()
	{
		// The SDK starts and signs in to the device's local account at once.
		IsInitialized = true;
	}

	public bool IsInitialized { get; private set; }
	public GCSocialUser CurrentUser { get { return IsInitialized ? GCSocialUser.local("gpg_") : null; } }
}
