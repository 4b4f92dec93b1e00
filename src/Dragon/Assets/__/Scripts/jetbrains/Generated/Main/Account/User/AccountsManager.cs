using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's GC account on the accounts server (EnvironmentManager.AccountsURL, through AccountsApiRelay): creating
/// it, logging in and out, renewing its session token, and the social sign-in services (AccountAdapterBase) attached to it.
/// The account's id, username, password hash, session token and attached services are kept in the saved data, so that the
/// next start of the program logs the same account in. Each call reports through its event on the call's reply.
/// </summary>
public class AccountsManager : Singleton<AccountsManager>
{
	#region Constants
	private const string ACTION_ATTACH = "account/attach";
	private const string ACTION_CHECK = "account/check";
	private const string ACTION_CREATE = "account/create";
	private const string ACTION_DETACH = "account/detach";
	private const string ACTION_GET_ACCOUNTS = "account/get_accounts";
	private const string ACTION_LOGIN = "account/login";
	private const string ACTION_RENEW_TOKEN = "account/renew_token";

	private const string KEY_ACCOUNTS = "accounts";
	private const string KEY_ADVERTISER_ID = "advertiser_id";
	private const string KEY_ATTACHED_SERVICES = "attached_services";
	private const string KEY_EXTRA_DATA = "extra_data";
	private const string KEY_GC_ID = "gc_id";
	private const string KEY_PASSWORD_HASH = "password_hash";
	private const string KEY_SERVICE_ID = "service_id";
	private const string KEY_SERVICE_TYPE = "service_type";
	private const string KEY_SERVICES = "services";
	private const string KEY_SUGGESTED_USERNAME = "suggested_username";
	private const string KEY_USERNAME = "username";
	private const string KEY_VENDOR_ID = "vendor_id";

	private const string SAVE_KEY_ATTACHED_SERVICES = "AccountsManager::attached_services";
	private const string SAVE_KEY_GC_ID = "AccountsManager::gc_id";
	private const string SAVE_KEY_PASSWORD_HASH = "AccountsManager::password_hash";
	private const string SAVE_KEY_SESSION_TOKEN = "AccountsManager::session_token";
	private const string SAVE_KEY_USERNAME = "AccountsManager::username";

	private const char SERVICE_SEPARATOR = ',';

	/// <summary>The accounts server's names of the services.</summary>
	private static readonly Dictionary<AccountServiceType, string> SERVICE_NAMES = new Dictionary<AccountServiceType, string>(new EnumEqualityComparer<AccountServiceType>())
	{
		{ AccountServiceType.Guest, "guest" },
		{ AccountServiceType.GarnoDor, "garnodor" },
		{ AccountServiceType.Facebook, "facebook" },
		{ AccountServiceType.GameCenter, "game_center" },
		{ AccountServiceType.GooglePlayGames, "google_play" }
	};
	private static readonly Dictionary<string, AccountServiceType> SERVICE_TYPES = SERVICE_NAMES.transpose();
	#endregion

	#region Events
	public static event Action<AccountResponseInfo> on_account_attach_event;
	public static event Action<List<GCAccountInfo>> on_account_check_finished_event;
	public static event Action<AccountResponseInfo> on_account_login_event;
	/// <summary>(service, success) when the player signed out of a social service.</summary>
	public static event Action<AccountServiceType, bool> on_account_logout_event;
	public static event Action<bool> on_account_renew_token_finished_event;
	public static event Action on_account_renew_token_started_event;
	/// <summary>Raised when the player logged out of the GC account.</summary>
	public static event Action<bool> on_accounts_logout_event;
	#endregion

	#region Fields
	private readonly Dictionary<AccountServiceType, AccountAdapterBase> m_adapters = new Dictionary<AccountServiceType, AccountAdapterBase>(new EnumEqualityComparer<AccountServiceType>());
	private string m_password_hash = string.Empty;
	private bool m_is_renewing_token;
	#endregion

	#region Constructors
	private AccountsManager()
	{
		current_attached_services = new List<AccountServiceType>();
		GCID = string.Empty;
		GCUsername = string.Empty;
		SessionToken = string.Empty;

		add_adapter(new FacebookAccountAdapter());
		add_adapter(new GameCenterAccountAdapter());
		add_adapter(new GooglePlayGamesAccountAdapter());
	}
	#endregion

