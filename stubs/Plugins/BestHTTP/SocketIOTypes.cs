// Stand-in for BestHTTP's Socket.IO small types: the callback delegate, the event and error kinds, Packet, Error, SocketOptions, the transport kinds and IManager.
using System;
using PlatformSupport.Collections.ObjectModel;

namespace BestHTTP.SocketIO.Transports
{
	public enum TransportTypes
	{
		Polling,
		WebSocket
	}
}

namespace BestHTTP.SocketIO
{
	using BestHTTP.SocketIO.Transports;

	public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

	public enum SocketIOEventTypes
	{
		Connect = 0,
		Disconnect = 1,
		Event = 2,
		Error = 4
	}

	public enum SocketIOErrors
	{
		Internal = 5
	}

	/// <summary>The manager as its sockets see it; the game closes through it to keep the socket's callbacks (Close(false)).</summary>
	public interface IManager
	{
		void Close(bool removeSockets = true);
	}

	/// <summary>A message as the socket's callbacks get it: the event's name and the raw Socket.IO payload (a JSON array: the name, then the arguments).</summary>
	public sealed class Packet
	{
		internal Packet(string event_name, string payload)
		{
			EventName = event_name;
			Payload = payload;
		}

		public string EventName { get; private set; }
		public string Payload { get; private set; }
	}

	public sealed class Error
	{
		public Error(SocketIOErrors code, string msg)
		{
			Code = code;
			Message = msg;
		}

		public SocketIOErrors Code { get; private set; }
		public string Message { get; private set; }

		public override string ToString()
		{
			return string.Format("Code: {0} Message: \"{1}\"", Code.ToString(), Message);
		}
	}

	public sealed class SocketOptions
	{
		/// <summary>The transport to connect with; the stand-in hands messages over in-process whichever is chosen.</summary>
		public TransportTypes ConnectWith { get; set; } = TransportTypes.Polling;
		/// <summary>Whether the manager reconnects by itself after losing the connection; the stand-in never does (the game turns it off).</summary>
		public bool Reconnection { get; set; } = true;
		/// <summary>Whether the SocketManager opens as soon as it is made.</summary>
		public bool AutoConnect { get; set; } = true;
		/// <summary>How long the manager waits for the connection before it reports "Connection timed out!" and closes.</summary>
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
		/// <summary>The query parameters the client connects with; the server stand-in sees them (SocketSession.Query).</summary>
		public ObservableDictionary<string, string> AdditionalQueryParams { get; set; }
	}
}
