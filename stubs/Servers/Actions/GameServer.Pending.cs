// Stand-in for the game server's pending items: currencies granted to the player outside the game (support grants, purchases made
// elsewhere: PlayerState.PendingCurrencies) wait here until the client consumes them; no chests are ever granted so.
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("currency/get_pending_currency")]
	private Dictionary<string, object> currency_get_pending(ServerRequest request)
	{
		return new Dictionary<string, object> { { "pending_currencies", ServerJson.copy(request.Player.PendingCurrencies) } };
	}

	[ServerAction("chest/get_pending_chests")]
	private Dictionary<string, object> chest_get_pending_chests(ServerRequest request)
	{
		return new Dictionary<string, object> { { "pending_chests", new Dictionary<string, object>() } };
	}

	/// <summary>The pending currencies of those ids become the player's; ids that wait for nothing come back as bad_ids.</summary>
	[ServerAction("currency/consume_pending_currency")]
	private Dictionary<string, object> currency_consume_pending(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<object> bad_ids = new List<object>();
		foreach (object id in request.get_list("pending_ids") ?? new List<object>())
		{
			if (!player.PendingCurrencies.TryGetValue(id as string ?? string.Empty, out Dictionary<string, object> pending))
			{
				bad_ids.Add(id);
				continue;
			}
			string type = PlainData.get_string(pending, "type");
			player.Currencies[type] = (player.Currencies.TryGetValue(type, out int owned) ? owned : 0) + PlainData.get_int(pending, "amount");
			player.PendingCurrencies.Remove((string)id);
		}
		return new Dictionary<string, object> { { "bad_ids", bad_ids }, { "currencies", currencies(player) } };
	}
}
