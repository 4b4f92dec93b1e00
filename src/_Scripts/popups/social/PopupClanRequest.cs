/*
 * Sends a request to join one clan with an editable message. show stores the clan before showing,
 * because on_show_start reads its name. The send button starts a waiting state and calls the clan
 * manager, and the static join-response event ends it. Success and profane text are reported in
 * flyoffs, while cooldown and ban errors close the popup with an error flyoff.
 */
using UnityEngine;

public class PopupClanRequest : PopupBase
{
	#region Sub-Classes & Enums

	#endregion



	#region Consts & Readonlys

	#endregion



	#region Events & Delegates

	#endregion



	#region Properties

	#endregion



	#region Fields

	[SerializeField]
	private UIInput m_input_message = null;
	[SerializeField]
	private UILabel m_label_clan_name = null;

	private Clan m_clan = null;

	#endregion



	#region Methods

	public override void localize_strings()
	{
		base.localize_strings();

		// The input value and placeholder both get the default request text, so sending without
		// editing uses it.
		m_input_message.value = Localization.Get("DESCRIPTION_CLAN_REQUEST_DEFAULT_MESSAGE");
		m_input_message.defaultText = Localization.Get("DESCRIPTION_CLAN_REQUEST_DEFAULT_MESSAGE");
		m_input_message.apply_inactive_color();
	}

	public void show(Clan clan)
	{
		m_clan = clan;
		show();
	}

	public void on_send_click()
	{
		start_waiting_for_response();
		MonoBehaviourSingleton<ClanManager>.Instance.request_join_clan(m_clan.ClanTag, m_input_message.value);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_label_clan_name.text = m_clan.ClanName;
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		ClanManager.on_clan_request_join_response_event += on_clan_request_join_response_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ClanManager.on_clan_request_join_response_event -= on_clan_request_join_response_listener;
	}

	private void on_clan_request_join_response_listener(OnClanRequestJoinResponseEventData responseObject)
	{
		if (!IsShowing)
		{
			return;
		}

		RESTfulServerCallBase.ErrorCode error_code = responseObject.ErrorCode;
		bool success = error_code == RESTfulServerCallBase.ErrorCode.None;

		// Waiting stops before any branch, so errors not handled below just leave the popup open.
		stop_waiting_for_response(success);

		if (success)
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_REQUEST_SENT"), transform);
			dismiss();
			return;
		}
		else if (error_code == RESTfulServerCallBase.ErrorCode.PROFANE_TEXT)
		{
			// Profane text is replaced by the server's filtered version, and the popup stays open
			// for another send.
			m_input_message.value = responseObject.FilteredText;
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVALID_MESSAGE"), transform);
		}
		else if (error_code == RESTfulServerCallBase.ErrorCode.JOIN_REQUEST_COOLDOWN)
		{
			// Seconds left until the cooldown ends; for example, an end 90 seconds after Main.Date
			// gives 90 for the timer text.
			float duration = (float) (responseObject.RequestCooldownEnd - Main.Date).TotalSeconds;
			show_error_flyoff(Localization.Format("DESCRIPTION_CLAN_REQUEST_COOLDOWN", StringDefinitions.build_timer(duration, (byte)2)));
			dismiss();
		}
		else if (error_code == RESTfulServerCallBase.ErrorCode.PLAYER_WAS_BANNED)
		{
			show_error_flyoff(Localization.Get("PHRASE_BANNED_FROM_CLAN"));
			dismiss();
		}
	}

	#endregion
}
