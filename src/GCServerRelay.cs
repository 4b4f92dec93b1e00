using System;
using System.Collections.Generic;

/// <summary>
/// The GC framework's base for one call to its servers (the game's REST server, the accounts API): send() sends the
/// request, the server's parsed reply comes back to process_server_response, and on_call_finished_event tells the
/// listeners that the call is over (answered, failed or timed out), with the call itself to read the result from.
/// </summary>
public abstract class GCServerRelay
{
	#region Constants
	/// <summary>The version of the call system (the request and reply envelopes) that this client speaks; it goes with each request.</summary>
	public const int CURRENT_REST_SYSTEM_VERSION = 2;

	/// <summary>The transport control under which the system version goes with each request.</summary>
	public const string CONTROL_SYSTEM_VERSION = "GCServerCallSystemVersion";
	#endregion

	#region Events
	/// <summary>Raised once the call is over, with the call.</summary>
	public event Action<GCServerRelay> on_call_finished_event;
	#endregion

	#region Public
	/// <summary>Sends the request.</summary>
	public abstract void send();
	#endregion

	#region Protected
	/// <summary>Reads the server's reply (the JSON object it answered with).</summary>
	protected abstract void process_server_response(Dictionary<string, object> server_response);

	/// <summary>Tells the listeners that the call is over.</summary>
	protected virtual void invoke_on_call_finished_event()
	{
		Action<GCServerRelay> handler = on_call_finished_event;
		if (handler != null)
		{
			handler(this);
		}
	}
	#endregion
}
