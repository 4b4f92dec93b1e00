// Stand-in for the game server's currency actions: the player's currencies (currency/currency_get_all).
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("currency/currency_get_all")]
	private Dictionary<string, object> currency_get_all(ServerRequest request)
	{
		return new Dictionary<string, object> { { "currencies", currencies(request.Player) } };
	}

	/// <summary>The player's currencies as the replies carry them ({ "soft": n, "gems": n }).</summary>
	public static Dictionary<string, object> currencies(PlayerState player)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (KeyValuePair<string, int> pair in player.Currencies)
			result[pair.Key] = pair.Value;
		return result;
	}
}
