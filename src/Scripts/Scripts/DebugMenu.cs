/*
 * Builds the in-battle pages of the debug menu as a tree of FunctionMenu pages. Each page method
 * gathers live battle data, adds one labelled entry per item with a lambda for its action, and
 * opens the page with open_sub_menu. Each method that builds a page first reads
 * Main.BattleManager.Battle and steps back with go_back_a_menu when it is null, so a page reached
 * after a battle ends never reads a missing battle. Deck editing keeps its working state in
 * m_deck_to_set, which the set-deck page lists and the slot, card and level pages read and replace
 * one slot at a time. The XP helpers share m_xp_operation, and the spell helpers run as coroutines
 * started on this MonoBehaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DebugMenu : MonoBehaviour
{
	// ----------------------------------------------------------------------
	// Misc Menus
	// ----------------------------------------------------------------------
	private void on_battle_menu()
	{
		// With no battle there is nothing to show, so the page steps back instead of building; the
		// same guard opens every page builder below.
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		// The first argument is this same builder; builders that take arguments instead pass a
		// lambda that calls them again with the same captured values.
		FunctionMenu menu = new FunctionMenu(on_battle_menu, 0.1f);
		// Selecting the version line runs battle.check_game_state_version; the token line below
		// has no action and only displays the value.
		menu.insert_into_menu(string.Format("Game State Version: {0}", battle.GameStateVersion), () => battle.check_game_state_version());
		menu.insert_into_menu(string.Format("Token: {0}", battle.BattleToken));
		menu.insert_into_menu("Event Queue...", on_battle_event_queue_menu);
		menu.insert_into_menu("Disconnect", on_battle_disconnect);
		menu.insert_into_menu("Force Loot Drop", () => { });
		menu.insert_into_menu("Force New Server", on_battle_force_new_server);
		menu.insert_into_menu("Cards...", on_battle_cards_menu);
		menu.insert_into_menu("Socket...", on_battle_socket_menu);
		menu.insert_into_menu("Toggle Mana", () => { });
		menu.insert_into_menu("Toggle Timer", () => { });
		menu.insert_into_menu("Toggle Autoplay", () => { });
		menu.insert_into_menu("Move Hint", () => { });
		menu.insert_into_menu("Move Opponent", select_opponent_unit);
		menu.insert_into_menu("Restart", () => { });
		// These entries are added only for a BattleTutorial, and the pause and resume lambdas
		// capture the cast object, so they keep acting on the battle that was current when this
		// page was built.
		if (battle is BattleTutorial)
		{
			BattleTutorial battle_tutorial = battle as BattleTutorial;
			menu.insert_into_menu("Tutorial Events...", on_tutorial_events_menu);
			menu.insert_into_menu("Tutorial Server Pause", () => { battle_tutorial.pause_server(); });
			menu.insert_into_menu("Tutorial Server Resume", () => { battle_tutorial.resume_server(); });
		}
		menu.insert_into_menu("Units...", on_battle_units_menu);
		menu.insert_into_menu("Show Taunt UX", () => { });
		menu.insert_into_menu("Set Round...", () => { on_set_round_menu(); });
		menu.insert_into_menu("Set Player Mana...", () => { on_set_player_mana_menu(); });
		menu.insert_into_menu("Set Timer...", () => { on_set_timer_menu(); });
		// These actions run as coroutines on this MonoBehaviour, so their steps spread over
		// several frames and stop if this component's GameObject is deactivated or destroyed.
		menu.insert_into_menu("Dragon Wave", () => { StartCoroutine(dragon_wave()); });
		menu.insert_into_menu("Magic Storm", () => { StartCoroutine(magic_storm()); });
		menu.insert_into_menu("WIN GAME", () => { StartCoroutine(win_game()); });
		// One fill page serves both sides; the bool selects the enemy variant.
		menu.insert_into_menu("Fill with Unit...", () => { on_fill_with_unit_menu(false); });
		menu.insert_into_menu("Fill with Enemy Unit...", () => { on_fill_with_unit_menu(true); });
		menu.insert_into_menu("Freeze All Units", () => { StartCoroutine(freeze_all_units_coroutine()); });
		menu.insert_into_menu("Bone Chain", () => { StartCoroutine(bone_chain_coroutine()); });
		menu.insert_into_menu("Spawn All Units", () => { StartCoroutine(spawn_all_units_coroutine()); });
		menu.insert_into_menu("Spawn All Units w/Abilities", () => { StartCoroutine(spawn_all_units_filtered_coroutine(filter_has_display_ability)); });
		menu.insert_into_menu("Clear All Units", () => { });
		open_sub_menu(menu);
	}


	private void on_battle_cards_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_cards_menu, 0f);
		menu.insert_into_menu("Play Card...", () => { on_battle_play_card_menu(false); });
		menu.insert_into_menu("Play Opponent Card...", () => { on_battle_play_card_menu(true); });
		menu.insert_into_menu("Shuffle Cards", () => { });
		menu.insert_into_menu("Set Deck...", on_set_deck_menu);
		menu.insert_into_menu("Flip Tower Card", () => { });
		open_sub_menu(menu);
	}


	/// <summary>
	/// Computes the next value of a cycle that wraps past max_value back to 0: Value 3 with
	/// max_value 3 gives 4, which exceeds the maximum and becomes 0.
	/// </summary>
	private void cycle_ab_variable_int(ABVariableInt variable, int max_value)
	{
		int next = variable.Value + 1;
		if (next > max_value)
		{
			next = 0;
		}
	}


	// ----------------------------------------------------------------------
	// XP menu functions
	// ----------------------------------------------------------------------
	private void execute_xp_operation()
	{
		// Applies the step held in m_xp_operation; each Add case passes its amount as a positive
		// change to the XP resource, and a value with no case does nothing.
		switch (m_xp_operation)
		{
			case XPOperation.Clear:
				break;
			case XPOperation.Add1:
				change_resource_amount(PlayerResourceType.XP, 1);
				break;
			case XPOperation.Add5:
				change_resource_amount(PlayerResourceType.XP, 5);
				break;
			case XPOperation.Add10:
				change_resource_amount(PlayerResourceType.XP, 10);
				break;
			case XPOperation.Add25:
				change_resource_amount(PlayerResourceType.XP, 25);
				break;
			case XPOperation.Add100:
				change_resource_amount(PlayerResourceType.XP, 100);
				break;
			case XPOperation.Add500:
				change_resource_amount(PlayerResourceType.XP, 500);
				break;
			case XPOperation.Add1000:
				change_resource_amount(PlayerResourceType.XP, 1000);
				break;
			case XPOperation.Add2500:
				change_resource_amount(PlayerResourceType.XP, 2500);
				break;
			case XPOperation.Add10000:
				change_resource_amount(PlayerResourceType.XP, 10000);
				break;
			case XPOperation.Add50000:
				change_resource_amount(PlayerResourceType.XP, 50000);
				break;
			case XPOperation.Add100000:
				change_resource_amount(PlayerResourceType.XP, 100000);
				break;
			case XPOperation.Add250000:
				change_resource_amount(PlayerResourceType.XP, 250000);
				break;
			case XPOperation.Add1000000:
				change_resource_amount(PlayerResourceType.XP, 1000000);
				break;
		}
	}


	private void cycle_xp_operation()
	{
		// Advances m_xp_operation one step along the fixed ladder Clear, +1, +5 and so on up to
		// +1000000, then wraps back to Clear; Add100, for example, becomes Add500. This ladder,
		// execute_xp_operation and get_xp_operation_text list the same values, so a new step needs
		// a case in all three.
		switch (m_xp_operation)
		{
			case XPOperation.Clear:
				m_xp_operation = XPOperation.Add1;
				break;
			case XPOperation.Add1:
				m_xp_operation = XPOperation.Add5;
				break;
			case XPOperation.Add5:
				m_xp_operation = XPOperation.Add10;
				break;
			case XPOperation.Add10:
				m_xp_operation = XPOperation.Add25;
				break;
			case XPOperation.Add25:
				m_xp_operation = XPOperation.Add100;
				break;
			case XPOperation.Add100:
				m_xp_operation = XPOperation.Add500;
				break;
			case XPOperation.Add500:
				m_xp_operation = XPOperation.Add1000;
				break;
			case XPOperation.Add1000:
				m_xp_operation = XPOperation.Add2500;
				break;
			case XPOperation.Add2500:
				m_xp_operation = XPOperation.Add10000;
				break;
			case XPOperation.Add10000:
				m_xp_operation = XPOperation.Add50000;
				break;
			case XPOperation.Add50000:
				m_xp_operation = XPOperation.Add100000;
				break;
			case XPOperation.Add100000:
				m_xp_operation = XPOperation.Add250000;
				break;
			case XPOperation.Add250000:
				m_xp_operation = XPOperation.Add1000000;
				break;
			case XPOperation.Add1000000:
				m_xp_operation = XPOperation.Clear;
				break;
		}
	}


	private string get_xp_operation_text()
	{
		// Gives the label for the current step. Clear carries a leading bracketed tag in the same
		// form as the colour prefixes used elsewhere, and any value without a case yields an empty
		// string.
		switch (m_xp_operation)
		{
			case XPOperation.Clear:
				return "[BB0000]Clear";
			case XPOperation.Add1:
				return "+1";
			case XPOperation.Add5:
				return "+5";
			case XPOperation.Add10:
				return "+10";
			case XPOperation.Add25:
				return "+25";
			case XPOperation.Add100:
				return "+100";
			case XPOperation.Add500:
				return "+500";
			case XPOperation.Add1000:
				return "+1000";
			case XPOperation.Add2500:
				return "+2500";
			case XPOperation.Add10000:
				return "+10000";
			case XPOperation.Add50000:
				return "+50000";
			case XPOperation.Add100000:
				return "+100000";
			case XPOperation.Add250000:
				return "+250000";
			case XPOperation.Add1000000:
				return "+1000000";
		}

		return string.Empty;
	}

	private void toggle_has_shown_secondary_battle_mode_unlocked_effect()
	{
		// This flag is static on ScreenHome, so flipping it affects the class as a whole rather
		// than one screen instance.
		ScreenHome.HasShownSecondaryBattleModeUnlockedEffect = !ScreenHome.HasShownSecondaryBattleModeUnlockedEffect;
	}

	private void toggle_has_tried_to_show_secondary_battle_button_unlocked_effect_since_screen_show()
	{
		// Unlike the flag above, this is an instance property, so it is flipped on the ScreenHome
		// instance that ScreenManager returns.
		ScreenHome screen_home = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>();
		screen_home.HasTriedToShowSecondaryBattleModeUnlockedEffectSinceScreenShow = !screen_home.HasTriedToShowSecondaryBattleModeUnlockedEffectSinceScreenShow;
	}

	// ----------------------------------------------------------------------
	// Battle menu functions
	// ----------------------------------------------------------------------
	private void on_battle_play_card_menu(bool is_opponent)
	{
		// This is the first of three chained pages for playing a card. This page picks a card
		// type, the next lists cards of that type, and the last lists levels, with is_opponent
		// passed through every step to select_card.
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(() => { on_battle_play_card_menu(is_opponent); }, 0f);
		menu.insert_into_menu("Spells...", () => { on_battle_play_card_menu(is_opponent, CardType.Spell); });
		menu.insert_into_menu("Units...", () => { on_battle_play_card_menu(is_opponent, CardType.Unit); });
		menu.insert_into_menu("Tower Abilities...", () => { on_battle_play_card_menu(is_opponent, CardType.Tower); });
		open_sub_menu(menu);
	}


	private void on_battle_play_card_menu(bool is_opponent, CardType card_type)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(() => { on_battle_play_card_menu(is_opponent, card_type); }, 0f);
		// Only definitions of the chosen type that have a non-empty English name are listed, since
		// that name becomes the entry label; the loop below orders them by it.
		IEnumerable<KeyValuePair<string, CardDefinitionExternalBase>> card_definitions = from x in Main.CardManager.DefinitionsExternal
																					 where x.Value.CardType == card_type && string.IsNullOrEmpty(x.Value.EnglishName) == false
																					 select x;
		foreach (KeyValuePair<string, CardDefinitionExternalBase> card_definition in from x in card_definitions orderby x.Value.EnglishName select x)
		{
			CardDefinitionExternalBase card = card_definition.Value;
			menu.insert_into_menu(string.Format("{0}...", card.EnglishName), () => { on_battle_play_card_menu(is_opponent, card); });
		}
		open_sub_menu(menu);
	}


	private void on_battle_play_card_menu(bool is_opponent, CardDefinitionExternalBase card)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(() => { on_battle_play_card_menu(is_opponent, card); }, 0f);
		menu.insert_into_menu(card.EnglishName);
		// Lists levels 1 through MaxLevel inclusive. A MaxLevel of 3 gives Lvl 1, Lvl 2 and Lvl 3,
		// and a MaxLevel below 1 leaves only the name line.
		for (int card_level = 1; card_level <= card.MaxLevel; ++card_level)
		{
			// The copy is required because a for-loop variable is shared by all iterations;
			// without it every lambda would read the value left after the loop, MaxLevel + 1.
			int level = card_level;
			menu.insert_into_menu(string.Format("Lvl {0}", level), () => { select_card(is_opponent, card, level); });
		}
		open_sub_menu(menu);
	}


	private void on_battle_socket_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_socket_menu, 0.5f);
		SocketIOAdapterBase socket_adapter = battle.SocketAdapter;
		menu.insert_into_menu(string.Format("Queued Events: {0}", socket_adapter.EventQueue.Count), on_battle_socket_event_queue_menu);
		// Prefixes the Drop Events label with COLOR_ACTIVE while the adapter's DebugDropEvents
		// flag is on; otherwise the prefix is empty and the label shows plainly.
		string drop_events_color = socket_adapter.DebugDropEvents ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(string.Format("{0}Drop Events", drop_events_color), () => { });
		open_sub_menu(menu);
	}


	private void on_battle_socket_event_queue_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_socket_event_queue_menu, 0.5f);
		SocketIOAdapterBase socket_adapter = battle.SocketAdapter;
		// Entries here are numbered from 1, so the first queued event reads "1: name"; the unit
		// action queue page numbers from 0.
		for (int event_index = 0; event_index < socket_adapter.EventQueue.Count; ++event_index)
		{
			menu.insert_into_menu(string.Format("{0}: {1}", event_index + 1, socket_adapter.EventQueue[event_index].EventName));
		}
		open_sub_menu(menu);
	}


	private void on_battle_units_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_units_menu, 0f);
		menu.insert_into_menu("Time Scale: " + WorldObjectManager.TimeScale.ToString(), () => { });
		UnitManager unit_manager = Main.BattleManager.Battle.UnitManager;
		// Adds one entry per spawned unit in the order SpawnedUnits enumerates. Enemy-owned units
		// get COLOR_ENEMY, and every other owner, not only the local player, gets COLOR_LOCAL.
		foreach (KeyValuePair<int, UnitBase> unit_pair in unit_manager.SpawnedUnits)
		{
			UnitBase unit = unit_pair.Value;
			string unit_color = (unit.Owner.BattlePlayerType == BattlePlayerType.Enemy) ? COLOR_ENEMY : COLOR_LOCAL;
			menu.insert_into_menu(string.Format("{0}{1}: {2}", unit_color, unit.InstanceID, unit.Name), () => { on_battle_unit_menu(unit); });
		}
		open_sub_menu(menu);
	}


	private void on_battle_unit_menu(UnitBase unit)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		// The lines below are formatted from the unit's values at the moment this page is built.
		FunctionMenu menu = new FunctionMenu(() => { on_battle_unit_menu(unit); }, 0.5f);
		string unit_color = (unit.Owner.BattlePlayerType == BattlePlayerType.Enemy) ? COLOR_ENEMY : COLOR_LOCAL;
		menu.insert_into_menu(string.Format("{0}{1}: {2}", unit_color, unit.InstanceID, unit.Name));
		menu.insert_into_menu(string.Format("Attack Count: {0}", unit.AttackCount));
		menu.insert_into_menu(string.Format("HP: {0} / {1}", unit.CurrentHP, unit.MaxHP));
		menu.insert_into_menu(string.Format("DMG: {0} + {1}", unit.AttackDamageBase, unit.AttackDamageBonus));
		menu.insert_into_menu(string.Format("Moves: {0} / {1}", unit.MoveCount, unit.MoveCountOrig));
		menu.insert_into_menu(string.Format("Move Range: {0}", unit.MoveRange));
		// The position is shown column first, then row.
		menu.insert_into_menu(string.Format("Pos: {0}, {1}", unit.BoardPosition.Col, unit.BoardPosition.Row));
		// Status effects are joined with "|", so two effects A and B show as "Status: A|B", and a
		// unit with none shows "Status: ".
		menu.insert_into_menu(string.Format("Status: {0}", string.Join("|", (from x in unit.StatusEffects select x.ToString()).ToArray())));
		// The action-queue count line doubles as the link to that queue's page.
		menu.insert_into_menu(string.Format("Action Queue: {0}", unit.ActionQueue.Count), () => { on_battle_unit_action_queue_menu(unit); });
		menu.insert_into_menu("Set Health Full", () => { });
		menu.insert_into_menu("Set Health 1", () => { });
		menu.insert_into_menu("Set Health Uber", () => { });
		open_sub_menu(menu);
	}


	private void on_battle_unit_action_queue_menu(UnitBase unit)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(() => { on_battle_unit_action_queue_menu(unit); }, 0.5f);
		for (int action_index = 0; action_index < unit.ActionQueue.Count; ++action_index)
		{
			UnitActionBase action = unit.ActionQueue[action_index];
			// Each UnitActionBase is passed to on_battle_event_menu, which takes a
			// BattleEventBase, so actions open the same detail page as queued battle events;
			// numbering here starts at 0.
			menu.insert_into_menu(string.Format("{0}: {1}", action_index, action.Name), () => { on_battle_event_menu(action); });
		}
		open_sub_menu(menu);
	}


	private void on_set_round_menu()
	{
		Battle battle = Main.BattleManager.Battle;

		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_round_menu, 0f);

		// Offers rounds 1 through 10 inclusive; turn is a per-iteration copy, so any lambda that
		// captures it sees its own round.
		int max_round = 10;
		for (int i = 1; i <= max_round; i++)
		{
			int turn = i;
			menu.insert_into_menu(turn.ToString(), () => {  });
		}

		open_sub_menu(menu);
	}

	private void on_set_timer_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_timer_menu, 0f);

		menu.insert_into_menu("10s", () => {  });

		menu.insert_into_menu("30s", () => { });

		menu.insert_into_menu("1m", () => { });

		menu.insert_into_menu("5m", () => { });

		menu.insert_into_menu("10m", () => { });

		menu.insert_into_menu("1h", () => { });

		open_sub_menu(menu);
	}

	private void on_set_max_rounds_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_max_rounds_menu, 0f);

		menu.insert_into_menu("1", () => { });

		menu.insert_into_menu("5", () => { });

		menu.insert_into_menu("10", () => { });

		menu.insert_into_menu("25", () => { });

		menu.insert_into_menu("50", () => { });

		menu.insert_into_menu("100", () => { });

		open_sub_menu(menu);
	}

	private void on_set_player_mana_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_player_mana_menu, 0f);

		int max_mana = 10;
		// Offers 0 through 10 inclusive, which makes eleven entries, so zero mana is selectable.
		for (int mana = 0; mana <= max_mana; mana++)
		{
			menu.insert_into_menu(mana.ToString(), () => {  });
		}

		open_sub_menu(menu);
	}


	private void on_tutorial_events_menu()
	{
		// The cast yields null both when no battle exists and when the battle is not a tutorial,
		// so the page steps back in either case.
		BattleTutorial battle = Main.BattleManager.Battle as BattleTutorial;

		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_tutorial_events_menu, 0f);
		for (int battle_event_index = 0; battle_event_index < battle.TutorialEvents.Count; ++battle_event_index)
		{
			TutorialEvent tutorial_event = battle.TutorialEvents[battle_event_index];

			// Events with a display limit other than the two cases below stay ready and always
			// read Reset. For Once, any RoundShown of 0 or more is ready. For OncePerTurn,
			// RoundShown must reach the current round, so RoundShown -1 with Round 3 is not ready
			// and reads Skip.
			bool is_trigger_ready = true;
			switch (tutorial_event.Trigger.DisplayLimit)
			{
				case TutorialEventDisplayLimit.Once:
					is_trigger_ready = tutorial_event.RoundShown >= 0;
					break;
				case TutorialEventDisplayLimit.OncePerTurn:
					is_trigger_ready = tutorial_event.RoundShown >= battle.Round;
					break;
			}

			// The label is Reset when the event is ready and Skip otherwise, followed by the event
			// ID; choosing it calls toggle_tutorial_event.
			menu.insert_into_menu(string.Format("{0} {1}", is_trigger_ready ? "Reset" : "Skip", tutorial_event.ID),
				() => { toggle_tutorial_event(tutorial_event); });
		}
		open_sub_menu(menu);
	}


	private void on_battle_force_new_server()
	{
		close_popup_list();
	}


	private void on_set_deck_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_deck_menu, 0f);
		// Adds one entry per slot of m_deck_to_set; index is a per-iteration copy, so each entry
		// opens its own slot.
		for (int card_index = 0; card_index < m_deck_to_set.Length; ++card_index)
		{
			CardReferenceBase card = m_deck_to_set[card_index];
			int index = card_index;
			menu.insert_into_menu(string.Format("[{0}] {1} L{2}...", card.BaseID, card.EnglishName, card.Level), () => { on_modify_deck_selection_menu(index); });
		}
		menu.insert_into_menu("Set", () => { });
		open_sub_menu(menu);
	}


	private void on_modify_deck_selection_menu(int index)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(() => { on_modify_deck_selection_menu(index); }, 0f);
		CardReferenceBase card = m_deck_to_set[index];
		// Both the header line and Change Card open the card picker for this slot.
		menu.insert_into_menu(string.Format("[{0}] {1} L{2}", card.BaseID, card.EnglishName, card.Level), () => { on_change_card_menu(index); });
		menu.insert_into_menu("Change Card...", () => { on_change_card_menu(index); });
		menu.insert_into_menu("Change Level...", () => { on_change_card_level_menu(index); });
		open_sub_menu(menu);
	}


	private void on_change_card_menu(int index)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(() => { on_change_card_menu(index); }, 0f);
		// The picker offers only inventory-visible definitions of the same kind as the slot: tower
		// definitions for a tower slot and non-tower ones otherwise. This picker therefore never
		// switches a slot between tower and non-tower cards.
		bool is_tower = m_deck_to_set[index] is CardReferenceTower;
		foreach (CardDefinitionExternalBase definition in Main.CardManager.DefinitionsExternal.Values)
		{
			bool is_definition_tower = definition.CardType == CardType.Tower;
			if ((definition.ShowInInventory == true) && (is_tower == is_definition_tower))
			{
				// Skips any definition whose BaseID is already in the deck, including the slot's
				// own card, so a pick never puts a duplicate into m_deck_to_set.
				if (Array.Exists(m_deck_to_set, (CardReferenceBase card) => (card.BaseID == definition.BaseID)) == true)
				{
					continue;
				}

				string base_id = definition.BaseID;
				// Carries the slot's current level over, clamped into the range 1 to the new
				// definition's MaxLevel. Level 7 moving onto a card with MaxLevel 5 becomes 5, and
				// level 0 becomes 1.
				int level = Mathf.Clamp(m_deck_to_set[index].Level, 1, definition.MaxLevel);
				// Choosing replaces the slot with a fresh reference from the card manager, then
				// steps back one page to the slot view.
				menu.insert_into_menu(string.Format("[{0}] {1}", definition.BaseID, definition.EnglishName), () => { m_deck_to_set[index] = Main.CardManager.get_card_reference(base_id, level); go_back_a_menu(); });
			}
		}
		open_sub_menu(menu);
	}


	private void on_change_card_level_menu(int index)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(() => { on_change_card_level_menu(index); }, 0f);

		// card is read once before the loop, so every level entry rebuilds a reference with this
		// card's BaseID; the levels run from 1 to its MaxLevel.
		CardReferenceBase card = m_deck_to_set[index];
		for (int card_level = 1; card_level <= card.MaxLevel; ++card_level)
		{
			int level = card_level;
			menu.insert_into_menu(level.ToString(), () => { m_deck_to_set[index] = Main.CardManager.get_card_reference(card.BaseID, level); go_back_a_menu(); });
		}
		open_sub_menu(menu);
	}


	private void on_battle_event_menu(BattleEventBase battle_event)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}
		FunctionMenu menu = new FunctionMenu(() => { on_battle_event_menu(battle_event); }, 0f);
		menu.insert_into_menu(string.Format("{0}: {1}", battle_event.ID, battle_event.Name));
		menu.insert_into_menu(string.Format("{0}", battle_event.State));
		// Joins each dependency's ToString with commas; an event with no dependencies shows "Deps:
		// ".
		menu.insert_into_menu("Deps: " + string.Join(", ", (from x in battle_event.Dependencies select x.ToString()).ToArray()));
		menu.insert_into_menu("Cancel", () => { cancel_battle_event(battle_event); });
		open_sub_menu(menu);
	}

	private void cancel_battle_event(BattleEventBase battle_event)
	{
		// Cancels the event, then steps back off its detail page.
		battle_event.cancel();
		go_back_a_menu();
	}

	private void on_battle_event_queue_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_event_queue_menu, 0.5f);

		BattleActionManager bam = Main.BattleManager.Battle.ActionManager;
		// Events come from the action manager's debug_get_events and are listed by ID and name;
		// each one opens the same detail page used for unit actions.
		List<BattleEventBase> battle_events = bam.debug_get_events();
		for (int action_index = 0; action_index < battle_events.Count; ++action_index)
		{
			BattleEventBase battle_event = battle_events[action_index];
			menu.insert_into_menu(string.Format("{0}: {1}", battle_event.ID, battle_event.Name),
				() => { on_battle_event_menu(battle_event); });
		}
		open_sub_menu(menu);
	}


	private void on_battle_disconnect()
	{
		// Expects Battle to be non-null here, as it was when the battle page offering this entry
		// was built; the quit is tagged DebugDisconnect before the popup closes.
		Main.BattleManager.Battle.quit_battle(BattleQuitSource.DebugDisconnect);
		close_popup_list();
	}


	// ----------------------------------------------------------------------
	// Battle utility
	// ----------------------------------------------------------------------
	private void select_card(bool is_opponent, CardDefinitionExternalBase card_definition, int level)
	{
		// Acts only while ScreenBattle is active; otherwise nothing happens and the popup stays
		// open.
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenBattle>() == true)
		{
			CardReferenceBase card_reference = Main.CardManager.get_card_reference(card_definition.BaseID, level);
			close_popup_list();
		}
	}


	private void select_opponent_unit()
	{
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenBattle>() == true)
		{
			close_popup_list();
		}
	}


	private void toggle_tutorial_event(TutorialEvent tutorial_event)
	{
		Battle battle = Main.BattleManager.Battle;

		// A negative RoundShown becomes the current round, and any other value becomes -1; -1 with
		// Round 4, for example, becomes 4. For Once events this flips the page label between Skip
		// and Reset.
		tutorial_event.RoundShown = (tutorial_event.RoundShown < 0) ? battle.Round : -1;
	}


	// ----------------------------------------------------------------------
	// Battle spell coroutines
	// ----------------------------------------------------------------------
	private IEnumerator dragon_wave()
	{
		Battle battle = Main.BattleManager.Battle;

		// Fetches one spell reference with a fixed base ID and level and reuses it for every cast.
		CardReferenceSpell card = Main.CardManager.get_card_reference("S1020", 9) as CardReferenceSpell;
		// Casts five times at positions (0,0) through (0,4) with a quarter-second wait after each,
		// so the wave spans about 1.25 seconds including the final wait.
		for (int i = 0; i < 5; ++i)
		{
			Main.BattleManager.Battle.play_card(card, new IntVector2(0, i), false, true);
			yield return wait_seconds_coroutine(0.25f);
		}
	}


	private IEnumerator magic_storm()
	{
		Battle battle = Main.BattleManager.Battle;
		UnitBase enemy_tower = null;

		CardReferenceSpell card = Main.CardManager.get_card_reference("S1001", 11) as CardReferenceSpell;
		// Recasts every quarter second until the battle reaches BattleEnding or a later state. The
		// loop check reads the battle captured at the start, while the casts go through
		// Main.BattleManager.Battle.
		while (battle != null && (battle.BattleState < BattleState.BattleEnding))
		{
			// The enemy tower is looked up on the first pass and then reused, so every cast
			// targets that same unit's current position.
			if (enemy_tower == null)
			{
				enemy_tower = Main.BattleManager.Battle.UnitManager.get_tower(BattlePlayerType.Enemy);
			}
			Main.BattleManager.Battle.play_card(card, enemy_tower.BoardPosition, false, true);
			yield return wait_seconds_coroutine(0.25f);
		}
	}
}
