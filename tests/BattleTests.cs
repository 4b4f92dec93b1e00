using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Finding a match or cancelling; a battle to its rewards; reconnecting; tutorials and onboarding; training; battle history; debug commands; automation.</summary>
public class BattleTests
{
	private const string SKIP_TUTORIALS = "wait 1\nclick TutorialManager.debug_toggle_all_tutorials true\nwait 5\nquit\n";
	/// <summary>A ranked battle that the player starts with that hand, past the mulligan: the player's first turn.</summary>
	private const string RANKED = "wait 10\nclick BattleManager.set_DebugForceFirstPlayer true\ninput ScreenHome.m_input_force_hand {0}\n"
		+ "click ScreenHome.on_find_match_primary_click\nwait 15\nclick WidgetMulligan.on_confirm_clicked\nwait 8\n";
	private const string SURRENDER = "click ScreenBattle.on_surrender_click\nwait 1\nclick PopupSurrender.on_confirm_click\nwait 10\nclick ScreenBattleOutro.on_home_click\nwait 5\n";

	/// <summary>A player past the tutorials who opened chests: the ranked battle button asks for ten cards. deck: their deck's cards, where given.</summary>
	private static GameRun veteran(params string[] deck)
	{
		GameRun game = new GameRun();
		game.run(SKIP_TUTORIALS);
		string path = Path.Combine(game.DataPath, "unity3d", "Tacticz", "ServerStandIn.json");
		JObject state = JObject.Parse(File.ReadAllText(path));
		foreach (JProperty player in ((JObject)state["Players"]).Properties())
		{
			foreach (string card in new[] { "U1006", "U1010", "U1015", "U1029", "S1011" })
				player.Value["Cards"][card] = new JObject { ["Level"] = 1, ["Amount"] = 1 };
			if (deck.Length > 0)
				player.Value["Decks"][0]["Cards"] = new JArray(deck);
		}
		File.WriteAllText(path, state.ToString());
		return game;
	}

	/// <summary>What each screen command of the run printed, in order (the first element is what came before).</summary>
	private static string[] screens(string output)
	{
		return Regex.Split(output, "screen: ");
	}

	/// <summary>The battle widgets' lines of a screen (units and towers, their hp, the mana), in order.</summary>
	private static string[] board(string screen)
	{
		return screen.Split('\n').Where(x => x.Contains("WidgetBoard") || x.Contains("m_hp_bar") || x.Contains("WidgetMana")).OrderBy(x => x).ToArray();
	}

	private static JObject player(GameRun game)
	{
		return (JObject)((JObject)game.server_state()["Players"]).Properties().First().Value;
	}

	[Fact]
	public void a_match_is_found_or_cancelled_once_the_player_has_ten_cards()
	{
		using (GameRun game = new GameRun())
		{
			game.run(SKIP_TUTORIALS);
			Assert.Contains("m_label: DESCRIPTION_OPEN_CHESTS", game.run("wait 10\nclick ScreenHome.on_find_match_primary_click\nwait 0.5\nscreen\nquit\n"));
		}
		using (GameRun game = veteran())
		{
			string[] output = screens(game.run("wait 10\nclick ScreenHome.on_find_match_primary_click\nscreen\nclick ScreenMatchMaking.on_cancel_click\nwait 5\nscreen\nquit\n"));
			Assert.StartsWith("ScreenMatchMakingArena", output[1]);
			Assert.StartsWith("ScreenHome", output[2]);
			Assert.Equal(JTokenType.Null, player(game)["MatchToken"].Type);
		}
	}

