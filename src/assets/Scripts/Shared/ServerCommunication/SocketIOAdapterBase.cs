using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Latency figures are in Main.CurrentTime units, measured from emit to the matching response.
/// </summary>
public class PingInfo
{
  public string LastEventID { get; set; }
  public double Latency { get; set; }
  public double LatencyAvg { get; set; }
  public double LatencyMax { get; set; }
}

/// <summary>
/// TimeSent stays 0 while the event waits in EventQueue and is set only when it is actually
/// emitted.
/// </summary>
public class SocketEventInfo
{
  public string EventID { get; set; }
  public string EventName { get; set; }
  public IDictionary Data { get; set; }
  public double TimeSent { get; set; }
}

/// <summary>
/// Handles event ids, the outgoing queue, response matching and callback dispatch. Subclasses
/// supply the transport and CanEmit.
/// </summary>
public abstract class SocketIOAdapterBase
{
  #region Definitions

  // Typedef Shortcut
  public delegate void ErrorCallback(string error_name, IDictionary request, string triggered_player_id, string event_id);
  public delegate void MessageCallback(IDictionary data, IDictionary request, string triggered_player_id, string event_id);

  // Objects in incoming data dictionaries
  public const string KEY_DATA = "data";
  public const string KEY_ERROR = "err";
  public const string KEY_MESSAGE = "message";
  public const string KEY_NAME = "name";
  public const string KEY_REQUEST = "request";
  public const string KEY_TRIGGERED_BY = "triggered_by";

  // Objects in outgoing data dictionaries
  public const string KEY_SOCKET_EVENT_ID = "socket_event_id";

  // The prefix that precedes all logging to his class.
  public const string LOG_ID = "SocketIO";

  #endregion

  #region Delegates
  // Events
  public static event Action on_socket_connect_event;
  public static event Action on_socket_disconnect_event;
  public static event Action<SocketErrorType, string> on_socket_error_event;
  public static event Action<PingInfo> on_socket_ping_event;
  public static event Action<SocketEventInfo> on_socket_queue_event;

  #endregion

  #region Properties

  // Queue of events we want to emit
  public List<SocketEventInfo> EventQueue { get; private set; }

  public PingInfo PingInfo { get; private set; }

  public double TimeLastEmit { get; protected set; }
  public double TimeLastReceive { get; protected set; }
  protected abstract bool CanEmit { get; }

  // Used to indicate that all events from the server are to be dropped
  public bool DebugDropEvents { get; private set; }

  #endregion

  #region Data

  protected Dictionary<string, MessageCallback> m_callbacks = new Dictionary<string, MessageCallback>();
  protected Dictionary<string, ErrorCallback> m_error_callbacks = new Dictionary<string, ErrorCallback>();

  /// <summary>
  /// Counts every event id ever created and is never decremented, so ids stay unique per prefix for
  /// this adapter's lifetime.
  /// </summary>
  protected int m_num_queued_events;
  /// <summary>
  /// Counts every emit, heartbeats included. It is the divisor of the running latency average.
  /// </summary>
  protected int m_num_sent_events;
  // Currently active events, moved from queue.
  protected Dictionary<string, SocketEventInfo> m_sent_events = new Dictionary<string, SocketEventInfo>(4);
  protected string m_event_id_prefix = string.Empty;

  #endregion

  #region Public Methods
  // Clean-up/Garbage Collection is responsibility of individual parents
  public SocketIOAdapterBase()
  {
    EventQueue = new List<SocketEventInfo>(4);
    PingInfo = new PingInfo();
  }

  // Connection handling is up to the child class
  public abstract void connect(Dictionary<string, string> parameters);
  public abstract void disconnect();

  /// <summary>
  /// Removes the event whether it is queued or in flight, then tries to flush the queue.
  /// </summary>
  public void cancel_event(string event_id)
  {
    EventQueue.RemoveAll(x => x.EventID == event_id);
    m_sent_events.Remove(event_id);
    emit_next_event();
  }

  /// <summary>
  /// Events already sent stay tracked in m_sent_events.
  /// </summary>
  public void cancel_queued_events()
  {
    EventQueue.Clear();
  }

  // Emit a message to the server
  public string emit(string message_name, IDictionary data)
  {
    // Example: prefix "42" with 6 ids already made gives "42_6". The counter increments only after
    // the format, so the first id ends in _0.
    string event_id = string.Format("{0}_{1}", m_event_id_prefix, m_num_queued_events);

    // A caller's dictionary is modified in place to carry the event id.
    if (data == null)
      data = new Dictionary<string, object>(1);

    data[KEY_SOCKET_EVENT_ID] = event_id;

    // Create the event info for statistical purposes and ping tracking
    SocketEventInfo event_info = new SocketEventInfo()
    {
      EventID = event_id,
      EventName = message_name,
      Data = data
    };

    m_num_queued_events++;

    // Emit the event immediately because the queue is empty and we are able to do so
    if (EventQueue.Count == 0 && CanEmit)
    {
      emit(event_info);
      return event_id;
    }

    // Queue processing will handle emitting this event later
    EventQueue.Add(event_info);

    // Send to external listeners
    if (on_socket_queue_event != null)
      on_socket_queue_event(event_info);

    return event_id;
  }

