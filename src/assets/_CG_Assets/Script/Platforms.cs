using UnityEngine;

/// <summary>
/// Which platform and store the running build is for.
/// </summary>
public static class Platforms
{
	#region Constants
	private const string AMAZON_MANUFACTURER = "Amazon";
	#endregion

	#region Properties
	public static Platform platform
	{
		get
		{
#if UNITY_IOS
			return Platform.iOS;
#else
			return Application.platform == RuntimePlatform.Android ? Platform.Android : Platform.Standalone;
#endif
		}
	}

	public static bool IsiOS
	{
		get { return platform == Platform.iOS; }
	}

	/// <summary>An Android device of Amazon's (the Amazon app store): its model names the manufacturer first.</summary>
	public static bool IsAmazon
	{
		get { return platform == Platform.Android && SystemInfo.deviceModel.StartsWith(AMAZON_MANUFACTURER); }
	}
	#endregion
}
