// Stand-in machinery (no plugin type): one client connection to a socket server stand-in, as the server sees it (see ServerStandIns).
using System;
using System.Collections.Generic;
using BestHTTP.SocketIO;
using UnityEngine;

/// <summary>One client connection to a socket server stand-in, as the server sees it.</summary>
public sealed class SocketSession
{
	private readonly SocketManager m_manager;

	internal SocketSession(SocketManager manager, string url, IReadOnlyDictionary<string, string> query)
	{
		m_manager = manager;
		Url = url;
		Query = query;
		IsConnected = true;
	}

	/// <summary>The URL the client connected to.</summary>
	public string Url { get; private set; }
	/// <summary>The query parameters the client connected with (SocketOptions.AdditionalQueryParams).</summary>
	public IReadOnlyDictionary<string, string> Query { get; private set; }
	/// <summary>False once either side closed the connection.</summary>
	public bool IsConnected { get; private set; }

	/// <summary>An event from the client: its name and the JSON text of its data argument ("null" when it has none).</summary>
	public event Action<string, string> on_event_received_event;
	/// <summary>The client closed the connection.</summary>
	public event Action on_disconnected_event;

	/// <summary>Sends an event to the client, with the JSON text of its data argument (null for none); it arrives on a later frame.</summary>
	public void emit(string event_name, string payload_json)
	{
		if (!IsConnected)
			return;
		StandInPump.later(() => m_manager.deliver_event(this, event_name, payload_json));
	}

	/// <summary>Closes the connection from the server's side; the client hears of it on a later frame.</summary>
	public void disconnect()
	{
		if (!IsConnected)
			return;
		IsConnected = false;
		StandInPump.later(() => m_manager.server_closed(this));
	}

	internal void receive(string event_name, string payload_json)
	{
		if (!IsConnected || on_event_received_event == null)
			return;
		try
		{
			on_event_received_event(event_name, payload_json);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}

	internal void client_closed()
	{
		if (!IsConnected)
			return;
		IsConnected = false;
		try
		{
			if (on_disconnected_event != null)
				on_disconnected_event();
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
