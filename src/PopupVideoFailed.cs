/// <summary>
/// Tells the player that the video could not be shown (the server refused the video's offer, or the ad network had no
/// video), so no reward comes of it. Shown by PopupManager; the back button dismisses it.
/// </summary>
public class PopupVideoFailed : PopupBase
{
}

