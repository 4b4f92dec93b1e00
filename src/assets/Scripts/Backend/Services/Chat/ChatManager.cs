/*
 * Keeps the local clan's chat in memory, sorted by message ID. A full load replaces the held set,
 * and a latest load asks only for messages after the highest held ID. After every answer one poll
 * coroutine is restarted; it waits the long heartbeat, or the short one while any listener is
 * registered, then fetches the latest messages. Only one get request and one post are out at a
 * time. A full load asked for during a request is queued and sent when the answer arrives. Clan
 * events clear the messages and reload or stop. Add, remove and post results are raised as static
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The chat of the local player's clan: loads the clan's messages (ClansGetMessages), keeps them up to date by asking for
/// the messages newer than the last one it holds (ClansGetLatestMessages) on a heartbeat, which is shorter while a screen
/// that shows the chat listens (add_listener), and posts the player's messages and emotes (ClansPostMessage).
/// Messages are kept oldest first; each message type is shown by the widget prefab that get_resource_id names.
/// </summary>
public class ChatManager : MonoBehaviourSingleton<ChatManager>, IServerDataManager
{
	#region Sub-Classes
	/// <summary>
	/// An Inspector row mapping a message type to a widget prefab. get_resource_id checks these
	/// rows before the built-in name table.
	/// </summary>
	[Serializable]
	private class WidgetChatMessageData
	{
		public ChatMessageType m_message_type;
		public ResourceID m_resource_id = null;
	}
	#endregion

	#region Constants
	/// <summary>
	/// Sent by get_latest_messages as the highest message ID held.
	/// </summary>
	private const string KEY_LAST_ID = "last_id";
	private const string KEY_MAIN_TYPE = "main_type";
	private const string KEY_MESSAGE = "message";
	private const string KEY_MESSAGES = "messages";

	/// <summary>The widget prefab (named after its component) of each message type, for the types the serialized table leaves out.</summary>
	private static readonly Dictionary<ChatMessageType, string> WIDGET_PREFAB_NAMES = new Dictionary<ChatMessageType, string>(new EnumEqualityComparer<ChatMessageType>())
	{
		{ ChatMessageType.MessageNormal, "WidgetChatMessageNormal" },
		{ ChatMessageType.MessageNormalSelf, "WidgetChatMessageNormalSelf" },
		{ ChatMessageType.Emote, "WidgetChatMessageEmote" },
		{ ChatMessageType.EmoteSelf, "WidgetChatMessageEmoteSelf" },
		{ ChatMessageType.JoinRequestPending, "WidgetChatMessageJoinRequestPending" },
		{ ChatMessageType.JoinRequestAccepted, "WidgetChatMessageJoinRequestAccepted" },
		{ ChatMessageType.JoinRequestRejected, "WidgetChatMessageJoinRequestRejected" },
		{ ChatMessageType.MemberJoined, "WidgetChatMessagePlayerJoined" },
		{ ChatMessageType.MemberLeft, "WidgetChatMessagePlayerLeft" },
		{ ChatMessageType.MemberKicked, "WidgetChatMessageKicked" },
		{ ChatMessageType.MemberPromoted, "WidgetChatMessagePromoted" },
		{ ChatMessageType.MemberDemoted, "WidgetChatMessageDemoted" },
		{ ChatMessageType.ChestEarned, "WidgetChatMessagePlayerFound" },
		{ ChatMessageType.CardEarned, "WidgetChatMessagePlayerFound" },
		{ ChatMessageType.BattleFriendly, "WidgetChatFriendlyBattle" },
	};
	#endregion

	#region Events
	/// <summary>
	/// Raised by finish_setup. Once a success sets IsSetup it is not raised again; a failure leaves
	/// IsSetup false, so a later answer raises it again.
	/// </summary>
	public event Action<IServerDataManager, bool> on_loaded_event;

	/// <summary>A chat message that the profanity filter blocked was removed.</summary>
	public static event Action on_profanity_filter_event;

	/// <summary>The number of messages added to ChatMessages.</summary>
	public static event Action<int> on_chat_messages_added_event;

	/// <summary>
	/// Raised by remove_message, clear_messages and apply_messages for each message taken out.
	/// </summary>
	public static event Action<ChatMessageBase> on_chat_message_removed_event;

	/// <summary>The answer to post_message: the server's error code (None when posted) and message (the filtered text when PROFANE_TEXT).</summary>
	public static event Action<RESTfulServerCallBase.ErrorCode, string> on_post_message_event;
	#endregion

	#region Fields
	[SerializeField] private WidgetChatMessageData[] m_widget_chat_message_data = null;
	/// <summary>
	/// Poll intervals in real-time seconds. poll_coroutine uses the listening one while m_listeners
	/// is not empty.
	/// </summary>
	[SerializeField] private float m_poll_heartbeat = 30.0f;
	[SerializeField] private float m_poll_heartbeat_listening = 5.0f;

	/// <summary>
	/// Re-sorted by ID after every apply_messages, so the last entry holds the highest ID.
	/// </summary>
	private readonly List<ChatMessageBase> m_chat_messages = new List<ChatMessageBase>();
	private readonly List<MonoBehaviour> m_listeners = new List<MonoBehaviour>();
	private Coroutine m_poll_coroutine;
	/// <summary>
	/// True while a get call is out; cleared by on_get_messages_result.
	/// </summary>
	private bool m_is_requesting;
	/// <summary>
	/// Set when get_messages is called while a call is out; the result handler then sends the full
	/// load.
	/// </summary>
	private bool m_is_full_list_pending;
	private bool m_is_posting;
	#endregion

	#region Properties
	public bool IsSetup { get; private set; }

	public bool IsReadyToLoad
	{
		get { return Main.IsRunningUnitTests || MonoBehaviourSingleton<ClanManager>.Instance.IsSetup; }
	}

	/// <summary>The clan's messages, oldest first.</summary>
	public List<ChatMessageBase> ChatMessages
	{
		get { return m_chat_messages; }
	}

	private int LastMessageID
	{
		// Empty gives 0, but get_latest_messages switches to a full load when the list is empty,
		// so 0 is never sent.
		get { return m_chat_messages.Count > 0 ? m_chat_messages[m_chat_messages.Count - 1].ID : 0; }
	}
	#endregion

	#region IServerDataManager
	public void load()
	{
		// Does nothing once set up or before ClanManager is set up. Without a clan, setup finishes
		// at once as a success with no messages.
		if (IsSetup || !IsReadyToLoad)
		{
			return;
		}

		if (MonoBehaviourSingleton<ClanManager>.Instance.HasClan)
		{
			get_messages();
			return;
		}

		finish_setup(true);
	}

	public void setup()
	{
		if (IsSetup)
		{
			return;
		}

		// Unsubscribing first keeps repeated setup calls from subscribing the handlers twice.
		remove_listeners();
		ClanManager.on_clan_created_event += on_clan_created_listener;
		ClanManager.on_clan_joined_event += on_clan_joined_listener;
		ClanManager.on_clan_kicked_event += on_clan_kicked_listener;
		ClanManager.on_clan_left_event += on_clan_left_listener;
		IsSetup = false;
	}

	public void shutdown()
	{
		remove_listeners();
		stop_polling();
		m_chat_messages.Clear();
		m_is_requesting = false;
		m_is_full_list_pending = false;
		m_is_posting = false;
		IsSetup = false;
	}
	#endregion

	#region Public Methods
	/// <summary>A screen that shows the chat: while one listens, the chat is refreshed now and then on the shorter heartbeat.</summary>
	public void add_listener(MonoBehaviour listener)
	{
		// Null and duplicate listeners are ignored.
		if (listener == null || m_listeners.Contains(listener))
		{
			return;
		}

		m_listeners.Add(listener);
		// Refreshes at once. The shorter heartbeat takes effect in a poll already waiting, because
		// its condition rereads m_listeners every frame.
		if (IsSetup && MonoBehaviourSingleton<ClanManager>.Instance.HasClan)
		{
			get_latest_messages();
		}
	}

	public void remove_listener(MonoBehaviour listener)
	{
		m_listeners.Remove(listener);
	}

	/// <summary>Loads all of the clan's messages: those the server no longer holds are removed, the new ones added.</summary>
	public void get_messages()
	{
		// The request is queued rather than dropped; on_get_messages_result sends it after the
		// current answer.
		if (m_is_requesting)
		{
			m_is_full_list_pending = true;
			return;
		}

		m_is_full_list_pending = false;
		// No poll fires while this call is out; the result handler restarts polling.
		stop_polling();
		m_is_requesting = true;
		RESTfulServerCallManager.send(RESTfulActionType.ClansGetMessages, null, x => on_get_messages_result(x, true));
	}

	/// <summary>Posts a message to the clan's chat: an emote's ID (is_emote), or the player's text.</summary>
	public void post_message(string message, bool is_emote = true)
	{
		// A post made while another is pending is dropped, not queued.
		if (string.IsNullOrEmpty(message) || m_is_posting)
		{
			return;
		}

		m_is_posting = true;
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_MESSAGE] = message;
		request[KEY_MAIN_TYPE] = is_emote ? ChatMessageBase.KEY_EMOTE : ChatMessageBase.KEY_PLAYER_MESSAGE;
		RESTfulServerCallManager.send(RESTfulActionType.ClansPostMessage, request, on_post_message_result);
	}

	public void remove_message(ChatMessageBase message)
	{
		// A message that is not held raises no event.
		if (message == null || !m_chat_messages.Remove(message))
		{
			return;
		}

		if (on_chat_message_removed_event != null)
		{
			on_chat_message_removed_event(message);
		}
	}

	/// <summary>The widget prefab that shows a message of that type.</summary>
	public ResourceID get_resource_id(ChatMessageType message_type)
	{
		if (m_widget_chat_message_data != null)
		{
			// The first matching Inspector row wins. A row whose resource is missing or invalid
			// falls back to the name table.
			WidgetChatMessageData data = m_widget_chat_message_data.FirstOrDefault(x => x != null && x.m_message_type == message_type);
			if (data != null && data.m_resource_id != null && data.m_resource_id.IsValid)
			{
				return data.m_resource_id;
			}
		}

		string prefab_name;
		// A type in neither place, or no ResourceRecords instance, gives null.
		if (!WIDGET_PREFAB_NAMES.TryGetValue(message_type, out prefab_name) || ResourceRecords.Instance == null)
		{
			return null;
		}
		return ResourceRecords.Instance.get_resource_id(prefab_name);
	}

	public void localize_strings()
	{
		for (int i = 0; i < m_chat_messages.Count; ++i)
		{
			m_chat_messages[i].localize_strings();
		}
	}
	#endregion

	#region Private Methods
	/// <summary>Loads the messages newer than the last one held.</summary>
	private void get_latest_messages()
	{
		// With nothing held there is no last ID, so everything is loaded instead.
		if (m_chat_messages.Count == 0)
		{
			get_messages();
			return;
		}

		// Unlike get_messages, a request made while a call is out is dropped, since the next
		// answer restarts polling anyway.
		if (m_is_requesting)
		{
			return;
		}

		stop_polling();
		m_is_requesting = true;
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_LAST_ID] = LastMessageID;
		RESTfulServerCallManager.send(RESTfulActionType.ClansGetLatestMessages, request, x => on_get_messages_result(x, false));
	}

	private void finish_setup(bool success)
	{
		if (IsSetup)
		{
			return;
		}

		// Sets IsSetup to the outcome, so a failure lets a later call succeed and raise the event
		// again.
		IsSetup = success;
		if (on_loaded_event != null)
		{
			on_loaded_event(this, success);
		}
	}

	private void clear_messages()
	{
		while (m_chat_messages.Count > 0)
		{
			ChatMessageBase message = m_chat_messages.pop();
			if (on_chat_message_removed_event != null)
			{
				on_chat_message_removed_event(message);
			}
		}
	}

	/// <summary>Takes the server's messages; a full list also removes the messages that it no longer holds.</summary>
	private void apply_messages(IList messages_data, bool is_full_list)
	{
		// Keyed by ID, so if the response holds an ID twice, the later entry wins.
		Dictionary<int, ChatMessageBase> received = new Dictionary<int, ChatMessageBase>();
		for (int i = 0; i < messages_data.Count; ++i)
		{
			ChatMessageBase message = ChatMessageBase.create(messages_data[i] as IDictionary);
			if (message != null)
			{
				received[message.ID] = message;
			}
		}

		// Walking backwards lets RemoveAt run without skipping entries. A held message is kept
		// only if its type, status and key still match. A changed message is removed and its new
		// version is added. A message missing from the answer is removed only on a full list.
		// Example: held IDs 5, 6, 7; a latest answer holds 7 with a new status, and 8. Message 7
		// is removed, then 7 and 8 are added, the added count is 2, and the order is 5, 6, 7, 8.
		for (int i = m_chat_messages.Count - 1; i >= 0; --i)
		{
			ChatMessageBase message = m_chat_messages[i];
			ChatMessageBase update;
			bool is_kept = received.TryGetValue(message.ID, out update)
				? update.MessageType == message.MessageType && update.Status == message.Status && update.MessageKey == message.MessageKey
				: !is_full_list;
			if (is_kept)
			{
				received.Remove(message.ID);
				continue;
			}

			m_chat_messages.RemoveAt(i);
			if (on_chat_message_removed_event != null)
			{
				on_chat_message_removed_event(message);
			}
		}

		m_chat_messages.AddRange(received.Values);
		// Dictionary order is not ID order, so sorting restores oldest-first after the append.
		m_chat_messages.Sort((a, b) => a.ID.CompareTo(b.ID));

		if (received.Count > 0 && on_chat_messages_added_event != null)
		{
			on_chat_messages_added_event(received.Count);
		}
	}

	private void start_polling()
	{
		// Stopping first keeps at most one poll coroutine. None starts during unit tests or
		// without a clan.
		stop_polling();
		if (Main.IsRunningUnitTests || !MonoBehaviourSingleton<ClanManager>.Instance.HasClan)
		{
			return;
		}
		m_poll_coroutine = StartCoroutine(poll_coroutine());
	}

	private void stop_polling()
	{
		if (m_poll_coroutine != null)
		{
			StopCoroutine(m_poll_coroutine);
			m_poll_coroutine = null;
		}
	}

	private IEnumerator poll_coroutine()
	{
		float start_time = Time.realtimeSinceStartup;
		// Real time keeps Time.timeScale from stretching the wait.
		yield return new WaitUntil(() => Time.realtimeSinceStartup - start_time >= (m_listeners.Count > 0 ? m_poll_heartbeat_listening : m_poll_heartbeat));
		// Waits for server data to be loaded and for any battle to end.
		yield return new WaitUntil(() => Main.IsServerDataLoaded && !Main.BattleManager.IsInBattle);
		// Cleared before get_latest_messages, whose stop_polling would otherwise stop this
		// coroutine while it runs.
		m_poll_coroutine = null;
		if (MonoBehaviourSingleton<ClanManager>.Instance.HasClan)
		{
			get_latest_messages();
		}
	}
	#endregion

	#region Server Callbacks
	private void on_get_messages_result(object obj, bool is_full_list)
	{
		// Cleared first so the get_messages call below can send.
		m_is_requesting = false;
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		// On failure, setup is marked failed and polling carries on, which retries later.
		if (!RESTfulServerCallManager.validate_response(server_call, KEY_MESSAGES))
		{
			finish_setup(false);
			start_polling();
			return;
		}

		// The player may have left the clan while the call was out.
		if (MonoBehaviourSingleton<ClanManager>.Instance.HasClan || Main.IsRunningUnitTests)
		{
			// A missing message list counts as empty, and on a full load that removes every held
			// message.
			apply_messages(server_call.ResponseData[KEY_MESSAGES] as IList ?? new List<object>(), is_full_list);
		}

		finish_setup(true);
		// A queued full load is sent instead of polling; its answer restarts polling.
		if (m_is_full_list_pending)
		{
			get_messages();
			return;
		}
		start_polling();
	}

	private void on_post_message_result(object obj)
	{
		m_is_posting = false;
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		if (server_call == null)
		{
			return;
		}

		// The validation result is ignored here; the error code is read straight from the call.
		RESTfulServerCallManager.validate_response(server_call, false);
		RESTfulServerCallBase.ErrorCode error_code = server_call.ResponseErrorCode;

		if (error_code == RESTfulServerCallBase.ErrorCode.PROFANE_TEXT && on_profanity_filter_event != null)
		{
			on_profanity_filter_event();
		}

		if (on_post_message_event != null)
		{
			on_post_message_event(error_code, server_call.ResponseErrorMessage);
		}

		// After a successful post, the latest messages are loaded so the player's own message
		// shows.
		if (error_code == RESTfulServerCallBase.ErrorCode.None)
		{
			get_latest_messages();
		}
	}
	#endregion

	#region Listeners
	private void remove_listeners()
	{
		ClanManager.on_clan_created_event -= on_clan_created_listener;
		ClanManager.on_clan_joined_event -= on_clan_joined_listener;
		ClanManager.on_clan_kicked_event -= on_clan_kicked_listener;
		ClanManager.on_clan_left_event -= on_clan_left_listener;
	}

	private void on_clan_created_listener(bool success, Clan clan)
	{
		// A created or joined clan clears the old clan's messages and loads the new chat.
		if (success)
		{
			clear_messages();
			get_messages();
		}
	}

	private void on_clan_joined_listener(Clan clan)
	{
		clear_messages();
		get_messages();
	}

	private void on_clan_kicked_listener(Clan clan)
	{
		// Being kicked, or leaving successfully, stops polling and clears the messages.
		stop_polling();
		clear_messages();
	}

	private void on_clan_left_listener(bool success)
	{
		if (success)
		{
			stop_polling();
			clear_messages();
		}
	}
	#endregion

	private void Awake()
	{
		// Assigns this object as the instance that screens reach the chat through.
		MonoBehaviourSingleton<ChatManager>.Instance = this;
	}
}
