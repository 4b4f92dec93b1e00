// Stand-in for BestHTTP's Socket.IO SocketManager: the transport between the game's socket and the socket server stand-in registered for its URL (ServerStandIns).
// Open connects on a later frame (the server gets a SocketSession, then the socket's Connect callbacks run); events go to the server as JSON and the
// server's events come back on later frames, parsed from JSON. An URL with no server never connects: after SocketOptions.Timeout the socket gets
// BestHTTP's "Connection timed out!" error and the manager closes. Close tells the server and runs the socket's Disconnect callbacks, as BestHTTP does.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace BestHTTP.SocketIO
{
	public sealed class SocketManager : IManager
	{
		private enum State
		{
			Closed,
			Opening,
			Open
		}

		private State m_state = State.Closed;
		private int m_attempt;
		private int m_run;
		private SocketSession m_session;
		private readonly List<KeyValuePair<string, string>> m_offline_events = new List<KeyValuePair<string, string>>();

		public SocketManager(Uri uri) : this(uri, new SocketOptions())
		{
		}

		public SocketManager(Uri uri, SocketOptions options)
		{
			Uri = uri;
			Options = options ?? new SocketOptions();
			Socket = new Socket(this);
			if (Options.AutoConnect)
				Open();
		}

		public Uri Uri { get; private set; }
		public SocketOptions Options { get; private set; }
		/// <summary>The root namespace ("/") socket.</summary>
		public Socket Socket { get; private set; }

		public void Open()
		{
			if (m_state != State.Closed)
				return;
			m_state = State.Opening;
			int attempt = ++m_attempt;
			m_run = StandInPump.Run;
			StandInPump.later(() => connect(attempt));
			StandInPump.later(() => time_out(attempt), (float)Options.Timeout.TotalSeconds);
		}

		/// <summary>Closes the connection and drops the socket's callbacks.</summary>
		public void Close()
		{
			close(true);
		}

		void IManager.Close(bool removeSockets)
		{
			close(removeSockets);
		}

		#region Transport
		private void connect(int attempt)
		{
			if (attempt != m_attempt || m_state != State.Opening || m_run != StandInPump.Run)
				return;
			string url = Uri.ToString();
			Action<SocketSession> server = ServerStandIns.find_socket_server(url);
			if (server == null)
				return;
			Dictionary<string, string> query = Options.AdditionalQueryParams == null ? new Dictionary<string, string>() : new Dictionary<string, string>(Options.AdditionalQueryParams);
			m_session = new SocketSession(this, url, query);
			m_state = State.Open;
			Socket.IsOpen = true;
			try
			{
				server(m_session);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
			foreach (KeyValuePair<string, string> offline in m_offline_events.ToArray())
				m_session.receive(offline.Key, offline.Value);
			m_offline_events.Clear();
			if (m_state == State.Open)
				Socket.dispatch(null, SocketIOEventTypes.Connect, new Packet(string.Empty, string.Empty), new object[0]);
		}

		private void time_out(int attempt)
		{
			if (attempt != m_attempt || m_state != State.Opening || m_run != StandInPump.Run)
				return;
			Socket.dispatch(null, SocketIOEventTypes.Error, new Packet(string.Empty, string.Empty), new object[] { new Error(SocketIOErrors.Internal, "Connection timed out!") });
			close(true);
		}

		private void close(bool remove_sockets)
		{
			if (m_state == State.Closed)
				return;
			m_state = State.Closed;
			m_attempt++;
			m_offline_events.Clear();
			SocketSession session = m_session;
			m_session = null;
			if (session != null)
				session.client_closed();
			if (Socket.IsOpen)
			{
				Socket.IsOpen = false;
				Socket.dispatch(null, SocketIOEventTypes.Disconnect, new Packet(string.Empty, string.Empty), new object[0]);
			}
			if (remove_sockets)
				Socket.clear_callbacks();
		}

		/// <summary>An event from the game's socket: to the server at once when open, held until the connection opens while opening, dropped when closed.</summary>
		internal void send(string event_name, string payload_json)
		{
			if (m_state == State.Open)
				m_session.receive(event_name, payload_json);
			else if (m_state == State.Opening)
				m_offline_events.Add(new KeyValuePair<string, string>(event_name, payload_json));
		}

		/// <summary>An event from the server, on a later frame; dropped where that connection has closed since (or belongs to an earlier run of the engine).</summary>
		internal void deliver_event(SocketSession session, string event_name, string payload_json)
		{
			if (session != m_session || m_state != State.Open || m_run != StandInPump.Run)
				return;
			object[] args;
			string payload;
			if (string.IsNullOrEmpty(payload_json))
			{
				args = new object[0];
				payload = "[" + JsonConvert.ToString(event_name) + "]";
			}
			else
			{
				try
				{
					args = new object[] { StandInJson.read(payload_json) };
				}
				catch (JsonException exception)
				{
					Debug.LogError("SocketManager: the server at " + session.Url + " sent '" + event_name + "' with no JSON: " + exception.Message);
					return;
				}
				payload = "[" + JsonConvert.ToString(event_name) + "," + payload_json + "]";
			}
			Socket.dispatch(event_name, SocketIOEventTypes.Event, new Packet(event_name, payload), args);
		}

		/// <summary>The server closed the connection (a frame earlier): the socket's Disconnect callbacks run and the manager is closed.</summary>
		internal void server_closed(SocketSession session)
		{
			if (session != m_session || m_state != State.Open || m_run != StandInPump.Run)
				return;
			m_session = null;
			m_state = State.Closed;
			m_attempt++;
			Socket.IsOpen = false;
			Socket.dispatch(null, SocketIOEventTypes.Disconnect, new Packet(string.Empty, string.Empty), new object[0]);
		}
		#endregion
	}
}
