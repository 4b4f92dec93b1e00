using System;
using System.Collections.Generic;

/// <summary>
/// Static dispatcher for REST calls. A call whose route modifies data becomes the blocking action.
/// While it is outstanding, every other call waits in s_queue in arrival order.
/// </summary>
public static class RESTfulServerCallManager
{
	#region Properties
	/// <summary>
	/// Gets the failed call list.
	/// </summary>
	/// <value>The failed call list.</value>
	public static List<RESTfulServerCallBase> FailedCallList { get; private set; }

	/// <summary>
	/// Gets a value indicating whether this <see cref="RESTfulServerCallManager"/> is setup.
	/// </summary>
	/// <value><c>true</c> if is setup; otherwise, <c>false</c>.</value>
	public static bool IsSetup { get; private set; }

	/// <summary>
	/// Gets the outstanding calls.
	/// </summary>
	/// <value>The outstanding calls.</value>
	public static List<RESTfulServerCallBase> OutstandingCalls { get; private set; }

	/// <summary>
	/// Gets a value indicating whether [use fake calls].
	/// </summary>
	/// <value><c>true</c> if use fake calls; otherwise, <c>false</c>.</value>
	public static bool UseFakeCalls { get; private set; }
	#endregion

	#region Request management
	/// <summary>
	/// Setups the <see cref="RESTfulServerCallManager"/>.
	/// </summary>
	/// <param name="use_fake_calls">If set to <c>true</c> use fake calls.</param>
	public static void setup(bool use_fake_calls = false)
	{
		// A repeated setup keeps the existing lists and the fake-call choice.
		if(IsSetup)
		{
			return;
		}

		FailedCallList = new List<RESTfulServerCallBase>(10);
		OutstandingCalls = new List<RESTfulServerCallBase>();

		UseFakeCalls = use_fake_calls;
		IsSetup = true;
	}

	/// <summary>
	/// Shutsdown the <see cref="RESTfulServerCallManager"/>.
	/// </summary>
	public static void shutdown()
	{
		// This must run before the lists are nulled, because cancel_queued_calls reads
		// OutstandingCalls.
		cancel_queued_calls();

		IsSetup = false;
		UseFakeCalls = false;

		FailedCallList = null;
		OutstandingCalls = null;

		s_blocking_action = null;
		s_queue.Clear();
	}

	/// <summary>
	/// Cancels the queued calls.
	/// </summary>
	public static void cancel_queued_calls()
	{
		// Every outstanding call is cancelled so late responses are dropped.
		for(int i = 0; i < OutstandingCalls.Count; ++i)
		{
			OutstandingCalls[i].cancel();
		}

		OutstandingCalls.Clear();
		s_queue.Clear();

		if(s_blocking_action != null)
		{
			s_blocking_action.cancel();
			// Unsubscribing stops the cancelled blocking call's finished event from restarting the
			// queue.
			s_blocking_action.on_call_finished_event -= on_call_finished_listener;
			s_blocking_action = null;
		}
	}

	public static void flush_failed_calls()
	{
		FailedCallList.Clear();
	}
	#endregion

	#region Request handling	
	/// <summary>
	/// Determines whether the specified error_code is whitelisted.
	/// </summary>
	/// <param name="error_code">The error code.</param>
	/// <returns><c>true</c> if the specified error_code is whitelisted; otherwise, <c>false</c>.</returns>
	public static bool is_whitelisted(RESTfulServerCallBase.ErrorCode error_code)
	{
		return ERROR_WHITELIST.Contains(error_code);
	}

	public static void resend(RESTfulServerCallBase server_call)
	{
		send(server_call);
	}

	/// <summary>
	/// Send_calls the specified action.
	/// </summary>
	/// <param name="action">The action.</param>
	/// <returns>The created RESTfulServerCallBase.</returns>
	/// <param name="additional_data">Additional data.</param>
	public static RESTfulServerCallBase send(RESTfulActionType action, Dictionary<string, object> additional_data = null)
	{
		return send(action, additional_data, null);
	}

	/// <summary>
	/// Send_calls the specified action.  Invokes the on_call_finished_event after once a response is received from the server.
	/// </summary>
	/// <param name="action">The action.</param>
	/// <param name="callback">The callback to invoke after this call finishes.</param>
	/// <returns>The created RESTfulServerCallBase.</returns>
	public static RESTfulServerCallBase send(RESTfulActionType action, Action<GCServerRelay> callback)
	{
		return send(action, null, callback);
	}

	/// <summary>
	/// Send_calls the specified action.  Invokes the on_call_finished_event after once a response is received from the server.
	/// </summary>
	/// <param name="action">The action.</param>
	/// <param name="additional_data">Additional data.</param>
	/// <param name="callback">The callback to invoke after this call finishes.</param>
	/// <returns>The created RESTfulServerCallBase.</returns>
	public static RESTfulServerCallBase send(RESTfulActionType action, Dictionary<string, object> additional_data, Action<GCServerRelay> callback)
	{
		// Returns null before setup, so callers must check the result.
		if(!IsSetup)
		{
			return null;
		}
		RESTfulServerCallBase server_call = create_server_call(action, additional_data);

		if(callback != null)
		{
			server_call.on_call_finished_event += callback;
		}

		// This listener is what releases the queue, so every call the manager sends carries it.
		server_call.on_call_finished_event += on_call_finished_listener;
		send(server_call);

		return server_call;
	}