	[Fact]
	public void a_ranked_battle_won_by_the_tower_gives_trophies_a_chest_and_gold()
	{
		using (GameRun game = veteran())
		{
			string[] output = screens(game.run(string.Format(RANKED, "U1001,S1002,U1002,U1003") + "screen\nclick WidgetCardBase@Anchor0.play_card 0,2\nwait 2\n"
				+ "click Battle.move_unit 0,2 2,2\nwait 2\nclick ScreenBattle.on_end_turn_click\nwait 40\nscreen\nclick Battle.debug_set_unit_health_one 5,2\n"
				+ "click Battle.debug_set_player_mana 10\nwait 2\nscreen\nclick WidgetCardBase@Anchor1.play_card 5,2\nwait 3\nclick ScreenBattleOutro.on_skip_animation_click\n"
				+ "wait 4\nscreen\nclick ScreenBattleOutro.on_home_click\nwait 10\nquit\n"));
			Assert.Contains("WidgetManaLocal/m_label_mana_max: 1", output[1]);
			Assert.Contains("WidgetManaLocal/m_label_mana_max: 2", output[2]);
			// The debug commands change the battle on the server: the player's mana, the enemy tower's health.
			Assert.Contains("WidgetManaLocal/m_label_mana_current: 10", output[3]);
			Assert.Contains("m_hp_bar/m_label_progress: 1\n", output[3]);
			Assert.StartsWith("ScreenBattleOutro", output[4]);
			Assert.Contains("m_label_outcome_local: LABEL_WINNER", output[4]);
			Assert.Contains("m_label_chest_type: DISPLAY_NAME_CHEST_SILVER", output[4]);
			Assert.DoesNotContain("[Exception]", output[4]);
			// The AI opponent's trophies are near the player's (0), so a win gives about 30.
			JObject state = player(game);
			int trophies = (int)state["Trophies"];
			Assert.InRange(trophies, 20, 40);
			Assert.Contains("m_trophy_change[0]/m_label_amount: +" + trophies + "\n", output[4]);
			Assert.Equal("silver", (string)state["RankedChests"][0]["Type"]);
			Assert.Equal(118, (int)state["Currencies"]["soft"]);
			string home = game.run("wait 10\nscreen\nquit\n");
			Assert.Contains("WidgetTrophies/m_label: " + trophies + "\n", home);
			Assert.Contains("Slot0/m_label_timer_locked: 3h", home);
		}
	}

	[Fact]
	public void a_wrong_move_is_refused_and_units_fight_by_range_damage_and_death()
	{
		using (GameRun game = veteran())
		{
			string[] output = screens(game.run(string.Format(RANKED, "U1004,U1001,U1002,U1003") + "click WidgetCardBase@Anchor0.play_card 0,1\nwait 1\nscreen\n"
				+ "click Battle.debug_set_player_mana 10\nwait 1\nclick WidgetCardBase@Anchor1.play_card 3,2\nwait 1\nscreen\nclick WidgetCardBase@Anchor1.play_card 0,2\n"
				+ "wait 1\nclick WidgetCardBase@Anchor2.play_card 0,1\nwait 1\nclick WidgetCardBase@Anchor3.play_card 0,0\nwait 2\nclick Battle.move_unit 0,0 6,0\nwait 1\n"
				+ "screen\nclick Battle.attack_unit 0,0 5,2\nwait 1\nscreen\nclick Battle.debug_unit_toggle_owner 0,1\nwait 1\nclick Battle.attack_unit 0,2 0,1\nwait 2\n"
				+ "screen\nclick Battle.debug_set_unit_health_one 0,1\nwait 1\nclick Battle.attack_unit 0,0 0,1\nwait 4\nscreen\nquit\n"));
			Assert.Contains("m_label: ERROR_PLAYER_ACTION_INSUFFICIENT_MANA", output[1]);
			Assert.Contains("m_label: ERROR_PLAYER_ACTION_INVALID_UNIT_PLAY", output[2]);
			Assert.Contains("m_label: ERROR_PLAYER_ACTION_INVALID_TILE", output[3]);
			Assert.Equal(2, Regex.Matches(output[4], "m_hp_bar/m_label_progress: 100").Count);
			Assert.Contains("m_label_attack_damage: 20\n  WidgetBoardUnitInfo/m_label_hp: 20\n", output[5]);
			Assert.DoesNotContain("m_label_attack_damage: 20\n", output[6]);
		}
	}

