using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A clan as the server describes it: its settings (name, tag, emblem, type, region, description, required trophies),
/// its standing (members, score, weekly donations), the cooldowns of the local player's dealings with it (join request,
/// leader message, kick), and, once get_profile_data has loaded it, its member list.
/// The cooldowns are kept as the dates they end (server time); a date the server leaves empty is no cooldown.
/// </summary>
public class Clan : ISortable
{
	#region Constants
	private const string KEY_BATTLE_TOKEN = "battle_token";
	private const string KEY_CLAN = "clan";
	private const string KEY_CLAN_ICON = "clan_icon";
	private const string KEY_CLAN_MEMBERS = "clan_members";
	private const string KEY_CLAN_ROLE = "clan_role";
	private const string KEY_CLAN_SCORE = "clan_score";
	private const string KEY_CLAN_TAG = "clan_tag";
	private const string KEY_DESCRIPTION = "description";
	private const string KEY_KICKED_PLAYER = "kicked_player";
	private const string KEY_LOCATION = "location";
	private const string KEY_MEMBER_COUNT = "member_count";
	private const string KEY_MESSAGE_AVAILABLE = "message_available";
	private const string KEY_NAME = "name";
	private const string KEY_REQUEST_COOLDOWN_END = "request_cooldown_end";
	private const string KEY_REQUEST_STATUS = "request_status";
	private const string KEY_REQUIRED_TROPHIES = "required_trophies";
	private const string KEY_TYPE = "type";
	private const string KEY_WEEKLY_DONATIONS = "weekly_donations";

	/// <summary>The server's names of the states of a request to join a clan.</summary>
	public static readonly Dictionary<string, ClanJoinStatus> CLAN_JOIN_STATUSES = new Dictionary<string, ClanJoinStatus>()
	{
		{ "P", ClanJoinStatus.Pending },
		{ "A", ClanJoinStatus.Accepted },
		{ "R", ClanJoinStatus.Rejected },
		{ "C", ClanJoinStatus.Cancelled },
	};
	#endregion

	#region Events
	/// <summary>The clan whose profile (member list) could not be loaded.</summary>
	public static event Action<Clan> on_profile_data_load_failed_event;

	/// <summary>This clan's profile (member list) has been loaded.</summary>
	public event Action on_profile_data_loaded_event;
	#endregion

	#region Fields
	private readonly string m_battle_token;
	private DateTime m_cooldown_end_leader_message;
	private DateTime m_cooldown_end_request;
	private ClanJoinStatus m_request_status;
	private List<ClanMember> m_clan_members;
	private string m_clan_type_id = string.Empty;
	private ClanType m_clan_type;
	private string m_location_id = string.Empty;
	private ClanRegion m_clan_region;
	private int m_member_count;
	private int m_score = -1;
	private int m_weekly_donations = -1;
	private bool m_is_loading_profile;
	#endregion

	#region Constructors
	public Clan(IDictionary data, IList members_data = null, string battle_token = null)
	{
		m_battle_token = battle_token;
		ClanEmblem = ClanManager.CLAN_EMBLEM_INVALID;
		ClanDescription = string.Empty;
		ClanName = string.Empty;
		ClanTag = string.Empty;
		apply_data(data);
		if (members_data != null)
		{
			apply_members(members_data);
		}
	}
	#endregion

	#region Properties
	public string ClanDescription { get; private set; }
	public ClanEmblem ClanEmblem { get; private set; }
	public string ClanName { get; private set; }
	public int ClanRequiredTrophies { get; private set; }
	public string ClanTag { get; private set; }
	public DateTime CooldownEndKickPlayer { get; private set; }

	/// <summary>The members, in the server's order; empty until get_profile_data has loaded them.</summary>
	public List<ClanMember> ClanMembers
	{
		get { return m_clan_members ?? new List<ClanMember>(); }
	}

	public int ClanMemberCount
	{
		get { return m_clan_members != null ? m_clan_members.Count : m_member_count; }
	}

	/// <summary>The clan's score: the server's, else the members' trophies together.</summary>
	public int ClanTrophyCount
	{
		get
		{
			if (m_score >= 0 || m_clan_members == null)
			{
				return Mathf.Max(0, m_score);
			}
			int total = 0;
			for (int i = 0; i < m_clan_members.Count; ++i)
			{
				total += m_clan_members[i].PlayerTrophyCount;
			}
			return total;
		}
	}

	/// <summary>The cards the members gave this week: the server's count, else the members' counts together.</summary>
	public int ClanWeeklyDonations
	{
		get
		{
			if (m_weekly_donations >= 0 || m_clan_members == null)
			{
				return Mathf.Max(0, m_weekly_donations);
			}
			int total = 0;
			for (int i = 0; i < m_clan_members.Count; ++i)
			{
				total += m_clan_members[i].WeeklyDonationCount;
			}
			return total;
		}
	}