	#region Properties
	/// <summary>The social services attached to the GC account.</summary>
	public List<AccountServiceType> current_attached_services { get; private set; }

	public string GCID { get; private set; }

	public string GCUsername { get; private set; }

	public bool IsLoggedIn { get; private set; }

	public string SessionToken { get; private set; }
	#endregion

	#region Public
	/// <summary>
	/// Reads the saved account, signs in again to the social services attached to it, and asks the server which GC
	/// accounts those are attached to (on_account_check_finished_event).
	/// </summary>
	public void initialize()
	{
		IsLoggedIn = false;
		m_is_renewing_token = false;
		GCID = PlayerPrefs.GetString(SAVE_KEY_GC_ID, string.Empty);
		GCUsername = PlayerPrefs.GetString(SAVE_KEY_USERNAME, string.Empty);
		m_password_hash = PlayerPrefs.GetString(SAVE_KEY_PASSWORD_HASH, string.Empty);
		SessionToken = PlayerPrefs.GetString(SAVE_KEY_SESSION_TOKEN, string.Empty);
		current_attached_services = parse_services(PlayerPrefs.GetString(SAVE_KEY_ATTACHED_SERVICES, string.Empty));

		foreach (AccountServiceType service_type in current_attached_services)
		{
			AccountAdapterBase adapter = get_account_adapter(service_type);
			if (adapter != null && !adapter.IsLoggedIn)
			{
				adapter.login();
			}
		}

		check_account_discrepancies();
	}

	public AccountAdapterBase get_account_adapter(AccountServiceType service_type)
	{
		AccountAdapterBase adapter;
		return m_adapters.TryGetValue(service_type, out adapter) ? adapter : null;
	}

	/// <summary>Asks the server whether the account with that id still has that username; the reply names the new one (new_username) where it changed.</summary>
	public void check_login(string username, string gc_id, Action<GCServerRelay> callback)
	{
		Dictionary<string, object> request = create_request(ACTION_CHECK);
		request[KEY_USERNAME] = username;
		request[KEY_GC_ID] = gc_id;
		send(request, callback);
	}

	/// <summary>Asks the server which GC accounts the signed-in social services are attached to (on_account_check_finished_event).</summary>
	public void check_account_discrepancies()
	{
		Dictionary<string, object> services = get_signed_in_services();
		if (services.Count == 0)
		{
			raise_account_check_finished(new List<GCAccountInfo>());
			return;
		}

		Dictionary<string, object> request = create_request(ACTION_GET_ACCOUNTS);
		request[KEY_SERVICES] = services;
		send(request, on_get_accounts_finished);
	}

	/// <summary>Creates a new GC account under the device user's GUID, signed in with that service (a guest account, or a social service's account).</summary>
	public void create_account(AccountServiceType service_type)
	{
		string username = UserIDs.get_user_id(UserIDType.SFSInternal);
		string password_hash = CryptoUtilities.hash_sha256(Guid.NewGuid().ToString("N") + username);
		Dictionary<string, object> request = create_request(ACTION_CREATE);
		request[KEY_USERNAME] = username;
		request[KEY_PASSWORD_HASH] = password_hash;
		request[KEY_SERVICE_TYPE] = get_service_name(service_type);

		if (is_social_service(service_type))
		{
			AccountAdapterBase adapter = get_account_adapter(service_type);
			if (adapter == null || !(adapter.IsLoggedIn || adapter.login()))
			{
				raise_account_login(new AccountResponseInfo(AccountsApiRelay.ErrorCode.SFErrorInvalidData));
				return;
			}
			request[KEY_SERVICE_ID] = adapter.UserID;
		}

		send(request, relay => on_login_finished(relay, password_hash));
	}

	/// <summary>Logs in to the GC account with that username and password; empty ones log in to the saved account.</summary>
	public void login(string username, string password)
	{
		string password_hash = string.IsNullOrEmpty(password) ? m_password_hash : CryptoUtilities.hash_sha256(password);
		if (string.IsNullOrEmpty(username))
		{
			username = GCUsername;
		}

		if (string.IsNullOrEmpty(username))
		{
			raise_account_login(new AccountResponseInfo(AccountsApiRelay.ErrorCode.SFErrorNoUserFound));
			return;
		}

		Dictionary<string, object> request = create_request(ACTION_LOGIN);
		request[KEY_USERNAME] = username;
		request[KEY_PASSWORD_HASH] = password_hash;
		send(request, relay => on_login_finished(relay, password_hash));
	}

