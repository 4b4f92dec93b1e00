using UnityEngine;
using System;

public class PopupNoInternet : PopupGenericMessage
{
	private bool m_was_screen_loading_inactive_on_show = false;

	public static bool Pending { get; set; }

	public static bool show_if_pending()
	{
		if (!Pending)
		{
			return false;
		}

		// Cleared before the connectivity check, so a flag left over from a disconnect is dropped
		// once connected. Returning false lets the next popup in the chain show.
		Pending = false;

		if (NetworkStateManager.isConnected)
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show();
		return true;
	}

	public void show(Action on_dismiss = null, UIShowSource source = UIShowSource.Untracked)
	{
		base.show(null, null, on_dismiss, source);
	}

	/// <summary>
	/// Records whether the loading screen was absent at show time. on_dismiss_start reloads only if
	/// it is also absent then.
	/// </summary>
	protected override void on_show_start()
	{
		base.on_show_start();
		
		// See comments in on_dismiss_start.
		m_was_screen_loading_inactive_on_show = !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>();

		// This popup can get triggered in the middle of the tutorial, so reset 
		// the tutorial to show everything later.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial != null)
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.CurrentTutorial.dismiss();
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		/**********************************************
		 * Server reconnection logic.
		 *
		 * If no connection AND we're not running SplashScreen 
		 * (i.e. not in the loading screen), 
		 * try to reconnect to server. No longer need to restart
		 * the app unless loading SplashScreen fails.
		 * IF this failed while loading SplashScreen, we should expect no internet
		 * popup to re-appear.
		 **********/
		bool is_screen_loading_inactive = !MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>();
		// A popup shown over the loading screen does not reload on dismiss unless Main.HasTimedOut
		// is true.
		if ((m_was_screen_loading_inactive_on_show && is_screen_loading_inactive) || Main.HasTimedOut)
		{
			// NOTE: Invokes SplashScreen scene again if we timed out
			Main.reload_server_data();
		}
	}
}
