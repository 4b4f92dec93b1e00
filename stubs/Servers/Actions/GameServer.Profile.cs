// Stand-in for the game server's profile actions: the player's level and XP (profile/get_level), completing a level reached
// (profile/level_up), a player's profile (profile/get_profile) and the player's display name (profile/name_change, profanity refused).
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	/// <summary>The words that a display name may not hold (whole words, any case).</summary>
	private static readonly string[] PROFANE_WORDS = { "fuck", "shit", "bitch", "bastard", "crap", "damn" };
	#endregion

	#region Actions
	[ServerAction("profile/get_level")]
	private Dictionary<string, object> profile_get_level(ServerRequest request)
	{
		return new Dictionary<string, object> { { "leveling", leveling(request.Player) } };
	}

	/// <summary>The level that the player reached and has seen becomes the player's level; each level passed takes its XP from the level's XP.</summary>
	[ServerAction("profile/level_up")]
	private Dictionary<string, object> profile_level_up(ServerRequest request)
	{
		PlayerState player = request.Player;
		if (player.PendingLevel <= player.Level)
			throw request.error(ErrorCodes.NOT_ALLOWED, "No level to complete");
		for (; player.Level < player.PendingLevel; player.Level++)
			player.XP -= PlainData.get_int(Data.get_level(player.Level), "xp");
		player.PendingLevel = 0;
		return new Dictionary<string, object> { { "leveling", leveling(player) } };
	}

	/// <summary>
	/// The player's new display name; one holding a profane word is refused (PROFANE_TEXT), the error naming it with that word masked, and a
	/// change past the profile's change_max too (NOT_ALLOWED).
	/// </summary>
	[ServerAction("profile/name_change")]
	private Dictionary<string, object> profile_name_change(ServerRequest request)
	{
		string name = request.get_string("name", string.Empty).Trim();
		if (name.Length == 0)
			throw request.error(ErrorCodes.INVALID_DATA, "The name is empty");
		if (request.Player.NameChanges >= PlainData.get_int(Data.NewPlayer, "name_changes_max", 1))
			throw request.error(ErrorCodes.NOT_ALLOWED, "No name change left");
		string masked = string.Join(" ", name.Split(' ').Select(word => PROFANE_WORDS.Contains(word.Trim(',', '.', '!', '?').ToLowerInvariant()) ? new string('*', word.Length) : word));
		if (masked != name)
			throw request.error(ErrorCodes.PROFANE_TEXT, masked);

		PlayerState player = request.Player;
		player.DisplayName = name;
		player.NameChanges++;
		return new Dictionary<string, object> { { "profile", profile(player) } };
	}

	/// <summary>The profile of the player with the request's player_tag, or the player's own.</summary>
	[ServerAction("profile/get_profile")]
	private Dictionary<string, object> profile_get_profile(ServerRequest request)
	{
		PlayerState player = request.Player;
		string player_tag = request.get_string("player_tag");
		if (!string.IsNullOrEmpty(player_tag) && player_tag != player.PlayerTag)
		{
			player = find_player_by_tag(player_tag);
			if (player == null)
				throw request.error(ErrorCodes.USER_NOT_EXISTS, "No player with tag " + player_tag);
		}

		Dictionary<string, object> reply = new Dictionary<string, object> { { "profile", profile(player) } };
		string battle_token = request.get_string("battle_token");
		if (!string.IsNullOrEmpty(battle_token))
			reply["battle_token"] = battle_token;
		return reply;
	}
	#endregion

	#region Helpers
	/// <summary>
	/// The player's level as the client reads it: "xp" is the XP gathered in the level, "for_next_level_xp" what the level needs,
	/// "incremental_xp" all XP ever gathered and "next_level_xp" the total at which the next level comes; "level_up_data" names a level
	/// reached and not yet completed (profile/level_up), else it is empty.
	/// </summary>
	public Dictionary<string, object> leveling(PlayerState player)
	{
		Dictionary<string, object> level = Data.get_level(player.Level);
		int for_next_level_xp = PlainData.get_int(level, "xp");
		object level_up_data = new List<object>();
		if (player.PendingLevel > player.Level)
		{
			Dictionary<string, object> next = Data.get_level(player.PendingLevel);
			level_up_data = new Dictionary<string, object>
			{
				{ "level", player.PendingLevel },
				{ "tower_base_hp", PlainData.get_int(next, "tower_hp") },
				{ "coin_hp", PlainData.get_int(next, "coin_hp") }
			};
		}
		return new Dictionary<string, object>
		{
			{ "level", player.Level },
			{ "xp", player.XP },
			{ "incremental_xp", player.TotalXP },
			{ "for_next_level_xp", for_next_level_xp },
			{ "next_level_xp", player.TotalXP - player.XP + for_next_level_xp },
			{ "tower_hp", PlainData.get_int(level, "tower_hp") },
			{ "coin_hp", PlainData.get_int(level, "coin_hp") },
			{ "level_up_data", level_up_data }
		};
	}

	/// <summary>A player's profile as PlayerProfile reads it.</summary>
	public Dictionary<string, object> profile(PlayerState player)
	{
		Dictionary<string, object> level = Data.get_level(player.Level);
		return new Dictionary<string, object>
		{
			{ "display_name", player.DisplayName },
			{ "name_changed", player.NameChanges },
			{ "change_max", PlainData.get_int(Data.NewPlayer, "name_changes_max", 1) },
			{ "player_tag", player.PlayerTag },
			{ "country", player.Country },
			{ "continent", player.Continent },
			{ "xp", player.XP },
			{ "level", player.Level },
			{ "tower_hp", PlainData.get_int(level, "tower_hp") },
			{ "coin_hp", PlainData.get_int(level, "coin_hp") },
			{ "trophies", player.Trophies },
			{ "arena_id", player.ArenaID },
			{ "max_arena_id", player.MaxArenaID },
			{ "clan", player_clan_info(player) ?? new Dictionary<string, object>() },
			{ "deck", deck_cards(player, player.Decks[player.ActiveDeck]) },
			{ "stats", new Dictionary<string, object>
				{
					{ "standard", new Dictionary<string, object>
						{
							{ "battles_won", player.BattlesWon },
							{ "towers_destroyed", player.TowersDestroyed },
							{ "cards_found", player.Cards.Count },
							{ "highest_trophy_count", player.HighestTrophies }
						}
					},
					{ "clan", new Dictionary<string, object>
						{
							{ "cards_gifted_all_time", player.CardsDonatedAllTime },
							{ "cards_gifted_this_week", player.CardsDonatedThisWeek },
							{ "iap_gifted_all_time", 0 },
							{ "iap_gifted_this_week", 0 }
						}
					},
					{ "legendary", new Dictionary<string, object>
						{
							{ "best_season_trophies", 0 },
							{ "last_season_trophies", 0 },
							{ "total_trophies_earned", 0 }
						}
					},
					{ "tournament", new Dictionary<string, object>
						{
							{ "tournament_played", 0 },
							{ "tournament_won", 0 },
							{ "cards_won", 0 }
						}
					}
				}
			}
		};
	}
	#endregion
}
