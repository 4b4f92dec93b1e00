// Stand-in for the game server's pending items: currencies and chests granted to the player outside the game (support grants, purchases
// made elsewhere) wait here until the client consumes them. Nothing grants such items on this server, so none are ever pending.
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("currency/get_pending_currency")]
	private Dictionary<string, object> currency_get_pending(ServerRequest request)
	{
		return new Dictionary<string, object> { { "pending_currencies", new Dictionary<string, object>() } };
	}

	[ServerAction("chest/get_pending_chests")]
	private Dictionary<string, object> chest_get_pending_chests(ServerRequest request)
	{
		return new Dictionary<string, object> { { "pending_chests", new Dictionary<string, object>() } };
	}

}
