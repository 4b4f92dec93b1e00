/*
 * Keeps the local player's clan state in step with the server and wraps every clan request
 * (create, edit, join, request to join, invite, promote, demote, kick, leave, search,
 * recommendations, leader messages, region lists) in a REST call whose callback updates cached
 * data and raises a static event for listeners. setup must run before use: it builds the trophy
 * choice arrays and subscribes to global error and invite listeners, which shutdown removes.
 * IsSetup turns true only when the first player-clan fetch succeeds. Every applied clan update
 * restarts a coroutine that waits for the heartbeat and a ready game state, then fetches the
 * player's clan again, forming a repeating poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClanManager : MonoBehaviourSingleton<ClanManager>, IServerDataManager
{
	/// <summary>
	/// Instance event raised by the player-clan fetch: true on the first successful load, false
	/// when the fetch fails before setup has completed.
	/// </summary>
	public event Action<IServerDataManager, bool> on_loaded_event;
	public static event Action on_clan_create_initiated_event = null;
	public static event Action<RESTfulServerCallBase.ErrorCode, string, string> on_clan_create_failed_event = null;
	/// <summary>
	/// Raised for both outcomes of a create request; the Clan argument is CurrentClan after the
	/// response, which can be null on failure.
	/// </summary>
	public static event Action<bool, Clan> on_clan_created_event = null;
	public static event Action<bool> on_clan_demote_response_event = null;
	public static event Action<RESTfulServerCallBase.ErrorCode, string, string> on_clan_edit_response_event = null;
	public static event Action<RESTfulServerCallBase.ErrorCode> on_clan_invite_response_event = null;
	public static event Action on_clan_join_failed_event = null;
	public static event Action<Clan> on_clan_joined_event = null;
	/// <summary>
	/// The DateTime is the kick cooldown end read from the current clan after a successful kick,
	/// and null when the kick failed.
	/// </summary>
	public static event Action<bool, DateTime?> on_clan_kick_response_event = null;
	/// <summary>
	/// Raised with the clan the player had when their clan data is cleared or turns invalid while
	/// no leave request is pending.
	/// </summary>
	public static event Action<Clan> on_clan_kicked_event = null;
	public static event Action<RESTfulServerCallBase.ErrorCode, string, string> on_clan_leader_message_sent_event = null;
	public static event Action on_clan_leaving_event = null;
	public static event Action<bool> on_clan_left_event = null;
	public static event Action<bool> on_clan_promote_response_event = null;
	public static event Action on_clan_regions_loaded_event = null;
	public static event Action<OnClanRequestJoinResponseEventData> on_clan_request_join_response_event = null;
	public static event Action<Clan[]> on_clans_recommended_finished_event = null;
	public static event Action<Clan[]> on_clans_search_finished_event = null;

	// JSON Keys
	public const string KEY_BATTLE_TOKEN = "battle_token";
	public const string KEY_CLAN = "clan";
	public const string KEY_CLAN_MEMBERS = "clan_members";
	public const string KEY_CLAN_ROLE = "clan_role";
	public const string KEY_CLAN_TAG = "clan_tag";
	public const string KEY_CLANS = "clans";
	public const string KEY_CLANS_CAN_JOIN = "clans_can_join";
	public const string KEY_COUNTRIES = "countries";
	public const string KEY_DESCRIPTION = "description";
	public const string KEY_FIELD_NAME = "field_name";
	public const string KEY_ICON = "icon";
	public const string KEY_MAX_MEMBER_COUNT = "max_member_count";
	public const string KEY_MEMBERS_MINIMUM = "members_minimum";
	public const string KEY_MEMBERS_MAXIMUM = "members_maximum";
	public const string KEY_MESSAGE = "message";
	public const string KEY_NAME = "name";
	public const string KEY_PLAYER_LEVEL_MAX = "player_level_max";
	public const string KEY_PLAYER_TROPHY_MAX = "player_trophy_max";
	public const string KEY_PLAYER_TAG = "player_tag";
	public const string KEY_PROFILE = "profile";
	public const string KEY_LOCATION = "location";
	public const string KEY_REQUEST_COOLDOWN_END = "request_cooldown_end";
	public const string KEY_REQUEST_STATUS = "request_status";
	public const string KEY_REQUIRED_TROPHIES = "required_trophies";
	public const string KEY_SUBJECT = "subject";
	public const string KEY_TAG = "tag";
	public const string KEY_TEXT_FIELD = "text_field";
	public const string KEY_TROPHY_MINIMUM = "trophy_minimum";
	public const string KEY_TYPE = "type";

	public const string CLAN_TAG_PREFIX = "#";
	/// <summary>
	/// Region with numeric ID 0; loaded regions are numbered from 1, and search_clan omits the
	/// location filter when given a region with this ID.
	/// </summary>
	public static readonly ClanRegion CLAN_REGION_ANY = new ClanRegion("ANY", 0, "LABEL_ANY");
	public static readonly ClanEmblem CLAN_EMBLEM_NO_CLAN_LOCAL = new ClanEmblem("IconClanSymbol000");
	public static readonly ClanEmblem CLAN_EMBLEM_NO_CLAN_ENEMY = new ClanEmblem("IconClanSymbol001");
	public static readonly ClanEmblem CLAN_EMBLEM_INVALID = new ClanEmblem("IconClanSymbol001");

	/// <summary>
	/// String forms of the emblem IDs held by the static emblems above.
	/// </summary>
	public const string EMBLEM_ID_NO_CLAN_LOCAL = "IconClanSymbol000";
	public const string EMBLEM_ID_NO_CLAN_ENEMY = "IconClanSymbol001";
	public const string EMBLEM_ID_INVALID = "IconClanSymbol001";
	public const string CLAN_TYPE_OPEN = "Open";
	public const string CLAN_TYPE_INVITE = "Invite";
	public const string CLAN_TYPE_CLOSED = "Closed";

	/// <summary>
	/// Set from the player-clan response on each successful fetch; reset to 0 by shutdown.
	/// </summary>
	public int ClanMembersMax { get; private set; }
	public ClanRegion[] ClanRegions { get; private set; }
	/// <summary>
	/// Same regions as ClanRegions with CLAN_REGION_ANY at index 0, so index i here is index i-1
	/// there.
	/// </summary>
	public ClanRegion[] ClanRegionsWithAny { get; private set; }
	public bool IsClanRegionDataLoaded { get; private set; }
	public Clan[] ClansRecommended { get; private set; }
	public Clan[] ClansSearched { get; private set; }
	[SerializeField] private ClanEmblem[] m_clan_emblems = null;
	[SerializeField] private ClanType[] m_clan_types = null;
	[SerializeField] private int m_clan_trophies_required_min = 0;
	/// <summary>
	/// Step between the required-trophy choices that setup generates from the min and max fields.
	/// </summary>
	[SerializeField] int m_clan_trophies_required_increments = 200; // Human defined constant
	[SerializeField] int m_clan_trophies_required_max = 4000; // Human defined constant, not a value from JSON
	[SerializeField] int m_clan_trophies_total_min = 0;
	[SerializeField] int m_clan_trophies_total_increments = 500; // Human defined constant
	[SerializeField] int m_clan_trophies_total_max = 50000; // Human defined constant, not a value from JSON
	/// <summary>
	/// Seconds the poll coroutine waits before refetching; read once in Awake, so changes after
	/// Awake do not affect the wait.
	/// </summary>
	[SerializeField] float m_poll_heartbeat = 30f;
	private int[] m_clan_trophies_required = null;
	private int[] m_clan_trophies_total = null;
	private bool m_is_creating_clan;
	private bool m_is_leaving_clan;
	/// <summary>
	/// One event-data instance reused for every join-request response instead of allocating a new
	/// one per call.
	/// </summary>
	private OnClanRequestJoinResponseEventData m_on_clan_request_join_response_event_data = new OnClanRequestJoinResponseEventData();

	public Clan CurrentClan { get; private set; }
	public string CurrentClanRole { get; private set; }
	public bool IsSetup { get; private set; }

	/// <summary>
	/// Unit test runs skip the wait for the player profile manager.
	/// </summary>
	public bool IsReadyToLoad { get { return Main.IsRunningUnitTests || Main.PlayerProfileManager.IsSetup; } }
	/// <summary>
	/// A player who already has a clan is never locked, whatever their level.
	/// </summary>
	public bool IsLocked { get { return CurrentClan == null && MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel < ABVariables.CLANS_UNLOCK_LEVEL.Value; } }
	public bool HasClan { get { return CurrentClan != null; } }
	public ClanEmblem[] ClanEmblems { get { return m_clan_emblems; } }
	public ClanType[] ClanTypes { get { return m_clan_types; } }
	public int[] ClanTrophiesTotal { get { return m_clan_trophies_total; } }
	public int[] ClanTrophiesRequired { get { return m_clan_trophies_required; } }

	public ClanEmblem CurrentClanEmblem
	{
		// Before setup completes this returns the local no-clan emblem even if CurrentClan has
		// already been assigned.
		get
		{
			if (IsSetup && CurrentClan != null)
				return CurrentClan.ClanEmblem;
			else
				return ClanManager.CLAN_EMBLEM_NO_CLAN_LOCAL;
		}
	}

	public void load()
	{
		// Call load on Clan Manager only manually, otherwise Server Data Manager will load when appropriate
		if (!IsSetup && IsReadyToLoad)
			refresh_current_clan();
	}

	/// <summary>
	/// A second call returns at once, so listeners are not subscribed twice; shutdown undoes the
	/// subscriptions and arrays.
	/// </summary>
	public void setup()
	{
		if (IsSetup)
			return;

		// Regions are usually not loaded yet at this point, so only clan types get localized here.
		localize_strings();

		RESTfulServerCallBase.on_restful_server_call_error_event += on_restful_server_call_error_listener;
		InboxMessageInvite.on_inbox_message_invite_accept_finished_event += on_inbox_message_invite_accept_finished_listener;

		// Integer division sets the count: with min 0, max 4000, step 200 it is 4000/200+1 = 21
		// entries, 0, 200, ..., 4000. If max-min is not a multiple of the step, the last entry
		// falls below max.
		int clan_trophies_required_length = (m_clan_trophies_required_max - m_clan_trophies_required_min) / m_clan_trophies_required_increments + 1;
		m_clan_trophies_required = new int[clan_trophies_required_length];
		for (int i = 0; i < clan_trophies_required_length; ++i)
		{
			m_clan_trophies_required[i] = m_clan_trophies_required_min + i * m_clan_trophies_required_increments;
		}

		// With min 0, max 50000, step 500 this gives 50000/500+1 = 101 entries from 0 to 50000.
		int clan_trophies_total_length = (m_clan_trophies_total_max - m_clan_trophies_total_min) / m_clan_trophies_total_increments + 1;
		m_clan_trophies_total = new int[clan_trophies_total_length];
		for (int i = 0; i < clan_trophies_total_length; ++i)
		{
			m_clan_trophies_total[i] = m_clan_trophies_total_min + i * m_clan_trophies_total_increments;
		}

		// IsSetup is not made true here; only on_clan_data_call_finished sets it after the first
		// successful fetch.
		IsSetup = false;
	}

	public void shutdown()
	{
		RESTfulServerCallBase.on_restful_server_call_error_event -= on_restful_server_call_error_listener;
		InboxMessageInvite.on_inbox_message_invite_accept_finished_event -= on_inbox_message_invite_accept_finished_listener;

		m_clan_trophies_required = null;
		m_clan_trophies_total = null;
		m_is_creating_clan = false;
		m_is_leaving_clan = false;
		IsSetup = false;
		ClanMembersMax = 0;
		ClanRegions = null;
		ClanRegionsWithAny = null;
		IsClanRegionDataLoaded = false;
		ClansRecommended = null;
		ClansSearched = null;
		CurrentClan = null;
		CurrentClanRole = null;
		// Stopping the coroutine prevents a pending poll from refetching clan data after the
		// manager has been cleared.
		if (m_poll_current_clan_coroutine != null)
		{
			StopCoroutine(m_poll_current_clan_coroutine);
			m_poll_current_clan_coroutine = null;
		}
	}

	/// <summary>
	/// Returns true when regions are already cached; otherwise starts the request and returns
	/// false, and callers learn of completion through on_clan_regions_loaded_event.
	/// </summary>
	public bool load_clan_locations()
	{
		if (IsClanRegionDataLoaded)
			return true;

		RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries, null, on_get_countries_result);
		return false;
	}

	/// <summary>
	/// Linear search by ID; an unknown or null ID yields CLAN_EMBLEM_INVALID rather than null.
	/// </summary>
	public ClanEmblem emblem_from_id(string emblem_id)
	{
		for (int i = 0; i < m_clan_emblems.Length; ++i)
		{
			ClanEmblem emblem = m_clan_emblems[i];

			if (emblem.ID == emblem_id)
				return emblem;
		}

		return ClanManager.CLAN_EMBLEM_INVALID;
	}

	/// <summary>
	/// Returns the ID unchanged when it matches a configured emblem, else the ID of the invalid
	/// emblem.
	/// </summary>
	public string validate_clan_emblem_id(string emblem_id)
	{
		return emblem_from_id(emblem_id).ID;
	}

	/// <summary>
	/// An empty or null tag makes the callback fire immediately with null and sends no request. The
	/// battle token is sent only when non-empty.
	/// </summary>
	public void get_clan(Action<Clan> callback, string clan_tag = null, string battle_token = null)
	{
		if (string.IsNullOrEmpty(clan_tag))
		{
			callback(null);
			return;
		}

		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_CLAN_TAG] = clan_tag;
		if (!string.IsNullOrEmpty(battle_token))
			request[KEY_BATTLE_TOKEN] = battle_token;
		RESTfulServerCallManager.send(RESTfulActionType.ClansGetClan, request, (x) => { on_get_clan_response(x, callback); });
	}

	public void refresh_current_clan()
	{
		// Stopping the pending poll first keeps a single fetch in flight; the response restarts
		// polling through apply_current_clan or poll_current_clan.
		if (m_poll_current_clan_coroutine != null)
		{
			StopCoroutine(m_poll_current_clan_coroutine);
			m_poll_current_clan_coroutine = null;
		}

		RESTfulServerCallManager.send(RESTfulActionType.ClansGetPlayerClan, null, on_clan_data_call_finished);
	}

	private void on_get_clan_response(object obj, Action<Clan> callback)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(server_call))
		{
			if (callback != null)
				callback(null);
			return;
		}

		string battle_token;
		DictHelper.try_get_object(server_call.ResponseData, KEY_BATTLE_TOKEN, out battle_token);

		// The battle token read above, possibly null, is handed to the Clan along with the clan
		// dictionary.
		Clan clan = new Clan(server_call.ResponseData[KEY_CLAN] as IDictionary, null, battle_token);

		if (callback != null)
			callback(clan);
	}

	/// <summary>
	/// m_is_creating_clan drops repeat calls until the response arrives; while set,
	/// apply_current_clan also does not raise the joined event for the new clan.
	/// </summary>
	public void create_clan(string clan_name, string description, ClanEmblem emblem, ClanType clan_type, int required_trophies, ClanRegion region)
	{
		if (m_is_creating_clan)
			return;

		m_is_creating_clan = true;

		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_NAME] = clan_name;
		request[KEY_DESCRIPTION] = description;
		request[KEY_ICON] = emblem.ID;
		request[KEY_TYPE] = clan_type.ID;
		// Required trophies are sent as a string, as in edit_clan and search_clan.
		request[KEY_REQUIRED_TROPHIES] = required_trophies.ToString();
		request[KEY_LOCATION] = region.ID;
		RESTfulServerCallManager.send(RESTfulActionType.ClansManagementCreateClan, request, on_create_clan_result);

		// Raised right after the request is handed to the send manager, before any response.
		if (on_clan_create_initiated_event != null)
			on_clan_create_initiated_event();
	}

	public void edit_clan(string description, ClanEmblem emblem, ClanType clan_type, int required_trophies, ClanRegion region)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_DESCRIPTION] = description;
		request[KEY_ICON] = emblem.ID;
		request[KEY_TYPE] = clan_type.ID;
		request[KEY_REQUIRED_TROPHIES] = required_trophies.ToString();
		request[KEY_LOCATION] = region.ID;
		RESTfulServerCallManager.send(RESTfulActionType.ClansManagementEditClan, request, on_edit_clan_result);
	}

	public void join_clan(string clan_tag)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_CLAN_TAG] = clan_tag;
		RESTfulServerCallManager.send(RESTfulActionType.ClansManagementJoinClan, request, on_join_clan_result);
	}

	public void request_join_clan(string clan_tag, string message)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_CLAN_TAG] = clan_tag;
		request[KEY_MESSAGE] = message;
		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipRequestJoin, request, on_request_join_clan_result);
	}

	public void invite(string player_tag)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_PLAYER_TAG] = player_tag;
		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipInvitePlayer, request, on_invite_result);
	}

	public void promote(string player_tag)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_PLAYER_TAG] = player_tag;
		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipPromotePlayer, request, on_promote_result);
	}

	public void demote(string player_tag)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_PLAYER_TAG] = player_tag;
		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipDemotePlayer, request, on_demote_result);
	}

	public void kick(string player_tag)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_PLAYER_TAG] = player_tag;
		RESTfulServerCallManager.send(RESTfulActionType.ClansMembershipKickPlayer, request, on_kick_result);
	}

	/// <summary>
	/// m_is_leaving_clan drops repeat calls and, while set, keeps the clearing of clan data from
	/// being reported as a kick.
	/// </summary>
	public void leave_clan()
	{
		if (m_is_leaving_clan)
			return;

		m_is_leaving_clan = true;
		RESTfulServerCallManager.send(RESTfulActionType.ClansManagementLeaveClan, on_leave_clan_result);

		if (on_clan_leaving_event != null)
			on_clan_leaving_event();
	}

	/// <summary>
	/// Negative numbers, a null or empty phrase, and a null or ANY region leave their filters out
	/// of the request. can_join is always sent, as "true" or "false". Member counts go as ints
	/// while the trophy minimum goes as a string.
	/// </summary>
	public void search_clan(string clan_search_phrase = null, int trophy_minimum = -1, ClanRegion region = null, int member_count_min = -1, int member_count_max = -1, bool can_join = false)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		if (!string.IsNullOrEmpty(clan_search_phrase))
			request[KEY_TEXT_FIELD] = clan_search_phrase;
		if (trophy_minimum >= 0)
			request[KEY_TROPHY_MINIMUM] = trophy_minimum.ToString();
		if (region != null && region.ID != ClanManager.CLAN_REGION_ANY.ID)
			request[KEY_LOCATION] = region.ID;
		if (member_count_min >= 0)
			request[KEY_MEMBERS_MINIMUM] = member_count_min;
		if (member_count_max >= 0)
			request[KEY_MEMBERS_MAXIMUM] = member_count_max;
		request[KEY_CLANS_CAN_JOIN] = can_join.ToString().ToLower();

		RESTfulServerCallManager.send(RESTfulActionType.ClansSearchClan, request, on_search_clan_result);
	}

	/// <summary>
	/// Returns false and sends nothing when there is no clan or the leader message cooldown is
	/// active; true only means the request was sent.
	/// </summary>
	public bool send_leader_message(string subject, string message)
	{
		if (CurrentClan == null || CurrentClan.IsLeaderMessageOnCooldown)
			return false;

		Dictionary<string, object> request = new Dictionary<string, object>();
		request[KEY_SUBJECT] = subject;
		request[KEY_MESSAGE] = message;
		RESTfulServerCallManager.send(RESTfulActionType.ClansManagementLeaderMessage, request, on_send_leader_message_result);
		return true;
	}

	public void get_recommended_clans()
	{
		RESTfulServerCallManager.send(RESTfulActionType.ClansRecommendedClans, null, on_get_recommended_clans_result);
	}

	public void localize_strings()
	{
		// Regions are localized only once loaded; m_clan_types must be assigned, as Array.ForEach
		// rejects a null array.
		if (ClanRegionsWithAny != null)
			Array.ForEach(ClanRegionsWithAny, (x) => { x.localize_strings(); });
		Array.ForEach(m_clan_types, (x) => { x.localize_strings(); });
	}

	/// <summary>
	/// The Conditional attributes drop calls to this method from builds where neither UNITY_EDITOR
	/// nor DEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
	public void debug_create_dummy_members(int count)
	{
		if (CurrentClan == null)
			return;

		Dictionary<string, object> request = new Dictionary<string, object>();
		// Sends the player's current level and trophy count along with the requested member count.
		request[KEY_CLAN_TAG] = CurrentClan.ClanTag;
		request[KEY_CLAN_MEMBERS] = count;
		request[KEY_PLAYER_LEVEL_MAX] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel;
		request[KEY_PLAYER_TROPHY_MAX] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.Trophy);
		RESTfulServerCallManager.send(RESTfulActionType.DebugClansDummyMembers, request, on_debug_clan_dummy_members_result);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
	public void debug_reset_kick_player_cooldown()
	{
		RESTfulServerCallManager.send(RESTfulActionType.DebugClansClearKickPlayerTimer, on_debug_clan_reset_timer_result);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
	public void debug_reset_leader_message_cooldown()
	{
		RESTfulServerCallManager.send(RESTfulActionType.DebugClansClearLeaderMessageTimer, on_debug_clan_reset_timer_result);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
	public void debug_reset_ban_list_cooldown()
	{
		RESTfulServerCallManager.send(RESTfulActionType.DebugClansClearPlayerBanList, on_debug_clan_reset_ban_list_result);
	}

	private void on_get_countries_result(object obj)
	{
		// Guards against a second response overwriting regions already built.
		if (IsClanRegionDataLoaded)
			return;

		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(server_call, new string[] { KEY_COUNTRIES }))
			return;

		IDictionary countries_list = server_call.ResponseData[KEY_COUNTRIES] as IDictionary;

		// Each country key becomes a region whose numeric ID counts up from 1 in dictionary
		// enumeration order, so 3 countries give IDs 1, 2, 3 and ClanRegionsWithAny has 4 entries.
		ClanRegions = new ClanRegion[countries_list.Count];
		ClanRegionsWithAny = new ClanRegion[countries_list.Count + 1];
		ClanRegionsWithAny[0] = ClanManager.CLAN_REGION_ANY;
		ClanManager.CLAN_REGION_ANY.localize_strings();
		int region_index = 0;
		int region_id_int = 1;
		foreach (DictionaryEntry entry in countries_list)
		{
			ClanRegion region = new ClanRegion(entry.Key as string, region_id_int++);
			ClanRegions[region_index] = region;
			ClanRegionsWithAny[region_index + 1] = region;

			region.localize_strings();

			++region_index;
		}

		// The event fires before the loaded flag is set, so a listener reading
		// IsClanRegionDataLoaded during it still sees false.
		if (on_clan_regions_loaded_event != null)
			on_clan_regions_loaded_event();

		IsClanRegionDataLoaded = true;
	}

	private void on_get_clan_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(server_call, new string[] { KEY_PROFILE }))
			return;
	}

	private void on_create_clan_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (server_call == null)
			return;

		// The boolean result is ignored here; success is decided from the response error code
		// below.
		RESTfulServerCallManager.validate_response(server_call);

		bool success = server_call.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.None;

		if (success)
		{
			// This runs while m_is_creating_clan is still true, so the new clan does not also
			// raise the joined event.
			apply_current_clan(server_call.ResponseData[KEY_CLAN] as IDictionary);

			// RISK: minor. When creating a clan, resources are deducted. Either ideally we get updated client PlayerResourceManager data
			if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.IsSetup)
				MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(server_call.ResponseData, PlayerResourceSource.ClanCreation);
		}

		m_is_creating_clan = false;

		if (on_clan_created_event != null)
			on_clan_created_event(success, CurrentClan);

		// Field name is taken from the response when present so listeners can point at the
		// rejected input.
		if (on_clan_create_failed_event != null && !success)
		{
			string field_name = null;
			if (server_call.ResponseData != null && server_call.ResponseData.ContainsKey(KEY_FIELD_NAME))
				field_name = server_call.ResponseData[KEY_FIELD_NAME] as string;
			on_clan_create_failed_event(server_call.ResponseErrorCode, server_call.ResponseErrorMessage, field_name);
		}
	}

	private void on_debug_clan_dummy_members_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (server_call == null)
			return;

		RESTfulServerCallManager.validate_response(server_call);

		bool success = server_call.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.None;

		// Refetches the whole player clan so the added members appear in CurrentClan.
		if (success)
			refresh_current_clan();
	}

	private void on_debug_clan_reset_timer_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (server_call == null)
			return;

		RESTfulServerCallManager.validate_response(server_call);

		bool success = server_call.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.None;

		if (success)
			apply_current_clan(server_call.ResponseData[KEY_CLAN] as IDictionary);
	}

	private void on_debug_clan_reset_ban_list_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (server_call == null)
			return;

		RESTfulServerCallManager.validate_response(server_call);
	}

	private void on_edit_clan_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		bool success = RESTfulServerCallManager.validate_response(server_call);

		// The clan is applied only when the call succeeded and the response carries clan data; the
		// edit event is raised either way with the error code.
		if (success &&
			server_call.ResponseData.ContainsKey(KEY_CLAN))
			apply_current_clan(server_call.ResponseData[KEY_CLAN] as IDictionary);

		if (on_clan_edit_response_event != null)
		{
			string field_name = null;
			if (server_call.ResponseData != null)
				DictHelper.try_get_object(server_call.ResponseData, KEY_FIELD_NAME, out field_name);
			on_clan_edit_response_event(server_call.ResponseErrorCode, server_call.ResponseErrorMessage, field_name);
		}
	}

	private void on_join_clan_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(server_call))
		{
			// Of the failure codes, only a ban raises the join-failed event; others return
			// silently after validation.
			switch (server_call.ResponseErrorCode)
			{
				case RESTfulServerCallBase.ErrorCode.PLAYER_WAS_BANNED:
					if (on_clan_join_failed_event != null)
						on_clan_join_failed_event();
					break;
			}
			return;
		}

		// A successful join applies the clan, which raises the joined event when setup is complete
		// and no clan was held before.
		apply_current_clan(server_call.ResponseData[KEY_CLAN] as IDictionary);
	}

	private void on_request_join_clan_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		RESTfulServerCallManager.validate_response(server_call);

		if (on_clan_request_join_response_event != null)
		{
			// Only the fields for the current error code are written, so fields set by earlier
			// responses keep their values in the shared instance.
			m_on_clan_request_join_response_event_data.ErrorCode = server_call.ResponseErrorCode;

			switch (server_call.ResponseErrorCode)
			{
				case RESTfulServerCallBase.ErrorCode.PROFANE_TEXT:
					m_on_clan_request_join_response_event_data.FilteredText = server_call.ResponseErrorMessage;
					break;
				case RESTfulServerCallBase.ErrorCode.JOIN_REQUEST_COOLDOWN:
					ClanJoinStatus request_status;
					DictHelper.try_get_enum(server_call.ResponseData, KEY_REQUEST_STATUS, Clan.CLAN_JOIN_STATUSES, out request_status);
					DateTime cooldown_end;
					DictHelper.try_get_date_time(server_call.ResponseData, KEY_REQUEST_COOLDOWN_END, out cooldown_end);

					m_on_clan_request_join_response_event_data.RequestCooldownEnd = cooldown_end;
					m_on_clan_request_join_response_event_data.RequestStatus = request_status;

					break;
			}

			on_clan_request_join_response_event(m_on_clan_request_join_response_event_data);
		}
	}

	private void on_invite_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		RESTfulServerCallManager.validate_response(server_call, false);

		if (on_clan_invite_response_event != null)
			on_clan_invite_response_event(server_call.ResponseErrorCode);
	}

	private void on_promote_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		bool success = RESTfulServerCallManager.validate_response(server_call);

		if (on_clan_promote_response_event != null)
			on_clan_promote_response_event(success);
	}

	private void on_demote_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		bool success = RESTfulServerCallManager.validate_response(server_call);

		if (on_clan_demote_response_event != null)
			on_clan_demote_response_event(success);
	}

	private void on_kick_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
		bool success = RESTfulServerCallManager.validate_response(server_call);

		DateTime? time = null;
		if (success)
		{
			// Kick results update the clan in place rather than through apply_current_clan, so
			// polling is not restarted and the role is untouched.
			IDictionary clan_data = server_call.ResponseData[KEY_CLAN] as IDictionary;
			if (CurrentClan != null && clan_data != null)
				CurrentClan.apply_data(clan_data);
			time = CurrentClan.CooldownEndKickPlayer;
		}

		if (on_clan_kick_response_event != null)
			on_clan_kick_response_event(success, time);
	}

	private void on_leave_clan_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		bool success = RESTfulServerCallManager.validate_response(server_call);

		if (success)
			apply_current_clan(null);

		m_is_leaving_clan = false;

		if (on_clan_left_event != null)
			on_clan_left_event(success);
	}

	private void on_search_clan_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(server_call, new string[] { KEY_CLANS }))
			return;

		// A successful search replaces the previous results; a failed one keeps them and raises no
		// event.
		ClansSearched = get_clans(server_call.ResponseData[KEY_CLANS] as IList);

		if (on_clans_search_finished_event != null)
			on_clans_search_finished_event(ClansSearched);
	}

	private void on_send_leader_message_result(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		// Success here also requires the response to carry clan data, which updates cooldowns on
		// the existing clan in place.
		bool success = RESTfulServerCallManager.validate_response(server_call, new string[] { KEY_CLAN });

		if (success)
		{
			IDictionary clan_data = server_call.ResponseData[KEY_CLAN] as IDictionary;
			if (CurrentClan != null && clan_data != null)
				CurrentClan.apply_data(clan_data);
		}

		if (on_clan_leader_message_sent_event != null)
		{
			string field_name = null;
			if (server_call.ResponseData != null && server_call.ResponseData.ContainsKey(KEY_FIELD_NAME))
				field_name = server_call.ResponseData[KEY_FIELD_NAME] as string;
			on_clan_leader_message_sent_event(server_call.ResponseErrorCode, server_call.ResponseErrorMessage, field_name);
		}
	}

	private void on_get_recommended_clans_result(GCServerRelay obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(server_call, new string[] { KEY_CLANS }))
			return;

		ClansRecommended = get_clans(server_call.ResponseData[KEY_CLANS] as IList);

		if (on_clans_recommended_finished_event != null)
			on_clans_recommended_finished_event(ClansRecommended);
	}

	private void on_clan_data_call_finished(object obj)
	{
		RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;

		// Both the clan and the member cap must be present. After setup, a failed fetch just
		// schedules another poll; before setup, it reports a failed load instead.
		if (!RESTfulServerCallManager.validate_response(server_call, new string[] { KEY_CLAN, KEY_MAX_MEMBER_COUNT }))
		{
			if (IsSetup)
				poll_current_clan();
			else if (on_loaded_event != null)
				on_loaded_event(this, false);
			return;
		}

		// The clan is applied before IsSetup turns true on the first load, so the player's
		// existing clan does not raise the joined event.
		ClanMembersMax = Convert.ToInt32(server_call.ResponseData[KEY_MAX_MEMBER_COUNT]);
		apply_current_clan(server_call.ResponseData[KEY_CLAN] as IDictionary);

		// Later refreshes end here, so on_loaded_event fires only on the first success.
		if (IsSetup)
			return;

		IsSetup = true;

		if (on_loaded_event != null)
			on_loaded_event(this, true);
	}

	/// <summary>
	/// The result keeps the input's length; non-dictionary or invalid entries leave null slots.
	/// Three entries with an invalid second one give [clan, null, clan]. A null list gives null.
	/// </summary>
	private Clan[] get_clans(IList clan_list_data)
	{
		if (clan_list_data == null)
			return null;

		Clan[] result = new Clan[clan_list_data.Count];

		for (int i = 0; i < clan_list_data.Count; ++i)
		{
			IDictionary clan_data = clan_list_data[i] as IDictionary;

			if (clan_data == null)
				continue;

			Clan clan = new Clan(clan_data);

			if (!clan.IsValid)
				continue;

			result[i] = clan;
		}

		return result;
	}

	/// <summary>
	/// Central point where clan data becomes CurrentClan. A null dictionary clears the clan and
	/// role, an invalid clan clears the clan, and valid data updates or creates it. Clearing counts
	/// as a kick only when a clan was held and no leave is pending.
	/// </summary>
	private void apply_current_clan(IDictionary clan_data)
	{
		Clan old_clan = CurrentClan;

		// Every update, including a clear, restarts the poll timer, so the next refetch comes a
		// full heartbeat after the latest applied data.
		poll_current_clan();

		if (clan_data == null) // Clan is no longer valid, either because player left, or was kicked
		{
			CurrentClan = null;
			CurrentClanRole = null;

			if (Main.PlayerProfileManager != null && Main.PlayerProfileManager.LocalProfile != null)
				Main.PlayerProfileManager.LocalProfile.apply_clan_data(clan_data);

			if (!m_is_leaving_clan && old_clan != null && on_clan_kicked_event != null)
				on_clan_kicked_event(old_clan);
			return;
		}

		// An existing Clan object is updated in place, so references held by listeners see the new
		// data.
		if (CurrentClan == null)
			CurrentClan = new Clan(clan_data);
		else
			CurrentClan.apply_data(clan_data);

		// Invalid data clears the clan but leaves CurrentClanRole and the profile untouched.
		if (!CurrentClan.IsValid)
		{
			CurrentClan = null;

			if (!m_is_leaving_clan && old_clan != null && on_clan_kicked_event != null)
				on_clan_kicked_event(old_clan);
			return;
		}

		// Check members list for local player to get role
		if (!DictHelper.contains_all_keys(clan_data, new string[] { KEY_CLAN_ROLE })) // This check is mostly done when we call a clan event from the client side
			return;
		// Role and profile are updated only when the data carries a role key; data without it
		// returns earlier with the role unchanged.
		CurrentClanRole = clan_data[KEY_CLAN_ROLE] as string;

		if (Main.PlayerProfileManager != null && Main.PlayerProfileManager.LocalProfile != null)
			Main.PlayerProfileManager.LocalProfile.apply_clan_data(clan_data);

		// Joined is raised only after setup, when no clan was held before and no create is
		// pending.
		if (IsSetup && old_clan == null && !m_is_creating_clan && on_clan_joined_event != null)
			on_clan_joined_event(CurrentClan);
	}

	#region Polling
	// NOTE: This is functional, but does not implement exponential backoff.
	private Coroutine m_poll_current_clan_coroutine;
	private WaitForSeconds m_poll_current_clan_yield;
	private WaitUntil m_wait_until_poll_current_clan_coroutine;

	/// <summary>
	/// Replaces any pending poll so at most one poll coroutine runs; unit test runs never poll.
	/// </summary>
	private void poll_current_clan()
	{
		if (Main.IsRunningUnitTests)
			return;

		if (m_poll_current_clan_coroutine != null)
		{
			StopCoroutine(m_poll_current_clan_coroutine);
			m_poll_current_clan_coroutine = null;
		}

		m_poll_current_clan_coroutine = StartCoroutine(poll_current_clan_coroutine());
	}

	/// <summary>
	/// Waits the heartbeat, then until server data is loaded, no battle is running and clans are
	/// unlocked, then refetches; the response schedules the next poll, giving a repeating cycle.
	/// </summary>
	private IEnumerator poll_current_clan_coroutine()
	{
		yield return m_poll_current_clan_yield;
		yield return m_wait_until_poll_current_clan_coroutine;
		refresh_current_clan();
	}
	#endregion

	#region Listeners
	/// <summary>
	/// An accepted inbox invite changes membership on the server, so the clan is refetched at once
	/// rather than waiting for the poll.
	/// </summary>
	private void on_inbox_message_invite_accept_finished_listener(InboxMessageInvite message, RESTfulServerCallBase.ErrorCode error_code)
	{
		if (error_code == RESTfulServerCallBase.ErrorCode.None)
		{
			refresh_current_clan();
		}
	}

	/// <summary>
	/// Listens to errors from any REST call; NOT_IN_CLAN while a clan is cached clears it, which
	/// reports a kick unless a leave is pending.
	/// </summary>
	private void on_restful_server_call_error_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message)
	{
		if (error_code == RESTfulServerCallBase.ErrorCode.NOT_IN_CLAN && CurrentClan != null)
			apply_current_clan(null);
	}
	#endregion

	private void Awake()
	{
		// Builds the poll's wait objects once so each cycle reuses them; the WaitUntil condition
		// is re-checked every frame while waiting.
		MonoBehaviourSingleton<ClanManager>.Instance = this;

		m_poll_current_clan_yield = new WaitForSeconds(m_poll_heartbeat);
		m_wait_until_poll_current_clan_coroutine = new WaitUntil(() => { return Main.IsServerDataLoaded && !Main.BattleManager.IsInBattle && !IsLocked; });
	}
}
