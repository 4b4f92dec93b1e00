/*
 * Clan invite message that carries an invite token and status and lets the player accept or reject
 * it through server calls. Each action sends the token, immediately moves to an in-progress status
 * and raises the status event. The server callback then settles the status, or, for a failed
 * accept, asks InboxManager to delete the message. Only pending invites are shown in the inbox.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class InboxMessageInvite : InboxMessageBase
{
	public const string KEY_INVITE_TOKEN = "invite_token";
	public const string KEY_INVITE_STATUS = "invite_status";
	public const string KEY_TOKEN = "token";

	/// <summary>
	/// Maps the server's one-letter status codes; Accepting and Rejecting are local states set
	/// while a request is in flight.
	/// </summary>
	public static readonly Dictionary<string, InboxInviteStatus> INVITE_STATUSES = new Dictionary<string, InboxInviteStatus>()
	{ 
		{ "P", InboxInviteStatus.Pending },
		{ "A", InboxInviteStatus.Accepted },
		{ "R", InboxInviteStatus.Rejected }
	};

	public static event Action<InboxMessageInvite, RESTfulServerCallBase.ErrorCode> on_inbox_message_invite_accept_finished_event;
	public static event Action<InboxMessageInvite> on_inbox_message_status_chaged_event;

	public string InviteToken { get; private set; }
	public InboxInviteStatus InviteStatus { get; private set; }
	public override bool ShowInInbox { get { return this.InviteStatus == InboxInviteStatus.Pending; } }

	public override void populate(IDictionary data)
	{
		// The invite fields are checked before base.populate, so an entry without them is left
		// entirely unpopulated rather than partly filled.
		if(data.contains_all_keys(new string[]{ InboxMessageInvite.KEY_INVITE_TOKEN, InboxMessageInvite.KEY_INVITE_STATUS }) == false) return;
		base.populate(data);

		this.InviteToken = data[InboxMessageInvite.KEY_INVITE_TOKEN] as string;

		InboxInviteStatus status;
		data.try_get_enum(InboxMessageInvite.KEY_INVITE_STATUS, InboxMessageInvite.INVITE_STATUSES, out status);
		this.InviteStatus = status;
	}

	public void accept()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[InboxMessageInvite.KEY_TOKEN] = this.InviteToken;

		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipAcceptInvite, data, this.on_accept_finished);
		// Status changes right after sending, so ShowInInbox turns false and the invite leaves the
		// visible inbox before the reply arrives.
		this.set_status(InboxInviteStatus.Accepting);
	}

	public void reject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[InboxMessageInvite.KEY_TOKEN] = this.InviteToken;

		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipRejectInvite, data, this.on_reject_finished);
		this.set_status(InboxInviteStatus.Rejecting);
	}

	private void set_status(InboxInviteStatus status)
	{
		this.InviteStatus = status;
		if(InboxMessageInvite.on_inbox_message_status_chaged_event != null) InboxMessageInvite.on_inbox_message_status_chaged_event(this);
	}

	private void on_accept_finished(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		RESTfulServerCallManager.validate_response(server_call, false);
		// A failed accept removes the invite through InboxManager, which also asks the server to
		// delete it; the accept-finished event still fires with the error code in both cases.
		if(server_call.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.None)
			this.set_status(InboxInviteStatus.Accepted);
		else
			MonoBehaviourSingleton<InboxManager>.Instance.delete_message(this);

		if(InboxMessageInvite.on_inbox_message_invite_accept_finished_event != null) InboxMessageInvite.on_inbox_message_invite_accept_finished_event(this, server_call.ResponseErrorCode);
	}

	private void on_reject_finished(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		RESTfulServerCallManager.validate_response(server_call);
		// A failed reject returns the invite to Pending, so it shows again and can be retried.
		this.set_status(server_call.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.None ? InboxInviteStatus.Rejected : InboxInviteStatus.Pending);
	}
}
