// Stand-in for the game server's battle status action (battles/get_battle_status): today's battle counts, the match the player is in, the
// ranked chest their next win gives, and the rewards of finished battles (written to PlayerState by the battle server), handed over once.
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
		if (!string.IsNullOrEmpty(player.MatchToken))
			reply["token"] = player.MatchToken;

		// The rewards of the battle asked about, or of every finished battle when none is named.
		string battle_token = request.get_string("battle_token");
		Dictionary<string, object> rewards = new Dictionary<string, object>();
		foreach (string token in new List<string>(player.PendingBattleRewards.Keys))
		{
			if (!string.IsNullOrEmpty(battle_token) && token != battle_token)
				continue;
			rewards[token] = player.PendingBattleRewards[token];
			player.PendingBattleRewards.Remove(token);
		}
		if (rewards.Count > 0)
			reply["rewards"] = rewards;

		string tutorial_id = request.get_string("tutorial_id");
		if (!string.IsNullOrEmpty(tutorial_id))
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
