/*
 * Builds debug sub-menus for an active battle and for card, chest and clan data, and runs
 * coroutines that place units on the board. Most menu methods create a FunctionMenu whose first
 * argument calls the same method again, fill it with labelled entries and hand it to
 * open_sub_menu. An entry either opens a deeper menu, calls a manager singleton, or starts a
 * coroutine on this MonoBehaviour. The board coroutines walk a 7-column by 5-row grid and send
 * each tile through try_spawn_unit. After each successful play they pause half a second of
 * unscaled time with wait_seconds_coroutine. They read Main.BattleManager.Battle and
 * Main.CardManager, so they assume a battle is running and card definitions are loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class DebugMenu : MonoBehaviour
{
    #region Units

    /// <summary>
    /// Lists every unit card that has an English name, sorted alphabetically, and each entry fills
    /// the board with that card for the chosen side. With no active battle it steps back a menu
    /// instead of opening the list.
    /// </summary>
    private void on_fill_with_unit_menu(bool is_opponent)
    {
        Battle battle = Main.BattleManager.Battle;

        if (battle == null)
        {
            go_back_a_menu();
            return;
        }

        // The rebuild lambda captures is_opponent, so reopening this menu keeps the same side.
        FunctionMenu menu = new FunctionMenu(() => on_fill_with_unit_menu(is_opponent));

        // 40 is only an initial capacity; the list grows past it.
        List<CardDefinitionExternalBase> definitions = new List<CardDefinitionExternalBase>(40);
        Dictionary<string, CardDefinitionExternalBase> dictionary = Main.CardManager.DefinitionsExternal;

        foreach (KeyValuePair<string, CardDefinitionExternalBase> kvp in dictionary)
        {
            // Definitions without an English name are dropped here, so the sort comparer below
            // never sees a null name.
            if ((kvp.Value.CardType == CardType.Unit) && !string.IsNullOrEmpty(kvp.Value.EnglishName))
            {
                definitions.Add(kvp.Value);
            }
        }

        // String.CompareTo uses the current culture's rules, so the order can differ between
        // locales.
        definitions.Sort((CardDefinitionExternalBase x, CardDefinitionExternalBase y) => x.EnglishName.CompareTo(y.EnglishName));

        for (int i = 0; i < definitions.Count; i++)
        {
            // A loop-local copy gives each lambda its own card rather than a shared loop variable.
            CardDefinitionExternalBase card = definitions[i];

            // The coroutine belongs to this component, so deactivating or destroying its
            // GameObject stops the fill partway.
            menu.insert_into_menu(card.EnglishName, () => StartCoroutine(fill_with_unit_coroutine(card.BaseID, is_opponent)));
        }

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Tries the level 1 card on every tile, column by column and top row first, for 7 × 5 = 35
    /// attempts. It waits only after a successful spawn, so occupied or refused tiles are skipped
    /// without delay.
    /// </summary>
    private IEnumerator fill_with_unit_coroutine(string unit_id, bool is_opponent)
    {
        CardReferenceBase card = Main.CardManager.get_card_reference(unit_id, 1);

        IntVector2 position = new IntVector2(0, 0);

        // cool runs over the 7 columns and row over the 5 rows, which matches the deployment
        // column indices 0 and 6 checked in try_spawn_unit.
        for (int cool = 0; cool < 7; cool++)
        {
            for (int row = 0; row < 5; row++)
            {
                position.Row = row;
                position.Col = cool;

                if (try_spawn_unit(card, position, is_opponent))
                {
                    yield return wait_seconds_coroutine(0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the tile passes the deployment rule, holds no unit, and
    /// battle.play_card reports PlayerActionError.None. Row 2 is treated as the deployment row. On
    /// it the opponent may not spawn in converted column 0 and the local side may not spawn in
    /// converted column 6; every other row allows both sides.
    /// </summary>
    private bool try_spawn_unit(CardReferenceBase card, IntVector2 position, bool is_opponent)
    {
        const int LEFT_DEPLOYMENT_INDEX = 0;
        const int RIGHT_DEPLOYMENT_INDEX = 6;

        // The deployment check compares the column after the board manager's inversion conversion,
        // not position.Col itself.
        int deployment_column_index = MonoBehaviourSingleton<BoardManager>.Instance.convert_board_index_for_inversion(position.Col);
        bool is_deployment_zone = position.Row == 2;
        // && binds tighter than ||, so this reads as !deployment || (A && B). Example: local side,
        // row 2, converted column 6 gives (true && false), so the spawn is refused without
        // touching the battle.
        bool allow_spawn = !is_deployment_zone ||
            (!is_opponent || deployment_column_index != LEFT_DEPLOYMENT_INDEX) &&
            (is_opponent || deployment_column_index != RIGHT_DEPLOYMENT_INDEX);

        if (allow_spawn)
        {
            Battle battle = Main.BattleManager.Battle;

            UnitBase current_unit = battle.UnitManager.get_unit(position);

            // The null check comes first, and && short-circuits, so play_card is never called on
            // an occupied tile.
            allow_spawn = (current_unit == null) && (battle.play_card(card, position, false, true, is_opponent) == PlayerActionError.None);
        }

        return allow_spawn;
    }

    /// <summary>
    /// Measures the wait with Time.unscaledTime, so the pause still ends while Time.timeScale is 0.
    /// It yields once per frame until the deadline. A zero or negative duration finishes at once
    /// without yielding.
    /// </summary>
    private static IEnumerator wait_seconds_coroutine(float seconds)
    {
        float wait_end = Time.unscaledTime + seconds;

        while (Time.unscaledTime < wait_end)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Plays one fixed card at level 1 onto every tile that holds a non-tower unit, scanning the
    /// same 35 tiles in column order. is_opponent is true when the unit's owner is the local
    /// player, so the card is played for the side opposite the unit's owner.
    /// </summary>
    private IEnumerator freeze_all_units_coroutine()
    {
        Battle battle = Main.BattleManager.Battle;

        CardReferenceBase card = Main.CardManager.get_card_reference("S1007", 1);

        IntVector2 position = new IntVector2(0, 0);

        for (int cool = 0; cool < 7; cool++)
        {
            for (int row = 0; row < 5; row++)
            {
                position.Row = row;
                position.Col = cool;

                UnitBase unit = battle.UnitManager.get_unit(position);

                // The null check guards the UnitType and Owner reads. Towers are skipped before
                // play_card is tried.
                if ((unit != null) && (unit.UnitType != UnitType.Tower) &&
                    (battle.play_card(card, position, false, true, (unit.Owner.BattlePlayerType == BattlePlayerType.Local)) == PlayerActionError.None))
                {
                    yield return wait_seconds_coroutine(0.5f);
                }
            }
        }
    }

    /// <summary>
    /// After a half-second pause, spawns the fixed unit at each BONE_CHAIN_SPAWN_DATA entry for
    /// that entry's side. It then makes the unit at column 3, row 1 attack the unit at column 3,
    /// row 0.
    /// </summary>
    private IEnumerator bone_chain_coroutine()
    {
        Battle battle = Main.BattleManager.Battle;

        yield return wait_seconds_coroutine(0.5f);

        BoardManager board_manager = MonoBehaviourSingleton<BoardManager>.Instance;

        CardReferenceBase bone_blaster = Main.CardManager.get_card_reference("U1031", 1);

        IntVector2 position = new IntVector2(0, 0);

        for (int i = 0; i < BONE_CHAIN_SPAWN_DATA.Length; i++)
        {
            BoneChainSpawnData spawn_data = BONE_CHAIN_SPAWN_DATA[i];

            // Spawn data columns go through the inversion conversion; rows are used as given.
            position.Col = board_manager.convert_board_index_for_inversion(spawn_data.Col);
            position.Row = spawn_data.Row;

            if (try_spawn_unit(bone_blaster, position, spawn_data.IsOpponent))
            {
                yield return wait_seconds_coroutine(0.5f);
            }
        }

        // Column 3 is the middle of columns 0 to 6. It is used for both the attacker and the
        // target without inversion conversion.
        position.Col = 3;
        position.Row = 1;

        UnitBase attacker = battle.UnitManager.get_unit(position);

        const int FORWARD_ENEMY_TOWER_ROW = 0;

        position.Row = FORWARD_ENEMY_TOWER_ROW;

        UnitBase target = battle.UnitManager.get_unit(position);

        battle.attack_unit(attacker, target, false);
    }

    /// <summary>
    /// A filter that accepts every definition; spawn_all_units_coroutine passes it to spawn every
    /// unit card.
    /// </summary>
    private bool identity(CardDefinitionExternalBase card_definition)
    {
        return true;
    }

    /// <summary>
    /// Accepts a definition only when its asset info lists at least one display ability. Its
    /// signature matches the filter parameter of spawn_all_units_filtered_coroutine.
    /// </summary>
    private bool filter_has_display_ability(CardDefinitionExternalBase card_definition)
    {
        return card_definition.AssetInfo.DisplayAbilities.Length > 0;
    }

    /// <summary>
    /// Returns the filtered coroutine's enumerator directly, so this method has no yield of its
    /// own.
    /// </summary>
    private IEnumerator spawn_all_units_coroutine()
    {
        return spawn_all_units_filtered_coroutine(identity);
    }

    /// <summary>
    /// Collects level 1 references for every named unit definition that passes the filter, sorts
    /// them by English name, and places them one per tile, walking the 35 tiles row by row. The
    /// next card is taken only after the current one is placed, so a refused tile is passed over
    /// with the same card. The walk ends when the cards run out or the tiles do. Candidates beyond
    /// what fits are never placed.
    /// </summary>
    private IEnumerator spawn_all_units_filtered_coroutine(System.Func<CardDefinitionExternalBase, bool> filter)
    {
        List<CardReferenceBase> cards = new List<CardReferenceBase>(40);
        Dictionary<string, CardDefinitionExternalBase> definitions = Main.CardManager.DefinitionsExternal;

        foreach (KeyValuePair<string, CardDefinitionExternalBase> kvp in definitions)
        {
            if ((kvp.Value.CardType == CardType.Unit) && !string.IsNullOrEmpty(kvp.Value.EnglishName) &&
                filter(kvp.Value))
            {
                cards.Add(Main.CardManager.get_card_reference(kvp.Key, 1));
            }
        }

        // Sorting uses the references' EnglishName. Names were checked non-empty on the
        // definitions above.
        cards.Sort((CardReferenceBase x, CardReferenceBase y) => x.EnglishName.CompareTo(y.EnglishName));

        Battle battle = Main.BattleManager.Battle;

        yield return wait_seconds_coroutine(0.5f);

        int row = 0;
        int col = 0;

        BoardManager board_manager = MonoBehaviourSingleton<BoardManager>.Instance;

        IntVector2 position = new IntVector2(0, 0);

        // 35 is 7 columns × 5 rows.
        int tile_total = 35;
        int card_index = 0;

        for (int tile_index = 0; tile_index < tile_total; tile_index++)
        {
            position.Row = row;
            position.Col = board_manager.convert_board_index_for_inversion(col);

            // Always plays for the local side, so try_spawn_unit refuses converted column 6 on row
            // 2.
            if (try_spawn_unit(cards[card_index], position, false))
            {
                card_index++;

                // Checking before the wait ends the coroutine right after the last placement
                // instead of pausing once more.
                if (card_index >= cards.Count)
                {
                    break;
                }

                yield return wait_seconds_coroutine(0.5f);
            }

            // Walks row by row: col wraps from 6 to 0 and bumps row. For example, tile_index 8 is
            // row 1, column 1.
            col++;
            if (col >= 7)
            {
                col = 0;
                row++;
            }
        }
    }

    #endregion

    #region Cards

    /// <summary>
    /// Top card menu linking to the award amounts, the upgrade picker, the asset check and the
    /// per-card inventory list.
    /// </summary>
    private void on_cards_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_cards_menu);

        menu.insert_into_menu("Add All...", on_inventory_add_menu);
        menu.insert_into_menu("Unlock All", () => {});
        menu.insert_into_menu("Upgrade...", on_upgrade_select_card_menu);
        menu.insert_into_menu("Verify Assets", verify_card_assets);
        menu.insert_into_menu("Inventory...", on_card_inventory_menu);

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Each entry passes a fixed amount to inventory_award_all.
    /// </summary>
    private void on_inventory_add_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_inventory_add_menu);

        menu.insert_into_menu("+1", () => inventory_award_all(1));
        menu.insert_into_menu("+10", () => inventory_award_all(10));
        menu.insert_into_menu("+100", () => inventory_award_all(100));
        menu.insert_into_menu("+1000", () => inventory_award_all(1000));
        menu.insert_into_menu("+10000", () => inventory_award_all(10000));

        open_sub_menu(menu, true);
    }

    private void inventory_award_all(int amount)
    {
        Dictionary<string, CardInventory> d = Main.CardManager.Inventory;

        foreach (KeyValuePair<string, CardInventory> kvp in d)
        {

        }
    }

    /// <summary>
    /// Lists inventory cards marked ShowInInventory, sorted by English name, and each entry opens a
    /// level picker for that card.
    /// </summary>
    private void on_upgrade_select_card_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_upgrade_select_card_menu, 0.1f);

        List<CardInventory> inventory_items = (from x in Main.CardManager.Inventory select x.Value).Where(x => x.Card.ShowInInventory).ToList();

        inventory_items.Sort(
                (CardInventory x, CardInventory y) => x.Card.EnglishName.CompareTo(y.Card.EnglishName));

        for (int i = 0; i < inventory_items.Count; i++)
        {
            CardInventory card_inventory = inventory_items[i];

            // Cards already at MaxLevel get no entry, so the level picker never opens with an
            // empty range.
            if (card_inventory.Level < card_inventory.MaxLevel)
            {
                string title = string.Format("[{0}] {1}", card_inventory.ID, card_inventory.Card.EnglishName);

                menu.insert_into_menu(title, () => on_upgrade_select_level_menu(card_inventory));
            }
        }

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Adds one entry for each level above the current one up to MaxLevel. For example, Level 3
    /// with MaxLevel 5 gives "Level 4" and "Level 5".
    /// </summary>
    private void on_upgrade_select_level_menu(CardInventory card_inventory)
    {
        FunctionMenu menu = new FunctionMenu(() => on_upgrade_select_level_menu(card_inventory), 0.1f);

        for (int i = card_inventory.Level; i < card_inventory.MaxLevel; i++)
        {
            int level = i + 1;

            string title = string.Format("Level {0}", level);

            menu.insert_into_menu(title, () => {});
        }

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Builds the same sorted, ShowInInventory-filtered list as the upgrade menu but without the
    /// level filter. Each entry opens that card's own menu.
    /// </summary>
    private void on_card_inventory_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_card_inventory_menu);

        List<CardInventory> inventory_items = (from x in Main.CardManager.Inventory select x.Value).Where(x => x.Card.ShowInInventory).ToList();

        inventory_items.Sort(
                (CardInventory x, CardInventory y) => x.Card.EnglishName.CompareTo(y.Card.EnglishName));

        for (int i = 0; i < inventory_items.Count; i++)
        {
            CardInventory inventory = inventory_items[i];

            string title = string.Format("[{0}] {1}", inventory.ID, inventory.Card.EnglishName);

            menu.insert_into_menu(title, () => on_card_menu(inventory));
        }

        open_sub_menu(menu, true);
    }

    private void on_card_menu(CardInventory card_inventory)
    {
        FunctionMenu menu = new FunctionMenu(() => on_card_menu(card_inventory));

        menu.insert_into_menu("+1 Card", () => {});
        menu.insert_into_menu("+10 Card", () => {});
        menu.insert_into_menu("+100 Card", () => {});
        menu.insert_into_menu("+1000 Card", () => {});
        menu.insert_into_menu("+10000 Card", () => {});

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// On the first successful card load, builds m_deck_to_set from eleven fixed card references.
    /// Ten are at level 9 and the last is at level 5. A failed load returns early and stays
    /// subscribed, so a later successful load still builds the deck.
    /// </summary>
    private void on_card_manager_loaded_listener(IServerDataManager manager, bool success)
    {
        if (!success)
        {
            return;
        }

        // Unsubscribing here means the deck is built once for each subscription, even if the load
        // event fires again.
        Main.CardManager.on_loaded_event -= on_card_manager_loaded_listener;

        m_deck_to_set = new CardReferenceBase[]
        {
            Main.CardManager.get_card_reference("T1001", 9),
            Main.CardManager.get_card_reference("S1009", 9),
            Main.CardManager.get_card_reference("S1020", 9),
            Main.CardManager.get_card_reference("U1047", 9),
            Main.CardManager.get_card_reference("U1006", 9),
            Main.CardManager.get_card_reference("U1007", 9),
            Main.CardManager.get_card_reference("U1009", 9),
            Main.CardManager.get_card_reference("U1011", 9),
            Main.CardManager.get_card_reference("U1018", 9),
            Main.CardManager.get_card_reference("S1017", 9),
            Main.CardManager.get_card_reference("U1025", 5)
        };
    }

    /// <summary>
    /// For each definition marked ShowInInventory, creates its card widget under the UI manager.
    /// For unit definitions it also creates the world prefab under the board manager. Every
    /// instance created is destroyed straight away, so the pass only exercises resource loading.
    /// Unity's Destroy takes effect at the end of the frame.
    /// </summary>
    private void verify_card_assets()
    {
        foreach (KeyValuePair<string, CardDefinitionExternalBase> kvp in Main.CardManager.DefinitionsExternal)
        {
            if (!kvp.Value.ShowInInventory)
            {
                continue;
            }

            ResourceID widget_resource_id = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.get_widget_resource_id(kvp.Value);

            WidgetCardBase widget = ResourceManager.create<WidgetCardBase>(widget_resource_id,
                MonoBehaviourSingleton<UIManager>.Instance.transform);

            if (widget != null)
            {
                Destroy(widget.gameObject);
            }

            CardDefinitionUnit unit_card_definition = kvp.Value as CardDefinitionUnit;

            if (unit_card_definition != null)
            {
                // The world prefab path is "WorldObjects/Units/" followed by the definition's
                // UnitResourceName.
                ResourceID world_resource_id = ResourceRecords.Instance.get_resource_id("WorldObjects/Units/" + unit_card_definition.UnitResourceName);

                WorldObjectUnit world_object = ResourceManager.create<WorldObjectUnit>(world_resource_id,
                    MonoBehaviourSingleton<BoardManager>.Instance.transform);

                if (world_object != null)
                {
                    Destroy(world_object.gameObject);
                }
            }
        }
    }

    #endregion

    #region Chests

    /// <summary>
    /// Besides the chest sub-menus, finds one visible inventory card id per rarity for "Award Each
    /// Rarity". Later matches overwrite earlier ones, so each rarity gets the last card met in
    /// dictionary order. A rarity with no visible card passes null.
    /// </summary>
    private void on_chests_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_chests_menu);

        // The ChestManager instance is looked up when the menu is built and bound as a method
        // group.
        menu.insert_into_menu("Get All Chests", MonoBehaviourSingleton<ChestManager>.Instance.get_chests_from_server);
        menu.insert_into_menu("Free...", on_chests_free_menu);
        menu.insert_into_menu("Quests...", on_quest_menu);
        menu.insert_into_menu("Ranked...", on_chests_ranked_menu);
        menu.insert_into_menu("Card Flyoffs...", on_chest_card_flyoffs_menu);

        string common_id = null;
        string rare_id = null;
        string epic_id = null;
        string legendary_id = null;

        foreach (KeyValuePair<string, CardInventory> kvp in Main.CardManager.Inventory)
        {
            if (kvp.Value.Card.ShowInInventory)
            {
                switch (kvp.Value.Card.Rarity)
                {
                    case CardRarity.Common:
                        common_id = kvp.Key;
                        break;

                    case CardRarity.Rare:
                        rare_id = kvp.Key;
                        break;

                    case CardRarity.Epic:
                        epic_id = kvp.Key;
                        break;

                    case CardRarity.Legendary:
                        legendary_id = kvp.Key;
                        break;
                }
            }
        }

        // The screen and the four ids are captured when the menu is built, not when the entry is
        // chosen.
        ScreenChestOpen screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenChestOpen>();

        menu.insert_into_menu("Award Each Rarity", () => screen.show(ChestRewardData.debug_create(common_id, rare_id, epic_id, legendary_id)));

        open_sub_menu(menu, true);
    }

    private void on_override_chest_type_timer_duration(ChestType chest_type)
    {
        FunctionMenu menu = new FunctionMenu(() => on_override_chest_type_timer_duration(chest_type));

        menu.insert_into_menu("1m", () => {});
        menu.insert_into_menu("1m 20s", () => {});
        menu.insert_into_menu("5m", () => {});
        menu.insert_into_menu("1h 20s", () => {});
        menu.insert_into_menu("24h", () => {});
        menu.insert_into_menu("24h 20s", () => {});

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Shows the free chest count. The countdown and the quick-ready entries appear only while some
    /// free chest is unlocking; Find returns the first such chest or null.
    /// </summary>
    private void on_chests_free_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_chests_free_menu, 1.0f);

        menu.insert_into_menu(string.Format("Free Chests: {0}",
            MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests));

        ChestFree chest = MonoBehaviourSingleton<ChestManager>.Instance.FreeChests.Find(x => x.IsUnlocking);

        if (chest != null)
        {
            menu.insert_into_menu(string.Format("Available in: {0}",
                StringDefinitions.build_timer(MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining, 3)));

            menu.insert_into_menu("Ready in 5 minutes", () => {});

            menu.insert_into_menu("Ready in 60 seconds", () => {});

            menu.insert_into_menu("Ready in 30 seconds", () => {});

            menu.insert_into_menu("Ready in 5 seconds", () => {});

            menu.insert_into_menu("Ready now", () => {});
        }

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Adds one row per ranked slot: a filled slot opens that chest's menu and an empty slot is a
    /// plain label. "Add..." appears only while chests are fewer than slots.
    /// </summary>
    private void on_chests_ranked_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_chests_ranked_menu);

        menu.insert_into_menu(string.Format("Win Count: {0}...", MonoBehaviourSingleton<ChestManager>.Instance.DebugRankedCount),
            on_chests_ranked_win_count_menu);

        menu.insert_into_menu("Open All", () => {});

        for (int i = 0; i < MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChestSlots; i++)
        {
            // RankedChests is indexed up to NumRankedChestSlots, so it must hold at least that
            // many entries, with null for an empty slot.
            ChestRanked chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[i];

            if (chest != null)
            {
                // chest is loop-local, so each lambda opens its own chest.
                menu.insert_into_menu(string.Format("{0}: {1}", i, StringDefinitions.debug_get_english_name(chest.ChestType)),
                    () => on_chest_ranked_menu(chest));
            }
            else
            {
                menu.insert_into_menu(string.Format("{0}: Empty", i));
            }
        }

        if (MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests < MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChestSlots)
        {
            menu.insert_into_menu("Add...", on_chests_ranked_add_menu);
        }

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Offers ChestType values from Wooden to QuickSilverPlus inclusive. The comparison uses the
    /// enum's numeric values, so it depends on how the enum is numbered.
    /// </summary>
    private void on_chests_ranked_add_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_chests_ranked_add_menu);

        foreach (ChestType chest_type in System.Enum.GetValues(typeof(ChestType)))
        {
            if ((chest_type >= ChestType.Wooden) && (chest_type <= ChestType.QuickSilverPlus))
            {
                menu.insert_into_menu(StringDefinitions.debug_get_english_name(chest_type), () => {});
            }
        }

        open_sub_menu(menu, true);
    }

    private void on_chests_ranked_win_count_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_chests_ranked_win_count_menu, 0.5f);

        // The count is read once when the menu is built; the label shows that snapshot.
        int win_count = MonoBehaviourSingleton<ChestManager>.Instance.DebugRankedCount;

        menu.insert_into_menu(string.Format("Win Count: {0}", win_count));
        menu.insert_into_menu("+1", () => {});
        menu.insert_into_menu("+5", () => {});
        menu.insert_into_menu("+10", () => {});
        menu.insert_into_menu("+50", () => {});
        menu.insert_into_menu("-1", () => {});
        menu.insert_into_menu("-5", () => {});
        menu.insert_into_menu("-10", () => {});
        menu.insert_into_menu("-50", () => {});
        menu.insert_into_menu("Reset", () => {});

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Flips the chest manager's timer reduction flag; the per-chest menu's first entry calls this.
    /// </summary>
    private void toggle_timer_reduction_active()
    {
        ChestManager chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;

        chest_manager.TimerReductionActive = !chest_manager.TimerReductionActive;
    }

    /// <summary>
    /// Shows timer reduction state for one ranked chest and its lock state. The video option is
    /// enabled only when show_video_chest_timer_reduction returns
    /// ShowVideoChestTimerReductionGates.None. The gate value is printed so the blocking reason is
    /// visible.
    /// </summary>
    private void on_chest_ranked_menu(ChestRanked chest)
    {
        FunctionMenu menu = new FunctionMenu(() => on_chest_ranked_menu(chest), 1.0f);

        ChestManager chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;
        ExternalOfferManager external_offer_manager = MonoBehaviourSingleton<ExternalOfferManager>.Instance;

        ShowVideoChestTimerReductionGates video_gates = external_offer_manager.show_video_chest_timer_reduction(chest, true);

        bool show_video_enabled = (video_gates == ShowVideoChestTimerReductionGates.None);
        bool timer_reduction_active = chest_manager.TimerReductionActive;

        menu.insert_into_menu(color_wrap_bool("Timer reduction active: " + timer_reduction_active.ToString(), timer_reduction_active,
            COLOR_ACTIVE, COLOR_UNAVAILABLE), toggle_timer_reduction_active);

        menu.insert_into_menu("Timer reductions remaining: " + chest.NumTimerReductionsRemaining);
        menu.insert_into_menu("Timer reduction seconds: " + chest_manager.TimerReductionSeconds);

        menu.insert_into_menu(color_wrap_bool("Reduce time w/video gates: " + video_gates.ToString(), show_video_enabled,
            string.Empty, COLOR_UNAVAILABLE));

        // Increments NumNewTimerReductions on the chest object itself each time the entry is
        // chosen.
        menu.insert_into_menu("NumNewTimerReductions: " + chest.NumNewTimerReductions, () => { chest.NumNewTimerReductions += 1; });

        menu.insert_into_menu("Unlock", chest.force_unlock_timer);

        // Locked chests show either an unlocking countdown or "Locked". Unlocked chests show only
        // "Open".
        if (chest.IsLocked)
        {
            if (chest.IsUnlocking)
            {
                menu.insert_into_menu(string.Format("Unlocking: {0}",
                    StringDefinitions.build_timer(chest.UnlockSecondsRemaining, 3)));
            }
            else
            {
                menu.insert_into_menu("Locked");
            }

            menu.insert_into_menu("Unlock in 30 seconds", () => {});
            menu.insert_into_menu("Unlock in 5 seconds", () => {});
            menu.insert_into_menu("Unlock now", () => {});
        }
        else
        {
            menu.insert_into_menu("Open");
        }

        open_sub_menu(menu, true);
    }

    private void on_chest_card_flyoffs_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_chest_card_flyoffs_menu, 0.1f);

        bool tutorials_only = UIManager.ChestCardFlyoffTutorialsOnly;

        menu.insert_into_menu("ChestCardFlyoffLimit...", on_chest_card_flyoff_limit_menu);
        // The toggle assigns the opposite of the value read when the menu was built, which is the
        // value shown in the label.
        menu.insert_into_menu("ChestCardFlyoffTutorialsOnly: " + tutorials_only.ToString(),
            () => UIManager.ChestCardFlyoffTutorialsOnly = !tutorials_only);

        open_sub_menu(menu, true);
    }

    private void on_chest_card_flyoff_limit_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_chest_card_flyoff_limit_menu, 0.1f);

        int limit = UIManager.ChestCardFlyoffLimit;

        menu.insert_into_menu("ChestCardFlyoffLimit: " + limit);
        menu.insert_into_menu(SEPARATOR);

        // Ten fixed steps, each added to the static UIManager.ChestCardFlyoffLimit when chosen;
        // the property's setter decides any range.
        int[] deltas = new int[] { -100, -25, -10, -5, -1, 1, 5, 10, 25, 100 };

        for (int i = 0; i < deltas.Length; i++)
        {
            // delta is copied per iteration, so each lambda adds its own step.
            int delta = deltas[i];

            menu.insert_into_menu(delta.ToString(), () => UIManager.ChestCardFlyoffLimit += delta);
        }

        open_sub_menu(menu, true);
    }

    #endregion

    #region Clans

    private void on_clans_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_clans_menu);

        menu.insert_into_menu("Donations...", on_clan_donations_menu);
        menu.insert_into_menu("Dummy Members...", on_clan_dummy_members_menu);
        menu.insert_into_menu("Leader...", on_clan_leader_menu);
        // Sends the leave request to the server straight away, with no confirmation step.
        menu.insert_into_menu("Leave Clan", () => RESTfulServerCallManager.send(RESTfulActionType.ClansManagementLeaveClan));
        menu.insert_into_menu("Reset Bans", () => {});

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// When in a clan, shows the card request cooldown and offers resets that make it ready after a
    /// chosen number of seconds.
    /// </summary>
    private void on_clan_donations_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_clan_donations_menu, 1.0f);

        Clan clan = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan;

        if (clan == null)
        {
            menu.insert_into_menu("Not in a clan");
        }
        else
        {
            menu.insert_into_menu("Card Request Cooldown: " + StringDefinitions.build_timer(MonoBehaviourSingleton<DonationManager>.Instance.RemainingCooldownCardRequest, 2));

            menu.insert_into_menu("Ready Now", () => MonoBehaviourSingleton<DonationManager>.Instance.debug_reset_card_request_cooldown(0.0f));
            menu.insert_into_menu("Ready in 5s", () => MonoBehaviourSingleton<DonationManager>.Instance.debug_reset_card_request_cooldown(5.0f));
            menu.insert_into_menu("Ready in 1m 5s", () => MonoBehaviourSingleton<DonationManager>.Instance.debug_reset_card_request_cooldown(60.0f + 5.0f));
            // (60 × 60) + 5 = 3605 seconds, i.e. 1h 5s. The next line gives 10 × 3600 + 5 = 36005.
            menu.insert_into_menu("Ready in 1h 5s", () => MonoBehaviourSingleton<DonationManager>.Instance.debug_reset_card_request_cooldown((60.0f * 60) + 5.0f));
            menu.insert_into_menu("Ready in 10h 5s", () => MonoBehaviourSingleton<DonationManager>.Instance.debug_reset_card_request_cooldown((10.0f * 60 * 60) + 5.0f));
        }

        open_sub_menu(menu, true);
    }

    private void on_clan_dummy_members_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_clan_dummy_members_menu);

        Clan clan = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan;

        // Without a clan the menu opens with just the label and returns early.
        if (clan == null)
        {
            menu.insert_into_menu("Not in a clan");
            open_sub_menu(menu, true);
            return;
        }

        menu.insert_into_menu("Add 1 member", () => {});
        menu.insert_into_menu("Add 5 members", () => {});
        menu.insert_into_menu("Add 10 members", () => {});
        menu.insert_into_menu("Fill Clan", () => {});

        open_sub_menu(menu, true);
    }

    /// <summary>
    /// Treats can_send_message() as the leader test. It shows the kick-player and leader-message
    /// cooldowns formatted by build_timer with 2 passed as its second argument.
    /// </summary>
    private void on_clan_leader_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_clan_leader_menu, 1.0f);

        Clan clan = MonoBehaviourSingleton<ClanManager>.Instance.CurrentClan;

        if ((clan == null) || !clan.can_send_message())
        {
            menu.insert_into_menu("Not clan leader");
            open_sub_menu(menu, true);
            return;
        }

        menu.insert_into_menu(string.Format("Kick Player Cooldown: {0}", StringDefinitions.build_timer(clan.CooldownKickPlayer, 2)));
        menu.insert_into_menu("Reset Kick Player Cooldown", () => {});

        menu.insert_into_menu(string.Format("Message Cooldown: {0}", StringDefinitions.build_timer(clan.CooldownLeaderMessage, 2)));
        menu.insert_into_menu("Reset Message Cooldown", () => {});

        open_sub_menu(menu, true);
    }

    private void on_clan_leader_message_menu()
    {
        FunctionMenu menu = new FunctionMenu(on_clan_leader_menu, 1.0f);

        open_sub_menu(menu, true);
    }

    #endregion
}
