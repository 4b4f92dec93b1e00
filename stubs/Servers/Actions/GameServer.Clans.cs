// Stand-in for the game server's clan actions: the player's clan (clans/get_player_clan), finding clans (clans/recommended_clans,
// clans/search_clans, clans/get_clan, clans/get_clan_profile and the regions, Account/get_countries), joining an open clan
// (clans/membership/join_clan), creating, editing and leaving one (clans/management/create_clan, edit_clan, clans/membership/leave_clan),
// the leaders' message to the members' inboxes (clans/management/leader_message), and what the first load asks: the clan's friendly
// battles (clans/battle/list_battles), card requests (clans/trade/get_card_requests) and new chat messages (clans/chat/get_latest_messages).
//
// The clans of Data/clans.json and their members, clan mates of the server's own (accounts it makes and plays), are made when a clan is
// first looked for; the clan mates that are in no clan join a new open clan at once, or ask to join a new invite-only one.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	/// <summary>A member counts as online this long after their last request.</summary>
	private static readonly TimeSpan ONLINE_WINDOW = TimeSpan.FromMinutes(5);
	/// <summary>The clan roles, lowest first, by the names the client reads (ClanMember.ROLE_TYPES).</summary>
	private const string ROLE_MEMBER = "Member";
	private const string ROLE_ELDER = "Elder";
	private const string ROLE_CO_LEADER = "Co-leader";
	private const string ROLE_LEADER = "Leader";
	private static readonly string[] CLAN_ROLES = { ROLE_MEMBER, ROLE_ELDER, ROLE_CO_LEADER, ROLE_LEADER };
	/// <summary>The clan types (ClanManager.CLAN_TYPE_*): anyone may join an open clan, ask to join an invite-only one, no one a closed one.</summary>
	private const string CLAN_TYPE_OPEN = "Open";
	private const string CLAN_TYPE_INVITE = "Invite";
	private const string CLAN_TYPE_CLOSED = "Closed";
	private static readonly string[] CLAN_TYPES = { CLAN_TYPE_OPEN, CLAN_TYPE_INVITE, CLAN_TYPE_CLOSED };
	/// <summary>The chat messages' types (ChatMessageBase.KEY_*), main type and sub type.</summary>
	private const string CHAT_PLAYER_ACTIVITY = "player activity";
	private const string CHAT_JOIN_REQUEST = "join request";
	#endregion

	#region Actions
	/// <summary>The player's clan (null when in none) and the clans' member limit.</summary>
	[ServerAction("clans/get_player_clan")]
	private Dictionary<string, object> clans_get_player_clan(ServerRequest request)
	{
		return new Dictionary<string, object>
		{
			{ "clan", player_clan_info(request.Player) },
			{ "max_member_count", PlainData.get_int(Data.Clans, "max_member_count") }
		};
	}

	/// <summary>The regions a clan may name, by id.</summary>
	[ServerAction("Account/get_countries")]
	private Dictionary<string, object> account_get_countries(ServerRequest request)
	{
		return new Dictionary<string, object> { { "countries", ServerJson.copy(PlainData.get_dictionary(Data.Clans, "countries")) } };
	}

	/// <summary>The clans the player may join, those of their region first, then by score.</summary>
	[ServerAction("clans/recommended_clans")]
	private Dictionary<string, object> clans_recommended_clans(ServerRequest request)
	{
		make_clan_mates(request.Now);
		PlayerState player = request.Player;
		return new Dictionary<string, object>
		{
			{ "clans", State.Clans.Values.Where(x => join_refusal(x, player, false) == 0).OrderBy(x => x.Location == player.Country ? 0 : 1)
				.ThenByDescending(clan_score).Take(PlainData.get_int(Data.Clans, "recommended_count")).Select(x => (object)clan_data(x, player)).ToList() }
		};
	}

	/// <summary>The clans whose name holds the search's text (or whose tag it is), with the advanced search's score, region, member count and joinable filters.</summary>
	[ServerAction("clans/search_clans")]
	private Dictionary<string, object> clans_search_clans(ServerRequest request)
	{
		make_clan_mates(request.Now);
		PlayerState player = request.Player;
		string text = request.get_string("text_field", string.Empty).Trim();
		int trophy_minimum = request.get_int("trophy_minimum");
		string location = request.get_string("location");
		int members_minimum = request.get_int("members_minimum");
		int members_maximum = request.get_int("members_maximum", int.MaxValue);
		bool can_join = PlainData.get_bool(request.Data, "clans_can_join");
		return new Dictionary<string, object>
		{
			{ "clans", State.Clans.Values.Where(x => (text.Length == 0 || x.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || x.Tag == text.TrimStart('#').ToUpperInvariant())
				&& clan_score(x) >= trophy_minimum && (string.IsNullOrEmpty(location) || x.Location == location)
				&& x.Members.Count >= members_minimum && x.Members.Count <= members_maximum && (!can_join || join_refusal(x, player, false) == 0))
				.OrderByDescending(clan_score).Select(x => (object)clan_data(x, player)).ToList() }
		};
	}

	/// <summary>A clan by its tag (the request's battle_token comes back, as the profile's does).</summary>
	[ServerAction("clans/get_clan")]
	private Dictionary<string, object> clans_get_clan(ServerRequest request)
	{
		Dictionary<string, object> reply = new Dictionary<string, object> { { "clan", clan_data(find_clan(request), request.Player) } };
		string battle_token = request.get_string("battle_token");
		if (!string.IsNullOrEmpty(battle_token))
			reply["battle_token"] = battle_token;
		return reply;
	}

	/// <summary>A clan by its tag, with its members.</summary>
	[ServerAction("clans/get_clan_profile")]
	private Dictionary<string, object> clans_get_clan_profile(ServerRequest request)
	{
		ClanState clan = find_clan(request);
		return new Dictionary<string, object>
		{
			{ "clan", clan_data(clan, request.Player) },
			{ "clan_members", clan_members(clan).Select(x => (object)clan_member_data(clan, x, request.Now)).ToList() }
		};
	}

	/// <summary>The player joins an open clan that has room and whose required trophies they have.</summary>
	[ServerAction("clans/membership/join_clan")]
	private Dictionary<string, object> clans_join_clan(ServerRequest request)
	{
		ClanState clan = find_clan(request);
		int refusal_code = join_refusal(clan, request.Player, false);
		if (refusal_code == 0 && clan.Type != CLAN_TYPE_OPEN)
			refusal_code = ErrorCodes.NOT_ALLOWED;
		if (refusal_code != 0)
			throw request.error(refusal_code, "The player may not join clan " + clan.Tag);
		add_clan_member(clan, request.Player, ROLE_MEMBER, request.Now);
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}

	/// <summary>
	/// The player founds a clan and leads it, for the creation cost. Refused in the reply's data (the client reads its field_name): a name
	/// or description that the profanity filter changes (PROFANE_TEXT, the filtered text as the message), too little gold (NOT_ALLOWED).
	/// </summary>
	[ServerAction("clans/management/create_clan")]
	private Dictionary<string, object> clans_create_clan(ServerRequest request)
	{
		PlayerState player = request.Player;
		try
		{
			if (player_clan(player) != null)
				throw request.error(ErrorCodes.ALREADY_IN_CLAN, "The player is in a clan");
			string name = request.get_string("name", string.Empty).Trim();
			if (name.Length == 0)
				throw request.error(ErrorCodes.MISSING_DATA, "A clan needs a name", new Dictionary<string, object> { { "field_name", "name" } });
			string description = request.get_string("description", string.Empty);
			check_profanity(request, "name", name);
			check_profanity(request, "description", description);
			string type = request.get_string("type", CLAN_TYPE_OPEN);
			if (!CLAN_TYPES.Contains(type))
				throw request.error(ErrorCodes.INVALID_DATA, "No clan type " + type, new Dictionary<string, object> { { "field_name", "type" } });
			Dictionary<string, object> cost = PlainData.get_dictionary(Data.Clans, "creation_cost") ?? new Dictionary<string, object>();
			foreach (string currency in cost.Keys)
			{
				if ((player.Currencies.TryGetValue(currency, out int held) ? held : 0) < PlainData.get_int(cost, currency))
					throw request.error(ErrorCodes.NOT_ALLOWED, "Not enough " + currency + " to create a clan");
			}

			foreach (string currency in cost.Keys)
				player.Currencies[currency] -= PlainData.get_int(cost, currency);
			make_clan_mates(request.Now);
			ClanState clan = new ClanState
			{
				ClanID = State.Clans.Values.Select(x => x.ClanID).DefaultIfEmpty(0).Max() + 1,
				Tag = new_clan_tag(),
				Name = name,
				Description = description,
				Icon = request.get_string("icon"),
				Type = type,
				Location = request.get_string("location", player.Country),
				RequiredTrophies = request.get_int("required_trophies"),
				Created = request.Now
			};
			State.Clans[clan.Tag] = clan;
			add_clan_member(clan, player, ROLE_LEADER, request.Now);
			foreach (PlayerState mate in State.Players.Values.Where(x => x.IsMate && player_clan(x) == null).ToList())
			{
				if (join_refusal(clan, mate, false) != 0)
					continue;
				if (clan.Type == CLAN_TYPE_OPEN)
					add_clan_member(clan, mate, ROLE_MEMBER, request.Now);
				else if (clan.Type == CLAN_TYPE_INVITE)
					add_join_request(clan, mate, string.Empty, request.Now);
			}
			return new Dictionary<string, object>
			{
				{ "clan", clan_data(clan, player) },
				{ "currencies", currencies(player) }
			};
		}
		catch (ServerError error)
		{
			return refusal(error);
		}
	}

	/// <summary>The leader or a co-leader changes the clan's description, emblem, type, required trophies and region (a profane description is refused in the reply's data).</summary>
	[ServerAction("clans/management/edit_clan")]
	private Dictionary<string, object> clans_edit_clan(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		require_clan_role(request, clan, ROLE_CO_LEADER);
		string description = request.get_string("description", clan.Description);
		string type = request.get_string("type", clan.Type);
		try
		{
			check_profanity(request, "description", description);
			if (!CLAN_TYPES.Contains(type))
				throw request.error(ErrorCodes.INVALID_DATA, "No clan type " + type, new Dictionary<string, object> { { "field_name", "type" } });
		}
		catch (ServerError error)
		{
			return refusal(error);
		}
		clan.Description = description;
		clan.Type = type;
		clan.Icon = request.get_string("icon", clan.Icon);
		clan.RequiredTrophies = request.get_int("required_trophies", clan.RequiredTrophies);
		clan.Location = request.get_string("location", clan.Location);
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}

	/// <summary>The player leaves their clan: a leader leaving hands the lead on; the last one to leave ends the clan.</summary>
	[ServerAction("clans/membership/leave_clan")]
	private Dictionary<string, object> clans_leave_clan(ServerRequest request)
	{
		remove_clan_member(require_clan(request), request.Player, "left clan", null, request.Now);
		return new Dictionary<string, object>();
	}

	/// <summary>
	/// The leader or a co-leader sends every member a message to their inbox, once a cooldown; a profane subject or message is refused in
	/// the reply's data.
	/// </summary>
	[ServerAction("clans/management/leader_message")]
	private Dictionary<string, object> clans_leader_message(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		require_clan_role(request, clan, ROLE_CO_LEADER);
		if (request.Now < clan.MessageAvailable)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The clan's message is on cooldown");
		string subject = request.require_string("subject");
		string message = request.require_string("message");
		try
		{
			check_profanity(request, "subject", subject);
			check_profanity(request, "message", message);
		}
		catch (ServerError error)
		{
			return refusal(error);
		}
		foreach (PlayerState member in clan_members(clan))
			add_inbox_message(member, clan, "message", request.Player, subject, message, request.Now);
		clan.MessageAvailable = request.Now.AddSeconds(PlainData.get_int(Data.Clans, "leader_message_cooldown"));
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}

	[ServerAction("clans/battle/list_battles")]
	private Dictionary<string, object> clans_battle_list_battles(ServerRequest request)
	{
		return friendly_battles_reply(require_clan(request), request.Player, request.Now);
	}

	[ServerAction("clans/trade/get_card_requests")]
	private Dictionary<string, object> clans_get_card_requests(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		return card_requests_reply(request.Player, clan.CardRequests.Select(x => (object)card_request_view(x, request.Player)).ToList(), request.Now);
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
		return clan != null ? clan_data(clan, player) : null;
	}

	/// <summary>
	/// A clan as Clan and PlayerClanInfo read it: its settings and standing; for a member, their role and cooldowns; for another player,
	/// the state and cooldown of their last request to join it.
	/// </summary>
	private Dictionary<string, object> clan_data(ClanState clan, PlayerState viewer)
	{
		Dictionary<string, object> data = new Dictionary<string, object>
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
			{ "member_count", clan.Members.Count },
			{ "clan_score", clan_score(clan) },
			{ "weekly_donations", clan_members(clan).Sum(x => x.CardsDonatedThisWeek) }
		};
		if (clan.Members.TryGetValue(viewer.GCID, out string role))
		{
			data["gc_id"] = viewer.GCID;
			data["player_tag"] = viewer.PlayerTag;
			data["clan_role"] = role;
			data["kicked_player"] = viewer.KickAgain;
			data["message_available"] = clan.MessageAvailable;
		}
		else
		{
			Dictionary<string, object> join_request = last_join_request(clan, viewer);
			if (join_request != null)
			{
				data["request_status"] = join_request["status"];
				data["request_cooldown_end"] = join_request_cooldown_end(join_request);
			}
		}
		return data;
	}

	/// <summary>A member as ClanMember reads it.</summary>
	private Dictionary<string, object> clan_member_data(ClanState clan, PlayerState member, DateTime now)
	{
		return new Dictionary<string, object>
		{
			{ "clan_tag", clan.Tag },
			{ "clan_role", clan.Members[member.GCID] },
			{ "display_name", display_name(member) },
			{ "player_tag", member.PlayerTag },
			{ "trophies", member.Trophies },
			{ "player_level", member.Level },
			{ "cards_gifted_this_week", member.CardsDonatedThisWeek },
			{ "online", is_online(member, now) ? "1" : "0" },
			{ "created", member.Created }
		};
	}

	/// <summary>The clan's score: its members' trophies together.</summary>
	private int clan_score(ClanState clan)
	{
		return clan_members(clan).Sum(x => x.Trophies);
	}

	/// <summary>The clan's members that have game data.</summary>
	private IEnumerable<PlayerState> clan_members(ClanState clan)
	{
		return clan.Members.Keys.Where(State.Players.ContainsKey).Select(x => State.Players[x]);
	}

	private static string display_name(PlayerState player)
	{
		return string.IsNullOrEmpty(player.DisplayName) ? player.PlayerTag : player.DisplayName;
	}

	/// <summary>A clan mate is always online; a player, for a while after their last request.</summary>
	private static bool is_online(PlayerState player, DateTime now)
	{
		return player.IsMate || now - player.LastActivity <= ONLINE_WINDOW;
	}

	/// <summary>Why the player may not join (or ask to join) the clan, as an error code, or 0: in a clan, a closed clan, a full clan, too few trophies.</summary>
	private int join_refusal(ClanState clan, PlayerState player, bool invited)
	{
		if (player_clan(player) != null)
			return ErrorCodes.ALREADY_IN_CLAN;
		if (clan.Members.Count >= PlainData.get_int(Data.Clans, "max_member_count"))
			return ErrorCodes.CLAN_IS_FULL;
		if (!invited && (clan.Type == CLAN_TYPE_CLOSED || player.Trophies < clan.RequiredTrophies))
			return ErrorCodes.NOT_ALLOWED;
		return 0;
	}

	/// <summary>The player's clan; a player in none is refused (NOT_IN_CLAN).</summary>
	private ClanState require_clan(ServerRequest request)
	{
		ClanState clan = player_clan(request.Player);
		if (clan == null)
			throw request.error(ErrorCodes.NOT_IN_CLAN, "The player is in no clan");
		return clan;
	}

	/// <summary>The player's role in their clan, refused (NOT_ALLOWED) below that role.</summary>
	private void require_clan_role(ServerRequest request, ClanState clan, string minimum_role)
	{
		if (Array.IndexOf(CLAN_ROLES, clan.Members[request.Player.GCID]) < Array.IndexOf(CLAN_ROLES, minimum_role))
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player's clan role may not do that");
	}

	/// <summary>The clan the request's clan_tag names (INVALID_DATA where there is none).</summary>
	private ClanState find_clan(ServerRequest request)
	{
		make_clan_mates(request.Now);
		if (!State.Clans.TryGetValue(request.require_string("clan_tag").TrimStart('#'), out ClanState clan))
			throw request.error(ErrorCodes.INVALID_DATA, "No such clan");
		return clan;
	}

	private void add_clan_member(ClanState clan, PlayerState player, string role, DateTime now)
	{
		clan.Members[player.GCID] = role;
		player.ClanTag = clan.Tag;
		add_clan_message(clan, CHAT_PLAYER_ACTIVITY, "joined", player, null, string.Empty, now);
	}

	/// <summary>
	/// A member leaves (sub_type "left clan") or is kicked out by another ("kicked out"): their card requests and friendly battles go; a
	/// leader's lead goes to the member of the highest role (then trophies); a clan left empty ends.
	/// </summary>
	private void remove_clan_member(ClanState clan, PlayerState player, string sub_type, PlayerState actor, DateTime now)
	{
		bool was_leader = clan.Members[player.GCID] == ROLE_LEADER;
		add_clan_message(clan, CHAT_PLAYER_ACTIVITY, sub_type, actor ?? player, actor != null ? player : null, string.Empty, now);
		clan.Members.Remove(player.GCID);
		player.ClanTag = null;
		clan.CardRequests.RemoveAll(x => PlainData.get_string(x, "player_tag") == player.PlayerTag);
		foreach (string token in clan.FriendlyBattles.Where(x => PlainData.get_string(PlainData.get_dictionary(x.Value, "creator"), "player_tag") == player.PlayerTag).Select(x => x.Key).ToList())
			clan.FriendlyBattles.Remove(token);
		if (clan.Members.Count == 0)
		{
			State.Clans.Remove(clan.Tag);
			return;
		}
		if (was_leader)
		{
			PlayerState heir = clan_members(clan).OrderByDescending(x => Array.IndexOf(CLAN_ROLES, clan.Members[x.GCID])).ThenByDescending(x => x.Trophies).FirstOrDefault();
			if (heir != null)
				clan.Members[heir.GCID] = ROLE_LEADER;
		}
	}

	/// <summary>A new chat message of the clan, as the chat replies carry it: p1 is who acted (or wrote), p2 whom it was done to.</summary>
	private Dictionary<string, object> add_clan_message(ClanState clan, string main_type, string sub_type, PlayerState p1, PlayerState p2, string message, DateTime now)
	{
		Dictionary<string, object> entry = new Dictionary<string, object>
		{
			{ "id", clan.Messages.Count > 0 ? PlainData.get_int(clan.Messages[clan.Messages.Count - 1], "id") + 1 : 1 },
			{ "main_type", main_type },
			{ "sub_type", sub_type },
			{ "message", message },
			{ "time_stamp", to_unix(now) },
			{ "token", null },
			{ "status", null },
			{ "p1_player_tag", p1.PlayerTag },
			{ "p1_display_name", display_name(p1) },
			{ "p1_name", display_name(p1) },
			{ "p1_clan_role", clan.Members.TryGetValue(p1.GCID, out string role) ? role : null },
			{ "p1_clan_icon", clan.Icon },
			{ "p2_player_tag", p2?.PlayerTag },
			{ "p2_display_name", p2 != null ? display_name(p2) : null },
			{ "p2_name", p2 != null ? display_name(p2) : null },
			{ "p2_clan_icon", p2 != null ? clan.Icon : null }
		};
		clan.Messages.Add(entry);
		int kept = PlainData.get_int(Data.Clans, "messages_kept");
		if (clan.Messages.Count > kept)
			clan.Messages.RemoveRange(0, clan.Messages.Count - kept);
		return entry;
	}

	/// <summary>A message to the player's inbox, as the messaging replies carry it (sub_type "message", "invite", "rejected" or "removal").</summary>
	private Dictionary<string, object> add_inbox_message(PlayerState player, ClanState clan, string sub_type, PlayerState sender, string subject, string message, DateTime now)
	{
		Dictionary<string, object> entry = new Dictionary<string, object>
		{
			{ "id", player.Inbox.Count > 0 ? player.Inbox.Max(x => PlainData.get_int(x, "id")) + 1 : 1 },
			{ "main_type", "clan" },
			{ "sub_type", sub_type },
			{ "clan_name", clan.Name },
			{ "clan_icon", clan.Icon },
			{ "clan_tag", clan.Tag },
			{ "display_name", display_name(sender) },
			{ "player_tag", sender.PlayerTag },
			{ "subject", subject },
			{ "message", message },
			{ "time_stamp", to_unix(now) }
		};
		player.Inbox.Add(entry);
		return entry;
	}

	/// <summary>Text that the profanity filter would change is refused (PROFANE_TEXT, the filtered text as the message, the field named).</summary>
	private void check_profanity(ServerRequest request, string field_name, string text)
	{
		string filtered = text ?? string.Empty;
		foreach (object word in PlainData.get_list(Data.Clans, "profane_words") ?? new List<object>())
		{
			string profane = (string)word;
			for (int i = filtered.IndexOf(profane, StringComparison.OrdinalIgnoreCase); i >= 0; i = filtered.IndexOf(profane, i + 1, StringComparison.OrdinalIgnoreCase))
				filtered = filtered.Substring(0, i) + new string('*', profane.Length) + filtered.Substring(i + profane.Length);
		}
		if (filtered != (text ?? string.Empty))
			throw request.error(ErrorCodes.PROFANE_TEXT, filtered, new Dictionary<string, object> { { "field_name", field_name } });
	}

	/// <summary>
	/// A refusal in the reply's data ({ "error_code", "error_message", ... }), which RESTfulServerCallBase reads as an error that keeps
	/// its data: for the actions whose callers read the data of a refused reply (the field that the profanity filter changed, ...).
	/// </summary>
	private static Dictionary<string, object> refusal(ServerError error)
	{
		Dictionary<string, object> data = error.ReplyData != null ? new Dictionary<string, object>(error.ReplyData) : new Dictionary<string, object>();
		data["error_code"] = error.Code;
		data["error_message"] = error.Message;
		return data;
	}

	private string new_clan_tag()
	{
		while (true)
		{
			string tag = new_player_tag();
			if (!State.Clans.ContainsKey(tag))
				return tag;
		}
	}

	/// <summary>Makes the clans of Data/clans.json and the clan mates in them (and those in none), once.</summary>
	private void make_clan_mates(DateTime now)
	{
		if (State.ClanMatesMade)
			return;
		State.ClanMatesMade = true;
		foreach (object clan_entry in PlainData.get_list(Data.Clans, "clans") ?? new List<object>())
		{
			Dictionary<string, object> seed = (Dictionary<string, object>)clan_entry;
			ClanState clan = new ClanState
			{
				ClanID = State.Clans.Values.Select(x => x.ClanID).DefaultIfEmpty(0).Max() + 1,
				Tag = PlainData.get_string(seed, "tag"),
				Name = PlainData.get_string(seed, "name"),
				Description = PlainData.get_string(seed, "description", string.Empty),
				Icon = PlainData.get_string(seed, "icon"),
				Type = PlainData.get_string(seed, "type", CLAN_TYPE_OPEN),
				Location = PlainData.get_string(seed, "location", "INT"),
				RequiredTrophies = PlainData.get_int(seed, "required_trophies"),
				Created = now
			};
			State.Clans[clan.Tag] = clan;
			Dictionary<string, PlayerState> members = new Dictionary<string, PlayerState>();
			foreach (object member_entry in PlainData.get_list(seed, "members") ?? new List<object>())
			{
				PlayerState mate = make_clan_mate((Dictionary<string, object>)member_entry, now);
				members[mate.DisplayName] = mate;
				add_clan_member(clan, mate, PlainData.get_string((Dictionary<string, object>)member_entry, "role", ROLE_MEMBER), now);
			}
			foreach (object entry in PlainData.get_list(seed, "messages") ?? new List<object>())
				add_clan_message(clan, "player message", string.Empty, members[PlainData.get_string((Dictionary<string, object>)entry, "from")], null, PlainData.get_string((Dictionary<string, object>)entry, "message"), now);
			foreach (object entry in PlainData.get_list(seed, "card_requests") ?? new List<object>())
				add_card_request(clan, members[PlainData.get_string((Dictionary<string, object>)entry, "from")], PlainData.get_string((Dictionary<string, object>)entry, "card_id"), now);
			foreach (object entry in PlainData.get_list(seed, "friendly_battles") ?? new List<object>())
				add_friendly_battle(clan, members[PlainData.get_string((Dictionary<string, object>)entry, "from")], PlainData.get_string((Dictionary<string, object>)entry, "message"), -1, now);
		}
		foreach (object entry in PlainData.get_list(Data.Clans, "free_agents") ?? new List<object>())
			make_clan_mate((Dictionary<string, object>)entry, now);
	}

	/// <summary>A clan mate of the server's own: an account and its game, with a name, trophies and level, and copies of its cards to give.</summary>
	private PlayerState make_clan_mate(Dictionary<string, object> mate_data, DateTime now)
	{
		AccountRecord account = new AccountRecord { GCID = new_gc_id(), Username = "mate_" + new_id(), PasswordHash = new_id(), Created = now };
		State.Accounts[account.GCID] = account;
		PlayerState mate = create_player(account.GCID, now);
		mate.IsMate = true;
		mate.DisplayName = PlainData.get_string(mate_data, "name");
		mate.Level = PlainData.get_int(mate_data, "level", 1);
		mate.Trophies = mate.HighestTrophies = PlainData.get_int(mate_data, "trophies");
		update_arena(mate);
		foreach (CardState card in mate.Cards.Values)
			card.Amount = PlainData.get_int(Data.Clans, "mate_card_copies");
		State.Players[mate.GCID] = mate;
		return mate;
	}
	#endregion
}