	/// <summary>The clan's type among ClanManager's types (a type of its own where ClanManager does not know the ID).</summary>
	public ClanType ClanType
	{
		get
		{
			if (m_clan_type == null || m_clan_type.ID != m_clan_type_id)
			{
				m_clan_type = find_clan_type(m_clan_type_id);
			}
			return m_clan_type;
		}
	}

	/// <summary>The clan's region among ClanManager's regions once they are loaded (a region of its own until then).</summary>
	public ClanRegion ClanRegion
	{
		get
		{
			ClanRegion[] regions = MonoBehaviourSingleton<ClanManager>.Instance.ClanRegions;
			if (regions != null && (m_clan_region == null || Array.IndexOf(regions, m_clan_region) < 0))
			{
				ClanRegion region = Array.Find(regions, x => x.ID == m_location_id);
				if (region != null)
				{
					m_clan_region = region;
				}
			}
			if (m_clan_region == null || m_clan_region.ID != m_location_id)
			{
				m_clan_region = new ClanRegion(m_location_id, 0);
				m_clan_region.localize_strings();
			}
			return m_clan_region;
		}
	}

	public string DisplayClanTag
	{
		get { return ClanManager.CLAN_TAG_PREFIX + ClanTag; }
	}

	public float CooldownKickPlayer
	{
		get { return seconds_until(CooldownEndKickPlayer); }
	}

	public float CooldownLeaderMessage
	{
		get { return seconds_until(m_cooldown_end_leader_message); }
	}

	public float CooldownRequest
	{
		get { return seconds_until(m_cooldown_end_request); }
	}

	/// <summary>A request to join is waiting for an answer, and no other may be sent until its cooldown ends.</summary>
	public bool HasActiveRequestCooldown
	{
		get { return m_request_status != ClanJoinStatus.Rejected && CooldownRequest > 0f; }
	}

	/// <summary>The last request to join was rejected, and no other may be sent until its cooldown ends.</summary>
	public bool HasActiveRejectionCooldown
	{
		get { return m_request_status == ClanJoinStatus.Rejected && CooldownRequest > 0f; }
	}

	public bool IsLeaderMessageOnCooldown
	{
		get { return CooldownLeaderMessage > 0f; }
	}

	public bool IsValid
	{
		get { return !string.IsNullOrEmpty(ClanTag); }
	}

	public string DisplayName
	{
		get { return ClanName; }
	}

	public string ObjectName
	{
		get { return ClanTag; }
	}

	public int SortWeight
	{
		get { return ClanTrophyCount; }
	}

	/// <summary>The local player's role in this clan (Invalid when the player is not a member).</summary>
	private ClanRoleType LocalPlayerRole
	{
		get
		{
			if (!is_local_player_in_clan())
			{
				return ClanRoleType.Invalid;
			}
			string role_name = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClanRole;
			ClanRoleType role;
			return role_name != null && ClanMember.ROLE_TYPES.TryGetValue(role_name, out role) ? role : ClanRoleType.Invalid;
		}
	}
	#endregion

	#region Methods
	/// <summary>Takes the values that the data holds; the others keep theirs.</summary>
	public void apply_data(IDictionary data)
	{
		if (data == null)
		{
			return;
		}

		string string_value;
		if (DictHelper.try_get_object(data, KEY_CLAN_TAG, out string_value))
		{
			ClanTag = string_value;
		}
		if (DictHelper.try_get_object(data, KEY_NAME, out string_value))
		{
			ClanName = string_value;
		}
		if (data.Contains(KEY_DESCRIPTION))
		{
			ClanDescription = data[KEY_DESCRIPTION] as string ?? string.Empty;
		}
		if (DictHelper.try_get_object(data, KEY_CLAN_ICON, out string_value))
		{
			ClanEmblem = MonoBehaviourSingleton<ClanManager>.Instance.emblem_from_id(string_value);
		}
		if (DictHelper.try_get_object(data, KEY_TYPE, out string_value))
		{
			m_clan_type_id = string_value;
		}
		if (DictHelper.try_get_object(data, KEY_LOCATION, out string_value))
		{
			m_location_id = string_value;
		}

		int number;
		if (DictHelper.try_get_int(data, KEY_REQUIRED_TROPHIES, out number))
		{
			ClanRequiredTrophies = number;
		}
		if (DictHelper.try_get_int(data, KEY_MEMBER_COUNT, out number))
		{
			m_member_count = number;
		}
		if (DictHelper.try_get_int(data, KEY_CLAN_SCORE, out number))
		{
			m_score = number;
		}
		if (DictHelper.try_get_int(data, KEY_WEEKLY_DONATIONS, out number))
		{
			m_weekly_donations = number;
		}

		DateTime date;
		if (data.Contains(KEY_KICKED_PLAYER))
		{
			CooldownEndKickPlayer = DictHelper.try_get_date_time(data, KEY_KICKED_PLAYER, out date) ? date : DateTime.MinValue;
		}
		if (data.Contains(KEY_MESSAGE_AVAILABLE))
		{
			m_cooldown_end_leader_message = DictHelper.try_get_date_time(data, KEY_MESSAGE_AVAILABLE, out date) ? date : DateTime.MinValue;
		}
		if (data.Contains(KEY_REQUEST_COOLDOWN_END))
		{
			m_cooldown_end_request = DictHelper.try_get_date_time(data, KEY_REQUEST_COOLDOWN_END, out date) ? date : DateTime.MinValue;
		}
		if (data.Contains(KEY_REQUEST_STATUS))
		{
			ClanJoinStatus status;
			m_request_status = DictHelper.try_get_enum(data, KEY_REQUEST_STATUS, CLAN_JOIN_STATUSES, out status) ? status : ClanJoinStatus.None;
		}
	}

