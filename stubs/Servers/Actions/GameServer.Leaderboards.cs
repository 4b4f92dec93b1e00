// Stand-in for the game server's leaderboards (leaderboards/get_list): the players by trophies and the clans by clan score (their members'
// trophies), of the world and of the player's region.
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	private const int LEADERBOARD_SIZE = 100;
	#endregion

	#region Actions
	[ServerAction("leaderboards/get_list")]
	private Dictionary<string, object> leaderboards_get_list(ServerRequest request)
	{
		string location = request.Player.Country;
		return new Dictionary<string, object>
		{
			{ "players_global", leaderboard_players(State.Players.Values) },
			{ "players_local", leaderboard_players(State.Players.Values.Where(x => x.Country == location)) },
			{ "clans_global", leaderboard_clans(State.Clans.Values) },
			{ "clans_local", leaderboard_clans(State.Clans.Values.Where(x => x.Location == location)) }
		};
	}
	#endregion

	#region Helpers
	private List<object> leaderboard_players(IEnumerable<PlayerState> players)
	{
		return players.OrderByDescending(x => x.Trophies).Take(LEADERBOARD_SIZE).Select((player, index) =>
		{
			ClanState clan = player_clan(player);
			Dictionary<string, object> entry = new Dictionary<string, object>
			{
				{ "rank", index + 1 },
				{ "display_name", player.DisplayName },
				{ "player_tag", player.PlayerTag },
				{ "trophies", player.Trophies },
				{ "clan_name", clan != null ? clan.Name : string.Empty }
			};
			if (clan != null)
				entry["clan_icon"] = clan.Icon;
			return (object)entry;
		}).ToList();
	}

	private List<object> leaderboard_clans(IEnumerable<ClanState> clans)
	{
		return clans.Select(clan => new { clan, score = clan.Members.Keys.Sum(x => State.Players.TryGetValue(x, out PlayerState member) ? member.Trophies : 0) })
			.OrderByDescending(x => x.score).Take(LEADERBOARD_SIZE).Select((x, index) => (object)new Dictionary<string, object>
			{
				{ "rank", index + 1 },
				{ "clan_name", x.clan.Name },
				{ "clan_icon", x.clan.Icon },
				{ "clan_tag", x.clan.Tag },
				{ "member_count", x.clan.Members.Count },
				{ "clan_score", x.score }
			}).ToList();
	}
	#endregion
}
