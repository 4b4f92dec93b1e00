// Stand-in for the game server's clan membership actions: asking to join an invite-only clan (clans/membership/request_join), whose
// request waits in the clan's chat for its leader or a co-leader; inviting a player (clans/membership/invite_player) to their inbox,
// which a clan mate of the server's accepts at once; accepting or rejecting a join request in the chat or an invite in the inbox
// (clans/membership/accept_invite, reject_invite); and the leader's promote, demote and kick (clans/membership/promote_player,
// demote_player, kick_player), by the rules of the client's PlayerProfile (can_promote, can_demote, can_kick, can_invite).
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	/// <summary>The states of a join request or an invite (Clan.CLAN_JOIN_STATUSES, InboxMessageInvite.INVITE_STATUSES).</summary>
	private const string JOIN_PENDING = "P";
	private const string JOIN_ACCEPTED = "A";
	private const string JOIN_REJECTED = "R";
	#endregion

	#region Actions
	/// <summary>
	/// The player asks to join an invite-only clan, with a message; refused in the reply's data while their last request's cooldown runs
	/// (JOIN_REQUEST_COOLDOWN, with its state and end), and for a profane message (PROFANE_TEXT, the filtered text as the message).
	/// </summary>
	[ServerAction("clans/membership/request_join")]
	private Dictionary<string, object> clans_request_join(ServerRequest request)
	{
		PlayerState player = request.Player;
		ClanState clan = find_clan(request);
		string message = request.get_string("message", string.Empty);
		try
		{
			int refusal_code = join_refusal(clan, player, false);
			if (refusal_code == 0 && clan.Type != CLAN_TYPE_INVITE)
				refusal_code = ErrorCodes.NOT_ALLOWED;
			if (refusal_code != 0)
				throw request.error(refusal_code, "The player may not ask to join clan " + clan.Tag);
			Dictionary<string, object> last_request = last_join_request(clan, player);
			if (last_request != null && request.Now < join_request_cooldown_end(last_request))
			{
				throw request.error(ErrorCodes.JOIN_REQUEST_COOLDOWN, "The player asked to join lately", new Dictionary<string, object>
				{
					{ "request_status", last_request["status"] },
					{ "request_cooldown_end", join_request_cooldown_end(last_request) }
				});
			}
			check_profanity(request, "message", message);
		}
		catch (ServerError error)
		{
			return refusal(error);
		}
		add_join_request(clan, player, message, request.Now);
		return new Dictionary<string, object> { { "clan", clan_data(clan, player) } };
	}

	/// <summary>The leader or a co-leader invites a player in no clan to their inbox; a clan mate of the server's accepts at once.</summary>
	[ServerAction("clans/membership/invite_player")]
	private Dictionary<string, object> clans_invite_player(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		require_clan_role(request, clan, ROLE_CO_LEADER);
		PlayerState target = find_player_by_tag(request.require_string("player_tag"));
		if (target == null)
			throw request.error(ErrorCodes.USER_NOT_EXISTS, "No such player");
		int refusal_code = join_refusal(clan, target, true);
		if (refusal_code != 0)
			throw request.error(refusal_code, "The player may not be invited");
		if (target.Inbox.Any(x => PlainData.get_string(x, "sub_type") == "invite" && PlainData.get_string(x, "clan_tag") == clan.Tag && PlainData.get_string(x, "invite_status") == JOIN_PENDING))
			throw request.error(ErrorCodes.JOIN_INVITE_PENDING, "The player is invited already");

		Dictionary<string, object> invite = add_inbox_message(target, clan, "invite", request.Player, string.Empty, string.Empty, request.Now);
		invite["invite_token"] = new_id();
		invite["invite_status"] = JOIN_PENDING;
		if (target.IsMate)
		{
			invite["invite_status"] = JOIN_ACCEPTED;
			add_clan_member(clan, target, ROLE_MEMBER, request.Now);
		}
		return new Dictionary<string, object>();
	}

	/// <summary>
	/// By its token: the leader or a co-leader lets in the player whose join request waits in the clan's chat, or the player takes up an
	/// invite in their inbox and joins that clan.
	/// </summary>
	[ServerAction("clans/membership/accept_invite")]
	private Dictionary<string, object> clans_membership_accept_invite(ServerRequest request)
	{
		PlayerState player = request.Player;
		string token = request.require_string("token");
		ClanState clan = player_clan(player);
		Dictionary<string, object> join_request = pending_join_request(clan, token);
		if (join_request != null)
		{
			require_clan_role(request, clan, ROLE_CO_LEADER);
			PlayerState requester = find_player_by_tag(PlainData.get_string(join_request, "p1_player_tag"));
			int refusal_code = join_refusal(clan, requester, true);
			if (refusal_code != 0)
				throw request.error(refusal_code, "The player may not join");
			set_join_request_state(join_request, JOIN_ACCEPTED, "accepted", player);
			add_clan_member(clan, requester, ROLE_MEMBER, request.Now);
			return new Dictionary<string, object> { { "clan", clan_data(clan, player) } };
		}

		Dictionary<string, object> invite = pending_invite(request, token);
		clan = find_invite_clan(request, invite);
		int invite_refusal = join_refusal(clan, player, true);
		if (invite_refusal != 0)
			throw request.error(invite_refusal, "The player may not join");
		invite["invite_status"] = JOIN_ACCEPTED;
		add_clan_member(clan, player, ROLE_MEMBER, request.Now);
		return new Dictionary<string, object> { { "clan", clan_data(clan, player) } };
	}

	/// <summary>By its token: the leader or a co-leader turns down a join request (the player hears of it in their inbox), or the player an invite.</summary>
	[ServerAction("clans/membership/reject_invite")]
	private Dictionary<string, object> clans_membership_reject_invite(ServerRequest request)
	{
		PlayerState player = request.Player;
		string token = request.require_string("token");
		ClanState clan = player_clan(player);
		Dictionary<string, object> join_request = pending_join_request(clan, token);
		if (join_request != null)
		{
			require_clan_role(request, clan, ROLE_CO_LEADER);
			set_join_request_state(join_request, JOIN_REJECTED, "rejected", player);
			PlayerState requester = find_player_by_tag(PlainData.get_string(join_request, "p1_player_tag"));
			if (requester != null)
				add_inbox_message(requester, clan, "rejected", player, string.Empty, string.Empty, request.Now);
			return new Dictionary<string, object>();
		}
		pending_invite(request, token)["invite_status"] = JOIN_REJECTED;
		return new Dictionary<string, object>();
	}

	/// <summary>The leader promotes a member of a lower role; promoting a co-leader hands them the lead, and the leader becomes a co-leader.</summary>
	[ServerAction("clans/membership/promote_player")]
	private Dictionary<string, object> clans_promote_player(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		require_clan_role(request, clan, ROLE_LEADER);
		PlayerState target = require_clan_member(request, clan);
		int rank = Array.IndexOf(CLAN_ROLES, clan.Members[target.GCID]);
		if (rank >= Array.IndexOf(CLAN_ROLES, ROLE_LEADER))
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player's role is the highest");
		clan.Members[target.GCID] = CLAN_ROLES[rank + 1];
		if (clan.Members[target.GCID] == ROLE_LEADER)
			clan.Members[request.Player.GCID] = ROLE_CO_LEADER;
		add_role_message(clan, "promoted", request.Player, target, request.Now);
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}

	/// <summary>
	/// The leader demotes an elder or a co-leader; the leader may demote themself where another member can lead (the member of the
	/// highest role, then trophies, takes the lead).
	/// </summary>
	[ServerAction("clans/membership/demote_player")]
	private Dictionary<string, object> clans_demote_player(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		require_clan_role(request, clan, ROLE_LEADER);
		PlayerState target = require_clan_member(request, clan);
		int rank = Array.IndexOf(CLAN_ROLES, clan.Members[target.GCID]);
		if (rank <= Array.IndexOf(CLAN_ROLES, ROLE_MEMBER) || (target == request.Player && clan_members(clan).Count() < 2))
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player may not be demoted");
		clan.Members[target.GCID] = CLAN_ROLES[rank - 1];
		if (target == request.Player)
		{
			PlayerState heir = clan_members(clan).Where(x => x != target).OrderByDescending(x => Array.IndexOf(CLAN_ROLES, clan.Members[x.GCID])).ThenByDescending(x => x.Trophies).First();
			clan.Members[heir.GCID] = ROLE_LEADER;
		}
		add_role_message(clan, "demoted", request.Player, target, request.Now);
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}

	/// <summary>The leader kicks a member (of the Member role) out of the clan, once a cooldown; the player kicked hears of it in their inbox.</summary>
	[ServerAction("clans/membership/kick_player")]
	private Dictionary<string, object> clans_kick_player(ServerRequest request)
	{
		PlayerState player = request.Player;
		ClanState clan = require_clan(request);
		require_clan_role(request, clan, ROLE_LEADER);
		PlayerState target = require_clan_member(request, clan);
		if (clan.Members[target.GCID] != ROLE_MEMBER)
			throw request.error(ErrorCodes.NOT_ALLOWED, "Only members of the Member role may be kicked");
		if (request.Now < player.KickAgain)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player kicked a member lately");
		remove_clan_member(clan, target, "kicked out", player, request.Now);
		add_inbox_message(target, clan, "removal", player, string.Empty, string.Empty, request.Now);
		player.KickAgain = request.Now.AddSeconds(PlainData.get_int(Data.Clans, "kick_cooldown"));
		return new Dictionary<string, object> { { "clan", clan_data(clan, player) } };
	}
	#endregion

	#region Helpers
	/// <summary>A join request in the clan's chat, pending, its token to accept or reject it by.</summary>
	private void add_join_request(ClanState clan, PlayerState player, string message, DateTime now)
	{
		Dictionary<string, object> entry = add_clan_message(clan, CHAT_JOIN_REQUEST, "pending", player, null, message, now);
		entry["token"] = new_id();
		entry["status"] = JOIN_PENDING;
	}

	/// <summary>The player's last request to join the clan, or null.</summary>
	private static Dictionary<string, object> last_join_request(ClanState clan, PlayerState player)
	{
		return clan.Messages.LastOrDefault(x => PlainData.get_string(x, "main_type") == CHAT_JOIN_REQUEST && PlainData.get_string(x, "p1_player_tag") == player.PlayerTag);
	}

	/// <summary>Until when no other request to join may follow one (an accepted one sets none).</summary>
	private DateTime join_request_cooldown_end(Dictionary<string, object> join_request)
	{
		if (PlainData.get_string(join_request, "status") == JOIN_ACCEPTED)
			return DateTime.MinValue;
		return EPOCH.AddSeconds(PlainData.get_double(join_request, "time_stamp") + PlainData.get_int(Data.Clans, "join_request_cooldown"));
	}

	/// <summary>A join request answered: the chat shows it accepted or rejected, by whom.</summary>
	private static void set_join_request_state(Dictionary<string, object> join_request, string status, string sub_type, PlayerState answerer)
	{
		join_request["status"] = status;
		join_request["sub_type"] = sub_type;
		join_request["p2_player_tag"] = answerer.PlayerTag;
		join_request["p2_display_name"] = join_request["p2_name"] = display_name(answerer);
	}

	/// <summary>A promotion or demotion in the chat: its message names the new role (after "|", the key of its display name).</summary>
	private void add_role_message(ClanState clan, string sub_type, PlayerState actor, PlayerState target, DateTime now)
	{
		string role = clan.Members[target.GCID];
		add_clan_message(clan, CHAT_PLAYER_ACTIVITY, sub_type, actor, target, role + "|DISPLAY_NAME_CLAN_ROLE_" + role.Replace("-", string.Empty).ToUpperInvariant(), now);
	}

	/// <summary>The member of the clan that the request's player_tag names (INVALID_DATA for one not in it).</summary>
	private PlayerState require_clan_member(ServerRequest request, ClanState clan)
	{
		PlayerState target = find_player_by_tag(request.require_string("player_tag"));
		if (target == null || !clan.Members.ContainsKey(target.GCID))
			throw request.error(ErrorCodes.INVALID_DATA, "The player is not in the clan");
		return target;
	}

	/// <summary>The join request of that token that waits in the clan's chat, or null (no clan, or no such request).</summary>
	private static Dictionary<string, object> pending_join_request(ClanState clan, string token)
	{
		return clan?.Messages.FirstOrDefault(x => PlainData.get_string(x, "token") == token && PlainData.get_string(x, "status") == JOIN_PENDING);
	}

	/// <summary>The player's pending invite of that token (INVALID_DATA where there is none).</summary>
	private static Dictionary<string, object> pending_invite(ServerRequest request, string token)
	{
		Dictionary<string, object> invite = request.Player.Inbox.FirstOrDefault(x => PlainData.get_string(x, "invite_token") == token && PlainData.get_string(x, "invite_status") == JOIN_PENDING);
		if (invite == null)
			throw request.error(ErrorCodes.INVALID_DATA, "No such invite");
		return invite;
	}

	private ClanState find_invite_clan(ServerRequest request, Dictionary<string, object> invite)
	{
		if (!State.Clans.TryGetValue(PlainData.get_string(invite, "clan_tag") ?? string.Empty, out ClanState clan))
			throw request.error(ErrorCodes.INVALID_DATA, "The clan is no more");
		return clan;
	}
	#endregion
}