  // Register callbacks to events that are received over socket.io
  public void register_callback(string message_name, MessageCallback callback, ErrorCallback error_callback = null)
  {
    if (string.IsNullOrEmpty(message_name))
      return;

    // Handle message registration
    if (callback != null)
    {
      if (m_callbacks.ContainsKey(message_name))
      {
        // Registering the same callback twice makes it run twice per event.
        m_callbacks[message_name] = (MessageCallback)MulticastDelegate.Combine(m_callbacks[message_name], callback);
      }
      else
      {
        m_callbacks[message_name] = callback;
      }
    }

    // Handle error registration
    if (error_callback != null)
    {
      if (m_error_callbacks.ContainsKey(message_name))
      {
        m_error_callbacks[message_name] = (ErrorCallback)MulticastDelegate.Combine(m_error_callbacks[message_name], error_callback);
      }
      else
      {
        m_error_callbacks[message_name] = error_callback;
      }
    }
  }

  // Clear all callbacks
  public void unregister_all_callbacks()
  {
    m_callbacks.Clear();
    m_error_callbacks.Clear();
  }

  // Unregister callbacks from events that are received over socket.io
  public void unregister_callback(string message_name, MessageCallback callback, ErrorCallback error_callback = null)
  {
    if (string.IsNullOrEmpty(message_name))
      return;

    // Handle message registration
    if (callback != null && m_callbacks.ContainsKey(message_name) && m_callbacks[message_name] != null)
    {
      // Removing the last callback can leave a null entry, which dispatch checks for.
      m_callbacks[message_name] = (MessageCallback)MulticastDelegate.Remove(m_callbacks[message_name], callback);
    }

    // Handle error registration
    if (error_callback != null && m_error_callbacks.ContainsKey(message_name) && m_error_callbacks[message_name] != null)
    {
      m_error_callbacks[message_name] = (ErrorCallback)MulticastDelegate.Remove(m_error_callbacks[message_name], error_callback);
    }
  }

  /// <summary>
  /// Calls are compiled out unless DEBUG or UNITY_EDITOR is defined. on_socket_event also requires
  /// a debug build before dropping anything.
  /// </summary>
  [Conditional("DEBUG")]
  [Conditional("UNITY_EDITOR")]
  public void debug_drop_events(bool drop_events)
  {
    DebugDropEvents = drop_events;
  }

  #endregion

  #region Internal Methods

  // Emit a message to the server.
  protected virtual void emit(SocketEventInfo event_info)
  {
    // Send the event, the child class is responsible for null checks to make sure we can
    // actually send this information
    event_info.TimeSent = Main.CurrentTime;
    TimeLastEmit = event_info.TimeSent;

    m_num_sent_events++;
    // A repeated id overwrites the earlier entry.
    m_sent_events[event_info.EventID] = event_info;
  }

  // Checks to see if enough time has passed since the last emit, and if no more chain to emit something
  protected void emit_next_event()
  {
    // In the real adapter each emit moves TimeLastEmit to now, so the cooldown usually lets only
    // one event out per call.
    while (EventQueue.Count > 0 && CanEmit)
    {
      SocketEventInfo event_info = EventQueue.pop();
      emit(event_info);
    }
  }

  // Called by some event when it's finished, resolved, or timed out
  protected void on_event_finished(SocketEventInfo event_info, bool timed_out)
  {
    // Remove returns false for unknown or already finished events, so each event is completed at
    // most once.
    if (event_info == null || !m_sent_events.Remove(event_info.EventID))
      return;

    // Figure out whether or not to emit something not queued at the end of an event
    emit_next_event();
  }

  // Called by a child class when the socket connects
  protected void on_socket_connect()
  {
    // Starts the receive clock at connection so the timeout is measured from it.
    TimeLastReceive = Main.CurrentTime;

    if (on_socket_connect_event != null)
      on_socket_connect_event();
  }

  // Called by a child class when the socket disconnects
  protected void on_socket_disconnect()
  {
    // There's no point in sending things since there's no longer anyone listening
    EventQueue.Clear();

    if (on_socket_disconnect_event != null)
      on_socket_disconnect_event();
  }

  // Called by a child class when the socket encounters an error
  protected void on_socket_error(SocketErrorType error_type, string error_message)
  {
    // Call callbacks
    if (on_socket_error_event != null)
      on_socket_error_event(error_type, error_message);
  }

