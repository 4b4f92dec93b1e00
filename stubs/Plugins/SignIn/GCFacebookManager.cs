// Stand-in for the GC framework's Facebook sign-in manager: initialized when first used, signed in to the local account made from the device's id.
public class GCFacebookManager
{
	private static GCFacebookManager s_instance;

	public static GCFacebookManager Instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new GCFacebookManager();
			return s_instance;
		}
	}

	private GCFacebookManager()
	{
		// The SDK starts and signs in to the device's local account at once.
		IsInitialized = true;
	}

	public bool IsInitialized { get; private set; }
	public GCSocialUser CurrentUser { get { return IsInitialized ? GCSocialUser.local("fb_") : null; } }
}
