/*
 * Shows the terms-of-service tutorial once conditions allow. register subscribes static listeners
 * to tutorial dismissals and the manager heartbeat, and each of those events retries
 * unsubscribe_and_show. The retry waits until no battle is running, a main screen is showing and
 * the display-name tutorial is complete. It then unregisters and either shows or skips this
 * tutorial, depending on ABVariables.TUTORIAL_TERMS_OF_SERVICE_DISPLAYED.
 */
using UnityEngine;


public class TutorialPermissions : TutorialBase
{
	[SerializeField]
	private string m_terms_of_service_url;

	public static void register()
	{
		// Once this tutorial is completed, register subscribes nothing.
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialPermissions>())
			return;

		on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
	}

	public static void unregister()
	{
		on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
	}

	public void on_terms_of_service_click()
	{
		MonoBehaviourSingleton<UIManager>.Instance.open_url(m_terms_of_service_url);
	}

	private static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		unsubscribe_and_show();
	}

	private static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}

	private static void unsubscribe_and_show()
	{
		if (Main.BattleManager.IsInBattle)
			return;

		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
			return;

		// Terms of service MUST be shown after tutorial display name.

		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>())
			return;

		// Unregistering first stops later events from showing or skipping the tutorial a second
		// time.
		unregister();

		if (ABVariables.TUTORIAL_TERMS_OF_SERVICE_DISPLAYED.Value)
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialPermissions>();
		}
		else
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.skip_tutorial<TutorialPermissions>();
		}
	}
}
