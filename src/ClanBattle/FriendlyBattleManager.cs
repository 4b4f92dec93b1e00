/*
 * Keeps the current clan's friendly battle list in sync with the server and sends create, join,
 * cancel and result requests. Each list reply is merged into the local list by Token and raises
 * on_battles_updated_event. It then schedules one poll cycle, which waits the heartbeat interval
 * and then waits until the clans screen is active before requesting again. Creation passes through
 * Requested and Polling states, so IsWaitingForBattle blocks a second create before the server
 * list shows the first one. load() reports completion through on_loaded_event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FriendlyBattleManager : MonoBehaviourSingleton<FriendlyBattleManager>, IServerDataManager
{
	private const string KEY_ARENA_ID = "arena_id";
	private const string KEY_BATTLE_CANCELED = "battle_canceled";
	private const string KEY_BATTLE_QUEUE = "battle_queue";
	private const string KEY_MEMBER_COUNT = "member_count";
	private const string KEY_MEMBERS_ONLINE = "members_online";
	private const string KEY_MESSAGE = "message";
	private const string KEY_ONLINE = "online";
	private const string KEY_POST_RESULTS = "post_results";
	private const string KEY_TOKEN = "token";

	/// <summary>
	/// Tracks a create request: Requested from sending until the reply, Polling from a successful
	/// reply until the next list reply, then Dormant again. Any state other than Dormant counts as
	/// waiting.
	/// </summary>
	private enum BattleCreationState
	{
		Dormant,
		Requested,
		Polling
	}

	[SerializeField]
	private ResourceID m_resource_id_battle_in_progress;

	[SerializeField]
	private ResourceID m_resource_id_battle_waiting;

	[SerializeField]
	private ResourceID m_resource_id_battle_waiting_self;

	/// <summary>
	/// Seconds between list requests. It is read once in Awake to build the cached WaitForSeconds,
	/// so changing it later does not alter polling.
	/// </summary>
	[SerializeField]
	private float m_get_battles_heartbeat = 5f;

	private List<FriendlyBattleData> m_friendly_battles = new List<FriendlyBattleData>();

	/// <summary>
	/// Yield instructions are built once in Awake and reused by every poll cycle.
	/// </summary>
	private WaitForSeconds m_yield_get_battles;
	private WaitUntil m_yield_clan_screen;

	/// <summary>
	/// Handle of the scheduled poll cycle, or null when none is pending.
	/// </summary>
	private Coroutine m_poll_get_battles_coroutine;

	/// <summary>
	/// Arena of the battle being created or joined, kept so the reply handlers can begin connecting
	/// to it.
	/// </summary>
	private int m_arena_id;
	private BattleCreationState m_battle_creation_state;

	public static event Action on_members_online_updated_event;
	public static event Action on_battle_cancel_failure_event;
	public static event Action on_battle_cancel_started_event;
	public static event Action on_battle_cancel_success_event;
	public static event Action on_battle_created_success_event;
	public static event Action<RESTfulServerCallBase.ErrorCode, string> on_battle_created_failure_event;
	public static event Action on_battle_join_started_event; 
	public static event Action<MatchMakingResult> on_battle_join_failed_event; 
	public static event Action on_battle_join_finished_event;
	public static event Action on_battles_updated_event;

	public event Action<IServerDataManager, bool> on_loaded_event;

    public bool IsSetup { get; private set; }
    public int MembersOnline { get; private set; }
    public int MemberCount { get; private set; }
	public bool IsComingSoon { get { return Main.BattleManager.GameModeVariant != GameModeVariant.ClassicOnly; } }
	public bool IsReadyToLoad
	{
		get { return MonoBehaviourSingleton<ClanManager>.Instance.IsSetup && Main.PlayerProfileManager.IsSetup; }
	}
	public List<FriendlyBattleData> FriendlyBattles { get { return m_friendly_battles; } }
	/// <summary>
	/// True while a create request is pending or awaiting its first list refresh, or while the list
	/// holds a Waiting battle this player created. For example, after a successful create the state
	/// is Polling; once the next list shows the battle as Waiting, the list check keeps this true.
	/// </summary>
	public bool IsWaitingForBattle 
	{ 
		get 
		{
			return m_battle_creation_state != BattleCreationState.Dormant || 
				m_friendly_battles.Any(x => x.IsCreator && x.BattleStatus == ClanFriendlyBattleStatus.Waiting);
		} 
	}

	/// <summary>
	/// Waiting battles use the self resource when this player created them and the waiting resource
	/// otherwise. Every other status uses the in-progress resource.
	/// </summary>
	public ResourceID get_resource_id(FriendlyBattleData data)
	{
		if (data.BattleStatus == ClanFriendlyBattleStatus.Waiting)
		{
			if (data.IsCreator)
			{
				return m_resource_id_battle_waiting_self;
			}

			return m_resource_id_battle_waiting;
		}

		return m_resource_id_battle_in_progress;
	}

	/// <summary>
	/// Does nothing when already set up or when ClanManager and the player profile aren't ready.
	/// Without a clan there is nothing to fetch, so it marks itself set up and reports success at
	/// once. With a clan, setup completes in the list reply handler.
	/// </summary>
	public void load()
	{
		if (IsSetup || !IsReadyToLoad)
			return;

		if (MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan != null)
		{
			get_battles();
		}
		else
		{
			IsSetup = true;

			if (on_loaded_event != null)
				on_loaded_event(this, true);
		}
	}

	/// <summary>
	/// Most of these handlers only call cancel_battle. Starting a card upgrade, chest opening,
	/// purchase, level up, pause or quit therefore withdraws a battle this player is waiting on.
	/// </summary>
	public void setup()
	{
		if (IsSetup)
			return;

		BattleManager.on_match_making_end_event += on_match_making_end_listener;
		CardManager.on_card_upgrade_start_event += on_card_upgrade_start_listener;
		ChestBase.on_chest_open_started_event += on_chest_open_listener;
		ClanManager.on_clan_created_event += on_clan_created_listener;
		ClanManager.on_clan_joined_event += on_clan_joined_listener;
		ClanManager.on_clan_kicked_event += on_clan_kicked_listener;
		ClanManager.on_clan_left_event += on_clan_left_listener;
		PlayerResourceManager.on_player_level_up_event += on_player_level_up_listener;
		ProductIAP.on_purchase_start_event += on_purchase_start_listener;
		SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener;

		IsSetup = false;
	}

	/// <summary>
	/// Removes the same handlers setup added, empties the list and returns the creation state to
	/// Dormant.
	/// </summary>
	public void shutdown()
	{
		BattleManager.on_match_making_end_event -= on_match_making_end_listener;
		CardManager.on_card_upgrade_start_event -= on_card_upgrade_start_listener;
		ChestBase.on_chest_open_started_event -= on_chest_open_listener;
		ClanManager.on_clan_created_event -= on_clan_created_listener;
		ClanManager.on_clan_joined_event -= on_clan_joined_listener;
		ClanManager.on_clan_kicked_event -= on_clan_kicked_listener;
		ClanManager.on_clan_left_event -= on_clan_left_listener;
		PlayerResourceManager.on_player_level_up_event -= on_player_level_up_listener;
		ProductIAP.on_purchase_start_event -= on_purchase_start_listener;
		SessionManager.OnApplicationPauseEvent -= on_application_pause_listener;
		SessionManager.OnApplicationQuitEvent -= on_application_quit_listener;

		m_friendly_battles.Clear();
		m_battle_creation_state = BattleCreationState.Dormant;

		IsSetup = false;
	}

	private void Awake()
	{
		MonoBehaviourSingleton<FriendlyBattleManager>.Instance = this;
		m_yield_get_battles = new WaitForSeconds(m_get_battles_heartbeat);
		// Lets a poll cycle hold its request until the player is on the clans screen.
		m_yield_clan_screen = new WaitUntil(() => MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenClans>());
    }

	/// <summary>
	/// No request is sent without a current clan. A pending poll is stopped first so a manual
	/// refresh and the timer don't both request; the reply handler schedules the next cycle.
	/// </summary>
	public void get_battles()
	{
		if (MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan == null)
			return;

		stop_polling();

		var parameters = new Dictionary<string, object>();
		RESTfulServerCallManager.send(RESTfulActionType.ClansBattleListBattles, parameters, on_clans_battle_list_battles_finished);
	}

	/// <summary>
	/// Does nothing unless this player is waiting. The started event fires right after the request
	/// is sent, before any reply.
	/// </summary>
	public void cancel_battle()
	{
		if (!IsWaitingForBattle)
			return;

		RESTfulServerCallManager.send(RESTfulActionType.ClansBattleCancelBattle, null, on_clans_battle_cancel_battle_finished);

		if (on_battle_cancel_started_event != null)
			on_battle_cancel_started_event();
	}

	/// <summary>
	/// Returns false and sends nothing while already waiting. The state becomes Requested right
	/// after sending, which keeps IsWaitingForBattle true until the reply.
	/// </summary>
	public bool create_battle(string message, int arena_id)
	{
		if (IsWaitingForBattle)
		{
			return false;
		}
		else
		{
			m_arena_id = arena_id;

			var parameters = new Dictionary<string, object>();
			parameters[KEY_ARENA_ID] = arena_id;
			parameters[KEY_MESSAGE] = message;
			RESTfulServerCallManager.send(RESTfulActionType.ClansBattleCreateBattle, parameters, on_clans_battle_create_battle_finished);
			m_battle_creation_state = BattleCreationState.Requested;
			return true;
		}
	}

	/// <summary>
	/// The server identifies the battle by its Token alone; the arena id is kept so a successful
	/// reply can begin connecting.
	/// </summary>
	public void join_battle(FriendlyBattleData battle_data)
	{
		m_arena_id = battle_data.ArenaID;

		var parameters = new Dictionary<string, object>();
        parameters[KEY_TOKEN] = battle_data.Token;
		RESTfulServerCallManager.send(RESTfulActionType.ClansBattleJoinBattle, parameters, on_clans_battle_join_battle_finished);

        if (on_battle_join_started_event != null)
            on_battle_join_started_event();
	}

	public void post_battle_results(bool response)
	{
		var parameters = new Dictionary<string, object>();
        parameters[KEY_POST_RESULTS] = response;
        RESTfulServerCallManager.send(RESTfulActionType.ClansBattlePostResults, parameters, on_clans_post_battle_results_finished);
    }

	/// <summary>
	/// Maps server error codes to match making results. For example, USER_CANCELED_MATCH and
	/// CLAN_BATTLE_CANCELED both give FriendlyBattleCanceled. Any other code gives default_result,
	/// which is Cancelled unless the caller passes another value.
	/// </summary>
	public MatchMakingResult get_match_making_result(RESTfulServerCallBase.ErrorCode code, MatchMakingResult default_result = MatchMakingResult.Cancelled)
	{
		switch (code)
		{
		case RESTfulServerCallBase.ErrorCode.BATTLE_CREATOR_NOT_ONLINE:
			return MatchMakingResult.FriendlyBattleCreatorNotOnline;
		case RESTfulServerCallBase.ErrorCode.CLAN_BATTLE_CANCELED:
		case RESTfulServerCallBase.ErrorCode.USER_CANCELED_MATCH:
			return MatchMakingResult.FriendlyBattleCanceled;
		case RESTfulServerCallBase.ErrorCode.CLAN_STATUS_NOT_WAITING:
			return MatchMakingResult.FriendlyBattleStatusNotWaiting;default:
				return default_result;
		}
	}

	/// <summary>
	/// Any list reply ends the Polling state, even a failed one. On failure, polling is not
	/// rescheduled and only a first load reports false. On success, the list is merged, the next
	/// cycle is scheduled and the first success completes setup.
	/// </summary>
	private void on_clans_battle_list_battles_finished(object obj)
	{
		if (m_battle_creation_state == BattleCreationState.Polling)
			m_battle_creation_state = BattleCreationState.Dormant;

		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response, KEY_BATTLE_QUEUE))
		{
			if (!IsSetup && on_loaded_event != null)
				on_loaded_event(this, false);
			return;
		}

		process_battles(response.ResponseData);

		start_polling();

		if (!IsSetup)
		{
			IsSetup = true;

			if (on_loaded_event != null)
				on_loaded_event(this, true);
		}
	}

	private void on_clans_battle_cancel_battle_finished(object obj)
	{
		// Clan match making is stopped before the response is checked, so it ends whether or not
		// the server accepted the cancel.
		if (Main.BattleManager.IsMatchMakingClanBattle)
			Main.BattleManager.cancel_match_making(MatchMakingResult.Cancelled);

		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			if (on_battle_cancel_failure_event != null)
				on_battle_cancel_failure_event();
			return;
		}

		process_battles(response.ResponseData);

		if (on_battle_cancel_success_event != null)
			on_battle_cancel_success_event();
	}

    private void on_clans_battle_create_battle_finished(object obj)
    {
		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		// On failure the state returns to Dormant, which lets a new create attempt through.
		if (!RESTfulServerCallManager.validate_response(response) || response.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.None)
		{
			m_battle_creation_state = BattleCreationState.Dormant;

			if (on_battle_created_failure_event != null)
				on_battle_created_failure_event(response.ResponseErrorCode, response.ResponseErrorMessage);
			return;
		}

        process_battles(response.ResponseData);

		// Connects with the arena saved in create_battle. Polling then keeps IsWaitingForBattle
		// true until the next list reply.
		Main.BattleManager.begin_connecting_to_friendly_battle(m_arena_id);
		m_battle_creation_state = BattleCreationState.Polling;

		if (on_battle_created_success_event != null)
			on_battle_created_success_event();
	}

	private void on_clans_battle_join_battle_finished(object obj)
	{
		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        // The return value is not used; the error code alone chooses the branch below.
        RESTfulServerCallManager.validate_response(response, false);

        // These three codes mean the battle can't be joined. The result goes to match making if a
        // clan match is in progress and to listeners otherwise, and the list is fetched again.
        if (response.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.BATTLE_CREATOR_NOT_ONLINE ||
            response.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.CLAN_BATTLE_CANCELED ||
            response.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.CLAN_STATUS_NOT_WAITING)
        {
			var result = get_match_making_result(response.ResponseErrorCode);

            if (Main.BattleManager.IsMatchMaking && Main.BattleManager.IsMatchMakingClanBattle)
                Main.BattleManager.cancel_match_making(result);
            else if (on_battle_join_failed_event != null)
                on_battle_join_failed_event(result);

            get_battles();
        }
        else if (response.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.None)
        {
            if (Main.BattleManager.IsMatchMaking && Main.BattleManager.IsMatchMakingClanBattle)
                Main.BattleManager.cancel_match_making(MatchMakingResult.Cancelled);

            return;
        }
		else
		{
			Main.BattleManager.begin_connecting_to_friendly_battle(m_arena_id);

			if (on_battle_join_finished_event != null)
				on_battle_join_finished_event();
		}
    }

    private void on_clans_post_battle_results_finished(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        
        if (!RESTfulServerCallManager.validate_response(response)) {
            return;
        }
    }

    /// <summary>
    /// Merges the reply into the list in place. Each current entry whose Token appears in the new
    /// data is updated and kept, each one without a match is removed, and leftover new entries are
    /// appended. For example, current A,B with new B,C gives B updated, A removed and C appended,
    /// so the list becomes B,C.
    /// </summary>
    private void process_battles(Dictionary<string, object> data)
    {
		// Member counts, and their event, update only when both keys are present.
		if (data.ContainsKey(KEY_ONLINE))
		{
			var onlines = data[KEY_ONLINE] as IDictionary;
			if (onlines != null && DictHelper.contains_all_keys(onlines, KEY_MEMBER_COUNT, KEY_MEMBERS_ONLINE))
			{
				MemberCount = Convert.ToInt32(onlines[KEY_MEMBER_COUNT]);
				MembersOnline = Convert.ToInt32(onlines[KEY_MEMBERS_ONLINE]);

				if (on_members_online_updated_event != null)
					on_members_online_updated_event();
			}
		}

		IDictionary battles = null;
		if (data.ContainsKey(KEY_BATTLE_QUEUE))
		{
			battles = data[KEY_BATTLE_QUEUE] as IDictionary;
		}

		List<FriendlyBattleData> new_battles = new List<FriendlyBattleData>();
		// A missing or empty queue leaves new_battles empty, so the loop below removes every
		// current entry.
		if (battles != null && battles.Count != 0)
		{
			foreach (DictionaryEntry entry in battles)
			{
				var new_battle = new FriendlyBattleData(entry.Key as string, entry.Value as IDictionary);
				new_battles.Add(new_battle);
			}
		}

		// Walking backwards lets RemoveAt drop entries without skipping the next index.
		for (int i = m_friendly_battles.Count - 1; i >= 0; --i)
		{
			FriendlyBattleData match = new_battles.FirstOrDefault(x => x.Token == m_friendly_battles[i].Token);
            if (match != null)
			{
				m_friendly_battles[i].apply_data(match);
				// Removing the matched entry means it is not appended again below, and it can't
				// match a second current entry with the same token.
				new_battles.Remove(match);
			}
			else
			{
				m_friendly_battles.RemoveAt(i);
			}
		}

		foreach (var new_battle in new_battles)
		{
			m_friendly_battles.Add(new_battle);
		}

		if (on_battles_updated_event != null)
			on_battles_updated_event();
    }

	private void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data)
	{
        var result = on_match_making_end_event_data.Result;
        // A clan battle whose match making succeeded triggers a fresh list request.
        if (Main.BattleManager.IsMatchMakingClanBattle && result == MatchMakingResult.Success)
			get_battles();
	}

    private void on_card_upgrade_start_listener(CardInventory inventory)
    {
		cancel_battle();
    }

	private void on_chest_open_listener(ChestBase chest)
	{
        cancel_battle();
    }

    private void on_clan_created_listener(bool success, Clan clan)
    {
		// Clearing first leaves the list empty until the new clan's list arrives.
		m_friendly_battles.Clear();
		get_battles();
    }

    private void on_clan_joined_listener(Clan clan)
    {
		m_friendly_battles.Clear();
		get_battles();
    }

    private void on_clan_kicked_listener(Clan clan)
    {
		// Cancelling before clearing matters: with the list empty, IsWaitingForBattle could turn
		// false and cancel_battle would send nothing.
		cancel_battle();

		m_friendly_battles.Clear();
		stop_polling();
    }

    private void on_clan_left_listener(bool success)
    {
		// Only a successful leave withdraws and clears, in the same order as a kick.
		if (success)
		{
			cancel_battle();
			m_friendly_battles.Clear();
			stop_polling();
		}
    }

	private void on_player_level_up_listener(PlayerUpgradingData data)
    {
		cancel_battle();
    }

    private void on_purchase_start_listener()
    {
        cancel_battle();
    }

    private void on_application_pause_listener(bool is_new_session_on_return)
    {
        cancel_battle();
    }

    private void on_application_quit_listener()
    {
        cancel_battle();
    }

    /// <summary>
    /// One poll cycle: it waits the heartbeat, then waits for the clans screen, then requests. The
    /// next cycle is scheduled by the list reply handler rather than a loop here, so a failed reply
    /// ends the chain.
    /// </summary>
    private IEnumerator poll_get_messages_coroutine()
    {
		yield return m_yield_get_battles;
		yield return m_yield_clan_screen;
		get_battles();
		m_poll_get_battles_coroutine = null;
	}

	/// <summary>
	/// Stopping first ensures at most one poll cycle is pending.
	/// </summary>
	private void start_polling()
	{
		stop_polling();
		m_poll_get_battles_coroutine = StartCoroutine(poll_get_messages_coroutine());
	}

	private void stop_polling()
	{
		if (m_poll_get_battles_coroutine != null)
		{
			StopCoroutine(m_poll_get_battles_coroutine);
			m_poll_get_battles_coroutine = null;
		}
	}
}
