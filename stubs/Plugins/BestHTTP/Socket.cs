// Stand-in for BestHTTP's Socket.IO Socket (the root namespace "/" socket of a SocketManager): callbacks by event name or kind, and Emit.
// Emit hands the event to the server stand-in at once (queued until the connection opens); what the server sends comes through the callbacks on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BestHTTP.SocketIO
{
	public sealed class Socket
	{
		private readonly Dictionary<string, List<SocketIOCallback>> m_callbacks = new Dictionary<string, List<SocketIOCallback>>();

		internal Socket(SocketManager manager)
		{
			Manager = manager;
		}

		public SocketManager Manager { get; private set; }
		public bool IsOpen { get; internal set; }

		/// <summary>Calls the callback for each event of that kind (Event: every event the server sends, after the callbacks for its name).</summary>
		public void On(SocketIOEventTypes type, SocketIOCallback callback)
		{
			On(name_of(type), callback);
		}

		/// <summary>Calls the callback for each event of that name that the server sends.</summary>
		public void On(string eventName, SocketIOCallback callback)
		{
			if (!m_callbacks.TryGetValue(eventName, out List<SocketIOCallback> callbacks))
				m_callbacks[eventName] = callbacks = new List<SocketIOCallback>();
			callbacks.Add(callback);
		}

		/// <summary>Sends the event to the server with its arguments as JSON (the server reads the first one, the event's data).</summary>
		public Socket Emit(string eventName, params object[] args)
		{
			string payload_json = args == null || args.Length == 0 ? "null" : StandInJson.write(args[0]);
			Manager.send(eventName, payload_json);
			return this;
		}

		internal void clear_callbacks()
		{
			m_callbacks.Clear();
		}

		/// <summary>Calls the callbacks for the event's name, then those for its kind, as BestHTTP's EventTable does.</summary>
		internal void dispatch(string event_name, SocketIOEventTypes type, Packet packet, object[] args)
		{
			if (event_name != null)
				call(event_name, packet, args);
			call(name_of(type), packet, args);
		}

		private void call(string name, Packet packet, object[] args)
		{
			if (!m_callbacks.TryGetValue(name, out List<SocketIOCallback> callbacks))
				return;
			foreach (SocketIOCallback callback in callbacks.ToArray())
			{
				try
				{
					callback(this, packet, args);
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
			}
		}

		private static string name_of(SocketIOEventTypes type)
		{
			switch (type)
			{
				case SocketIOEventTypes.Connect: return "connect";
				case SocketIOEventTypes.Disconnect: return "disconnect";
				case SocketIOEventTypes.Error: return "error";
				default: return "event";
			}
		}
	}
}
