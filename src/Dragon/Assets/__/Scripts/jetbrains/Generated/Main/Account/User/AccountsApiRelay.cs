using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One call to the GC accounts API (EnvironmentManager.AccountsURL): the account calls of the AccountsManager and the
/// start of a session. The request names its action ("account/login", "session/start", ...); the server answers
/// {"success": true, "data": {...}, "server_time": ...} or {"success": false, "code": n, "errorstr": "...", "data": {...}},
/// whose code is one of ErrorCode. A call with no answer within TIMEOUT_SECONDS ends with ErrorCode.Timeout.
/// A session call (session/start) hands its reply's session token to the AccountsManager and its server time to the game.
/// </summary>
public class AccountsApiRelay : GCServerRelay
{
	#region Enums
	/// <summary>The accounts API's result codes (SmartFox's for the account calls).</summary>
	public enum ErrorCode
	{
		None = 0,
		SFErrorNone = None,

		SFErrorUserAlreadyRegistered = 1,
		SFErrorNoUserFound = 2,
		SFErrorWrongPassword = 3,
		SFErrorInvalidToken = 4,
		SFErrorServiceAlreadyAttached = 5,
		SFErrorInvalidData = 6,

		Timeout = 9001,
		UnknownError = 9999
	}
	#endregion

	#region Constants
	public const string KEY_ACTION = "action";
	public const string KEY_SESSION_TOKEN = "session_token";

	private const string KEY_CODE = "code";
	private const string KEY_DATA = "data";
	private const string KEY_ERROR_STRING = "errorstr";
	private const string KEY_SERVER_TIME = "server_time";
	private const string KEY_SUCCESS = "success";

	private const float TIMEOUT_SECONDS = 15f;
	private const string TIMEOUT_COROUTINE = "timeout_coroutine";
	#endregion

	#region Fields
	private static Dispatch s_dispatch;
	private static string s_url;

	private readonly bool m_is_session_call;
	#endregion

	#region Constructors
	/// <summary>A call with that request (its "action" names the call); is_session_call for the start of a session.</summary>
	public AccountsApiRelay(Dictionary<string, object> data, bool is_session_call = false)
	{
		RequestData = data ?? new Dictionary<string, object>();
		m_is_session_call = is_session_call;
	}
	#endregion

	#region Properties
	public Dictionary<string, object> RequestData { get; private set; }

	public bool IsComplete { get; private set; }

	public Dictionary<string, object> ResponseData { get; private set; }

	public ErrorCode ResponseErrorCode { get; private set; }

	public string ResponseErrorMessage { get; private set; }

	public DateTime? ServerTime { get; private set; }
	#endregion

	#region Public
	public override void send()
	{
		IsComplete = false;
		ResponseData = null;
		ResponseErrorCode = ErrorCode.None;
		ResponseErrorMessage = string.Empty;

		Dispatch dispatch = get_dispatch();
		if (dispatch == null)
		{
			finish(ErrorCode.UnknownError, "No accounts server");
			return;
		}

		dispatch.set_control(CONTROL_SYSTEM_VERSION, CURRENT_REST_SYSTEM_VERSION);
		dispatch.send(RequestData, process_server_response);
		CoroutineManager.Instance.start_coroutine(this, TIMEOUT_COROUTINE, timeout_coroutine());
	}
	#endregion

	#region Protected
	protected override void process_server_response(Dictionary<string, object> server_response)
	{
		if (IsComplete)
		{
			return;
		}
		CoroutineManager.Instance.stop_coroutine(this, TIMEOUT_COROUTINE);

		string server_time;
		DateTimeOffset parsed_server_time;
		if (DictHelper.try_get_object(server_response, KEY_SERVER_TIME, out server_time) && DateTimeOffset.TryParse(server_time, out parsed_server_time))
		{
			ServerTime = parsed_server_time.UtcDateTime;
		}

		Dictionary<string, object> data;
		DictHelper.try_get_object(server_response, KEY_DATA, out data);
		ResponseData = data ?? new Dictionary<string, object>();

		bool success;
		if (server_response.ContainsKey(KEY_ERROR_STRING))
		{
			int code;
			ErrorCode error_code = DictHelper.try_get_int(server_response, KEY_CODE, out code) && Enum.IsDefined(typeof(ErrorCode), code) ? (ErrorCode)code : ErrorCode.UnknownError;
			finish(error_code, server_response[KEY_ERROR_STRING] as string);
			return;
		}
		if (!DictHelper.try_get_bool(server_response, KEY_SUCCESS, out success) || !success)
		{
			finish(ErrorCode.UnknownError, "Unknown Error");
			return;
		}

		if (m_is_session_call)
		{
			Singleton<AccountsManager>.Instance.apply_session(ResponseData);
			if (ServerTime.HasValue)
			{
				Main.set_time(ServerTime.Value);
			}
		}
		finish(ErrorCode.None, string.Empty);
	}
	#endregion

	#region Private
	private static Dispatch get_dispatch()
	{
		string url = EnvironmentManager.AccountsURL;
		if (string.IsNullOrEmpty(url))
		{
			return null;
		}
		if (s_dispatch == null || s_url != url)
		{
			s_dispatch = Dispatch.connect(url, string.Empty);
			s_url = url;
		}
		return s_dispatch;
	}

	private void finish(ErrorCode error_code, string error_message)
	{
		IsComplete = true;
		ResponseErrorCode = error_code;
		ResponseErrorMessage = error_message ?? string.Empty;
		invoke_on_call_finished_event();
	}

	private IEnumerator timeout_coroutine()
	{
		yield return new WaitForSeconds(TIMEOUT_SECONDS);

		if (IsComplete)
		{
			yield break;
		}
		finish(ErrorCode.Timeout, "Timeout");
	}
	#endregion
}
