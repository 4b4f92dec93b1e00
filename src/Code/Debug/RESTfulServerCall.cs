using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Wrapper class for making RESTful server calls.
// Handles updating URLs for each call and building
// the data for each call from the polymorphic inherited classes
// instantiated by this server call manager.
public class RESTfulServerCall : RESTfulServerCallBase
{
	public static event System.Action<RESTfulActionType, Dictionary<string, object>> on_restful_server_call_receive_event = null;
    public static event System.Action<RESTfulActionType, Dictionary<string, object>> on_restful_server_call_send_event = null;

    // Last server update timestamp value. Any call can update this value so it can be shared amongst any call that checks for it.
    public static string LastUpdate = "0";

    /// <summary>
    /// Shared by all calls; it is rebuilt only when the RESTful URL changes.
    /// </summary>
    private static Dispatch s_dispatch = null;
    private static string s_full_url = null;
    /// <summary>
    /// A call with no response after 15 seconds is cancelled and finished with TIMEOUT.
    /// </summary>
    private static readonly WaitForSeconds WAIT_FOR_TIMEOUT = new WaitForSeconds(15);
    private const string TIMEOUT_COROUTINE = "timeout_coroutine";
        
    // these fields seem to always be there, especially when on the server login call, but the client doesn't always know them locally
    private const string KEY_ADVERTISER_ID = "advertiser_id";
    private const string KEY_GC_ID = "gc_id";
    private const string KEY_CLIENT_SESSION = "client_session";
    private const string KEY_LEVEL_TIME_IN_APP = "level_time_in_app";
    private const string KEY_LIFETIME_TIME_IN_APP = "lifetime_time_in_app";
    private const string KEY_PASSWORD_HASH = "password_hash";
    private const string KEY_SESSION_TOKEN = "session_token";
    private const string KEY_USERNAME = "username";
    private const string KEY_VENDOR_ID = "vendor_id";
    private const string KEY_LAST_UPDATE = "last_update";

    // Initialize with Data to send to server as well as which system to call (dictionary lookup of routes + actions)
    public RESTfulServerCall(RESTfulActionType action, Dictionary<string, object> additional_data = null)
        : base(action, additional_data)
    {
        update_url();
    }

    public static void start_session(System.Action callback = null)
    {
        // create the server call to get the time
        // and our session token
        var data = new Dictionary<string, object>();
        data[KEY_ACTION] = "session/start";
        data[KEY_ADVERTISER_ID] = DeviceUtilities.AdvertiserID;
        data[KEY_VENDOR_ID] = DeviceUtilities.vendor_id;

        if (!string.IsNullOrEmpty(AccountsManager.Instance.GCID))
        {
            data[KEY_GC_ID] = AccountsManager.Instance.GCID;
        }

        if (!string.IsNullOrEmpty(AccountsManager.Instance.SessionToken))
        {
            data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;
        }

        // send the data to the accounts api
        var relay = new AccountsApiRelay(data, true);
        if (callback != null)
        {
            relay.on_call_finished_event += (GCServerRelay x) => { callback.Invoke(); };
        }
        relay.send();
    }

	public override void send()
	{
        // A cancelled call sends nothing and does not raise the finished event here.
        if (IsCancelled)
        {
            return;
        }

		// can't do anything without the dispatch being set up
		if (s_dispatch == null)
		{
			// The finished event still fires, so callers are not left waiting for a response that
			// will never come.
			invoke_on_call_finished_event();
			return;
		}

		// call base class to stamp the time and necessary data for encryption
		base.send();

        // base.send can cancel the call, so this check comes after it.
        if (IsCancelled)
        {
            return;
        }

        // we can cancel because of the above send

        // stuff the rest of this REST call data into the Data dictionary of the base class
        // ***** these fields are required for every request!!! *****
        Data[KEY_ADVERTISER_ID] = DeviceUtilities.AdvertiserID;
        Data[KEY_VENDOR_ID] = DeviceUtilities.vendor_id;
        Data[KEY_CLIENT_SESSION] = Main.Session;
        // Floor drops fractional seconds, so 12.9 is sent as 12; the value is still a double.
        Data[KEY_LEVEL_TIME_IN_APP] = System.Math.Floor(Main.PlayTimeSecondsLevel);
        Data[KEY_LIFETIME_TIME_IN_APP] = System.Math.Floor(Main.PlayTimeSeconds);
        // LastUpdate is static, so a value taken from any response goes out with every later call.
        Data[KEY_LAST_UPDATE] = LastUpdate;

        if (!string.IsNullOrEmpty(AccountsManager.Instance.GCID))
        {
            Data[KEY_GC_ID] = AccountsManager.Instance.GCID;
        }

        if (!string.IsNullOrEmpty(AccountsManager.Instance.SessionToken))
        {
            Data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;
        }

        if (on_restful_server_call_send_event != null)
        {
            on_restful_server_call_send_event(ActionType, Data);
        }

        // set the dispatch call parameters
        set_dispatch_controls(s_dispatch);

        // send the data to the server
        s_dispatch.send(Data, process_server_response);

        // start a timeout coroutine
        CoroutineManager.Instance.start_coroutine(this, TIMEOUT_COROUTINE, timeout_coroutine());
    }

	protected override void process_server_response(Dictionary<string, object> server_response)
	{
		if (on_restful_server_call_receive_event != null)
		{
			on_restful_server_call_receive_event(ActionType, server_response);
		}

        // stop the timeout coroutine
        CoroutineManager.Instance.stop_coroutine(this, TIMEOUT_COROUTINE);

		base.process_server_response(server_response);

		if (ServerTime.HasValue)
		{
			Main.set_time(ServerTime.Value);
		}

        if (ResponseData != null)
        {
            if (ResponseData.ContainsKey(KEY_LAST_UPDATE))
            {
                // Updated only when the response has the key; otherwise the previous value is
                // kept.
                LastUpdate = ResponseData[KEY_LAST_UPDATE].ToString();
            }
        }
	}

	protected override void on_version_override(int version_override)
	{
		EnvironmentManager.VersionOverride = version_override.ToString();
		// The override can change the URL, so the shared dispatch may need to reconnect.
		update_url();
	}

    private void set_dispatch_controls(Dispatch dispatch)
    {
		dispatch.set_control("GCServerCallSystemVersion", CURRENT_REST_SYSTEM_VERSION);
		dispatch.set_control("GCServerCallEncryptionFlag", true);
    }

	private void update_url()
	{
		string new_url = EnvironmentManager.RESTfulURL;
	
		// Reconnecting only on a changed URL lets every constructed call reuse one dispatch.
		if(s_full_url != new_url)
		{
			s_dispatch = Dispatch.connect(new_url, string.Empty);	
			s_full_url = new_url;
		}
	}

    private IEnumerator timeout_coroutine()
    {
        yield return WAIT_FOR_TIMEOUT;

        // A call that has already finished is left alone.
        if (IsComplete)
        {
            yield break;
        }

        // The call is cancelled and removed from the outstanding list, and its error code is set,
        // all before the finished event fires, so listeners see TIMEOUT.
        cancel();

        RESTfulServerCallManager.OutstandingCalls.Remove(this);

        ResponseErrorCode = ErrorCode.TIMEOUT;

        invoke_on_call_finished_event();
    }
}
