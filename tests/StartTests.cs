/*
 * Launches fresh GameRun instances and checks the start-up path: the first launch, a returning
 * start at home, bottom-HUD navigation, a run whose server calls go unanswered, the order in which
 * data managers load, session counting across background pauses and renewal of an expired session
 * token. Each run call is one launch driven by a script ending in quit. State carried between runs
 * lives in the server state and in the save files under DataPath, which saved_session reads.
 */
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Starting the game; staying connected; home and navigation.</summary>
public class StartTests
{
	/// <summary>
	/// Calls the debug tutorial toggle with true, so later launches of the same GameRun start at
	/// home.
	/// </summary>
	private const string SKIP_TUTORIALS = "wait 1\nclick TutorialManager.debug_toggle_all_tutorials true\nwait 5\nquit\n";

	[Fact]
	public void a_new_player_is_taken_to_the_first_tutorial_battle()
	{
		using (GameRun game = new GameRun())
		{
			string output = game.run("wait 20\nscreen\nquit\n");
			Assert.Contains("screen: ScreenBattle", output);
			// Exactly one account exists after the first launch.
			Assert.Single((JObject)game.server_state()["Accounts"]);
		}
	}

	[Fact]
	public void a_returning_player_logs_the_same_account_in_and_starts_at_home()
	{
		using (GameRun game = new GameRun())
		{
			game.run(SKIP_TUTORIALS);
			string output = game.run("wait 10\nscreen\nquit\n");
			Assert.Contains("screen: ScreenHome", output);
			Assert.Contains("ScreenHome/m_label_player_name: Player", output);
			Assert.Contains("WidgetGold/m_label: 100", output);
			Assert.Contains("WidgetGems/m_label: 100", output);
			// Single shows that the second launch logged back into the first account instead of
			// making another.
			Assert.Single((JObject)game.server_state()["Accounts"]);
		}
	}

	[Fact]
	public void the_bottom_hud_navigates_between_the_main_screens_and_back_goes_home()
	{
		using (GameRun game = new GameRun())
		{
			game.run(SKIP_TUTORIALS);
			string output = game.run("wait 10\nclick WidgetNavigation#1.on_click\nwait 2\nscreen\nclick WidgetNavigation#2.on_click\nwait 2\nscreen\n"
				+ "click WidgetNavigation#4.on_click\nwait 2\nscreen\nclick WidgetNavigation#5.on_click\nwait 2\nscreen\nclick HUDBottom.on_settings_click\nwait 2\nscreen\n"
				+ "click UIManager.navigate_backwards\nwait 2\nclick UIManager.navigate_backwards\nwait 2\nscreen\nquit\n");
			// Splitting on the screen prefix leaves the text before the first dump in element 0,
			// so screens[1] to [6] follow the six screen commands in order. Settings opens over
			// leaderboards; the first back closes it and the second returns home.
			string[] screens = output.Split("screen: ");
			Assert.StartsWith("ScreenShop\n", screens[1]);
			Assert.StartsWith("ScreenCardCollection\n", screens[2]);
			Assert.StartsWith("ScreenClans\n", screens[3]);
			Assert.StartsWith("ScreenLeaderboards\n", screens[4]);
			Assert.Contains("popups: PopupSettings", screens[5]);
			Assert.StartsWith("ScreenHome\npopups: (none)", screens[6]);
			Assert.DoesNotContain("[Exception]", output);
		}
	}

	[Fact]
	public void a_call_that_the_game_server_does_not_answer_shows_no_internet()
	{
		using (GameRun game = new GameRun())
		{
			// Passing false is the case the test name gives, where the game server does not
			// answer.
			string output = game.run("wait 30\nscreen\nquit\n", false);
			Assert.Contains("popups: PopupNoInternet", output);
		}
	}

	[Fact]
	public void each_server_data_manager_loads_once_the_managers_it_needs_are_set_up()
	{
		using (GameRun game = new GameRun())
		{
			string output = game.run("wait 5\nquit\n");
			// FriendlyBattleManager must start loading only after ClanManager and
			// PlayerProfileManager have succeeded. AchievementManager is checked with LastIndexOf,
			// so BattleManager must start after its last success.
			int friendly_battles = output.IndexOf("Load Started (FriendlyBattleManager)");
			Assert.True(output.IndexOf("Load Succeeded (ClanManager)") < friendly_battles);
			Assert.True(output.IndexOf("Load Succeeded (PlayerProfileManager)") < friendly_battles);
			int battles = output.IndexOf("Load Started (BattleManager)");
			Assert.True(battles > output.LastIndexOf("Load Succeeded (AchievementManager)") && battles > output.IndexOf("Load Succeeded (ChatManager)"));
			Assert.Contains("--- Game Is Playable ---", output);
		}
	}

	[Fact]
	public void a_return_after_thirty_minutes_in_the_background_starts_a_new_session_and_the_save_keeps_it()
	{
		using (GameRun game = new GameRun())
		{
			game.run(SKIP_TUTORIALS);
			int started = saved_session(game);
			// The 60-second pause adds no session, so this launch raises the count by 1. The next
			// launch, with a pause of 1801 seconds, just over thirty minutes, raises it by 2: one
			// for the launch and one for the return.
			game.run("wait 10\npause 60\nwait 35\nquit\n");
			Assert.Equal(started + 1, saved_session(game));
			game.run("wait 10\npause 1801\nwait 35\nquit\n");
			Assert.Equal(started + 3, saved_session(game));
		}
	}

	[Fact]
	public void a_session_token_that_expires_in_the_background_is_renewed_and_the_game_goes_on()
	{
		using (GameRun game = new GameRun())
		{
			game.run(SKIP_TUTORIALS);
			string token = (string)game.server_state()["Accounts"].First.First["SessionToken"];
			// A pause of 90000 seconds outlasts the token. The server answers with error code 16,
			// and the game renews the token rather than reporting multiple logins, ending at home
			// with a new token.
			string output = game.run("wait 10\npause 90000\nwait 40\nscreen\nquit\n");
			Assert.Contains("Response Error Code 16", output);
			Assert.DoesNotContain("DESCRIPTION_MULTIPLE_LOGINS", output);
			Assert.Contains("screen: ScreenHome", output);
			Assert.NotEqual(token, (string)game.server_state()["Accounts"].First.First["SessionToken"]);
		}
	}

	private static int saved_session(GameRun game)
	{
		// The session count is read from Main::Session in the local save file, not from the server
		// state.
		return (int)JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(game.DataPath, "unity3d", "Tacticz", "TacticzSave.json")))["Main::Session"];
	}
}