  // Called by a child class when an event is received and we want to process that event. Some events
  // coming in from socket.IO will actually be messages with no special handling outside of this class.
  // That is, the message is the only thing that's important.
  protected void on_socket_event(string message_name, IDictionary data)
  {
    // Ignore the event here if we are dropping events
    if (DebugDropEvents && UnityEngine.Debug.isDebugBuild)
    {
      return;
    }

    // Any received event clears the pending timeout, even one rejected below as malformed.
    TimeLastReceive = Main.CurrentTime;

    // Get the player who triggered the server call, if any
    string triggered_player_id = null;
    if (data != null && data.Contains(KEY_TRIGGERED_BY))
      triggered_player_id = data[KEY_TRIGGERED_BY] as string;

    // Get the original request, if any
    string request_event_id = null;
    IDictionary request = null;
    if (data != null && data.Contains(KEY_REQUEST) && data[KEY_REQUEST] != null)
    {
      // Check if the request field is a valid dictionary
      request = data[KEY_REQUEST] as IDictionary;
      if (request == null)
      {
        // A request field that is not a dictionary reports an error with no error data and no
        // event id.
        handle_game_error(message_name, null, request, triggered_player_id, null);
        return;
      }

      // Semi-stupid method of getting the reply to a socket_id
      request_event_id = handle_response(request);
    }

    // Check error field first
    object err = null;
    if ((data != null && DictHelper.try_get_object(data, KEY_ERROR, out err)) && err != null)
    {
      handle_game_error(message_name, err, request, triggered_player_id, request_event_id);
      return;
    }

    // Get the data field
    IDictionary dictionary = null;
    if (data != null && data.Contains(KEY_DATA))
    {
      object obj = data[KEY_DATA];
      if (obj != null)
      {
        dictionary = obj as IDictionary;
        if (dictionary == null)
        {
          handle_game_error(message_name, null, request, triggered_player_id, request_event_id);
          return;
        }
      }
    }

    try
    {
      MessageCallback message_callback = null;
      if (m_callbacks.TryGetValue(message_name, out message_callback))
      {
        if (message_callback != null)
        {
          // Each callback runs under its own try, so one throwing does not skip the rest.
          foreach (MessageCallback callback in message_callback.GetInvocationList())
          {
            try
            {
              callback(dictionary, request, triggered_player_id, request_event_id);
            }
            catch (Exception e)
            {
              UnityEngine.Debug.LogError(LOG_ID + ": callback for '" + message_name + "' threw: " + e);
            }
          }
        }
      }
    }
    catch (Exception e)
    {
      UnityEngine.Debug.LogError(LOG_ID + ": error handling '" + message_name + "': " + e);
    }
  }
  #endregion

  #region Internal Coroutines

  // Updates our event's latency value and update the average and ping listeners
  private void update_latency(SocketEventInfo event_info)
  {
    PingInfo.LastEventID = event_info.EventID;
    PingInfo.Latency = (Main.CurrentTime - event_info.TimeSent);
    // Running mean over m_num_sent_events. Example: average 0.2, count 4, latency 0.6 gives 0.2 +
    // (0.6 − 0.2) / 4 = 0.3.
    PingInfo.LatencyAvg = PingInfo.LatencyAvg + (PingInfo.Latency - PingInfo.LatencyAvg) / m_num_sent_events;
    if (PingInfo.Latency > PingInfo.LatencyMax)
      PingInfo.LatencyMax = PingInfo.Latency;

    // Call external callbacks
    if (on_socket_ping_event != null)
      on_socket_ping_event(PingInfo);
  }

  #endregion

  #region Helper Methods
  // Called when we receive a "response" object. Tries to mark down how long it took the server to respond via latency calcs
  // Also signals the event to remove itself from the queue if it is not already.
  private string handle_response(IDictionary data)
  {
    // Get the event ID
    string event_id = null;
    // A missing or empty id yields null, so callbacks receive no event id.
    if (!DictHelper.try_get_object(data, KEY_SOCKET_EVENT_ID, out event_id) || string.IsNullOrEmpty(event_id))
      return null;

    // Get event info
    SocketEventInfo event_info = null;
    // An id that is no longer tracked, because it was cancelled or already finished, is still
    // returned for the callbacks.
    if (!m_sent_events.TryGetValue(event_id, out event_info))
      return event_id;

    // Update latency
    update_latency(event_info);

    // Mark event as completed
    on_event_finished(event_info, false);
    return event_id;
  }

  // Parsing error messages from the server and passing it to listeners
  private void handle_game_error(string message_name, object error, IDictionary request, string triggered_player_id, string event_id)
  {
    // Create error info
    string error_name = string.Empty;
    string error_message = string.Empty;
    // Errors that are neither a string nor a dictionary leave both name and message empty.
    if (error is string)
    {
      // If a string is returned, that'll be all we have for reference.
      error_message = error as string;
    }
    else if (error is IDictionary)
    {
      // Get error strings
      var error_dict = error as IDictionary;
      if (error_dict.Contains(KEY_NAME))
        error_name = error_dict[KEY_NAME] as string;
      if (error_dict.Contains(KEY_MESSAGE))
        error_message = error_dict[KEY_MESSAGE] as string;
    }

    // Handle appropriate callbacks
    ErrorCallback handler = null;
    if (m_error_callbacks.TryGetValue(message_name, out handler) && handler != null)
    {
      // Error callbacks run as one multicast with no try, so a throwing handler stops the ones
      // after it.
      handler(error_name, request, triggered_player_id, event_id);
    }
  }
  #endregion
}
