// Stand-in for the game server's battle status action (battles/get_battle_status): today's battle counts, the match the player is in (while
// the battle server still plays it), the ranked chest their next win gives, and the rewards of finished battles (written to PlayerState by
// the battle server, GameServer.battle_finished), handed over once with the player's ranking, currencies and level as they stand now.
using System;
using System.Collections.Generic;

public partial class GameServer
{
	#region Actions
	[ServerAction("battles/get_battle_status")]
	private Dictionary<string, object> battles_get_battle_status(ServerRequest request)
	{
		PlayerState player = request.Player;
		reset_daily_battle_counts(player, request.Now);

		Dictionary<string, object> reply = new Dictionary<string, object>
		{
			{ "daily_battles_played", player.DailyBattlesPlayed },
			{ "daily_loot_dropped", player.DailyLootDropped }
		};

		string chest_type = next_ranked_chest_type(player);
		if (chest_type != null)
			reply["chest_type"] = chest_type;
		BattleMatch match = live_match(player);
		if (match != null)
		{
			reply["token"] = match.Token;
			reply["server_token"] = match.ServerToken;
			reply["battle_type"] = match.BattleType;
			reply["battle_mode"] = match.BattleMode;
			if (!string.IsNullOrEmpty(match.TutorialID))
				reply["tutorial_id"] = match.TutorialID;
		}

		// The rewards of the battle asked about, or of every finished battle when none is named.
		string battle_token = request.get_string("battle_token");
		Dictionary<string, object> rewards = new Dictionary<string, object>();
		foreach (string token in new List<string>(player.PendingBattleRewards.Keys))
		{
			if (!string.IsNullOrEmpty(battle_token) && token != battle_token)
				continue;
			Dictionary<string, object> entry = (Dictionary<string, object>)ServerJson.copy(player.PendingBattleRewards[token]);
			// The ranking, currencies and level as they stand now (PlayerRankingManager and PlayerResourceManager read them from the entry).
			entry["ranking"] = ranking(player);
			entry["currencies"] = currencies(player);
			entry["leveling"] = leveling(player);
			Dictionary<string, object> inventory = new Dictionary<string, object>();
			foreach (string card_id in (PlainData.get_dictionary(entry, "cardInventory") ?? new Dictionary<string, object>()).Keys)
			{
				if (player.Cards.ContainsKey(card_id))
					inventory[card_id] = card_inventory(player, card_id);
			}
			entry["cardInventory"] = inventory;
			rewards[token] = entry;
			player.PendingBattleRewards.Remove(token);
		}
		if (rewards.Count > 0)
			reply["rewards"] = rewards;

		string tutorial_id = request.get_string("tutorial_id");
		if (!string.IsNullOrEmpty(tutorial_id) && !reply.ContainsKey("tutorial_id"))
			reply["tutorial_id"] = tutorial_id;
		return reply;
	}
	#endregion

	#region Helpers
	/// <summary>Starts the day's battle counts afresh on a new UTC day.</summary>
	public static void reset_daily_battle_counts(PlayerState player, DateTime now)
	{
		string today = day_of(now);
		if (player.BattleDay == today)
			return;
		player.BattleDay = today;
		player.DailyBattlesPlayed = 0;
		player.DailyLootDropped = 0;
	}
	#endregion
}