	/// <summary>
	/// Signs in to the social service (interactive: the service may ask the player), then, where no GC account is logged in,
	/// logs in to the GC account attached to it. on_account_login_event reports the result.
	/// </summary>
	public void login(AccountServiceType service_type, bool interactive)
	{
		AccountAdapterBase adapter = get_account_adapter(service_type);
		if (adapter == null || !(adapter.IsLoggedIn || (interactive && adapter.login())))
		{
			raise_account_login(new AccountResponseInfo(AccountsApiRelay.ErrorCode.SFErrorInvalidData));
			return;
		}

		if (IsLoggedIn)
		{
			raise_account_login(new AccountResponseInfo(AccountsApiRelay.ErrorCode.None));
			return;
		}

		Dictionary<string, object> request = create_request(ACTION_LOGIN);
		request[KEY_SERVICE_TYPE] = get_service_name(service_type);
		request[KEY_SERVICE_ID] = adapter.UserID;
		send(request, relay => on_login_finished(relay, null));
	}

	/// <summary>Signs out of that social service; Unknown (or the GC account's own types) logs out of the GC account, keeping its saved credentials.</summary>
	public void logout(AccountServiceType service_type)
	{
		if (!is_social_service(service_type))
		{
			IsLoggedIn = false;
			m_is_renewing_token = false;
			SessionToken = string.Empty;
			PlayerPrefs.SetString(SAVE_KEY_SESSION_TOKEN, string.Empty);
			PlayerPrefs.Save();

			if (on_accounts_logout_event != null)
			{
				on_accounts_logout_event(true);
			}
			return;
		}

		AccountAdapterBase adapter = get_account_adapter(service_type);
		if (adapter != null)
		{
			adapter.logout();
		}

		if (on_account_logout_event != null)
		{
			on_account_logout_event(service_type, adapter != null);
		}
	}

	/// <summary>Attaches the social service's account to the logged-in GC account (on_account_attach_event).</summary>
	public void attach_new_account(AccountServiceType service_type)
	{
		AccountAdapterBase adapter = get_account_adapter(service_type);
		if (!IsLoggedIn || adapter == null || !(adapter.IsLoggedIn || adapter.login()))
		{
			raise_account_attach(new AccountResponseInfo(AccountsApiRelay.ErrorCode.SFErrorInvalidData));
			return;
		}

		Dictionary<string, object> request = create_request(ACTION_ATTACH);
		request[KEY_GC_ID] = GCID;
		request[AccountsApiRelay.KEY_SESSION_TOKEN] = SessionToken;
		request[KEY_SERVICE_TYPE] = get_service_name(service_type);
		request[KEY_SERVICE_ID] = adapter.UserID;
		send(request, on_attach_finished);
	}

	/// <summary>Gets a new session token for the GC account (on_account_renew_token_started_event, then on_account_renew_token_finished_event).</summary>
	public void renew_token()
	{
		if (m_is_renewing_token)
		{
			return;
		}
		m_is_renewing_token = true;

		if (on_account_renew_token_started_event != null)
		{
			on_account_renew_token_started_event();
		}

		Dictionary<string, object> request = create_request(ACTION_RENEW_TOKEN);
		request[KEY_GC_ID] = GCID;
		request[KEY_USERNAME] = GCUsername;
		request[KEY_PASSWORD_HASH] = m_password_hash;
		send(request, on_renew_token_finished);
	}

	/// <summary>Keeps the account's new username (and password, where one is given).</summary>
	public void update_username(string username, string password)
	{
		GCUsername = username ?? string.Empty;
		if (!string.IsNullOrEmpty(password))
		{
			m_password_hash = CryptoUtilities.hash_sha256(password);
		}
		save();
	}

	/// <summary>Detaches the signed-in account of that service from every GC account it is attached to.</summary>
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_erase_service_id_from_all_accounts(AccountServiceType service_type)
	{
		AccountAdapterBase adapter = get_account_adapter(service_type);
		if (adapter == null || !adapter.IsLoggedIn)
		{
			return;
		}

		Dictionary<string, object> request = create_request(ACTION_DETACH);
		request[KEY_SERVICE_TYPE] = get_service_name(service_type);
		request[KEY_SERVICE_ID] = adapter.UserID;
		send(request, relay =>
		{
			AccountsApiRelay accounts_relay = relay as AccountsApiRelay;
			if (accounts_relay != null && accounts_relay.ResponseErrorCode == AccountsApiRelay.ErrorCode.None)
			{
				current_attached_services.Remove(service_type);
				save();
			}
		});
	}
	#endregion

