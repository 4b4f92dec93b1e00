// Stand-in for the game server's activity actions: the player's last battles (activity/get_battle_history), each with both sides'
// names, towers, trophies and decks, the result and the trophies won or lost, in the shape BattleInfo.create reads.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	/// <summary>How many battles the history keeps.</summary>
	private const int BATTLE_HISTORY_LENGTH = 25;
	#endregion

	#region Actions
	[ServerAction("activity/get_battle_history")]
	private Dictionary<string, object> activity_get_battle_history(ServerRequest request)
	{
		return new Dictionary<string, object> { { "history", ServerJson.copy(request.Player.BattleHistory) } };
	}
	#endregion

	#region Helpers
	/// <summary>A finished battle goes into the player's history (the oldest one leaves a full history).</summary>
	private void record_battle(PlayerState player, BattleMatch match, BattleOutcome outcome, int trophies, DateTime now)
	{
		player.BattleHistory.Add(new Dictionary<string, object>
		{
			{ "id", player.BattleHistory.Count == 0 ? 1 : PlainData.get_int(player.BattleHistory.Last(), "id") + 1 },
			{ "battle_token", match.Token },
			{ "battle_ended", to_unix(now) },
			{ "battle_trophies", trophies },
			{ "battle_type", match.BattleType },
			{ "result", outcome.Result },
			{ "player_name", match.Player.Name + "#" + match.Player.PlayerTag },
			{ "clan_name", match.Player.ClanName },
			{ "tower", outcome.TowerHealthLocalEnd },
			{ "trophies", outcome.PlayerTrophies + trophies },
			{ "cards", history_cards(match.Player) },
			{ "opponent_name", match.Opponent.Name + "#" + match.Opponent.PlayerTag },
			{ "opponent_clan_name", match.Opponent.ClanName },
			{ "opponent_tower", outcome.TowerHealthEnemyEnd },
			{ "opponent_trophies", outcome.OpponentTrophies },
			{ "opponent_cards", history_cards(match.Opponent) }
		});
		if (player.BattleHistory.Count > BATTLE_HISTORY_LENGTH)
			player.BattleHistory.RemoveAt(0);
	}

	/// <summary>A side's deck as the history's JSON text of { "id", "lvl" } entries.</summary>
	private static string history_cards(BattleEntrant entrant)
	{
		return ServerJson.write(entrant.Cards.Select(x => new Dictionary<string, object> { { "id", x.Key }, { "lvl", x.Value } }).ToList());
	}
	#endregion
}
