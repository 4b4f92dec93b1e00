// Stand-in for the game server's ranking actions: the player's battle record and trophies (ranks/get_player_ranking).
using System.Collections.Generic;

public partial class GameServer
{
	[ServerAction("ranks/get_player_ranking")]
	private Dictionary<string, object> ranks_get_player_ranking(ServerRequest request)
	{
		return new Dictionary<string, object> { { "ranking", ranking(request.Player) } };
	}

	/// <summary>The player's ranking as PlayerRankingManager and the trophies resource read it.</summary>
	public static Dictionary<string, object> ranking(PlayerState player)
	{
		return new Dictionary<string, object>
		{
			{ "battles_won", player.BattlesWon },
			{ "battles_lost", player.BattlesLost },
			{ "battles_tied", player.BattlesTied },
			{ "trueSkill", player.TrueSkill },
			{ "winStreak", player.WinStreak },
			{ "trophies", player.Trophies },
			{ "highest_trophies", player.HighestTrophies },
			{ "arena_id", player.ArenaID }
		};
	}
}