	#region Internal
	/// <summary>Takes the session token from the reply to the start of a session.</summary>
	internal void apply_session(Dictionary<string, object> data)
	{
		string session_token;
		if (DictHelper.try_get_object(data, AccountsApiRelay.KEY_SESSION_TOKEN, out session_token, true) && !string.IsNullOrEmpty(session_token))
		{
			SessionToken = session_token;
			save();
		}
	}
	#endregion

	#region Private
	private void add_adapter(AccountAdapterBase adapter)
	{
		m_adapters[adapter.ServiceType] = adapter;
	}

	private static bool is_social_service(AccountServiceType service_type)
	{
		return service_type == AccountServiceType.Facebook || service_type == AccountServiceType.GameCenter || service_type == AccountServiceType.GooglePlayGames;
	}

	private static string get_service_name(AccountServiceType service_type)
	{
		string name;
		return SERVICE_NAMES.TryGetValue(service_type, out name) ? name : SERVICE_NAMES[AccountServiceType.Guest];
	}

	private static List<AccountServiceType> parse_services(object value)
	{
		List<AccountServiceType> services = new List<AccountServiceType>();
		IEnumerable<object> names = value as List<object>;
		if (names == null && value is string)
		{
			names = ((string)value).Split(new[] { SERVICE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
		}
		if (names == null)
		{
			return services;
		}

		foreach (object name in names)
		{
			AccountServiceType service_type;
			if (name is string && SERVICE_TYPES.TryGetValue((string)name, out service_type) && !services.Contains(service_type))
			{
				services.Add(service_type);
			}
		}
		return services;
	}

	private Dictionary<string, object> get_signed_in_services()
	{
		Dictionary<string, object> services = new Dictionary<string, object>();
		foreach (KeyValuePair<AccountServiceType, AccountAdapterBase> pair in m_adapters)
		{
			if (pair.Value.IsLoggedIn)
			{
				services[get_service_name(pair.Key)] = pair.Value.UserID;
			}
		}
		return services;
	}

	private static Dictionary<string, object> create_request(string action)
	{
		Dictionary<string, object> request = new Dictionary<string, object>();
		request[AccountsApiRelay.KEY_ACTION] = action;
		request[KEY_ADVERTISER_ID] = DeviceUtilities.AdvertiserID;
		request[KEY_VENDOR_ID] = DeviceUtilities.vendor_id;
		return request;
	}

	private static void send(Dictionary<string, object> request, Action<GCServerRelay> callback)
	{
		AccountsApiRelay relay = new AccountsApiRelay(request);
		if (callback != null)
		{
			relay.on_call_finished_event += callback;
		}
		relay.send();
	}

	private void save()
	{
		List<string> service_names = new List<string>(current_attached_services.Count);
		foreach (AccountServiceType service_type in current_attached_services)
		{
			service_names.Add(get_service_name(service_type));
		}

		PlayerPrefs.SetString(SAVE_KEY_GC_ID, GCID);
		PlayerPrefs.SetString(SAVE_KEY_USERNAME, GCUsername);
		PlayerPrefs.SetString(SAVE_KEY_PASSWORD_HASH, m_password_hash);
		PlayerPrefs.SetString(SAVE_KEY_SESSION_TOKEN, SessionToken);
		PlayerPrefs.SetString(SAVE_KEY_ATTACHED_SERVICES, string.Join(SERVICE_SEPARATOR.ToString(), service_names));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Takes the account that a create or log-in call's reply names, and logs it in; its password hash is the one the call sent,
	/// else (a log-in through a social service) the one the reply gives.
	/// </summary>
	private bool apply_account(Dictionary<string, object> data, string password_hash)
	{
		string gc_id;
		string username;
		string session_token;
		if (!DictHelper.try_get_object(data, KEY_GC_ID, out gc_id, true)
			|| !DictHelper.try_get_object(data, KEY_USERNAME, out username, true)
			|| !DictHelper.try_get_object(data, AccountsApiRelay.KEY_SESSION_TOKEN, out session_token, true))
		{
			return false;
		}

		if (string.IsNullOrEmpty(password_hash) && !DictHelper.try_get_object(data, KEY_PASSWORD_HASH, out password_hash, true))
		{
			return false;
		}
		object attached_services;
		if (data.TryGetValue(KEY_ATTACHED_SERVICES, out attached_services))
		{
			current_attached_services = parse_services(attached_services);
		}

		GCID = gc_id;
		GCUsername = username;
		m_password_hash = password_hash;
		SessionToken = session_token;
		IsLoggedIn = true;
		save();
		return true;
	}

	private void raise_account_login(AccountResponseInfo response)
	{
		if (on_account_login_event != null)
		{
			on_account_login_event(response);
		}
	}

	private void raise_account_attach(AccountResponseInfo response)
	{
		if (on_account_attach_event != null)
		{
			on_account_attach_event(response);
		}
	}

	private void raise_account_check_finished(List<GCAccountInfo> accounts)
	{
		if (on_account_check_finished_event != null)
		{
			on_account_check_finished_event(accounts);
		}
	}
	#endregion

	#region Callbacks
	private void on_login_finished(GCServerRelay relay, string password_hash)
	{
		AccountsApiRelay accounts_relay = (AccountsApiRelay)relay;
		AccountsApiRelay.ErrorCode error_code = accounts_relay.ResponseErrorCode;

		if (error_code == AccountsApiRelay.ErrorCode.None && !apply_account(accounts_relay.ResponseData, password_hash))
		{
			error_code = AccountsApiRelay.ErrorCode.SFErrorInvalidData;
		}

		string suggested_username;
		DictHelper.try_get_object(accounts_relay.ResponseData, KEY_SUGGESTED_USERNAME, out suggested_username, false);
		raise_account_login(new AccountResponseInfo(error_code, suggested_username));
	}

	private void on_attach_finished(GCServerRelay relay)
	{
		AccountsApiRelay accounts_relay = (AccountsApiRelay)relay;
		AccountsApiRelay.ErrorCode error_code = accounts_relay.ResponseErrorCode;

		object attached_services;
		if (error_code == AccountsApiRelay.ErrorCode.None)
		{
			if (accounts_relay.ResponseData.TryGetValue(KEY_ATTACHED_SERVICES, out attached_services))
			{
				current_attached_services = parse_services(attached_services);
				save();
			}
			else
			{
				error_code = AccountsApiRelay.ErrorCode.SFErrorInvalidData;
			}
		}

		raise_account_attach(new AccountResponseInfo(error_code));
	}

	private void on_get_accounts_finished(GCServerRelay relay)
	{
		AccountsApiRelay accounts_relay = (AccountsApiRelay)relay;
		List<GCAccountInfo> accounts = new List<GCAccountInfo>();

		List<object> entries;
		if (accounts_relay.ResponseErrorCode == AccountsApiRelay.ErrorCode.None && DictHelper.try_get_object(accounts_relay.ResponseData, KEY_ACCOUNTS, out entries, true))
		{
			foreach (object entry in entries)
			{
				Dictionary<string, object> account = entry as Dictionary<string, object>;
				if (account == null)
				{
					continue;
				}

				object services;
				account.TryGetValue(KEY_SERVICES, out services);
				string extra_data;
				DictHelper.try_get_object(account, KEY_EXTRA_DATA, out extra_data, false);
				accounts.Add(new GCAccountInfo(parse_services(services), extra_data));
			}
		}

		raise_account_check_finished(accounts);
	}

	private void on_renew_token_finished(GCServerRelay relay)
	{
		AccountsApiRelay accounts_relay = (AccountsApiRelay)relay;
		m_is_renewing_token = false;

		string session_token = null;
		bool success = accounts_relay.ResponseErrorCode == AccountsApiRelay.ErrorCode.None
			&& DictHelper.try_get_object(accounts_relay.ResponseData, AccountsApiRelay.KEY_SESSION_TOKEN, out session_token, true)
			&& !string.IsNullOrEmpty(session_token);
		if (success)
		{
			SessionToken = session_token;
			save();
		}

		if (on_account_renew_token_finished_event != null)
		{
			on_account_renew_token_finished_event(success);
		}
	}
	#endregion
}
