/*
 * Builds the debug menu's screens for achievements, automation, the battle manager, quick play and
 * the secondary battle mode unlock, plus a coroutine that forces a battle win. Each menu method
 * creates a FunctionMenu, passing itself (or a lambda that calls it again with the same argument)
 * and a repeat interval, then fills it with rows and passes it to open_sub_menu. A row given only
 * text just displays; a row given a delegate runs it when chosen, and some of those delegates are
 * empty. Labels are built from live manager state at build time, so each rebuild shows current
 * values. Colours in labels use NGUI's bracketed hex codes such as the constants below.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DebugMenu : MonoBehaviour
{
	[SerializeField]
	private GCPopupList m_popup_list;
	[SerializeField]
	private UIPanel m_panel;
	[SerializeField]
	private UISprite m_button_down;
	[SerializeField]
	private UISprite m_button_up;
	[SerializeField]
	private GameObject m_button_skip;
	[SerializeField]
	private UIAnchor m_anchor_primary;
	[SerializeField]
	private UIAnchor m_anchor_secondary;
	[SerializeField]
	private UILabel m_label_info;
	[SerializeField]
	private float m_repeater_click_rate;
	[SerializeField]
	private float m_repeater_delay;
	private const string BACK_SELECTION = "...Go Back";
	private const string SAVE_KEY_ANCHOR = "DebugAnchor";
	private const string START_SALE = "Start {0} sale";
	/// <summary>
	/// NGUI reads "[RRGGBB]" in label text as the start of a colour, and "[-]" (COLOR_END) as a
	/// return to the previous colour.
	/// </summary>
	private const string COLOR_ACTIVE = "[92CD00]";
	private const string COLOR_END = "[-]";
	private const string COLOR_ENEMY = "[FF0000]";
	private const string COLOR_LOCAL = "[0000FF]";
	private const string COLOR_UNAVAILABLE = "[515151]";
	private const string KEY_AB_VARIABLES = "ab_variables";
	private const string SEPARATOR = "-----";
	private const int MAX_NUM_ITEMS = 15;
	private DebugMenu.XPOperation m_xp_operation;
	private Dictionary<string, List<DebugMenu.ABVariableData>> m_ab_variables;
	private bool m_has_restful_ab_variables;
	private DebugMenu.FunctionMenu m_current_menu;
	private FPSCounter m_fps_counter;
	private UISprite m_background_info;
	private Stack<DebugMenu.FunctionMenu> m_menu_stack = new Stack<DebugMenu.FunctionMenu>();
	private List<Func<string>> m_info_functions = new List<Func<string>>();
	private float m_last_refresh_time;
	private int m_function_index;
	private PingInfo m_last_socket_ping_info;
	private CardReferenceBase[] m_deck_to_set;
	private Dictionary<string, List<string>> m_player_settings_keys;
	private TutorialBattleBase m_skip_tutorial_battle;
	private bool m_show_skip_buttons = true;

	private void on_achievements_menu()
	{
		// The interval chosen here is passed to the menu with this method: 1 second while
		// achievements are not set up, 0 once they are.
		bool is_setup = Main.AchievementManager.IsSetup;
		float repeat_interval;
		if (is_setup)
		{
			repeat_interval = 0f;
		}
		else
		{
			repeat_interval = 1f;
		}
		DebugMenu.FunctionMenu menu = new DebugMenu.FunctionMenu(this.on_achievements_menu, repeat_interval, false);
		if (!is_setup)
		{
			// While loading, this label is the only row in the menu.
			menu.insert_into_menu("Acheievements Loading");
		}
		else
		{
			// achievement_group is declared inside the loop body, so each iteration's delegate
			// captures its own group rather than the last one.
			for (int i = 0; i < Main.AchievementManager.AchievementGroups.Count; i++)
			{
				AchievementGroup achievement_group = Main.AchievementManager.AchievementGroups[i];
				menu.insert_into_menu(achievement_group.EnglishName, delegate
				{
					this.on_achievement_group_menu(achievement_group);
				}, false);
			}
			// This separator matches the SEPARATOR constant's text.
			menu.insert_into_menu("-----");
			menu.insert_into_menu("Reset All", delegate
			{
			}, false);
		}
		this.open_sub_menu(menu, true);
	}

	private void on_achievement_group_menu(AchievementGroup achievement_group)
	{
		// The rebuild lambda captures the same group, so the 0.5-second refresh re-reads that
		// group's tier and progress values.
		DebugMenu.FunctionMenu menu = new DebugMenu.FunctionMenu(delegate
		{
			this.on_achievement_group_menu(achievement_group);
		}, 0.5f, false);
		menu.insert_into_menu(achievement_group.EnglishName);
		// TierCurrent is shown one-based: a TierCurrent of 0 in a group of 3 tiers reads "Tier 1 /
		// 3".
		menu.insert_into_menu((!achievement_group.IsGroupComplete) ? string.Format("Tier {0} / {1}", achievement_group.TierCurrent + 1, achievement_group.Tiers.Count) : "Complete");
		menu.insert_into_menu(achievement_group.EnglishTierDescription);
		// The checks run in order: a claimable tier shows Claim, otherwise a complete group shows
		// "Tier Complete", otherwise progress and the add option are shown.
		if (achievement_group.IsTierClaimable)
		{
			menu.insert_into_menu("Claim", achievement_group.claim, false);
		}
		else if (achievement_group.IsGroupComplete)
		{
			menu.insert_into_menu("Tier Complete");
		}
		else
		{
			menu.insert_into_menu(string.Format("Progress: {0} / {1}", achievement_group.TierProgress, achievement_group.TierTarget));
			menu.insert_into_menu("Add Progress...", delegate
			{
				this.on_achievement_progress_add_menu(achievement_group);
			}, false);
		}
		menu.insert_into_menu("Reset", delegate
		{
		}, false);
		this.open_sub_menu(menu, true);
	}

	private void on_achievement_progress_add_menu(AchievementGroup achievement_group)
	{
		DebugMenu.FunctionMenu menu = new DebugMenu.FunctionMenu(delegate
		{
			this.on_achievement_progress_add_menu(achievement_group);
		}, 0.5f, false);
		menu.insert_into_menu(achievement_group.EnglishName);
		menu.insert_into_menu(string.Format("Progress: {0} / {1}", achievement_group.TierProgress, achievement_group.TierTarget));
		menu.insert_into_menu("+1", delegate
		{
		}, false);
		menu.insert_into_menu("+10", delegate
		{
		}, false);
		menu.insert_into_menu("+100", delegate
		{
		}, false);
		this.open_sub_menu(menu, true);
	}

	private void on_ad_manager_menu()
	{
	}

	private void on_automation_menu()
	{
		DebugMenu.FunctionMenu menu = new DebugMenu.FunctionMenu(this.on_automation_menu, 0.1f, false);
		// A disabled manager only offers the start option; any other setting shows status, the
		// stop-on-error toggle and Disable.
		if (MonoBehaviourSingleton<AutomationManager>.Instance.Setting == AutomationManagerSetting.Disabled)
		{
			menu.insert_into_menu("Start Battle Rewards Cycle", delegate
			{
				MonoBehaviourSingleton<AutomationManager>.Instance.set(AutomationManagerSetting.BattleRewardCycle);
			}, false);
		}
		else
		{
			menu.insert_into_menu(string.Format("[{0}]", MonoBehaviourSingleton<AutomationManager>.Instance.Status));
			// The flag is read once, when the menu is built, and the toggle writes its negation,
			// so the new value comes from that snapshot.
			bool stop_on_error = MonoBehaviourSingleton<AutomationManager>.Instance.StopOnError;
			menu.insert_into_menu(string.Format("Stop On Error: {0}", stop_on_error), delegate
			{
				MonoBehaviourSingleton<AutomationManager>.Instance.StopOnError = !stop_on_error;
			}, false);
			if (MonoBehaviourSingleton<AutomationManager>.Instance.Setting == AutomationManagerSetting.BattleRewardCycle)
			{
				// The current battle setting is copied into the item so select_next_mode can step
				// forward from it.
				DebugMenu.AutomationModeItem mode_item = new DebugMenu.AutomationModeItem();
				mode_item.mode = MonoBehaviourSingleton<AutomationManager>.Instance.BattleSetting;
				menu.insert_into_menu(string.Format("Mode: {0}", mode_item.mode), mode_item.select_next_mode, false);
			}
			menu.insert_into_menu("Disable", delegate
			{
				MonoBehaviourSingleton<AutomationManager>.Instance.set(AutomationManagerSetting.Disabled);
			}, false);
		}
		this.open_sub_menu(menu, true);
	}

	public static IEnumerator win_game()
	{
		Battle battle = Main.BattleManager.Battle;
		// With no active battle the coroutine ends at once.
		if (battle == null)
		{
			yield break;
		}
		// The spell is looked up by id and level, and its first damage effect supplies the tower
		// damage added per cast.
		CardReferenceSpell card = Main.CardManager.get_card_reference("S1011", 13) as CardReferenceSpell;
		UnitBase enemy_tower = Main.BattleManager.Battle.UnitManager.get_tower(BattlePlayerType.Enemy);
		CardEffectReferenceDamage effect = card.Effects.FirstOrDefault((CardEffectReferenceBase x) => x is CardEffectReferenceDamage) as CardEffectReferenceDamage;
		// HP is read once, and the loop counts the damage it expects rather than re-reading the
		// tower: with 1000 HP and 400 damage per cast, the sums 0, 400 and 800 are below 1000, so
		// it casts three times and stops at 1200.
		int hp = enemy_tower.CurrentHP;
		int damage_dealt = 0;
		while (damage_dealt < hp)
		{
			Main.BattleManager.Battle.play_card(card, enemy_tower.BoardPosition, false, true, false);
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>("WINNING!", null, 0f);
			// Each cast is followed by a 1.5-second wait before the next.
			yield return wait_seconds_coroutine(1.5f);
			damage_dealt += effect.DamageAmountTower;
		}
		yield break;
	}

	private void on_battle_manager_menu()
	{
		DebugMenu.FunctionMenu menu = new DebugMenu.FunctionMenu(this.on_battle_manager_menu, 0f, false);
		// A null match token is shown as empty text.
		menu.insert_into_menu(string.Format("Token: {0}", Main.BattleManager.MatchToken ?? string.Empty));
		menu.insert_into_menu("Cancel Battle", delegate
		{
			RESTfulServerCallManager.send(RESTfulActionType.DebugBattlesReset, (Dictionary<string, object>)null);
		}, false);
		// The label gets the active-colour prefix only while the force-first-player flag is set,
		// and each click flips the flag.
		string force_first_player_color = (!Main.BattleManager.DebugForceFirstPlayer) ? string.Empty : "[92CD00]";
		menu.insert_into_menu(force_first_player_color + "Force First Player", delegate
		{
			Main.BattleManager.DebugForceFirstPlayer = !Main.BattleManager.DebugForceFirstPlayer;
		}, false);
		// Reconnect is offered only when a match token exists.
		if (!string.IsNullOrEmpty(Main.BattleManager.MatchToken))
		{
			menu.insert_into_menu("Reconnect", delegate
			{
				Main.BattleManager.reconnect();
			}, false);
		}
		menu.insert_into_menu("Quick Play...", this.on_quick_play_menu, false);
		menu.insert_into_menu("Secondary Battle Mode Unlock...", this.on_secondary_battle_mode_unlock_menu, false);
		menu.insert_into_menu("Battle Ranked AI", delegate
		{
		}, false);
		this.open_sub_menu(menu, true);
	}

	private void on_quick_play_menu()
	{
		DebugMenu.FunctionMenu menu = new DebugMenu.FunctionMenu(this.on_quick_play_menu, 0f, false);
		menu.insert_into_menu("Variant: " + Main.BattleManager.GameModeVariant, delegate
		{
		}, false);
		// The grey prefix marks this row as display-only, since it has no delegate.
		menu.insert_into_menu("[515151]Primary Mode: " + Main.BattleManager.GameModePrimary);
		this.open_sub_menu(menu, true);
	}

	private void on_secondary_battle_mode_unlock_menu()
	{
		DebugMenu.FunctionMenu menu = new DebugMenu.FunctionMenu(this.on_secondary_battle_mode_unlock_menu, 1f, false);
		ScreenHome screen_home = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>();
		BattleManager battle_manager = Main.BattleManager;
		PlayerProfile local_profile = Main.PlayerProfileManager.LocalProfile;
		int battles_won = local_profile.StatsStandard.BattlesWon;
		int level = local_profile.Level;
		bool has_secondary_battle_mode = battle_manager.has_secondary_battle_mode();
		bool has_met_secondary_battle_mode_unlock_condition = battle_manager.has_met_secondary_battle_mode_unlock_condition();
		bool has_shown_secondary_battle_mode_unlocked_effect = ScreenHome.HasShownSecondaryBattleModeUnlockedEffect;
		bool has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show = screen_home.HasTriedToShowSecondaryBattleModeUnlockedEffectSinceScreenShow;
		int battles_second_mode_unlock_wins = ABVariables.BATTLES_SECOND_MODE_UNLOCK_WINS.Value;
		int battles_second_mode_unlock_level = ABVariables.BATTLES_SECOND_MODE_UNLOCK_LEVEL.Value;
		// A level threshold above 1 counts as using the level condition; the Wins and Level rows
		// below are greyed according to this.
		bool using_battles_second_mode_unlock_level = battles_second_mode_unlock_level > 1;
		SecondaryBattleModeLockType secondary_battle_mode_lock_type = battle_manager.get_secondary_battle_mode_lock_type();
		// Without a secondary mode, every row gets the grey prefix and empty colours are passed to
		// color_wrap_bool; with one, there is no prefix and green and grey are passed.
		string prefix = (!has_secondary_battle_mode) ? "[515151]" : string.Empty;
		string color_enabled = (!has_secondary_battle_mode) ? string.Empty : "[92CD00]";
		string color_disabled = (!has_secondary_battle_mode) ? string.Empty : "[515151]";
		menu.insert_into_menu("Has secondary battle mode? " + this.color_wrap_bool(has_secondary_battle_mode, color_enabled, color_disabled));
		menu.insert_into_menu(prefix + "Lock type: " + this.color_wrap_bool(secondary_battle_mode_lock_type.ToString(), secondary_battle_mode_lock_type == SecondaryBattleModeLockType.None, color_enabled, color_disabled));
		menu.insert_into_menu(prefix + "Has met unlock condition? " + this.color_wrap_bool(has_met_secondary_battle_mode_unlock_condition, color_enabled, color_disabled));
		// Exactly one of the Wins and Level rows can receive color_disabled, because they pass
		// opposite conditions.
		menu.insert_into_menu(prefix + this.color_wrap_bool("Wins: " + battles_won, !using_battles_second_mode_unlock_level, string.Empty, color_disabled));
		menu.insert_into_menu(prefix + this.color_wrap_bool("Level: " + level, using_battles_second_mode_unlock_level, string.Empty, color_disabled));
		menu.insert_into_menu("-----");
		// Choosing this row calls cycle_second_mode_unlock_wins, which steps the wins threshold;
		// the 1-second rebuild then shows the new value.
		menu.insert_into_menu(prefix + this.color_wrap_bool("Battles.SecondModeUnlockWins: ", !using_battles_second_mode_unlock_level, string.Empty, color_disabled) + battles_second_mode_unlock_wins, this.cycle_second_mode_unlock_wins, false);
		menu.insert_into_menu(prefix + this.color_wrap_bool("Battles.SecondModeUnlockLevel: ", using_battles_second_mode_unlock_level, string.Empty, color_disabled) + battles_second_mode_unlock_level, this.cycle_second_mode_unlock_level, false);
		// Here grey is passed as the first colour and green as the second, the reverse of the rows
		// above.
		menu.insert_into_menu(prefix + "Has shown home screen effect? " + this.color_wrap_bool(has_shown_secondary_battle_mode_unlocked_effect, color_disabled, color_enabled), this.toggle_has_shown_secondary_battle_mode_unlocked_effect, false);
		menu.insert_into_menu(prefix + "Has tried to show home screen effect since screen show? " + this.color_wrap_bool(has_tried_to_show_secondary_battle_mode_unlocked_effect_since_screen_show, color_disabled, color_enabled), this.toggle_has_tried_to_show_secondary_battle_button_unlocked_effect_since_screen_show, false);
		// The row shows the current operation's text; clicking it calls cycle_xp_operation, and
		// the next row runs execute_xp_operation.
		menu.insert_into_menu("XP Operation: " + this.get_xp_operation_text(), this.cycle_xp_operation, false);
		menu.insert_into_menu("Execute XP Operation", this.execute_xp_operation, false);
		menu.insert_into_menu("Variant: " + battle_manager.GameModeVariant, delegate
		{
		}, false);
		menu.insert_into_menu("Refresh home screen buttons", this.screen_home_refresh_buttons, false);
		this.open_sub_menu(menu, true);
	}

	private void screen_home_refresh_buttons()
	{
		// Buttons are refreshed before localize_strings is called on the same home screen.
		ScreenHome screen_home = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>();
		screen_home.refresh_buttons();
		screen_home.localize_strings();
	}

	private void cycle_second_mode_unlock_wins()
	{
		// Passes the wins variable and 10 to cycle_ab_variable_int.
		this.cycle_ab_variable_int(ABVariables.BATTLES_SECOND_MODE_UNLOCK_WINS, 10);
	}

	private void cycle_second_mode_unlock_level()
	{
		// Passes the level variable and 13 to cycle_ab_variable_int.
		this.cycle_ab_variable_int(ABVariables.BATTLES_SECOND_MODE_UNLOCK_LEVEL, 13);
	}

	/// <summary>The automation menu's "Mode" item: moves the automation on to the next battle setting.</summary>
	private class AutomationModeItem
	{
		/// <summary>
		/// Holds the battle setting that was current when the menu row was built.
		/// </summary>
		public AutomationBattleSetting mode;

		public void select_next_mode()
		{
			// Enum.GetValues returns the values sorted by their underlying number. Adding one and
			// taking the remainder wraps around: with three settings, index 2 becomes (2+1)%3 = 0.
			// If mode is not among them, IndexOf gives -1, so the first setting is chosen.
			AutomationBattleSetting[] settings = (AutomationBattleSetting[])Enum.GetValues(typeof(AutomationBattleSetting));
			MonoBehaviourSingleton<AutomationManager>.Instance.set(settings[(Array.IndexOf(settings, mode) + 1) % settings.Length]);
		}
	}
}
