using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Transports;
using PlatformSupport.Collections.ObjectModel;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Socket.IO transport built on a BestHTTP SocketManager. Queued emits and heartbeats are driven by
/// a coroutine that runs only between connect and disconnect.
/// </summary>
public class SocketIOAdapter : SocketIOAdapterBase
{
  // Socket.IO Events
  private const string CLIENT_TYPE = "unity";
  /// <summary>
  /// Minimum gap between two emits, in Main.CurrentTime units. A last emit at 5.0 allows the next
  /// at 5.1 or later.
  /// </summary>
  private const float EMIT_COOLDOWN = 0.1f;
  private const string EVENT_HEARTBEAT = "heartbeat";
  /// <summary>
  /// Every emit pushes the next heartbeat this far out, so heartbeats are sent only while the
  /// connection is otherwise idle.
  /// </summary>
  private const float HEARTBEAT_DELAY = 20f;
  private const string KEY_CLIENT_TYPE = "client_type";
  private const string KEY_PLAYER_ID = "player_id";
  /// <summary>
  /// If nothing has been received since the last emit and this much time has passed, the heartbeat
  /// coroutine disconnects.
  /// </summary>
  private const float TIMEOUT_DELAY = 8f;

  // Socket Manager is open and exists
  protected override bool CanEmit { get { return m_socket_manager != null && Main.CurrentTime >= TimeLastEmit + EMIT_COOLDOWN; } }

  // Delegates
  public static event Action<string, string> on_socket_io_receive_event;
  public static event Action<SocketEventInfo> on_socket_io_send_event;

  // Variables
  private bool m_is_soft_disconnect;
  private SocketManager m_socket_manager;
  private double m_time_next_heartbeat;

  #region SocketIOAdapterBase override
  public override void connect(Dictionary<string, string> parameters)
  {
    // Get the appropriate URL to connect to from our Environment Manager
    // The SocketManager will internally handle removing HTTP protocol from the URI
    parameters.TryGetValue(KEY_PLAYER_ID, out m_event_id_prefix);
    string url = EnvironmentManager.BattleURL;

    // Set up the socket options
    SocketOptions options = new SocketOptions()
    {
      AutoConnect = false,
      ConnectWith = TransportTypes.WebSocket,
      Reconnection = false,
      AdditionalQueryParams = new ObservableDictionary<string, string>()
      {
        { KEY_CLIENT_TYPE, CLIENT_TYPE }
      },
    };
    options.AdditionalQueryParams.AddRange(parameters);

    // Create and connect the manager
    BestHTTP.HTTPManager.UseAlternateSSLDefaultValue = false;

    m_socket_manager = new SocketManager(new Uri(url), options);

    // Listen to socket events
    m_socket_manager.Socket.On(SocketIOEventTypes.Connect, on_socket_connect);
    m_socket_manager.Socket.On(SocketIOEventTypes.Disconnect, on_socket_disconnect);
    m_socket_manager.Socket.On(SocketIOEventTypes.Error, on_socket_error);
    m_socket_manager.Socket.On(SocketIOEventTypes.Event, on_socket_event);
    m_socket_manager.Socket.On("unauthorized", on_socket_unauthorized);

    m_socket_manager.Open();

    // Set up heartbeat
    m_time_next_heartbeat = double.MaxValue;

    // Hook up to the Session Manager to responsibly handle the socket connection
    SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
    SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
    SessionManager.OnApplicationQuitEvent += on_application_quit_listener;
  }

  public override void disconnect()
  {
    // The null check lets timeout, unauthorized and quit all call this without harm after the
    // socket is gone.
    if (m_socket_manager == null)
      return;

    m_socket_manager.Close();
    // Nulling the manager also makes CanEmit false and ends the heartbeat loop on its next frame.
    m_socket_manager = null;

    SessionManager.OnApplicationPauseEvent -= on_application_pause_listener;
    SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
    SessionManager.OnApplicationQuitEvent -= on_application_quit_listener;
  }

  // Make sure the Connection Manager is available for the child
  protected override void emit(SocketEventInfo event_info)
  {
    if (m_socket_manager == null)
      return;

    // The base class stamps TimeSent and tracks the event before it goes on the wire.
    base.emit(event_info);

    if (event_info.Data == null)
      m_socket_manager.Socket.Emit(event_info.EventName);
    else
      m_socket_manager.Socket.Emit(event_info.EventName, event_info.Data);

    // Reset Heartbeat
    m_time_next_heartbeat = Main.CurrentTime + HEARTBEAT_DELAY;

    // Send to external listeners
    if (on_socket_io_send_event != null)
      on_socket_io_send_event(event_info);
  }

  #endregion

  #region Internal Coroutines

