/*
 * Collects a title and a message from the clan leader, sends them through ClanManager, and waits
 * for the sent event. The OK button is available only when both inputs hold non-whitespace text.
 * Clicking it anyway reports which field is missing. On a profane-text reply, the server names the
 * offending field by its key, and its returned text replaces that input.
 */
using UnityEngine;

public class PopupClanLeaderMessage : PopupBase
{
	/// <summary>
	/// These limits appear in the placeholder hints built by localize_strings.
	/// </summary>
	private const int MAX_CHARACTERS_MESSAGE = 256;
	private const int MAX_CHARACTERS_TITLE   = 32;
	/// <summary>
	/// Matched against the field_name reported with a profane-text error.
	/// </summary>
	private const string KEY_MESSAGE         = "message";
	private const string KEY_SUBJECT         = "subject";

	[SerializeField] private UIButton m_button_ok;
	[SerializeField] private UIInput m_input_message;
	[SerializeField] private UIInput m_input_title;

	/// <summary>
	/// Success and validation flyoffs start from the message input, set in Awake.
	/// </summary>
	private Transform m_transform_flyoff_origin;

	public override void localize_strings()
	{
		base.localize_strings();
		m_input_message.defaultText	= Localization.Format("PHRASE_MESSAGE_CHARACTERS_MAX", MAX_CHARACTERS_MESSAGE);
		m_input_message.apply_inactive_color();
		m_input_title.defaultText	= Localization.Format("PHRASE_TITLE_CHARACTERS_MAX", MAX_CHARACTERS_TITLE);
		m_input_title.apply_inactive_color();
	}

	public void on_input_chat_message_changed()
	{
		// Re-evaluated on each input change, so clearing either field disables OK again.
		m_button_ok.IsAvailable = !m_input_title.value.is_null_or_white_space() && !m_input_message.value.is_null_or_white_space();
	}

	public void on_ok_click()
	{
		// Checked again here because a click can still reach this handler when the inputs are
		// empty.
		if (m_input_title.value.is_null_or_white_space() || m_input_message.value.is_null_or_white_space())
		{
			on_ok_unavailable_click();
			return;
		}

		var request_sent = MonoBehaviourSingleton<ClanManager>.Instance.send_leader_message(m_input_title.value, m_input_message.value);
		if (!request_sent)
		{
			dismiss();
		}
		start_waiting_for_response();
	}

	public void on_ok_unavailable_click()
	{
		var is_title_bad   = m_input_title.value.is_null_or_white_space();
		var is_message_bad = m_input_message.value.is_null_or_white_space();

		if (is_title_bad && is_message_bad)
		{
			show_error_flyoff(Localization.Get("PHRASE_INVALID_TITLE_AND_MESSAGE", false), m_transform_flyoff_origin);
		}
		else if (is_title_bad)
		{
			show_error_flyoff(Localization.Get("PHRASE_INVALID_TITLE", false), m_transform_flyoff_origin);
		}
		else if (is_message_bad)
		{
			show_error_flyoff(Localization.Get("PHRASE_INVALID_MESSAGE", false), m_transform_flyoff_origin);
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		ClanManager.on_clan_leader_message_sent_event += on_clan_leader_message_sent_event;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		ClanManager.on_clan_leader_message_sent_event -= on_clan_leader_message_sent_event;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// Each showing starts with empty inputs and OK disabled.
		m_button_ok.IsAvailable = false;
		m_input_title.value     = string.Empty;
		m_input_message.value   = string.Empty;
	}

	/// <summary>
	/// Installed as onValidate on both inputs. Returning '\0' makes the input drop the typed
	/// character.
	/// </summary>
	private char on_text_validate(string text, int char_index, char added_char)
	{
		// Inputs cannot begin with whitespace.
		if (char_index == 0 && char.IsWhiteSpace(added_char))
		{
			return '\0';
		}
		
		return added_char;
	}

	private void on_clan_leader_message_sent_event(RESTfulServerCallBase.ErrorCode error_code, string error_message, string field_name)
	{
		if (!IsShowing)
		{
			return;
		}

		// ErrorCode.None is the only success value. Any other code ends the wait as a failure.
		var was_successful = error_code == RESTfulServerCallBase.ErrorCode.None;
		stop_waiting_for_response(was_successful);

		if (was_successful)
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_MESSAGE_SENT", false), m_transform_flyoff_origin);
			dismiss();
			return;
		}

		if (error_code == RESTfulServerCallBase.ErrorCode.PROFANE_TEXT)
		{
			// Profane-text errors whose field_name matches neither key give no feedback.
			if (field_name == KEY_SUBJECT)
			{
				m_input_title.value = error_message;
				// These flyoffs are anchored to the popup itself rather than to the message input.
				MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_TITLE", false), transform);
			}
			else if (field_name == KEY_MESSAGE)
			{
				m_input_message.value = error_message;
				MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_MESSAGE", false), transform);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_input_message.onValidate	= on_text_validate;
		m_input_title.onValidate	= on_text_validate;
		m_transform_flyoff_origin	= m_input_message.transform;
	}
}
