/*
 * Shows the inbox as a scrollable table of messages and keeps it current through events. OnEnable
 * subscribes to clan and inbox events, fills the table from the messages already cached, and then
 * asks InboxManager for fresh ones. The answers come back as events: a notice of available
 * messages leads to another fetch, while added, deleted or status-changed messages lead to
 * refresh, which rebuilds the list and restarts the table update. OnDisable drops every
 * subscription, so a hidden inbox does not react.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class WidgetInbox : UIScrollableTable
{
	[SerializeField]
	private GameObject m_display_has_messages;
	[SerializeField]
	private GameObject m_display_no_messages;

	private List<ISortable> m_data_inbox;

	public override IList<ISortable> Data { get { return m_data_inbox; } }

	public void on_delete_all_click()
	{ MonoBehaviourSingleton<InboxManager>.Instance.delete_all_messages(); }

	protected override WidgetTableLoader create_loader()
	{ return UIPrefabReferences.instantiate<WidgetInboxMessageLoader>(m_table.transform); }

	/// <summary>
	/// A null loader turns smooth animation back on. OnEnable turns it off, so the first fill after
	/// enabling lays out the rows without animating.
	/// </summary>
	protected override void on_table_updated(WidgetTableLoader loader)
	{
		if (loader == null)
			m_table.animateSmoothly = true;
	}

	/// <summary>
	/// The order matters: listeners are added before get_messages, so its reply is caught, and
	/// reset plus refresh show the cached messages while the request is pending.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		ClanManager.on_clan_joined_event += on_clan_joined_listener;
		InboxManager.on_inbox_messages_available_event += on_inbox_messages_available_listener;
		InboxManager.on_inbox_messages_added_event += on_inbox_messages_added_listener;
		InboxManager.on_inbox_message_deleted_event += on_inbox_message_deleted_listener;
		InboxMessageInvite.on_inbox_message_invite_accept_finished_event += on_inbox_message_invite_accept_finished_listener;
		InboxMessageInvite.on_inbox_message_status_chaged_event += on_inbox_message_status_chaged_listener;
		m_table.animateSmoothly = false;
		reset();
		refresh();
		MonoBehaviourSingleton<InboxManager>.Instance.get_messages();
	}

	/// <summary>
	/// Removes exactly the handlers that OnEnable added.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		ClanManager.on_clan_joined_event -= on_clan_joined_listener;
		InboxManager.on_inbox_messages_available_event -= on_inbox_messages_available_listener;
		InboxManager.on_inbox_messages_added_event -= on_inbox_messages_added_listener;
		InboxManager.on_inbox_message_deleted_event -= on_inbox_message_deleted_listener;
		InboxMessageInvite.on_inbox_message_invite_accept_finished_event -= on_inbox_message_invite_accept_finished_listener;
		InboxMessageInvite.on_inbox_message_status_chaged_event -= on_inbox_message_status_chaged_listener;
	}

	/// <summary>
	/// Only messages flagged ShowInInbox are kept, and the list is reversed, so [a, b, c] in
	/// InboxMessages is shown as c, b, a. Exactly one of the two panels is active, depending on
	/// whether any message is left.
	/// </summary>
	private void refresh()
	{
		m_data_inbox = MonoBehaviourSingleton<InboxManager>.Instance.InboxMessages
			.Where(x => x.ShowInInbox).Select(x => x as ISortable).ToList();
		m_data_inbox.Reverse();
		bool show_has_messages = m_data_inbox.Count > 0;
		NGUITools.SetActive(m_display_has_messages, show_has_messages);
		NGUITools.SetActive(m_display_no_messages, !show_has_messages);
		StartCoroutine(update_table_coroutine());
	}

	/// <summary>
	/// Joining a clan triggers a new fetch of inbox messages.
	/// </summary>
	private void on_clan_joined_listener(Clan clan)
	{ MonoBehaviourSingleton<InboxManager>.Instance.get_messages(); }

	/// <summary>
	/// A fetch is requested only when the server reports at least one new message. Zero or a
	/// negative count does nothing.
	/// </summary>
	private void on_inbox_messages_available_listener(int new_messages)
	{ if(new_messages > 0) MonoBehaviourSingleton<InboxManager>.Instance.get_messages(); }

	private void on_inbox_messages_added_listener(int new_messages)
	{ refresh(); }

	/// <summary>
	/// The loader showing the deleted message is expired before the rebuild, so its row goes away.
	/// </summary>
	private void on_inbox_message_deleted_listener(InboxMessageBase message)
	{
		WidgetTableLoader loader = m_table_loaders.Find(x => x.Data == message);
		if (loader != null) loader.expire();
		refresh();
	}

	private void on_inbox_message_invite_accept_finished_listener(InboxMessageInvite message, RESTfulServerCallBase.ErrorCode error_code)
	{
		// Only these three result codes show a flyoff. Any other code passes without feedback
		// here.
		switch(error_code)
		{
			case RESTfulServerCallBase.ErrorCode.None:
				MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_INVITE_ACCPETED"));
				break;
			case RESTfulServerCallBase.ErrorCode.ALREADY_IN_CLAN:
				MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("ERROR_ALREADY_IN_CLAN"));
				break;
			case RESTfulServerCallBase.ErrorCode.CLAN_IS_FULL:
				MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("ERROR_CLAN_FULL"));
				break;
		}
	}

	private void on_inbox_message_status_chaged_listener(InboxMessageInvite message)
	{
		// An invite that is no longer shown in the inbox has its row expired. The list is rebuilt
		// either way.
		if (message.ShowInInbox == false)
		{
			WidgetTableLoader loader = m_table_loaders.Find(x => x.Data == message);
			if (loader != null) loader.expire();
		}
		refresh();
	}
}
