/*
 * Tracks the player's rewarded-video and offer-wall offers and keeps them in step with a REST
 * server and the AdSystem. A video request starts with show_video. It asks the server to add a
 * reward. on_video_add_reward_result then stores the returned offer as CurrentOffer and shows the
 * matching ad placement, or a simulated debug response. The AdSystem display and failure listeners
 * either start a confirmation timeout for that offer or cancel it. Reward data from get_rewards,
 * which runs from load or from REST notifications, is merged into Offers by apply; apply also ends
 * the timeout once the current video offer turns ReadyToConsume. Awake builds Offers and the
 * reverse placement map, and setup must run before any ad or server events are handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Tacticz;

//
// ExternalOfferManager
//
// Acts like a mini version of the entire AdSystem
// - Manages access to each external offers which should be displayed (ex tapjoy, ironsource)
// - Consolidates all ad interaction, handles calls, timeouts, server callbacks etc
//
using System.Linq;

public class ExternalOfferManager : MonoBehaviourSingleton<ExternalOfferManager>, IServerDataManager
{
    //
    // Static Constants
    // 
    private const float IS_VIDEO_CACHED_RESULT_VALID_SECONDS = 60f;
    /// <summary>
    /// Player-settings keys; these two values persist across sessions through the
    /// HasViewedOfferWall and LastShownOfferWallEvent properties.
    /// </summary>
    private const string SAVE_KEY_HAS_VIEWED_OFFER_WALL = "ExternalOffersManager::HasViewedOfferWall";
    private const string SAVE_KEY_LAST_SHOWN_OFFER_WALL_EVENT = "ExternalOffersManager::LastShownOfferWallEvent";
    /// <summary>
    /// Keys for request parameters sent to the server and for entries read back from its response
    /// dictionaries.
    /// </summary>
    private const string KEY_CHEST_SLOT = "chest_slot";
    private const string KEY_CHEST_TIME_REDUCTION = "chest_time_reduction";
    private const string KEY_CHEST_UPGRADE = "chest_upgrade";
    private const string KEY_END_TIME = "end_time";
    private const string KEY_EXTERNAL_OFFERS = "external_offers";
    private const string KEY_ITEM_NAME = "item_name";
    private const string KEY_LAST_RESET_TIME = "last_reset_time";
    private const string KEY_OFFER_TYPE = "offer_type";
    private const string KEY_REWARD_ID = "reward_id";
    private const string KEY_SHOP = "shop";
    private const string KEY_START_TIME = "start_time";
    private const string KEY_VIDEO = "video";
    private const string KEY_VIDEO_UNLOCK_LEVEL = "video_unlock_level";
    private const string KEY_VIDEOS_AVAILABLE = "videos_available";
    private const string KEY_VISIBLE_UNTIL = "visible_until";
    private const string KEY_WELCOME_BACK = "welcome_back";

    /// <summary>
    /// One shared 1.5 second wait instance is reused by every iteration of the ready-to-consume
    /// poll instead of creating a new one per yield.
    /// </summary>
    private static readonly WaitForSeconds WAIT_FOR_SECONDS_READY_TO_CONSUME_POLL = new WaitForSeconds(1.5f);

    //
    // Static Variables
    //
    private static readonly Dictionary<ExternalOfferItemType, string> ITEM_TYPE_TO_PLACEMENT_ID = new Dictionary<ExternalOfferItemType, string>(new EnumEqualityComparer<ExternalOfferItemType>())
    {
        { ExternalOfferItemType.VideoCurrencyPremium, "SHOP_VIDEO_CURRENCY_GEMS" },
        { ExternalOfferItemType.VideoCurrencySoft, "SHOP_VIDEO_CURRENCY_GOLD" },
        { ExternalOfferItemType.VideoCards, "SHOP_VIDEO_CARDS" },
        { ExternalOfferItemType.VideoChest, "SHOP_VIDEO_CHEST" },
        { ExternalOfferItemType.VideoChestUpgrade, "CHEST_VIDEO_CHEST_UPGRADE" },
        { ExternalOfferItemType.OfferWallCurrencyPremium, "SHOP_OFFERWALL_CURRENCY_GEMS" },
        { ExternalOfferItemType.WelcomeBackVideoCurrencyPremium, "WB_VIDEO_CURRENCY_GEMS" },
        { ExternalOfferItemType.WelcomeBackVideoCurrencySoft, "WB_VIDEO_CURRENCY_GOLD" },
        { ExternalOfferItemType.WelcomeBackVideoCards, "WB_VIDEO_CARDS" },
        { ExternalOfferItemType.WelcomeBackVideoChest, "WB_VIDEO_CHEST" },
        { ExternalOfferItemType.VideoChestTimerReduction, "CHEST_VIDEO_TIMER_REDUCTION" },
    };
    /// <summary>
    /// Reverse of ITEM_TYPE_TO_PLACEMENT_ID, built by transpose in Awake; it stays null until then,
    /// so placement lookups need Awake to have run. Every placement string in the forward table is
    /// distinct, so each one maps back to exactly one item type.
    /// </summary>
    private static Dictionary<string, ExternalOfferItemType> PLACEMENT_ID_TO_ITEM_TYPE = null;

    //
    // Events
    //
    public static event Action on_external_offers_add_started_event;
    /// <summary>
    /// Raised with false by external_offers_add_failed and with true once an add-reward response
    /// has produced an offer with a known placement.
    /// </summary>
    public static event Action<bool> on_external_offers_add_ended_event;
    public static event Action<List<ExternalOfferBase>> on_external_offers_consumed_event;
    public static event Action on_external_offers_updated_event;
    public static event Action on_external_offers_ready_to_consume_event;
    public static event Action on_external_offers_show_offer_wall_started_event;
    public static event Action<bool> on_external_offers_show_offer_wall_ended_event;
    public static event Action on_external_offers_show_video_started_event;
    public static event Action<bool> on_external_offers_show_video_ended_event;
    /// <summary>
    /// s2s started fires with the item type on every display of a known placement. s2s ended fires
    /// as (null, true) from apply when the current video offer becomes ReadyToConsume, or as
    /// (offer, false) when the confirmation timeout runs out first.
    /// </summary>
    public static event Action<ExternalOfferItemType> on_external_offers_s2s_started_event;
    public static event Action<ExternalOfferBase, bool> on_external_offers_s2s_ended_event;
    public static event Action on_offer_wall_show_cooldown_ended_event;
    /// <summary>
    /// Raised with false on every failed rewards response, and with true only on the first
    /// successful one, which is also the one that sets IsSetup.
    /// </summary>
    public event Action<IServerDataManager, bool> on_loaded_event;

    //
    // Editor Serialized Variables
    //
    [SerializeField] private DebugResponseSetting m_debug_offer_wall_show_setting;
    /// <summary>
    /// Simulated ad and server responses, used only in debug builds when the chosen Response is not
    /// Disabled; Awake decides the starting Response for each.
    /// </summary>
    [SerializeField] private DebugResponseSetting m_debug_offer_wall_s2s_setting;
    [SerializeField] private DebugResponseSetting m_debug_video_show_setting;
    [SerializeField] private DebugResponseSetting m_debug_video_s2s_setting;
    /// <summary>
    /// Read into m_wait_for_seconds_offer_wall_show_cooldown once in Awake. Later changes to this
    /// field still affect IsOfferWallCooldownActive, but not the delay before the cooldown-ended
    /// event.
    /// </summary>
    [SerializeField] private float m_offer_wall_show_cooldown = 1.5f;

    //
    // Member Variables
    //
    private bool m_get_rewards_on_next_level_up;
    /// <summary>
    /// Daily video counts per category, overwritten from the server's videos_available section by
    /// apply_videos_available.
    /// </summary>
    private int m_num_videos_available_chest_time_reduction;
    private int m_num_videos_available_chest_upgrade;
    private int m_num_videos_available_shop;
    private int m_num_videos_available_welcome_back;
    /// <summary>
    /// realtimeSinceStartup when the offer wall was last displayed. It starts at 0, so with a 1.5 s
    /// cooldown the wall is still blocked in the first 1.5 s after startup.
    /// </summary>
    private float m_offer_wall_show_time = 0f;
    /// <summary>
    /// Both arrays are indexed by the integer value of ExternalOfferItemType, so item types used
    /// with is_video_cached must have values below 15. Expiry times start at 0, which makes the
    /// first check for each type query the ad system.
    /// </summary>
    private readonly float[] m_expire_time_has_cached_incentivized = new float[15];
    private readonly bool[] m_has_cached_incentivized = new bool[15];
    /// <summary>
    /// The poll coroutine runs from setup until shutdown. The timeout coroutine starts when a video
    /// is displayed, and it is stopped by apply or clears its own handle when it finishes waiting.
    /// </summary>
    private Coroutine m_ready_to_consume_coroutine;
    private Coroutine m_timeout_coroutine;
    private int m_video_unlock_level;
    /// <summary>
    /// Built in setup from an AB variable and null before then. The offer wall cooldown wait is
    /// built in Awake instead.
    /// </summary>
    private WaitForSeconds m_wait_for_seconds_video_timeout;
    private WaitForSeconds m_wait_for_seconds_offer_wall_show_cooldown;

    //
    // Properties
    //
    public ExternalOfferBase CurrentOffer { get; private set; }
    /// <summary>
    /// Turned on only by the first successful rewards response, not by setup, and turned off again
    /// by shutdown.
    /// </summary>
    public bool IsSetup { get; private set; }
    public List<ExternalOfferBase> Offers { get; private set; }
    public DebugResponseSetting DebugOfferWallShowSetting { get { return m_debug_offer_wall_show_setting; } }
    public DebugResponseSetting DebugOfferWallS2SSetting { get { return m_debug_offer_wall_s2s_setting; } }
    public DebugResponseSetting DebugVideoShowSetting { get { return m_debug_video_show_setting; } }
    public DebugResponseSetting DebugVideoS2SSetting { get { return m_debug_video_s2s_setting; } }
    /// <summary>
    /// Both checks scan the whole Offers list on every read.
    /// </summary>
    public bool HasPendingChestUpgrade { get { return Offers.Any(x => x.ItemType == ExternalOfferItemType.VideoChestUpgrade && x.Status == ExternalOfferStatus.Pending); } }
    public bool HasPendingShopOffers { get { return Offers.Any(x => x.IsShopVideoOffer && x.Status == ExternalOfferStatus.Pending); } }
    /// <summary>
    /// Stored in player settings, so the flag survives restarts.
    /// </summary>
    public bool HasViewedOfferWall { get { return Main.PlayerSettingsManager.get_bool(SAVE_KEY_HAS_VIEWED_OFFER_WALL, false); } private set { Main.PlayerSettingsManager.set_bool(SAVE_KEY_HAS_VIEWED_OFFER_WALL, value); } }
    /// <summary>
    /// With the 1.5 s default and a display at time 100.0, a check at 101.0 gives 1.0 &lt; 1.5 and
    /// is active; a check at 101.6 is not.
    /// </summary>
    public bool IsOfferWallCooldownActive { get { return Time.realtimeSinceStartup - m_offer_wall_show_time < m_offer_wall_show_cooldown; } }
    /// <summary>
    /// Unit tests skip the wait for the chest, card, product and resource managers.
    /// </summary>
    public bool IsReadyToLoad { get { return Main.IsRunningUnitTests || (MonoBehaviourSingleton<ChestManager>.Instance.IsSetup && Main.CardManager.IsSetup && MonoBehaviourSingleton<ProductManager>.Instance.IsSetup && MonoBehaviourSingleton<PlayerResourceManager>.Instance.IsSetup); } }
    /// <summary>
    /// Calls is_video_cached without allowing the cached result, so every read queries the ad
    /// system and refreshes the 60 s cache for chest upgrades.
    /// </summary>
    public bool IsVideoChestUpgradeCached { get { var is_cached = is_video_cached(ExternalOfferItemType.VideoChestUpgrade); return is_cached; } }
    /// <summary>
    /// Holds the OfferWallEventStartTime of the offer wall product at the moment the wall was last
    /// displayed; it is 0 if the wall was never shown.
    /// </summary>
    public double LastShownOfferWallEvent { get { return Main.PlayerSettingsManager.get_double(SAVE_KEY_LAST_SHOWN_OFFER_WALL_EVENT, 0); } private set { Main.PlayerSettingsManager.set_double(SAVE_KEY_LAST_SHOWN_OFFER_WALL_EVENT, value); } }
    /// <summary>
    /// Counts offer-wall premium-currency offers that the server has marked ReadyToConsume.
    /// </summary>
    public int NumOfferWallPremiumOffersReadyToConsume { get { return Offers.FindAll(x => x.ItemType == ExternalOfferItemType.OfferWallCurrencyPremium && x.Status == ExternalOfferStatus.ReadyToConsume).Count; } }
    public int NumVideosAvailableChestTimeReduction { get { return m_num_videos_available_chest_time_reduction; } }
    public int NumVideosAvailableChestUpgrade { get { return m_num_videos_available_chest_upgrade; } }
    public int NumVideosAvailableShop { get { return m_num_videos_available_shop; } }
    public int NumVideosAvailableWelcomeBack { get { return m_num_videos_available_welcome_back; } }
    public int VideoUnlockLevel { get { return m_video_unlock_level; } }

    //
    // Debug Methods
    //
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_eliminate_daily_limit_cooldown()
    {
        // Calls to the debug methods are compiled only when DEBUG or UNITY_EDITOR is defined. This
        // one sets the server's last reset time to 0 so that the daily video limit resets, and it
        // does not listen for a response.
        var parameters = new Dictionary<string, object>
        {
            { KEY_LAST_RESET_TIME, 0 }
        };
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersSetLastResetTime, parameters);
    }

    /// <summary>
    /// Sends the chosen reward type as its integer value; the result handler only validates the
    /// response.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_reroll_shop_video_reward(ExternalOfferRewardType reward_type)
    {
        var parameters = new Dictionary<string, object>();
        parameters[KEY_REWARD_ID] = (int)reward_type;
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersRerollShopVideoReward, parameters, on_debug_reroll_shop_video_reward_result);
    }

    /// <summary>
    /// The server's reply carries the new welcome-back video, which the result handler passes on to
    /// ProductManager.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_reroll_welcome_back_video_reward(ExternalOfferRewardType reward_type)
    {
        var parameters = new Dictionary<string, object>();
        parameters[KEY_REWARD_ID] = (int)reward_type;
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersRerollWelcomeBackVideoReward, parameters, on_debug_reroll_welcome_back_video_reward_result);
    }

    /// <summary>
    /// The local Offers list is cleared only after the server confirms the reset; a failed call
    /// leaves it as it was.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_reset_all()
    {
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersResetAllRewards, null, on_debug_reset_all_result);
    }

    /// <summary>
    /// The result handler removes the matching local offers only after the server confirms the
    /// reset.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_reset_chest_upgrade_videos()
    {
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersResetChestVideos, null, on_debug_reset_chest_upgrade_videos_result);
    }

    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_reset_shop_offer_wall()
    {
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersResetShopOfferwall, null, on_debug_reset_shop_offer_wall_result);
    }

    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_reset_shop_videos()
    {
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersResetShopVideos, null, on_debug_reset_shop_videos_result);
    }

    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_set_offer_wall_date_time(DateTime start, DateTime end, DateTime visible_until)
    {
        var parameters = new Dictionary<string, object>();
        // All three times are sent as epoch values converted to strings.
        parameters[KEY_START_TIME] = start.to_epoch().ToString();
        parameters[KEY_END_TIME] = end.to_epoch().ToString();
        parameters[KEY_VISIBLE_UNTIL] = visible_until.to_epoch().ToString();
        RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersSetOfferwallDateTime, parameters, on_debug_set_offer_wall_date_time_result);
    }

    //
    // Public Methods
    //
    public bool consume_all(ExternalOfferItemType item_type)
    {
        // Matching offers are gathered into a separate list first and then handed to
        // ExternalOfferBase.consume together, so one consume covers every ready offer of that
        // type.
        var offers_to_consume = new List<ExternalOfferBase>();
        foreach (var external_offer in Offers)
        {
            if (external_offer.Status == ExternalOfferStatus.ReadyToConsume &&
                external_offer.ItemType == item_type)
            {
                offers_to_consume.Add(external_offer);
            }
        }

        if (offers_to_consume.Count == 0)
        {
            // Returns false without raising any event when no offer of this type is
            // ReadyToConsume.
            return false; // silent fail
        }

        // consume the offer
        ExternalOfferBase.consume(offers_to_consume);

        return true;
    }

    public ExternalOfferItemType get_item_type_from_placement(string placement)
    {
        ExternalOfferItemType result;
        // Placements that are not in the table, such as unknown provider placements, map to
        // Invalid; the display and failure listeners then skip both branches.
        if (PLACEMENT_ID_TO_ITEM_TYPE.TryGetValue(placement, out result))
        {
            return result;
        }
        return ExternalOfferItemType.Invalid;
    }
    
    public void get_rewards()
    {
        RESTfulServerCallManager.send(RESTfulActionType.ExternalOffersGetRewards, null, on_external_offers_get_rewards_result);
    }

    public bool is_video_cached(ExternalOfferItemType external_offer_item_type, bool allow_cached_result = false)
    {
        bool has_cached;

        // A stored answer is used only when the caller allows it and it is under 60 s old.
        // Example: a real query at unscaledTime 10 expires at 70, so an allowed call at 50 returns
        // the stored value and a call at 75 queries again. Any real query also refreshes the
        // cache. The item type must be a key in ITEM_TYPE_TO_PLACEMENT_ID.
        if (allow_cached_result && Time.unscaledTime < m_expire_time_has_cached_incentivized[(int)external_offer_item_type])
        {
            // use the cached value
            has_cached = m_has_cached_incentivized[(int)external_offer_item_type];
        }
        else
        {
            // query for real value
            has_cached = AdSystem.has_cached_incentivized(ITEM_TYPE_TO_PLACEMENT_ID[external_offer_item_type]);
            m_has_cached_incentivized[(int)external_offer_item_type] = has_cached;
            m_expire_time_has_cached_incentivized[(int)external_offer_item_type] = Time.unscaledTime + IS_VIDEO_CACHED_RESULT_VALID_SECONDS;
        }

        return has_cached;
    }

    /// <summary>
    /// Inidicates that the video is ready to show. Checks for cache if it has been enabled via AB variable
    /// </summary>
    /// <param name="external_offer_item_type">Video type</param>
    public bool is_video_ready(ExternalOfferItemType external_offer_item_type, bool allow_cached_result = false)
    {
        // If the AB variable does not require a cache, the video counts as ready and the ad system
        // is not queried at all, because the check short-circuits.
        bool is_ready = ABVariables.VIDEO_CACHE_REQUIRED.Value == false || is_video_cached(external_offer_item_type, allow_cached_result);

        return is_ready;
    }

    /// <summary>
    /// Example with a 1800 s reduction: 3600 s remaining gives VideoSpeedUp, while 1200 s or
    /// exactly 1800 s remaining gives VideoOpenNow. If no video can be shown, the result is always
    /// CurrencyPremium.
    /// </summary>
    public static ChestExpediteType get_chest_expedite_type(bool can_show_video, uint timer_reduction_seconds, double unlock_seconds_remaining)
    {
        ChestExpediteType result;
        if (can_show_video)
        {
            // if the unlock remaining time is over the max video time reduction,
            // display the currency option
            if (timer_reduction_seconds < unlock_seconds_remaining)
            {
                // speed up
                result = ChestExpediteType.VideoSpeedUp;
            }
            else
            {
                // free unlock
                result = ChestExpediteType.VideoOpenNow;
            }
        }
        else
        {
            result = ChestExpediteType.CurrencyPremium;
        }

        return result;
    }

    public ChestExpediteType get_chest_expedite_type(ChestRanked chest)
    {
        // might show a video expedite and premium currency expedite, return weather or not we can show videos
        var can_show_video = show_video_chest_timer_reduction(chest, true) == ShowVideoChestTimerReductionGates.None;

        var result = get_chest_expedite_type(can_show_video, MonoBehaviourSingleton<ChestManager>.Instance.TimerReductionSeconds, chest.UnlockSecondsRemaining);
        return result;
    }

    /// <summary>
    /// Does nothing once setup is done or while the chest, card, product or resource managers are
    /// not ready; the result is reported through on_loaded_event.
    /// </summary>
    public void load()
    {
        if (!IsSetup && IsReadyToLoad)
        {
            get_rewards();
        }
    }

    public void setup()
    {
        // This guard uses IsSetup, which turns true only after a successful rewards response, not
        // after the subscriptions below.
        if (IsSetup)
        {
            return; // no-op
        }

        AdSystem.OnIncentivizedDisplayedEvent += on_incentivized_displayed_listener;
        AdSystem.OnIncentivizedFailedEvent += on_incentivized_failed_listener;
        ExternalOfferBase.on_external_offers_debug_force_status_to_ready_to_consume_event += on_external_offers_debug_force_status_to_ready_to_consume_listener;
        ExternalOfferBase.on_external_offers_debug_set_auto_reward_time_result_event += on_external_offers_debug_set_auto_reward_time_result_listener;
        ExternalOfferBase.on_external_offers_cancelled_event += on_external_offers_cancelled_listener;
        ExternalOfferBase.on_external_offers_consumed_event += on_external_offers_consumed_listener;
        PlayerResourceManager.on_player_level_up_event += on_player_level_up_listener;
        PlayerResourceManager.on_player_level_up_finished_event += on_player_level_up_finished_listener;
        RESTfulNotificationManager.on_get_restful_notifications_event += on_get_restful_notifications_listener;
        
        // Starts the endless 1.5 s poll that raises the ready-to-consume event; shutdown stops it.
        m_ready_to_consume_coroutine = StartCoroutine(offer_ready_to_consume_coroutine());
        
        // The video confirmation timeout reads the AB variable once, at setup.
        m_wait_for_seconds_video_timeout = new WaitForSeconds(ABVariables.VIDEO_CONFIRMATION_TIMEOUT.Value);
    }

    public void shutdown()
    {
        // Clears local offers, unsubscribes the listeners, stops the poll and resets IsSetup, so a
        // later load fetches rewards from the server again.
        Offers.Clear();

        AdSystem.OnIncentivizedDisplayedEvent -= on_incentivized_displayed_listener;
        AdSystem.OnIncentivizedFailedEvent -= on_incentivized_failed_listener;
        ExternalOfferBase.on_external_offers_debug_force_status_to_ready_to_consume_event -= on_external_offers_debug_force_status_to_ready_to_consume_listener;
        ExternalOfferBase.on_external_offers_debug_set_auto_reward_time_result_event -= on_external_offers_debug_set_auto_reward_time_result_listener;
        ExternalOfferBase.on_external_offers_cancelled_event -= on_external_offers_cancelled_listener;
        ExternalOfferBase.on_external_offers_consumed_event -= on_external_offers_consumed_listener;
        PlayerResourceManager.on_player_level_up_event -= on_player_level_up_listener;
        PlayerResourceManager.on_player_level_up_finished_event -= on_player_level_up_finished_listener;
        RESTfulNotificationManager.on_get_restful_notifications_event -= on_get_restful_notifications_listener;
        
        if (m_ready_to_consume_coroutine != null)
        {
            StopCoroutine(m_ready_to_consume_coroutine);
            m_ready_to_consume_coroutine = null;
        }

        m_get_rewards_on_next_level_up = false;
        IsSetup = false;
    }
    
    public void show_offer_wall()
    {
        // Calls during the cooldown are ignored without raising the started event.
        if (IsOfferWallCooldownActive)
        {
            return;
        }
        
        if (on_external_offers_show_offer_wall_started_event != null)
        {
            on_external_offers_show_offer_wall_started_event();
        }

        // In a debug build with a simulated response chosen, the server is asked to add a fake
        // offer-wall reward; its result then runs the simulated display in place of the real ad.
        if (Debug.isDebugBuild &&
            m_debug_offer_wall_show_setting.Response != EditorAutoResponseType.Disabled)
        {
            // pop fake offer from server
            var parameters = new Dictionary<string, object>
            {
                { KEY_ITEM_NAME, (int)ExternalOfferItemType.OfferWallCurrencyPremium },
                { KEY_OFFER_TYPE, (int)ExternalOfferType.OfferWall }
            };
            RESTfulServerCallManager.send(RESTfulActionType.ExternalOffersAddReward, parameters, debug_on_offer_wall_add_reward_result);
        }
        else
        {
            // The real path shows the offer-wall placement, and the AdSystem display or failure
            // listener handles the outcome.
            AdSystem.show_incentivized(ITEM_TYPE_TO_PLACEMENT_ID[ExternalOfferItemType.OfferWallCurrencyPremium]);
        }
    }

    /// <summary>
    /// Nothing is shown here: the server is first asked to add a pending reward, and
    /// on_video_add_reward_result shows the ad only if that succeeds.
    /// </summary>
    public void show_video(ExternalOfferItemType item_type, string chest_index = null)
    {
        if (on_external_offers_add_started_event != null)
        {
            on_external_offers_add_started_event();
        }

        var parameters = new Dictionary<string, object>();
        parameters[KEY_ITEM_NAME] = (int)item_type;
        parameters[KEY_OFFER_TYPE] = (int)ExternalOfferType.Video;
        
        // Timer reduction and upgrade both use chest slot index
        if (item_type == ExternalOfferItemType.VideoChestUpgrade ||
            item_type == ExternalOfferItemType.VideoChestTimerReduction)
        {
            // Only the chest upgrade and timer reduction types send a slot; the other types leave
            // the key out.
            parameters[KEY_CHEST_SLOT] = chest_index;
        }
        
        RESTfulServerCallManager.send(RESTfulActionType.ExternalOffersAddReward, parameters, on_video_add_reward_result);
    }
    
    public bool show_video_chest_upgrade(ChestRanked chest, bool is_preview = false)
    {
        // is_pending is true when the chest has no pending upgrade, and is_ready_to_unlock is true
        // when the chest is not locked; all four conditions must hold.
        var is_valid_level = chest.CanUpgrade;
        var is_pending = !chest.IsExternalOfferPendingUpgrade;
        var is_ready_to_unlock = !chest.IsLocked;
        // The cached answer is not allowed here, so the ad system is queried each time a cache is
        // required.
        var is_cached = is_video_ready(ExternalOfferItemType.VideoChestUpgrade);

        var is_VALID = is_valid_level && is_pending && is_ready_to_unlock && is_cached;
        // Preview callers get the same validity answer without starting a video.
        if (is_VALID && !is_preview)
        {
            show_video(ExternalOfferItemType.VideoChestUpgrade, chest.Index);
        }
        return is_VALID;
    }

    public ShowVideoChestTimerReductionGates show_video_chest_timer_reduction(ChestRanked chest, bool is_preview = false)
    {
        // save processing time by having these variables up front
        var cm = MonoBehaviourSingleton<ChestManager>.Instance;
        var player = Main.PlayerProfileManager.LocalProfile;
        var tut = MonoBehaviourSingleton<TutorialManager>.Instance;

        ShowVideoChestTimerReductionGates results = ShowVideoChestTimerReductionGates.None;

        if (!cm.TimerReductionActive) results |= ShowVideoChestTimerReductionGates.TimerReductionInactive;
        if (player.Level < VideoUnlockLevel) results |= ShowVideoChestTimerReductionGates.LevelTooLow;
        if (chest.IsTutorialChest) results |= ShowVideoChestTimerReductionGates.TutorialChest;
        if (!tut.has_completed_tutorial<TutorialUnlockedMultiplayer>()) results |= ShowVideoChestTimerReductionGates.MultiplayerLocked;
        // Preview passes true for allow_cached_result, so UI checks may reuse a cached answer
        // under 60 s old, while a real request always queries the ad system.
        if (!is_video_ready(ExternalOfferItemType.VideoChestTimerReduction, is_preview)) results |= ShowVideoChestTimerReductionGates.NoVideoCached;
        if (NumVideosAvailableChestTimeReduction < 1) results |= ShowVideoChestTimerReductionGates.DailyLimitReached;
        if (chest.NumTimerReductionsRemaining < 1) results |= ShowVideoChestTimerReductionGates.MaxReductionsReached;
        if (!cm.IsUnlockingRankedChest) results |= ShowVideoChestTimerReductionGates.NoUnlocksInProgress;
        if (chest.IsExternalOfferPendingTimerReduction) results |= ShowVideoChestTimerReductionGates.PendingReduction;
        if (!chest.CanReduceTime) results |= ShowVideoChestTimerReductionGates.ServerCannotReduce;

        // no gate blocked
        if (results == ShowVideoChestTimerReductionGates.None && !is_preview)
        {
            // The video is requested only when no gate blocks it and the call is not a preview.
            show_video(ExternalOfferItemType.VideoChestTimerReduction, chest.Index);
        }

        return results;
    }

    //
    // Server Callbacks
    //
    private void on_debug_reroll_shop_video_reward_result(object obj)
    {
        // The response is only validated; nothing local changes.
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        // currently does nothing
    }

    private void on_debug_reroll_welcome_back_video_reward_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        Dictionary<string, object> video_reward;
        // The video entry from the response, if present, is handed to ProductManager to rebuild
        // the welcome-back video offer.
        DictHelper.try_get_object(call.ResponseData, KEY_VIDEO, out video_reward, false);
        MonoBehaviourSingleton<ProductManager>.Instance.setup_welcome_back_video_offer(video_reward);
    }

    private void on_debug_reset_all_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        // clear all offers
        Offers.Clear();
    }

    private void on_debug_reset_chest_upgrade_videos_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        // The local chest upgrade offers are dropped only after the server confirms the reset.
        Offers.RemoveAll(x => x.ItemType == ExternalOfferItemType.VideoChestUpgrade);
    }
    
    private void on_debug_reset_shop_offer_wall_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        // All offer-wall offers are removed, whatever their item type.
        Offers.RemoveAll(x => x.OfferType == ExternalOfferType.OfferWall);
    }

    private void on_debug_reset_shop_videos_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        // Removes every offer flagged as a shop video offer, whatever its status.
        Offers.RemoveAll(x => x.IsShopVideoOffer);
    }

    private void on_debug_set_offer_wall_date_time_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        // currently does nothing
    }

    /// <summary>
    /// Used by each failure branch of the video add: it cancels the current offer if there is one,
    /// clears it, and reports the failure once.
    /// </summary>
    private void external_offers_add_failed()
    {
        if (CurrentOffer != null)
        {
            CurrentOffer.cancel();
            CurrentOffer = null;
        }

        if (on_external_offers_add_ended_event != null)
        {
            on_external_offers_add_ended_event(false);
        }
    }

    private void on_video_add_reward_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            external_offers_add_failed();
            return;
        }

        // affected offer
        CurrentOffer = apply(call.ResponseData, true);
        // apply with offer_added returns the first offer in the response's external_offers
        // section. It returns null when that section is missing or empty, and that also counts as
        // a failure.
        if (CurrentOffer == null)
        {
            external_offers_add_failed();
            return;
        }
        // Applies the full response to the offer after apply has created or populated it.
        CurrentOffer.apply_data(call.ResponseData);

        string placement_id;
        // An item type with no placement cannot be shown, so the new offer is cancelled through
        // the failure path.
        if (!ITEM_TYPE_TO_PLACEMENT_ID.TryGetValue(CurrentOffer.ItemType, out placement_id))
        {
            external_offers_add_failed();
            return;
        }

        // we do NOT use the dict response data, just the placement and display the video
        if (on_external_offers_add_ended_event != null)
        {
            // Reports the server add as successful before the ad is shown; the outcome of the
            // display comes later through the show_video_ended event.
            on_external_offers_add_ended_event(true);
        }

        if (on_external_offers_show_video_started_event != null)
        {
            on_external_offers_show_video_started_event();
        }

        // In a debug build with a simulated video response chosen, the AdSystem is skipped and the
        // chosen success or failure is scheduled.
        if (Debug.isDebugBuild &&
            m_debug_video_show_setting.Response != EditorAutoResponseType.Disabled)
        {
            // editor will automatically fail/succeed video
            editor_response(m_debug_video_show_setting, editor_response_show_video_success, editor_response_show_video_failed);
        }
        else
        {
            AdSystem.show_incentivized(placement_id);
        }
    }

    /// <summary>
    /// Debug-only counterpart of the video path for the offer wall. An invalid response or a
    /// missing offer ends it without raising any event.
    /// </summary>
    private void debug_on_offer_wall_add_reward_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            return;
        }

        // affected offer
        CurrentOffer = apply(call.ResponseData, true);
        if (CurrentOffer == null)
        {
            return;
        }
        CurrentOffer.apply_data(call.ResponseData);

        editor_response(m_debug_offer_wall_show_setting, editor_response_show_offer_wall_success, editor_response_show_offer_wall_failed);
    }

    /// <summary>
    /// Schedules the success or failure callback after 3 s, 10 s or the video confirmation timeout,
    /// depending on the setting. Disabled matches no case, so nothing is scheduled.
    /// </summary>
    private void editor_response(DebugResponseSetting setting, Action success_callback, Action failure_callback)
    {
        switch (setting.Response)
        {
            case EditorAutoResponseType.Success3Sec:
                GameHelper.wait_to_call(this, success_callback, 3.0f, false);
                break;

            case EditorAutoResponseType.Failure3Sec:
                GameHelper.wait_to_call(this, failure_callback, 3.0f, false);
                break;

            case EditorAutoResponseType.Success10Sec:
                GameHelper.wait_to_call(this, success_callback, 10.0f, false);
                break;

            case EditorAutoResponseType.Failure10Sec:
                GameHelper.wait_to_call(this, failure_callback, 10.0f, false);
                break;

            case EditorAutoResponseType.FailureLPV:
                GameHelper.wait_to_call(this, failure_callback, ABVariables.VIDEO_CONFIRMATION_TIMEOUT.Value, false);
                break;
        }
    }

    private void editor_response_show_offer_wall_failed()
    {
        FlyoffManager.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>("[c][FF00FF](DEBUG)[-][/c] OFFERWALL FAILED!");
        // Uses the same failure listener the AdSystem would call, so the simulated path reaches
        // the same state as a real failure.
        on_incentivized_failed_listener("Tapjoy", "SHOP_OFFERWALL_CURRENCY_GEMS");
    }

    private void editor_response_show_offer_wall_success()
    {
        // pretend it showed
        FlyoffManager.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>("[c][FF00FF](DEBUG)[-][/c] OFFERWALL SHOWN!");
        // Uses the same display listener as a real ad, which starts the cooldown and records the
        // view. It then schedules the simulated server-to-server response, which only shows a text
        // flyoff.
        on_incentivized_displayed_listener("Tapjoy", "SHOP_OFFERWALL_CURRENCY_GEMS");

        editor_response(m_debug_offer_wall_s2s_setting, editor_response_s2s_success, null);
    }

    private void editor_response_show_video_failed()
    {
        FlyoffManager.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>("[c][FF00FF](DEBUG)[-][/c] VIDEO FAILED!");
        // Needs CurrentOffer to still be set when the scheduled callback fires, because its item
        // type selects the placement.
        on_incentivized_failed_listener("IronSource", ITEM_TYPE_TO_PLACEMENT_ID[CurrentOffer.ItemType]);
    }

    private void editor_response_show_video_success()
    {
        // pretend it showed
        FlyoffManager.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>("[c][FF00FF](DEBUG)[-][/c] VIDEO SHOWN!");
        // Like a real display, this starts the confirmation timeout for CurrentOffer before the
        // simulated server-to-server response is scheduled.
        on_incentivized_displayed_listener("IronSource", ITEM_TYPE_TO_PLACEMENT_ID[CurrentOffer.ItemType]);

        editor_response(m_debug_video_s2s_setting, editor_response_s2s_success, editor_response_s2s_failed);
    }

    private void editor_response_s2s_failed()
    {
        FlyoffManager.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>("[c][FF00FF](DEBUG)[-][/c] S2S TIMEOUT!");
    }

    private void editor_response_s2s_success()
    {
        FlyoffManager.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>("[c][FF00FF](DEBUG)[-][/c] S2S SUCCESS!");
    }
    
    /// <summary>
    /// Handles every rewards fetch, whether from load or from a notification poll.
    /// </summary>
    private void on_external_offers_get_rewards_result(object obj)
    {
        var call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call))
        {
            // notify anyway so manager can retry
            if (on_loaded_event != null)
            {
                on_loaded_event(this, false);
            }
            return;
        }

        // setup offers
        apply(call.ResponseData);
        // Updates the player level needed for videos; on_player_level_up_listener compares
        // level-ups against it.
        DictHelper.try_get_int(call.ResponseData, KEY_VIDEO_UNLOCK_LEVEL, out m_video_unlock_level, true);

        //the next poll will be TTL + now();
        MonoBehaviourSingleton<RESTfulNotificationManager>.Instance.timestamp_notification(RESTfulNotificationTypes.ExternalRewards, call);

        // Only the first successful response marks the manager as set up and raises
        // on_loaded_event; later polls only merge data and raise the updated event.
        if (!IsSetup)
        {
            IsSetup = true;
            if (on_loaded_event != null)
            {
                on_loaded_event(this, true);
            }
        }
    }

    //
    // Private Methods
    //
    private ExternalOfferBase apply(Dictionary<string, object> data, bool offer_added = false)
    {
        // Both the offers and videos_available sections are optional, and each is applied only if
        // present. Null data returns null without raising the updated event.
        if (data == null)
        {
            return null;
        }

        ExternalOfferBase result = null;

        if (data.ContainsKey(KEY_EXTERNAL_OFFERS))
        {
            result = apply_offers(data[KEY_EXTERNAL_OFFERS] as IDictionary, offer_added);
        }

        if (data.ContainsKey(KEY_VIDEOS_AVAILABLE))
        {
            apply_videos_available(data[KEY_VIDEOS_AVAILABLE] as IDictionary);
        }

        // A current video offer that is now ReadyToConsume means the server confirmed the reward
        // before the timeout, so the timeout stops and s2s ended is raised as (null, true).
        if (CurrentOffer != null &&
            CurrentOffer.OfferType == ExternalOfferType.Video &&
            CurrentOffer.Status == ExternalOfferStatus.ReadyToConsume)
        {
            if (m_timeout_coroutine != null)
            {
                StopCoroutine(m_timeout_coroutine);
                m_timeout_coroutine = null;
            }

            if (on_external_offers_s2s_ended_event != null)
            {
                on_external_offers_s2s_ended_event(null, true);
            }
        }

        // notifier
        if (on_external_offers_updated_event != null)
        {
            // Raised on every apply with non-null data, even when no offer changed.
            on_external_offers_updated_event();
        }

        return result;
    }

    /// <summary>
    /// Offers are matched by ID: a known ID updates the existing object in place, and an unknown ID
    /// is created and appended before it is populated. For example, response IDs a and b with only
    /// a in the list update a and add b.
    /// </summary>
    private ExternalOfferBase apply_offers(IDictionary data, bool offer_added)
    {
        if (data == null)
        {
            return null;
        }

        foreach (DictionaryEntry dict_entry in data)
        {
            string id = dict_entry.Key as string;
            var external_offer_data = dict_entry.Value as IDictionary;

            var offer = Offers.FirstOrDefault(x => x.ID == id);
            if (offer == null)
            {
                // create and append
                offer = ExternalOfferBase.create(id, external_offer_data);
                Offers.Add(offer);
            }
            offer.populate(id, external_offer_data);

            if (offer_added)
            {
                // With offer_added set, the method returns after the first entry, so later entries
                // in the same response are not merged.
                return offer;
            }
        }

        return null;
    }

    private void apply_videos_available(IDictionary data)
    {
        if (data == null)
        {
            return;
        }

        // Each category count is read separately from the videos_available section.
        DictHelper.try_get_int(data, KEY_CHEST_TIME_REDUCTION, out m_num_videos_available_chest_time_reduction, false);
        DictHelper.try_get_int(data, KEY_CHEST_UPGRADE, out m_num_videos_available_chest_upgrade, false);
        DictHelper.try_get_int(data, KEY_SHOP, out m_num_videos_available_shop, false);
        DictHelper.try_get_int(data, KEY_WELCOME_BACK, out m_num_videos_available_welcome_back, false);
    }

    //
    // Event Listeners
    //
    private void on_incentivized_displayed_listener(string provider, string placement)
    {
        // A video display starts the confirmation timeout for CurrentOffer. An offer-wall display
        // records the view, saves the event start time and starts the cooldown.
        var item_type = get_item_type_from_placement(placement);

        if (ExternalOfferBase.is_video(item_type))
        {
            // If CurrentOffer is null, the coroutine ends at once without raising any event.
            m_timeout_coroutine = StartCoroutine(offer_timeout_coroutine(CurrentOffer));

            if (on_external_offers_show_video_ended_event != null)
            {
                on_external_offers_show_video_ended_event(true);
            }
        }
        else if (ExternalOfferBase.is_offer_wall(item_type))
        {
            if (!HasViewedOfferWall)
            {
                HasViewedOfferWall = true;
            }
            var offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
            if (offer_wall != null)
            {
                LastShownOfferWallEvent = offer_wall.OfferWallEventStartTime;
            }

            // Starts the cooldown that IsOfferWallCooldownActive checks and that the cooldown
            // coroutine announces when it ends.
            m_offer_wall_show_time = Time.realtimeSinceStartup;
            StartCoroutine(offer_wall_show_cooldown_coroutine());

            if (on_external_offers_show_offer_wall_ended_event != null)
            {
                on_external_offers_show_offer_wall_ended_event(true);
            }
        }

        // Any known placement signals that the game is now waiting for the server to confirm the
        // reward.
        if (item_type != ExternalOfferItemType.Invalid &&
            on_external_offers_s2s_started_event != null)
        {
            on_external_offers_s2s_started_event(item_type);
        }
    }

    private void on_incentivized_failed_listener(string provider, string placement)
    {
        var item_type = get_item_type_from_placement(placement);

        // A failed video cancels and clears the current offer. A failed offer wall keeps its state
        // so it can be checked later.
        if (ExternalOfferBase.is_video(item_type))
        {
            if (CurrentOffer != null)
            {
                CurrentOffer.cancel();
                CurrentOffer = null;
            }

            if (on_external_offers_show_video_ended_event != null)
            {
                on_external_offers_show_video_ended_event(false);
            }
        }
        else if (ExternalOfferBase.is_offer_wall(item_type))
        {
            // don't cancel the offer wall because we want to check on it when we come back
            if (on_external_offers_show_offer_wall_ended_event != null)
            {
                on_external_offers_show_offer_wall_ended_event(false);
            }
        }
    }

    /// <summary>
    /// Each of these listeners passes the server data straight to apply, so the same merge and
    /// events follow.
    /// </summary>
    private void on_external_offers_debug_force_status_to_ready_to_consume_listener(Dictionary<string, object> data)
    {
        apply(data);
    }

    private void on_external_offers_debug_set_auto_reward_time_result_listener(Dictionary<string, object> data)
    {
        apply(data);
    }

    private void on_external_offers_cancelled_listener(Dictionary<string, object> data)
    {
        apply(data);
    }

    private void on_external_offers_consumed_listener(List<ExternalOfferBase> offers, Dictionary<string, object> data)
    {
        // The data is applied before the empty check, so counts and statuses update even when no
        // offers were consumed.
        apply(data);

        // An empty list raises no consumed event.
        if (offers.Count == 0)
        {
            return;
        }

        // push the first to the raw object. asycn may occur given object consume timing issue
        var first = offers.first();
        first.apply_data(data);

        if (on_external_offers_consumed_event != null)
        {
            on_external_offers_consumed_event(offers);
        }
    }

    private void on_player_level_up_listener(PlayerUpgradingData event_data)
    {
        // Example with an unlock level of 5: a level-up from 4 to 5 or from 3 to 7 sets the flag,
        // but one from 5 to 6 does not.
        if (event_data.PlayerLevelOld < m_video_unlock_level &&
            m_video_unlock_level <= event_data.PlayerLevelNew)
        {
            m_get_rewards_on_next_level_up = true;
        }
    }

    private void on_player_level_up_finished_listener()
    {
        // Forces an immediate poll of chests and external rewards, so newly unlocked video offers
        // show up without waiting for the next scheduled poll.
        if (m_get_rewards_on_next_level_up)
        {
            m_get_rewards_on_next_level_up = false;

            // if we have just unlocked external offers, poll for them
            MonoBehaviourSingleton<RESTfulNotificationManager>.Instance.force_poll(
                RESTfulNotificationTypes.Chests | RESTfulNotificationTypes.ExternalRewards);
        }
    }

    private void on_get_restful_notifications_listener(RESTfulNotificationsEventData data)
    {
        // Rewards are fetched only when the notification batch includes external rewards.
        if (data.has_notification(RESTfulNotificationTypes.ExternalRewards))
        {
            get_rewards();
        }
    }

    //
    // Coroutines
    //
    private IEnumerator offer_ready_to_consume_coroutine()
    {
        // Raises the event every 1.5 s for as long as any video offer is ReadyToConsume, not just
        // once, until shutdown stops the loop.
        while (true)
        {
            if (Offers.Any(x => x.OfferType == ExternalOfferType.Video &&
                                x.Status == ExternalOfferStatus.ReadyToConsume)) {

                if (on_external_offers_ready_to_consume_event != null)
                {
                    on_external_offers_ready_to_consume_event();
                }
            }

            yield return WAIT_FOR_SECONDS_READY_TO_CONSUME_POLL;
        }
    }

    private IEnumerator offer_wall_show_cooldown_coroutine()
    {
        // Waits the cooldown value read in Awake, then announces that the offer wall can be shown
        // again.
        yield return m_wait_for_seconds_offer_wall_show_cooldown;

        if (on_offer_wall_show_cooldown_ended_event != null)
        {
            on_offer_wall_show_cooldown_ended_event();
        }
    }

    /// <summary>
    /// Runs after a video display. If the server has not confirmed within the timeout, it raises
    /// s2s ended as (offer, false); offers with a short auto-award threshold are then consumed
    /// directly.
    /// </summary>
    private IEnumerator offer_timeout_coroutine(ExternalOfferBase offer)
    {
        // if there is not an external offer provided, then there is nothing to do here
        if (offer == null)
        {
            yield break;
        }

        // wait until the video times out
        yield return m_wait_for_seconds_video_timeout;
        m_timeout_coroutine = null;

        if (on_external_offers_s2s_ended_event != null)
        {
            on_external_offers_s2s_ended_event(offer, false);
        }

        // apply a short award threshold if required
        if (offer.UsesShortAutoAwardThreshold)
        {
            // dynamically pick a timeout, closest to the threshold
            float seconds_to_wait = offer.SecondsUntilAutoAward + 0.5f;
            if (seconds_to_wait > 5f)
            {
                seconds_to_wait = 5f;
            }

            float wait_end = Time.unscaledTime + seconds_to_wait;

            // Uses unscaled time, so a changed time scale does not stretch or shrink the wait.
            while (Time.unscaledTime < wait_end)
            {
                yield return null;
            }

            // after waiting, consume the offer ignoring the time threshold
            offer.consume(true);
        }
    }

    //
    // MonoBehaviour Events
    //
    void Awake()
    {
        // Registers this instance as the singleton before anything else uses it.
        MonoBehaviourSingleton<ExternalOfferManager>.Instance = this;

        Offers = new List<ExternalOfferBase>();

        // The cooldown wait is built once here from the serialized value.
        m_wait_for_seconds_offer_wall_show_cooldown = new WaitForSeconds(m_offer_wall_show_cooldown);

        // Placement lookups in the ad listeners depend on this map.
        PLACEMENT_ID_TO_ITEM_TYPE = ITEM_TYPE_TO_PLACEMENT_ID.transpose();

        // In the editor every simulated response is set to succeed after 3 s. In other builds each
        // one starts at the first entry of its list.
        if (Application.isEditor)
        {
            // force success on editor
            m_debug_offer_wall_show_setting.Response = EditorAutoResponseType.Success3Sec;
            m_debug_offer_wall_s2s_setting.Response = EditorAutoResponseType.Success3Sec;
            m_debug_video_show_setting.Response = EditorAutoResponseType.Success3Sec;
            m_debug_video_s2s_setting.Response = EditorAutoResponseType.Success3Sec;
        }
        else
        {
            // default to the first response type
            m_debug_offer_wall_show_setting.Response = m_debug_offer_wall_show_setting.ResponseList.first();
            m_debug_offer_wall_s2s_setting.Response = m_debug_offer_wall_s2s_setting.ResponseList.first();
            m_debug_video_show_setting.Response = m_debug_video_show_setting.ResponseList.first();
            m_debug_video_s2s_setting.Response = m_debug_video_s2s_setting.ResponseList.first();
        }
    }

    //
    // Helpers/Types
    //
    [Serializable]
    public class DebugResponseSetting
    {
        /// <summary>
        /// Unity serializes the ResponseList field but not the Response property, so Response is
        /// set in Awake and then changed by increment.
        /// </summary>
        public List<EditorAutoResponseType> ResponseList;
        public EditorAutoResponseType Response { get; set; }

        public void increment()
        {
            // Cycles through the list and wraps around. Example: with [Disabled, Success3Sec,
            // Failure3Sec] and Response at Failure3Sec, the index is 2, which equals Count - 1, so
            // Response becomes Disabled. A Response missing from the list gives -1, so Response
            // becomes the first entry.
            var index = ResponseList.IndexOf(Response);
            var next_index = (index == ResponseList.Count - 1) ? 0 : index + 1;
            Response = ResponseList[next_index];
        }
    }

    /// <summary>
    /// Disabled skips simulation; FailureLPV fails after the video confirmation timeout instead of
    /// a fixed delay.
    /// </summary>
    public enum EditorAutoResponseType
    {
        Disabled = 0,
        Success3Sec = 1,
        Success10Sec = 2,
        Failure3Sec = 3,
        Failure10Sec = 4,
        FailureLPV = 5
    }

}
