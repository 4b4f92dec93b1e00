/*
 * Drives the game end to end through its clan features. Each test starts a GameRun, prepares the
 * player's saved server state, feeds one script of UI commands, then checks both the printed
 * output and the server state file the program leaves behind. returning_player must run before the
 * scripted run: it first starts the program once to skip tutorials, and only then rewrites the
 * state file that the next start loads. The command constants and create_clan build scripts by
 * joining strings, and the player, clan and role helpers look up records in that JSON by display
 * name or clan name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Finding and joining a clan; creating, editing or leaving one; managing members; clan chat; card requests and donations; friendly battles.</summary>
public class ClanTests
{
	/// <summary>
	/// A complete program start of its own, ending in quit, so it is run alone rather than joined
	/// in front of other commands.
	/// </summary>
	private const string SKIP_TUTORIALS = "wait 1\nclick TutorialManager.debug_toggle_all_tutorials true\nwait 5\nquit\n";
	/// <summary>
	/// Prefix for the other scripts: it waits for the home screen, then opens the fifth navigation
	/// tab (index 4), where the clan screens are.
	/// </summary>
	private const string CLANS = "wait 10\nclick WidgetNavigation#4.on_click\nwait 3\n";
	/// <summary>
	/// Clicks the first clan in the unfiltered list and joins it; this relies on Iron Wolves being
	/// listed first there, as the first test checks for Clan00.
	/// </summary>
	private const string JOIN_IRON_WOLVES = CLANS + "click WidgetScrollableClan.on_click\nwait 3\nclick PopupClanInfo.on_join_click\nwait 5\n";
	/// <summary>
	/// The clan tag that the first test expects in the player's ClanTag after joining Iron Wolves.
	/// </summary>
	private const string IRON_WOLVES = "2PQ8G0C";

	/// <summary>A returning player in the first ladder arena, with trophies and gold; their server state changed further as a case needs.</summary>
	private static void returning_player(GameRun game, Action<JObject> change = null)
	{
		// This first start creates the saved data and the server state file; without it the file
		// read below would not exist yet.
		game.run(SKIP_TUTORIALS);
		string path = Path.Combine(game.DataPath, "unity3d", "Tacticz", "ServerStandIn.json");
		JObject state = JObject.Parse(File.ReadAllText(path));
		// The first entry under Players is taken as this device's player.
		JObject player = (JObject)((JProperty)state["Players"].First).Value;
		// Fixed starting values that later checks build on, e.g. 2000 gold less a clan's cost
		// gives the 1000 expected after creating one clan, and 2000 plus one donation's reward
		// gives 2005.
		player["ArenaID"] = 1;
		player["Trophies"] = 150;
		player["Currencies"]["soft"] = 2000;
		// Runs after the defaults, so a case can override them or add fields; with no change
		// given, nothing more is set.
		change?.Invoke(player);
		// Written back before the next run, which loads it, so the edits count only for later
		// starts of the program.
		File.WriteAllText(path, state.ToString());
	}

	/// <summary>Commands that create a clan of that name (its type changed by the extra commands, before it is created).</summary>
	private static string create_clan(string name, string extra = "")
	{
		// The extra commands go between typing the name and clicking create, so a type change made
		// by them applies to the new clan; e.g. one WidgetClanSettingType next click steps the
		// type once from its default.
		return CLANS + "click WidgetTab#2.on_click\nwait 2\ninput WidgetClanCreate.m_input_clan_name " + name + "\n" + extra + "click WidgetClanCreate.on_create_click\nwait 5\n";
	}

	private static JObject player(JObject state, string name = "Player")
	{
		// First throws when no player has this display name, so a missing player fails the test
		// here rather than in an assertion.
		return (JObject)state["Players"].Values().First(x => (string)x["DisplayName"] == name);
	}

	private static JObject clan(JObject state, string name)
	{
		// Like player, it throws when no clan has this exact name, so a lookup also asserts that
		// the clan exists.
		return (JObject)state["Clans"].Values().First(x => (string)x["Name"] == name);
	}

	private static string role(JObject state, string clan_name, string member)
	{
		// Members maps each member's GCID to a role name, so this finds the member's GCID first
		// and then reads the role stored under it.
		return (string)clan(state, clan_name)["Members"][(string)player(state, member)["GCID"]];
	}

	[Fact]
	public void a_player_finds_clans_and_joins_an_open_one()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// Four screen dumps: the default list, a search for "crown", the list after clearing
			// and setting the advanced filters (trophies stepped up once, joinable clans toggled),
			// and the screen after joining the first result.
			string output = game.run(CLANS + "screen\ninput WidgetClanRecommendations.m_input_clan_search_phrase crown\nclick WidgetClanRecommendations.on_search_click\nwait 3\nscreen\n"
				+ "click WidgetClanRecommendations.on_clear_search_click\nwait 3\nclick WidgetClanRecommendations.on_show_advanced_search_click\n"
				+ "click WidgetClanSettingTrophy.on_required_trophies_next_click\nclick WidgetClanSettingJoinableClans.on_joinable_clans_click\nclick WidgetClanRecommendations.on_search_click\nwait 3\nscreen\n"
				+ "click WidgetScrollableClan.on_click\nwait 3\nclick PopupClanInfo.on_join_click\nwait 5\nscreen\nquit\n");
			Assert.DoesNotContain("[Exception]", output);
			// Text before the first dump lands in screens[0], so screens[1] to screens[4] are the
			// four dumps in order.
			string[] screens = output.Split("screen: ");
			Assert.Contains("Clan00/m_clan_name: Iron Wolves", screens[1]);
			Assert.Contains("Clan01/m_clan_name: Ember Court", screens[1]);
			Assert.DoesNotContain("Frost Crown", screens[1]);
			Assert.DoesNotContain("Silent Order", screens[1]);
			Assert.Contains("Clan00/m_clan_name: Frost Crown", screens[2]);
			Assert.Contains("Clan00/m_clan_name: Iron Wolves", screens[3]);
			Assert.DoesNotContain("Clan01", screens[3]);
			Assert.Contains("m_widget_tab_00/m_label: LABEL_CHAT", screens[4]);
			Assert.Contains("m_widget_scrollable_clan/m_clan_name: Iron Wolves", screens[4]);
			Assert.Equal(IRON_WOLVES, (string)player(game.server_state())["ClanTag"]);
		}
	}

	[Fact]
	public void joining_follows_the_clan_type_and_required_trophies_and_a_request_waits_out_its_cooldown()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// First it tries to join the clan that the "crown" search finds, then the second clan
			// of the cleared list, where a join request is sent and a second request is attempted
			// at once.
			string output = game.run(CLANS + "input WidgetClanRecommendations.m_input_clan_search_phrase crown\nclick WidgetClanRecommendations.on_search_click\nwait 3\n"
				+ "click WidgetScrollableClan.on_click\nwait 3\nclick PopupClanInfo.on_join_click\nwait 3\nclick PopupClanInfo.dismiss\nwait 1\n"
				+ "click WidgetClanRecommendations.on_clear_search_click\nwait 3\nclick WidgetScrollableClan#2.on_click\nwait 3\nclick PopupClanInfo.on_join_click\nwait 3\n"
				+ "click PopupClanInfo.on_join_request_click\nwait 1\nclick PopupClanRequest.on_send_click\nwait 1\nscreen\nclick PopupClanInfo.on_join_request_click\nwait 1\nscreen\nquit\n");
			Assert.DoesNotContain("[Exception]", output);
			Assert.Contains("FlyoffScreenTextUpLarge/m_label: PHRASE_REQUEST_SENT", output);
			Assert.Contains("FlyoffScreenTextUpLarge/m_label: DESCRIPTION_CLAN_REQUEST_COOLDOWN", output);
			JObject state = game.server_state();
			// Neither join attempt may leave the player in a clan.
			Assert.Null((string)player(state)["ClanTag"]);
			// Single proves that the second request, refused with the cooldown text, added no
			// second join request to the clan.
			Assert.Single(clan(state, "Ember Court")["Messages"], x => (string)x["main_type"] == "join request" && (string)x["p1_display_name"] == "Player");
		}
	}

	[Fact]
	public void a_player_creates_edits_messages_and_leaves_a_clan()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// The first name is refused and shown masked, then the same field is reused for the
			// second name; after that the script edits the settings, sends a leader message and
			// leaves.
			string output = game.run(create_clan("Darn Owls") + "screen\n" + "input WidgetClanCreate.m_input_clan_name Night Owls\nclick WidgetClanCreate.on_create_click\nwait 5\n"
				+ "click WidgetScrollableClan.on_click\nwait 3\nclick PopupClanInfo.on_settings_click\nwait 2\nclick WidgetClanSettingType.on_clan_type_next_click\n"
				+ "input PopupClanSettings.m_input_description Owls at night\nclick PopupClanSettings.on_save_click\nwait 3\n"
				+ "click PopupClanInfo.on_message_click\nwait 1\ninput PopupClanLeaderMessage.m_input_title War\ninput PopupClanLeaderMessage.m_input_message At nine\n"
				+ "click PopupClanLeaderMessage.on_ok_click\nwait 3\nclick PopupClanInfo.on_leave_click\nwait 1\nclick PopupConfirmation.on_decline_click\nwait 5\nscreen\nquit\n");
			Assert.DoesNotContain("[Exception]", output);
			Assert.Contains("m_input_clan_name/label: **** Owls", output);
			// The final dump shows the create tab again, as the player has no clan after leaving.
			Assert.Contains("m_widget_tab_01/m_label: LABEL_CREATE", output.Split("screen: ").Last());
			JObject state = game.server_state();
			JObject owls = clan(state, "Night Owls");
			// The clan was created with the default type, and one next click in the settings moved
			// it to Invite.
			Assert.Equal("Invite", (string)owls["Type"]);
			Assert.Equal("Owls at night", (string)owls["Description"]);
			Assert.Null((string)player(state)["ClanTag"]);
			// One clan was created, so 2000 minus its cost leaves 1000; the masked name did not
			// create a clan or charge for one.
			Assert.Equal(1000, (int)player(state)["Currencies"]["soft"]);
			// After the creator leaves, another member of the clan holds the Leader role.
			Assert.Equal("Leader", role(state, "Night Owls", "Pip"));
			// The leader message is delivered to a member's inbox; its first entry holds the
			// message text.
			Assert.Equal("At nine", (string)player(state, "Rook")["Inbox"][0]["message"]);
			Assert.DoesNotContain(state["Clans"].Values(), x => ((string)x["Name"]).Contains("Darn"));
		}
	}

	[Fact]
	public void the_leader_answers_join_requests_invites_promotes_and_kicks()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// In order, the script accepts a pending join request, invites through a player
			// profile, promotes the second listed member and kicks the third listed member; each
			// PopupConfirmation decline click carries the action through.
			game.run(create_clan("Night Owls", "click WidgetClanSettingType.on_clan_type_next_click\n")
				+ "click WidgetChatMessageJoinRequestPending.on_accept_click\nwait 3\nclick WidgetChatMessageJoinRequestPending.on_info_click\nwait 3\n"
				+ "click WidgetPlayerProfile.on_clan_invite_click\nwait 3\nclick PopupPlayerProfile.dismiss\nwait 1\nclick WidgetScrollableClan.on_click\nwait 3\n"
				+ "click WidgetScrollableClanMember#2.on_click\nwait 3\nclick WidgetPlayerProfile.on_clan_promote_click\nwait 1\nclick PopupConfirmation.on_decline_click\nwait 3\n"
				+ "click PopupPlayerProfile.dismiss\nwait 1\nclick PopupClanInfo.dismiss\nwait 1\nclick WidgetScrollableClan.on_click\nwait 3\n"
				+ "click WidgetScrollableClanMember#3.on_click\nwait 3\nclick WidgetPlayerProfile.on_clan_kick_click\nwait 1\n"
				+ "click PopupConfirmation.on_decline_click\nwait 3\nquit\n");
			JObject state = game.server_state();
			Assert.Equal("Elder", role(state, "Night Owls", "Pip"));
			Assert.Null((string)player(state, "Rook")["ClanTag"]);
			Assert.Equal("removal", (string)player(state, "Rook")["Inbox"].Last()["sub_type"]);
			// The clan chat in the order it was stored, reduced to each entry's sub_type.
			string[] chat = clan(state, "Night Owls")["Messages"].Select(x => (string)x["sub_type"]).ToArray();
			// Entries with sub_type "pending" are dropped, so only the order of completed events
			// is compared.
			Assert.Equal(new[] { "joined", "accepted", "joined", "joined", "promoted", "kicked out" }, chat.Where(x => x != "pending").ToArray());
		}
	}

	[Fact]
	public void a_member_may_neither_kick_nor_promote_nor_change_the_settings()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// Even though the player joined as a plain member, the script tries to open the
			// settings and then to kick and promote the fifth listed member.
			string output = game.run(JOIN_IRON_WOLVES + "click WidgetScrollableClan.on_click\nwait 3\nclick PopupClanInfo.on_settings_click\nwait 1\nscreen\n"
				+ "click WidgetScrollableClanMember#5.on_click\nwait 3\nclick WidgetPlayerProfile.on_clan_kick_click\nwait 1\nclick PopupConfirmation.on_decline_click\nwait 3\n"
				+ "click WidgetPlayerProfile.on_clan_promote_click\nwait 1\nclick PopupConfirmation.on_decline_click\nwait 3\nquit\n");
			Assert.DoesNotContain("[Exception]", output);
			// The settings popup did not open, so the clan info popup is still on top.
			Assert.Contains("popups: PopupClanInfo", output);
			// The server turns down both the kick and the promote, and the program logs the
			// refusal with this code.
			Assert.Contains("Response Error Code 13 from ClansMembershipKickPlayer", output);
			Assert.Contains("Response Error Code 13 from ClansMembershipPromotePlayer", output);
			// The member targeted by the refused promote keeps the Member role.
			Assert.Equal("Member", role(game.server_state(), "Iron Wolves", "Tilly"));
		}
	}

	[Fact]
	public void a_member_chats_and_a_profane_message_is_refused()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// The ten-second wait lets the first message reach the chat before the second one,
			// which contains a filtered word, is sent.
			string output = game.run(JOIN_IRON_WOLVES + "click WidgetClanChat.on_chat_input_clicked\nwait 1\ninput PopupClanChatMessage.m_input_message Hello wolves\n"
				+ "click PopupClanChatMessage.on_ok_click\nwait 10\nclick WidgetClanChat.on_chat_input_clicked\nwait 1\ninput PopupClanChatMessage.m_input_message darn it\n"
				+ "click PopupClanChatMessage.on_ok_click\nwait 3\nscreen\nquit\n");
			Assert.DoesNotContain("[Exception]", output);
			Assert.Contains("WidgetChatMessageNormal/m_label_message: Welcome to the Iron Wolves!", output);
			Assert.Contains("WidgetChatMessageNormalSelf/m_label_message: Hello wolves", output);
			// The refused message leaves its popup open.
			Assert.Contains("popups: PopupClanChatMessage", output);
			string[] messages = clan(game.server_state(), "Iron Wolves")["Messages"].Select(x => (string)x["message"]).ToArray();
			Assert.Contains("Hello wolves", messages);
			// The refused message ends in " it", so no stored message may end that way.
			Assert.DoesNotContain(messages, x => x.EndsWith(" it"));
		}
	}

	[Fact]
	public void a_member_donates_within_the_daily_limit_and_receives_the_clan_mates_cards_once_a_cooldown()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game, x =>
			{
				// Sets the donation day to today's UTC date, so the count below is taken as
				// today's rather than reset.
				x["DonationDay"] = DateTime.UtcNow.ToString("yyyy-MM-dd");
				// At 59, the first donation brings the count to 60 and the second is refused with
				// ERROR_DONATION_LIMIT_DAILY.
				x["CardsDonatedToday"] = 59;
			});
			// Donates twice, requests cards, collects the donations after a 12-second wait, then
			// requests again to hit the request cooldown.
			string output = game.run(JOIN_IRON_WOLVES + "click WidgetCardRequest.on_click_donate\nwait 3\nclick WidgetCardRequest.on_click_donate\nwait 0.5\nscreen\n"
				+ "click WidgetCardRequestQueue.on_click_request_cards\nwait 3\nclick WidgetCardSlotInventory.on_use_button_click\nwait 12\nclick ToastClanCardReceived.on_click\nwait 3\nscreen\n"
				+ "click PopupClanCardReceived.dismiss\nwait 1\nclick WidgetCardRequestQueue.on_click_request_cards\nwait 3\nclick WidgetCardSlotInventory.on_use_button_click\nwait 0.5\nscreen\nquit\n");
			Assert.DoesNotContain("[Exception]", output);
			Assert.Contains("ERROR_DONATION_LIMIT_DAILY", output);
			// The collected total, +6, matches the six U1001 cards checked below.
			Assert.Contains("m_widget_clan_card_received/m_label_total_received: +6", output);
			Assert.Contains("DESCRIPTION_CARD_REQUEST_COOLDOWN", output);
			JObject state = game.server_state();
			JObject me = player(state);
			Assert.Equal(60, (int)me["CardsDonatedToday"]);
			Assert.Equal(2005, (int)me["Currencies"]["soft"]);
			Assert.Equal(6, (int)me["Cards"]["U1001"]["Amount"]);
			JToken[] requests = clan(state, "Iron Wolves")["CardRequests"].ToArray();
			// The one accepted donation went to a clan mate's request, recorded under this
			// player's tag.
			Assert.Equal(1, (int)requests.First(x => (string)x["display_name"] == "Tilly")["donations"][(string)me["PlayerTag"]]);
			// The second request during the cooldown added no second request for this player.
			Assert.Single(requests, x => (string)x["player_tag"] == (string)me["PlayerTag"]);
		}
	}

	[Fact]
	public void a_friendly_battle_that_a_member_offers_is_taken_up_by_a_clan_mate()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// After the battle is offered, the eight-second wait is expected to end on the battle
			// screen, because a clan mate takes it up.
			string output = game.run(JOIN_IRON_WOLVES + "click WidgetClanFriendlyBattles.on_friendly_battle_clicked\nwait 2\nclick PopupClanFriendlyBattleCreate.on_battle_click\nwait 8\nscreen\nquit\n");
			Assert.Contains("screen: ScreenBattle\n", output);
			JObject state = game.server_state();
			// The player's own offer is found by its creator's display name.
			JToken battle = clan(state, "Iron Wolves")["FriendlyBattles"].Values().First(x => (string)x["creator"]["display_name"] == "Player");
			Assert.Equal(3, (int)battle["state"]);
			// The opponent is found by display name and must be one of the mates in the state.
			Assert.True((bool)player(state, (string)battle["opponent"]["display_name"])["IsMate"]);
			// The player's match token is the token of this battle.
			Assert.Equal((string)battle["token"], (string)player(state)["MatchToken"]);
		}
	}

	[Fact]
	public void a_member_takes_up_a_clan_mates_waiting_battle_and_posts_its_result_to_the_clan_chat()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// Takes up a waiting battle, surrenders, returns home, confirms posting the result,
			// then opens the result's info from the chat.
			string output = game.run(JOIN_IRON_WOLVES + "click WidgetFriendlyBattleWaiting.on_battle_clicked\nwait 8\nscreen\nclick ScreenBattle.on_surrender_click\nwait 1\n"
				+ "click PopupSurrender.on_confirm_click\nwait 10\nscreen\nclick ScreenBattleOutro.on_home_click\nwait 8\nscreen\nclick PopupClanPostBattleResults.on_confirm_click\nwait 5\nscreen\n"
				+ "click WidgetChatFriendlyBattle.on_info_click\nwait 2\nscreen\nquit\n");
			Assert.Contains("screen: ScreenBattle\n", output);
			// A friendly battle gives and takes no trophies.
			Assert.Contains("m_trophy_change[0]/m_label_amount: +0\n", output);
			Assert.Contains("PopupClanPostBattleResults/m_label_p2_name: Brakka", output);
			string[] screens = output.Split("screen: ");
			// The last element is the info dump, so the one before it is the screen after
			// confirming the post, where the results popup is gone.
			Assert.DoesNotContain("PopupClanPostBattleResults", screens[screens.Length - 2]);
			// The posted result shows in the chat as a battle entry between the two players.
			Assert.Contains("WidgetChatFriendlyBattle/m_label_p1_clan_name: Iron Wolves\n", output);
			Assert.Contains("WidgetChatFriendlyBattle/m_label_p1_display_name: Player\n", output);
			// Its info shows both players with their decks.
			Assert.Contains("popups: PopupClanFriendlyBattleInfo", screens.Last());
			Assert.Contains("PopupClanFriendlyBattleInfo/m_label_player_name: Player\n", screens.Last());
			Assert.Contains("PopupClanFriendlyBattleInfo/m_label_player_name: Brakka\n", screens.Last());
			// Each of the two players' decks shows an average mana cost.
			Assert.Equal(2, Regex.Matches(screens.Last(), @"m_widget_deck/m_label_average_mana_cost: \d").Count);
			JObject iron_wolves = clan(game.server_state(), "Iron Wolves");
			Assert.Contains(iron_wolves["Messages"], x => (string)x["main_type"] == "battle replay" && (string)x["sub_type"] == "clan friendly");
			// Once the battle is played, it no longer waits in the clan's battle list.
			Assert.Empty(iron_wolves["FriendlyBattles"].Values());
		}
	}

	[Fact]
	public void a_battle_that_no_one_takes_up_waits_until_its_creator_cancels_it()
	{
		using (GameRun game = new GameRun())
		{
			returning_player(game);
			// A newly created clan, whose type is stepped once before creation, so the offered
			// battle is left waiting.
			string output = game.run(create_clan("Night Owls", "click WidgetClanSettingType.on_clan_type_next_click\n")
				+ "click WidgetClanFriendlyBattles.on_friendly_battle_clicked\nwait 2\nclick PopupClanFriendlyBattleCreate.on_battle_click\nwait 8\nscreen\n"
				+ "click WidgetFriendlyBattleWaitingSelf.on_cancel_clicked\nwait 5\nscreen\nquit\n");
			Assert.DoesNotContain("[Exception]", output);
			string[] screens = output.Split("screen: ");
			// In the first dump the player is still on the clan screen, waiting on their own
			// offer.
			Assert.Contains("ScreenClans", screens[1]);
			Assert.Contains("WidgetFriendlyBattleWaitingSelf/m_label_player_display_name: Player", screens[1]);
			Assert.DoesNotContain("WidgetFriendlyBattleWaitingSelf", screens[2]);
			Assert.Empty(clan(game.server_state(), "Night Owls")["FriendlyBattles"]);
		}
	}
}
