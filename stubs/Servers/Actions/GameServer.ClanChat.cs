// Stand-in for the game server's clan chat actions: all of the clan's messages (clans/chat/get_messages) and a member's message or emote
// (clans/chat/post_message); clans/chat/get_latest_messages is in GameServer.Clans.cs.
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Actions
	/// <summary>The clan's chat messages that the server keeps, oldest first.</summary>
	[ServerAction("clans/chat/get_messages")]
	private Dictionary<string, object> clans_get_messages(ServerRequest request)
	{
		return new Dictionary<string, object> { { "messages", require_clan(request).Messages.Select(x => ServerJson.copy(x)).ToList() } };
	}

	/// <summary>A member posts a message ("player message") or an emote's id ("emote"); a profane message is refused (PROFANE_TEXT, the filtered text as the message).</summary>
	[ServerAction("clans/chat/post_message")]
	private Dictionary<string, object> clans_post_message(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		string main_type = request.require_string("main_type");
		if (main_type != "player message" && main_type != "emote")
			throw request.error(ErrorCodes.INVALID_DATA, "No message type " + main_type);
		string message = request.require_string("message");
		check_profanity(request, "message", message);
		return new Dictionary<string, object> { { "message", ServerJson.copy(add_clan_message(clan, main_type, string.Empty, request.Player, null, message, request.Now)) } };
	}
	#endregion
}
