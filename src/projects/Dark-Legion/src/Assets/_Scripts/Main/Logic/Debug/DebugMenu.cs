/*
 * Builds the debug menu's screens of options, each as a FunctionMenu that is filled with labelled
 * items and then shown through open_sub_menu. Most items either show a read-only status line or
 * run a lambda that changes shared static state: popup cooldowns, session gates, show counts,
 * notice flags and tutorial progress. Labels and colours are computed once, when a menu is built.
 * A label therefore shows the state at the time the menu opened, while each action reads or writes
 * the live value when it is clicked. COLOR_ACTIVE is put in front of a label to mark a condition
 * as met, and SEPARATOR entries split each screen into groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// Builds the top-level list of sub-menus. Each entry hands over the method that builds that
	/// sub-menu, so a sub-menu's contents are only worked out when it is chosen.
	/// </summary>
	private void create_main_menu()
	{
		// Like every menu here, it is built with a reference to its own builder method as the
		// first argument.
		FunctionMenu menu = new FunctionMenu(create_main_menu, 0f, false);

		menu.insert_into_menu("Achievements...", on_achievements_menu);
		menu.insert_into_menu("Automation...", on_automation_menu);

		// The battle check is done once, at build time. Entering or leaving a battle changes this
		// entry only after the main menu is built again.
		if (Main.BattleManager.IsInBattle)
		{
			menu.insert_into_menu("Battle...", on_battle_menu);
		}
		else
		{
			menu.insert_into_menu("Battle Manager...", on_battle_manager_menu);
		}

		menu.insert_into_menu("Cards...", on_cards_menu);
		menu.insert_into_menu("Chests...", on_chests_menu);
		menu.insert_into_menu("Clans...", on_clans_menu);
		menu.insert_into_menu("External Offers...", on_external_offers_menu);
		menu.insert_into_menu("Facebook...", on_facebook_menu);
		menu.insert_into_menu("Flyoffs...", on_flyoffs_menu);
		// The label depends on the platform check, but both labels open the same
		// on_platform_social_menu handler.
		menu.insert_into_menu(Platforms.IsiOS ? "Game Center..." : "Google Play Games...", on_platform_social_menu);
		menu.insert_into_menu("Leanplum...", on_leanplum_menu);
		menu.insert_into_menu("Logging...", on_logging_menu);
		menu.insert_into_menu("Loot Drops...", on_loot_drop_menu);
		menu.insert_into_menu("Player Settings...", on_player_settings_menu);
		menu.insert_into_menu("Resources...", on_resource_menu);
		menu.insert_into_menu("Shop....", on_shop_menu);
		menu.insert_into_menu("Statistics...", on_statistics_menu);
		menu.insert_into_menu("System...", on_system_menu);
		menu.insert_into_menu("UI...", on_ui_menu);

		open_sub_menu(menu);
	}

	public void on_skip_all_tutorials_click()
	{
		refresh_buttons();
	}

	/// <summary>
	/// Skips whichever tutorial TutorialManager reports as the top one. Battle tutorials go through
	/// skip_battle_tutorial. Other tutorials are skipped and then dismissed directly.
	/// </summary>
	public void on_skip_tutorial_click()
	{
		// Single battle tutorial at a time.
		if (m_skip_tutorial_battle != null)
		{
			// This method sets m_skip_tutorial_battle but never clears it. Once a battle tutorial
			// has been skipped, later clicks return here and do not reach refresh_buttons.
			return;
		}

		TutorialBase top_tutorial = MonoBehaviourSingleton<TutorialManager>.Instance.debug_get_top_tutorial();

		if (top_tutorial != null)
		{
			// The 'as' cast leaves the field null for tutorials that are not battle tutorials.
			// That keeps the guard above from blocking later skips of ordinary tutorials.
			m_skip_tutorial_battle = top_tutorial as TutorialBattleBase;

			if (m_skip_tutorial_battle != null)
			{
				MonoBehaviourSingleton<TutorialManager>.Instance.skip_battle_tutorial(m_skip_tutorial_battle);
			}
			else
			{
				MonoBehaviourSingleton<TutorialManager>.Instance.skip_tutorial(top_tutorial);
				// Ordinary tutorials are dismissed right after the skip call. Battle tutorials are
				// not dismissed here.
				top_tutorial.dismiss();
			}
		}

		// Runs whether or not any tutorial was found, so the buttons always reflect the state
		// after the attempt.
		refresh_buttons();
	}

	private void on_card_upgrade()
	{
		FunctionMenu menu = new FunctionMenu(on_card_upgrade, 0f, false);
		// Only inventory entries flagged ShowInInventory are listed. The dictionary values are
		// copied into a list so they can be sorted.
		List<CardInventory> cards = Main.CardManager.Inventory.Where(x => x.Value.ShowInInventory).Select(x => x.Value).ToList();
		
		// Sorts alphabetically by English name, using string.CompareTo, which compares by the
		// current culture.
		cards.Sort((CardInventory x, CardInventory y) =>
		{
			return x.Card.EnglishName.CompareTo(y.Card.EnglishName);
		});

		for (int i = 0; i < cards.Count; ++i)
		{
			CardInventory inventory = cards[i];

			// Each item is labelled with the inventory ID in brackets followed by the name, for
			// example "[12] Archer".
			menu.insert_into_menu(string.Format("[{0}] {1}", inventory.ID, inventory.Card.EnglishName), () =>
			{

			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Each item triggers a resource flyoff popup for one resource type and amount. The amount is
	/// passed as a double (1, 5, 10, 100 or 1000), followed by a zero float and a null final
	/// argument.
	/// </summary>
	private void on_flyoffs_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_flyoffs_menu, 0f, false);

		menu.insert_into_menu("Cards 1", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.Card, 1.0, 0f, null);
		});

		menu.insert_into_menu("Cards 5", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.Card, 5.0, 0f, null);
		});

		menu.insert_into_menu("CurrencyPremium 1", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 1.0, 0f, null);
		});

		menu.insert_into_menu("CurrencyPremium 5", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 5.0, 0f, null);
		});

		menu.insert_into_menu("CurrencyPremium 10", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 10.0, 0f, null);
		});

		menu.insert_into_menu("CurrencyPremium 100", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 100.0, 0f, null);
		});

		menu.insert_into_menu("CurrencyPremium 1000", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 1000.0, 0f, null);
		});

		menu.insert_into_menu("CurrencySoft 1", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 1.0, 0f, null);
		});

		menu.insert_into_menu("CurrencySoft 5", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 5.0, 0f, null);
		});

		menu.insert_into_menu("CurrencySoft 10", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 10.0, 0f, null);
		});

		menu.insert_into_menu("CurrencySoft 100", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 100.0, 0f, null);
		});

		menu.insert_into_menu("CurrencySoft 1000", () =>
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 1000.0, 0f, null);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shows status for the game-data-protect popup: how many times it has been shown, the time
	/// left on its cooldown, and the cooldown measured in battles. The time entry opens a screen
	/// for setting that cooldown.
	/// </summary>
	private void on_game_data_protect_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_game_data_protect_menu, 0.5f, false);

		menu.insert_into_menu("Reset", () =>
		{
			// Do nothing.
		});

		menu.insert_into_menu("Show Now", () =>
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSocialGameDataProtect>().show(UIShowSource.Untracked);
		});

		menu.insert_into_menu(string.Format("Times Shown: {0}", PopupSocialGameDataProtect.ShowCount));

		// Time left is CooldownEnd minus Main.Date, clamped at zero. An end 90 seconds ahead gives
		// 90. An end in the past, or DateTime.MinValue, gives 0.
		float remaining_seconds = Mathf.Max(0f, (float)(PopupSocialGameDataProtect.CooldownEnd - Main.Date).TotalSeconds);

		menu.insert_into_menu(string.Format("Cooldown Time Remaining: {0}...", StringDefinitions.build_timer(remaining_seconds, 2)), on_game_data_protect_cooldown_time_remaining_menu);
		menu.insert_into_menu(string.Format("Cooldown Battles: {0}", PopupSocialGameDataProtect.BattlesCooldownRemaining));

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lets the game-data-protect cooldown end be set to fixed points or offsets from Main.Date.
	/// Main.Date is read again inside each action, so offsets count from the moment of the click.
	/// </summary>
	private void on_game_data_protect_cooldown_time_remaining_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_game_data_protect_cooldown_time_remaining_menu, 0.5f, false);

		// The default length comes from an AB variable and is read once, when the menu is built.
		// The "Default" action adds this captured number of seconds.
		float cooldown_seconds = ABVariables.GC_ACCOUNT_PROMPT_COOLDOWN_TIME.Value;
		float remaining_seconds = Mathf.Max(0f, (float)(PopupSocialGameDataProtect.CooldownEnd - Main.Date).TotalSeconds);
		// The status line is coloured active only when no time remains, that is, when the cooldown
		// has run out.
		string active_prefix = remaining_seconds > 0f ? string.Empty : COLOR_ACTIVE;
		string remaining_message = string.Format("{0}Cooldown Time Remaining: {1}", active_prefix, StringDefinitions.build_timer(remaining_seconds, 2));
		string cooldown_display = StringDefinitions.build_timer(cooldown_seconds, 2);

		menu.insert_into_menu(remaining_message);
		menu.insert_into_menu(SEPARATOR);
		menu.insert_into_menu("Default (" + cooldown_display + ")", () =>
		{
			PopupSocialGameDataProtect.CooldownEnd = Main.Date.AddSeconds(cooldown_seconds);
		});
		menu.insert_into_menu("Min", () =>
		{
			// DateTime.MinValue puts the end far in the past, so the remaining time shows as zero.
			PopupSocialGameDataProtect.CooldownEnd = DateTime.MinValue;
		});
		menu.insert_into_menu("0s", () =>
		{
			PopupSocialGameDataProtect.CooldownEnd = Main.Date;
		});
		menu.insert_into_menu("10s", () =>
		{
			PopupSocialGameDataProtect.CooldownEnd = Main.Date.AddSeconds(10.0);
		});
		menu.insert_into_menu("1m", () =>
		{
			PopupSocialGameDataProtect.CooldownEnd = Main.Date.AddSeconds(60.0);
		});
		menu.insert_into_menu("1h", () =>
		{
			PopupSocialGameDataProtect.CooldownEnd = Main.Date.AddSeconds(3600.0);
		});
		menu.insert_into_menu("Max", () =>
		{
			// DateTime.MaxValue puts the end as far ahead as possible. The remaining-time readout
			// then shows a very large value.
			PopupSocialGameDataProtect.CooldownEnd = DateTime.MaxValue;
		});

		open_sub_menu(menu);
	}

	private void on_rate_us_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_rate_us_menu, 0.5f, false);

		// The IsPending entry is coloured when the flag is true. Clicking it flips the live value,
		// not the one shown in the label.
		string toggle_prefix = PopupRateUs.IsPending ? COLOR_ACTIVE : string.Empty;

		menu.insert_into_menu(string.Format("{0}IsPending: {1}", toggle_prefix, PopupRateUs.IsPending), () =>
		{
			PopupRateUs.IsPending = !PopupRateUs.IsPending;
		});

		menu.insert_into_menu("Reset", () =>
		{
			// Do nothing.
		});

		menu.insert_into_menu("Show Now", () =>
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupRateUs>().show(UIShowSource.Untracked);
		});

		menu.insert_into_menu("Variables...", on_rate_us_variables_menu);

		open_sub_menu(menu);
	}
	
	/// <summary>
	/// Shows what controls the card-upgrade notice: the AB feature flag, whether
	/// TutorialUnlockedMultiplayer is complete, and whether the notice is active. Below the
	/// separator are two entries that can be toggled: notice suppression and the active-deck
	/// upgrade flag.
	/// </summary>
	private void on_notice_card_upgrade_available_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_notice_card_upgrade_available_menu, 0.5f, false);

		ABVariableBool feature_variable = ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE;
		string feature_variable_color = ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(feature_variable_color + feature_variable.Name + ": " + feature_variable.Value);

		bool unlocked_multiplayer = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>();
		string unlocked_multiplayer_color = unlocked_multiplayer ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(unlocked_multiplayer_color + "Unlocked Multiplayer: " + unlocked_multiplayer);

		bool notice_active = MonoBehaviourSingleton<NoticeManager>.Instance.is_notice_active(NoticeType.CardUpgradeDeck);
		string notice_active_color = notice_active ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(notice_active_color + "Notice Active: " + notice_active);

		menu.insert_into_menu(SEPARATOR);

		bool new_upgrade_in_active_deck = CardManager.HasNewUpgradeInActiveDeck;
		bool notice_suppressed = MonoBehaviourSingleton<NoticeManager>.Instance.is_notice_suppressed(NoticeType.CardUpgradeDeck);
		// The colouring is reversed compared with the other entries: the label is highlighted when
		// the notice is not suppressed.
		string notice_suppressed_color = notice_suppressed ? string.Empty : COLOR_ACTIVE;
		string notice_suppressed_message = notice_suppressed_color + "Notice Suppressed: " + notice_suppressed;
		string new_upgrade_in_active_deck_color = new_upgrade_in_active_deck ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(notice_suppressed_message, () =>
		{
			// notice_suppressed was captured when the menu was built. Each click writes its
			// opposite, so clicking twice without rebuilding the menu sets the same value twice.
			MonoBehaviourSingleton<NoticeManager>.Instance.set_notice_suppressed(NoticeType.CardUpgradeDeck, !notice_suppressed);
		});
		menu.insert_into_menu(new_upgrade_in_active_deck_color + "Has New Upgrade in Active Deck: " + new_upgrade_in_active_deck, () =>
		{
			// Unlike the suppression toggle, this re-reads HasNewUpgradeInActiveDeck at click
			// time, so every click really flips the current value.
			CardManager.set_new_upgrade_in_active_deck(!CardManager.HasNewUpgradeInActiveDeck);
		});

		open_sub_menu(menu);
	}
	
	/// <summary>
	/// Mirrors the upgrade-notice screen for NoticeType.CardNew. It uses the new-card AB flag and
	/// CardManager's untouched-card flag.
	/// </summary>
	private void on_notice_card_new_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_notice_card_new_menu, 0.5f, false);

		ABVariableBool feature_variable = ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE;
		string feature_variable_color = ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(feature_variable_color + feature_variable.Name + ": " + feature_variable.Value);

		bool unlocked_multiplayer = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>();
		string unlocked_multiplayer_color = unlocked_multiplayer ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(unlocked_multiplayer_color + "Unlocked Multiplayer: " + unlocked_multiplayer);

		bool notice_active = MonoBehaviourSingleton<NoticeManager>.Instance.is_notice_active(NoticeType.CardNew);
		string notice_active_color = notice_active ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(notice_active_color + "Notice Active: " + notice_active);

		menu.insert_into_menu(SEPARATOR);

		bool has_new_untouched_card = CardManager.HasNewUntouchedCard;
		bool notice_suppressed = MonoBehaviourSingleton<NoticeManager>.Instance.is_notice_suppressed(NoticeType.CardNew);
		string notice_suppressed_color = notice_suppressed ? string.Empty : COLOR_ACTIVE;
		string notice_suppressed_message = notice_suppressed_color + "Notice Suppressed: " + notice_suppressed;
		string has_new_untouched_card_color = has_new_untouched_card ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(notice_suppressed_message, () =>
		{
			// As in the upgrade-notice menu, this uses the suppression value captured at build
			// time, not the live one.
			MonoBehaviourSingleton<NoticeManager>.Instance.set_notice_suppressed(NoticeType.CardNew, !notice_suppressed);
		});
		menu.insert_into_menu(has_new_untouched_card_color + "Has New Untouched Card: " + has_new_untouched_card, () =>
		{
			// Reads the untouched-card flag again when clicked, so repeated clicks alternate the
			// value.
			CardManager.set_new_untouched_card(!CardManager.HasNewUntouchedCard);
		});

		open_sub_menu(menu);
	}

	private void on_popup_welcome_back_video_offer_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_popup_welcome_back_video_offer_menu, 0.5f, false);

		open_sub_menu(menu);
	}

	private void on_reroll_welcome_back_video_rewards_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_reroll_welcome_back_video_rewards_menu, 0f, false);
		ExternalOfferManager eom = MonoBehaviourSingleton<ExternalOfferManager>.Instance;

		menu.insert_into_menu("Random", () => { });
		menu.insert_into_menu("Silver Chest", () => { });
		menu.insert_into_menu("Wooden Chest", () => { });
		menu.insert_into_menu("Gold", () => { });
		menu.insert_into_menu("Gems", () => { });
		menu.insert_into_menu("Common Cards", () => { });
		menu.insert_into_menu("Rare Cards", () => { });
		menu.insert_into_menu("Epic Cards", () => { });

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shows the three gates on the upgrades-ready popup in separate groups: the session gate, the
	/// time cooldown and the show-count limit. Each group's entry ending in "..." opens an editor
	/// screen for that value.
	/// </summary>
	private void on_popup_upgrades_ready_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_popup_upgrades_ready_menu, 0.5f, false);

		ABVariableBool feature_variable = ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE;
		string feature_variable_color = ABVariables.TUTORIAL_UPGRADES_READY_UX_ACTIVE.Value ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(feature_variable_color + feature_variable.Name + ": " + feature_variable.Value);

		menu.insert_into_menu(SEPARATOR);

		// Coloured active once Main.Session has reached NextAvailableSession. For example, session
		// 7 with next session 7 is highlighted, and next session 8 is not.
		string next_avaialble_session_color = Main.Session < PopupUpgradesReady.NextAvailableSession ? string.Empty : COLOR_ACTIVE;
		string next_avaialble_session = string.Format("{0}Next Available Session: {1}...", next_avaialble_session_color, PopupUpgradesReady.NextAvailableSession);
		// The 3 shown here is the same offset that the session editor uses for its "Default"
		// choice.
		menu.insert_into_menu("Cooldown Sessions: " + 3);
		menu.insert_into_menu("Current Session: " + Main.Session);
		menu.insert_into_menu(next_avaialble_session, on_popup_upgrades_next_available_session_menu);

		menu.insert_into_menu(SEPARATOR);

		float remaining_seconds = Mathf.Max(0f, (float)(PopupUpgradesReady.CooldownEnd - Main.Date).TotalSeconds);
		string remaining_seconds_color = remaining_seconds > 0f ? string.Empty : COLOR_ACTIVE;
		string remaining_seconds_menu_item = string.Format("{0}Cooldown Time Remaining: {1}...", remaining_seconds_color, StringDefinitions.build_timer(remaining_seconds, 2));
		// 86400 seconds is one day. It matches the default used by the cooldown editor below.
		menu.insert_into_menu("Cooldown Time: " + StringDefinitions.build_timer(86400.0, 2));
		menu.insert_into_menu(remaining_seconds_menu_item, on_popup_upgrades_cooldown_time_remaining_menu);
		
		menu.insert_into_menu(SEPARATOR);

		ABVariableInt show_count_variable = ABVariables.TUTORIAL_UPGRADE_WARNING_SHOW_LIMIT;
		// Highlighted while ShowCount is still below the AB limit. For example, limit 3 with count
		// 2 is highlighted, and count 3 is not.
		string show_count_color = show_count_variable.Value <= PopupUpgradesReady.ShowCount ? string.Empty : COLOR_ACTIVE;
		string show_count_menu_item = string.Format("{0}Show Count: {1}...", show_count_color, PopupUpgradesReady.ShowCount);
		menu.insert_into_menu(show_count_variable.Name + ": " + show_count_variable.Value);
		menu.insert_into_menu(show_count_menu_item, on_popup_upgrades_show_count_menu);

		open_sub_menu(menu);
	}

	/// <summary>
	/// Edits PopupUpgradesReady.NextAvailableSession with fixed values and relative steps. The
	/// steps add to or subtract from the live value each time they are clicked.
	/// </summary>
	private void on_popup_upgrades_next_available_session_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_popup_upgrades_next_available_session_menu, 0.5f, false);

		string active_prefix = Main.Session < PopupUpgradesReady.NextAvailableSession ? string.Empty : COLOR_ACTIVE;
		string remaining_message = string.Format("{0}Next Available Session: {1}", active_prefix, PopupUpgradesReady.NextAvailableSession);
		// Captured when the menu is built. At session 7 the "Default" entry reads "(10)" and sets
		// 10, even if the session changes before the click.
		int default_session = Main.Session + 3;

		menu.insert_into_menu(remaining_message);
		menu.insert_into_menu(SEPARATOR);
		menu.insert_into_menu("Default (" + default_session + ")", () =>
		{
			PopupUpgradesReady.NextAvailableSession = default_session;
		});
		menu.insert_into_menu("Current (" + Main.Session + ")", () =>
		{
			// Reads Main.Session at click time, unlike default_session.
			PopupUpgradesReady.NextAvailableSession = Main.Session;
		});
		menu.insert_into_menu("Min", () =>
		{
			PopupUpgradesReady.NextAvailableSession = int.MinValue;
		});
		menu.insert_into_menu("0", () =>
		{
			PopupUpgradesReady.NextAvailableSession = 0;
		});
		menu.insert_into_menu("Max", () =>
		{
			PopupUpgradesReady.NextAvailableSession = int.MaxValue;
		});
		menu.insert_into_menu("-10", () =>
		{
			PopupUpgradesReady.NextAvailableSession -= 10;
		});
		menu.insert_into_menu("-5", () =>
		{
			PopupUpgradesReady.NextAvailableSession -= 5;
		});
		menu.insert_into_menu("-1", () =>
		{
			PopupUpgradesReady.NextAvailableSession -= 1;
		});
		menu.insert_into_menu("+1", () =>
		{
			PopupUpgradesReady.NextAvailableSession += 1;
		});
		menu.insert_into_menu("+5", () =>
		{
			PopupUpgradesReady.NextAvailableSession += 5;
		});
		menu.insert_into_menu("+10", () =>
		{
			PopupUpgradesReady.NextAvailableSession += 10;
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Same set of cooldown choices as the game-data-protect editor, but applied to
	/// PopupUpgradesReady.CooldownEnd. It uses a fixed one-day default instead of an AB variable.
	/// </summary>
	private void on_popup_upgrades_cooldown_time_remaining_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_popup_upgrades_cooldown_time_remaining_menu, 0.5f, false);

		float remaining_seconds = Mathf.Max(0f, (float)(PopupUpgradesReady.CooldownEnd - Main.Date).TotalSeconds);
		string active_prefix = remaining_seconds > 0f ? string.Empty : COLOR_ACTIVE;
		string remaining_message = string.Format("{0}Cooldown Time Remaining: {1}", active_prefix, StringDefinitions.build_timer(remaining_seconds, 2));
		float cooldown_seconds = 86400f;
		string cooldown_display = StringDefinitions.build_timer(cooldown_seconds, 2);
		
		menu.insert_into_menu(remaining_message);
		menu.insert_into_menu(SEPARATOR);
		menu.insert_into_menu("Default (" + cooldown_display + ")", () =>
		{
			PopupUpgradesReady.CooldownEnd = Main.Date.AddSeconds(cooldown_seconds);
		});
		menu.insert_into_menu("Min", () =>
		{
			PopupUpgradesReady.CooldownEnd = DateTime.MinValue;
		});
		menu.insert_into_menu("0s", () =>
		{
			PopupUpgradesReady.CooldownEnd = Main.Date;
		});
		menu.insert_into_menu("10s", () =>
		{
			PopupUpgradesReady.CooldownEnd = Main.Date.AddSeconds(10.0);
		});
		menu.insert_into_menu("1m", () =>
		{
			PopupUpgradesReady.CooldownEnd = Main.Date.AddSeconds(60.0);
		});
		menu.insert_into_menu("1h", () =>
		{
			PopupUpgradesReady.CooldownEnd = Main.Date.AddSeconds(3600.0);
		});
		menu.insert_into_menu("Max", () =>
		{
			PopupUpgradesReady.CooldownEnd = DateTime.MaxValue;
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Edits PopupUpgradesReady.ShowCount. "Limit" sets the count equal to the AB limit, which
	/// turns the highlight off. Lower values turn it back on.
	/// </summary>
	private void on_popup_upgrades_show_count_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_popup_upgrades_show_count_menu, 0.5f, false);

		ABVariableInt limit = ABVariables.TUTORIAL_UPGRADE_WARNING_SHOW_LIMIT;
		// Uses the same rule as the summary screen: the highlight stays on while the count is
		// below the limit.
		string active_prefix = limit.Value <= PopupUpgradesReady.ShowCount ? string.Empty : COLOR_ACTIVE;
		string show_count_message = string.Format("{0}Show Count: {1}", active_prefix, PopupUpgradesReady.ShowCount);
		
		menu.insert_into_menu(show_count_message);
		menu.insert_into_menu(SEPARATOR);
		menu.insert_into_menu("Limit (" + limit.Value + ")", () =>
		{
			PopupUpgradesReady.ShowCount = limit.Value;
		});
		menu.insert_into_menu("Min", () =>
		{
			PopupUpgradesReady.ShowCount = int.MinValue;
		});
		menu.insert_into_menu("0", () =>
		{
			PopupUpgradesReady.ShowCount = 0;
		});
		menu.insert_into_menu("Max", () =>
		{
			PopupUpgradesReady.ShowCount = int.MaxValue;
		});
		menu.insert_into_menu("-10", () =>
		{
			PopupUpgradesReady.ShowCount -= 10;
		});
		menu.insert_into_menu("-5", () =>
		{
			PopupUpgradesReady.ShowCount -= 5;
		});
		menu.insert_into_menu("-1", () =>
		{
			PopupUpgradesReady.ShowCount -= 1;
		});
		menu.insert_into_menu("+1", () =>
		{
			PopupUpgradesReady.ShowCount += 1;
		});
		menu.insert_into_menu("+5", () =>
		{
			PopupUpgradesReady.ShowCount += 5;
		});
		menu.insert_into_menu("+10", () =>
		{
			PopupUpgradesReady.ShowCount += 10;
		});
		
		open_sub_menu(menu);
	}

	/// <summary>
	/// Read-only dump of the rate-us popup's AB variables and stored state. Where a value in
	/// parentheses follows, it is the live counter to compare against: the current session or the
	/// current win streak.
	/// </summary>
	private void on_rate_us_variables_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_rate_us_variables_menu, 0.5f, false);

		menu.insert_into_menu(string.Format("CooldownDays: {0}", ABVariables.RATE_US_COOLDOWN_DAYS.Value));
		menu.insert_into_menu(string.Format("CooldownSessions: {0}", ABVariables.RATE_US_COOLDOWN_SESSIONS.Value));
		menu.insert_into_menu(string.Format("HasRated: {0}", PopupRateUs.HasRated));
		menu.insert_into_menu(string.Format("IsPending: {0}", PopupRateUs.IsPending));
		menu.insert_into_menu(string.Format("LastDateShown: {0}", PopupRateUs.LastDateShown));
		menu.insert_into_menu(string.Format("LastSessionShown: {0}({1})", PopupRateUs.LastSessionShown, Main.Session));
		menu.insert_into_menu(string.Format("MaxShowing: {0}", ABVariables.RATE_US_MAX_SHOWING.Value));
		menu.insert_into_menu(string.Format("MinSessionLength: {0}", ABVariables.RATE_US_MIN_SESSION_LENGTH_SECONDS.Value));
		menu.insert_into_menu(string.Format("RateUsActive: {0}", ABVariables.RATE_US_RATE_US_ACTIVE.Value));
		menu.insert_into_menu(string.Format("SessionRequirement: {0}({1})", ABVariables.RATE_US_SESSION_REQUIREMENT.Value, Main.Session));
		menu.insert_into_menu(string.Format("ShowCount: {0}", PopupRateUs.ShowCount));
		menu.insert_into_menu(string.Format("Source: {0}", PopupRateUs.Source));
		menu.insert_into_menu(string.Format("WinStreakTrigger: {0}({1})", ABVariables.RATE_US_WIN_STREAK_TRIGGER.Value, Statistics.NumBattleWinStreak));

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists tutorial controls: the skip-button visibility toggle, the name of the current top
	/// tutorial (empty if there is none), and one entry for each of three battle tutorials.
	/// </summary>
	private void on_tutorials_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_tutorials_menu, 0f, false);

		// The label is highlighted while m_show_skip_buttons is true.
		menu.insert_into_menu(string.Format("{0}Show Skip Buttons", m_show_skip_buttons ? COLOR_ACTIVE : string.Empty), toggle_tutorial_skip_buttons);

		TutorialBase top_tutorial = MonoBehaviourSingleton<TutorialManager>.Instance.debug_get_top_tutorial();
		menu.insert_into_menu(string.Format("Current: {0}", top_tutorial != null ? top_tutorial.ClassName : string.Empty));

		menu.insert_into_menu("Complete All Tutorials", () =>
		{
			// Do nothing.
		});
		menu.insert_into_menu("Reset All Tutorials", () =>
		{
			// Do nothing.
		});

		toggle_tutorial_menu_item<TutorialBattle01>(menu);
		toggle_tutorial_menu_item<TutorialBattle02>(menu);
		toggle_tutorial_menu_item<TutorialBattle03>(menu);
		
		open_sub_menu(menu);
	}
	
	/// <summary>
	/// Adds one entry for tutorial type T. The label reads "Reset" followed by the prefab name if
	/// the tutorial is complete, otherwise "Skip".
	/// </summary>
	private void toggle_tutorial_menu_item<T>(FunctionMenu menu)
		where T : TutorialBase
	{
		bool is_tutorial_complete = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<T>();

		menu.insert_into_menu(string.Format("{0} {1}", is_tutorial_complete ? "Reset" : "Skip", UIPrefabReferences.get_name<T>()), () =>
		{
			// Do nothing.
		});
	}

	/// <summary>
	/// Flips the skip-button flag and applies it straight away. The button is shown only if the
	/// flag is on and TutorialManager reports an active tutorial.
	/// </summary>
	private void toggle_tutorial_skip_buttons()
	{
		m_show_skip_buttons = !m_show_skip_buttons;
		// If no tutorial is active, turning the flag on leaves the button hidden, but the flag
		// itself stays on.
		NGUITools.SetActive(m_button_skip, m_show_skip_buttons && MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active());
	}
}
