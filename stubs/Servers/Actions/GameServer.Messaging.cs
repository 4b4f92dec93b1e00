// Stand-in for the game server's inbox actions: the number of unread messages (messaging/check_unread_messages), the messages, which are
// read once fetched (messaging/get_messages), and deleting one or all (messaging/delete_message). The clan invites among them are answered
// with the clan membership actions (GameServer.ClanMembership.cs).
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	private const string INBOX_ID_PREFIX = "id:";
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
	#endregion

	#region Helpers
	/// <summary>The inbox's messages by index ("id:N"), as the client reads them.</summary>
	private static Dictionary<string, object> inbox_messages(PlayerState player)
	{
		return player.Inbox.ToDictionary(x => INBOX_ID_PREFIX + PlainData.get_string(x, "id"), x => ServerJson.copy(x));
	}
	#endregion
}
