// Stand-in for the GC accounts API: guest and social accounts (check, create, log in, renew the session token, attach and detach sign-in
// services, find the accounts of signed-in services, a new one for a service's account that none has) and the start of a session, as
// AccountsManager and RESTfulServerCall.start_session call it.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	private const string KEY_ACCOUNTS = "accounts";
	private const string KEY_ATTACHED_SERVICES = "attached_services";
	private const string KEY_EXTRA_DATA = "extra_data";
	private const string KEY_NEW_USERNAME = "new_username";
	private const string KEY_PASSWORD_HASH = "password_hash";
	private const string KEY_SERVICE_ID = "service_id";
	private const string KEY_SERVICE_TYPE = "service_type";
	private const string KEY_SERVICES = "services";
	private const string KEY_SUGGESTED_USERNAME = "suggested_username";
	private const string KEY_USERNAME = "username";

	private const string SERVICE_GUEST = "guest";
	private static readonly string[] SOCIAL_SERVICES = { "facebook", "game_center", "google_play" };
	#endregion

	#region Actions
	/// <summary>Whether the account with that gc_id is known under another username now (new_username); unknown accounts have nothing to tell.</summary>
	[ServerAction("account/check", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> account_check(ServerRequest request)
	{
		string username = request.get_string(KEY_USERNAME, string.Empty);
		string gc_id = request.get_string(KEY_GC_ID, string.Empty);
		Dictionary<string, object> reply = new Dictionary<string, object>();
		if (State.Accounts.TryGetValue(gc_id, out AccountRecord account) && account.Username != username)
			reply[KEY_NEW_USERNAME] = account.Username;
		return reply;
	}

	/// <summary>Creates an account under a free username (a guest's, or one signed in with a social service), logged in.</summary>
	[ServerAction("account/create", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> account_create(ServerRequest request)
	{
		string username = request.require_string(KEY_USERNAME);
		string password_hash = request.require_string(KEY_PASSWORD_HASH);
		string service = request.get_string(KEY_SERVICE_TYPE, SERVICE_GUEST);

		if (find_account_by_username(username) != null)
		{
			throw request.error(ErrorCodes.SF_USER_ALREADY_REGISTERED, "The username is taken",
				new Dictionary<string, object> { { KEY_SUGGESTED_USERNAME, suggest_username(username) } });
		}

		AccountRecord account = new AccountRecord
		{
			GCID = new_gc_id(),
			Username = username,
			PasswordHash = password_hash,
			Created = request.Now
		};
		if (SOCIAL_SERVICES.Contains(service))
		{
			string service_id = request.require_string(KEY_SERVICE_ID);
			if (find_account_by_service(service, service_id) != null)
				throw request.error(ErrorCodes.SF_SERVICE_ALREADY_ATTACHED, "The " + service + " account is attached to another account");
			account.Services[service] = service_id;
		}
		State.Accounts[account.GCID] = account;
		return log_in(request, account, false);
	}

	/// <summary>Logs in with a username and password hash, or with a social service's account; the account's other sessions end.</summary>
	[ServerAction("account/login", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> account_login(ServerRequest request)
	{
		string service = request.get_string(KEY_SERVICE_TYPE);
		if (!string.IsNullOrEmpty(service))
		{
			AccountRecord social_account = find_account_by_service(service, request.require_string(KEY_SERVICE_ID));
			if (social_account == null)
				throw request.error(ErrorCodes.SF_NO_USER_FOUND, "No account is attached to that " + service + " account");
			return log_in(request, social_account, true);
		}

		AccountRecord account = find_account_by_username(request.require_string(KEY_USERNAME));
		if (account == null)
			throw request.error(ErrorCodes.SF_NO_USER_FOUND, "No such user");
		if (account.PasswordHash != request.get_string(KEY_PASSWORD_HASH))
			throw request.error(ErrorCodes.SF_WRONG_PASSWORD, "Wrong password");
		return log_in(request, account, false);
	}

	/// <summary>
	/// A new session token for the account in place of its expired one, given its credentials; a token that has not expired is handed back (a
	/// second renewal, for the calls that went with the token that the first one replaced).
	/// </summary>
	[ServerAction("account/renew_token", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> account_renew_token(ServerRequest request)
	{
		if (!State.Accounts.TryGetValue(request.require_string(KEY_GC_ID), out AccountRecord account))
			throw request.error(ErrorCodes.SF_NO_USER_FOUND, "No such account");
		if (account.Username != request.get_string(KEY_USERNAME) || account.PasswordHash != request.get_string(KEY_PASSWORD_HASH))
			throw request.error(ErrorCodes.SF_WRONG_PASSWORD, "Wrong credentials");

		if (request.Now > account.SessionTokenExpires)
		{
			account.RenewedToken = account.SessionToken;
			give_session_token(account, request.Now);
		}
		return new Dictionary<string, object> { { KEY_SESSION_TOKEN, account.SessionToken } };
	}

	/// <summary>Attaches a social service's account to the logged-in account.</summary>
	[ServerAction("account/attach", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> account_attach(ServerRequest request)
	{
		AccountRecord account = authenticate_accounts(request);
		string service = request.require_string(KEY_SERVICE_TYPE);
		string service_id = request.require_string(KEY_SERVICE_ID);
		if (!SOCIAL_SERVICES.Contains(service))
			throw request.error(ErrorCodes.SF_INVALID_DATA, "Unknown service '" + service + "'");

		AccountRecord owner = find_account_by_service(service, service_id);
		if (owner != null && owner != account)
			throw request.error(ErrorCodes.SF_SERVICE_ALREADY_ATTACHED, "The " + service + " account is attached to another account");
		account.Services[service] = service_id;
		return new Dictionary<string, object> { { KEY_ATTACHED_SERVICES, attached_services(account) } };
	}

	/// <summary>Detaches a social service's account from every account it is attached to.</summary>
	[ServerAction("account/detach", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> account_detach(ServerRequest request)
	{
		string service = request.require_string(KEY_SERVICE_TYPE);
		string service_id = request.require_string(KEY_SERVICE_ID);
		int detached = 0;
		foreach (AccountRecord account in State.Accounts.Values)
		{
			if (account.Services.TryGetValue(service, out string id) && id == service_id)
			{
				account.Services.Remove(service);
				++detached;
			}
		}
		return new Dictionary<string, object> { { "detached", detached } };
	}

	/// <summary>The accounts that the signed-in services' accounts are attached to, each with what its player's game tells about it.</summary>
	[ServerAction("account/get_accounts", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> account_get_accounts(ServerRequest request)
	{
		Dictionary<string, object> services = request.get_object(KEY_SERVICES) ?? new Dictionary<string, object>();
		List<object> accounts = new List<object>();
		foreach (AccountRecord account in State.Accounts.Values)
		{
			bool attached = services.Any(pair => account.Services.TryGetValue(pair.Key, out string id) && id == pair.Value as string);
			if (!attached)
				continue;

			State.Players.TryGetValue(account.GCID, out PlayerState player);
			accounts.Add(new Dictionary<string, object>
			{
				{ KEY_GC_ID, account.GCID },
				{ KEY_SERVICES, attached_services(account) },
				{ KEY_EXTRA_DATA, player != null ? ServerJson.write(social_summary(player)) : string.Empty }
			});
		}
		// A service's account that no account has yet is a new one, with no game to tell of.
		foreach (KeyValuePair<string, object> pair in services.Where(pair => find_account_by_service(pair.Key, pair.Value as string) == null))
			accounts.Add(new Dictionary<string, object> { { KEY_SERVICES, new List<object> { pair.Key } }, { KEY_EXTRA_DATA, string.Empty } });
		return new Dictionary<string, object> { { KEY_ACCOUNTS, accounts } };
	}

	/// <summary>Starts a session of the logged-in account: its token stays valid for another SESSION_TOKEN_LIFETIME.</summary>
	[ServerAction("session/start", Api = ServerApi.Accounts, NeedsSession = false)]
	private Dictionary<string, object> session_start(ServerRequest request)
	{
		AccountRecord account = authenticate_accounts(request);
		account.SessionTokenExpires = request.Now + SESSION_TOKEN_LIFETIME;
		++account.Sessions;
		return new Dictionary<string, object>
		{
			{ KEY_SESSION_TOKEN, account.SessionToken },
			{ "session", account.Sessions }
		};
	}
	#endregion

	#region Helpers
	/// <summary>The account whose current session token the accounts request carries.</summary>
	private AccountRecord authenticate_accounts(ServerRequest request)
	{
		if (!State.Accounts.TryGetValue(request.get_string(KEY_GC_ID, string.Empty), out AccountRecord account))
			throw request.error(ErrorCodes.SF_NO_USER_FOUND, "No such account");
		if (account.SessionToken != request.get_string(KEY_SESSION_TOKEN) || request.Now > account.SessionTokenExpires)
			throw request.error(ErrorCodes.SF_INVALID_TOKEN, "The session token is not valid");
		return account;
	}

	private Dictionary<string, object> log_in(ServerRequest request, AccountRecord account, bool give_password)
	{
		give_session_token(account, request.Now);
		account.RenewedToken = null;
		account.LastLogin = request.Now;
		Dictionary<string, object> reply = new Dictionary<string, object>
		{
			{ KEY_GC_ID, account.GCID },
			{ KEY_USERNAME, account.Username },
			{ KEY_SESSION_TOKEN, account.SessionToken },
			{ KEY_ATTACHED_SERVICES, attached_services(account) }
		};
		// Signed in through a service, the device learns the credentials of the account it now plays.
		if (give_password)
			reply[KEY_PASSWORD_HASH] = account.PasswordHash;
		return reply;
	}

	private static void give_session_token(AccountRecord account, DateTime now)
	{
		account.SessionToken = new_id();
		account.SessionTokenExpires = now + SESSION_TOKEN_LIFETIME;
	}

	private static List<object> attached_services(AccountRecord account)
	{
		return account.Services.Keys.OrderBy(x => x, StringComparer.Ordinal).Cast<object>().ToList();
	}

	private AccountRecord find_account_by_username(string username)
	{
		return State.Accounts.Values.FirstOrDefault(x => x.Username == username);
	}

	private AccountRecord find_account_by_service(string service, string service_id)
	{
		return State.Accounts.Values.FirstOrDefault(x => x.Services.TryGetValue(service, out string id) && id == service_id);
	}

	/// <summary>The username with the lowest number appended that no account has.</summary>
	private string suggest_username(string username)
	{
		for (int i = 1; ; ++i)
		{
			string suggestion = username + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (find_account_by_username(suggestion) == null)
				return suggestion;
		}
	}

	private string new_gc_id()
	{
		string gc_id;
		do
		{
			gc_id = "gc" + new_id().Substring(0, 22);
		}
		while (State.Accounts.ContainsKey(gc_id));
		return gc_id;
	}

	/// <summary>What a linked account's game shows before the player switches to it (SocialAccountInfo reads it).</summary>
	private Dictionary<string, object> social_summary(PlayerState player)
	{
		Dictionary<string, object> summary = new Dictionary<string, object>
		{
			{ "display_name", player.DisplayName },
			{ "last_activity_time", player.LastActivity },
			{ "player_tag", player.PlayerTag },
			{ "level", player.Level },
			{ "trophies", player.Trophies }
		};
		if (player.ClanTag != null && State.Clans.TryGetValue(player.ClanTag, out ClanState clan))
		{
			summary["clan_name"] = clan.Name;
			summary["clan_icon"] = clan.Icon;
		}
		return summary;
	}
	#endregion
}