	/// <summary>
	/// Validates the response data or adds the server call to the FailedCallList if the response is invalid.  Not to be used for whitelisted responses.
	/// </summary>
	/// <returns><c>true</c>, if server response is not a supported error, <c>false</c> otherwise.</returns>
	/// <param name="server_call">Server call.</param>
	/// <param name="required_keys">The required keys list.</param>
	public static bool validate_response(this RESTfulServerCallBase server_call, params string[] required_keys)
	{
		return server_call.validate_response(true, required_keys);
	}
	#endregion

	#region Internal
	/// <summary>
	/// Validates the response data or adds the server call to the FailedCallList if the response is invalid.  Not to be used for whitelisted responses.
	/// </summary>
	/// <returns><c>true</c>, if server response is not a supported error, <c>false</c> otherwise.</returns>
	/// <param name="server_call">Server call.</param>
	/// <param name="log_warnings">If set to <c>true</c> log warnings.</param>
	/// <param name="required_keys">The required keys list.</param>
	public static bool validate_response(this RESTfulServerCallBase server_call, bool log_warnings, params string[] required_keys)
	{
		if(server_call == null)
		{
			return false;
		}

		bool valid_response = false;

		// A whitelisted code passes only when no keys are required.
		if(is_whitelisted(server_call.ResponseErrorCode))
		{
			// Whitelisted errors are assumed to be in response to bad PVP connection, the only item that will be in the dictionary is error_code == 2.
			// All other required keys are not checked for.
			valid_response = required_keys == null || required_keys.Length == 0;
		}
		else if(server_call.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.None)
		{
			if(log_warnings)
			{
				UnityDebugWrapper.LogWarning("Response Error Code " + (int)server_call.ResponseErrorCode + " from " + server_call.ActionType);
			}
			valid_response = false;
		}
		else
		{
			// On success, every required key must be present in ResponseData.
			valid_response = server_call.ResponseData.contains_all_keys(required_keys);
		}

		if(!valid_response)
		{
			// The finished listener also records non-whitelisted failures, so the same call can
			// reach this list from both places.
			FailedCallList.add_unique(server_call);
		}

		return valid_response;
	}

	private static RESTfulServerCallBase create_server_call(RESTfulActionType action, Dictionary<string, object> additional_data)
	{
		if(UseFakeCalls)
		{
			return new RESTfulServerCallFake(action, additional_data);
		}

		// The laggy call is used only in debug builds with positive Latency; fake calls take
		// precedence.
		if(UnityEngine.Debug.isDebugBuild && RESTfulServerCallLaggy.Latency > 0.0f)
		{
			return new RESTfulServerCallLaggy(action, additional_data);
		}

		return new RESTfulServerCall(action, additional_data);
	}

	private static void send(RESTfulServerCallBase server_call)
	{
		if(!IsSetup)
		{
			return;
		}

		if(s_blocking_action != null)
		{
			s_queue.Add(server_call);
			return;
		}

		// Only data-modifying calls block; a read is sent at once and never holds the queue.
		if(server_call.ModifiesData)
		{
			s_blocking_action = server_call;
		}

		server_call.send();
	}

	private static void send_next_calls()
	{
		RESTfulServerCallBase next_call = null;
		// Sends queued calls until one becomes the blocking action; e.g. from [read, read, write,
		// read] the first three are sent and the last read waits.
		while(s_blocking_action == null && s_queue.Count > 0)
		{
			next_call = s_queue[0];
			s_queue.RemoveAt(0);
			send(next_call);
		}
	}

	private static void on_call_finished_listener(GCServerRelay relay)
	{
		RESTfulServerCallBase serverCall = relay as RESTfulServerCallBase;
		if(serverCall == null)
		{
			return;
		}

		if(serverCall.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.None && !ERROR_WHITELIST.Contains(serverCall.ResponseErrorCode))
		{
			FailedCallList.add_unique(serverCall);
		}

		//if the serverCall is the one we're blocking on, unblock and send the next call
		if(s_blocking_action == serverCall)
		{
			// Cleared before send_next_calls, because the loop only runs while nothing is
			// blocking.
			s_blocking_action = null;
			send_next_calls();
		}
	}
	#endregion

	#region Constants
	//responses that we don't want appear in FailedCallList nor fire the error event
	private static List<RESTfulServerCallBase.ErrorCode> ERROR_WHITELIST = new List<RESTfulServerCallBase.ErrorCode>()
	{
		RESTfulServerCallBase.ErrorCode.PROFANE_TEXT,
		RESTfulServerCallBase.ErrorCode.USER_CANCELED_MATCH,
		RESTfulServerCallBase.ErrorCode.USER_DATA_EXISTS
	};
	#endregion

	#region Variables
	/// <summary>
	/// Serialized queue of requests, we can only send one set of 
	/// serialized at a time, to prevent race conditions while 
	/// writing to persistence in the backend.
	/// </summary>
	private static RESTfulServerCallBase s_blocking_action = null;
	private static List<RESTfulServerCallBase> s_queue = new List<RESTfulServerCallBase>(10);
	#endregion
}
