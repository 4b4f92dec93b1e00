/// <summary>
/// Tells the player that the ad network has not confirmed the watched shop video yet: the reward is granted once it does
/// (the shop's video offer stays pending until then). Shown by PopupManager when the confirmation timed out.
/// </summary>
public class PopupVideoConfirmationTimedOut : PopupBase
{
}

