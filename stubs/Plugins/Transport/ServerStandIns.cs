// Stand-in machinery (no plugin type): the registry through which the server stand-ins (stubs/Servers) listen at their base URLs, in place of the network.
// Dispatch (REST) and BestHTTP's SocketManager (Socket.IO) hand each message to the server registered for their URL; an URL that nobody registered never answers.
//
// REST: register_rest_server(base_url, handler). Each Dispatch.send calls handler(url, controls, request_json) at once and the reply JSON text
//   reaches the client's callback on a later frame; a null reply (or an exception) is no answer.
// Socket.IO: register_socket_server(base_url, on_connect). Each client connection (SocketManager.Open, a frame later) makes a SocketSession,
//   handed to on_connect before the client hears of the connection. The session raises on_event_received_event(event name, JSON of the event's
//   data argument, "null" when it has none) for each event the client emits, and on_disconnected_event when the client closes; the server
//   emits events (and may disconnect) through it at any time, and they reach the client on a later frame.
//
// A URL matches a registered base URL that equals it or that it continues with '/' or '?' (case-insensitive, trailing '/' ignored); the longest wins.
//
//     ServerStandIns.register_rest_server("http://127.0.0.1:8080", (url, controls, request) => rest_server.handle(request));
//     ServerStandIns.register_socket_server("http://127.0.0.1:3000", session =>
//     {
//         session.on_event_received_event += (event_name, payload) => session.emit(event_name + "_complete", payload);
//     });
using System;
using System.Collections.Generic;

public static class ServerStandIns
{
	/// <summary>Answers one REST request: the URL it was sent to, the transport controls that the client set (Dispatch.set_control), the request's JSON text; returns the reply's JSON text, or null for no answer.</summary>
	public delegate string RestHandler(string url, IReadOnlyDictionary<string, object> controls, string request_json);

	private static readonly Dictionary<string, RestHandler> s_rest_servers = new Dictionary<string, RestHandler>();
	private static readonly Dictionary<string, Action<SocketSession>> s_socket_servers = new Dictionary<string, Action<SocketSession>>();

	public static void register_rest_server(string base_url, RestHandler handler)
	{
		s_rest_servers[normalize(base_url)] = handler;
	}

	public static void register_socket_server(string base_url, Action<SocketSession> on_connect)
	{
		s_socket_servers[normalize(base_url)] = on_connect;
	}

	/// <summary>Stops the servers registered at that base URL: from now on it gets no answer (open socket sessions stay open).</summary>
	public static void unregister(string base_url)
	{
		s_rest_servers.Remove(normalize(base_url));
		s_socket_servers.Remove(normalize(base_url));
	}

	internal static RestHandler find_rest_server(string url)
	{
		return find(s_rest_servers, url);
	}

	internal static Action<SocketSession> find_socket_server(string url)
	{
		return find(s_socket_servers, url);
	}

	private static T find<T>(Dictionary<string, T> servers, string url) where T : class
	{
		if (string.IsNullOrEmpty(url))
			return null;
		string target = normalize(url);
		T found = null;
		int found_length = -1;
		foreach (KeyValuePair<string, T> pair in servers)
		{
			string base_url = pair.Key;
			bool matches = target.StartsWith(base_url, StringComparison.OrdinalIgnoreCase)
				&& (target.Length == base_url.Length || target[base_url.Length] == '/' || target[base_url.Length] == '?');
			if (matches && base_url.Length > found_length)
			{
				found = pair.Value;
				found_length = base_url.Length;
			}
		}
		return found;
	}

	private static string normalize(string url)
	{
		return url.Trim().TrimEnd('/');
	}
}
