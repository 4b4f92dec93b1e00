// Stand-in for the game's battle server (a Socket.IO server; no game type): the matches that matchmaking (GameServer.MatchMaking) made,
// by match token (kept in the game server's saved state, so that a battle outlives a start of the program), and the socket side
// registered through ServerStandIns at the battle URL of EnvironmentManager's environment. A client connects with its match token,
// server token and player id (the query of BattleManager.connect_to_battle); the match's battle (BattleGame) then answers its events.
// Time is the engine's simulated time: a hidden object's Update (BattleServerClock) drives the battles' timers and the AI, as the
// transport's own pump delivers the messages.
//
// Start: BattleServer.register("http://127.0.0.1:3000") (the battle_url of src/Resources/Environments.json), beside GameServer.register.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class BattleServer
{
	#region Constants
	public const string DEFAULT_URL = "http://127.0.0.1:3000";
	/// <summary>How long (simulated time) a match waits for its player's first connection before it is dropped.</summary>
	public const float CONNECT_TIMEOUT_SECONDS = 120f;
	private const string PARAM_MATCH_TOKEN = "match_token";
	private const string PARAM_SERVER_TOKEN = "server_token";
	private const string PARAM_PLAYER_ID = "player_id";
	private const string PARAM_TUTORIAL_ID = "tutorial_id";
	#endregion

	#region Fields
	private static BattleServerClock s_clock;
	#endregion

	#region Properties
	private static Dictionary<string, BattleMatch> Matches
	{
		get { return GameServer.Instance.State.Matches; }
	}
	#endregion

	#region Public
	/// <summary>Starts the battle server at that URL, answering with the matches of GameServer.Instance.</summary>
	public static void register(string battle_url)
	{
		ensure_clock();
		ServerStandIns.register_socket_server(battle_url, on_connect);
	}

	/// <summary>The live match with that token (made by matchmaking in this run of the program or an earlier one), or null.</summary>
	public static BattleMatch find_match(string token)
	{
		ensure_clock();
		return !string.IsNullOrEmpty(token) && Matches.TryGetValue(token, out BattleMatch match) ? match : null;
	}

	public static void add_match(BattleMatch match)
	{
		ensure_clock();
		match.CreatedTime = Time.time;
		Matches[match.Token] = match;
	}

	/// <summary>Forgets a match; a battle still connected hears cancel_match first.</summary>
	public static void remove_match(BattleMatch match)
	{
		if (match == null)
			return;
		Matches.Remove(match.Token);
		if (match.Game != null && !match.Game.IsOver)
			match.Game.cancel();
	}

	/// <summary>The matches of a player (by gc_id), newest first.</summary>
	public static List<BattleMatch> matches_of(string gc_id)
	{
		ensure_clock();
		return Matches.Values.Where(x => x.Player.GCID == gc_id).OrderByDescending(x => x.Created).ToList();
	}
	#endregion

	#region Internal
	/// <summary>
	/// A frame of the engine: each battle's timers and AI move on; finished battles whose player left are forgotten, and so are matches
	/// whose player never connected.
	/// </summary>
	internal static void tick()
	{
		foreach (BattleMatch match in Matches.Values.ToList())
		{
			if (match.Game == null)
			{
				if (Time.time - match.CreatedTime > CONNECT_TIMEOUT_SECONDS)
					Matches.Remove(match.Token);
				continue;
			}
			match.Game.tick();
			if (match.IsOver && !match.Game.IsConnected)
				Matches.Remove(match.Token);
		}
	}

	/// <summary>Makes the hidden clock object where the scene has none (a clock that is gone went with Engine.reset, a new start of the program).</summary>
	private static void ensure_clock()
	{
		if (s_clock != null)
			return;
		GameObject game_object = new GameObject("BattleServerClock");
		Object.DontDestroyOnLoad(game_object);
		s_clock = game_object.AddComponent<BattleServerClock>();
	}

	/// <summary>A client connected: its match and battle take it, or it hears connection_event with an error and is let go.</summary>
	private static void on_connect(SocketSession session)
	{
		ensure_clock();
		session.Query.TryGetValue(PARAM_MATCH_TOKEN, out string match_token);
		session.Query.TryGetValue(PARAM_SERVER_TOKEN, out string server_token);
		session.Query.TryGetValue(PARAM_PLAYER_ID, out string player_id);
		session.Query.TryGetValue(PARAM_TUTORIAL_ID, out string tutorial_id);

		BattleMatch match = find_match(match_token);
		string refusal = null;
		if (match == null)
			refusal = "No match " + (match_token ?? string.Empty) + " on this battle server";
		else if (match.IsOver)
			refusal = "The match " + match_token + " is over";
		else if (string.IsNullOrEmpty(player_id) || player_id != match.Player.BattleID)
			refusal = "The player " + (player_id ?? string.Empty) + " is not in the match " + match_token;
		else if (!string.IsNullOrEmpty(server_token) && server_token != match.ServerToken)
			refusal = "The match " + match_token + " is played on another battle server";
		if (refusal != null)
		{
			Dictionary<string, object> message = new Dictionary<string, object>
			{
				{ "name", "connection_event" },
				{ "data", null },
				{ "request", new Dictionary<string, object>() },
				{ "triggered_by", string.Empty },
				{ "err", new Dictionary<string, object> { { "name", "CONNECTION_REFUSED" }, { "message", refusal } } }
			};
			session.emit("connection_event", ServerJson.write(message));
			session.disconnect();
			return;
		}

		// A tutorial battle follows the tutorial the client connects for.
		if (!string.IsNullOrEmpty(tutorial_id) && match.Game == null)
		{
			match.TutorialID = tutorial_id;
			match.BattleType = BattleMatch.TYPE_TUTORIAL;
			match.ChestType = null;
		}
		if (match.Game == null)
			match.Game = new BattleGame(match, GameServer.Instance, session.Query);
		match.Game.attach(session);
	}
	#endregion
}

/// <summary>The battle server's clock: the hidden object whose Update moves the battles on with the engine's simulated time.</summary>
internal sealed class BattleServerClock : MonoBehaviour
{
	private void Update()
	{
		BattleServer.tick();
	}
}
