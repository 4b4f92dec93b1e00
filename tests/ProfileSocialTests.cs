/*
 * Drives a returning player's game through scripts and checks both the printed output and the
 * server state the game leaves behind. returning_player first runs a script that switches the
 * tutorials off. When it is given an edit, it then reads the server state, lets the edit change it
 * and writes it back to the JSON file under DataPath, so that the test's later runs start from
 * that state. player picks the account entry out of such a state, and inbox_message builds the
 * inbox entries a test plants there. Each test then runs wait, click, input, pause and screen
 * lines ending in quit, and matches label lines in the output.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Arenas; level-up; background updates; profile, inbox, achievements, leaderboards, settings, language, name and feedback; accounts.</summary>
public class ProfileSocialTests
{
	/// <summary>
	/// Commands are newline-separated. This script calls the debug tutorial toggle with true, waits
	/// and quits, so the same GameRun's later launches start at home rather than in the first
	/// tutorial battle.
	/// </summary>
	private const string SKIP_TUTORIALS = "wait 1\nclick TutorialManager.debug_toggle_all_tutorials true\nwait 5\nquit\n";
	/// <summary>
	/// Opens the settings popup from the bottom HUD and ends without quit, so a test appends its
	/// own steps and its own ending.
	/// </summary>
	private const string SETTINGS = "wait 5\nclick HUDBottom.on_settings_click\nwait 1\n";

	/// <summary>A returning player, with the server's state as the edit leaves it (what outside grants, other players or past battles did).</summary>
	private static GameRun returning_player(Action<JObject> edit = null)
	{
		GameRun game = new GameRun();
		// The edit must come after this first run, because only then does the server state hold
		// this player's account.
		game.run(SKIP_TUTORIALS);
		if (edit != null)
		{
			JObject state = game.server_state();
			edit(state);
			// The whole state is written back over the file, so whatever the edit adds or removes
			// is what the next run sees.
			File.WriteAllText(Path.Combine(game.DataPath, "unity3d", "Tacticz", "ServerStandIn.json"), state.ToString());
		}
		return game;
	}

	private static JObject player(JObject state)
	{
		// Takes the value of the first property under Players. The leaderboard test adds its rival
		// with Add, which appends, so this still returns the original player there.
		return (JObject)((JProperty)state["Players"].First).Value;
	}

	private static JObject inbox_message(int id, string main_type, string sub_type, string subject, string token = null)
	{
		// Every message has the same sender and clan. invite_status is P only when a token is
		// given, so a plain message carries null for both; the invite test later expects A once
		// the invite is accepted.
		return JObject.FromObject(new
		{
			id, player_tag = "LEADER01", display_name = "Leader", clan_name = "Knights", clan_tag = "KNIGHTS", clan_icon = "IconClanSymbol1", main_type, sub_type,
			subject, message = subject + "!", invite_token = token, invite_status = token != null ? "P" : null, time_stamp = "2026-01-01 10:00:00"
		});
	}

	[Fact]
	public void the_arenas_screen_shows_each_arena_and_an_arena_info_its_chests()
	{
		using (GameRun game = returning_player())
		{
			// #2 selects one of several WidgetArena instances; its info popup is the one labelled
			// Arena 1, with a chest showing x12 cards.
			string output = game.run("wait 5\nclick ScreenHome.on_arena_click\nwait 2\nclick WidgetArena#2.on_info_button_clicked\nwait 2\nscreen\nquit\n");
			Assert.Contains("screen: ScreenArenas", output);
			Assert.Contains("WidgetArena/m_label_arena_name: Goblin Stadium", output);
			Assert.Contains("popups: PopupArenaInfo", output);
			Assert.Contains("PopupArenaInfo/m_label_arena_id: Arena 1", output);
			Assert.Contains("ChestInfo1/m_label_total_cards: x12", output);
		}
	}

	[Fact]
	public void a_level_reached_is_shown_then_completed_taking_its_xp()
	{
		// With XP and TotalXP at 25 and PendingLevel 2, the game opens the level-up screen on
		// start; closing it completes the level on the server.
		using (GameRun game = returning_player(s => { player(s)["XP"] = 25; player(s)["TotalXP"] = 25; player(s)["PendingLevel"] = 2; }))
		{
			string output = game.run("wait 8\nscreen\nclick ScreenPlayerUpgrading.on_close_button_click\nwait 3\nscreen\nquit\n");
			Assert.Contains("screen: ScreenPlayerUpgrading", output);
			Assert.Contains("ScreenPlayerUpgrading/m_label_player_level: 2", output);
			Assert.Contains("ScreenPlayerUpgrading/m_label_tower_health: 20", output);
			Assert.Contains("HUDTop/m_label_player_level: 2", output);
			JObject state = player(game.server_state());
			Assert.Equal(2, (int)state["Level"]);
			// 25 XP less the 20 that the level took leaves 5, and PendingLevel drops back to 0.
			Assert.Equal(5, (int)state["XP"]);
			Assert.Equal(0, (int)state["PendingLevel"]);
		}
	}

	[Fact]
	public void background_updates_bring_pending_gems_and_a_pending_quest_chest_and_pausing_schedules_local_notifications()
	{
		using (GameRun game = returning_player(s =>
		{
			// Pending grants are maps keyed by a grant id; both maps must be empty after the run,
			// so each grant was collected.
			player(s)["PendingCurrencies"] = JObject.Parse("{ \"grant1\": { \"type\": \"gems\", \"amount\": 50 } }");
			player(s)["PendingChests"] = JObject.Parse("{ \"grant2\": { \"type\": \"quest\", \"battle_token\": \"battle1\" } }");
		}))
		{
			// pause 1 sends the game to the background for a second. Leaving schedules
			// Notification00 and coming back cancels it; the next click then opens the quest chest
			// that the grant completed.
			string output = game.run("wait 12\nscreen\npause 1\nwait 1\nclick WidgetChestSlotQuest.on_click\nwait 3\nquit\n");
			// The starting 100 gems plus the 50 granted.
			Assert.Contains("WidgetGems/m_label: 150", output);
			// The scheduled notification is made by the game itself: no fetch of notifications
			// from the server shows in the log.
			Assert.DoesNotContain("from NotificationsGetNotifications", output);
			Assert.Contains("NotificationsManager: Notification00 at", output);
			Assert.Contains("NotificationsManager: Notification00 cancelled", output);
			JObject state = player(game.server_state());
			Assert.Empty((JObject)state["PendingCurrencies"]);
			Assert.Empty((JObject)state["PendingChests"]);
			// The quest chest, its objectives done by the grant, was opened.
			Assert.Equal(JTokenType.Null, state["QuestChest"].Type);
		}
	}

	[Fact]
	public void settings_survive_a_restart_and_notifications_off_schedule_nothing()
	{
		using (GameRun game = returning_player())
		{
			// This run turns all four settings off and quits. The next run is a fresh launch, so
			// Off labels there mean the choices were saved, and with notifications off its pause
			// schedules nothing.
			game.run(SETTINGS + "click PopupSettings.on_music_click\nclick PopupSettings.on_sfx_click\nclick PopupSettings.on_vibration_click\nclick PopupSettings.on_notifications_click\nwait 1\nquit\n");
			string output = game.run(SETTINGS + "screen\npause 1\nquit\n");
			Assert.Contains("PopupSettings/m_label_music: Off", output);
			Assert.Contains("PopupSettings/m_label_sfx: Off", output);
			Assert.Contains("PopupSettings/m_label_vibration: Off", output);
			Assert.Contains("PopupSettings/m_label_notifications: Off", output);
			Assert.DoesNotContain("NotificationsManager: Notification", output);
		}
	}

	[Fact]
	public void the_player_profile_shows_the_players_stats()
	{
		// Only BattlesWon is edited, so the wins label reads 4; the other stats come from the
		// starting account.
		using (GameRun game = returning_player(s => player(s)["BattlesWon"] = 4))
		{
			string output = game.run("wait 5\nclick ScreenHome.on_player_profile_click\nwait 2\nscreen\nquit\n");
			Assert.Contains("popups: PopupPlayerProfile", output);
			Assert.Contains("WidgetPlayerProfile/m_label_player_name: Player", output);
			Assert.Contains("WidgetPlayerProfile/m_label_wins: 4", output);
			Assert.Contains("WidgetPlayerProfile/m_label_arena: Arena 0", output);
			Assert.Contains("WidgetCardUnit/m_label_name: DISPLAY_NAME_CARD_U1004", output);
			Assert.Contains("m_widget_deck/m_label_average_mana_cost: 2.2", output);
		}
	}

	[Fact]
	public void unread_messages_open_the_inbox_where_a_clan_invite_is_accepted_and_a_message_deleted()
	{
		using (GameRun game = returning_player(s =>
		{
			// Message 1 is a plain developer message and message 2 a clan invite with a token. The
			// invite's clan must exist in Clans for accepting it to make the player a member.
			player(s)["Inbox"] = new JArray(inbox_message(1, "developer", "message", "Welcome"), inbox_message(2, "clan", "invite", "Clan Invite", "token1"));
			s["Clans"] = JObject.Parse("{ \"KNIGHTS\": { \"Tag\": \"KNIGHTS\", \"Name\": \"Knights\", \"Icon\": \"IconClanSymbol1\", \"Members\": { \"gcleader\": \"Leader\" } } }");
		}))
		{
			// Unread messages make the profile click open the inbox. Accepting the invite and then
			// deleting the plain message leaves only the invite, which Single checks.
			string output = game.run("wait 5\nclick ScreenHome.on_player_profile_click\nwait 3\nscreen\nclick WidgetInboxMessageInvite.on_accept_click\nwait 2\nclick WidgetInboxMessageBase.on_delete_clicked\nwait 2\nquit\n");
			Assert.Contains("WidgetInboxMessageInvite/m_label_message[0]: You have been invited to a clan.", output);
			Assert.Contains("WidgetInboxMessageBase/m_label_title[0]: Welcome", output);
			JObject after = game.server_state();
			Assert.Equal("KNIGHTS", (string)player(after)["ClanTag"]);
			// Members is keyed by GCID, so the joining player's entry sits beside the leader's
			// with the role Member.
			Assert.Equal("Member", (string)after["Clans"]["KNIGHTS"]["Members"][(string)player(after)["GCID"]]);
			Assert.Equal("A", (string)((JArray)player(after)["Inbox"]).Single()["invite_status"]);

			// Read once fetched: the next start opens the profile.
			Assert.DoesNotContain("WidgetInbox", game.run("wait 5\nclick ScreenHome.on_player_profile_click\nwait 3\nscreen\nquit\n"));
		}
	}

	[Fact]
	public void a_completed_achievement_tier_is_claimed_once_and_its_xp_levels_the_player_up()
	{
		// Ten battles won and one more card type complete the first tier of the battle and card
		// achievements, but not the trophy one.
		using (GameRun game = returning_player(s => { player(s)["BattlesWon"] = 10; player(s)["Cards"]["U1006"] = JObject.Parse("{ \"Level\": 1, \"Amount\": 1 }"); }))
		{
			// #1, #2 and #4 line up with Row00, Row01 and Row03 checked below. Only two tiers are
			// claimable, and going back afterwards shows the level-up screen that the claimed XP
			// earned.
			string output = game.run("wait 5\nclick ScreenHome.on_achievements_click\nwait 3\nclick WidgetScrollableAchievement#1.on_click\nclick WidgetScrollableAchievement#2.on_click\n"
				+ "click WidgetScrollableAchievement#4.on_click\nwait 3\nscreen\nclick ScreenManager.navigate_backwards\nwait 5\nscreen\nquit\n");
			Assert.Contains("Row00/m_label_goal: Win 50 battles", output);
			Assert.Contains("Row01/m_label_goal: Reach 400 trophies", output);
			Assert.Contains("Row03/m_label_goal: Find 10 cards", output);
			Assert.Contains("screen: ScreenPlayerUpgrading", output);
			JObject state = player(game.server_state());
			Assert.Equal(new[] { "battles_won_1", "cards_found_1" }, state["AchievementsClaimed"].ToObject<string[]>());
			// Gems go from the starting 100 to 110 across the two claims, each of which is listed
			// once.
			Assert.Equal(110, (int)state["Currencies"]["gems"]);
			Assert.Equal(2, (int)state["PendingLevel"]);
		}
	}

	[Fact]
	public void the_leaderboards_rank_players_by_trophies()
	{
		using (GameRun game = returning_player(s =>
		{
			// The rival is a deep copy of the player with its own GCID, name and 500 trophies. It
			// is added under its GCID as a second entry in Players.
			JObject rival = (JObject)player(s).DeepClone();
			rival["GCID"] = "gcrival";
			rival["DisplayName"] = "Rival";
			rival["Trophies"] = 500;
			((JObject)s["Players"]).Add("gcrival", rival);
		}))
		{
			string output = game.run("wait 5\nclick ScreenHome.on_leaderboards_click\nwait 2\nscreen\nquit\n");
			Assert.Contains("screen: ScreenLeaderboards", output);
			Assert.Contains("Row00/m_label_player_name: Rival", output);
			Assert.Contains("Row01/m_label_player_name: Player", output);
			// Ranks start at 1, so the player in the second row is rank 2, behind the rival's 500
			// trophies.
			Assert.Contains("Row01/m_label_rank: 2", output);
		}
	}

	[Fact]
	public void a_language_chosen_relocalizes_the_game_and_stays_after_a_restart()
	{
		using (GameRun game = returning_player())
		{
			// #5 picks an entry in the language list, which the French labels show to be French.
			// Dismissing settings before opening the arenas shows that already-built screens take
			// the new language.
			string output = game.run(SETTINGS + "click PopupSettings.on_language_click\nwait 1\nclick WidgetScrollableSettingLanguage#5.OnClick\nwait 1\nclick PopupSettings.dismiss\nwait 1\n"
				+ "click ScreenHome.on_arena_click\nwait 2\nscreen\nquit\n");
			Assert.Contains("WidgetArena/m_label_arena_name: Stade gobelin", output);
			// A fresh launch still shows French labels, so the choice was saved.
			Assert.Contains("PopupSettings/m_label_music: Activé", game.run(SETTINGS + "screen\nquit\n"));
		}
	}

	[Fact]
	public void a_profane_display_name_is_refused_a_clean_one_kept_and_a_second_change_refused()
	{
		using (GameRun game = returning_player())
		{
			// The profane name is refused and the popup stays open, so the second input goes in
			// without reopening it. That name is accepted; a later attempt to change it is
			// refused, so the server keeps the second name.
			string output = game.run(SETTINGS + "click PopupSettings.on_change_name_click\nwait 1\ninput PopupDisplayName.m_input_display_name Damn it\nclick PopupDisplayName.on_ok_click\nwait 2\nscreen\n"
				+ "input PopupDisplayName.m_input_display_name Sir Lancelot\nclick PopupDisplayName.on_ok_click\nwait 2\nscreen\n"
				+ "click PopupSettings.on_change_name_click\nwait 1\ninput PopupDisplayName.m_input_display_name Sir Galahad\nclick PopupDisplayName.on_ok_click\nwait 2\nquit\n");
			// The clean word is kept and the profane one is replaced by asterisks.
			Assert.Contains("m_input_display_name/label: **** it", output);
			Assert.Contains("ScreenHome/m_label_player_name: Sir Lancelot", output);
			Assert.Equal("Sir Lancelot", (string)player(game.server_state())["DisplayName"]);
		}
	}

	[Fact]
	public void feedback_that_the_mail_server_refuses_tells_the_player_it_was_not_sent()
	{
		using (GameRun game = returning_player())
		{
			// The first send uses a well-formed address that the mail server refuses. The error is
			// hidden before the second send, which uses a malformed address.
			string output = game.run(SETTINGS + "click PopupSettings.on_feedback_click\nwait 1\ninput PopupSendFeedback.m_input_email me@mail.example.com\nclick PopupSendFeedback.on_email_change\n"
				+ "input PopupSendFeedback.m_input_subject Hello\ninput PopupSendFeedback.m_input_body Great game\nclick PopupSendFeedback.on_send_click\nwait 10\nscreen\n"
				+ "click PopupSendFeedback.on_hide_error_click\ninput PopupSendFeedback.m_input_email me@@mail.example.com\nclick PopupSendFeedback.on_send_click\nwait 10\nscreen\nquit\n");
			// This matches anywhere in the output, which covers the first send; the next check
			// looks only after the last screen dump.
			Assert.Contains("PopupSendFeedback/m_label_sending: Your feedback could not be sent.", output);
			// A mistyped address: the mail is not even made, and the player is told so rather than left waiting.
			Assert.Contains("PopupSendFeedback/m_label_sending: Your feedback could not be sent.", output.Substring(output.LastIndexOf("screen: ")));
		}
	}

	[Fact]
	public void an_unlinked_player_is_asked_to_protect_their_game_until_linked()
	{
		// Three battles won with no linked account bring up the protect popup on start; linking
		// from it shows Linked! and records the service.
		using (GameRun game = returning_player(s => player(s)["BattlesWon"] = 3))
		{
			string output = game.run("wait 5\nscreen\nclick PopupSocialGameDataProtect.on_link_facebook_click\nwait 3\nscreen\nquit\n");
			Assert.Contains("popups: PopupSocialGameDataProtect", output);
			Assert.Contains("PopupGenericMessage/m_label_title: Linked!", output);
			// First.First is the first account's value, and its Services text must name the linked
			// service.
			Assert.Contains("facebook", game.server_state()["Accounts"].First.First["Services"].ToString());
			// A later launch of the now-linked account shows no popup.
			Assert.Contains("popups: (none)", game.run("wait 5\nscreen\nquit\n"));
		}
	}

	[Fact]
	public void a_reinstalled_game_loads_the_account_linked_to_facebook()
	{
		using (GameRun game = returning_player())
		{
			// Links the current account; deleting both local save files afterwards leaves the next
			// launch without the account id.
			game.run(SETTINGS + "click WidgetSocialButton.on_click\nwait 2\nclick PopupSocialLink.on_link_click\nwait 2\nquit\n");
			string linked = (string)player(game.server_state())["GCID"];
			File.Delete(Path.Combine(game.DataPath, "unity3d", "Tacticz", "PlayerPrefs.json"));
			File.Delete(Path.Combine(game.DataPath, "unity3d", "Tacticz", "TacticzSave.json"));

			// The tutorial steps are written out instead of using SKIP_TUTORIALS because this run
			// must go on without quitting: it opens settings, chooses to load the linked game and
			// confirms.
			string output = game.run("wait 1\nclick TutorialManager.debug_toggle_all_tutorials true\nwait 8\nclick HUDBottom.on_settings_click\nwait 1\nclick WidgetSocialButton.on_click\nwait 2\n"
				+ "click PopupSocialGameLoad.on_load_click\nwait 1\nclick PopupSocialLoadConfirmation.on_confirm_click\nwait 10\nscreen\nquit\n");
			Assert.Contains("screen: ScreenHome", output);
			// The fresh start makes a second account, so two exist. The saved account id is still
			// the linked one, so the loaded game replaced the new account locally.
			Assert.Equal(2, ((JObject)game.server_state()["Accounts"]).Count);
			Assert.Contains("\"AccountsManager::gc_id\":\"" + linked + "\"", File.ReadAllText(Path.Combine(game.DataPath, "unity3d", "Tacticz", "PlayerPrefs.json")));
		}
	}
}
