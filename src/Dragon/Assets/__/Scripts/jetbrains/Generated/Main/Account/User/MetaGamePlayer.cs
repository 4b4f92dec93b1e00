/*
 * Runs the player's account lifecycle on top of AccountsManager. It decides whether to check a
 * stored login, log in, or create a guest account. It then derives BattleID from GCID, runs the
 * A/B test setup and starts a server session that ends with an init-game-data request. LoginStatus
 * and the static login and logout events report progress, and IsBusy blocks a second login or
 * creation while one is in flight. The created flag, GCID and UserGUID persist through SaveSystem.
 * setup must run first, and logins asked for before AccountsManager reports its account check are
 * ignored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MetaGamePlayer
{
    public const string KEY_ENVIRONMENT = "Environment";
    /// <summary>
    /// Number of steps counted by get_load_progress: being logged in and having the A/B test
    /// downloads finished.
    /// </summary>
    public const int LOAD_TOTAL = 2;

    const string COROUTINE_NAME_START_SESSION = "start_session";

    const string KEY_NEW_USERNAME = "new_username";

    /// <summary>
    /// Seconds; init_leanplum_coroutine waits for downloads at most the larger of this and
    /// LEANPLUM_START_TIMEOUT, which is 10 seconds with these values.
    /// </summary>
    const int LEANPLUM_DOWNLOAD_TIMEOUT = 10;
	const int LEANPLUM_START_TIMEOUT = 10;
    const string KEY_TOKEN = "token";

    // these are all per user
    const string SAVE_KEY_GC_ACCOUNT_CREATED = "MetaGamePlayer::GCAccountCreated";
    const string SAVE_KEY_GCID = "MetaGamePlayer::GCID";
    const string SAVE_KEY_USER_GUID = "MetaGamePlayer::UserGUID";

    // properties
    public static event Action on_player_account_created_event;
    public static event Action on_player_login_begin_event;
    public static event Action<bool> on_player_login_event;
    public static event Action<bool> on_player_logout_event;

    public string BattleID { get; private set; }
    public float LeanplumTimeStart { get; private set; }
    public LoginStatus LoginStatus { get; private set; }

	// private
    bool m_are_ab_test_downloads_finished;
    string m_advertiser_id = string.Empty;
	/// <summary>
	/// Holds the service type of the request in flight, or Unknown when idle;
	/// on_account_create_listener also reuses it to retry account creation.
	/// </summary>
	AccountServiceType m_last_service_type = AccountServiceType.Unknown;
    /// <summary>
    /// Account to log in with once the logout started by switch_account succeeds; cleared after
    /// every logout result.
    /// </summary>
    SocialAccountInfo m_login_social_account;

    /// <summary>
    /// True from the moment a request records its service type until a result handler sets it back
    /// to Unknown.
    /// </summary>
    public bool IsBusy
    {
        get { return m_last_service_type != AccountServiceType.Unknown; }
    }

    public bool IsGCAccountCreated
    {
        get { return SaveSystem.get_bool(SAVE_KEY_GC_ACCOUNT_CREATED); }
        // Persists the flag and raises on_player_account_created_event only when the value is
        // true, so clearing the flag stays silent.
        private set
        {
            SaveSystem.set_bool(SAVE_KEY_GC_ACCOUNT_CREATED, value);

            if (value && on_player_account_created_event != null)
            {
                on_player_account_created_event();
            }
        }
    }

    public int Level
    {
        get { return MonoBehaviourSingleton<PlayerResourceManager>.Instance.PlayerLevel; }
    }

    public string GCID
    {
        get { return SaveSystem.get_string(SAVE_KEY_GCID); }
        private set { SaveSystem.set_string(SAVE_KEY_GCID, value); }
    }

    public string UserGUID
    {
        get { return SaveSystem.get_string(SAVE_KEY_USER_GUID); }
        private set { SaveSystem.set_string(SAVE_KEY_USER_GUID, value); }
    }

    /// <summary>
    /// Takes the server check path only when the created flag and both stored ids are present; any
    /// missing piece sends it to login_or_create_gc_internal, which logs in or creates a guest
    /// account.
    /// </summary>
    public void login_or_create_gc()
    {
        if (on_player_login_begin_event != null)
        {
            on_player_login_begin_event();
        }

        if (!IsGCAccountCreated || string.IsNullOrEmpty(UserGUID) || string.IsNullOrEmpty(GCID))
        {
            login_or_create_gc_internal();
        }
        else
        {
            Singleton<AccountsManager>.Instance.check_login(UserGUID, GCID, on_check_login_call_finished);
        }
    }

    public void logout()
    {
        // Detaches the create and login listeners so a reply still in flight no longer advances a
        // login, then waits for the logout result in on_accounts_logout_listener.
        LoginStatus = LoginStatus.LoggingOut;
        AccountsManager.on_account_login_event -= on_account_create_listener;
        AccountsManager.on_account_login_event -= on_account_login_listener;
        AccountsManager.on_accounts_logout_event += on_accounts_logout_listener;
        Singleton<AccountsManager>.Instance.logout(AccountServiceType.Unknown);
    }

    /// <summary>
    /// Re-derives GCID and BattleID from the live AccountsManager login and restarts the session;
    /// does nothing while logged out.
    /// </summary>
    public void refresh_account_data()
    {
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            GCID = Singleton<AccountsManager>.Instance.GCID;
            BattleID = CryptoUtilities.hash_sha256(Singleton<AccountsManager>.Instance.GCID);
            start_session(Singleton<AccountsManager>.Instance.GCID);
        }
    }

    /// <summary>
    /// Returns 0 to LOAD_TOTAL; for example, logged in with downloads still pending gives 1 of 2.
    /// </summary>
    public int get_load_progress()
    {
        int progress = 0;

        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            progress++;
        }

        if (m_are_ab_test_downloads_finished)
        {
            progress++;
        }

        return progress;
    }

    public void setup(string advertiser_id)
    {
        add_listeners();

        // migrate AccountManager's data to MetaGamePlayer
        if (string.IsNullOrEmpty(GCID))
        {
            GCID = PlayerPrefs.GetString("AccountsManager::gc_id");
            Main.save();
        }

        LoginStatus = global::LoginStatus.Uninitialized;
        m_advertiser_id = advertiser_id;
        // Marks the player busy until on_account_check_finished_listener clears it, so
        // create_account and login_gc_social return early before the account check ends.
        m_last_service_type = AccountServiceType.Guest;
        AccountsManager.on_account_check_finished_event += on_account_check_finished_listener;
        Singleton<AccountsManager>.Instance.initialize();
    }

    public void switch_account(SocialAccountInfo account_info)
    {
        // Null, Unknown and Guest accounts are ignored; for the rest, the login is deferred until
        // the logout started here reports success.
        if (account_info == null || account_info.ServiceType == AccountServiceType.Unknown || account_info.ServiceType == AccountServiceType.Guest)
        {
            return;
        }

        m_login_social_account = account_info;
        logout();
    }

    #region DEBUG

    /// <summary>
    /// Calls are compiled in only when DEBUG or UNITY_EDITOR is defined; elsewhere they are
    /// removed.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_clear_account()
    {
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            logout();
        }

        IsGCAccountCreated = false;
    }

    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_expire_session()
    {
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            RESTfulServerCallManager.send(RESTfulActionType.DebugSessionHandlingExpire, on_expire_session_listener);
        }
    }

    #endregion

    #region PRIVATE

    void add_listeners()
    {
        // These listeners are never detached in this class, unlike the login, create and logout
        // listeners, which are attached per request.
        AccountsManager.on_account_renew_token_started_event += on_account_renew_token_started_listener;
        AccountsManager.on_account_renew_token_finished_event += on_account_renew_token_finished_listener;
        ABTestManager.OnDownloadsFinished += on_ab_test_downloads_finished_listener;
    }

    void create_account(AccountServiceType service_type)
    {
        // Refuses while busy; otherwise the recorded service type keeps IsBusy true until
        // on_login_result resets it.
        if (IsBusy)
        {
            return;
        }

        m_last_service_type = service_type;
        LoginStatus = global::LoginStatus.CreatingAccount;
        AccountsManager.on_account_login_event += on_account_create_listener;
        Singleton<AccountsManager>.Instance.create_account(service_type);
    }

    /// <summary>
    /// Records the A/B test start time and initializes the A/B test manager, or only switches its
    /// user id if it is already initialized. It then checks once per frame until downloads finish
    /// or the timeout passes. An exception from initialization is recorded as a metric, and the
    /// wait still runs.
    /// </summary>
    IEnumerator init_leanplum_coroutine(string user_id)
    {
        Main.log_load_time("Initializing Leanplum");
        LeanplumTimeStart = Time.realtimeSinceStartup;

		Singleton<ABTestManager>.Instance.set_network_timeout(LEANPLUM_DOWNLOAD_TIMEOUT, LEANPLUM_START_TIMEOUT);

		Dictionary<string, object> attributes = new Dictionary<string, object>
        {
			{ KEY_ENVIRONMENT, EnvironmentManager.get_leanplum_attribute() }
		};

		try
		{
			if (Singleton<ABTestManager>.Instance.Initialized)
			{
                Singleton<ABTestManager>.Instance.user_id = user_id;
			}
			else
			{
				Singleton<ABTestManager>.Instance.initialize(user_id, m_advertiser_id, attributes);
                MonoBehaviourSingleton<GameMetrics>.Instance.setup();
			}
        }
        catch( Exception ex )
        {
            track_leanplum_metrics(ex.ToString());
        }

        // Example: a start at unscaledTime 5.0 gives time_out 15.0, and the first frame after 15.0
        // records TimeOut and stops waiting.
        float time_out = Time.unscaledTime + Mathf.Max(LEANPLUM_DOWNLOAD_TIMEOUT, LEANPLUM_START_TIMEOUT);
        while (!m_are_ab_test_downloads_finished)
        {
            if (time_out < Time.unscaledTime)
            {
                track_leanplum_metrics("TimeOut");
                break;
            }

            yield return null;
        }
    }

    void login_gc_social()
    {
        // If AccountsManager is already logged in, this only refreshes the ids and the session;
        // otherwise it logs in with empty credentials and continues in on_account_login_listener.
        if (Singleton<AccountsManager>.Instance.IsLoggedIn)
        {
            refresh_account_data();
            return;
        }

        if (IsBusy)
        {
            return;
        }
		
		m_last_service_type = AccountServiceType.Guest;
        LoginStatus = global::LoginStatus.LoggingIn;
        AccountsManager.on_account_login_event += on_account_login_listener;
        Singleton<AccountsManager>.Instance.login(string.Empty, string.Empty);
    }

    void login_social(SocialAccountInfo account_info)
    {
        if (IsBusy)
        {
            return;
        }

        if (on_player_login_begin_event != null)
        {
            on_player_login_begin_event();
        }

        // Wipes the stored ids and the downloads flag before switching, so the new account gets
        // fresh ids and a rerun of the A/B test setup.
        GCID = string.Empty;
        UserGUID = string.Empty;
        m_are_ab_test_downloads_finished = false;

        // A new account clears the created flag and user guid and goes through create_account; an
        // existing one logs in with its service type.
        if (account_info.IsNewAccount)
        {
            IsGCAccountCreated = false;
            UserIDs.reset_user_guid(string.Empty);
            create_account(account_info.ServiceType);
        }
        else
        {
			m_last_service_type = AccountServiceType.Guest;
            LoginStatus = global::LoginStatus.LoggingIn;
            AccountsManager.on_account_login_event += on_account_login_listener;
            Singleton<AccountsManager>.Instance.login(account_info.ServiceType, true);
        }
    }

    void start_session(string user_id)
    {
        // start_session_coroutine runs under COROUTINE_NAME_START_SESSION, with this object as its
        // owner.
        CoroutineManager.Instance.start_coroutine(this, COROUTINE_NAME_START_SESSION, start_session_coroutine(user_id));
    }

    IEnumerator start_session_coroutine(string user_id)
    {
        // Session order: A/B test setup, skipped if downloads already finished, then the server
        // session, whose callback init_game_data requests the game data that decides the login
        // result.
        if (!m_are_ab_test_downloads_finished)
        {
            yield return init_leanplum_coroutine(user_id);
        }

        RESTfulServerCall.start_session(init_game_data);
    }

    // CALLBACKS

    void on_account_renew_token_started_listener()
    {
        // Dropping the account-check listener keeps it from marking the player idle while the
        // renewal holds the busy state.
        AccountsManager.on_account_check_finished_event -= on_account_check_finished_listener;

        LoginStatus = LoginStatus.RenewingToken;
		m_last_service_type = AccountServiceType.Guest;
    }
    
	void on_account_renew_token_finished_listener(bool successful)
	{
		// Either renewal result ends the busy state.
		LoginStatus = successful ? LoginStatus.RenewedToken : LoginStatus.RenewTokenFailed;
		m_last_service_type = AccountServiceType.Unknown;
	}

    void on_expire_session_listener(object obj)
    {
        RESTfulServerCallBase rsc = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(rsc))
        {
            return;
        }

        string token;
        if (DictHelper.try_get_object(rsc.ResponseData, KEY_TOKEN, out token))
        {
        }
    }

    void on_account_check_finished_listener(List<GCAccountInfo> accounts)
    {
        // Detaches itself, so only the first check result clears the busy state set in setup.
        AccountsManager.on_account_check_finished_event -= on_account_check_finished_listener;
        m_last_service_type = AccountServiceType.Unknown;
    }

	void on_account_create_listener(AccountResponseInfo response)
	{
		// Detaches first so each reply is handled once; the retry below attaches the listener
		// again.
		AccountsManager.on_account_login_event -= on_account_create_listener;

		// When the name is taken and the server suggests another, creation is retried under that
		// name with the same service type, and IsBusy stays set.
		if (response.ErrorCode == AccountsApiRelay.ErrorCode.SFErrorUserAlreadyRegistered && !string.IsNullOrEmpty (response.SuggestedUsername))
		{
			AccountsManager.on_account_login_event += on_account_create_listener;
			UserIDs.reset_user_guid (response.SuggestedUsername);
			Singleton<AccountsManager>.Instance.create_account (m_last_service_type);
			return;
		}

        if (response.ErrorCode != AccountsApiRelay.ErrorCode.SFErrorNone)
        {
            LoginStatus = LoginStatus.CreateAccountFailed;
            on_login_result(false);
            return;
        }

        // Setting the created flag raises on_player_account_created_event, and GCID is saved
        // before BattleID, the SHA-256 hash of GCID, and the session follow.
        LoginStatus = LoginStatus.LoggedIn;
        IsGCAccountCreated = true;
        GCID = Singleton<AccountsManager>.Instance.GCID;
        Main.save(); // save GCID when its valid
		
		BattleID = CryptoUtilities.hash_sha256(Singleton<AccountsManager>.Instance.GCID);
		start_session(Singleton<AccountsManager>.Instance.GCID);
	}

	void on_account_login_listener(AccountResponseInfo response)
	{
		AccountsManager.on_account_login_event -= on_account_login_listener;

		if (response.ErrorCode == AccountsApiRelay.ErrorCode.SFErrorNoUserFound)
		{
			// account deleted on server and still in local cache
			m_last_service_type = AccountServiceType.Unknown;
			// The busy state was cleared just above because create_account refuses while busy; a
			// fresh guest account replaces the one the server no longer has.
			IsGCAccountCreated = false;
            create_account(AccountServiceType.Guest);
			return;
		}
		else if (response.ErrorCode != AccountsApiRelay.ErrorCode.SFErrorNone)
		{
			LoginStatus = LoginStatus.LoginFailed;
			on_login_result(false);
			return;
		}
		
		// Unlike creation, a successful login leaves the created flag untouched and does not call
		// Main.save.
		GCID = Singleton<AccountsManager>.Instance.GCID;
		BattleID = CryptoUtilities.hash_sha256(Singleton<AccountsManager>.Instance.GCID);
		start_session(Singleton<AccountsManager>.Instance.GCID);
	}

    void on_accounts_logout_listener(bool successful)
    {
        // Runs once per logout call; a pending switch_account login starts only on success, and
        // the pending account is dropped either way.
        AccountsManager.on_accounts_logout_event -= on_accounts_logout_listener;

        if (successful)
        {
            LoginStatus = LoginStatus.LoggedOut;
        }

        if (on_player_logout_event != null)
        {
            on_player_logout_event(successful);
        }

        if (successful && m_login_social_account != null)
        {
            login_social(m_login_social_account);
        }

        m_login_social_account = null;
    }

    void on_login_result(bool successful)
    {
		// Every login attempt ends here: the busy state is cleared, and on success the user guid
		// is reset to the AccountsManager username before on_player_login_event fires.
		m_last_service_type = AccountServiceType.Unknown;

        if (successful)
        {
            UserIDs.reset_user_guid(Singleton<AccountsManager>.Instance.GCUsername);
        }

        if (on_player_login_event != null)
        {
            on_player_login_event(successful);
        }
    }

    void init_game_data()
    {
        RESTfulServerCallManager.send(RESTfulActionType.AccountInitGameData, on_init_game_data_call_finished);
    }

    void login_or_create_gc_internal()
    {
        // For a created account, this makes UserIDs and the saved UserGUID agree, seeding UserGUID
        // from UserIDs when empty and pushing the saved value into UserIDs otherwise, then logs
        // in. Without a created account, it starts guest creation and stores the current user id
        // as UserGUID.
        if (IsGCAccountCreated)
        {
            if (string.IsNullOrEmpty(UserGUID))
            {
                UserGUID = UserIDs.get_user_id(UserIDType.SFSInternal);
            }
            else if (UserGUID != UserIDs.get_user_id(UserIDType.SFSInternal))
            {
                UserIDs.reset_user_guid(UserGUID);
            }

            login_gc_social();
        }
        else
        {
            create_account(AccountServiceType.Guest);

            // store initial user id
            UserGUID = UserIDs.get_user_id(UserIDType.SFSInternal);
        }
    }

    // CALLBACKS /////

    void on_check_login_call_finished(GCServerRelay relay)
    {
        AccountsApiRelay accounts_relay = relay as AccountsApiRelay;

        // A missing or failed reply ends the login as failed. A new_username in the reply replaces
        // the saved and live username before logging in; otherwise the normal login-or-create path
        // runs.
        if (accounts_relay == null || accounts_relay.ResponseErrorCode != AccountsApiRelay.ErrorCode.SFErrorNone)
        {
            on_login_result(false);

            return;
        }

        // if username changed use new one
        string new_username;
        if (DictHelper.try_get_object(accounts_relay.ResponseData, KEY_NEW_USERNAME, out new_username))
        {
            UserGUID = new_username;
            UserIDs.reset_user_guid(new_username);
            Singleton<AccountsManager>.Instance.update_username(new_username, string.Empty);

            login_gc_social();
        }
        else
        {
            login_or_create_gc_internal();
        }
    }

    void on_init_game_data_call_finished(object obj)
    {
        RESTfulServerCallBase rsc = obj as RESTfulServerCallBase;

        // Game data initialization is the last step, so its result becomes the login result.
        if (!RESTfulServerCallManager.validate_response(rsc))
        {
            LoginStatus = LoginStatus.InitializeDataFailed;
            on_login_result(false);
            return;
        }

        LoginStatus = LoginStatus.InitializedData;
        on_login_result(true);
    }

    void on_ab_test_downloads_finished_listener()
    {
        // The load time is logged only on the first completion, but the download-time metric is
        // recorded on every call.
        if (!m_are_ab_test_downloads_finished)
        {
            Main.log_load_time("Leanplum Download Complete");
        }

        m_are_ab_test_downloads_finished = true;
        track_leanplum_metrics("DownloadTime");
    }

    void track_leanplum_metrics(string key)
    {
        // Elapsed seconds since LeanplumTimeStart; for example, a start at 3.5 and a call at 5.0
        // record 1.5 seconds under the given key.
        string time = (Time.realtimeSinceStartup - LeanplumTimeStart).ToString();

        // Track Leanplum Time through the MetricEvent
        Dictionary<string,string> data = new Dictionary<string,string>();
        data[key] = time;
        GameMetrics.track_event( new MetricEventData("Leanplum", "Plugins", data) );
    }

    #endregion
}
