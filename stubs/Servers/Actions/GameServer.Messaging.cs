// Stand-in for the game server's inbox actions: the number of unread messages (messaging/check_unread_messages), the messages, which are
// read once fetched (messaging/get_messages), deleting one or all (messaging/delete_message), and answering the clan invites among them
// (clans/membership/accept_invite, clans/membership/reject_invite).
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	private const string INBOX_ID_PREFIX = "id:";
	private const string INVITE_ACCEPTED = "A";
	private const string INVITE_REJECTED = "R";
	#endregion

	#region Actions
	[ServerAction("messaging/check_unread_messages")]
	private Dictionary<string, object> messaging_check_unread_messages(ServerRequest request)
	{
		return new Dictionary<string, object>
		{
			{ "unread", request.Player.Inbox.Count(x => !PlainData.get_bool(x, "read")) }
		};
	}

	[ServerAction("messaging/get_messages")]
	private Dictionary<string, object> messaging_get_messages(ServerRequest request)
	{
		foreach (Dictionary<string, object> message in request.Player.Inbox)
			message["read"] = true;
		return new Dictionary<string, object>
		{
			{ "inbox", new Dictionary<string, object> { { "last_checked", request.Now }, { "messages", inbox_messages(request.Player) } } }
		};
	}

	/// <summary>Deletes the message that "index" names ("id:N"), or every message when it names none; the reply holds the messages left.</summary>
	[ServerAction("messaging/delete_message")]
	private Dictionary<string, object> messaging_delete_message(ServerRequest request)
	{
		string index = request.get_string("index");
		request.Player.Inbox.RemoveAll(x => index == null || INBOX_ID_PREFIX + PlainData.get_string(x, "id") == index);
		return new Dictionary<string, object>
		{
			{ "messages", new Dictionary<string, object> { { "messages", inbox_messages(request.Player) } } }
		};
	}

	/// <summary>Joins the clan of the invite that the token names, unless the player is in a clan (ALREADY_IN_CLAN) or the clan is full (CLAN_IS_FULL).</summary>
	[ServerAction("clans/membership/accept_invite")]
	private Dictionary<string, object> clans_membership_accept_invite(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> invite = find_invite(request);
		if (player_clan(player) != null)
			throw request.error(ErrorCodes.ALREADY_IN_CLAN, "The player is in a clan");
		if (!State.Clans.TryGetValue(PlainData.get_string(invite, "clan_tag", string.Empty), out ClanState clan))
			throw request.error(ErrorCodes.INVALID_DATA, "The clan of the invite is gone");
		if (clan.Members.Count >= PlainData.get_int(Data.Clans, "max_member_count"))
			throw request.error(ErrorCodes.CLAN_IS_FULL, "The clan is full");

		clan.Members[player.GCID] = "Member";
		player.ClanTag = clan.Tag;
		invite["invite_status"] = INVITE_ACCEPTED;
		return new Dictionary<string, object>();
	}

	[ServerAction("clans/membership/reject_invite")]
	private Dictionary<string, object> clans_membership_reject_invite(ServerRequest request)
	{
		find_invite(request)["invite_status"] = INVITE_REJECTED;
		return new Dictionary<string, object>();
	}
	#endregion

	#region Helpers
	/// <summary>The inbox's messages by index ("id:N"), as the client reads them.</summary>
	private static Dictionary<string, object> inbox_messages(PlayerState player)
	{
		return player.Inbox.ToDictionary(x => INBOX_ID_PREFIX + PlainData.get_string(x, "id"), x => ServerJson.copy(x));
	}

	/// <summary>The inbox's invite with the request's token, still waiting for an answer.</summary>
	private static Dictionary<string, object> find_invite(ServerRequest request)
	{
		string token = request.require_string("token");
		Dictionary<string, object> invite = request.Player.Inbox.FirstOrDefault(x => PlainData.get_string(x, "invite_token") == token);
		if (invite == null || PlainData.get_string(invite, "invite_status") != "P")
			throw request.error(ErrorCodes.INVALID_DATA, "No open invite with that token");
		return invite;
	}
	#endregion
}