  // Sends a heartbeat to keep the server connection alive in the event of
  // no other activity.
  private IEnumerator heartbeat_coroutine()
  {
    // This loop goes until the socket manager object is null, aka the user is disconnected
    while (m_socket_manager != null)
    {
      // Yielding first means the loop does one check per frame.
      yield return null;

      // Check if there was a failure to respond or establish a connection
      if (m_num_sent_events > 0 && TimeLastReceive < TimeLastEmit && TimeLastEmit + TIMEOUT_DELAY < Main.CurrentTime)
      {
        disconnect();
        yield break;
      }

      // If we have events queued and are ready to emit, emit the next event
      if (EventQueue.Count > 0 && CanEmit)
      {
        // Queued events take priority over the heartbeat. Sending one also resets the heartbeat
        // timer.
        emit_next_event();
      }
      // Else, emit a heartbeat if nothing else is going on
      else if (m_time_next_heartbeat <= Main.CurrentTime)
      {
        // The heartbeat goes through the public emit, so it gets an event id and is queued if the
        // cooldown has not passed.
        emit(EVENT_HEARTBEAT, null);
      }
    }

    yield break;
  }

  #endregion

  // Hooking event implementers to the OnSocket... functions
  #region Socket Messages To Adapter Events

  // All socket I/O events call this method again. We're doing this primarily to enforce the structure of
  // data received from the server
  private void on_socket_event(Socket socket, Packet packet, params object[] args)
  {
    // Send to external listeners with the unaltered data
    try
    {
      if (on_socket_io_receive_event != null)
        on_socket_io_receive_event(packet.EventName, packet.Payload);
    }
    catch (Exception) { }

    Dictionary<string, object> data = null;

    // Handle the response
    if (args != null && args.Length > 0)
    {
      // A first argument that is not a dictionary drops the event entirely. No arguments at all
      // dispatches with null data.
      data = args[0] as Dictionary<string, object>;
      if (data == null)
        return;
    }

    base.on_socket_event(packet.EventName, data);
  }

  #region Socket Event Handlers
  private void on_socket_connect(Socket socket, Packet packet, params object[] args)
  {
    // Clear the soft disconnect flag
    m_is_soft_disconnect = false;

    on_socket_connect();

    // Establish heartbeat on connection.
    CoroutineManager.Instance.start_coroutine(this, EVENT_HEARTBEAT, heartbeat_coroutine());
  }

  private void on_socket_disconnect(Socket socket, Packet packet, params object[] args)
  {
    // A pause-driven close keeps the queue and does not notify listeners. The heartbeat still
    // stops, and the connect on resume restarts it.
    if (!m_is_soft_disconnect)
    {
      on_socket_disconnect();
    }

    // Cancel heartbeat on disconnect
    CoroutineManager.Instance.stop_coroutine(this, EVENT_HEARTBEAT);
  }

  private void on_socket_error(Socket socket, Packet packet, params object[] args)
  {
    SocketErrorType error_type = SocketErrorType.SocketError;
    string error_message = null;

    Error error = (args != null && args.Length > 0) ? (args[0] as Error) : null;
    // A 503 is recognised only by this text inside the error message.
    if (error != null && error.Code == SocketIOErrors.Internal && error.Message.Contains("503-Service Unavailable"))
    {
      error_type = SocketErrorType.ServiceUnavailable;
      error_message = "Server Unavailable";
    }
    else if (args != null && args.Length > 0)
    {
      error_message = args[0].ToString();
    }
    else
    {
      error_message = "Unknown Error";
    }

    base.on_socket_error(error_type, error_message);
  }

  private void on_socket_unauthorized(Socket socket, Packet packet, params object[] args)
  {
    disconnect();
  }
  #endregion
  #endregion

  #region Session Event Listeners
  // Handles closing the socket io manager when the app gets paused.
  private void on_application_pause_listener(bool is_new_session_on_return)
  {
    // The flag must be set before Close so the disconnect callback it triggers counts as soft.
    m_is_soft_disconnect = true;
    ((IManager)m_socket_manager).Close(false);
  }

  // Handles re-establishing the socket connection when the app is resumed.
  private void on_application_resume_listener(bool is_new_session_on_return)
  {
    m_is_soft_disconnect = false;
    m_socket_manager.Open();
    // The heartbeat is held off until at least one cooldown after resume. Example: due at 50,
    // resumed at 70, next heartbeat at 70.1.
    m_time_next_heartbeat = Math.Max(m_time_next_heartbeat, Main.CurrentTime + EMIT_COOLDOWN);
  }

  // Handles disconnecting socket io when the app quits.
  private void on_application_quit_listener()
  {
    disconnect();
  }
  #endregion
}
