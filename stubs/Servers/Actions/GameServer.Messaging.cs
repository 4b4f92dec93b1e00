// Stand-in for the game server's inbox action that the first load sends: the number of unread messages (messaging/check_unread_messages).
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	[ServerAction("messaging/check_unread_messages")]
	private Dictionary<string, object> messaging_check_unread_messages(ServerRequest request)
	{
		return new Dictionary<string, object>
		{
			{ "unread", request.Player.Inbox.Count(x => !PlainData.get_bool(x, "read")) }
		};
	}
}
