// Stand-in for the game's REST server and the GC accounts API (not game types): one in-process server that answers both APIs through
// ServerStandIns, from the accounts and the players' game data that it keeps (saved to Application.persistentDataPath/ServerStandIn.json, so
// that the next start of the program finds them) and the game's content data (Data/*.json).
//
// A request is a JSON object whose "action" names the action; the reply is {"success": true, "data": {...}, "server_time": "...Z"} or
// {"success": false, "code": n, "errorstr": "...", "server_time": "...Z"}, in the envelope that RESTfulServerCallBase and AccountsApiRelay read.
// Each action is a method of this partial class marked [ServerAction("route")] (see Actions/, a file for each part of the game): REST actions
// need a valid session ("gc_id" and "session_token") and the account's game data, unless their attribute says otherwise.
//
// Start: GameServer.register("http://127.0.0.1:8080/api", "http://127.0.0.1:8080/accounts") (the URLs of EnvironmentManager's environment).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

public partial class GameServer
{
	#region Constants
	public const string STATE_FILE_NAME = "ServerStandIn.json";
	/// <summary>The oldest call system version (GCServerRelay.CURRENT_REST_SYSTEM_VERSION) that the REST server still answers.</summary>
	public const int MIN_SYSTEM_VERSION = 2;
	public const string CONTROL_SYSTEM_VERSION = "GCServerCallSystemVersion";
	/// <summary>How long a session token stays valid after it was given or last used to start a session.</summary>
	public static readonly TimeSpan SESSION_TOKEN_LIFETIME = TimeSpan.FromHours(24);

	private const string KEY_ACTION = "action";
	private const string KEY_GC_ID = "gc_id";
	private const string KEY_SESSION_TOKEN = "session_token";
	private const string DAY_FORMAT = "yyyy-MM-dd";
	private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	#endregion

	#region Types
	private sealed class Route
	{
		public MethodInfo Method;
		public ServerActionAttribute Attribute;
	}
	#endregion

	#region Fields
	private static GameServer s_instance;

