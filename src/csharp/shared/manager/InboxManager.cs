/*
 * Keeps the client inbox in step with the server and polls for the unread count.
 * check_unread_messages sends a count request. Its callback always starts a coroutine that waits
 * the heartbeat, then waits until server data is loaded and no battle is running, then checks
 * again, so polling continues after failures. Fetch and delete replies carry the server's message
 * map, which process_inbox_messages reconciles with the local list: entries missing from the map
 * are dropped, newer ones are created and added, and the last UnreadMessageCount entries after
 * sorting are flagged new. Static events report additions, deletions and count changes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class InboxManager : MonoBehaviourSingleton<InboxManager>, IServerDataManager
{
	/// <summary>
	/// Inspector entry that links a message type to the resource used for its widget.
	/// </summary>
	[System.Serializable]
	private class WidgetInboxMessageData
	{
		public InboxMessageType m_message_type;
		public ResourceID m_resource_id = null;
	}

	public const string KEY_INBOX = "inbox";
	public const string KEY_INDEX = "index";
	public const string KEY_MESSAGES = "messages";
	public const string KEY_UNREAD = "unread";
	public const string ID_PREFIX = "id:";

	[SerializeField] private WidgetInboxMessageData[] m_widget_inbox_message_data = null;
	/// <summary>
	/// Seconds between unread checks; it is read once in Awake, so changes after that have no
	/// effect.
	/// </summary>
	[SerializeField] private float m_check_messages_heartbeat = 30.0f;

	private List<InboxMessageBase> m_inbox_messages = new List<InboxMessageBase>();
	private WaitForSeconds m_check_messages_yield = null;
	private Coroutine m_poll_check_messages_coroutine = null;
	private WaitUntil m_wait_until_check_messages_coroutine = null;

	public static event Action<int> on_inbox_messages_added_event;
	public static event Action<int> on_inbox_messages_available_event;
	public static event Action<InboxMessageBase> on_inbox_message_deleted_event;

	public event Action<IServerDataManager, bool> on_loaded_event;

	public bool IsSetup { get; private set; } = false;
	public int UnreadMessageCount { get; private set; } = 0;
	public bool IsReadyToLoad { get { return true; } }
	public List<InboxMessageBase> InboxMessages { get { return m_inbox_messages; } }

	public ResourceID get_resource_id(InboxMessageType message_type)
	{
		// The first entry with the type wins; a type with no entry gives null.
		WidgetInboxMessageData data = this.m_widget_inbox_message_data.FirstOrDefault(x => x.m_message_type == message_type);
		return data == null ? null : data.m_resource_id;
	}

	public void load()
	{
		// The first successful unread check sets IsSetup and raises on_loaded_event.
		if(this.IsSetup == false && this.IsReadyToLoad == true) this.check_unread_messages();
	}

	public void setup()
	{
		if(this.IsSetup == true) return;
		this.IsSetup = false;
	}

	/// <summary>
	/// Clears local messages without raising deleted events and stops polling until
	/// check_unread_messages runs again.
	/// </summary>
	public void shutdown()
	{
		this.IsSetup = false;
		this.UnreadMessageCount = 0;
		this.m_inbox_messages.Clear();

		if(this.m_poll_check_messages_coroutine != null)
		{
			base.StopCoroutine(this.m_poll_check_messages_coroutine);
			this.m_poll_check_messages_coroutine = null;
		}
	}

	public void check_unread_messages()
	{
		if(this.m_poll_check_messages_coroutine != null)
		{
			base.StopCoroutine(this.m_poll_check_messages_coroutine);
			this.m_poll_check_messages_coroutine = null;
		}

		RESTfulServerCallManager.send(RESTfulActionType.MessagingCheckUnreadMessages, null, this.on_check_unread_messages_finished);
	}

	/// <summary>
	/// The request goes out with no index. Local messages are removed straight away, each with its
	/// own deleted event, without waiting for the reply.
	/// </summary>
	public void delete_all_messages()
	{
		RESTfulServerCallManager.send(RESTfulActionType.MessagingDeleteMessage, null, this.on_delete_messages_finished);

		while(this.InboxMessages.Count > 0)
		{
			InboxMessageBase dup = this.InboxMessages.pop();
			if(InboxManager.on_inbox_message_deleted_event != null) InboxManager.on_inbox_message_deleted_event(dup);
		}
	}

	public void delete_message(InboxMessageBase message)
	{
		if(message == null) return;
		// Only a message still in the list triggers a server request, so a repeated delete does
		// nothing.
		if(this.InboxMessages.Remove(message) == false) return;

		Dictionary<string, object> data = new Dictionary<string, object>();
		// The server key is the prefix plus the ID; for example, ID 17 gives "id:17".
		data[InboxManager.KEY_INDEX] = InboxManager.ID_PREFIX + message.ID;

		RESTfulServerCallManager.send(RESTfulActionType.MessagingDeleteMessage, data, this.on_delete_messages_finished);
		if(InboxManager.on_inbox_message_deleted_event != null) InboxManager.on_inbox_message_deleted_event(message);
	}

	public void get_messages()
	{
		RESTfulServerCallManager.send(RESTfulActionType.MessagingGetMessages, null, this.on_get_messages_finished);
	}

	public void localize_strings()
	{
		for(int i = 0; i < this.m_inbox_messages.Count; i++)
		{
			this.m_inbox_messages[i].localize_strings();
		}
	}

	private void on_check_unread_messages_finished(object obj)
	{
		// Started before validation, so a failed or malformed reply still schedules the next
		// check.
		this.m_poll_check_messages_coroutine = base.StartCoroutine(this.poll_unread_messages_coroutine());

		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		if(RESTfulServerCallManager.validate_response(server_call, InboxManager.KEY_UNREAD) == false)
		{
			// While not set up, each failed check reports a failed load; once set up, failures
			// raise nothing.
			if(this.IsSetup == false && this.on_loaded_event != null) this.on_loaded_event(this, false);
			return;
		}

		int unread = 0;
		if(server_call.ResponseData.try_get_int(InboxManager.KEY_UNREAD, out unread) == false)
		{
			if(this.IsSetup == false && this.on_loaded_event != null) this.on_loaded_event(this, false);
			return;
		}

		int unread_old = this.UnreadMessageCount;
		this.UnreadMessageCount = unread;
		// The available event fires only when the count changes, so repeated polls with the same
		// count stay quiet.
		if(unread_old != unread && InboxManager.on_inbox_messages_available_event != null) InboxManager.on_inbox_messages_available_event(unread);

		if(this.IsSetup == false)
		{
			this.IsSetup = true;
			if(this.on_loaded_event != null) this.on_loaded_event(this, true);
		}
	}

	private void on_delete_messages_finished(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		if(RESTfulServerCallManager.validate_response(server_call, InboxManager.KEY_MESSAGES) == false) return;

		IDictionary<string, object> data;
		// The delete reply nests the message map under "messages" inside the messages object,
		// while the get reply nests it inside the inbox object.
		if(server_call.ResponseData.try_get_object(InboxManager.KEY_MESSAGES, out data) == false) return;
		this.process_inbox_messages(data["messages"] as Dictionary<string, object>);
	}

	private void on_get_messages_finished(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		if(RESTfulServerCallManager.validate_response(server_call, InboxManager.KEY_INBOX) == false ) return;

		IDictionary<string, object> data;
		if(server_call.ResponseData.try_get_object(InboxManager.KEY_INBOX, out data) == false) return;
		this.process_inbox_messages(data["messages"] as Dictionary<string, object>);
	}

	private void process_inbox_messages(Dictionary<string, object> messages)
	{
		// Walks backwards so RemoveAt does not skip entries; a null map removes every local
		// message.
		for(int i = this.InboxMessages.Count - 1; i >= 0; i--)
		{
			InboxMessageBase m = this.InboxMessages[i];
			if(messages == null || messages.ContainsKey(m.Index) == false)
			{
				this.InboxMessages.RemoveAt(i);
				if(InboxManager.on_inbox_message_deleted_event != null) InboxManager.on_inbox_message_deleted_event(m);
			}
		}

		if(messages == null || messages.Count == 0) return;

		int count = 0;
		// Keys are only parsed when the list is not empty, and entries whose ID is not above the
		// current last message's ID are skipped, so known messages are not added twice.
		InboxMessageBase last_message = this.InboxMessages.last();

		foreach (var pair in messages)
		{
			Dictionary<string, object> data = pair.Value as Dictionary<string, object>;
			if(data == null || data.Count == 0) continue;

			if(last_message != null)
			{
				// Strips the prefix, so the key "id:42" gives ID 42.
				int id = Convert.ToInt32(pair.Key.Substring(InboxManager.ID_PREFIX.Length));
				if(id <= last_message.ID) continue;
			}

			InboxMessageBase message = InboxMessageBase.create(pair.Key, data);
			if(message == null) continue;

			this.InboxMessages.Add(message);
			count++;
		}

		this.InboxMessages.sort(SortType.Weight, true);

		// Marks the last UnreadMessageCount entries after sorting as new: with 5 messages and 2
		// unread, new_start is 3, so indices 3 and 4 are flagged. The count is then reset to 0, so
		// a later reconcile marks nothing new until the next unread check sets it again.
		int new_start = this.InboxMessages.Count - this.UnreadMessageCount;
		for(int i = 0; i < this.InboxMessages.Count; i++)
		{
			InboxMessageBase message = this.InboxMessages[i];
			message.IsNew = i >= new_start;
		}

		this.UnreadMessageCount = 0;
		if(count > 0 && InboxManager.on_inbox_messages_added_event != null) InboxManager.on_inbox_messages_added_event(count);
	}

	private IEnumerator poll_unread_messages_coroutine()
	{
		// Waits the heartbeat first, then waits until server data is loaded and no battle is
		// running, before checking again.
		yield return this.m_check_messages_yield;
		yield return this.m_wait_until_check_messages_coroutine;
		this.check_unread_messages();
		this.m_poll_check_messages_coroutine = null;
	}

	private void Awake()
	{
		MonoBehaviourSingleton<InboxManager>.Instance = this;
		this.m_check_messages_yield = new WaitForSeconds(this.m_check_messages_heartbeat);
		// Both yield instructions are built once here and reused by every poll.
		this.m_wait_until_check_messages_coroutine = new WaitUntil(() => Main.IsServerDataLoaded == true && Main.BattleManager.IsInBattle == false);
	}
}
