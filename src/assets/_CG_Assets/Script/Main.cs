/*
 * Boots the game, owns its shared static state and drives it through startup, server data loading,
 * saving and app pause, resume and quit. Start reads saved play time, seeds the clock with device
 * UTC, bumps the session, subscribes listeners and builds the global managers, then
 * finalize_start_coroutine sets up the UI, makes sure local save data is loaded, starts the
 * periodic save loop and logs in. A successful login sets up every server data manager and loads
 * them in waves: each success rescans for managers that have become ready, until progress reaches
 * the total and on_server_data_loaded_event(true) fires. Update advances the clock from the last
 * set_time each frame and tracks the daily reset at 04:00 UTC. World pause is a list of requester
 * behaviours, and the world counts as paused while any of them is alive and active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CoreTech.NativeUtilities;
using UnitTest;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Awake assigns Instance, and most members are static, so the game relies on a single Main in the
/// scene.
/// </summary>
public class Main : MonoBehaviourSingleton<Main>
{
    public const string GAME_NAME = "Tacticz";
    /// <summary>
    /// 10e307 is 1e308, just under the largest finite double of about 1.797e308.
    /// </summary>
    public const double MAX_VALUE = 10e307;
    public const string FEEDBACK_EMAIL = "mailto" + ":" + "support@tacticz.example?subject=ClashTactics&body=Support";
    /// <summary>
    /// Worked values: 1440 minutes per day, 3600 seconds per hour, 86400 seconds per day and 604800
    /// seconds per week.
    /// </summary>
    public const int MINUTES_IN_DAY = 24 * 60;
    public const int SECONDS_IN_HOUR = 60 * 60;
    public const int SECONDS_IN_DAY = 24 * SECONDS_IN_HOUR;
    public const int SECONDS_IN_WEEK = 7 * SECONDS_IN_DAY;
    /// <summary>
    /// The same "Main::" keys are used both in the local SaveSystem and in PlayerSettingsManager,
    /// which is how play time and session counts are mirrored between them.
    /// </summary>
    public const string SAVE_KEY_PLAY_TIME_SECONDS = "Main::PlayTimeSeconds";
    public const string SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL = "Main::PlayTimeSecondsThisLevel";
    private const string APP_URL_IOS = "";
    private const string APP_URL_AMAZON = "";
    private const string APP_URL_GOOGLE = "https://play.google.com/store/apps/details?id=com.example.tacticz";
    private const string MARKET_URL_GOOGLE = "https://play.google.com/store/apps/details?id=com.example.tacticz";
    private const string SAVE_KEY_APP_REVISION = "Main::Revision";
    private const string SAVE_KEY_APP_VERSION = "Main::Version";
    private const string SAVE_KEY_INSTALL_TIME = "Main::InstallTime";
    private const string SAVE_KEY_LOG_OUT = "Main::LogOut";
    private const string SAVE_KEY_SESSION = "Main::Session";
    private const string SAVE_KEY_NOTIFICATIONS = "Main::Notifications";
    private const string SAVE_KEY_VIBRATION = "Main::Vibration";
    /// <summary>
    /// Period in seconds of save_coroutine; each tick calls save, whose own gates decide whether
    /// anything is written.
    /// </summary>
    private const float SAVE_INTERVAL = 30f;
    [SerializeField]
    private CameraDolly m_dolly;

    /// <summary>
    /// Epoch used by set_time and debug_add_time to turn dates into the second counts that Update
    /// adds elapsed time to.
    /// </summary>
    public static readonly DateTime DEFAULT_DATE = new DateTime(1970, 1, 1, 0, 0, 0);
    /// <summary>
    /// A cached 0.1 second yield instruction that coroutines can reuse instead of allocating a new
    /// one each time.
    /// </summary>
    public static readonly WaitForSeconds LOAD_DELAY = new WaitForSeconds(0.1f);

    /// <summary>
    /// Seconds that advertiser_id_timeout_coroutine waits before checking whether an advertiser ID
    /// was obtained.
    /// </summary>
    [SerializeField]
    private float m_advertiser_id_timeout = 5f;
    
    [SerializeField]
    private Transform m_recycling_bin;

    /// <summary>
    /// Fired by setup_server_data_managers before any manager is set up.
    /// </summary>
    public static event Action on_server_data_load_begin_event = null;
	/// <summary>
	/// Raised with false once, at the first failed manager load, and with true when load progress
	/// reaches the total.
	/// </summary>
	public static event Action<bool> on_server_data_loaded_event = null;
    /// <summary>
    /// Fired by reload_server_data before queued calls are cancelled and managers are shut down.
    /// </summary>
    public static event Action on_server_data_reload_started = null;
	/// <summary>
	/// Fired by shutdown_server_data_managers just before the managers are shut down, and only when
	/// at least one of them is set up.
	/// </summary>
	public static event Action on_server_data_shutdown_event = null;
    /// <summary>
    /// Raised with the new value each time the Session setter runs, including the debug and resume
    /// paths.
    /// </summary>
    public static event Action<int> on_new_session_event = null;
    public static event Action<bool> on_notifications_toggled_event = null;
    /// <summary>
    /// The pause event fires only when the first requester is added, and the unpause event only
    /// when the list becomes empty.
    /// </summary>
    public static event Action on_world_pause_event = null;
    public static event Action on_world_unpause_event = null;

    /// <summary>
    /// This and the other manager properties stay null until setup_global_managers runs from Start.
    /// </summary>
    public static AchievementManager AchievementManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Filled by on_advertiser_id_obtained_listener; finalize_start_coroutine waits until an ID is
    /// obtained before passing this to MetaGamePlayer.setup.
    /// </summary>
    public static string AdvertiserID
    {
        get;
        private set;
    }

    public static BattleManager BattleManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Set from Camera.main in Awake.
    /// </summary>
    public static Camera Camera
    {
        get;
        set;
    }

    public static CardManager CardManager
    {
        get;
        private set;
    }

    public static DeckManager DeckManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Reads the serialized field through Instance, so it works only once Awake has assigned
    /// Instance.
    /// </summary>
    public static CameraDolly Dolly
    {
        get
        {
            return MonoBehaviourSingleton<Main>.Instance.m_dolly;
        }
    }

    /// <summary>
    /// Becomes true in finalize_start_coroutine after the periodic save loop has started and before
    /// the login steps.
    /// </summary>
    public static bool IsGameInitialized
    {
        get;
        set;
    }

    /// <summary>
    /// Gates save and debug_save_seed; finalize_start_coroutine sets it from the load state, and
    /// on_load_game_state_finished_listener sets it from the load result.
    /// </summary>
    public static bool IsSavingEnabled
    {
        get;
        set;
    }

    public static bool IsQuitting
    {
        get;
        set;
    }

    public static MetaGamePlayer MetaGamePlayer
    {
        get;
        private set;
    }

    public static PendingItemsManager PendingItemsManager
    {
        get;
        private set;
    }

    public static PlayerProfileManager PlayerProfileManager
    {
        get;
        private set;
    }

    public static PlayerRankingManager PlayerRankingManager
    {
        get;
        private set;
    }

    public static PlayerSettingsManager PlayerSettingsManager
    {
        get;
        set;
    }

    /// <summary>
    /// True only when every manager in the array reports IsSetup and
    /// MetaGamePlayer.get_load_progress returns 2, which accounts for the two extra steps in
    /// ServerDataLoadTotal.
    /// </summary>
    public static bool IsServerDataLoaded
    {
        get
        {
            return ServerDataLoadProgress == ServerDataLoadTotal;
        }
    }

    /// <summary>
    /// The date last handed to set_time, or shifted by debug time, not the date that Update keeps
    /// advancing.
    /// </summary>
    public static DateTime LastServerDate
    {
        get
        {
            return s_login_date;
        }
    }

    public Transform RecyclingBin
    {
        get
        {
            return m_recycling_bin;
        }
    }

    /// <summary>
    /// Counts the managers that report IsSetup and adds MetaGamePlayer's own progress. The array is
    /// null until setup_global_managers runs, so reading this property earlier throws.
    /// </summary>
    public static int ServerDataLoadProgress
    {
        get
        {
            var count = 0;
            for (var i = 0; i < s_server_data_managers.Length; i++)
            {
                if (s_server_data_managers[i].IsSetup)
                {
                    count++;
                }
            }
            return count + MetaGamePlayer.get_load_progress();
        }
    }

    /// <summary>
    /// With the 19 managers listed in setup_global_managers, the total is 21.
    /// </summary>
    public static int ServerDataLoadTotal
    {
        get
        {
            return s_server_data_managers.Length + 2;
        }
    }

    /// <summary>
    /// Written on every call to save or debug_save_seed that passes the enable and battle gates,
    /// before the check for modified data.
    /// </summary>
    public static int SaveSystemDataAppRevision
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_APP_REVISION, 0);
        }
        private set
        {
            SaveSystem.set_int(SAVE_KEY_APP_REVISION, value);
        }
    }

    public static float SaveSystemDataAppVersion
    {
        get
        {
            return SaveSystem.get_float(SAVE_KEY_APP_VERSION, 0f);
        }
        private set
        {
            SaveSystem.set_float(SAVE_KEY_APP_VERSION, value);
        }
    }

    /// <summary>
    /// The session count kept in the local save. The setter also stamps s_time_session_set, which
    /// on_application_resume_listener compares against the 1800 second limit, and raises
    /// on_new_session_event.
    /// </summary>
    public static int Session
    {
        get
        {
            return SaveSystem.get_int(SAVE_KEY_SESSION, 0);
        }
        private set
        {
            SaveSystem.set_int(SAVE_KEY_SESSION, value);
            s_time_session_set = Time.realtimeSinceStartup;
            if (on_new_session_event != null)
            {
                on_new_session_event(value);
            }
        }
    }

    /// <summary>
    /// Start increments Session on each launch, so a fresh install goes from 0 to 1 and reads as
    /// the first session.
    /// </summary>
    public static bool IsFirstSession
    {
        get
        {
            return Session == 1;
        }
    }

    /// <summary>
    /// Same platform choice as WebAddressMarket; builds that are neither iOS nor Amazon get
    /// MARKET_URL_GOOGLE.
    /// </summary>
    public static string MarketURL
    {
        get
        {
            if (Platforms.IsiOS)
            {
                return string.Empty;
            }

            if (Platforms.IsAmazon)
            {
                return string.Empty;
            }
            return MARKET_URL_GOOGLE;
        }
    }

    /// <summary>
    /// Builds that are neither iOS nor Amazon get APP_URL_GOOGLE.
    /// </summary>
    public static string AppPageURL
    {
        get
        {
            if (Platforms.IsiOS)
            {
                return string.Empty;
            }

            if (Platforms.IsAmazon)
            {
                return string.Empty;
            }
            
            return APP_URL_GOOGLE;
        }
    }

    /// <summary>
    /// Defaults to true when nothing is stored.
    /// </summary>
    public static bool NotificationsOn
    {
        get
        {
            return SaveSystem.get_bool(SAVE_KEY_NOTIFICATIONS, true);
        }
        set
        {
            // Returning on an unchanged value means the save write and the toggled event happen
            // only on a real change.
            if (NotificationsOn == value)
            {
                return;
            }

            SaveSystem.set_bool(SAVE_KEY_NOTIFICATIONS, value);

            // An exception from NotificationsManager is caught here, so the toggled event below
            // still fires.
            try
            {
                NotificationsManager.Instance.NotificationsEnabled = value;
            }
            catch (Exception e)
            {

            }
            if (on_notifications_toggled_event != null)
            {
                on_notifications_toggled_event(value);
            }
        }
    }

    /// <summary>
    /// Defaults to true; unlike NotificationsOn it raises no event and writes even when the value
    /// is unchanged.
    /// </summary>
    public static bool VibrationOn
    {
        get
        {
            return SaveSystem.get_bool(SAVE_KEY_VIBRATION, true);
        }
        set
        {
            SaveSystem.set_bool(SAVE_KEY_VIBRATION, value);
        }
    }

    /// <summary>
    /// Picks the store page constant for the current platform, falling back to the Google Play
    /// page.
    /// </summary>
    public static string WebAddressApp
    {
        get
        {
            if (Platforms.IsiOS)
            {
                return APP_URL_IOS;
            }

            if (Platforms.IsAmazon)
            {
                return APP_URL_AMAZON;
            }
            
            return APP_URL_GOOGLE;
        }
    }

    public static string WebAddressMarket
    {
        get
        {
            if (Platforms.IsiOS)
            {
                return string.Empty;
            }

            if (Platforms.IsAmazon)
            {
                return string.Empty;
            }
            return MARKET_URL_GOOGLE;
        }
    }

    public static IServerDataManager[] ServerDataManagers
    {
        get
        {
            return s_server_data_managers;
        }
    }
    
    /// <summary>
    /// Prunes requesters first, so destroyed or inactive behaviours do not keep the world paused;
    /// reading this property can therefore raise on_world_unpause_event.
    /// </summary>
    public static bool IsWorldPaused
    {
        get
        {
            validate_disable_input_requests();
            return s_pause_requests.Count > 0;
        }
    }

    /// <summary>
    /// This and the other clock properties are recomputed every frame in Update from the values
    /// that set_time recorded.
    /// </summary>
    public static double CurrentTime
    {
        get;
        private set;
    }

    public static double CurrentTimeDevice
    {
        get;
        private set;
    }

    public static DateTime Date
    {
        get;
        private set;
    }

    public static DateTime DateDevice
    {
        get;
        private set;
    }

    public static bool HasTimedOut
    {
        get;
        private set;
    }

    public static bool IsRunningUnitTests
    {
        get;
        private set;
    }

    /// <summary>
    /// Holds the CurrentTime value, in seconds since DEFAULT_DATE, of the next 04:00 UTC reset.
    /// </summary>
    public static double Midnight
    {
        get;
        private set;
    }

    public static double PlayTimeSeconds
    {
        get;
        private set;
    }

    public static double PlayTimeSecondsLevel
    {
        get;
        private set;
    }

    public static double SecondsUntilMidnight
    {
        get;
        private set;
    }

    public static double SessionTimeSeconds
    {
        get;
        private set;
    }

    /// <summary>
    /// Skips the forced collection while a battle runs or a screen transition is in progress;
    /// otherwise it forces a full GC.Collect. Both save paths call this after writing.
    /// </summary>
    public static void collect_garbage()
    {
        if (BattleManager != null && BattleManager.IsInBattle)
        {
            return;
        }
        if (MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning)
        {
            return;
        }
        GC.Collect();
    }

    /// <summary>
    /// A null requester is ignored, and a requester already in the list is not added again, so each
    /// one counts once.
    /// </summary>
    public static void pause_world(MonoBehaviour requester)
    {
        if (requester == null || s_pause_requests.Contains(requester))
        {
            return;
        }
        s_pause_requests.Add(requester);

        if (s_pause_requests.Count == 1 && on_world_pause_event != null)
        {
            on_world_pause_event();
        }
    }

    /// <summary>
    /// Has an effect only if it runs before finalize_start_coroutine reaches its final login check.
    /// </summary>
    public static void cancel_initial_login()
    {
        s_initial_login_cancelled = true;
    }

    /// <summary>
    /// Does nothing while any manager is still loading. Otherwise it cancels queued calls and shuts
    /// the managers down, then logs in again; a successful login returns through
    /// on_player_login_listener to setup_server_data_managers.
    /// </summary>
    public static void reload_server_data()
    {
        if (s_server_data_managers_loading.Count > 0)
        {
            return;
        }

        if (on_server_data_reload_started != null)
        {
            on_server_data_reload_started();
        }

        RESTfulServerCallManager.cancel_queued_calls();

        MonoBehaviourSingleton<Main>.Instance.shutdown_server_data_managers();
        
        MetaGamePlayer.login_or_create_gc();
    }

    /// <summary>
    /// Records the device UTC time and Unity's unscaled time at this moment, because Update adds
    /// the unscaled time elapsed since s_time_set to both dates. For example, a new_date one day
    /// after DEFAULT_DATE gives s_login_seconds of 86400.
    /// </summary>
    public static void set_time(DateTime new_date)
    {
        s_login_date_device = System.DateTime.UtcNow;
        s_time_set = Time.unscaledTime;

        s_login_date = new_date;
        // The given date is also stored as the log-out date.
        SaveSystem.set_date(SAVE_KEY_LOG_OUT, s_login_date);

        s_login_seconds = (s_login_date - DEFAULT_DATE).TotalSeconds;
        s_login_seconds_device = (s_login_date_device - DEFAULT_DATE).TotalSeconds;
    }

    /// <summary>
    /// A requester that never paused is ignored, so an unbalanced call cannot release another
    /// requester's pause.
    /// </summary>
    public static void unpause_world(MonoBehaviour requester)
    {
        if (requester == null || !s_pause_requests.Contains(requester))
        {
            return;
        }
        s_pause_requests.Remove(requester);
        if (s_pause_requests.Count == 0 && on_world_unpause_event != null)
        {
            on_world_unpause_event();
        }
    }

    /// <summary>
    /// Drops requesters that are destroyed or inactive in the hierarchy, and raises the unpause
    /// event if that leaves no requester.
    /// </summary>
    public static void validate_disable_input_requests()
    {
        if (s_pause_requests.Count == 0)
        {
            return;
        }
        // Unity's overloaded == treats destroyed objects as null. Running this pass first keeps
        // the gameObject access on the next line from reaching a destroyed behaviour.
        s_pause_requests.RemoveAll(x => x == null);
        s_pause_requests.RemoveAll(x => !x.gameObject.activeInHierarchy);
        if (s_pause_requests.Count == 0 && on_world_unpause_event != null)
        {
            on_world_unpause_event();
        }
    }

    /// <summary>
    /// The pause, quit and final quit-popup paths pass true so a battle in progress does not block
    /// the write; the periodic loop uses the default and skips during battles.
    /// </summary>
    public static void save(bool ignore_battle = false)
    {
        if (!IsSavingEnabled)
        {
            return;
        }

        if (ignore_battle == false && BattleManager != null && BattleManager.IsInBattle)
        {
            return;
        }

        SaveSystemDataAppVersion = AppInfo.Instance.Version;
        SaveSystemDataAppRevision = AppInfo.Instance.Revision;

        if (!SaveSystem.IsDataModified)
        {
            return;
        }

        // In debug builds a pending debug time shift is added to the login date before the log-out
        // date is stored.
        if (Debug.isDebugBuild && s_time_debug_seconds > 0.0)
        {
            s_login_date = s_login_date.AddSeconds(s_time_debug_seconds);
            SaveSystem.set_date(SAVE_KEY_LOG_OUT, Date);
        }
        else
        {
            // Stores the log-out date only when the game clock is less than one hour ahead of
            // device UTC; for example, a Date two hours ahead gives hours = 2.0 and the stored
            // date is left as it was.
            var hours = (Date - System.DateTime.UtcNow).TotalHours;

            if (hours < 1.0)
            {
                SaveSystem.set_date(SAVE_KEY_LOG_OUT, Date);
            }
        }

        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS, PlayTimeSeconds);
        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL, PlayTimeSecondsLevel);
        SaveSystem.save_game_state("TacticzSave");

        collect_garbage();

        // Play time is mirrored to the server-backed settings only once that manager has finished
        // setup.
        if (PlayerSettingsManager != null && PlayerSettingsManager.IsSetup)
        {
            PlayerSettingsManager.set_double(SAVE_KEY_PLAY_TIME_SECONDS, PlayTimeSeconds);
            PlayerSettingsManager.set_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL, PlayTimeSecondsLevel);
        }
    }

    /// <summary>
    /// Calls are compiled out unless DEBUG or UNITY_EDITOR is defined. This differs from save: it
    /// skips while quitting, always stores the log-out date without the one-hour check, writes to a
    /// separate seed slot and does not mirror to PlayerSettingsManager.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public static void debug_save_seed()
    {
        if (!IsSavingEnabled || IsQuitting)
        {
            return;
        }

        SaveSystemDataAppVersion = AppInfo.Instance.Version;
        SaveSystemDataAppRevision = AppInfo.Instance.Revision;

        if (!SaveSystem.IsDataModified)
        {
            return;
        }

        if (Debug.isDebugBuild && s_time_debug_seconds > 0.0)
        {
            s_login_date = s_login_date.AddSeconds(s_time_debug_seconds);
        }
        
        SaveSystem.set_date(SAVE_KEY_LOG_OUT, Date);

        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS, PlayTimeSeconds);
        SaveSystem.set_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL, PlayTimeSecondsLevel);
        SaveSystem.save_game_state("TacticzSeed");

        collect_garbage();
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_change_session(int delta)
    {
        // Clamped at zero; for example, Session 2 with delta -5 becomes 0, and the setter still
        // raises on_new_session_event.
        Session = Mathf.Max(0, Session + delta);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_add_time(float seconds, bool quit_on_add)
    {
        // With quit_on_add the shift is stored in s_time_debug_seconds for save and
        // debug_save_seed to add to the login date, and the app quits instead of shifting time
        // now.
        if (quit_on_add)
        {
            s_time_debug_seconds = seconds;
            Application.Quit();
            return;
        }
        // Shifts the login date and both second counts by the same amount, so the device count is
        // set equal to the shifted server count.
        SessionTimeSeconds += seconds;
        s_login_date = s_login_date.AddSeconds(seconds);
        s_login_seconds = (s_login_date - DEFAULT_DATE).TotalSeconds;
        s_login_seconds_device = s_login_seconds;
    }
    
    /// <summary>
    /// Called once from Start. The managers must exist before the array below is built, because the
    /// array holds their references.
    /// </summary>
    private void setup_global_managers()
    {
        // The world camera dolly stays hidden until on_screen_show_listener enables it for a
        // screen that uses it.
        m_dolly.gameObject.SetActive(false);
        
        EnvironmentManager.setup();
        RESTfulServerCallManager.setup(false);

        AchievementManager = new AchievementManager();
        CardManager = new CardManager();
        DeckManager = new DeckManager();
        BattleManager = new BattleManager();
        MetaGamePlayer = new MetaGamePlayer();
        PendingItemsManager = new PendingItemsManager();
        PlayerProfileManager = new PlayerProfileManager();
        PlayerRankingManager = new PlayerRankingManager();
        PlayerSettingsManager = new PlayerSettingsManager();
        // This order is the order in which load_server_data scans for managers to load, and the
        // array length feeds ServerDataLoadTotal.
        s_server_data_managers = new IServerDataManager[]
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance,
            PlayerRankingManager,
            CardManager,
            DeckManager,
            MonoBehaviourSingleton<ProductManager>.Instance,
            PendingItemsManager,
            MonoBehaviourSingleton<ChestManager>.Instance,
            MonoBehaviourSingleton<ClanManager>.Instance,
            MonoBehaviourSingleton<FriendlyBattleManager>.Instance,
            AchievementManager,
            PlayerProfileManager,
            MonoBehaviourSingleton<TutorialManager>.Instance,
            MonoBehaviourSingleton<ArenaManager>.Instance,
            BattleManager,
            MonoBehaviourSingleton<ChatManager>.Instance,
            MonoBehaviourSingleton<DonationManager>.Instance,
            MonoBehaviourSingleton<InboxManager>.Instance,
            MonoBehaviourSingleton<ExternalOfferManager>.Instance,
            PlayerSettingsManager
        };
        // Only PlayerSettingsManager is set up here; the rest are set up in
        // setup_server_data_managers after login.
        PlayerSettingsManager.setup();
        
        Statistics.setup();
        MonoBehaviourSingleton<SoundManager>.Instance.setup();
        MonoBehaviourSingleton<VisualEffectsManager>.Instance.setup();
        MonoBehaviourSingleton<WorldObjectManager>.Instance.setup();
        MonoBehaviourSingleton<BoardManager>.Instance.setup();
        MonoBehaviourSingleton<LootDropManager>.Instance.setup();
        MonoBehaviourSingleton<GameNotificationManager>.Instance.setup();
        MonoBehaviourSingleton<RESTfulNotificationManager>.Instance.setup();

        // Setup metrics
        Metrics.MetricsWrapper = MonoBehaviourSingleton<GameMetrics>.Instance;
    }

    /// <summary>
    /// Runs once: the flag returns early after the first completed pass. When offline it subscribes
    /// to the connected event and waits to be called again.
    /// </summary>
    private void setup_network_required_plugins()
    {
        if (s_network_required_plugins_setup)
        {
            return;
        }

        // We don't actually have a connection to the internet
        if (!NetworkStateManager.isConnected)
        {
            NetworkStateManager.OnConnectedEvent += on_connected_listener;
            return;
        }
        
        // Removing the listener is harmless when it was never added, and it keeps a later
        // reconnect from calling this again.
        NetworkStateManager.OnConnectedEvent -= on_connected_listener;

        AdSystem.initialize();

        if (!Application.isEditor)
        {
            try
            {
                // Platforms other than iOS and Android keep the empty platform name.
                var platform = string.Empty;
                if (Platforms.IsiOS)
                {
                    platform = "iOS";
                }
                else if (Platforms.platform == Platform.Android)
                {
                    if (Platforms.IsAmazon)
                    {
                        platform = "Amazon";
                    }
                    else
                    {
                        platform = "GooglePlay";
                    }
                }
                AdSystem.request_profile(platform);
            }
            catch (Exception e)
            {
            }
        }
        else
        {
            AdSystem.request_profile("Editor");
        }      

        // The flag is set even if the profile request threw above, so a failed request is not
        // retried here.
        s_network_required_plugins_setup = true;
    }

    /// <summary>
    /// Runs on every successful login. It clears HasTimedOut, calls setup on every manager and then
    /// starts the first wave of loads.
    /// </summary>
    private void setup_server_data_managers()
    {
        if (on_server_data_load_begin_event != null)
        {
            on_server_data_load_begin_event();
        }

        log_load_time("Server Data Loading");

        HasTimedOut = false;
        for (var i = 0; i < s_server_data_managers.Length; i++)
        {
            s_server_data_managers[i].setup();
        }
        load_server_data();
    }

    /// <summary>
    /// Does nothing when no manager is set up; otherwise it raises the shutdown event, cancels
    /// queued server calls and calls shutdown on every manager.
    /// </summary>
    private void shutdown_server_data_managers()
    {
        if (s_server_data_managers.All(x => !x.IsSetup))
        {
            return;
        }

        if (on_server_data_shutdown_event != null)
        {
            on_server_data_shutdown_event();
        }

        RESTfulServerCallManager.cancel_queued_calls();

        for (var i = 0; i < s_server_data_managers.Length; i++)
        {
            s_server_data_managers[i].shutdown();
        }
    }

    /// <summary>
    /// These subscriptions are made once, from Start, and connect static events elsewhere in the
    /// game to the handlers in this class.
    /// </summary>
    private void add_core_listeners()
    {
        ExternalOfferManager.on_external_offers_show_video_ended_event += on_external_offers_show_video_ended_listener;
        MetaGamePlayer.on_player_login_event += on_player_login_listener;
        MetaGamePlayer.on_player_logout_event += on_player_logout_listener;
        PlayerResourceManager.on_player_level_up_event += on_player_level_up_listener;
        RESTfulServerCallBase.on_restful_server_call_error_event += on_restful_server_call_error_listener;
        SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
        SessionManager.OnApplicationQuitEvent += on_application_quit_listener;
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
    }

    private IEnumerator advertiser_id_timeout_coroutine()
    {
        yield return new WaitForSeconds(m_advertiser_id_timeout);

        if (!DeviceUtilities.IsAdvertiserIDObtained)
        {
        }
    }

    /// <summary>
    /// Ensures the game is saved when the quit-game popup opens.
    /// </summary>
    private void add_save_listeners()
    {
        PopupBase.on_popup_show_event += on_popup_show_listener;
    }

    /// <summary>
    /// Used as the button action of the update-required dialog.
    /// </summary>
    private void open_market_url()
    {
        MonoBehaviourSingleton<UIManager>.Instance.open_url(WebAddressMarket);
    }

    /// <summary>
    /// Merges local and server-held settings after PlayerSettingsManager loads. With a stored
    /// remote session of 5 and a local Session of 3, the remote value is overwritten with 3 and the
    /// local Session becomes 6, which raises on_new_session_event.
    /// </summary>
    private void update_player_settings()
    {
        if (PlayerSettingsManager.has_key(SAVE_KEY_SESSION))
        {
            var player_session = PlayerSettingsManager.get_int(SAVE_KEY_SESSION, 0) + 1;
            PlayerSettingsManager.set_int(SAVE_KEY_SESSION, Session);
            if (Session != player_session)
            {
                Session = player_session;
            }
        }
        else
        {
            PlayerSettingsManager.set_int(SAVE_KEY_SESSION, Session);
        }

        PlayerSettingsManager.copy_from_local_save<bool>(SAVE_KEY_NOTIFICATIONS);
        PlayerSettingsManager.copy_from_local_save<bool>(SAVE_KEY_VIBRATION);

        // Play time becomes the server-held totals plus the seconds of the current session, then
        // it is saved.
        PlayTimeSeconds = PlayerSettingsManager.get_double(SAVE_KEY_PLAY_TIME_SECONDS, 0) + SessionTimeSeconds;
        PlayTimeSecondsLevel = PlayerSettingsManager.get_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL, 0) + SessionTimeSeconds;
        save();
    }

    private void on_advertiser_id_obtained_listener(string id)
    {
        AdvertiserID = id;
    }

    /// <summary>
    /// While an update is required and no battle runs, only the dialog is shown and the world stays
    /// paused.
    /// </summary>
    private void on_application_resume_listener(bool is_new_session_on_return)
    {
        if (s_is_update_required && !BattleManager.IsInBattle)
        {
            show_update_required_dialog();
            return;
        }

        // A new session starts when more than 1800 seconds of real time have passed since Session
        // was last set. For example, set at 100 s and resumed at 2000 s gives 1900 > 1800, so
        // Session is incremented.
        if (Time.realtimeSinceStartup - s_time_session_set > 1800.0)
        {
            Session++;
            SessionTimeSeconds = 0;
            RESTfulServerCall.start_session();
            RESTfulServerCallManager.send(RESTfulActionType.AccountInitGameData);
        }

        if (!BattleManager.IsInBattle)
        {
            MonoBehaviourSingleton<ChestManager>.Instance.refresh_chests();
        }
        // Releases the pause taken in on_application_pause_listener.
        unpause_world(this);
        MonoBehaviourSingleton<InputHandler>.Instance.reset_idle_time();
    }

    private void on_application_pause_listener(bool is_new_session_on_return)
    {
        // Saves even during a battle, stops network checks and pauses the world until resume.
        save(true);
        NetworkStateManager.stop();
        pause_world(this);
    }

    private void on_application_quit_listener()
    {
        // Stopping all coroutines also ends save_coroutine; the final save comes from
        // on_application_quit_listener_final.
        IsQuitting = true;
        StopAllCoroutines();
        NetworkStateManager.stop();
    }

    /// <summary>
    /// Subscribed only after the UI is shown in finalize_start_coroutine.
    /// </summary>
    private void on_application_quit_listener_final()
    {
        save(true);
    }

    private void on_application_pause_listener_final(bool is_new_session_on_return)
    {
        save(true);
    }

    private void on_external_offers_show_video_ended_listener(bool success)
    {
        MonoBehaviourSingleton<InputHandler>.Instance.reset_idle_time();
    }

    /// <summary>
    /// finalize_start_coroutine waits until this sets IsSavingEnabled to true.
    /// </summary>
    private void on_load_game_state_finished_listener(bool success)
    {
        IsSavingEnabled = success;
    }

    /// <summary>
    /// Restarts the per-level play time counter; the save that follows still skips during a battle.
    /// </summary>
    private void on_player_level_up_listener(PlayerUpgradingData data)
    {
        PlayTimeSecondsLevel = 0;
        save(false);
    }

    /// <summary>
    /// Only a successful login starts server data setup.
    /// </summary>
    private void on_player_login_listener(bool success)
    {
        if (!success)
        {
            return;
        }
        setup_server_data_managers();
    }

    private void on_popup_show_listener(PopupBase popup)
    {
        if (popup is PopupQuitGame)
        {
            save(false);
        }
    }

    /// <summary>
    /// Because s_is_update_required is never cleared, the update dialog reappears on every screen
    /// shown outside a battle once it has been flagged.
    /// </summary>
    private void on_screen_show_listener(ScreenBase screen)
    {
        m_dolly.gameObject.SetActive(screen.EnableWorldCamera);

        if (s_is_update_required && !BattleManager.IsInBattle)
        {
            show_update_required_dialog();
        }
    }

    /// <summary>
    /// Startup order matters: the UI is set up and shown first, then the final save listeners, the
    /// purchase system and the network plugins.
    /// </summary>
    private IEnumerator finalize_start_coroutine()
    {
        MonoBehaviourSingleton<UIManager>.Instance.setup();
        MonoBehaviourSingleton<NoticeManager>.Instance.setup();

        log_load_time("UI Initialized");
        Debug.Log("--- Game Initialized ---", this);

        yield return MonoBehaviourSingleton<UIManager>.Instance.show_coroutine();

        SessionManager.OnApplicationPauseEvent += on_application_pause_listener_final;
        SessionManager.OnApplicationQuitEvent += on_application_quit_listener_final;

        IAPManager.Instance.initialize(false);

        setup_network_required_plugins();
        log_load_time("Network Plugins Ready");

        // Saving is enabled right away if save data is already loaded or the exporter reported no
        // errors; otherwise local data is loaded and the coroutine waits for a successful result.
        IsSavingEnabled = SaveSystem.IsDataLoaded || SaveStateExporter.Errors.Count == 0;
        // Don't have a save in the case this is the first opening of the app
        if (!IsSavingEnabled)
        {
            SaveSystem.on_load_game_state_finished_event += on_load_game_state_finished_listener;
            SaveSystem.load_game_state();
            yield return new WaitUntil(() => IsSavingEnabled);
            SaveSystem.on_load_game_state_finished_event -= on_load_game_state_finished_listener;
        }

        StartCoroutine(save_coroutine());

        IsGameInitialized = true;

        // Releases the pause that Awake took with Main as the requester.
        unpause_world(this);
        // Login needs both an advertiser ID and a connection, and waits until MetaGamePlayer is no
        // longer busy after setup.
        yield return new WaitUntil(() => DeviceUtilities.IsAdvertiserIDObtained && NetworkStateManager.isConnected); 
        MetaGamePlayer.setup(AdvertiserID);
        yield return new WaitWhile(() => MetaGamePlayer.IsBusy);

        log_load_time("Ready To Login");

        if (!s_initial_login_cancelled)
        {
            MetaGamePlayer.login_or_create_gc();
        }
    }

    /// <summary>
    /// Starts loading every manager that is not set up, reports ready and is not already loading.
    /// It runs again after each successful load, so managers that become ready later are picked up
    /// in later waves.
    /// </summary>
    private void load_server_data()
    {
        for (var i = 0; i < s_server_data_managers.Length; i++)
        {
            var server_data_manager = s_server_data_managers[i];
            if (!server_data_manager.IsSetup && server_data_manager.IsReadyToLoad && !s_server_data_managers_loading.Contains(server_data_manager))
            {
                s_server_data_managers_loading.Add(server_data_manager);
                // The listener is added for each load and removed in
                // on_server_data_loaded_listener, so a manager has at most one subscription at a
                // time.
                server_data_manager.on_loaded_event += on_server_data_loaded_listener;
                log_load_time("Server Data Load Started ({0})", server_data_manager.GetType());
                server_data_manager.load();
            }
        }
    }

    /// <summary>
    /// Both buttons trigger a new login.
    /// </summary>
    private void show_multiple_logins_dialog()
    {
        string title_text = Localization.Get("TITLE_CONNECTION_LOST");
        string reload_text = Localization.Get("LABEL_RELOAD");
        string popup_text = Localization.Get("DESCRIPTION_MULTIPLE_LOGINS");
        DeviceUtilities.show_native_dialog(title_text, popup_text, reload_text, string.Empty, MetaGamePlayer.login_or_create_gc, MetaGamePlayer.login_or_create_gc);
    }

    /// <summary>
    /// Pauses the world with Main as the requester and appends the build version to the message;
    /// the button opens the market page.
    /// </summary>
    private void show_update_required_dialog()
    {
        pause_world(this);

        string title_text = Localization.Get("TITLE_UPDATE_REQUIRED");
        string update_text = Localization.Get("LABEL_UPDATE");
        string popup_text = Localization.Get("DESCRIPTION_UPDATE");

        popup_text = string.Format("{0}\n\n{1}", popup_text, StringDefinitions.build_version_number());
        DeviceUtilities.show_native_dialog(title_text, popup_text, update_text, string.Empty, open_market_url);
    }

    /// <summary>
    /// Runs every SAVE_INTERVAL seconds until StopAllCoroutines is called on quit.
    /// </summary>
    private IEnumerator save_coroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(SAVE_INTERVAL);
            save();
        }
    }

    private void on_connected_listener(bool connected)
    {
        if (connected)
        {
            setup_network_required_plugins();
        }
    }

    /// <summary>
    /// Error codes not listed here are ignored.
    /// </summary>
    private void on_restful_server_call_error_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message)
    {
        switch (error_code)
        {
            case RESTfulServerCallBase.ErrorCode.INVALID_VERSION:
                // The flag persists, so when a battle is running the dialog is shown later by
                // on_screen_show_listener or on_application_resume_listener.
                s_is_update_required = true;
                if (!BattleManager.IsInBattle)
                {
                    show_update_required_dialog();
                }
                break;

            case RESTfulServerCallBase.ErrorCode.TOKEN_EXPIRED:
                Singleton<AccountsManager>.Instance.renew_token();
                break;

            case RESTfulServerCallBase.ErrorCode.TOKEN_INVALID:
                // The flag tells on_player_logout_listener to show the multiple-logins dialog once
                // the logout completes.
                s_is_session_token_invalid = true;
                MetaGamePlayer.logout();
                break;

            case RESTfulServerCallBase.ErrorCode.TIMEOUT:
                // A timeout shuts the managers down, marks HasTimedOut until the next setup and
                // shows the no-internet popup.
                shutdown_server_data_managers();
                HasTimedOut = true;
                MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show(null, UIShowSource.Untracked);
                break;
        }
    }

    private void on_player_logout_listener(bool success)
    {
        shutdown_server_data_managers();

        // We need to let them know they were logged out
        if (s_is_session_token_invalid)
        {
            // Clearing the flag first means only the logout that the invalid token caused shows
            // the dialog.
            s_is_session_token_invalid = false;
            show_multiple_logins_dialog();
        }
    }

    /// <summary>
    /// Handles one manager's load result and decides whether the whole load failed, continues or is
    /// complete.
    /// </summary>
    private void on_server_data_loaded_listener(IServerDataManager manager, bool success)
    {
        manager.on_loaded_event -= on_server_data_loaded_listener;

        // An empty list means an earlier failure already cleared it, so late results from other
        // managers are ignored.
        if (s_server_data_managers_loading.Count == 0)
        {
            return;
        }

        if (!success)
        {
            log_load_time("Server Data Load Failed");
            // One failure aborts the whole load: clearing the list makes the remaining callbacks
            // return above, and the false event is raised once.
            s_server_data_managers_loading.Clear();
            if (on_server_data_loaded_event != null)
            {
                on_server_data_loaded_event(false);
            }
            return;
        }

        log_load_time("Server Data Load Succeeded ({0})", manager.GetType());
        s_server_data_managers_loading.Remove(manager);
        // Removing the manager and rescanning lets managers that were waiting on it start loading.
        load_server_data();
        if (manager is PlayerSettingsManager)
        {
            update_player_settings();
        }
        
        // Completion is checked after every success, because the last success is only known when
        // progress equals the total.
        if (ServerDataLoadProgress >= ServerDataLoadTotal)
        {
            SocialManager.refresh_social_ids();
            // The notification state is pushed and push notifications are checked only on the
            // first completed load; later reloads skip this block.
            if (!s_notifications_processed)
            {
                s_notifications_processed = true;

                //Toggle notifications on load of save data
                try
                {
                    
                    NotificationsManager.Instance.NotificationsEnabled = NotificationsOn;
                    
                }
                catch (Exception e)
                {

                }
             			
                MonoBehaviourSingleton<GameNotificationManager>.Instance.check_for_push_notifications();

                log_load_time("Notifications Processed");
            }

            if (on_server_data_loaded_event != null)
            {
                on_server_data_loaded_event(true);
            }
        }
    }

    /// <summary>
    /// Uses unscaled time so the clock keeps running while Time.timeScale is zero. For example,
    /// with s_login_seconds of 1000 and s_time_set of 10, an unscaledTime of 25 gives CurrentTime
    /// 1015.
    /// </summary>
    private void Update()
    {
        var unscaled_time = Time.unscaledTime;
        CurrentTime = s_login_seconds + unscaled_time - s_time_set;
        CurrentTimeDevice = s_login_seconds_device + unscaled_time - s_time_set;
        Date = s_login_date.AddSeconds(unscaled_time - s_time_set);
        DateDevice = s_login_date_device.AddSeconds(unscaled_time - s_time_set);

        var dt_unscaled = Time.unscaledDeltaTime;
        SessionTimeSeconds += dt_unscaled;
        PlayTimeSeconds += dt_unscaled;
        PlayTimeSecondsLevel += dt_unscaled;

        // Midnight starts at 0, so the first Update computes it, and it is recomputed each time
        // CurrentTime passes it.
        if (Midnight - CurrentTime < 0)
        {
            // The reset is 04:00 UTC on the current Date; if that moment has already passed, the
            // next day's is used. For example, at 05:30 the next reset is 22.5 hours, or 81000
            // seconds, away.
            var midnight = new DateTime(Date.Year, Date.Month, Date.Day, 4, 0, 0, 0, DateTimeKind.Utc);
            if (midnight < Date)
            {
                midnight = midnight.AddDays(1);
            }
            Midnight = CurrentTime + (midnight - Date).TotalSeconds;
        }
        SecondsUntilMidnight = Midnight - CurrentTime;
    }

    /// <summary>
    /// Unity calls Start after Awake, so the world is already paused while startup runs.
    /// </summary>
    private void Start()
    {
        NativeUtilitiesCallbackManager.Instance.enabled = true;
        
        // In debug builds the unit tests run with a temporary PlayerSettingsManager and string
        // definitions, which are discarded afterwards so the normal setup starts from scratch.
        if (Debug.isDebugBuild)
        {
            // This is a temporary fix since some devices will ask for permission every time if we request the permission
            // at startup.
            if (!DeviceUtilities.is_permission_granted(AndroidDangerousPermissions.READ_PHONE_STATE))
            {
                DeviceUtilities.check_and_request_permission(AndroidDangerousPermissions.READ_PHONE_STATE);
            }
            
            // Wait to allow the device to get the permission result (we need this info to uniquely identify devices)
            this.wait_to_call(() => { }); 
#pragma warning disable 0162
            PlayerSettingsManager = new PlayerSettingsManager();
            PlayerSettingsManager.setup();

            log_load_time("Running Unit Tests");

            IsRunningUnitTests = true;
            StringDefinitions.setup();
            UnitTestManager.execute_unit_tests(null);
            
            if (Application.isEditor)
            {
                DebugManager.LogLevel = LogLevel.Diagnostic;
                DebugManager.disable_system_logging("ActionQueue");
            }
            
            DebugManager.disable_system_logging("GameMetrics");

            IsRunningUnitTests = false;
            ABTestManager.Instance.mark_all_variables_dirty();
            PlayerSettingsManager = null;
            StringDefinitions.shutdown();
#pragma warning restore 0162
        }

        log_load_time("Spinning Up Main");

        // Initialize our encryption information
        DataEncryptor.init_crypto_keys();

        // Register the device so that we can have a unique ID for the phone without
        // using the actual serial number
        try
        {
            DeviceUtilities.OnAdvertiserIDObtained += on_advertiser_id_obtained_listener;
        }
        catch (Exception e)
        {

        }

        // The coroutine runs alongside the rest of Start and does not block it.
        StartCoroutine(advertiser_id_timeout_coroutine());

        Application.backgroundLoadingPriority = ThreadPriority.Low;
        if (!Application.isEditor)
        {
            Application.targetFrameRate = 60;
        }

        Input.multiTouchEnabled = false;
        // INIT PROPERTIES
        PlayTimeSeconds = SaveSystem.get_double(SAVE_KEY_PLAY_TIME_SECONDS, SaveSystem.get_float(SAVE_KEY_PLAY_TIME_SECONDS, 0));
        PlayTimeSecondsLevel = SaveSystem.get_double(SAVE_KEY_PLAY_TIME_SECONDS_THIS_LEVEL);
        // Device UTC seeds the clock, and Update is called directly so the time properties are
        // valid before anything reads them this frame.
        set_time(System.DateTime.UtcNow);
        Update();

        SessionTimeSeconds = 0;
        // Incrementing through the setter stores the count, stamps the session time and raises
        // on_new_session_event; a fresh install goes from 0 to 1.
        Session++;

        add_core_listeners();
        // Listeners are added before the managers are created, and global setup must finish before
        // finalize_start_coroutine uses the managers.
        setup_global_managers();

        add_save_listeners();
        StartCoroutine(finalize_start_coroutine());
    }

    /// <summary>
    /// Formats the message with args and appends realtimeSinceStartup with four decimals, for
    /// example "--- UI Initialized --- Time: 3.1416 ---".
    /// </summary>
    public static void log_load_time(string format, params object[] args)
    {
        var message = string.Format(format, args);
        Debug.Log(string.Format("--- {0} --- Time: {1} ---", message, Time.realtimeSinceStartup.ToString("N4")));
    }

    /// <summary>
    /// Pauses the world with Main as the requester until finalize_start_coroutine finishes
    /// initialization.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        Camera = Camera.main;
        pause_world(this);
    }

    private void OnDestroy()
    {
        DeviceUtilities.OnAdvertiserIDObtained -= on_advertiser_id_obtained_listener;
    }

    /// <summary>
    /// Set by cancel_initial_login; finalize_start_coroutine checks it before its login call.
    /// </summary>
    private static bool s_initial_login_cancelled = false;
    private static bool s_is_session_token_invalid = false;
    /// <summary>
    /// Set on an INVALID_VERSION error and never cleared here; it makes resume and screen changes
    /// show the update dialog outside battles.
    /// </summary>
    private static bool s_is_update_required = false;
    /// <summary>
    /// Base date and second counts from set_time, or as shifted by debug time, which Update extends
    /// by elapsed unscaled time.
    /// </summary>
    private static DateTime s_login_date = default(DateTime);
    private static DateTime s_login_date_device = default(DateTime);
    private static double s_login_seconds = 0;
    private static double s_login_seconds_device = 0;
    private static bool s_network_required_plugins_setup = false;
    private static bool s_notifications_processed = false;
    /// <summary>
    /// Behaviours currently holding the world paused; the world counts as paused while this list is
    /// not empty after pruning.
    /// </summary>
    private static List<MonoBehaviour> s_pause_requests = new List<MonoBehaviour>();
    private static IServerDataManager[] s_server_data_managers = null;
    /// <summary>
    /// Managers whose load has started and not yet reported; it is emptied on the first failure.
    /// </summary>
    private static List<IServerDataManager> s_server_data_managers_loading = new List<IServerDataManager>();
    /// <summary>
    /// A debug time shift in seconds that save and debug_save_seed add to the login date.
    /// </summary>
    private static double s_time_debug_seconds = 0;
    /// <summary>
    /// Measured with realtimeSinceStartup, while s_time_set uses unscaledTime, so the two values
    /// must not be compared with each other.
    /// </summary>
    private static double s_time_session_set = 0;
    private static double s_time_set = 0;
    public static WebRedirectDestination LastWebRedirectDestination = WebRedirectDestination.Invalid;
    public static WebRedirectSource LastWebRedirectSource = WebRedirectSource.Invalid;
}
