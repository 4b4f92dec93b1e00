/*
 * Keeps the client's card definitions and the player's card inventory, both taken from server
 * responses. load starts a two-step chain: on_get_all_cards_result builds DefinitionsExternal,
 * then requests the inventory, and on_get_inventory_result fills Inventory, sets IsSetup and
 * raises on_loaded_event. setup must run before any of this, because it creates the dictionaries
 * that nearly every method reads; shutdown nulls them again. Later changes arrive through
 * apply_inventory_data, the count setters or the upgrade request. These update entries, reset the
 * lazily cached per-type counts to -1 and raise static events. Two flags stored in player settings
 * record an unseen new card and a new upgrade for a card in the active deck.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public class CardManager : IServerDataManager
{
    //=========================================================================
    // Constants
    //=========================================================================
    public const string KEY_CARD_INVENTORY = "card_inventory";

    /// <summary>
    /// Field names used in server request parameters and response dictionaries.
    /// </summary>
    const string KEY_CARD_ID = "card_id";
    const string KEY_CARD_INFO = "card_info";
    const string KEY_CARD_LIST = "card_list";
    const string KEY_CARDS = "cards";
    const string KEY_ID = "id";
    const string KEY_INVENTORY = "inventory";
    const string KEY_LEVEL = "level";
    const string KEY_VERSION = "version";
    /// <summary>
    /// Player settings keys behind the two static flags; the StartingEpic key is stored through
    /// SaveSystem instead.
    /// </summary>
    const string PLAYER_SETTINGS_KEY_HAS_NEW_UNTOUCHED_CARD = "CardManager::HasNewUntouchedCard";
    const string PLAYER_SETTINGS_KEY_HAS_NEW_UPGRADE_IN_ACTIVE_DECK = "CardManager::HasNewUpgradeInActiveDeck";
    const string SAVE_KEY_STARTING_EPIC = "CardManager::StartingEpic";

    //=========================================================================
    // Events
    //=========================================================================
    public static event Action<CardInventory> on_card_in_active_deck_has_new_upgrade_event;
    /// <summary>
    /// Raised by apply_inventory_data once per applied entry, carrying that card's count change,
    /// source and optional chest.
    /// </summary>
    public static event Action<CardInventoryUpdateData> on_card_inventory_update_event;
    /// <summary>
    /// Argument is the number of entries newly created in a batch; the count setters and the debug
    /// upgrade handler always pass 0.
    /// </summary>
    public static event Action<int> on_card_inventory_update_finished_event;
    public static event Action<CardInventory> on_card_upgrade_start_event;
    public static event Action on_has_new_untouched_card_changed_event;
    public static event Action on_has_new_upgrade_in_active_deck_changed_event;
    public static event Action<CardInventory> on_new_card_event;
    /// <summary>
    /// Raised with the card id each time predict_card_count_delta changes a prediction.
    /// </summary>
    public static event Action<string> on_predict_card_count_delta_event;
    /// <summary>
    /// Instance event that reports whether the load chain succeeded (true) or stopped at a failed
    /// response (false).
    /// </summary>
    public event Action<IServerDataManager, bool> on_loaded_event;

    //=========================================================================
    // Members
    //=========================================================================
    int m_inventory_count_spell = -1;
    int m_inventory_count_tower = -1;
    int m_inventory_count_unit = -1;
    /// <summary>
    /// Scratch map reused by the list overload of apply_inventory_data. It is cleared on every
    /// call, so its contents only mean something during that call.
    /// </summary>
    Dictionary<string, object> m_temp_inventory_data_dictionary = new Dictionary<string, object>();
    /// <summary>
    /// Client-side count adjustments per card id, added to server counts by
    /// get_predicted_card_count; only shutdown clears them.
    /// </summary>
    Dictionary<string, int> m_card_count_delta_predictions = new Dictionary<string, int>(8);

    //=========================================================================
    // Properties
    //=========================================================================
    public Dictionary<string, CardDefinitionExternalBase> DefinitionsExternal { get; private set; }
    public Dictionary<string, CardInventory> Inventory { get; private set; }
    public bool IsSetup { get; private set; }
    public string Version { get; private set; }

    /// <summary>
    /// Stored in player settings, so it outlives the manager; reads false when never set. Write it
    /// through set_new_untouched_card, which raises the change event.
    /// </summary>
    public static bool HasNewUntouchedCard
    {
        get
        {
            return Main.PlayerSettingsManager.get_bool(PLAYER_SETTINGS_KEY_HAS_NEW_UNTOUCHED_CARD, false);
        }
        private set
        {
            Main.PlayerSettingsManager.set_bool(PLAYER_SETTINGS_KEY_HAS_NEW_UNTOUCHED_CARD, value);
        }
    }

    public static bool HasNewUpgradeInActiveDeck
    {
        get
        {
            return Main.PlayerSettingsManager.get_bool(PLAYER_SETTINGS_KEY_HAS_NEW_UPGRADE_IN_ACTIVE_DECK, false);
        }
        private set
        {
            Main.PlayerSettingsManager.set_bool(PLAYER_SETTINGS_KEY_HAS_NEW_UPGRADE_IN_ACTIVE_DECK, value);
        }
    }

    /// <summary>
    /// Sum of the three cached per-type counts, so it only includes entries whose ShowInInventory
    /// is true.
    /// </summary>
    public int InventoryCount
    {
        get
        {
            return InventoryCountSpell + InventoryCountTower + InventoryCountUnit;
        }
    }

    public int InventoryCountSpell
    {
        get
        {
            if (m_inventory_count_spell < 0)
            {
                // Counted once per reset: 3 spells with one hidden gives 2 until reset_card_counts
                // marks it stale again. Throws if Inventory is null.
                m_inventory_count_spell = Inventory.Count(x => (x.Value.ShowInInventory) && (x.Value.Card.CardType == CardType.Spell));
            }

            return m_inventory_count_spell;
        }
    }

    public int InventoryCountNonTower
    {
        get
        {
            return InventoryCountSpell + InventoryCountUnit;
        }
    }

    public int InventoryCountTower
    {
        get
        {
            if (m_inventory_count_tower < 0)
            {
                m_inventory_count_tower = Inventory.Count(x => (x.Value.ShowInInventory) && (x.Value.Card.CardType == CardType.Tower));
            }

            return m_inventory_count_tower;
        }
    }

    public int InventoryCountUnit
    {
        get
        {
            if (m_inventory_count_unit < 0)
            {
                m_inventory_count_unit = Inventory.Count(x => (x.Value.ShowInInventory) && (x.Value.Card.CardType == CardType.Unit));
            }

            return m_inventory_count_unit;
        }
    }

    /// <summary>
    /// Always true, so load is gated only by IsSetup.
    /// </summary>
    public bool IsReadyToLoad
    {
        get
        {
            // Not dependent on other managers yet.
            return true;
        }
    }

    /// <summary>
    /// Kept through SaveSystem and empty when unset. apply_inventory_data overwrites it with each
    /// newly created Epic entry, so the latest new epic wins.
    /// </summary>
    public string StartingEpicID
    {
        get
        {
            return SaveSystem.get_string(SAVE_KEY_STARTING_EPIC, string.Empty);
        }
        set
        {
            SaveSystem.set_string(SAVE_KEY_STARTING_EPIC, value);
        }
    }

    //=========================================================================
    // Methods
    //=========================================================================
    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_get_all_cards()
    {
        // The Conditional attributes drop calls to these debug methods unless DEBUG or
        // UNITY_EDITOR is defined. The response is merged by on_debug_get_all_cards.
        RESTfulServerCallManager.send(RESTfulActionType.DebugCardsGetAllCards, null, on_debug_get_all_cards);
    }

    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_upgrade_all_cards_to_max()
    {
        // Sent without parameters; the resulting inventory list is applied by
        // on_debug_upgrade_cards.
        RESTfulServerCallManager.send(RESTfulActionType.DebugCardsUpgradeCards, null, on_debug_upgrade_cards);
    }

    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_upgrade_all_cards_to_almost_max()
    {
        List<object> upgrade_list = new List<object>(Inventory.Count);

        int target_level;

        foreach (KeyValuePair<string, CardInventory> pair in Inventory)
        {
            // Target is one below max: with MaxLevel 10 a level 4 card is requested at 9, while
            // cards already at 9 or 10 are left out.
            target_level = pair.Value.MaxLevel - 1;
            if (pair.Value.Level < target_level)
            {
                upgrade_list.Add(new Dictionary<string, object>()
                {
                    { KEY_ID, pair.Key },
                    { KEY_LEVEL, target_level }
                });
            }
        }

        // The whole upgrade list travels as one JSON string under the "cards" key.
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { KEY_CARDS, MiniJsonExtensions.to_json(upgrade_list) }
        };

        RESTfulServerCallManager.send(RESTfulActionType.DebugCardsUpgradeCards, parameters, on_debug_upgrade_cards);
    }

    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_upgrade_all_cards_once()
    {
        List<object> upgrade_list = new List<object>(Inventory.Count);

        foreach (KeyValuePair<string, CardInventory> pair in Inventory)
        {
            // Cards at MaxLevel are skipped, and the rest move up one level, for example 3 to 4.
            if (pair.Value.Level < pair.Value.MaxLevel)
            {
                upgrade_list.Add(new Dictionary<string, object>()
                {
                    { KEY_ID, pair.Key },
                    { KEY_LEVEL, (pair.Value.Level) + 1 }
                });
            }
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { KEY_CARDS, MiniJsonExtensions.to_json(upgrade_list) }
        };

        RESTfulServerCallManager.send(RESTfulActionType.DebugCardsUpgradeCards, parameters, on_debug_upgrade_cards);
    }

    [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
    public void debug_upgrade_card(CardInventory card_to_upgrade, int target_level)
    {
        // There is no level range check here; target_level is sent exactly as given.
        List<object> upgrade_list = new List<object>()
        {
            new Dictionary<string, object>()
            {
                { KEY_ID, card_to_upgrade.ID },
                { KEY_LEVEL, target_level }
            }
        };

        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { KEY_CARDS, MiniJsonExtensions.to_json(upgrade_list) }
        };

        RESTfulServerCallManager.send(RESTfulActionType.DebugCardsUpgradeCards, parameters, on_debug_upgrade_cards);
    }

    public static PhaseType get_phase_type(string key)
    {
        // Case-insensitive name parse; Enum.Parse throws on an unknown name, and nothing here
        // catches it.
        return (PhaseType)Enum.Parse(typeof(PhaseType), key, ignoreCase: true);
    }

    public static TargetType get_target_type(string key)
    {
        // The name is parsed case-sensitively against TargetTypeServer, and that value is cast to
        // TargetType by its number. Unknown names throw.
        return (TargetType)Enum.Parse(typeof(TargetTypeServer), key);
    }

    public CardDefinitionExternalBase get_definition_external(string id)
    {
        CardDefinitionExternalBase definition = null;
        // Gives null for an unknown id. DefinitionsExternal must exist, meaning setup has run and
        // shutdown hasn't.
        if (!DefinitionsExternal.TryGetValue(id, out definition))
        {
            return null;
        }
        else
        {
            return definition;
        }
    }

    public void load()
    {
        // Don't call more than once.
        if ((IsSetup) || !IsReadyToLoad)
        {
            return;
        }

        // IsSetup becomes true only in on_get_inventory_result, so the guard above blocks a reload
        // only after a load has completed.
        RESTfulServerCallManager.send(RESTfulActionType.CardsGetAllCards, null, on_get_all_cards_result);
    }

    public void localize_strings()
    {
        foreach (var pair in DefinitionsExternal)
        {
            pair.Value.localize_strings();
        }
    }

    public void setup()
    {
        // We don't have our definitions yet, so initialize our Dictionaries and bools.
        DefinitionsExternal = new Dictionary<string, CardDefinitionExternalBase>();
        // Predictions in m_card_count_delta_predictions are left untouched here; shutdown is what
        // clears them.
        Inventory = new Dictionary<string, CardInventory>();
        IsSetup = false;
        reset_card_counts();
    }

    public void shutdown()
    {
        IsSetup = false;
        DefinitionsExternal = null;
        Inventory = null;
        Version = null;
        reset_card_counts();
        // Dropping predictions keeps old deltas from being added to counts after a later reload.
        m_card_count_delta_predictions.Clear();
    }

    public CardReferenceBase get_card_reference(CardReferenceData data)
    {
       // Uses the level stored in the reference data, not the owned level.
       return get_card_reference(data.BaseID, data.CardLevel);
    }

    public CardReferenceBase get_card_reference(string id)
    {
        CardInventory inventory;
        // Uses the owned level, or level 1 when the card isn't owned or Inventory hasn't been
        // created.
        return get_card_reference(id, (Inventory != null && Inventory.TryGetValue(id, out inventory)) ? inventory.Level : 1);
    }

    public CardReferenceBase get_card_reference(string id, int level)
    {
        // Linear scan comparing each key with id. Gives null when nothing matches or the type is
        // not Unit, Spell or Tower, and each call builds a new reference object.
        foreach (var pair in DefinitionsExternal)
        {
            string key = pair.Key;
            if (string.IsNullOrEmpty(key))
            {
                continue;
            }

            if (key == id)
            {
                switch (pair.Value.CardType)
                {
                case CardType.Unit:
                    {
                        return new CardReferenceUnit(pair.Value, level);
                    }

                case CardType.Spell:
                    {
                        return new CardReferenceSpell(pair.Value, level);
                    }

                case CardType.Tower:
                    {
                        return new CardReferenceTower(pair.Value, level);
                    }
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Server count plus prediction: owned 5 with a prediction of -2 gives 3, and an unowned card
    /// with +1 gives 1.
    /// </summary>
    public int get_predicted_card_count(string card_id)
    {
        int count;

        CardInventory inventory;
        if (Inventory.TryGetValue(card_id, out inventory))
        {
            count = inventory.Count;
        }
        else
        {
            count = 0;
        }

        int delta;
        // When no prediction exists, TryGetValue leaves delta at 0.
        m_card_count_delta_predictions.TryGetValue(card_id, out delta);

        return (count + delta);
    }

    public void predict_card_count_delta(string card_id, int delta)
    {
        // Deltas accumulate: +2 followed by -1 leaves +1 for that card.
        if (m_card_count_delta_predictions.ContainsKey(card_id))
        {
            m_card_count_delta_predictions[card_id] += delta;
        }
        else
        {
            m_card_count_delta_predictions[card_id] = delta;
        }

        if (on_predict_card_count_delta_event != null)
        {
            on_predict_card_count_delta_event(card_id);
        }
    }

    /// <summary>
    /// Returns with nothing changed, not even Version, when version or card_list is missing or
    /// card_list isn't a dictionary. New definitions are added to the existing map, replacing those
    /// with the same BaseID, and nothing is cleared first.
    /// </summary>
    public void setup_card_definitions(Dictionary<string, object> data)
    {
        if (data == null)
        {
            return;
        }

        // Grab our version, and bail if it doesn't exist.
        if (!data.ContainsKey(KEY_VERSION) || (data[KEY_VERSION] == null))
        {
            return;
        }

        // Grab our array of raw card data, and bail if it doesn't exist.
        if (!data.ContainsKey(KEY_CARD_LIST) || (data[KEY_CARD_LIST] == null))
        {
            return;
        }
        Dictionary<string, object> cardList = data[KEY_CARD_LIST] as Dictionary<string, object>;
        if (cardList == null)
        {
            return;
        }

        // Set only after the structure checks pass.
        Version = data[KEY_VERSION].ToString();

        // Loop through the card definition data and apply it!
        foreach (KeyValuePair<string, object> pair in cardList)
        {
            string baseId = pair.Key;
            if (string.IsNullOrEmpty(baseId))
            {
                continue;
            }

            Dictionary<string, object> cardData = pair.Value as Dictionary<string, object>;
            if (cardData == null)
            {
                continue;
            }

            setup_card_definition(baseId, cardData);
        }

        // Every stored definition is localized, including those kept from earlier calls.
        foreach (var pair in DefinitionsExternal)
        {
            pair.Value.localize_strings();
        }
    }

    /// <summary>
    /// Returns false when the deck manager, active deck or its card list is missing. Matches on
    /// BaseID only, so the card's level is ignored.
    /// </summary>
    public static bool active_deck_has_card(string card_id)
    {
        DeckManager deck_manager = Main.DeckManager;
        if (deck_manager == null)
        {
            return false;
        }

        Deck deck = deck_manager.ActiveDeck;
        if (deck == null)
        {
            return false;
        }

        List<CardReferenceBase> cards = deck.Cards;
        if (cards == null)
        {
            return false;
        }

        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].BaseID == card_id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Turns the list into a map keyed by id, skipping items without a string id; a duplicate id
    /// keeps the later item. Then delegates to the dictionary overload.
    /// </summary>
    public int apply_inventory_data(List<object> inventory_data_list, CardInventorySource source)
    {
        m_temp_inventory_data_dictionary.Clear();

        for (int i = 0; i < inventory_data_list.Count; i++)
        {
            Dictionary<string, object> inventory_data_dictionary = inventory_data_list[i] as Dictionary<string, object>;

            string id;
            if ((inventory_data_dictionary == null) || !DictHelper.try_get_object<string>(inventory_data_dictionary, KEY_ID, out id, false))
            {
                continue;
            }

            m_temp_inventory_data_dictionary[id] = inventory_data_dictionary;
        }

        return apply_inventory_data(m_temp_inventory_data_dictionary, source);
    }

    /// <summary>
    /// Returns the total count change across entries. For example, an existing card going from 3 to
    /// 5 plus a new card arriving with 2 returns 4 and reports 1 new card.
    /// </summary>
    public int apply_inventory_data(IDictionary data, CardInventorySource source, ChestDefinition chest = null)
    {
        int total_amount = 0;
        int new_card_count = 0;
        foreach (DictionaryEntry pair in data)
        {
            // Ensure our key is valid.
            string id = pair.Key as string;
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }

            // If we already have an inventory entry, simply update it.
            int previous_count = 0;
            CardInventory inventory = null;
            // Existing entries are updated in place, so they never count as new and IsNew is
            // cleared.
            if (Inventory.ContainsKey(id))
            {
                inventory = Inventory[id];
                previous_count = inventory.Count;
                inventory.apply_data(pair.Value as IDictionary, this, source);
                inventory.IsNew = false;
            }

            // New inventory, it seems.
            else
            {
                // Create our inventory object, and apply it.
                inventory = new CardInventory();
                // The entry is stored before setup runs, and removed again below if setup fails,
                // so a failed card leaves no entry behind and raises no events.
                Inventory[id] = inventory;
                if (inventory.setup(id, pair.Value as IDictionary, this, source))
                {
                    // Calculate if it's new and untouched.
                    inventory.IsNewAndUntouched = true;
                    inventory.IsNew = true;

                    ++new_card_count;

                    if (inventory.Card.Rarity == CardRarity.Epic)
                    {
                        // Each newly created Epic overwrites the saved StartingEpicID.
                        StartingEpicID = inventory.ID;
                    }

                    // new card (even if only via delta_count)
                    set_new_untouched_card(true);

                    if (on_new_card_event != null)
                    {
                        on_new_card_event(inventory);
                    }
                }
                else
                {
                    Inventory.Remove(id);
                    continue;
                }
            }

            if (inventory != null)
            {
                // For a new card previous_count is 0, so one that arrives already upgradable
                // counts as a new upgrade. The |= keeps an earlier flag set.
                inventory.HasNewUpgrade |= check_if_new_upgrade(inventory, previous_count);
            }

            // For example 3 to 5 gives 2; a new card contributes its whole count.
            int count_delta = (inventory.Count - previous_count);
            total_amount += count_delta;

            if (on_card_inventory_update_event != null)
            {
                on_card_inventory_update_event(new CardInventoryUpdateData()
                {
                    Amount = count_delta,
                    Inventory = inventory,
                    Source = source,
                    Chest = chest
                });
            }
        }

        // Cached type counts go stale because entries were added or changed.
        reset_card_counts();

        if (on_card_inventory_update_finished_event != null)
        {
            on_card_inventory_update_finished_event(new_card_count);
        }

        return total_amount;
    }

    /// <summary>
    /// Writes the setting and raises the event only when the value actually changes, so repeated
    /// true calls raise it once.
    /// </summary>
    public static void set_new_untouched_card(bool value)
    {
        if (value != HasNewUntouchedCard)
        {
            HasNewUntouchedCard = value;

            if (on_has_new_untouched_card_changed_event != null)
            {
                on_has_new_untouched_card_changed_event();
            }
        }
    }

    public static void set_new_upgrade_in_active_deck(bool value)
    {
        if (value != HasNewUpgradeInActiveDeck)
        {
            HasNewUpgradeInActiveDeck = value;

            if (on_has_new_upgrade_in_active_deck_changed_event != null)
            {
                on_has_new_upgrade_in_active_deck_changed_event();
            }
        }
    }

    /// <summary>
    /// True only when can_upgrade rejected the old count and CanUpgrade accepts the current one,
    /// i.e. this change crossed the threshold. The active-deck flag and event follow only when the
    /// active deck holds the card.
    /// </summary>
    public static bool check_if_new_upgrade(CardInventory inventory, int count_before)
    {
        bool is_new_upgrade = (!inventory.can_upgrade(count_before) && inventory.CanUpgrade);
        if (is_new_upgrade && active_deck_has_card(inventory.ID))
        {
            set_new_upgrade_in_active_deck(true);

            if (on_card_in_active_deck_has_new_upgrade_event != null)
            {
                on_card_in_active_deck_has_new_upgrade_event(inventory);
            }
        }

        return is_new_upgrade;
    }

    /// <summary>
    /// A null inventory is ignored. Changes the count locally with no server call, and raises no
    /// per-card update event, only the finish event with 0.
    /// </summary>
    public void change_inventory_card_count(CardInventory inventory, int delta)
    {
        if (inventory == null)
        {
            return;
        }

        inventory.Count += delta;
        inventory.IsNew = false;

        reset_card_counts();

        if (on_card_inventory_update_finished_event != null)
        {
            on_card_inventory_update_finished_event(0);
        }
    }

    /// <summary>
    /// Unknown ids are ignored. Otherwise it overwrites the count, unlike
    /// change_inventory_card_count, which adds to it.
    /// </summary>
    public void set_inventory_card_count(string card_id, int value)
    {
        CardInventory inventory;
        if (!Inventory.TryGetValue(card_id, out inventory))
        {
            return;
        }

        inventory.Count = value;
        inventory.IsNew = false;

        reset_card_counts();

        if (on_card_inventory_update_finished_event != null)
        {
            on_card_inventory_update_finished_event(0);
        }
    }

    /// <summary>
    /// The start event fires before the request. The callback captures this inventory so
    /// on_card_upgrade_finished can check that the response belongs to it.
    /// </summary>
    public void upgrade(CardInventory inventory)
    {
        if (on_card_upgrade_start_event != null)
        {
            on_card_upgrade_start_event(inventory);
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters[KEY_CARD_ID] = inventory.Card.BaseID;
        RESTfulServerCallManager.send(RESTfulActionType.CardsUpgrade, parameters, (obj) => { on_card_upgrade_finished(inventory, obj); });
    }

    /// <summary>
    /// -1 marks each cached count as stale.
    /// </summary>
    void reset_card_counts()
    {
        m_inventory_count_spell = -1;
        m_inventory_count_tower = -1;
        m_inventory_count_unit = -1;
    }
    
    /// <summary>
    /// Skips data with no card_type, a name Enum.Parse rejects (the exception is swallowed) or a
    /// type other than Unit, Spell or Tower. The definition is stored under its own BaseID, and
    /// only when apply_data returns true.
    /// </summary>
    void setup_card_definition(string base_id, Dictionary<string, object> data)
    {
        // Ensure we've got a card type.
        if (!data.ContainsKey("card_type"))
        {
            return;
        }

        // Ensure that our card type is a valid enum.
        CardType card_type = CardType.Invalid;
        try
        {
            card_type = (CardType)Enum.Parse(typeof(CardType), data["card_type"].ToString(), ignoreCase: true);
        }
        catch (Exception)
        {
            return;
        }

        // Create and apply our card def.
        CardDefinitionExternalBase card_def = null;
        switch (card_type)
        {
        case CardType.Unit:
            card_def = new CardDefinitionUnit();
            break;

        case CardType.Spell:
            card_def = new CardDefinitionSpell();
            break;

        case CardType.Tower:
            card_def = new CardDefinitionTower();
            break;

        default:
            return;
        }

        if (card_def.apply_data(base_id, data))
        {
            DefinitionsExternal[card_def.BaseID] = card_def;
        }
    }

    void on_get_all_cards_result(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        // On failure the chain stops here with a false result.
        if (!RESTfulServerCallManager.validate_response(response))
        {
            if (on_loaded_event != null)
            {
                on_loaded_event(this, false);
            }

            return;
        }

        // Apply our data.
        setup_card_definitions(response.ResponseData);

        // Inventory is requested only after definitions are in place; entries whose setup fails
        // are skipped in the handler.
        RESTfulServerCallManager.send(RESTfulActionType.CardsGetInventory, null, on_get_inventory_result);
    }

    void on_get_inventory_result(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        // The response must also contain the inventory key.
        if (!RESTfulServerCallManager.validate_response(response, KEY_INVENTORY))
        {
            if (on_loaded_event != null)
            {
                on_loaded_event(this, false);
            }

            return;
        }

        IDictionary inventoryDictionary = response.ResponseData[KEY_INVENTORY] as IDictionary;
        // Ids already in Inventory are kept as they are, unlike apply_inventory_data, which
        // updates them. No per-card events fire and nothing is marked new.
        foreach (DictionaryEntry pair in inventoryDictionary)
        {
            // Ensure our key is valid.
            string id = pair.Key as string;
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }

            if (Inventory.ContainsKey(id))
            {
                continue;
            }

            CardInventory inventory = new CardInventory();
            if (!inventory.setup(id, pair.Value as IDictionary, this, CardInventorySource.Setup))
            {
                // Skip if the definition was missing and we didn't apply any data.
                continue;
            }

            Inventory[id] = inventory;
        }

        reset_card_counts();

        // The only place IsSetup becomes true, which ends the load chain.
        IsSetup = true;

        if (on_loaded_event != null)
        {
            on_loaded_event(this, true);
        }
    }

    void on_card_upgrade_finished(CardInventory request_inventory, object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_CARD_ID, KEY_CARD_INFO))
        {
            // Each failure path still calls card_upgrade(null, null) on the requested entry, so it
            // is told about the result either way.
            request_inventory.card_upgrade(null, null);
            return;
        }

        // Ensure that our key is valid.
        string id = response.ResponseData[KEY_CARD_ID] as string;
        CardInventory inventory = null;
        if ((string.IsNullOrEmpty(id)) || !Inventory.TryGetValue(id, out inventory))
        {
            request_inventory.card_upgrade(null, null);
            return;
        }

        // Make sure we base the upgrade on the right object.
        if (request_inventory != inventory)
        {
            request_inventory.card_upgrade(null, null);
            return;
        }

        // Pass off the relevant data to the Inventory entry.
        inventory.card_upgrade(response.ResponseData[KEY_CARD_INFO] as IDictionary, this);

        // Other data to apply.
        if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.IsSetup == true)
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(response.ResponseData, PlayerResourceSource.CardUpgrade, false);
        }

        if (Main.DeckManager != null)
        {
            Main.DeckManager.apply_data(response.ResponseData);
        }
    }

    void on_debug_get_all_cards(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_INVENTORY))
        {
            return;
        }

        // This response carries the inventory as a dictionary, whereas the upgrade response
        // carries a list, hence the two overloads.
        apply_inventory_data(response.ResponseData[KEY_INVENTORY] as IDictionary, CardInventorySource.DebugMenu);
    }

    void on_debug_upgrade_cards(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_INVENTORY))
        {
            return;
        }

        apply_inventory_data(response.ResponseData[KEY_INVENTORY] as List<object>, CardInventorySource.DebugMenu);

        // Rebuilds every deck reference at its card's current level; cards not found in Inventory
        // keep their old reference.
        for (int d = 0; d < Main.DeckManager.Decks.Length; ++d)
        {
            Deck deck = Main.DeckManager.Decks[d];
            for (int c = 0; c < deck.Cards.Count; ++c)
            {
                CardReferenceBase ref_base = deck.Cards[c];
                CardInventory new_inventory;
                if (Inventory.TryGetValue(ref_base.BaseID, out new_inventory))
                {
                    deck.Cards[c] = get_card_reference(ref_base.BaseID, new_inventory.Level);
                }
            }
        }

        // Raised again after the decks change, although apply_inventory_data above already raised
        // it once.
        if (on_card_inventory_update_finished_event != null)
        {
            on_card_inventory_update_finished_event(0);
        }
    }
}
