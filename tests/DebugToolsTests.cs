/*
 * Runs the game program twice: a bare start whose log must report that the in-game unit tests all
 * pass, and a scripted walk through the debug menu. In the second test, a tutorial-skipping run
 * comes first, so the starting gold can be read from the server state file before the debug items
 * change it; afterwards, the file and the printed screens are checked against the expected
 * changes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The in-game unit tests at start; the debug menu.</summary>
public class DebugToolsTests
{
	private const string SKIP_TUTORIALS = "wait 1\nclick TutorialManager.debug_toggle_all_tutorials true\nwait 5\nquit\n";

	[Fact]
	public void every_in_game_unit_test_passes_at_start()
	{
		using (GameRun game = new GameRun())
		{
			string output = game.run("wait 1\nquit\n");
			// Group 1 is the passed count and group 2 the failed count of the log's summary line.
			Match total = Regex.Match(output, @"\[UnitTest\] (\d+) passed, (\d+) failed");
			Assert.True(total.Success, "no unit test total in the log");
			Assert.DoesNotContain("[UnitTest] FAIL", output);
			Assert.Equal("0", total.Groups[2].Value);
			// A passed count below 114 fails the test even with no failures.
			Assert.True(int.Parse(total.Groups[1].Value) >= 114);
		}
	}

	[Fact]
	public void the_debug_menu_lists_its_menus_and_its_items_change_the_player_settings_and_the_server_state()
	{
		using (GameRun game = new GameRun())
		{
			game.run(SKIP_TUTORIALS);
			// Read after the tutorial run and before the debug run, so the +100 below is measured
			// against it; this takes the first player entry.
			int gold = (int)((JObject)game.server_state()["Players"]).Properties().First().Value["Currencies"]["soft"];
			// Each "...Go Back" rises one menu level; e.g. UI, then Swipe Navigation, then +10 is
			// two levels down, so two backs return to the top list.
			string back = "click GCPopupList.select_item ...Go Back\nwait 1\n";
			// It joins the first listed clan with the same steps as the clan tests, then opens the
			// debug menu and descends into UI, Player Settings, Resources and Clans in turn.
			string output = game.run("wait 10\nclick WidgetNavigation#4.on_click\nwait 3\nclick WidgetScrollableClan.on_click\nwait 3\nclick PopupClanInfo.on_join_click\nwait 5\n"
				+ "click DebugMenu.on_debug_click\nwait 1\nscreen\n"
				+ "click DebugMenu.on_down_click\nwait 1\nclick GCPopupList.select_item UI...\nwait 1\nclick GCPopupList.select_item Swipe Navigation...\nwait 1\nclick GCPopupList.select_item +10\nwait 1\nscreen\n" + back + back
				+ "click GCPopupList.select_item Player Settings...\nwait 1\nclick GCPopupList.select_item SoundManager\nwait 1\n"
				+ "click GCPopupList.select_item SoundManager::MuteMusic\nwait 1\nclick GCPopupList.select_item Value: False\nwait 2\nscreen\n" + back + back + back
				+ "click GCPopupList.select_item Resources...\nwait 1\nclick GCPopupList.select_item Gold...\nwait 1\nclick GCPopupList.select_item Add...\nwait 1\n"
				+ "click GCPopupList.select_item +100\nwait 3\n" + back + back + "click GCPopupList.select_item Trophies...\nwait 1\nclick GCPopupList.select_item Add...\nwait 1\n"
				+ "click GCPopupList.select_item +10\nwait 3\n" + back + back + back
				+ "click GCPopupList.select_item Clans...\nwait 1\nclick GCPopupList.select_item Donations...\nwait 1\nclick GCPopupList.select_item Ready in 1h 5s\nwait 3\nscreen\nquit\n");
			Assert.Contains("Drop-down List/Cards...: Cards...", output);
			Assert.Contains("Drop-down List/Resources...: Resources...", output);
			// Selecting "Value: False" toggles the setting, so the list then shows "Value: True".
			Assert.Contains("Drop-down List/Value: True: Value: True", output);
			// Here the player is the entry that is not a mate, rather than the first entry.
			JObject player = (JObject)((JObject)game.server_state()["Players"]).Properties().Select(x => x.Value).First(x => !(bool)x["IsMate"]);
			Assert.True((bool)player["Settings"]["SoundManager::MuteMusic"]);
			// The debug menu's server items: +100 gold and +10 trophies (which the HUD counts up to), and the clan's card request ready in 1h 5s
			// (after the server's time of the last call).
			Assert.Equal(gold + 100, (int)player["Currencies"]["soft"]);
			Assert.Contains("WidgetGold/m_label: " + (gold + 100), output);
			Assert.Equal(10, (int)player["Trophies"]);
			Assert.Contains("WidgetTrophies/m_label: 10\n", output);
			// 1h 5s is 3605 seconds; the range of 3600 to 3606 allows a second of slack around it.
			Assert.InRange(((DateTime)player["CardRequestAgain"] - (DateTime)player["LastActivity"]).TotalSeconds, 3600, 3606);
			Assert.Contains("Drop-down List/Card Request Cooldown: 1h 0m", output);
			Assert.Contains("Drop-down List/Drag Threshold: 50", output);
		}
	}
}
