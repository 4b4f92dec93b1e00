/*
 * Coordinates attaching, logging in and logging out of social accounts through the AccountsManager
 * singleton, and stores each attached service's user ID in player settings under a per-service
 * key. Only one operation runs at a time: s_pending_service_type holds the service in flight, and
 * public calls are ignored while it is set. Each one-shot listener removes itself and clears the
 * pending service before raising its public event. Login takes two steps: a successful login is
 * followed by an account discrepancy check, whose result is turned into SocialAccountInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SocialManager
{
	/// <summary>
	/// Only these three services can store a social ID. Any other service type gets a null save
	/// key, so get_social_id returns null for it.
	/// </summary>
	private static readonly Dictionary<AccountServiceType, string> SAVE_KEYS_SOCIAL_ID = new Dictionary<AccountServiceType, string>(new EnumEqualityComparer<AccountServiceType>())
	{
		{ AccountServiceType.Facebook, "SocialManager::FacebookID" },
		{ AccountServiceType.GameCenter, "SocialManager::GameCenterID" },
		{ AccountServiceType.GooglePlay, "SocialManager::GooglePlayID" }
	};

	public static event Action<AccountServiceType, bool> on_social_attach_event = null;
	public static event Action<AccountServiceType, SocialAccountInfo> on_social_login_event = null;
	public static event Action<AccountServiceType, bool> on_social_logout_event = null;

	/// <summary>
	/// Cached as true once any stored ID is seen, and nothing in this class sets it back to false.
	/// </summary>
	private static bool s_has_attached_accounts = false;

	/// <summary>
	/// Unknown means idle; any other value is the service whose request is waiting for its
	/// callback.
	/// </summary>
	private static AccountServiceType s_pending_service_type = AccountServiceType.Unknown;

	public static bool IsBusy
	{
		get
		{
			return s_pending_service_type != AccountServiceType.Unknown;
		}
	}

	public static bool HasAttachedAccounts
	{
		get
		{
			// Stored IDs are scanned only while the cache is false, so after the first hit the
			// answer is never rechecked.
			if (!s_has_attached_accounts)
			{
				foreach (KeyValuePair<AccountServiceType, string> pair in SAVE_KEYS_SOCIAL_ID)
				{
					if (!string.IsNullOrEmpty(get_social_id(pair.Key)))
					{
						s_has_attached_accounts = true;
						break;
					}
				}
			}

			return s_has_attached_accounts;
		}
	}

	public static void attach_account (AccountServiceType service_type)
	{
		// Unknown and GarnoDor are refused, as are calls made while another request is pending.
		if (service_type == AccountServiceType.Unknown || service_type == AccountServiceType.GarnoDor) { return; }

		if (s_pending_service_type != AccountServiceType.Unknown) { return; }

		AccountAdapterBase adapter	= Singleton<AccountsManager>.Instance.get_account_adapter(service_type);
		if (adapter == null) { return; }

		string saved_social_id = get_social_id(service_type);

		// If an ID is already stored for this service and it differs from the adapter's current
		// user ID, the attach is skipped.
		if (!string.IsNullOrEmpty(saved_social_id) && (saved_social_id != adapter.UserID)) { return; }

		s_pending_service_type = service_type;

		// The listener is added before the request so that a callback raised during
		// attach_new_account is not missed.
		AccountsManager.on_account_attach_event += on_account_attach_listener;
		Singleton<AccountsManager>.Instance.attach_new_account(service_type);
	}

	public static string get_display_name (AccountServiceType service_type)
	{
		AccountAdapterBase adapter = Singleton<AccountsManager>.Instance.get_account_adapter(service_type);
		return (adapter != null) ? adapter.DisplayName : null;
	}

	public static string get_social_id (AccountServiceType service_type)
	{
		// Returns null when player settings are not set up or the service has no save key.
		if (!Main.PlayerSettingsManager.IsSetup) { return null; }

		string key = get_social_id_save_key(service_type);
		if (string.IsNullOrEmpty(key)) { return null; }

		return Main.PlayerSettingsManager.get_string(key, null);
	}

	public static bool has_attached_account (AccountServiceType service_type)
	{
		return !string.IsNullOrEmpty(get_social_id(service_type));
	}

	public static bool is_logged_in (AccountServiceType service_type)
	{
		AccountAdapterBase adapter	= Singleton<AccountsManager>.Instance.get_account_adapter(service_type);
		return (adapter != null) && adapter.IsLoggedIn;
	}

	public static bool is_social_attached (AccountServiceType service_type)
	{
		// Requires the AccountsManager itself to be logged in, not just the service adapter as in
		// is_logged_in.
		return Singleton<AccountsManager>.Instance.IsLoggedIn && Singleton<AccountsManager>.Instance.current_attached_services.Contains(service_type);
	}

	public static void login (AccountServiceType service_type)
	{
		if (service_type == AccountServiceType.Unknown || service_type == AccountServiceType.GarnoDor) { return; }

		if (s_pending_service_type != AccountServiceType.Unknown) { return; }

		s_pending_service_type = service_type;

		AccountsManager.on_account_login_event += on_account_login_listener;
		Singleton<AccountsManager>.Instance.login(service_type, true);
	}

	public static void logout (AccountServiceType service_type)
	{
		if (service_type == AccountServiceType.Unknown || service_type == AccountServiceType.GarnoDor) { return; }

		if (s_pending_service_type != AccountServiceType.Unknown) { return; }

		s_pending_service_type = service_type;

		AccountsManager.on_account_logout_event += on_account_logout_listener;
		Singleton<AccountsManager>.Instance.logout(service_type);
	}

	public static void refresh_social_ids ()
	{
		foreach (AccountServiceType service_type in Singleton<AccountsManager>.Instance.current_attached_services)
		{
			refresh_social_id(service_type);
		}
	}

	private static string get_social_id_save_key (AccountServiceType service_type)
	{
		if (!Main.PlayerSettingsManager.IsSetup) { return null; }

		string value;
		return SAVE_KEYS_SOCIAL_ID.TryGetValue(service_type, out value) ? value : null;
	}

	private static void refresh_social_id (AccountServiceType service_type)
	{
		if (!Main.PlayerSettingsManager.IsSetup) { return; }

		string key = get_social_id_save_key(service_type);
		if (string.IsNullOrEmpty(key)) { return; }

		AccountAdapterBase adapter = Singleton<AccountsManager>.Instance.get_account_adapter(service_type);
		if (adapter == null) { return; }

		string social_id = adapter.UserID;

		// The adapter's ID is written even when empty, which overwrites any earlier stored ID.
		// Only a non-empty ID sets the attached flag.
		Main.PlayerSettingsManager.set_string(key, social_id);
		if (!string.IsNullOrEmpty(social_id)) { s_has_attached_accounts = true; }
	}

	private static void on_account_attach_listener (AccountResponseInfo response)
	{
		// Unsubscribes first so the listener runs once per request. It then captures the pending
		// service before clearing it, so handlers raised below can start a new request.
		AccountsManager.on_account_attach_event -= on_account_attach_listener;

		AccountServiceType service_type = s_pending_service_type;

		s_pending_service_type = AccountServiceType.Unknown;

		// A null response or any error code reports failure without touching the stored ID.
		if ((response == null) || (response.ErrorCode != AccountsApiRelay.ErrorCode.None))
		{
			if (on_social_attach_event != null) { on_social_attach_event(service_type, false); }

			return;
		}

		refresh_social_id(service_type);

		if (on_social_attach_event != null) { on_social_attach_event(service_type, true); }
	}

	private static void on_account_login_listener (AccountResponseInfo response)
	{
		AccountsManager.on_account_login_event -= on_account_login_listener;

		// On error the pending service is cleared here. On success it stays set through the
		// discrepancy check, so further requests keep being ignored until
		// on_account_check_finished_listener runs.
		if (response.ErrorCode != AccountsApiRelay.ErrorCode.None)
		{
			AccountServiceType service_type = s_pending_service_type;

			s_pending_service_type = AccountServiceType.Unknown;

			if (on_social_login_event != null) { on_social_login_event(service_type, null); }

			return;
		}

		AccountsManager.on_account_check_finished_event += on_account_check_finished_listener;
		Singleton<AccountsManager>.Instance.check_account_discrepancies();
	}

	private static void on_account_logout_listener (AccountServiceType service_type, bool success)
	{
		AccountsManager.on_account_logout_event -= on_account_logout_listener;

		s_pending_service_type = AccountServiceType.Unknown;

		if (on_social_logout_event != null) { on_social_logout_event(service_type, success); }
	}

	private static void on_account_check_finished_listener (List<GCAccountInfo> accounts)
	{
		AccountsManager.on_account_check_finished_event -= on_account_check_finished_listener;

		AccountServiceType service_type = s_pending_service_type;

		s_pending_service_type = AccountServiceType.Unknown;

		GCAccountInfo account_info = accounts.Find(x => x.Accounts.Contains(service_type));

		// No account listing the service gives null. Empty extra data gives a new-account
		// SocialAccountInfo at level 1. Extra data that does not parse to a dictionary gives null.
		// Otherwise the listener raises a profile built from the parsed data.
		if (account_info == null)
		{
			if (on_social_login_event != null) { on_social_login_event(service_type, null); }

			return;
		}

		if (string.IsNullOrEmpty(account_info.ExtraData))
		{
			if (on_social_login_event != null) { on_social_login_event(service_type, new SocialAccountInfo(service_type)); }

			return;
		}

		Dictionary<string, object> dict = account_info.ExtraData.dictionary_from_json();

		if (dict == null)
		{
			if (on_social_login_event != null) { on_social_login_event(service_type, null); }

			return;
		}

		SocialAccountInfo info = new SocialAccountInfo(service_type, dict);

		if (on_social_login_event != null) { on_social_login_event(service_type, info); }
	}
}
