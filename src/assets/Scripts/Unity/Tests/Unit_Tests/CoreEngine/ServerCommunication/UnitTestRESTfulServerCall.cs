/*
 * Unit tests for RESTfulServerCallManager, run against RESTfulServerCallFake calls whose reply()
 * feeds in a canned JSON response. setup and shutdown wrap each test and subscribe a listener that
 * records the last error code, while the per-call listener records which call completed. The tests
 * check that a data-modifying call holds back later calls until it is answered and that read-only
 * calls run side by side. They also check that failed responses land in FailedCallList and how
 * cancelling queued calls behaves.
 */
using BestHTTP;
using System.Collections.Generic;
using UnitTest;
using UnityEngine;

public class UnitTestRESTfulServerCall : UnitTest.TestCase
{  
  /// <summary>
  /// The manager treats this call as modifying data (ModifiesData is true), so later calls wait
  /// until it is answered. READ_ONLY_CALL is one that does not.
  /// </summary>
  private const RESTfulActionType MODIFYING_CALL = RESTfulActionType.AccountInitGameData;
  private const RESTfulActionType READ_ONLY_CALL = RESTfulActionType.AccountGetCountries;

  /// <summary>
  /// Reply with success false. test_send_failure expects it to give ErrorCode.ServerError and to
  /// use the errorstr value as the error message.
  /// </summary>
  private const string RESPONSE_FAILURE_JSON = @"{
    ""success"": false,
    ""code"": 1,
    ""errorstr"": ""Error""
  }";

  /// <summary>
  /// Successful reply whose data object becomes call.ResponseData, which is why the tests look for
  /// the test_reply key there.
  /// </summary>
  private const string RESPONSE_SUCCESS_JSON = @"{
    ""success"": true,
    ""data"": {
      ""test_reply"": ""test""
    }
  }";

  // Base
  public UnitTestRESTfulServerCall() { }
  public override void setup()
  {
    RESTfulServerCallManager.setup(true);
    // The error event is static, so shutdown must remove this listener, or later tests keep
    // writing into this instance's m_last_error_code.
    RESTfulServerCallBase.on_restful_server_call_error_event += on_restful_server_call_error_listener;
  }
  public override void shutdown()
  {
    RESTfulServerCallManager.shutdown();
    RESTfulServerCallBase.on_restful_server_call_error_event -= on_restful_server_call_error_listener;
  }

  // Variables
  private RESTfulServerCallBase.ErrorCode m_last_error_code;
  private RESTfulServerCallBase m_last_server_call;

  // Tests
  [UnitTestMethod]
  public void test_cancel()
  {
    // Setup
    RESTfulServerCallFake call = RESTfulServerCallManager.send(MODIFYING_CALL, on_server_call_listener) as RESTfulServerCallFake;
    RESTfulServerCallFake queued_call = RESTfulServerCallManager.send(MODIFYING_CALL, on_server_call_listener) as RESTfulServerCallFake;
    // The first modifying call is sent at once while the second waits behind it, so only the first
    // shows a send attempt.
    Assert.isEqual(1, call.SendAttempts);
    Assert.isEqual(0, queued_call.SendAttempts);

    // Cancel
    RESTfulServerCallManager.cancel_queued_calls();
    Dictionary<string, object> response = RESPONSE_SUCCESS_JSON.dictionary_from_json();
    // Once the queue is cleared, answering the first call must not release the dropped call. The
    // test also expects the completion listener not to have run.
    call.reply(response);
    Assert.isEqual(1, call.SendAttempts);
    Assert.isEqual(0, queued_call.SendAttempts);
    Assert.isNull(m_last_server_call);
  }

  [UnitTestMethod]
  public void test_send()
  {
    // Setup
    Assert.isEqual(0, RESTfulServerCallManager.OutstandingCalls.Count);
    Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

    Dictionary<string, object> data = new Dictionary<string, object>();
    data[("test_key")] = "test_value";

    // Check inaugural state of call
    RESTfulServerCallFake call = RESTfulServerCallManager.send(READ_ONLY_CALL, data, on_server_call_listener) as RESTfulServerCallFake;
    Assert.isNotNull(call);

    // A read-only call goes out at once and is tracked in OutstandingCalls until it is answered.
    Assert.isFalse(call.ModifiesData);
    Assert.isEqual(1, RESTfulServerCallManager.OutstandingCalls.Count);
    Assert.isTrue(RESTfulServerCallManager.OutstandingCalls.Contains(call));

    // Action type
    Assert.isEqual((int)RESTfulActionType.AccountGetCountries, (int)call.ActionType);

    // Data
    Assert.isTrue(call.Data.ContainsKey("test_key"));
    Assert.isEqual("test_value", call.Data["test_key"]);

    // Response
    Assert.isNull(call.ResponseData);
    Assert.isNull(call.ServerTime);

    // Before reply the response fields stay null. reply fills them from RESPONSE_SUCCESS_JSON and
    // fires on_server_call_listener.
    Dictionary<string, object> response = RESPONSE_SUCCESS_JSON.dictionary_from_json();
    call.reply(response);

    // Check that listener was called
    Assert.isEqual(call, m_last_server_call);

    // Check general response data
    Assert.isEqual(RESTfulServerCallBase.ErrorCode.None, call.ResponseErrorCode);
    Assert.isTrue(string.IsNullOrEmpty(call.ResponseErrorMessage));
    Assert.isEqual(RESTfulServerCallBase.ErrorCode.None, m_last_error_code);

    // Make sure call completed
    Assert.isTrue(RESTfulServerCallManager.validate_response(call));
    // After a successful reply and validation, the call is neither outstanding nor failed.
    Assert.isEqual(0, RESTfulServerCallManager.OutstandingCalls.Count);
    Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

    Assert.isNotNull(call.ResponseData);
    Assert.isTrue(call.ResponseData.ContainsKey("test_reply"));
    Assert.isEqual("test", call.ResponseData["test_reply"] as string);
  }

  [UnitTestMethod]
  public void test_send_failure()
  {
    // Setup
    Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

    // Check inaugural state of call
    RESTfulServerCallFake call = RESTfulServerCallManager.send(READ_ONLY_CALL, (Dictionary<string, object>)null) as RESTfulServerCallFake;
    Assert.isNotNull(call);

    // A success false reply sets ServerError on the call and also reaches the static error
    // listener, which is why m_last_error_code matches.
    Dictionary<string, object> failure_response = RESPONSE_FAILURE_JSON.dictionary_from_json();
    call.reply(failure_response);

    // Response
    Assert.isEqual(RESTfulServerCallBase.ErrorCode.ServerError, call.ResponseErrorCode);
    Assert.isEqual(RESTfulServerCallBase.ErrorCode.ServerError, m_last_error_code);
    Assert.isEqual("Error", call.ResponseErrorMessage);

    // Ensure failure recognition and removal
    Assert.isFalse(RESTfulServerCallManager.validate_response(call));
    // validate_response returns false for the failed call and records it in FailedCallList.
    // flush_failed_calls then empties that list.
    Assert.isEqual(1, RESTfulServerCallManager.FailedCallList.Count);
    RESTfulServerCallManager.flush_failed_calls();
    Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

    // Simulate valid reply, but missing key
    call = RESTfulServerCallManager.send(READ_ONLY_CALL, (Dictionary<string, object>)null) as RESTfulServerCallFake;
    Dictionary<string, object> success_response = RESPONSE_SUCCESS_JSON.dictionary_from_json();
    call.reply(success_response);
    // A successful reply still fails validation when a required key, here missing_key, is absent
    // from the response data, and the call is counted as failed.
    Assert.isFalse(RESTfulServerCallManager.validate_response(call, "missing_key"));

    Assert.isEqual(1, RESTfulServerCallManager.FailedCallList.Count);
  }

  [UnitTestMethod]
  public void test_send_multiple()
  {
    Assert.isEqual(0, RESTfulServerCallManager.OutstandingCalls.Count);

    // Check inaugural state of call
    RESTfulServerCallFake call1 = RESTfulServerCallManager.send(READ_ONLY_CALL, (Dictionary<string, object>)null) as RESTfulServerCallFake;
    RESTfulServerCallFake call2 = RESTfulServerCallManager.send(READ_ONLY_CALL, (Dictionary<string, object>)null) as RESTfulServerCallFake;

    // Read-only calls do not block each other, so both are outstanding at once, and each reply
    // removes only its own call.
    Assert.isEqual(2, RESTfulServerCallManager.OutstandingCalls.Count);

    Dictionary<string, object> response = RESPONSE_SUCCESS_JSON.dictionary_from_json();

    // Call one completes
    call1.reply(response);

    Assert.isEqual(1, RESTfulServerCallManager.OutstandingCalls.Count);
    Assert.isFalse(RESTfulServerCallManager.OutstandingCalls.Contains(call1));
    Assert.isTrue(RESTfulServerCallManager.OutstandingCalls.Contains(call2));

    // Call two completes
    call2.reply(response);

    Assert.isEqual(0, RESTfulServerCallManager.OutstandingCalls.Count);
    Assert.isFalse(RESTfulServerCallManager.OutstandingCalls.Contains(call2));
  }

  [UnitTestMethod]
  public void test_send_blocking()
  {
    Assert.isEqual(0, RESTfulServerCallManager.OutstandingCalls.Count);

    // Check inaugural state of call
    RESTfulServerCallFake modify_call = RESTfulServerCallManager.send(MODIFYING_CALL, (Dictionary<string, object>)null) as RESTfulServerCallFake;

    Assert.isTrue(modify_call.ModifiesData);
    Assert.isEqual(1, RESTfulServerCallManager.OutstandingCalls.Count);

    RESTfulServerCallFake read_call1 = RESTfulServerCallManager.send(READ_ONLY_CALL, (Dictionary<string, object>)null) as RESTfulServerCallFake;
    RESTfulServerCallFake read_call2 = RESTfulServerCallManager.send(READ_ONLY_CALL, (Dictionary<string, object>)null) as RESTfulServerCallFake;

    // Check that the read calls are queued
    Assert.isEqual(1, RESTfulServerCallManager.OutstandingCalls.Count);
    // The modifying call is the only one in flight; the two read-only calls wait behind it.
    Assert.isTrue(RESTfulServerCallManager.OutstandingCalls.Contains(modify_call));

    Dictionary<string, object> response = RESPONSE_SUCCESS_JSON.dictionary_from_json();

    // Answering the modifying call releases both waiting read-only calls together.
    modify_call.reply(response);

    // Check that read calls are released
    Assert.isEqual(2, RESTfulServerCallManager.OutstandingCalls.Count);
    Assert.isTrue(RESTfulServerCallManager.OutstandingCalls.Contains(read_call1));
    Assert.isTrue(RESTfulServerCallManager.OutstandingCalls.Contains(read_call2));
  }

  // Event callbacks
  private void on_restful_server_call_error_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message)
  {
    // Kept so tests can check the error code that reached the static error event.
    m_last_error_code = error_code;
  }

  /// <summary>
  /// Completion callback passed to send. It asserts that it receives the call object and keeps that
  /// object for comparison.
  /// </summary>
  private void on_server_call_listener(object obj)
  {
    Assert.isTrue(obj is RESTfulServerCallBase);
    m_last_server_call = obj as RESTfulServerCallBase;
  }
}
