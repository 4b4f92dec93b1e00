/*
 * Tracks a ranked chest's unlock timer, its timer reductions and its premium unlock, talking to
 * the server through RESTfulServerCallManager. apply_data derives the effective unlock duration
 * from the definition's duration minus the reductions made while locked, and it counts newly
 * applied reductions. start_unlock_timer and unlock_premium send requests whose callbacks re-parse
 * the returned chest and raise the static status events. After a premium unlock, that callback may
 * open the chest automatically. The opened count lives in player settings rather than on the
 * instance, so all ranked chests share it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The ranked chest is awarded from any battle victories. Players can only have one active ranked chest at a time.
/// This class handles all logic and state for the ranked chests, which contain a wide variety of values in them.
/// </summary>
public class ChestRanked : ChestBase
{
    public const string KEY_BATTLE_TOKEN = "battle_token";
    public const string KEY_CAN_REDUCE_TIME = "can_reduce_time";
    public const string KEY_PER_CHEST_LIMIT = "per_chest_limit";
    public const string KEY_TIME_REDUCED = "time_reduced";
    public const string KEY_TIME_REDUCED_WHILE_LOCKED = "time_reduced_while_locked";

    /// <summary>
    /// Both events are static, so subscribers hear about every ranked chest instance; handlers
    /// receive the chest that changed.
    /// </summary>
    public static event Action<ChestRanked> on_chest_ranked_timer_started_event;
    public static event Action<ChestRanked> on_chest_ranked_status_change_event;

    public string BattleToken { get; private set; }
    public bool IsUnlockingWithPremium { get; private set; }

    private const string SAVE_KEY_NUM_OPENED = "ChestRanked::NumOpened";
    public static int NumOpened
    {
        // Kept in player settings so the count outlives any one chest object.
        get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_OPENED); }
        private set { Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_OPENED, value); }
    }

    private string m_formatted_unlock_duration = string.Empty;
    private byte m_num_timer_reductions_allowed;
    private byte m_num_new_timer_reductions;
    private uint m_unlock_duration;
    private bool m_can_reduce_time;
    /// <summary>
    /// byte.MaxValue marks not-yet-parsed, so the first apply_data sees a change and computes the
    /// duration, unless the server itself sends 255.
    /// </summary>
    private byte m_num_timer_reductions_applied_before_unlock_started = byte.MaxValue;//Default to invalid
    /// <summary>
    /// Also starts at byte.MaxValue, which keeps the first parse from counting any reductions as
    /// new.
    /// </summary>
    private byte m_num_timer_reductions_applied = byte.MaxValue;//Default to invalid
    private bool m_is_waiting_for_start_timer_response;

    #region Getters
    public bool CanReduceTime { get { return m_can_reduce_time; } }
    /// <summary>
    /// False while a start-timer request is in flight, which blocks a second send.
    /// </summary>
    public bool CanStartTimer { get { return !m_is_waiting_for_start_timer_response; } }
    public string FormattedUnlockDuration { get { return m_formatted_unlock_duration; } }
    public byte NumNewTimerReductions { get { return m_num_new_timer_reductions; } set { m_num_new_timer_reductions = value; } }
    public byte NumTimerReductionsAllowed { get { return m_num_timer_reductions_allowed; } }
    public byte NumTimerReductionsRemaining
    {
        get
        {
            byte remaining = 0;
            // Guards against byte underflow; while applied is still at its byte.MaxValue default
            // the result is 0. Example: 3 allowed and 1 applied leaves 2.
            if (m_num_timer_reductions_applied < m_num_timer_reductions_allowed)
            {
                remaining = (byte)(m_num_timer_reductions_allowed - m_num_timer_reductions_applied);
            }

            return remaining;
        }
    }
    public int UnlockCost
    {
        get
        {
            int cost = 0;
            // An unlocked chest costs nothing, so the formula only runs on the remaining time of a
            // locked chest.
            if (IsLocked)
            {
                cost = calculate_unlock_cost((float)UnlockSecondsRemaining);
            }

            return cost;
        }
    }
    public override uint UnlockDuration { get { return m_unlock_duration; } }
    #endregion

    public static int calculate_unlock_cost(float unlock_seconds_remaining)
    {
        // Both tuning values are read from ABVariables at each call.
        float time_interval = ((ABVariable<float>)ABVariables.CHEST_UNLOCK_COST_TIME_INTERVAL).Value;
        float inverse_exponent = 1f / ((ABVariable<float>)ABVariables.CHEST_UNLOCK_COST_EXPONENT).Value;
        // Cost is ceil((seconds / interval)^(1 / exponent)). Example: with an interval of 60 and
        // an exponent of 2, 3600 seconds gives 60^0.5 ≈ 7.75, rounded up to 8; zero seconds costs
        // 0.
        return UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Pow(unlock_seconds_remaining / time_interval, inverse_exponent));
    }

    #region Parsing
    public override bool apply_data(IDictionary data)
    {
        if (!base.apply_data(data))
        {
            return false;
        }

        // Battle token and index are required; the counts below are optional reads.
        if (!DictHelper.contains_all_keys(data, KEY_BATTLE_TOKEN, KEY_INDEX))
        {
            return false;
        }

        BattleToken = data[KEY_BATTLE_TOKEN] as string;

        int temp_int;//For type mismatch
        // Read as int and then narrowed with a byte cast, so only the low byte of larger values is
        // kept.
        DictHelper.try_get_int(data, KEY_PER_CHEST_LIMIT, out temp_int);
        m_num_timer_reductions_allowed = (byte)temp_int;

        DictHelper.try_get_bool(data, KEY_CAN_REDUCE_TIME, out m_can_reduce_time);

        DictHelper.try_get_int(data, KEY_TIME_REDUCED_WHILE_LOCKED, out temp_int);
        byte local_time_reduced_while_locked = (byte)temp_int;
        // The duration and its formatted string are recomputed only when the
        // reductions-while-locked count changes.
        if (m_num_timer_reductions_applied_before_unlock_started != local_time_reduced_while_locked)
        {
            m_num_timer_reductions_applied_before_unlock_started = local_time_reduced_while_locked;
            uint full_duration = (uint)Definition.UnlockDuration;
            // The byte count is widened and multiplied by the per-reduction seconds from
            // ChestManager.
            uint seconds_saved = m_num_timer_reductions_applied_before_unlock_started * //Per reduction
                MonoBehaviourSingleton<ChestManager>.Instance.TimerReductionSeconds;
            // Clamped at zero instead of underflowing: a 3600 second chest with 2 reductions of
            // 600 seconds lasts 2400 seconds, and 7 such reductions give 0.
            m_unlock_duration = (seconds_saved < full_duration) ? (full_duration - seconds_saved) : 0;
            m_formatted_unlock_duration = StringDefinitions.build_timer_chest_duration(m_unlock_duration);
        }

        byte previous_num_timer_reductions_applied = m_num_timer_reductions_applied;
        DictHelper.try_get_int(data, KEY_TIME_REDUCED, out temp_int);
        m_num_timer_reductions_applied = (byte)temp_int;
        // Only increases are added to NumNewTimerReductions, so going from 1 to 3 applied adds 2,
        // while a drop or the initial 255 adds nothing. The public setter lets callers reset the
        // counter.
        if (previous_num_timer_reductions_applied < m_num_timer_reductions_applied)
        {
            m_num_new_timer_reductions += (byte)(m_num_timer_reductions_applied - previous_num_timer_reductions_applied);
        }

        return true;
    }
    #endregion

    #region Interactions
    public void force_unlock_timer()
    {
        // Sends the same start request as start_unlock_timer but skips the locked,
        // already-unlocking and in-flight checks.
        RESTfulServerCallManager.send(
            RESTfulActionType.ChestStartChestTimer,
            get_chest_data(),
            on_start_timer_result);
    }

    public void start_unlock_timer()
    {
        // ChestManager is asked whether another ranked chest is already unlocking, so only one can
        // unlock at a time.
        if (!IsLocked || MonoBehaviourSingleton<ChestManager>.Instance.IsUnlockingRankedChest)//Dont allow multiple ranked chest locks
        {
            return;
        }

        if (!m_is_waiting_for_start_timer_response)
        {
            // Set before sending so repeated calls are ignored until on_start_timer_result clears
            // it.
            m_is_waiting_for_start_timer_response = true;

            RESTfulServerCallManager.send(
                RESTfulActionType.ChestStartChestTimer,
                get_chest_data(),
                on_start_timer_result);
        }
    }

    public void unlock_premium()
    {
        //Refuse early to prevent fake responses from server, and skip a round trip
        if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(PlayerResourceType.CurrencyPremium, UnlockCost))
        {
            return;
        }

        // Stays true until on_unlock_result runs, so the status event raised below already sees
        // the pending unlock.
        IsUnlockingWithPremium = true;

        RESTfulServerCallManager.send(
            RESTfulActionType.ChestUnlockChest,
            get_chest_data(),
            on_unlock_result);

        if (on_chest_ranked_status_change_event != null)
        {
            on_chest_ranked_status_change_event(this);
        }
    }
    #endregion

    protected override void on_open_complete()
    {
        ++NumOpened;
    }
    
    #region Callbacks
    private void on_start_timer_result(object obj)
    {
        // Cleared first so that a failed or invalid response still allows another attempt.
        m_is_waiting_for_start_timer_response = false;

        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(server_call, KEY_CHEST))
        {
            return;
        }

        // validate_response was given KEY_CHEST, so the chest entry is expected here; the
        // apply_data result is ignored and both events fire either way.
        IDictionary chest_data = server_call.ResponseData[KEY_CHEST] as IDictionary;
        apply_data(chest_data);

        if (on_chest_ranked_timer_started_event != null)
        {
            on_chest_ranked_timer_started_event(this);
        }

        if (on_chest_ranked_status_change_event != null)
        {
            on_chest_ranked_status_change_event(this);
        }
    }

    private void on_unlock_result(object obj)
    {
        IsUnlockingWithPremium = false;

        RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(server_call, KEY_CHEST))
        {
            return;
        }

        // Player resources in the response are applied before the chest, tagged with the chest
        // source.
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(server_call.ResponseData, PlayerResourceSource.Chest);

        IDictionary chest_data = server_call.ResponseData[KEY_CHEST] as IDictionary;
        if (apply_data(chest_data))
        {
            // Marked as skipped only when the chest data parsed.
            IsTimerSkipped = true;

            ExternalOfferManager offer_manager = MonoBehaviourSingleton<ExternalOfferManager>.Instance;
            bool no_upgrade = !CanUpgrade;
            bool no_more_videos_for_upgrade = (offer_manager.NumVideosAvailableChestUpgrade == 0);
            // True when the chest-upgrade video is not ready.
            bool has_video_product_available = !offer_manager.is_video_ready(ExternalOfferItemType.VideoChestUpgrade);
            // The chest opens at once if any of these holds: an upgrade offer is already pending,
            // the chest cannot upgrade, no upgrade videos remain, or the video is not ready.
            if (IsExternalOfferPendingUpgrade || no_upgrade || no_more_videos_for_upgrade || has_video_product_available) //Only if we don't want to show video product, auto-open.
            {
                open();
            }
            // Else, we let the player decide to either make a video purchase (IAP) or open the chest.
        }

        // Raised for every validated reply, whether or not the chest opened.
        if (on_chest_ranked_status_change_event != null)
        {
            on_chest_ranked_status_change_event(this);
        }
    }
    #endregion

    public override Dictionary<string, object> get_chest_data()
    {
        Dictionary<string, object> data = base.get_chest_data();
        // Server calls identify the ranked chest by its battle token in addition to the base
        // fields.
        data[KEY_BATTLE_TOKEN] = BattleToken;
        return data;
    }
}
