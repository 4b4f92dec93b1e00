/// <summary>
/// Tells the player that the ad network has not confirmed the watched chest upgrade video yet: the chest is upgraded once
/// it does. Shown on the home screen only: where the time-out comes elsewhere, it waits (Pending) for PopupManager's
/// pending popups.
/// </summary>
public class PopupVideoConfirmationTimedOutChestUpgrade : PopupBase
{
	#region Properties
	/// <summary>Waiting to be shown once the home screen shows.</summary>
	public static bool Pending { get; set; }
	#endregion

	#region Public
	public static bool show_if_pending()
	{
		if (!Pending)
		{
			return false;
		}

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
		{
			return false;
		}

		Pending = false;
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoConfirmationTimedOutChestUpgrade>().show();
		return true;
	}
	#endregion
}
