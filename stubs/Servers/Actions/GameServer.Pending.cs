// Stand-in for the game server's pending items: currencies and quest chests granted to the player outside the game (support grants, purchases
// made elsewhere: PlayerState.PendingCurrencies and PendingChests) wait here until the client consumes them.
using System;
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
		return new Dictionary<string, object> { { "pending_chests", ServerJson.copy(request.Player.PendingChests) } };
	}

	/// <summary>
	/// The pending currencies and chests of those ids (the client consumes both here) become the player's; ids that wait for nothing come back
	/// as bad_ids. A quest chest fills the quest slot, its objectives done; it waits while the slot holds one that is done.
	/// </summary>
	[ServerAction("currency/consume_pending_currency")]
	private Dictionary<string, object> currency_consume_pending(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<object> bad_ids = new List<object>();
		foreach (object id in request.get_list("pending_ids") ?? new List<object>())
		{
			if (player.PendingChests.ContainsKey(id as string ?? string.Empty))
			{
				give_pending_chest(player, (string)id, request.Now);
				continue;
			}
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

	/// <summary>The pending chest of that id becomes the player's quest chest (a new one where the slot is empty), ready to open.</summary>
	private void give_pending_chest(PlayerState player, string id, DateTime now)
	{
		if (player.QuestChest != null && player.QuestChest.Objectives.TrueForAll(x => x.Current >= x.Target))
			return;
		player.QuestChestNextTime = Math.Min(player.QuestChestNextTime, to_unix(now));
		refresh_quest_chest(player, now);
		player.QuestChest.OpensAt = to_unix(now);
		player.QuestChest.Objectives.ForEach(x => x.Current = x.Target);
		player.PendingChests.Remove(id);
	}
}
