/*
 * Collects a clan chat message and posts it through ChatManager, then waits for the server reply.
 * The OK button stays unavailable while the input is empty or whitespace. A success reply
 * dismisses the popup, and a PROFANE_TEXT reply puts the server's error message into the input.
 * Input validation refuses a leading whitespace character and any character that would no longer
 * fit the message label as laid out.
 */
using System;
using UnityEngine;

public class PopupClanChatMessage : PopupBase
{
	[SerializeField]
	private UIButton m_button_ok;

	[SerializeField]
	private UILabel m_label_message;

	[SerializeField]
	private UIInput m_input_message;

	public override void localize_strings()
	{
		base.localize_strings();
		this.m_input_message.defaultText = Localization.Get("PHRASE_TYPE_SOMETHING_HERE");
		this.m_input_message.apply_inactive_color();
	}

	public void on_input_chat_message_changed()
	{
		this.m_button_ok.IsAvailable = !GameHelperTacticz.is_null_or_white_space(this.m_input_message.value);
	}

	public void on_ok_click()
	{
		if (GameHelperTacticz.is_null_or_white_space(this.m_input_message.value))
		{
			return;
		}
		MonoBehaviourSingleton<ChatManager>.Instance.post_message(this.m_input_message.value, false);
		this.start_waiting_for_response();
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// The input is cleared and OK disabled on every showing, so no earlier message stays
		// behind.
		this.m_button_ok.IsAvailable = false;
		this.m_input_message.value = string.Empty;
	}

	private char on_display_name_validate(string text, int char_index, char added_char)
	{
		// Only the first position is checked, so whitespace inside or at the end of the message is
		// accepted.
		if (char_index == 0)
		{
			if (char.IsWhiteSpace(added_char))
			{
				return '\0';
			}
		}
		return added_char;
	}

	private void on_post_message_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message)
	{
		// The post event is static, so replies that arrive while this popup is not showing are
		// ignored.
		if (!this.IsShowing)
		{
			return;
		}
		bool is_success = error_code == RESTfulServerCallBase.ErrorCode.None;
		this.stop_waiting_for_response(is_success);
		if (is_success)
		{
			this.dismiss();
		}
		else if (error_code == RESTfulServerCallBase.ErrorCode.PROFANE_TEXT)
		{
			this.m_input_message.value = error_message;
		}
	}

	private char on_validate_listener(string text, int char_index, char added_char)
	{
		bool fits = true;
		if (!string.IsNullOrEmpty(text))
		{
			// Lays out the candidate text in the message label and compares the processed text
			// length with the raw length; a shorter result means the label would cut the text, so
			// the character is refused. The label text is restored afterwards so this trial never
			// shows.
			string previous_text = this.m_label_message.text;
			string new_text = text + added_char;
			this.m_label_message.text = new_text;
			this.m_label_message.UpdateNGUIText();
			fits = (this.m_label_message.processedText.Length == new_text.Length);
			this.m_label_message.text = previous_text;
		}
		if (!fits)
		{
			return '\0';
		}
		return added_char;
	}

	private void OnEnable()
	{
		// The input is focused through GameHelper.wait_to_call with zero delay instead of directly
		// inside OnEnable.
		GameHelper.wait_to_call(this, delegate
		{
			this.m_input_message.isSelected = true;
		}, 0f, false);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		ChatManager.on_post_message_event += this.on_post_message_listener;
		this.m_input_message.onValidate += this.on_validate_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		ChatManager.on_post_message_event -= this.on_post_message_listener;
		this.m_input_message.onValidate -= this.on_validate_listener;
	}

	protected override void Awake()
	{
		base.Awake();
		// Awake assigns this validator, replacing any already set; add_listeners then adds
		// on_validate_listener to the same delegate.
		this.m_input_message.onValidate = this.on_display_name_validate;
	}
}
