/*
 * Lets the player write a challenge message and pick an arena, then asks FriendlyBattleManager to
 * create a friendly battle and waits for the server's answer. The answer comes back through static
 * manager events that the popup subscribes to while its listeners are registered. Success closes
 * the popup. A profane-text failure puts the returned text back into the message input.
 */
using UnityEngine;

public class PopupClanFriendlyBattleCreate : PopupBase
{
	[SerializeField] private WidgetArenaSetting m_widget_arena_setting;
	[SerializeField] private UIInput m_input_message;
	
	public override void localize_strings()
	{
		base.localize_strings();
		// Both value and placeholder get the same phrase, so the input opens already holding a
		// ready-made challenge.
		m_input_message.value                      = Localization.Get("PHRASE_CAN_YOU_BEAT_ME", false);
		m_input_message.defaultText                = Localization.Get("PHRASE_CAN_YOU_BEAT_ME", false);
		m_input_message.apply_inactive_color();
	}

	public void on_battle_click()
	{
		// When create_battle returns false, the popup closes at once instead of waiting for a
		// response event.
		if (MonoBehaviourSingleton<FriendlyBattleManager>.Instance.create_battle(m_input_message.value, m_widget_arena_setting.Value.ID))
		{
			start_waiting_for_response();
		}
		else
		{
			dismiss();
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		FriendlyBattleManager.on_battle_created_success_event += on_battle_created_success_listener;
		FriendlyBattleManager.on_battle_created_failure_event += on_battle_created_failure_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		FriendlyBattleManager.on_battle_created_success_event -= on_battle_created_success_listener;
		FriendlyBattleManager.on_battle_created_failure_event -= on_battle_created_failure_listener;
	}

	private void on_battle_created_success_listener()
	{
		// The events are static, so a result that arrives while the popup is hidden is ignored.
		if (!IsShowing)
		{
			return;
		}

		stop_waiting_for_response(true);
		dismiss();
	}

	private void on_battle_created_failure_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message)
	{
		if (!IsShowing)
		{
			return;
		}

		stop_waiting_for_response(false);

		if (error_code == RESTfulServerCallBase.ErrorCode.PROFANE_TEXT)
		{
			// The server's error_message replaces the typed text.
			m_input_message.value = error_message;
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_MESSAGE", false));
		}
	}
}
