// Stand-in for the game server's currency actions: the player's currencies (currency/currency_get_all) and gems exchanged for what the player
// lacks of a price (currency/exchange_currency).
using System;
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("currency/currency_get_all")]
	private Dictionary<string, object> currency_get_all(ServerRequest request)
	{
		return new Dictionary<string, object> { { "currencies", currencies(request.Player) } };
	}

	/// <summary>
	/// The gems for what the player lacks of "item_cost" in "exchange_to" (gold, at the rate of the shop's first gold product); with
	/// "exchange" "true" it makes the exchange (NOT_ALLOWED short of gems), else it only tells the price.
	/// </summary>
	[ServerAction("currency/exchange_currency")]
	private Dictionary<string, object> currency_exchange(ServerRequest request)
	{
		PlayerState player = request.Player;
		string from = request.require_string("exchange_from");
		string to = request.require_string("exchange_to");
		int shortfall = request.require_int("item_cost") - player.Currencies.GetValueOrDefault(to);
		Dictionary<string, object> rate = (PlainData.get_list(Data.Shop, "gold") ?? new List<object>())[0] as Dictionary<string, object>;
		if (shortfall <= 0 || to != "soft" || from != PlainData.get_string(rate, "currency"))
			throw request.error(ErrorCodes.INVALID_DATA, "Nothing to exchange");
		int cost = (int)Math.Ceiling((double)shortfall * PlainData.get_int(rate, "price") / PlainData.get_int(rate, "amount"));
		Dictionary<string, object> paid = new Dictionary<string, object> { { from, cost } };
		Dictionary<string, object> received = new Dictionary<string, object> { { to, shortfall } };
		if (request.get_string("exchange") != "true")
			return new Dictionary<string, object> { { "exchange_cost", paid }, { "receive_amount", received } };
		pay(request, from, cost);
		player.Currencies[to] = player.Currencies.GetValueOrDefault(to) + shortfall;
		return new Dictionary<string, object> { { "exchanged", paid }, { "received", received }, { "currencies", currencies(player) } };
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
