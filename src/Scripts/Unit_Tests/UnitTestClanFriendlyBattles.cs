/*
 * Tests that the friendly battle manager loads a clan's battle list from canned server replies.
 * setup starts the REST call manager, creates a player profile manager, and sets up the clan and
 * friendly battle singletons. shutdown tears them down, with the REST manager last. test_load
 * first answers the clan load call. It then checks that get_battles asks for the battle list,
 * replies with two canned battles, and checks that the manager becomes set up and holds both.
 * test_battle_list then compares each parsed field with the JSON.
 */
using System;
using System.Collections.Generic;

public class UnitTestClanFriendlyBattles : UnitTest.TestCase
{
	/// <summary>
	/// Created fresh in setup and dropped in shutdown, so each test gets its own profile manager.
	/// </summary>
	private PlayerProfileManager m_player_profile_manager = null;

	/// <summary>
	/// Canned clan reply; test_load feeds it first so ClanManager has a current clan before battles
	/// are requested.
	/// </summary>
	private const string GET_PLAYER_CLAN_JSON = "{\n    \"success\": true,\n    \"data\": {\n      \"clan\": {\n        \"clan_id\": \"116\",\n        \"name\": \"test clan\",\n        \"clan_tag\": \"7NfMMAH\",\n        \"clan_icon\": \"IconClanSymbol029\",\n        \"description\": \"test\",\n        \"type\": \"Open\",\n        \"required_trophies\": \"0\",\n        \"location\": \"NAM\",\n        \"created\": \"2017-10-30 21:03:47\",\n        \"continent\": \"NAM\",\n        \"player_tag\": \"cuge6Aqk\",\n        \"clan_role\": \"Leader\",\n        \"kicked_player\": null,\n        \"message_available\": null\n      },\n      \"max_member_count\": 50\n    }\n  }";
	/// <summary>
	/// Two battles keyed by battle ID. arena_id is a string in the first and a number in the
	/// second, and is_creator is a string in both, so parsing has to accept both forms.
	/// </summary>
	private const string LIST_BATTLES_JSON = "{\n    \"data\": {\n        \"battle_queue\": {\n            \"1512403450:U2SBAAf:SPhenqaU\": {\n                \"token\": \"65669367e5bbd24d1ba31dc730552650\",\n                \"arena_id\": \"4\",\n                \"message\": \"Can you beat me *******?\",\n                \"state\": 0,\n                \"creator\": {\n                    \"player_tag\": \"SPhenqaU\",\n                    \"display_name\": \"Unity\",\n                    \"created\": \"2017-12-04 16:04:10\"\n                },\n                \"is_creator\": \"false\"\n            },\n            \"1512404041:U2SBAAf:eaf3ML1Y\": {\n                \"token\": \"1a2ba0f6b7271b38639810a3b3fb2b2e\",\n                \"arena_id\": 1,\n                \"message\": \"Can you beat me *******?\",\n                \"state\": 0,\n                \"creator\": {\n                    \"player_tag\": \"eaf3ML1Y\",\n                    \"display_name\": \"Unity\",\n                    \"created\": \"2017-12-04 16:14:01\"\n                },\n                \"is_creator\": \"true\"\n            }\n        }\n    },\n    \"success\": true,\n    \"server_time\": \"2017-12-04T16:14:05+00:00\",\n    \"key\": \"587059300F42C\"\n  }";

	public UnitTestClanFriendlyBattles() { }

	public override void setup()
	{
		// The tests rely on the calls made after this being RESTfulServerCallFake objects, which
		// they answer by hand with reply.
		RESTfulServerCallManager.setup(true);
		m_player_profile_manager = new PlayerProfileManager();
		m_player_profile_manager.setup();
		ClanManager.Instance.setup();
		FriendlyBattleManager.Instance.setup();
	}

	public override void shutdown()
	{
		m_player_profile_manager.shutdown();
		m_player_profile_manager = null;
		// The singletons are shut down before the REST manager they send calls through.
		FriendlyBattleManager.Instance.shutdown();
		ClanManager.Instance.shutdown();
		RESTfulServerCallManager.shutdown();
	}

