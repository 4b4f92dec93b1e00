// Stand-in for the game server's clan actions that the game's first load sends: the player's clan (clans/get_player_clan), its friendly
// battles (clans/battle/list_battles), card requests (clans/trade/get_card_requests) and new chat messages (clans/chat/get_latest_messages).
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	/// <summary>A member counts as online this long after their last request.</summary>
	private static readonly TimeSpan ONLINE_WINDOW = TimeSpan.FromMinutes(5);
	#endregion

	#region Actions
	/// <summary>The player's clan (null when in none) and the clans' member limit.</summary>
	[ServerAction("clans/get_player_clan")]
	private Dictionary<string, object> clans_get_player_clan(ServerRequest request)
	{
		ClanState clan = player_clan(request.Player);
		Dictionary<string, object> clan_data = null;
		if (clan != null)
		{
			clan_data = player_clan_info(request.Player);
			clan_data["member_count"] = clan.Members.Count;
			clan_data["clan_score"] = clan.Members.Keys.Sum(x => State.Players.TryGetValue(x, out PlayerState member) ? member.Trophies : 0);
			clan_data["weekly_donations"] = clan.Members.Keys.Sum(x => State.Players.TryGetValue(x, out PlayerState member) ? member.CardsDonatedThisWeek : 0);
		}
		return new Dictionary<string, object>
		{
			{ "clan", clan_data },
			{ "max_member_count", PlainData.get_int(Data.Clans, "max_member_count") }
		};
	}

	[ServerAction("clans/battle/list_battles")]
	private Dictionary<string, object> clans_battle_list_battles(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		Dictionary<string, object> battles = new Dictionary<string, object>();
		foreach (KeyValuePair<string, Dictionary<string, object>> battle in clan.FriendlyBattles)
			battles[battle.Key] = ServerJson.copy(battle.Value);
		return new Dictionary<string, object>
		{
			{ "battle_queue", battles },
			{ "online", new Dictionary<string, object>
				{
					{ "member_count", clan.Members.Count },
					{ "members_online", clan.Members.Keys.Count(x => State.Players.TryGetValue(x, out PlayerState member) && request.Now - member.LastActivity <= ONLINE_WINDOW) }
				}
			}
		};
	}

	[ServerAction("clans/trade/get_card_requests")]
	private Dictionary<string, object> clans_get_card_requests(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		PlayerState player = request.Player;
		DateTime next_day = request.Now.Date.AddDays(1);
		return new Dictionary<string, object>
		{
			{ "requests", clan.CardRequests.Select(x => ServerJson.copy(x)).ToList() },
			{ "request_again", player.CardRequestAgain },
			{ "donations_reset", next_day },
			{ "donations_available", player.DonatedCardsToClaim },
			{ "accumulated_limit", player.DonationDay == day_of(request.Now) ? player.CardsDonatedToday : 0 },
			{ "daily_limit", PlainData.get_int(Data.Clans, "donations_per_day") }
		};
	}

	/// <summary>The clan's chat messages newer than the request's last_id, oldest first.</summary>
	[ServerAction("clans/chat/get_latest_messages")]
	private Dictionary<string, object> clans_get_latest_messages(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		int last_id = request.get_int("last_id");
		return new Dictionary<string, object>
		{
			{ "messages", clan.Messages.Where(x => PlainData.get_int(x, "id") > last_id).Select(x => ServerJson.copy(x)).ToList() }
		};
	}
	#endregion

	#region Helpers
	/// <summary>The player's clan, or null.</summary>
	public ClanState player_clan(PlayerState player)
	{
		return player.ClanTag != null && State.Clans.TryGetValue(player.ClanTag, out ClanState clan) && clan.Members.ContainsKey(player.GCID) ? clan : null;
	}

	/// <summary>The player's clan and role as the profile and the clan replies carry them, or null when in none.</summary>
	public Dictionary<string, object> player_clan_info(PlayerState player)
	{
		ClanState clan = player_clan(player);
		if (clan == null)
			return null;
		return new Dictionary<string, object>
		{
			{ "clan_id", clan.ClanID },
			{ "name", clan.Name },
			{ "clan_tag", clan.Tag },
			{ "clan_icon", clan.Icon },
			{ "description", clan.Description },
			{ "type", clan.Type },
			{ "required_trophies", clan.RequiredTrophies },
			{ "location", clan.Location },
			{ "created", clan.Created },
			{ "gc_id", player.GCID },
			{ "player_tag", player.PlayerTag },
			{ "clan_role", clan.Members[player.GCID] }
		};
	}

	/// <summary>The player's clan; a player in none is refused (NOT_IN_CLAN).</summary>
	private ClanState require_clan(ServerRequest request)
	{
		ClanState clan = player_clan(request.Player);
		if (clan == null)
			throw request.error(ErrorCodes.NOT_IN_CLAN, "The player is in no clan");
		return clan;
	}
	#endregion
}
