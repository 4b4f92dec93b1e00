/*
 * Pending clan join request that the user can accept or reject. Each action sends this message's
 * token to the server. When the server answers successfully, the message is removed from
 * `ChatManager` and the message list is fetched again. Accepting also raises a static event
 * carrying the server's error code. An `ALREADY_IN_CLAN` reply to an accept is handled as a
 * success and skips response validation.
 */
using System;
using System.Collections.Generic;

public class ChatMessageJoinRequestPending : ChatMessageBase
{
	/// <summary>
	/// Raised after an accepted response has been handled, with `ALREADY_IN_CLAN` among the codes
	/// it can pass; it is static, so listeners receive events from every pending request.
	/// </summary>
	public static event Action<ChatMessageJoinRequestPending, RESTfulServerCallBase.ErrorCode> on_chat_message_join_request_accept_finished_event;

	public ChatMessageJoinRequestPending()
	{
	}

	public void accept()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_TOKEN] = Token;
		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipAcceptInvite,
			data, on_accept_finished);
	}

	public void reject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_TOKEN] = Token;
		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipRejectInvite,
			data, on_reject_finished);
	}

	private void on_accept_finished(object obj)
	{
		RESTfulServerCallBase msg = obj as RESTfulServerCallBase;

		if (msg == null)
		{
			return;
		}

		// `ALREADY_IN_CLAN` bypasses validation so the stale request is still removed and
		// listeners can react to that code.
		if (msg.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.ALREADY_IN_CLAN)
		{
			if (!RESTfulServerCallManager.validate_response(msg))
			{
				return;
			}
		}

		// Removes this message first, then re-fetches, so the list no longer shows a request that
		// has already been answered.
		MonoBehaviourSingleton<ChatManager>.Instance.remove_message(this);
		MonoBehaviourSingleton<ChatManager>.Instance.get_messages();

		if (on_chat_message_join_request_accept_finished_event != null)
		{
			on_chat_message_join_request_accept_finished_event.Invoke(this, msg.ResponseErrorCode);
		}
	}

	/// <summary>
	/// On a valid response, removes this request and refreshes the message list the same way as
	/// accepting, but raises no event.
	/// </summary>
	private void on_reject_finished(object obj)
	{
		var msg = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(msg))
		{
			return;
		}

		MonoBehaviourSingleton<ChatManager>.Instance.remove_message(this);
		MonoBehaviourSingleton<ChatManager>.Instance.get_messages();
	}
}
