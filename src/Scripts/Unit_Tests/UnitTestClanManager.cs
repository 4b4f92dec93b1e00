/*
 * Tests ClanManager loading and clan leader messages against canned server replies. setup starts
 * the REST manager and the clan manager singleton and subscribes to the static leader-message
 * event, so results land in m_leader_message_status. shutdown unsubscribes before tearing down, so
 * later tests don't trigger this handler. test_load checks the clan load request and the fields
 * set from its reply. test_leader_message loads a clan and then sends a message three times. The
 * first send is rejected by the server, the second is accepted and starts a cooldown, and the
 * third is refused locally while that cooldown runs.
 */
using System.Collections.Generic;

public class UnitTestClanManager : UnitTest.TestCase
{
	/// <summary>
	/// Clan reply with message_available null. After this reply, send_leader_message is expected to
	/// accept a message.
	/// </summary>
	private const string GET_PLAYER_CLAN_JSON = "{\n    \"success\": true,\n    \"data\": {\n      \"clan\": {\n        \"clan_id\": \"116\",\n        \"name\": \"test clan\",\n        \"clan_tag\": \"7NfMMAH\",\n        \"clan_icon\": \"IconClanSymbol029\",\n        \"description\": \"test\",\n        \"type\": \"Open\",\n        \"required_trophies\": \"0\",\n        \"location\": \"NAM\",\n        \"created\": \"2017-10-30 21:03:47\",\n        \"continent\": \"NAM\",\n        \"player_tag\": \"cuge6Aqk\",\n        \"clan_role\": \"Leader\",\n        \"kicked_player\": null,\n        \"message_available\": null\n      },\n      \"max_member_count\": 50\n    }\n  }";
	/// <summary>
	/// The same clan reply with message_available set; the test expects this to give a
	/// leader-message cooldown of 3600 seconds.
	/// </summary>
	private const string SEND_LEADER_MESSAGE_JSON = "{\n    \"success\": true,\n    \"data\": {\n      \"clan\": {\n        \"clan_id\": \"116\",\n        \"name\": \"test clan\",\n        \"clan_tag\": \"7NfMMAH\",\n        \"clan_icon\": \"IconClanSymbol029\",\n        \"description\": \"test\",\n        \"type\": \"Open\",\n        \"required_trophies\": \"0\",\n        \"location\": \"NAM\",\n        \"created\": \"2017-10-30 21:03:47\",\n        \"continent\": \"NAM\",\n        \"player_tag\": \"cuge6Aqk\",\n        \"clan_role\": \"Leader\",\n        \"kicked_player\": null,\n        \"message_available\": \"0001-01-01 01:00:00\"\n      },\n      \"max_member_count\": 50\n    }\n  }";

	/// <summary>
	/// Nullable so a test can tell "no event yet" (null) apart from a failed send (false) and a
	/// successful send (true). Only the listener writes true or false.
	/// </summary>
	private bool? m_leader_message_status = false;

	public UnitTestClanManager() { }

	//----------------------------------------------------------------------------------------------
	public override void setup()
	{
		RESTfulServerCallManager.setup(true);
		ClanManager.Instance.setup();

		// The event is static, so the handler must be removed in shutdown. Otherwise the event
		// keeps this object alive and calls it during later tests.
		ClanManager.on_clan_leader_message_sent_event += on_clan_leader_message_sent_listener;
	}

	//----------------------------------------------------------------------------------------------
	public override void shutdown()
	{
		ClanManager.on_clan_leader_message_sent_event -= on_clan_leader_message_sent_listener;

		ClanManager.Instance.shutdown();
		RESTfulServerCallManager.shutdown();
	}