	/// <summary>The local player may join (or ask to join): not in a clan, clans unlocked, the clan not closed nor full, enough trophies.</summary>
	public bool can_join()
	{
		ClanManager clan_manager = MonoBehaviourSingleton<ClanManager>.Instance;
		if (!IsValid || clan_manager.HasClan || clan_manager.IsLocked || ClanType.ID == ClanManager.CLAN_TYPE_CLOSED)
		{
			return false;
		}

		if (clan_manager.ClanMembersMax > 0 && ClanMemberCount >= clan_manager.ClanMembersMax)
		{
			return false;
		}

		return MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.Trophy) >= ClanRequiredTrophies;
	}

	public bool can_leave()
	{
		return is_local_player_in_clan();
	}

	/// <summary>The leader and co-leaders edit the clan's settings.</summary>
	public bool can_change_settings()
	{
		return LocalPlayerRole >= ClanRoleType.CoLeader;
	}

	/// <summary>The leader and co-leaders send messages to the members' inboxes.</summary>
	public bool can_send_message()
	{
		return LocalPlayerRole >= ClanRoleType.CoLeader;
	}

	public bool is_local_player_in_clan()
	{
		Clan current_clan = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan;
		return IsValid && current_clan != null && current_clan.ClanTag == ClanTag;
	}

	/// <summary>Loads the clan's profile (its data and member list): on_profile_data_loaded_event or on_profile_data_load_failed_event follows.</summary>
	public void get_profile_data()
	{
		if (m_is_loading_profile)
		{
			return;
		}

		m_is_loading_profile = true;
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_CLAN_TAG] = ClanTag;
		if (!string.IsNullOrEmpty(m_battle_token))
		{
			request[KEY_BATTLE_TOKEN] = m_battle_token;
		}
		RESTfulServerCallManager.send(RESTfulActionType.ClansGetClanProfile, request, on_get_clan_profile_result);
	}
	#endregion

	#region Private
	private void apply_members(IList members_data)
	{
		List<ClanMember> members = new List<ClanMember>(members_data.Count);
		for (int i = 0; i < members_data.Count; ++i)
		{
			IDictionary member_data = members_data[i] as IDictionary;
			if (member_data == null)
			{
				continue;
			}
			ClanMember member = new ClanMember(member_data, ClanEmblem.ID);
			if (!string.IsNullOrEmpty(member.PlayerTag))
			{
				members.Add(member);
			}
		}
		m_clan_members = members;
		m_member_count = members.Count;
	}

	private void on_get_clan_profile_result(object obj)
	{
		m_is_loading_profile = false;
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(server_call, KEY_CLAN, KEY_CLAN_MEMBERS))
		{
			if (on_profile_data_load_failed_event != null)
			{
				on_profile_data_load_failed_event(this);
			}
			return;
		}

		apply_data(server_call.ResponseData[KEY_CLAN] as IDictionary);
		apply_members(server_call.ResponseData[KEY_CLAN_MEMBERS] as IList ?? new List<object>());

		if (on_profile_data_loaded_event != null)
		{
			on_profile_data_loaded_event();
		}
	}

	private static ClanType find_clan_type(string id)
	{
		ClanType[] types = MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes;
		ClanType type = types != null ? Array.Find(types, x => x != null && x.ID == id) : null;
		return type ?? new ClanType(id);
	}

	private static float seconds_until(DateTime end)
	{
		return Mathf.Max(0f, (float)(end - Main.Date).TotalSeconds);
	}
	#endregion
}
