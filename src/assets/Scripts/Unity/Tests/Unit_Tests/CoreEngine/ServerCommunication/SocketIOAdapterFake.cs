/*
 * Lets unit tests drive SocketIOAdapterBase without a network. Tests push connects, errors,
 * disconnects and incoming events through the public methods, which forward to the base class's
 * protected handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocketIOAdapterFake : SocketIOAdapterBase
{
  public static event Action<SocketEventInfo> on_socket_emit_event;

  public Dictionary<string,SocketEventInfo> SentEvents { get { return m_sent_events; } }
  /// <summary>
  /// Always true, so the base emit(string, IDictionary) passes each event to emit(event_info) at
  /// once instead of queuing it. Here emit only raises on_socket_emit_event.
  /// </summary>
  protected override bool CanEmit { get { return true; } }

  public override void connect(Dictionary<string, string> parameters) { }
  public override void disconnect()
  {
    on_socket_disconnect();
  }

  public void on_connect()
  {
    on_socket_connect();
  }

  public void on_error(string error_message)
  {
    on_socket_error(SocketErrorType.SocketError, error_message);
  }

  public void socket_event(string event_name, IDictionary data)
  {
    on_socket_event(event_name, data);
  }

  public void socket_event(string event_name, string json)
  {
    on_socket_event(event_name, json.dictionary_from_json());
  }

  protected override void emit(SocketEventInfo event_info)
  {
    // Call external callbacks
    if(on_socket_emit_event != null)
      on_socket_emit_event(event_info);
  }
}
