/*
 * A mandatory tutorial that keeps achievements, leaderboards and the shop locked until it is shown
 * or skipped, and then grants the TutorialManager reward. register either unlocks content at once
 * for players who have completed it, or locks those screens and subscribes static listeners.
 * unsubscribe_and_show waits until there is no battle, a main screen is showing and
 * TutorialPermissions is complete. It then unregisters and either shows the tutorial or, when the
 * AB flag is false, skips it and unlocks content directly. The confirm click pays out the reward
 * with a flyoff and completes once the flyoff has finished.
 */
using UnityEngine;
using System;

/*===============================================================================================
| Name: TutorialUnlockedMultiplayer
| Summary: Mandatory Tutorial.
|       Point at gems currency and say earning them with wins.
|		Display the hard currency earned as this tutorial's reward.
| Chance to skip: Acceptable at the end of the tutorial, mandatory otherwise.
=================================================================================================*/
public class TutorialUnlockedMultiplayer : TutorialBase
{
	[SerializeField] private UILabel m_label_reward;
	[SerializeField] private UITexture m_texture_character;
	[SerializeField] private TutorialCharacterVariant m_character_variant = TutorialCharacterVariant.AweInspired;

	/// <summary>
	/// Set while waiting for the flyoff so repeated confirm clicks neither add the reward twice nor
	/// schedule complete twice; on_show_start resets it.
	/// </summary>
	private bool m_waiting_to_complete;

	/*===========================================================================================
	| Static Methods
	===========================================================================================*/
	public static void register()
	{
		if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
		{
			// Completed players still need the content flags set on each registration, because the
			// locks and the Should flags are static state.
			unlock_content();
			return;
		}

		ScreenAchievements.IsLocked = true;
		ScreenLeaderboards.IsLocked = true;
		ScreenShop.IsLocked = true;
		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
		TutorialManager.on_tutorial_skip_event += on_tutorial_skip_listener;
	}

	public static void unregister()
	{
		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
		TutorialManager.on_tutorial_skip_event -= on_tutorial_skip_listener;
	}

	private static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		// The tutorial will record itself with the skip/complete/fail methods.
		unsubscribe_and_show();
	}

	private static void on_tutorial_skip_listener(Type type)
	{
		// Only skip events for this tutorial's own type trigger the check.
		if (type == typeof(TutorialUnlockedMultiplayer))
		{
			unsubscribe_and_show();
		}
	}

	private static void on_tutorial_heartbeat_listener()
	{
		unsubscribe_and_show();
	}

	private static void unsubscribe_and_show()
	{
		// Do not show during a battle.
		if (Main.BattleManager.IsInBattle)
		{
			return;
		}

		// Do not show until the ScreenHome is open and no screen is transitioning.
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return;
		}

		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialPermissions>())
		{
			return;
		}

		unregister();

		// When the AB flag is false, the dialog is skipped and content is unlocked without any
		// reward being granted.
		if (ABVariables.TUTORIAL_CONGRATS_DIALOG_DISPLAYED.Value)
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialUnlockedMultiplayer>();
		}
		else
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.skip_tutorial<TutorialUnlockedMultiplayer>();
			unlock_content();
		}
	}


	/*===========================================================================================
	| Main
	===========================================================================================*/
	public void on_confirm_click()
	{
		if (m_waiting_to_complete)
		{
			return;
		}

		PlayerResourceChangeData resource = MonoBehaviourSingleton<TutorialManager>.Instance.TutorialReward;
		// A null or zero reward completes the tutorial immediately, with no flyoff and nothing
		// added.
		if (resource == null || resource.Amount == 0)
		{
			complete();
			return;
		}
		
		// The flyoff duration is returned and reused as the delay before complete, so the tutorial
		// closes after the animation.
		float flyoff_time = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, MonoBehaviourSingleton<TutorialManager>.Instance.TutorialReward, 0f, m_label_reward.transform);
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(resource, PlayerResourceSource.Tutorial);
		
		m_waiting_to_complete = true;
		GameHelper.wait_to_call(this, new System.Action(complete), flyoff_time, false);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_waiting_to_complete = false;

		PlayerResourceChangeData resource = MonoBehaviourSingleton<TutorialManager>.Instance.TutorialReward;
		// The label is hidden only when no reward exists; a zero amount still shows "0".
		NGUITools.SetActive(m_label_reward, resource != null);
		if (resource != null)
		{
			m_label_reward.text = resource.Amount.ToString();
		}

		m_texture_character.mainTexture = MonoBehaviourSingleton<TutorialManager>.Instance.get_character_texture(m_character_variant);

		// Content is unlocked as soon as the tutorial is shown, before the confirm click.
		unlock_content();
	}

	/// <summary>
	/// Clears the three screen locks, enables multiplayer content on the HUDs and home screen,
	/// advances the predicted arena, and forces a poll for external rewards. It is called from
	/// register, from the skip path and from on_show_start.
	/// </summary>
	public static void unlock_content()
	{
		ScreenAchievements.IsLocked = false;
		ScreenLeaderboards.IsLocked = false;
		ScreenShop.IsLocked = false;
		HUDBottom.ShouldShowMultiplayerContent = true;
		HUDTop.ShouldShowMultiplayerContent = true;
		ScreenHome.ShouldShowMultiplayerContent = true;
		Main.PlayerProfileManager.predict_advance_to_first_arena();
		MonoBehaviourSingleton<RESTfulNotificationManager>.Instance.force_poll(RESTfulNotificationTypes.ExternalRewards);
	}
}