	[Fact]
	public void a_lost_connection_is_rejoined()
	{
		using (GameRun game = veteran())
		{
			string[] output = screens(game.run(string.Format(RANKED, "U1001,U1002,U1003,U1004") + "click WidgetCardBase@Anchor0.play_card 0,2\nwait 2\n"
				+ "click Battle.quit_battle DebugDisconnect\nwait 3\nscreen\nclick PopupRejoinGame.on_confirm_click\nwait 10\nscreen\nquit\n"));
			Assert.StartsWith("ScreenHome\npopups: PopupRejoinGame", output[1]);
			Assert.StartsWith("ScreenBattle\n", output[2]);
			Assert.Contains("WidgetBoardUnitInfo/m_label_attack_damage: 10", output[2]);
			// The program quits mid-battle: its next start rejoins the same board (units, hp, mana, round, whose turn).
			string restart = screens(game.run("wait 10\nscreen\nquit\n"))[1];
			Assert.StartsWith("ScreenBattle\n", restart);
			Assert.Equal(board(output[2]), board(restart));
		}
	}

	[Fact]
	public void a_lost_connection_cancelled_leaves_the_battle_without_searching_for_another()
	{
		using (GameRun game = veteran())
		{
			string[] output = screens(game.run(string.Format(RANKED, "U1001,U1002,U1003,U1004") + "click Battle.quit_battle DebugDisconnect\nwait 3\n"
				+ "click PopupRejoinGame.on_decline_click\nwait 10\nscreen\nclick ScreenHome.on_find_match_primary_click\nwait 15\nscreen\nquit\n"));
			Assert.StartsWith("ScreenHome\npopups: (none)", output[1]);
			// The lost match was left: the next search finds a new battle rather than asking to rejoin.
			Assert.StartsWith("ScreenBattle\n", output[2]);
		}
	}

	[Fact]
	public void a_new_player_wins_the_tutorials_their_chests_and_the_onboarding_to_its_award_then_starts_at_home()
	{
		using (GameRun game = new GameRun())
		{
			// A tutorial battle from its mulligan, won when the rounds run out; its tutorial chest unlocked (5 s) and opened tap by tap.
			const string TUTORIAL = "click WidgetMulligan.on_confirm_clicked\nwait 10\nclick Battle.debug_set_round 9\nwait 1\nclick ScreenBattle.on_end_turn_click\nwait 30\n";
			string unlock = "click WidgetChestSlotRanked#Slot0.on_click\nwait 1\nclick PopupChestRanked.on_unlock_timer_click\nwait 7\nclick WidgetChestSlotRanked#Slot0.on_click\nwait 3\n";
			string tap = "click ScreenChestOpen.on_background_click\nwait 2\n";
			string chest = unlock + string.Concat(Enumerable.Repeat(tap, 8));
			string next = "click ScreenHome.on_find_match_primary_click\nwait 15\n" + TUTORIAL + "click ScreenBattleOutro.on_home_click\nwait 10\n";
			string[] output = screens(game.run("wait 20\n" + TUTORIAL + "screen\nclick ScreenBattleOutro.on_home_click\nwait 10\nscreen\n" + unlock + tap + tap + "screen\n" + string.Concat(Enumerable.Repeat(tap, 6))
				+ "click ScreenHome.on_find_match_primary_click\nwait 15\nscreen\n" + TUTORIAL + "click ScreenBattleOutro.on_home_click\nwait 10\n" + chest
				+ next + chest + next + chest + next + chest + next + "input PopupDisplayName.m_input_display_name Bob\nclick PopupDisplayName.on_ok_click\nwait 3\n"
				+ "click TutorialPermissions.complete\nwait 3\nscreen\nclick TutorialUnlockedMultiplayer.on_confirm_click\nwait 5\nquit\n"));
			Assert.Contains("m_label_chest_type: DISPLAY_NAME_CHEST_TUTORIAL_01", output[1]);
			Assert.DoesNotContain("[Exception]", output[1]);
			Assert.Contains("m_trophy_change[0]/m_label_amount: +0\n", output[1]);
			Assert.Contains("m_progress_bar/m_label_progress: 1/6", output[2]);
			Assert.Contains("m_label_next_game: DISPLAY_NAME_TUTORIAL_BATTLE_02", output[2]);
			Assert.Contains("Slot0/m_label_timer_locked: 5s", output[2]);
			Assert.Contains("ScreenChestOpen/m_label_name: DISPLAY_NAME_CARD_", output[3]);
			Assert.StartsWith("ScreenBattle\n", output[4]);
			Assert.Contains("TutorialUnlockedMultiplayer/m_label_reward: 50", output[5]);
			JObject state = player(game);
			foreach (string tutorial in new[] { "Battle06", "UnlockChest", "DisplayName", "Permissions", "UnlockedMultiplayer" })
				Assert.True((bool)state["Ftue"]["TutorialManager::Tutorial" + tutorial]);
			Assert.Equal(150, (int)state["Currencies"]["gems"]);
			// A start after the onboarding lands on the home screen.
			Assert.StartsWith("ScreenHome\n", screens(game.run("wait 15\nscreen\nquit\n"))[1]);
		}
	}

