// Stand-in for the GC framework's REST transport (Dispatch): sends each request as JSON to the server stand-in registered for its URL (ServerStandIns)
// and calls back with the parsed reply after a network's round trip. An URL with no server gets no answer (the game's own timeout handles it).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Dispatch
{
	// A network's round trip, a few frames: a reply never comes back before what the game shows on the frame after its request (a screen's
	// show completing), as with a real server.
	private const float ROUND_TRIP_SECONDS = 0.05f;
	// The request fields that name the player and the session; the framework's other services (AchievementsManager) send them along too.
	private static readonly string[] SESSION_KEYS = { "advertiser_id", "vendor_id", "gc_id", "session_token", "client_session" };

	private readonly string m_url;
	private readonly Dictionary<string, object> m_controls = new Dictionary<string, object>();
	private readonly Dictionary<string, object> m_session = new Dictionary<string, object>();

	private Dispatch(string url)
	{
		m_url = url;
	}

	/// <summary>The connection the game made last: the one to its REST server.</summary>
	internal static Dispatch Current { get; private set; }

	/// <summary>The session fields of the last request sent through this connection.</summary>
	internal Dictionary<string, object> SessionFields { get { return m_session; } }

	/// <summary>Opens a connection to the REST server at that URL. The key identifies the app to a real server; the stand-ins need none.</summary>
	public static Dispatch connect(string url, string key)
	{
		Current = new Dispatch(url);
		return Current;
	}

	/// <summary>Sets a transport control (system version, encryption flag, ...) that goes with each request; the server stand-in sees them all.</summary>
	public void set_control(string key, object value)
	{
		m_controls[key] = value;
	}

	/// <summary>Sends the request; the callback gets the server's parsed reply on a later frame, or never where no server answers.</summary>
	public void send(Dictionary<string, object> data, Action<Dictionary<string, object>> callback)
	{
		foreach (string key in SESSION_KEYS)
		{
			if (data != null && data.TryGetValue(key, out object value))
				m_session[key] = value;
		}
		string request_json = StandInJson.write(data);
		ServerStandIns.RestHandler server = ServerStandIns.find_rest_server(m_url);
		if (server == null)
			return;
		string reply_json;
		try
		{
			reply_json = server(m_url, new Dictionary<string, object>(m_controls), request_json);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			return;
		}
		if (reply_json == null)
			return;
		StandInPump.later(() =>
		{
			Dictionary<string, object> reply;
			try
			{
				reply = StandInJson.read(reply_json) as Dictionary<string, object>;
			}
			catch (JsonException exception)
			{
				Debug.LogError("Dispatch: the server at " + m_url + " answered with no JSON object: " + exception.Message);
				return;
			}
			if (reply == null)
			{
				Debug.LogError("Dispatch: the server at " + m_url + " answered with no JSON object.");
				return;
			}
			if (callback != null)
				callback(reply);
		}, ROUND_TRIP_SECONDS);
	}
}