	//----------------------------------------------------------------------------------------------
	[UnitTest.UnitTestMethod]
	public void test_load()
	{
		// Before load the manager must be ready to load but not yet set up.
		UnitTest.Assert.isTrue(ClanManager.Instance.IsReadyToLoad);
		UnitTest.Assert.isFalse(ClanManager.Instance.IsSetup);

		ClanManager.Instance.load();

		// The call that load issued is taken from the end of the outstanding list.
		RESTfulServerCallFake server_call = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
		UnitTest.Assert.isNotNull(server_call);
		UnitTest.Assert.isEqual((int)RESTfulActionType.ClansGetPlayerClan, (int)server_call.ActionType);
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(GET_PLAYER_CLAN_JSON);
		server_call.reply(data);

		UnitTest.Assert.isTrue(ClanManager.Instance.IsSetup);
		// The 50 comes from max_member_count in the reply.
		UnitTest.Assert.isEqual(50, ClanManager.Instance.ClanMembersMax);
		UnitTest.Assert.isNotNull(ClanManager.Instance.CurrentClan);
		// The role is kept as the server's string.
		UnitTest.Assert.isEqual("Leader", ClanManager.Instance.CurrentClanRole);
	}

	//----------------------------------------------------------------------------------------------
	[UnitTest.UnitTestMethod]
	public void test_leader_message()
	{
		//Need to setup and load the manager first.
		ClanManager.Instance.load();
		// Loading first gives the manager a current clan, which the cooldown assert below reads.
		RESTfulServerCallFake server_call = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
		server_call.reply(MiniJsonExtensions.dictionary_from_json(GET_PLAYER_CLAN_JSON));

		//Test a failed call -----------------------------
		m_leader_message_status = null;
		string message_subject = "Test Subject";
		string message = "Test message";
		// True here means the request was sent, not that the server accepted it; the outcome
		// arrives later through the event.
		bool status = ClanManager.Instance.send_leader_message(message_subject, message);
		UnitTest.Assert.isTrue(status);
		server_call = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
		UnitTest.Assert.isEqual(RESTfulActionType.ClansManagementLeaderMessage, server_call.ActionType);
		// The request data must carry both the subject and message keys.
		UnitTest.Assert.isTrue(DictHelper.contains_all_keys(server_call.Data, new string[] { "subject", "message" }));
		// No event fires until the reply arrives.
		UnitTest.Assert.isNull(m_leader_message_status);
		// Error reply with success false, a code and an error string. The listener sees a code
		// other than None and stores false.
		string msg2 = "{\n    \"success\": false,\n    \"code\": 1,\n    \"errorstr\": \"Error\"\n  }";
		server_call.reply(MiniJsonExtensions.dictionary_from_json(msg2));
		UnitTest.Assert.isTrue(m_leader_message_status.HasValue);
		UnitTest.Assert.isFalse(m_leader_message_status.Value);

		//Test a successful call -------------------------
		m_leader_message_status = null;
		status = ClanManager.Instance.send_leader_message(message_subject, message);
		UnitTest.Assert.isTrue(status);
		server_call = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(SEND_LEADER_MESSAGE_JSON);
		// This reply's message_available is what sets the cooldown that is read a few lines down.
		server_call.reply(data);
		UnitTest.Assert.isTrue(m_leader_message_status.HasValue);
		UnitTest.Assert.isTrue(m_leader_message_status.Value);
		// The cooldown must come out as 3600 seconds.
		UnitTest.Assert.isEqual(3600.0f, ClanManager.Instance.CurrentClan.CooldownLeaderMessage);

		//Test immediately calling another time -------------------------
		m_leader_message_status = null;
		// While the cooldown runs, the manager refuses without contacting the server.
		status = ClanManager.Instance.send_leader_message(message_subject, message);
		UnitTest.Assert.isFalse(status);	//Should have failed since the cooldown timer is down.
		// The null check below works only if replied calls have left OutstandingCalls and last()
		// gives null for an empty list.
		server_call = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
		UnitTest.Assert.isNull(server_call);	//Should not fire off another server call
		UnitTest.Assert.isFalse(m_leader_message_status.HasValue);	//Should not have fired a status response.

	}

	//----------------------------------------------------------------------------------------------
	private void on_clan_leader_message_sent_listener(RESTfulServerCallBase.ErrorCode error_code, string error_message, string field_name)
	{
		// Any code other than None counts as a failed send; the message and field name are
		// ignored.
		m_leader_message_status = (error_code == RESTfulServerCallBase.ErrorCode.None);
	}
}