	[Fact]
	public void training_plays_against_the_ai_and_replays_a_tutorial_without_rewards()
	{
		using (GameRun game = veteran())
		{
			string[] output = screens(game.run("wait 10\nclick ScreenHome.on_training_click\nwait 2\nscreen\nclick ScreenTrainingMatches.on_practice_click\nwait 1\n"
				+ "click ScreenTrainingMatches.on_practice_battle_click\nwait 15\nscreen\nclick WidgetMulligan.on_confirm_clicked\nwait 5\n" + SURRENDER
				+ "click ScreenHome.on_training_click\nwait 2\nclick ScreenTrainingMatches.on_tutorial_click\nwait 1\n"
				+ "click WidgetScrollableTutorialGame@Game1.on_play_game_click\nwait 15\nscreen\nquit\n"));
			Assert.Contains("Game1/m_label_game_name: DISPLAY_NAME_TUTORIAL_BATTLE_02", output[1]);
			Assert.StartsWith("ScreenBattle\n", output[2]);
			Assert.StartsWith("ScreenBattle\n", output[3]);
			JObject state = player(game);
			Assert.Equal("training", (string)state["BattleHistory"][0]["battle_type"]);
			Assert.Equal(0, (int)state["Trophies"]);
			Assert.All(state["RankedChests"], x => Assert.Equal(JTokenType.Null, x.Type));
		}
	}

	[Fact]
	public void the_activity_log_lists_the_last_battle()
	{
		using (GameRun game = veteran())
		{
			string output = game.run(string.Format(RANKED, "U1001,U1002,U1003,U1004") + SURRENDER + "click HUDBottom.on_activity_log_click\nwait 3\nscreen\nquit\n");
			Assert.Contains("screen: ScreenActivityLog", output);
			Assert.Contains("Battle0/m_label_result: LABEL_DEFEAT", output);
			Assert.Contains("Battle0/m_label_player_name: Player", output);
			Assert.Matches(@"m_widget_deck/m_label_average_mana_cost: 2\.\d", output);
		}
	}

	[Fact]
	public void the_automation_bot_wins_forfeits_and_plays_battles_one_after_another()
	{
		// A deck of units and no spell: a kill of the bot's side is its units'.
		using (GameRun game = veteran("U1001", "U1002", "U1003", "U1004", "U1006", "T1001"))
		{
			game.run("wait 10\nclick AutomationManager.set Cheat\nclick AutomationManager.set BattleRewardCycle\nwait 45\nclick AutomationManager.set Forfeit\nwait 30\nquit\n");
			JObject state = player(game);
			Assert.True((int)state["BattlesWon"] >= 2);
			Assert.True((int)state["BattlesLost"] >= 1);
			int battles = ((JArray)state["BattleHistory"]).Count;
			int loot = (int)state["DailyLootDropped"];
			// The client AI plays whole battles (a few minutes each) on its own, once the player closed the level up screen of the wins:
			// its cards reach the board and its units fight (the loot of a unit's kill), turn after turn until a battle ends.
			game.run("wait 10\nclick ScreenPlayerUpgrading.on_close_button_click\nwait 2\nclick AutomationManager.set ClientAI\nclick AutomationManager.set BattleRewardCycle\nwait 800\nquit\n");
			state = player(game);
			Assert.True(((JArray)state["BattleHistory"]).Count > battles);
			Assert.True((int)state["DailyLootDropped"] > loot);
		}
	}
}
