// Stand-in for the game server's friendly battles between clan members: a member offers one (clans/battle/create_battle), which an online
// clan mate of the server's own takes up at once; a member takes up another's (clans/battle/join_battle); the creator withdraws a waiting
// one (clans/battle/cancel_battle); once it is played, a player may post its result to the chat (clans/battle/post_results). The battle
// itself is matched by match_making/poll (GameServer.MatchMaking.cs); clans/battle/list_battles is in GameServer.Clans.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class GameServer
{
	#region Actions
	/// <summary>The player offers a friendly battle in an arena, with a message (one at a time); an online clan mate of the server's takes it up.</summary>
	[ServerAction("clans/battle/create_battle")]
	private Dictionary<string, object> clans_battle_create_battle(ServerRequest request)
	{
		PlayerState player = request.Player;
		ClanState clan = require_clan(request);
		if (friendly_battle_of(clan, player) != null)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player has a friendly battle already");
		Dictionary<string, object> battle = add_friendly_battle(clan, player, request.get_string("message", string.Empty), request.get_int("arena_id", player.ArenaID), request.Now);
		PlayerState mate = clan_members(clan).FirstOrDefault(x => x.IsMate && friendly_battle_of(clan, x) == null);
		if (mate != null)
			take_up_friendly_battle(battle, mate);
		return friendly_battles_reply(clan, player, request.Now);
	}

	/// <summary>The player takes up a clan mate's waiting battle: refused where it is gone (CLAN_BATTLE_CANCELED), taken (CLAN_STATUS_NOT_WAITING) or its creator is offline (BATTLE_CREATOR_NOT_ONLINE).</summary>
	[ServerAction("clans/battle/join_battle")]
	private Dictionary<string, object> clans_battle_join_battle(ServerRequest request)
	{
		PlayerState player = request.Player;
		ClanState clan = require_clan(request);
		if (!clan.FriendlyBattles.TryGetValue(request.require_string("token"), out Dictionary<string, object> battle))
			throw request.error(ErrorCodes.CLAN_BATTLE_CANCELED, "The battle is gone");
		if (PlainData.get_int(battle, "state") != FRIENDLY_BATTLE_WAITING)
			throw request.error(ErrorCodes.CLAN_STATUS_NOT_WAITING, "The battle is taken");
		PlayerState creator = find_player_by_tag(PlainData.get_string(PlainData.get_dictionary(battle, "creator"), "player_tag"));
		if (creator == player)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The battle is the player's own");
		if (creator == null || !is_online(creator, request.Now))
			throw request.error(ErrorCodes.BATTLE_CREATOR_NOT_ONLINE, "The battle's creator is offline");
		take_up_friendly_battle(battle, player);
		return friendly_battles_reply(clan, player, request.Now);
	}

	/// <summary>The player withdraws their battle while it waits (CLAN_STATUS_NOT_WAITING once taken up).</summary>
	[ServerAction("clans/battle/cancel_battle")]
	private Dictionary<string, object> clans_battle_cancel_battle(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		KeyValuePair<string, Dictionary<string, object>> battle = clan.FriendlyBattles.FirstOrDefault(x => PlainData.get_string(PlainData.get_dictionary(x.Value, "creator"), "player_tag") == request.Player.PlayerTag);
		if (battle.Value == null || PlainData.get_int(battle.Value, "state") != FRIENDLY_BATTLE_WAITING)
			throw request.error(ErrorCodes.CLAN_STATUS_NOT_WAITING, "The player has no waiting battle");
		clan.FriendlyBattles.Remove(battle.Key);
		return friendly_battles_reply(clan, request.Player, request.Now);
	}

	/// <summary>The player's played battle leaves the list; with post_results, its result goes to the chat.</summary>
	[ServerAction("clans/battle/post_results")]
	private Dictionary<string, object> clans_battle_post_results(ServerRequest request)
	{
		PlayerState player = request.Player;
		ClanState clan = require_clan(request);
		KeyValuePair<string, Dictionary<string, object>> battle = clan.FriendlyBattles.FirstOrDefault(x => PlainData.get_int(x.Value, "state") == FRIENDLY_BATTLE_OVER
			&& (PlainData.get_string(PlainData.get_dictionary(x.Value, "creator"), "player_tag") == player.PlayerTag || PlainData.get_string(PlainData.get_dictionary(x.Value, "opponent"), "player_tag") == player.PlayerTag));
		if (battle.Value == null)
			throw request.error(ErrorCodes.INVALID_DATA, "The player has no played battle");
		clan.FriendlyBattles.Remove(battle.Key);
		if (PlainData.get_bool(request.Data, "post_results"))
		{
			bool is_creator = PlainData.get_string(PlainData.get_dictionary(battle.Value, "creator"), "player_tag") == player.PlayerTag;
			PlayerState opponent = find_player_by_tag(PlainData.get_string(PlainData.get_dictionary(battle.Value, is_creator ? "opponent" : "creator"), "player_tag"));
			// The finished battle as the player's battle history recorded it (names with tags, towers, decks), as BattleInfo reads it.
			Dictionary<string, object> played = player.BattleHistory.LastOrDefault(x => PlainData.get_string(x, "battle_token") == battle.Key);
			Dictionary<string, object> result = (Dictionary<string, object>)ServerJson.copy(played ?? new Dictionary<string, object> { { "battle_token", battle.Key } });
			result["clan_icon_id"] = clan.Icon;
			result["opponent_clan_icon_id"] = clan.Icon;
			add_clan_message(clan, "battle replay", "clan friendly", player, opponent, ServerJson.write(result), request.Now);
		}
		return new Dictionary<string, object>();
	}
	#endregion

	#region Helpers
	/// <summary>The clan's friendly battles as FriendlyBattleData reads them (is_creator for the player), and how many members are online.</summary>
	private Dictionary<string, object> friendly_battles_reply(ClanState clan, PlayerState player, DateTime now)
	{
		Dictionary<string, object> battles = new Dictionary<string, object>();
		foreach (KeyValuePair<string, Dictionary<string, object>> battle in clan.FriendlyBattles)
		{
			Dictionary<string, object> entry = (Dictionary<string, object>)ServerJson.copy(battle.Value);
			entry["is_creator"] = PlainData.get_string(PlainData.get_dictionary(entry, "creator"), "player_tag") == player.PlayerTag;
			battles[battle.Key] = entry;
		}
		return new Dictionary<string, object>
		{
			{ "battle_queue", battles },
			{ "online", new Dictionary<string, object>
				{
					{ "member_count", clan.Members.Count },
					{ "members_online", clan_members(clan).Count(x => is_online(x, now)) }
				}
			}
		};
	}

	/// <summary>A new friendly battle of the player, waiting for a clan mate (the player's arena where arena_id names none).</summary>
	private Dictionary<string, object> add_friendly_battle(ClanState clan, PlayerState player, string message, int arena_id, DateTime now)
	{
		string token = new_id();
		Dictionary<string, object> battle = new Dictionary<string, object>
		{
			{ "token", token },
			{ "arena_id", Data.get_arena_info(arena_id) != null ? arena_id : player.ArenaID },
			{ "message", message },
			{ "state", FRIENDLY_BATTLE_WAITING },
			{ "creator", new Dictionary<string, object>
				{
					{ "player_tag", player.PlayerTag },
					{ "display_name", display_name(player) },
					{ "created", now.ToString(ServerJson.DATE_FORMAT, CultureInfo.InvariantCulture) }
				}
			}
		};
		clan.FriendlyBattles[token] = battle;
		return battle;
	}

	private static void take_up_friendly_battle(Dictionary<string, object> battle, PlayerState opponent)
	{
		battle["opponent"] = new Dictionary<string, object> { { "player_tag", opponent.PlayerTag }, { "display_name", display_name(opponent) } };
		battle["state"] = FRIENDLY_BATTLE_JOINED;
	}

	/// <summary>The friendly battle that the player created and that is not over yet, or null.</summary>
	private static Dictionary<string, object> friendly_battle_of(ClanState clan, PlayerState player)
	{
		return clan.FriendlyBattles.Values.FirstOrDefault(x => PlainData.get_int(x, "state") != FRIENDLY_BATTLE_OVER
			&& PlainData.get_string(PlainData.get_dictionary(x, "creator"), "player_tag") == player.PlayerTag);
	}
	#endregion
}
