/*
 * Drives the card collection screen. It fills the deck slots from a Deck, sorts the remaining
 * cards into normal, tower and locked inventory groups, and lets the player put a card into the
 * deck by clicking or dragging. A small state machine in m_screen_state decides which widgets take
 * clicks, shake or drag. set_screen_state is the one place that applies those flags, and going
 * back to Idle redraws the deck through set_deck. Card and slot input arrives through static
 * events subscribed in add_listeners, and each handler checks IsShowing or the state before
 * acting. Replacements end in replace_card_coroutine, which writes and saves the deck and raises
 * on_card_swap_event. A one-time intro scroll changes the scroll panel's clip region and restores
 * it when it finishes or when the object is disabled.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// s_card_selected_on_show is static, so the highlighted card survives leaving for the upgrade
/// screens and coming back, even across instances.
/// </summary>
public class ScreenCardCollection : ScreenBase
{
    #region Constants

    /// <summary>
    /// Save key for a flag that is set once the intro scroll has run to its end. While it is false,
    /// on_show_start starts the scroll on every show.
    /// </summary>
    private const string DID_SHOW_FTUE_SCROLL_SAVE_KEY = "ScreenCardCollection::DidShowFTUEScroll";

    /// <summary>
    /// Sprite name given to the normalSprite of the deck button whose index equals the current
    /// deck's ID in set_deck; every other deck button gets the unselected name below.
    /// </summary>
    private const string SPRITE_DECK_BUTTON_SELECTED = "Button27";

    private const string SPRITE_DECK_BUTTON_UNSELECTED = "Button28";

    #endregion
    
    #region Structs & Enums

    /// <summary>
    /// Only Idle allows screen sliding and the slot controllers, and only Idle enables the scroll
    /// view. The two Replace states show their own replacement widgets. FTUEScroll is assigned
    /// directly by the scroll coroutine and is not handled by set_screen_state.
    /// </summary>
    private enum ScreenState
    {
        FTUEScroll,
        Idle,
        ReplaceNormalCard,
        ReplaceTowerCard
    }

    #endregion

    #region Classes

    /// <summary>
    /// One entry per deck button. The array index is the deck index: on_show_deck_button_click
    /// looks it up in DeckManager.Decks, and set_deck compares it with Deck.ID.
    /// </summary>
    [Serializable]
    private class ShowDeckButtonGroup
    {
        #region Properties

        [SerializeField]
        public GameObject m_button;

        [SerializeField]
        public UIButton m_sprite;

        [SerializeField]
        public GameObject m_indicator;

        #endregion
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised only when the intro scroll animation has run to its end. It is not raised when the
    /// coroutine stops early because the screen was no longer active after a transition.
    /// </summary>
    public static event Action<ScreenCardCollection> on_ftue_scroll_finished_event;

    /// <summary>
    /// Arguments are the deck, the card that left it and the card that entered it. The event fires
    /// after the deck is saved and the screen is back in Idle.
    /// </summary>
    public static event Action<Deck, CardReferenceBase, CardReferenceBase> on_card_swap_event;

    #endregion

    #region Properties

    /// <summary>
    /// Sliding is refused during replacement and during the intro scroll, so a swipe cannot leave a
    /// half-finished swap.
    /// </summary>
    public override bool AllowScreenSlide
    {
        get { return m_screen_state == ScreenState.Idle; }
    }

    /// <summary>
    /// Stored through SaveSystem under the key above. It reads false when nothing has been stored
    /// yet.
    /// </summary>
    public bool DidShowFTUEScroll
    {
        get { return SaveSystem.get_bool(DID_SHOW_FTUE_SCROLL_SAVE_KEY, false); }
        set { SaveSystem.set_bool(DID_SHOW_FTUE_SCROLL_SAVE_KEY, value); }
    }

    #endregion

    #region Datamembers

    /// <summary>
    /// Local z given to a card when a drag starts in a replace state. The drag release handler sets
    /// it back to 0.
    /// </summary>
    [SerializeField]
    private float m_card_drag_z_position = -50f;

    [SerializeField]
    private UIGrid m_current_deck_grid;

    /// <summary>
    /// The deck's single tower card has its own slot outside the grid. It is searched after the
    /// grid slots and filled by tower cards only.
    /// </summary>
    [SerializeField]
    private WidgetCardSlotInventory m_current_deck_tower_card;

    /// <summary>
    /// Scale passed to resize on the deck slot under a dragged card. reset_size undoes it when the
    /// pointer moves to another slot or off all slots.
    /// </summary>
    [SerializeField]
    private Vector3 m_drag_slot_card_size = new Vector3(0.5f, 0.5f, 0.5f);

    /// <summary>
    /// Seconds for the intro scroll, where t = elapsed / duration. With 2, half a second in gives t
    /// = 0.25.
    /// </summary>
    [SerializeField]
    private float m_ftue_scroll_duration = 2f;

    /// <summary>
    /// Maps t to the lerp factor between the start position at YMax and the end position at YMin.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_ftue_scroll_animation_curve;

    /// <summary>
    /// Only switched on here, when the state returns to Idle.
    /// </summary>
    [SerializeField]
    private GameObject[] m_idle_state_objects;

    [SerializeField]
    private WidgetInventoryGroupComingSoonCards m_inventory_group_coming_soon;

    [SerializeField]
    private WidgetInventoryGroupLockedCards m_inventory_group_locked;

    [SerializeField]
    private WidgetInventoryGroupNormalCards m_inventory_group_normal;

    [SerializeField]
    private WidgetInventoryGroupTowerCards m_inventory_group_tower;

    [SerializeField]
    private UILabel m_label_average_mana_cost;

    [SerializeField]
    private UILabel m_label_normal_cards_found;

    [SerializeField]
    private UILabel m_label_tower_cards_found;

    /// <summary>
    /// Panel whose base clip region, local position and clip offset the intro scroll overwrites.
    /// The originals are kept in the fields below so OnDisable can restore them.
    /// </summary>
    [SerializeField]
    private UIPanel m_panel_scroll_view;

    [SerializeField]
    private TweenController m_replace_normal_card_tween_controller;

    [SerializeField]
    private GameObject[] m_replace_normal_card_objects;

    [SerializeField]
    private WidgetCardSlot m_replace_normal_card_card_slot;

    [SerializeField]
    private TweenController m_replace_tower_tween_controller;

    [SerializeField]
    private GameObject[] m_replace_tower_card_objects;

    [SerializeField]
    private WidgetCardSlot m_replace_tower_card_card_slot;

    [SerializeField]
    private UIScrollView m_scroll_view;

    /// <summary>
    /// Strength passed to SpringPanel when a replace state springs the list back to the top.
    /// </summary>
    [SerializeField]
    private float m_scroll_to_top_strength = 3;

    [SerializeField]
    private ShowDeckButtonGroup[] m_show_deck_button_groups;

    /// <summary>
    /// Added to the scroll clamp in on_show_start: the min offset is the lower clamp, and the max
    /// offset is added to the upper clamp.
    /// </summary>
    [SerializeField]
    private float m_y_min_offset;

    [SerializeField]
    private float m_y_max_offset;
    
    /// <summary>
    /// Card to highlight when the lists are redrawn. It is set when an upgrade finishes. It is
    /// cleared on a deck change, on a Use click, or when some screen other than the upgrade screens
    /// or this one is shown.
    /// </summary>
    private static CardReferenceBase s_card_selected_on_show = null;

    /// <summary>
    /// Clip region, clip offset and position saved at the start of the intro scroll. OnDisable
    /// restores them only while m_is_panel_dirty is true.
    /// </summary>
    private Vector4 m_clip_region_original = Vector4.zero;

    private Vector2 m_clip_offset_original = Vector2.zero;

    private Deck m_current_deck;
    
    /// <summary>
    /// Collected in Awake from the grid's children, inactive ones included. set_deck fills them
    /// with the deck's non-tower cards in deck order.
    /// </summary>
    private WidgetCardSlotInventory[] m_current_deck_card_slots;
    
    /// <summary>
    /// Deck slot currently enlarged under the dragged card, or null when none is.
    /// </summary>
    private WidgetCardSlotInventory m_drag_slot;

    /// <summary>
    /// True while replace_card_coroutine waits for the retract animation. A second replace started
    /// during that wait exits at once.
    /// </summary>
    private bool m_is_busy;

    /// <summary>
    /// True from the moment the intro scroll moves the panel until the scroll ends, so OnDisable
    /// knows the panel holds temporary values.
    /// </summary>
    private bool m_is_panel_dirty = false;

    private Vector3 m_position_original = Vector3.zero;

    /// <summary>
    /// Reused hit buffer for the manual drag raycasts, so no array is allocated per drag frame. It
    /// holds at most ten hits.
    /// </summary>
    private RaycastHit2D[] m_raycast_hit_results = new RaycastHit2D[10];

    /// <summary>
    /// Card chosen to enter the deck. show_card_replacement sets it before the state changes,
    /// because set_screen_state puts it into the replacement slot.
    /// </summary>
    private CardReferenceBase m_replacement_card;

    private ScreenState m_screen_state = ScreenState.Idle;

    #endregion

    #region Methods

    /// <summary>
    /// Passing each group's own SortMethod back to set_sort_method re-applies the current order
    /// without changing it. This lets the groups redo their texts along with the mana and count
    /// labels.
    /// </summary>
    public override void localize_strings()
    {
        base.localize_strings();

        refresh_average_mana_cost();
        refresh_card_counts();

        m_inventory_group_normal.set_sort_method(m_inventory_group_normal.SortMethod);
        m_inventory_group_tower.set_sort_method(m_inventory_group_tower.SortMethod);
    }

    /// <summary>
    /// Returning true lets the back action leave the screen, which happens only from Idle. From a
    /// replace state the press only cancels the replacement. Input is disabled during the intro
    /// scroll, so back is refused then.
    /// </summary>
    public override bool navigate_backwards()
    {
        if (InputDisabled)
        {
            // Don't go back if we're scrolling through FTUE
            return false;
        }

        switch (m_screen_state)
        {
            case ScreenState.Idle:
                return true;
            default:
                set_screen_state(ScreenState.Idle);
                return false;
        }
    }

    /// <summary>
    /// Matches by definition, so a deck card at any level of the same card is found.
    /// </summary>
    public WidgetCardSlotInventory get_current_deck_slot(CardReferenceBase card)
    {
        return get_current_deck_slot(card.CardDefinition);
    }
    /// <summary>
    /// Searches the grid slots first, then the tower slot, comparing definitions by reference and
    /// skipping empty slots. It returns null when the card is not in the deck.
    /// </summary>
    private WidgetCardSlotInventory get_current_deck_slot(CardDefinitionBase card)
    {
        for (int i = 0; i < m_current_deck_card_slots.Length; ++i)
        {
            if (m_current_deck_card_slots[i].CardReference == null)
            {
                continue;
            }
            if (m_current_deck_card_slots[i].CardReference.CardDefinition != card)
            {
                continue;
            }
            return m_current_deck_card_slots[i];
        }
        if (m_current_deck_tower_card.CardReference != null &&
            m_current_deck_tower_card.CardReference.CardDefinition == card)
        {
            return m_current_deck_tower_card;
        }
        return null;
    }

    /// <summary>
    /// The clicked button is found by reference among the groups, and its index selects the deck.
    /// The click is ignored in a replace state and when DeckManager has no deck at that index.
    /// </summary>
    public void on_show_deck_button_click(GameObject button)
    {
        if (m_screen_state == ScreenState.ReplaceNormalCard ||
            m_screen_state == ScreenState.ReplaceTowerCard)
        {
            return;
        }
        for (int i = 0; i < m_show_deck_button_groups.Length; ++i)
        {
            if (m_show_deck_button_groups[i].m_button == button)
            {
                if (!Main.DeckManager.Decks.is_index_valid(i))
                {
                    return;
                }
                set_deck(Main.DeckManager.Decks[i]);
                refresh_cards();
                return;
            }
        }
    }
    
    /// <summary>
    /// A click on the background cancels a pending replacement. In Idle it does nothing.
    /// </summary>
    public void on_background_click()
    {
        if (m_screen_state == ScreenState.ReplaceNormalCard ||
            m_screen_state == ScreenState.ReplaceTowerCard)
        {
            set_screen_state(ScreenState.Idle);
        }
    }

    public void reset_scroll_view()
    {
        m_scroll_view.ResetPosition();
    }

    /// <summary>
    /// The ContextMenu attribute lets the scroll be started from the Unity inspector.
    /// </summary>
    [ContextMenu("FTUE Scroll")]
    public void ftue_scroll()
    {
        StartCoroutine(ftue_scroll_coroutine());
    }
    
    /// <summary>
    /// The deck and inventory are laid out before InvalidateBounds, so the clamp is computed from
    /// the new content. Example: bounds height 3000, panel height 1000, both offsets 0 gives an
    /// upper clamp of 3000 - 500 = 2500. The intro scroll starts before base.on_show_start.
    /// </summary>
    protected override void on_show_start()
    {
        set_deck(Main.DeckManager.ActiveDeck);
        refresh_cards();
        m_scroll_view.InvalidateBounds();
        m_scroll_view.set_y_clamp(m_y_min_offset, m_scroll_view.bounds.size.y - 0.5f * m_panel_scroll_view.height + m_y_max_offset);
        if (!DidShowFTUEScroll)
        {
            ftue_scroll();
        }
        base.on_show_start();
    }
    /// <summary>
    /// Returning to Idle on dismiss means the next show never opens in replace mode with stale
    /// flags.
    /// </summary>
    protected override void on_dismiss_start()
    {
        set_screen_state(ScreenState.Idle);
        base.on_dismiss_start();
    }

    /// <summary>
    /// These are static events, so every subscription here has a matching removal in
    /// remove_listeners.
    /// </summary>
    protected override void add_listeners()
    {
        base.add_listeners();
        CardInventory.on_card_upgrade_finished_event += on_card_upgrade_finished_listener;
        CardManager.on_card_inventory_update_finished_event += on_card_inventory_update_finished_listener;
        PopupCardInfo.on_use_clicked_event += on_popup_card_info_use_clicked_listener;
        WidgetCardBase.on_card_click_event += on_card_click_listener;
        WidgetCardBase.on_card_drag_event += on_card_drag_listener;
        WidgetCardBase.on_card_drag_start_event += on_card_drag_start_listener;
        WidgetCardBase.on_card_drag_release_event += on_card_drag_release_listener;
        WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
        WidgetCardSlotInventory.on_use_button_clicked_event += on_use_button_clicked_listener;
        WidgetCardSlotInventory.on_card_info_clicked_event += on_card_info_clicked_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        CardInventory.on_card_upgrade_finished_event -= on_card_upgrade_finished_listener;
        CardManager.on_card_inventory_update_finished_event -= on_card_inventory_update_finished_listener;
        
        PopupCardInfo.on_use_clicked_event -= on_popup_card_info_use_clicked_listener;
        WidgetCardBase.on_card_click_event -= on_card_click_listener;
        WidgetCardBase.on_card_drag_event -= on_card_drag_listener;
        WidgetCardBase.on_card_drag_start_event -= on_card_drag_start_listener;
        WidgetCardBase.on_card_drag_release_event -= on_card_drag_release_listener;
        WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
        WidgetCardSlotInventory.on_use_button_clicked_event -= on_use_button_clicked_listener;
        WidgetCardSlotInventory.on_card_info_clicked_event -= on_card_info_clicked_listener;
    }

    /// <summary>
    /// If the object is disabled while the intro scroll has the panel moved or stretched, this puts
    /// back the saved clip region, position and offset.
    /// </summary>
    private void OnDisable()
    {
        if (m_is_panel_dirty)
        {
            m_panel_scroll_view.baseClipRegion = m_clip_region_original;
            m_panel_scroll_view.transform.localPosition = m_position_original;
            m_panel_scroll_view.clipOffset = m_clip_offset_original;
            m_is_panel_dirty = false;
        }
    }

    /// <summary>
    /// Subscribed in Awake, so it hears every screen's show event. When this screen shows, the
    /// new-upgrade and new-card flags are cleared. The selection survives only when the screen
    /// shown is one of the three types listed.
    /// </summary>
    private void on_screen_show_listener(ScreenBase screen)
    {
        if (screen == this && IsShowing)
        {
            CardManager.set_new_upgrade_in_active_deck(false);
            CardManager.set_new_untouched_card(false);
        }

        // unless we're going back to upgrade screen and related screens to upgrade screen
        // we clear the card selection
        if (s_card_selected_on_show != null &&
            !(screen is ScreenCardUpgrading) &&
            !(screen is ScreenPlayerUpgrading) &&
            !(screen is ScreenCardCollection))
        {
            s_card_selected_on_show = null;
        }
    }

    /// <summary>
    /// Springs the panel's local position to zero, the top of the list.
    /// </summary>
    private void scroll_to_top()
    {
        SpringPanel.Begin(m_panel_scroll_view.cachedGameObject, MathHelper.VECTOR3_ZERO, m_scroll_to_top_strength, 0.01f);
    }
    
    /// <summary>
    /// Only switching to a different deck activates it and clears the selection; re-applying the
    /// same deck, as on return to Idle, just redraws. Cards hidden from inventory are skipped and
    /// use no slot. Tower cards go to the tower slot; others take grid slots in order. Example: [A,
    /// T(tower), B] puts A in slot 0, T in the tower slot and B in slot 1. Each deck card's BaseID
    /// must be a key in Inventory, and the grid needs a slot for each shown non-tower card.
    /// </summary>
    private void set_deck(Deck deck)
    {
        if (m_current_deck != deck)
        {
            deck.activate_deck();
            s_card_selected_on_show = null;
        }
        m_current_deck = deck;
        int i = 0;
        foreach (CardReferenceBase card in m_current_deck.Cards)
        {
            if (!Main.CardManager.Inventory[card.BaseID].ShowInInventory)
            {
                continue;
            }
            WidgetCardSlotInventory card_slot = null;
            if (card.CardType == CardType.Tower)
            {
                card_slot = m_current_deck_tower_card;
            }
            else
            {
                card_slot = m_current_deck_card_slots[i++];
            }
            card_slot.set_card(card, false);
            card_slot.set_selected(s_card_selected_on_show != null && card_slot.CardReference == s_card_selected_on_show);
        }
        // The button whose index equals the deck's ID gets the selected sprite and its indicator;
        // all others get the unselected look.
        for (int deck_index = 0; deck_index < m_show_deck_button_groups.Length; ++deck_index)
        {
            if (deck_index == m_current_deck.ID)
            {
                m_show_deck_button_groups[deck_index].m_sprite.normalSprite = SPRITE_DECK_BUTTON_SELECTED;
                m_show_deck_button_groups[deck_index].m_indicator.SetActive(true);
                continue;
            }
            m_show_deck_button_groups[deck_index].m_sprite.normalSprite = SPRITE_DECK_BUTTON_UNSELECTED;
            m_show_deck_button_groups[deck_index].m_indicator.SetActive(false);
        }
        refresh_average_mana_cost();
        m_current_deck_grid.Reposition();
    }

    /// <summary>
    /// Sums the mana of cards shown in inventory and divides by the deck's card count, formatted to
    /// one decimal. Example: costs 3, 4, 5 and 4 give 16 / 4 = "4.0". With no deck or an empty deck
    /// the label is left unchanged.
    /// </summary>
    private void refresh_average_mana_cost()
    {
        if (m_current_deck != null &&
            m_current_deck.Cards.Count > 0)
        {
            float total_mana_cost = 0.0f;
            foreach (CardReferenceBase card in m_current_deck.Cards)
            {
                if (!Main.CardManager.Inventory[card.BaseID].ShowInInventory)
                {
                    continue;
                }
                total_mana_cost += card.ManaCost;
            }
            m_label_average_mana_cost.text = Localization.Format("LABEL_AVERAGE_MANA_COST", (total_mana_cost / m_current_deck.Cards.Count).ToString("0.0"));
        }
    }

    /// <summary>
    /// Lays out every definition shown in inventory. Owned cards already in the current deck are
    /// skipped, since the deck slots show them. Owned cards go to the tower or normal group by
    /// type, and the rest go to the locked group as level 1 references. The three counters are both
    /// slot indices and, afterwards, the number of filled slots. They decide which groups are
    /// visible, how groups anchor to each other, and which slots are cleared.
    /// </summary>
    private void refresh_cards()
    {
        var cards = Main.CardManager.DefinitionsExternal.Where(x => x.Value.ShowInInventory);

        int normal_index = 0;
        int tower_index = 0;
        int locked_index = 0;
        foreach (var card in cards)
        {
            CardReferenceBase card_reference = null;
            WidgetCardSlot     card_slot     = null;
            CardInventory      card_inventory= null;
            // TryGetValue leaves card_inventory null when the player does not own the card.
            Main.CardManager.Inventory.TryGetValue(card.Key, out card_inventory);
            bool in_inventory = card_inventory != null && card_inventory.ShowInInventory;
            // Compared by BaseID, so a deck card at another level still counts as in the deck.
            if (in_inventory && m_current_deck.Cards.Exists(y => y.BaseID == card.Value.BaseID))
            {
                continue;
            }
            // An inventory entry that is not shown is treated like an unowned card and goes to the
            // locked group.
            if (!in_inventory)
            {
                card_inventory = null;
            }
            if (card_inventory != null)
            {
                if (card_inventory.Card.CardType == CardType.Tower)
                {
                    card_slot = m_inventory_group_tower.get_widget_card_slot(tower_index++);
                }
                else
                {
                    card_slot = m_inventory_group_normal.get_widget_card_slot(normal_index++);
                }
                card_reference = card_inventory.Card;
            }
            else
            {
                card_slot = m_inventory_group_locked.get_widget_card_slot(locked_index++);
                card_reference = Main.CardManager.get_card_reference(card.Key, 1);
            }
            card_slot.set_card(card_reference, false);
            // Slots that are not WidgetCardSlotInventory give null here and get no selection
            // state.
            WidgetCardSlotInventory card_slot_inventory = card_slot as WidgetCardSlotInventory;
            if (card_slot_inventory != null)
            {
                card_slot_inventory.set_selected(s_card_selected_on_show != null && card_reference == s_card_selected_on_show);
            }
        }
        m_inventory_group_normal.m_parent.gameObject.SetActive(normal_index != 0);
        m_inventory_group_tower.m_parent.gameObject.SetActive(tower_index != 0);
        m_inventory_group_locked.m_parent.gameObject.SetActive(locked_index != 0);

        // Anchors chain the groups so a missing group leaves no gap. The tower group anchors at
        // its own default anchor when there are normal cards, and otherwise at the normal group's.
        // The locked group anchors at its own default when there are tower cards, otherwise at the
        // tower group's default when there are normal cards, otherwise at the normal group's.
        // Example: normals but no towers puts the locked group where the tower group would sit.
        Transform m_anchor_normal = m_inventory_group_normal.m_anchor_default;
        Transform m_anchor_tower = m_inventory_group_normal.m_anchor_default;
        if (normal_index != 0)
        {
            m_anchor_normal = m_anchor_tower = m_inventory_group_tower.m_anchor_default;
        }
        if (tower_index != 0)
        {
            m_anchor_tower = m_inventory_group_locked.m_anchor_default;
        }
        m_inventory_group_locked.m_anchor = m_anchor_tower;
        m_inventory_group_tower.m_anchor = m_anchor_normal;

        // Each group receives its number of filled slots, so slots left from a longer earlier
        // layout can be cleared.
        m_inventory_group_normal.clear_slots(normal_index);
        m_inventory_group_tower.clear_slots(tower_index);
        m_inventory_group_locked.clear_slots(locked_index);

        m_inventory_group_normal.reposition();
        m_inventory_group_tower.reposition();
        // Nothing in this method fills the coming-soon group; it is only repositioned with the
        // others.
        m_inventory_group_coming_soon.reposition();
        m_inventory_group_locked.reposition();

        refresh_card_counts();
    }

    /// <summary>
    /// Totals count definitions shown in inventory, by type. Collected counts those whose BaseID is
    /// a key in Inventory, whether or not that entry is shown. Example: 20 shown normal definitions
    /// with 12 owned passes 12 and 20 to the phrase.
    /// </summary>
    private void refresh_card_counts()
    {
        int total_cards_normal = 0;
        int total_cards_tower = 0;
        int collected_cards_normal = 0;
        int collected_cards_tower = 0;
        foreach (var card in Main.CardManager.DefinitionsExternal)
        {
            if (!card.Value.ShowInInventory)
            {
                continue;
            }
            if (card.Value.CardType == CardType.Tower)
            {
                total_cards_tower++;
            }
            else
            {
                total_cards_normal++;
            }
            if (Main.CardManager.Inventory.ContainsKey(card.Value.BaseID))
            {
                if (card.Value.CardType == CardType.Tower)
                {
                    collected_cards_tower++;
                }
                else
                {
                    collected_cards_normal++;
                }
            }
        }
        m_label_normal_cards_found.text = Localization.Format("PHRASE_CARDS_FOUND", collected_cards_normal, total_cards_normal);
        m_label_tower_cards_found.text = Localization.Format("PHRASE_CARDS_FOUND", collected_cards_tower, total_cards_tower);
    }

    /// <summary>
    /// Shrinks the enlarged drop slot back to its normal size and forgets it. It is safe to call
    /// when no slot is enlarged.
    /// </summary>
    private void reset_drag_slot()
    {
        if (m_drag_slot != null)
        {
            m_drag_slot.reset_size();
            m_drag_slot = null;
        }
    }

    /// <summary>
    /// Applies a state to every widget group. Entering Idle re-runs set_deck on the saved deck, so
    /// the slots match Deck.Cards again, and drops the drag slot without resizing it. Entering a
    /// replace state springs the list to the top, plays that state's tween and puts
    /// m_replacement_card in its slot. In the flag table, controllers work only in Idle. Grid slots
    /// shake and drag only in ReplaceNormalCard, and the tower slot only in ReplaceTowerCard.
    /// </summary>
    private void set_screen_state(ScreenState state)
    {
        m_screen_state = state;

		NGUITools.SetActive(m_replace_normal_card_objects, m_screen_state == ScreenState.ReplaceNormalCard);
        NGUITools.SetActive(m_replace_tower_card_objects, m_screen_state == ScreenState.ReplaceTowerCard);
        
		switch (m_screen_state)
        {
            case ScreenState.Idle:
                NGUITools.SetActive(m_idle_state_objects, true);
                m_replace_normal_card_tween_controller.reset(false);
                set_deck(m_current_deck);
                m_drag_slot = null;
                break;
            default:
                scroll_to_top();
                if (m_screen_state == ScreenState.ReplaceNormalCard)
                {
                    m_replace_normal_card_tween_controller.play(0);
                    m_replace_normal_card_card_slot.set_card(m_replacement_card, false);
                }
                else if (m_screen_state == ScreenState.ReplaceTowerCard)
                {
                    m_replace_tower_tween_controller.play(0);
                    m_replace_tower_card_card_slot.set_card(m_replacement_card, false);
                }
                break;
        }
        foreach (WidgetCardSlotInventory card_slot in m_current_deck_card_slots)
        {
            card_slot.IsControllerEnabled = m_screen_state == ScreenState.Idle;
            card_slot.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
            card_slot.IsDragEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
        }
        // The scroll view is off outside Idle, so dragging cards does not also scroll the list.
        m_scroll_view.enabled = m_screen_state == ScreenState.Idle;

        m_replace_normal_card_card_slot.IsDragEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
        m_replace_tower_card_card_slot.IsDragEnabled = m_screen_state == ScreenState.ReplaceTowerCard;

        m_current_deck_tower_card.IsControllerEnabled = m_screen_state == ScreenState.Idle;
        m_current_deck_tower_card.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceTowerCard;
        m_current_deck_tower_card.IsDragEnabled = m_screen_state == ScreenState.ReplaceTowerCard;

        m_inventory_group_normal.IsControllersEnabled = m_screen_state == ScreenState.Idle;
        m_inventory_group_normal.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceNormalCard;
        m_inventory_group_tower.IsControllersEnabled = m_screen_state == ScreenState.Idle;
        m_inventory_group_tower.IsCardShakeEnabled = m_screen_state == ScreenState.ReplaceTowerCard;

        m_inventory_group_coming_soon.IsControllersEnabled = m_screen_state == ScreenState.Idle;

        m_inventory_group_locked.IsControllersEnabled = m_screen_state == ScreenState.Idle;
    }

    /// <summary>
    /// The card's type picks the state. m_replacement_card is assigned first because
    /// set_screen_state reads it.
    /// </summary>
    private void show_card_replacement(CardReferenceBase card)
    {
        m_replacement_card = card;
        if (card.CardType == CardType.Tower)
        {
            set_screen_state(ScreenState.ReplaceTowerCard);
            return;
        }
        set_screen_state(ScreenState.ReplaceNormalCard);
    }

    /// <summary>
    /// Clicking an inventory slot clears its new flags. In Idle, a click on a locked slot shows the
    /// locked description of the first arena whose cards contain that BaseID. If no arena has it,
    /// nothing is shown.
    /// </summary>
    private void on_card_slot_clicked_listener(WidgetCardSlot slot)
    {
        if (!IsShowing)
        {
            return;
        }
        WidgetCardSlotInventory inventory_card = slot as WidgetCardSlotInventory;
        if (inventory_card != null)
        {
            inventory_card.clear_new_flags();
        }
        if (m_screen_state == ScreenState.Idle &&
            m_inventory_group_locked.m_widget_card_slots.Contains(slot as WidgetCardSlotLocked))
        {
            Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ArenaCards.ContainsKey(slot.CardReference.BaseID));
            if (arena == null)
            {
                return;
            }
            show_error_flyoff<FlyoffTextUpCardLocked>(arena.DescriptionCardLocked, null, default(Vector3));
            return;
        }
    }

    /// <summary>
    /// The slot is the deck slot whose card is being replaced; its reference must be in Deck.Cards,
    /// found by reference. The old widget goes back to the pool and the replacement widget moves
    /// into the target slot. The deck is written only after the retract animation's duration.
    /// Saving and returning to Idle then redraw the deck, and refresh_cards moves the old card back
    /// to the inventory.
    /// </summary>
    private IEnumerator replace_card_coroutine(WidgetCardSlot slot)
    {
        if (m_is_busy)
        {
            yield break;
        }
        int index = m_current_deck.Cards.IndexOf(slot.CardReference);
        if (index < 0)
        {
            yield break;
        }
        WidgetCardSlot target_slot = null;
        WidgetCardSlot replace_slot = null;
        if (m_screen_state == ScreenState.ReplaceNormalCard)
        {
            // For normal cards the target is the grid slot holding this exact reference; for
            // towers it is the single tower slot.
            target_slot = m_current_deck_card_slots.FirstOrDefault(x => x.CardReference == m_current_deck.Cards[index]);
            replace_slot = m_replace_normal_card_card_slot;
        }
        else if (m_screen_state == ScreenState.ReplaceTowerCard)
        {
            target_slot = m_current_deck_tower_card;
            replace_slot = m_replace_tower_card_card_slot;
        }
        if (target_slot == null || replace_slot == null)
        {
            yield break;
        }
        WidgetCardExternalBase replaced_card = target_slot.detach_card();
        replaced_card.return_to_pool();
        target_slot.attach_card(replace_slot.detach_card());
        float duration = target_slot.retract_card();
        // The coroutine runs straight through to its first yield, so the busy flag is set before
        // any other call can start a second replacement.
        m_is_busy = true;
        yield return new WaitForSeconds(duration);
        m_current_deck.Cards[index] = m_replacement_card;
        m_current_deck.save();
        set_screen_state(ScreenState.Idle);
        refresh_cards();
        m_is_busy = false;
        if (on_card_swap_event != null)
        {
            on_card_swap_event(m_current_deck, replaced_card.CardReference, m_replacement_card);
        }
    }

    /// <summary>
    /// Plays the first-time scroll from the top of the list (YMax) to the bottom (YMin). The clip
    /// height (w of NGUI's base clip region) is stretched to 10000 so the whole list stays visible
    /// while it moves. Each frame sets the clip offset to position.y minus the clip region's y,
    /// keeping the clip in step with the panel. If the screen is not active once transitions end,
    /// the coroutine stops with the panel still marked dirty, and OnDisable restores it later.
    /// </summary>
    private IEnumerator ftue_scroll_coroutine()
    {
        Transform panel_transform = m_panel_scroll_view.transform;
        
        // Set panel clip for FTUE-specific animation
        m_clip_region_original = m_panel_scroll_view.baseClipRegion;
        Vector4 clip_region_temporary = m_panel_scroll_view.baseClipRegion;
        clip_region_temporary.w = 10000f;
        m_panel_scroll_view.baseClipRegion = clip_region_temporary;

        // Save initial panel position and clip offset
        m_position_original = panel_transform.localPosition;
        m_clip_offset_original = m_panel_scroll_view.clipOffset;

        // Move the panel to the maximum top
        Vector3 start_position = new Vector3(0f, m_scroll_view.YMax, 0f);
        Vector3 end_position = new Vector3(0f, m_scroll_view.YMin, 0f);
        panel_transform.localPosition = start_position;
        m_panel_scroll_view.clipOffset = new Vector2(m_panel_scroll_view.clipOffset.x, panel_transform.localPosition.y - m_panel_scroll_view.baseClipRegion.y);
        m_is_panel_dirty = true;
        
        // Waits a frame before checking the ScreenManager transition state.
        yield return null;

        // Make sure we're not interrupted
        yield return new WaitWhile(() => MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning);
        if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenCardCollection>())
        {
            yield break;
        }

        // The state is assigned directly, bypassing set_screen_state, so widget flags stay as they
        // were while input is disabled.
        m_screen_state = ScreenState.FTUEScroll;
        disable_input(this);
        float time_start = Time.time;
        float t = 0f;
        while (t <= 1f)
        {
            // Example: duration 2 and 1 second elapsed give t = 0.5. The loop ends on the first
            // frame after t passes 1, so the last frame samples the curve just past 1.
            t = (Time.time - time_start) / m_ftue_scroll_duration;
            m_panel_scroll_view.baseClipRegion = clip_region_temporary;
            panel_transform.localPosition = Vector3.Lerp(start_position, end_position, m_ftue_scroll_animation_curve.Evaluate(t));
            m_panel_scroll_view.clipOffset = new Vector2(m_panel_scroll_view.clipOffset.x, panel_transform.localPosition.y - m_panel_scroll_view.baseClipRegion.y);
            yield return null;
        }
        enable_input(this);
        // Restore the clip region to its original value
        clip_region_temporary = m_panel_scroll_view.baseClipRegion;
        clip_region_temporary.w = m_clip_region_original.w;
        m_panel_scroll_view.baseClipRegion = clip_region_temporary;
        DidShowFTUEScroll = true;
        m_screen_state = ScreenState.Idle;
        m_is_panel_dirty = false;

        if (on_ftue_scroll_finished_event != null)
        {
            on_ftue_scroll_finished_event(this);
        }
    }
    
    /// <summary>
    /// In a replace state, clicking the replacement card itself cancels. Clicking a card in the
    /// deck replaces that card.
    /// </summary>
    private void on_card_click_listener(WidgetCardBase card)
    {
        if ((IsShowing && m_screen_state == ScreenState.ReplaceNormalCard) ||
            m_screen_state == ScreenState.ReplaceTowerCard)
        {
            if (card.CardDefinition == m_replacement_card.CardDefinition)
            {
                card.reset_position();
                set_screen_state(ScreenState.Idle);
                return;
            }
            WidgetCardSlotInventory target = get_current_deck_slot(card.CardDefinition);
            if (target != null)
            {
                StartCoroutine(replace_card_coroutine(target));
            }
        }
    }

    /// <summary>
    /// The dragged card blocks pointer events for itself, so the slot beneath it is found by
    /// raycast. Only the first slot in the hits counts. If it is already the enlarged slot, nothing
    /// changes. Otherwise the previous slot shrinks and the new one grows if it accepts drops. With
    /// no slot under the pointer, the enlarged slot shrinks.
    /// </summary>
    private void on_card_drag_listener(WidgetCardBase card)
    {
        if ((IsShowing && m_screen_state == ScreenState.ReplaceNormalCard) ||
            m_screen_state == ScreenState.ReplaceTowerCard)
        {
            // We have to make the raycast manually because the mouse events are blocked
            // for the dragged card itself.
            Physics2D.RaycastNonAlloc(UICamera.currentRay.origin, UICamera.currentRay.direction, m_raycast_hit_results);
            for (int i = 0; i < m_raycast_hit_results.Length; ++i)
            {
                RaycastHit2D hit = m_raycast_hit_results[i];
                if (hit.collider == null)
                {
                    continue;
                }
                WidgetCardSlotInventory card_slot = hit.collider.GetComponent<WidgetCardSlotInventory>();
                if (card_slot == null)
                {
                    continue;
                }
                if (card_slot == m_drag_slot)
                {
                    return;
                }
                reset_drag_slot();
                if (!card_slot.IsCardDragDestination)
                {
                    return;
                }
                m_drag_slot = card_slot;
                card_slot.resize(m_drag_slot_card_size);
                return;
            }
            reset_drag_slot();
        }
    }

    /// <summary>
    /// Stops the dragged card's deck slot from shaking while it is picked up. Cards that are not in
    /// the deck, such as the replacement, have no deck slot and skip this.
    /// </summary>
    private void on_card_drag_start_listener(WidgetCardBase card)
    {
        if ((IsShowing && m_screen_state == ScreenState.ReplaceNormalCard) ||
            m_screen_state == ScreenState.ReplaceTowerCard)
        {
            // Change the dragging card's z position to m_card_drag_z_position
            Vector3 local_position = card.LocalPosition;
            local_position.z = m_card_drag_z_position;
            card.LocalPosition = local_position;

            WidgetCardSlotInventory slot_original = get_current_deck_slot(card.CardDefinition);
            if (slot_original != null)
            {
                slot_original.IsCardShakeEnabled = false;
            }
        }
    }

    /// <summary>
    /// Outside replace states, release only resets z. In replace states the first slot hit decides
    /// the outcome. A slot that refuses drops cancels to Idle. A deck card dropped on itself
    /// retracts back. Dropped on the replacement it triggers a replace, and on another deck card it
    /// swaps places. The replacement card dropped on itself cancels, and on a deck card replaces
    /// it. A drop on no slot cancels for the replacement and returns a deck card to its place.
    /// </summary>
    private void on_card_drag_release_listener(WidgetCardBase card)
    {
        if (!IsShowing)
        {
            return;
        }
        // Reset the card's z position back to 0
        Vector3 local_position = card.LocalPosition;
        local_position.z = 0;
        card.LocalPosition = local_position;
        switch (m_screen_state)
        {
            case ScreenState.ReplaceNormalCard:
            case ScreenState.ReplaceTowerCard:
                Physics2D.RaycastNonAlloc(UICamera.currentRay.origin, UICamera.currentRay.direction, m_raycast_hit_results);
                WidgetCardSlotInventory slot_original = get_current_deck_slot(card.CardDefinition);
                for (int i = 0; i < m_raycast_hit_results.Length; ++i)
                {
                    RaycastHit2D hit = m_raycast_hit_results[i];
                    if (hit.collider == null)
                    {
                        continue;
                    }
                    WidgetCardSlotInventory destination = hit.collider.GetComponent<WidgetCardSlotInventory>();
                    if (destination == null)
                    {
                        continue;
                    }
                    if (!destination.IsCardDragDestination)
                    {
                        set_screen_state(ScreenState.Idle);
                        return;
                    }
                    if (card.CardDefinition != m_replacement_card.CardDefinition)
                    {
                        if (card.CardDefinition == destination.CardReference.CardDefinition)
                        {
                            destination.IsCardShakeEnabled = true;
                            destination.reset_size();
                            destination.retract_card();
                        }
                        else if (destination.CardReference.CardDefinition == m_replacement_card.CardDefinition)
                        {
                            StartCoroutine(replace_card_coroutine(slot_original));
                        }
                        else
                        {
                            // Swap example: deck cards at indices 2 and 5 trade places, so index 2
                            // then holds the card from 5 and index 5 the card from 2. Both widgets
                            // are detached before either is attached, so neither is lost, and the
                            // deck is saved at once.
                            slot_original.IsCardShakeEnabled = true;
                            int index_original = m_current_deck.Cards.IndexOf(slot_original.CardReference);
                            int index_destination = m_current_deck.Cards.IndexOf(destination.CardReference);
                            WidgetCardExternalBase card_slot_destination = destination.detach_card();
                            WidgetCardExternalBase card_slot_original = slot_original.detach_card();
                            destination.attach_card(card_slot_original);
                            destination.reset_size();
                            destination.retract_card();
                            destination.set_card(card_slot_original.CardReference, false);
                            slot_original.attach_card(card_slot_destination);
                            slot_original.reset_size();
                            slot_original.retract_card();
                            slot_original.set_card(card_slot_destination.CardReference, false);
                            m_current_deck.Cards[index_original] = card_slot_destination.CardReference;
                            m_current_deck.Cards[index_destination] = card_slot_original.CardReference;
                            m_current_deck.save();
                        }
                        return;
                    }
                    else
                    {
                        if (destination.CardReference.CardDefinition == m_replacement_card.CardDefinition)
                        {
                            set_screen_state(ScreenState.Idle);
                        }
                        else
                        {
                            StartCoroutine(replace_card_coroutine(destination));
                        }
                        return;
                    }
                }
                if (card.CardDefinition == m_replacement_card.CardDefinition)
                {
                    set_screen_state(ScreenState.Idle);
                }
                else
                {
                    slot_original.IsCardShakeEnabled = true;
                    card.reset_position();
                }
                break;
        }
    }
    
    /// <summary>
    /// Opens the card info popup for the slot's card, passing the current deck.
    /// </summary>
    private void on_card_info_clicked_listener(WidgetCardSlotInventory slot)
    {
        if (IsShowing)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().show(slot.CardReference, true, m_current_deck);
        }
    }

    /// <summary>
    /// The Use button clears the static selection and this slot's highlight, then enters replace
    /// mode with that card.
    /// </summary>
    private void on_use_button_clicked_listener(WidgetCardSlotInventory slot)
    {
        if (IsShowing)
        {
            s_card_selected_on_show = null;
            slot.set_selected(false);
            show_card_replacement(slot.CardReference);
        }
    }
    /// <summary>
    /// Remembers the upgraded card so it is highlighted when the lists are redrawn after returning
    /// from the upgrade screens.
    /// </summary>
    private void on_card_upgrade_finished_listener(CardInventory inventory, bool success)
    {
        if (IsShowing)
        {
            s_card_selected_on_show = inventory.UpgradedCard;
        }
    }
    
    /// <summary>
    /// Use from the info popup enters the same replace mode as the slot's Use button.
    /// </summary>
    private void on_popup_card_info_use_clicked_listener(CardReferenceBase card)
    {
        if (IsShowing)
        {
            show_card_replacement(card);
        }
    }

    /// <summary>
    /// New or changed cards redraw both the deck slots and the inventory groups.
    /// </summary>
    private void on_card_inventory_update_finished_listener(int num_new_cards)
    {
        if (IsShowing)
        {
            set_deck(m_current_deck);
            refresh_cards();
        }
    }

    /// <summary>
    /// Both owned-card groups switch sort order together.
    /// </summary>
    public void on_toggle_sort_method_clicked_listener()
    {
        if (IsShowing)
        {
            m_inventory_group_normal.toggle_sort_method();
            m_inventory_group_tower.toggle_sort_method();
        }
    }

    /// <summary>
    /// Deck slots are collected, inactive ones included, and the groups are initialised before
    /// base.Awake runs. The show-event subscription is made once here, not in add_listeners.
    /// </summary>
    protected override void Awake()
    {
        m_current_deck_card_slots = m_current_deck_grid.GetComponentsInChildren<WidgetCardSlotInventory>(true);
        m_inventory_group_coming_soon.init();
        m_inventory_group_locked.init();
        m_inventory_group_normal.init();
        m_inventory_group_tower.init();
        on_screen_show_event += on_screen_show_listener;
        base.Awake();
    }

    #region Classes

    /// <summary>
    /// Non-generic subclasses of the generic group, one per slot type, so each can be used as a
    /// serialized field.
    /// </summary>
    [Serializable]
    private class WidgetInventoryGroupComingSoonCards : WidgetInventoryGroup<WidgetCardSlotComingSoon>
    {
    }
    [Serializable]
    private class WidgetInventoryGroupLockedCards : WidgetInventoryGroup<WidgetCardSlotLocked>
    {
    }
    [Serializable]
    private class WidgetInventoryGroupNormalCards : WidgetInventoryGroup<WidgetCardSlotNormal>
    {
    }
    [Serializable]
    private class WidgetInventoryGroupTowerCards : WidgetInventoryGroup<WidgetCardSlotTower>
    {
    }

    #endregion

    #endregion
}