	private readonly object m_lock = new object();
	private readonly Dictionary<string, Route> m_routes = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase);
	private readonly JsonSerializerSettings m_state_settings = new JsonSerializerSettings
	{
		Formatting = Formatting.Indented,
		DateTimeZoneHandling = DateTimeZoneHandling.Utc,
		DateParseHandling = DateParseHandling.None,
		Converters = { new PlainObjectConverter() }
	};
	private ServerState m_state;
	private string m_state_path;
	#endregion

	#region Constructors
	public GameServer(GameData data)
	{
		Data = data;
		Random = new System.Random();
		foreach (MethodInfo method in typeof(GameServer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			foreach (ServerActionAttribute attribute in method.GetCustomAttributes<ServerActionAttribute>())
				m_routes[route_key(attribute.Api, attribute.Action)] = new Route { Method = method, Attribute = attribute };
		}
	}
	#endregion

	#region Properties
	/// <summary>The server that register starts, with the game data beside the assembly.</summary>
	public static GameServer Instance
	{
		get { return s_instance ?? (s_instance = new GameServer(new GameData(GameData.DefaultFolder))); }
	}

	public GameData Data { get; private set; }

	public System.Random Random { get; private set; }

	/// <summary>The server's database, read from the saved file of the current Application.persistentDataPath.</summary>
	public ServerState State
	{
		get
		{
			ensure_state();
			return m_state;
		}
	}

	/// <summary>The server's clock (UTC): the time the program started, run on by the game's simulated time, so that a wait runs the server's timers too.</summary>
	public DateTime Now
	{
		get { return s_started.AddSeconds(UnityEngine.Time.realtimeSinceStartup); }
	}

	private static readonly DateTime s_started = DateTime.UtcNow;
	#endregion

	#region Public
	/// <summary>Starts the REST game server (unless its URL is null: the game server is down) and the accounts API at those base URLs.</summary>
	public static void register(string rest_url, string accounts_url)
	{
		GameServer server = Instance;
		if (rest_url != null)
			ServerStandIns.register_rest_server(rest_url, (url, controls, request) => server.handle(ServerApi.Rest, controls, request));
		ServerStandIns.register_rest_server(accounts_url, (url, controls, request) => server.handle(ServerApi.Accounts, controls, request));
	}

	/// <summary>Answers one request of that API: the reply's JSON text.</summary>
	public string handle(ServerApi api, IReadOnlyDictionary<string, object> controls, string request_json)
	{
		lock (m_lock)
		{
			DateTime now = Now;
			Dictionary<string, object> reply;
			try
			{
				reply = new Dictionary<string, object>
				{
					{ "success", true },
					{ "data", process(api, controls, request_json, now) },
					{ "server_time", format_server_time(now) }
				};
			}
			catch (ServerError error)
			{
				reply = failure(error.Code, error.Message, error.ReplyData, now);
			}
			catch (Exception exception)
			{
				// A fault of the server itself: the client hears of an unknown error, as from a real server's internal error.
				Debug.LogException(exception);
				reply = failure(api == ServerApi.Accounts ? ErrorCodes.SF_UNKNOWN_ERROR : ErrorCodes.SERVER_ERROR, "Server error: " + exception.Message, null, now);
			}
			return ServerJson.write(reply);
		}
	}

	/// <summary>Seconds since the Unix epoch, as the chest and offer replies count time.</summary>
	public static double to_unix(DateTime time)
	{
		return Math.Floor((time.ToUniversalTime() - EPOCH).TotalSeconds);
	}

	/// <summary>The UTC day of a time, as the daily limits count days.</summary>
	public static string day_of(DateTime time)
	{
		return time.ToUniversalTime().ToString(DAY_FORMAT, CultureInfo.InvariantCulture);
	}

	/// <summary>A new random id (32 hex digits).</summary>
	public static string new_id()
	{
		return Guid.NewGuid().ToString("N");
	}
	#endregion

	#region Private
	private Dictionary<string, object> process(ServerApi api, IReadOnlyDictionary<string, object> controls, string request_json, DateTime now)
	{
		int invalid_data = api == ServerApi.Accounts ? ErrorCodes.SF_INVALID_DATA : ErrorCodes.INVALID_JSON;
		Dictionary<string, object> data;
		try
		{
			data = ServerJson.read(request_json) as Dictionary<string, object>;
		}
		catch (JsonException exception)
		{
			throw new ServerError(invalid_data, "Invalid JSON: " + exception.Message);
		}
		if (data == null)
			throw new ServerError(invalid_data, "The request is no JSON object");

		if (api == ServerApi.Rest && controls != null && controls.TryGetValue(CONTROL_SYSTEM_VERSION, out object version)
			&& PlainData.try_get_int(version, out int system_version) && system_version < MIN_SYSTEM_VERSION)
		{
			throw new ServerError(ErrorCodes.INVALID_VERSION, "Call system version " + system_version + " is no longer supported");
		}

		string action = PlainData.get_string(data, KEY_ACTION, string.Empty).Trim('/');
		if (!m_routes.TryGetValue(route_key(api, action), out Route route))
			throw new ServerError(api == ServerApi.Accounts ? ErrorCodes.SF_INVALID_DATA : ErrorCodes.SERVER_ERROR, "Unknown action '" + action + "'");

		ServerRequest request = new ServerRequest(this, api, data, now);
		if (route.Attribute.NeedsSession)
		{
			request.Account = authenticate(request);
			if (route.Attribute.NeedsPlayer)
			{
				if (!State.Players.TryGetValue(request.Account.GCID, out PlayerState player))
					throw new ServerError(ErrorCodes.USER_DATA_NOT_EXISTS, "The account has no game data");
				player.LastActivity = now;
				request.Player = player;
			}
		}

		Dictionary<string, object> result;
		try
		{
			result = (Dictionary<string, object>)route.Method.Invoke(this, new object[] { request });
		}
		catch (TargetInvocationException exception) when (exception.InnerException != null)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
			throw;
		}
		save_state();
		return result ?? new Dictionary<string, object>();
	}

	private static Dictionary<string, object> failure(int code, string message, Dictionary<string, object> data, DateTime now)
	{
		Dictionary<string, object> reply = new Dictionary<string, object>
		{
			{ "success", false },
			{ "code", code },
			{ "errorstr", message },
			{ "server_time", format_server_time(now) }
		};
		if (data != null)
			reply["data"] = data;
		return reply;
	}

	/// <summary>
	/// The account whose valid session the request carries (TOKEN_INVALID for another device's old token, TOKEN_EXPIRED for an old one or for
	/// the token that the account's renewal replaced).
	/// </summary>
	private AccountRecord authenticate(ServerRequest request)
	{
		string gc_id = request.get_string(KEY_GC_ID);
		if (string.IsNullOrEmpty(gc_id) || !State.Accounts.TryGetValue(gc_id, out AccountRecord account))
			throw new ServerError(ErrorCodes.USER_NOT_EXISTS, "No such account");
		string session_token = request.get_string(KEY_SESSION_TOKEN);
		if (!string.IsNullOrEmpty(session_token) && session_token == account.RenewedToken)
			throw new ServerError(ErrorCodes.TOKEN_EXPIRED, "The session token was renewed");
		if (string.IsNullOrEmpty(session_token) || session_token != account.SessionToken)
			throw new ServerError(ErrorCodes.TOKEN_INVALID, "The session token is not the account's");
		if (request.Now > account.SessionTokenExpires)
			throw new ServerError(ErrorCodes.TOKEN_EXPIRED, "The session token has expired");
		return account;
	}

	private static string route_key(ServerApi api, string action)
	{
		return api + ":" + action.Trim('/');
	}

	private static string format_server_time(DateTime now)
	{
		return now.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
	}

	private void ensure_state()
	{
		string path = Path.Combine(Application.persistentDataPath, STATE_FILE_NAME);
		if (m_state != null && path == m_state_path)
			return;
		m_state_path = path;
		m_state = File.Exists(path) ? JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(path), m_state_settings) : null;
		if (m_state == null)
			m_state = new ServerState();
	}

	private void save_state()
	{
		ensure_state();
		Directory.CreateDirectory(Path.GetDirectoryName(m_state_path));
		string temporary_path = m_state_path + ".tmp";
		File.WriteAllText(temporary_path, JsonConvert.SerializeObject(m_state, m_state_settings));
		File.Move(temporary_path, m_state_path, true);
	}
	#endregion
}