	[UnitTest.UnitTestMethod]
	public void test_load()
	{
		//ClanManager is setup and loaded.
		ClanManager.Instance.load();
		// load queues a server call; the newest outstanding call is taken as that one and answered
		// with the clan JSON.
		RESTfulServerCallFake server_call = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(GET_PLAYER_CLAN_JSON);
		server_call.reply(data);

		//Ensure FriendlyBattleManager is not setup yet.
		UnitTest.Assert.isFalse(FriendlyBattleManager.Instance.IsSetup);

		//Call get_battles
		FriendlyBattleManager.Instance.get_battles();

		//Server response with the Battle list json
		server_call = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
		UnitTest.Assert.isNotNull(server_call);
		// Both sides are cast to int, so the assert compares plain integers.
		UnitTest.Assert.isEqual((int)RESTfulActionType.ClansBattleListBattles, (int)server_call.ActionType);
        
		data = MiniJsonExtensions.dictionary_from_json(LIST_BATTLES_JSON);
		server_call.reply(data);

		// The manager reported not set up before get_battles and must report set up once the list
		// reply is handled.
		UnitTest.Assert.isTrue(FriendlyBattleManager.Instance.IsSetup);

		// Both entries must be parsed, the one with the string arena_id and the one with the
		// numeric arena_id.
		UnitTest.Assert.isEqual(2, FriendlyBattleManager.Instance.FriendlyBattles.Count);

		// The field checks run from here rather than as a separate test because they need the
		// state test_load has just built.
		test_battle_list();
	}

	/// <summary>
	/// Carries no test attribute. It returns without asserting unless the list holds exactly two
	/// battles, a count that test_load has already asserted.
	/// </summary>
	public void test_battle_list()
	{
		if (FriendlyBattleManager.Instance.FriendlyBattles.Count != 2)
		{
			return;
		}

		// Index 0 is expected to be the first battle in the JSON, so this depends on the manager
		// keeping the reply's order.
		FriendlyBattleData battle_1 = FriendlyBattleManager.Instance.FriendlyBattles[0];
		UnitTest.Assert.isEqual("1512403450:U2SBAAf:SPhenqaU", battle_1.ID);
		UnitTest.Assert.isEqual("65669367e5bbd24d1ba31dc730552650", battle_1.Token);
		// The string "4" must come out as the integer 4.
		UnitTest.Assert.isEqual(4, battle_1.ArenaID);
		UnitTest.Assert.isEqual("Can you beat me *******?", battle_1.Message);
		// JSON state 0 must map to the status enum value 0.
		UnitTest.Assert.isEqual(0, (int)battle_1.BattleStatus);
		UnitTest.Assert.isEqual("SPhenqaU", battle_1.PlayerTag);
		UnitTest.Assert.isEqual("Unity", battle_1.PlayerDisplayName);
		// Created comes from the creator object's timestamp, parsed as a DateTime.
		UnitTest.Assert.isEqual(Convert.ToDateTime("2017-12-04 16:04:10"), battle_1.Created);
		// The string "false" must parse to false.
		UnitTest.Assert.isFalse(battle_1.IsCreator);

		FriendlyBattleData battle_2 = FriendlyBattleManager.Instance.FriendlyBattles[1];
		UnitTest.Assert.isEqual("1512404041:U2SBAAf:eaf3ML1Y", battle_2.ID);
		UnitTest.Assert.isEqual("1a2ba0f6b7271b38639810a3b3fb2b2e", battle_2.Token);
		// The numeric arena_id 1 must parse the same way as the string form.
		UnitTest.Assert.isEqual(1, battle_2.ArenaID);
		UnitTest.Assert.isEqual("Can you beat me *******?", battle_2.Message);
		UnitTest.Assert.isEqual(0, (int)battle_2.BattleStatus);
		UnitTest.Assert.isEqual("eaf3ML1Y", battle_2.PlayerTag);
		UnitTest.Assert.isEqual("Unity", battle_2.PlayerDisplayName);
		UnitTest.Assert.isEqual(Convert.ToDateTime("2017-12-04 16:14:01"), battle_2.Created);
		// The string "true" must parse to true.
		UnitTest.Assert.isTrue(battle_2.IsCreator);
	}
}
