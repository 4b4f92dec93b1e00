/*
 * Shows the cards the player received from clan donations for one card. on_show takes the first
 * entry from DonationManager.CardsReceived and puts its card into the card slot. It then caches
 * every entry for that same card, along with the summed count, the inventory delta and any
 * overflow soft currency. The populate_* methods fill labels, emblems and donor widgets from that
 * cache; initialize_donors must run first so the secondary donor widgets are known. The try_show_*
 * methods start coroutines that fly cards into the slot while counting its displayed total up, and
 * fly overflow soft currency into the top HUD. on_dismiss clears the claimed donations and the
 * cached state, and hides the HUD it may have shown.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WidgetClanCardReceived : MonoBehaviour, ITriggerResize {
    /// <summary>
    /// Result of on_show; any value other than None means cache() did not run.
    /// </summary>
    public enum ShowError {
        None,
        NoCardsReceived,
        SetCardFailed
    }

    [SerializeField] private UIButton m_button_donors_secondary;
    [SerializeField] private WidgetCardSlotInventory m_card_slot;

    [SerializeField] private float m_flyoff_delay = 0.5f;
    [SerializeField] private Transform m_flyoff_source;

    [SerializeField] private UIGrid m_grid_donors_secondary;
    [SerializeField] private UILabel m_label_more;
    [SerializeField] private UILabel m_label_total_received;

    [SerializeField] private UISprite[] m_sprites_emblem;

    [SerializeField] private UITweener m_tween_show_donors_secondary;
    [SerializeField] private WidgetScrollableCardReceived[] m_widgets_donor_primary;

    private CardDefinitionExternalBase m_card_definition;
    private CardReceived[] m_cards_received;
    /// <summary>
    /// Cards actually added to inventory: the change data's AmountAdded when DonationManager has
    /// change data for this card, otherwise the summed received count.
    /// </summary>
    private int m_inventory_delta;
    /// <summary>
    /// Slot inventory count read in cache(). populate_totals and the card flyoff coroutine show
    /// this value minus m_inventory_delta as the starting count.
    /// </summary>
    private int m_inventory_after;
    private bool m_is_showing_secondary_donors;
    private int m_overflow_currency_soft;
    private int m_total_cards_received;
    private WidgetScrollableCardReceived[] m_widgets_donor_secondary;
    /// <summary>
    /// Reused scratch list for cache(); ToArray copies it into a new array, so clearing it on a
    /// later call leaves m_cards_received intact.
    /// </summary>
    private List<CardReceived> m_cards_received_temp_list = new List<CardReceived>(2);

    public event Action<Transform> on_resize_event;

    public CardReceived[] CardsReceived { get { return m_cards_received; } }

    /// <summary>
    /// Must run before populate_donors, which reads this array. Passing true includes inactive
    /// children, so hidden grid rows are found too.
    /// </summary>
    public void initialize_donors() {
        m_widgets_donor_secondary = m_grid_donors_secondary.GetComponentsInChildren<WidgetScrollableCardReceived>(true);
    }

    /// <summary>
    /// The order matters: set_card fixes m_card_definition, which cache() filters on. If set_card
    /// fails, cache() is skipped and the cached arrays stay as they were.
    /// </summary>
    public ShowError on_show() {
        CardReceived first_card_received = get_cards_received().first();

        if (first_card_received == null) {
            return ShowError.NoCardsReceived;
        }

        if (!set_card(first_card_received)) {
            return ShowError.SetCardFailed;
        }

        cache();

        return ShowError.None;
    }

    /// <summary>
    /// Claimed donations are cleared only if a card was set. The top HUD is then hidden unless the
    /// current screen requested it, undoing what the currency flyoff coroutine may have shown.
    /// </summary>
    public void on_dismiss() {
        if (m_card_definition != null) {
            MonoBehaviourSingleton<DonationManager>.Instance.clear_claimed_donations(m_card_definition);
        }

        WidgetPlayerResource widget_currency_soft = UIManager.HUDTop.get_widget(PlayerResourceType.CurrencySoft, false);

        if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_hud_top_requested() && widget_currency_soft != null) {
            widget_currency_soft.restore_parent();
            UIManager.HUDTop.dismiss();
        }

        m_card_definition = null;
        m_cards_received = null;

        UIHelper.stop_tween_and_reset(m_tween_show_donors_secondary);

        m_is_showing_secondary_donors = false;
    }

    public  void on_button_donors_secondary_clicked() {
        m_is_showing_secondary_donors = !m_is_showing_secondary_donors;

        UIHelper.play_tween(m_tween_show_donors_secondary, m_is_showing_secondary_donors);
    }

    /// <summary>
    /// Example: 10 cards in inventory after the donation with a delta of 4 gives a slot count of 6,
    /// which show_card_flyoffs_coroutine later counts up to 10. Math.Max keeps the count from going
    /// negative.
    /// </summary>
    public void populate_totals() {
        m_label_total_received.text = string.Format("+{0}", m_total_cards_received);
        m_card_slot.CountOverride = Math.Max(0, m_inventory_after - m_inventory_delta);
    }

    public void populate_emblems() {
        UIHelper.set_sprite(m_sprites_emblem, MonoBehaviourSingleton<ClanManager>.Instance.CurrentClanEmblem.ID);
    }

    /// <summary>
    /// With more cards than primary widgets, the last primary widget is emptied and the remaining
    /// cards spill into the secondary grid. Example: 5 cards, 3 primary and 4 secondary widgets:
    /// primary 0-1 get cards 0-1, primary 2 gets null, the label shows 3 more, secondary 0-2 get
    /// cards 2-4 and secondary 3 gets null.
    /// </summary>
    public void populate_donors() {
        int num_cards_received = m_cards_received.Length;
        int num_widgets_donor_primary = m_widgets_donor_primary.Length;
        int num_widgets_donor_secondary = m_widgets_donor_secondary.Length;

        bool is_more = num_cards_received > num_widgets_donor_primary;

        NGUITools.SetActive(m_button_donors_secondary, is_more);

        int i;

        if (is_more) {
            int num_donor_primary_donors = num_widgets_donor_primary - 1;
            int num_donor_secondary_donors = num_cards_received - num_donor_primary_donors;
            int num_donor_secondary_donors_populatable = Math.Min(num_widgets_donor_secondary, num_donor_secondary_donors);

            m_label_more.text = Localization.Format("LABEL_PLUS_NUMBER_MORE_ELLIPSES", num_donor_secondary_donors);

            for (i = 0; i < num_donor_primary_donors; i++) {
                m_widgets_donor_primary[i].populate(m_cards_received[i]);
            }

            // Guards against indexing -1 when there are no primary widgets.
            if (num_widgets_donor_primary > 0) {
                m_widgets_donor_primary[num_donor_primary_donors].populate(null);
            }

            for (i = 0; i < num_donor_secondary_donors_populatable; i++) {
                m_widgets_donor_secondary[i].populate(m_cards_received[num_donor_primary_donors + i]);
            }

            // Continues from where the filled secondary widgets stop, clearing the rest.
            for (; i < num_widgets_donor_secondary; i++) {
                m_widgets_donor_secondary[i].populate(null);
            }

            // The callback runs once, because on_reposition unhooks itself, and it reports the new
            // grid layout through on_resize_event.
            m_grid_donors_secondary.onReposition = on_reposition;
            m_grid_donors_secondary.repositionNow = true;
        }
        else {
            m_label_more.text = string.Empty;

            for (i = 0; i < num_cards_received; i++) {
                m_widgets_donor_primary[i].populate(m_cards_received[i]);
            }

            for (; i < num_widgets_donor_primary; i++) {
                m_widgets_donor_primary[i].populate(null);
            }
        }
    }

    /// <summary>
    /// The HUD first shows the amount from before the overflow was added: with 1200 now and 200
    /// overflow it displays 1000. After the HUD finishes appearing, the flyoffs start and the
    /// display is set to 1200.
    /// </summary>
    private IEnumerator show_currency_soft_flyoffs_coroutine(PopupBase popup) {
        if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_hud_top_requested()) {
            UIManager.HUDTop.show(PlayerResourceType.CurrencySoft);
        }

        WidgetPlayerResource widget_currency_soft = UIManager.HUDTop.get_widget(PlayerResourceType.CurrencySoft, false);

        int currency_soft_end = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.CurrencySoft);
        int currency_soft_begin = currency_soft_end - m_overflow_currency_soft;

        widget_currency_soft.update_display(currency_soft_begin, true, false);

        float delay = UIManager.HUDTop.get_seconds_until_show_complete();

        if (delay > 0.0f) {
            yield return new WaitForSeconds(delay);
        }

        // Set only at this point, once the HUD is visible; try_show_currency_soft_flyoffs sets it
        // earlier only when the screen had already requested the HUD.
        popup.PullCurrencySoft = true;
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, m_overflow_currency_soft, 0.0f, m_flyoff_source);
        widget_currency_soft.update_display(currency_soft_end, false, false);
    }

    /// <summary>
    /// Starts only when cards were actually added; a delta of zero or less shows no flyoffs.
    /// </summary>
    public void try_show_card_flyoffs() {
        if (m_inventory_delta > 0) {
            StartCoroutine(show_card_flyoffs_coroutine());
        }
    }

    public void try_show_currency_soft_flyoffs(PopupBase popup) {
        bool is_show_currency_soft_flyoffs = m_overflow_currency_soft > 0;
        popup.PullCurrencySoft = MonoBehaviourSingleton<ScreenManager>.Instance.is_hud_top_requested() && is_show_currency_soft_flyoffs;

        if (is_show_currency_soft_flyoffs) {
            StartCoroutine(show_currency_soft_flyoffs_coroutine(popup));
        }
    }

    private static List<CardReceived> get_cards_received() {
        List<CardReceived> cards_received = MonoBehaviourSingleton<DonationManager>.Instance.CardsReceived;
        return cards_received;
    }

    private static CardChangeData get_change_data(CardDefinitionExternalBase card_definition) {
        CardChangeData change_data = MonoBehaviourSingleton<DonationManager>.Instance.get_cards_received_change_data(card_definition);
        return change_data;
    }

    /// <summary>
    /// Keeps only entries whose Card equals the card chosen in set_card, then sums their
    /// NumReceived into the total.
    /// </summary>
    private void cache() {
        List<CardReceived> list_cards_received = get_cards_received();

        CardReceived card_received;
        m_cards_received_temp_list.Clear();

        for (int i = 0; i < list_cards_received.Count; i++) {
            card_received = list_cards_received[i];

            if (card_received.Card == m_card_definition) {
                m_cards_received_temp_list.Add(card_received);
            }
        }

        m_cards_received = m_cards_received_temp_list.ToArray();

        m_total_cards_received = 0;

        for (int i = 0; i < m_cards_received.Length; i++) {
            m_total_cards_received += m_cards_received[i].NumReceived;
        }

        CardChangeData change_data = get_change_data(m_card_definition);

        // The summed count is the fallback when DonationManager has no change data for this card,
        // and overflow currency then stays zero.
        m_inventory_delta = m_total_cards_received;
        m_overflow_currency_soft = 0;

        if (change_data != null) {
            m_inventory_delta = change_data.AmountAdded;
            m_overflow_currency_soft = change_data.OverflowCurrencySoft;
        }

        CardInventory card_inventory = m_card_slot.Inventory;

        // A slot with no inventory counts as zero, and the displayed counts clamp at zero through
        // Math.Max.
        if (card_inventory == null) {
            m_inventory_after = 0;
        }
        else {
            m_inventory_after = card_inventory.Count;
        }
    }

    /// <summary>
    /// Returns false when the card slot rejects the reference, which on_show reports as
    /// SetCardFailed; m_card_definition is already set by then.
    /// </summary>
    private bool set_card(CardReceived card_received) {
        m_card_definition = card_received.Card;

        CardManager card_manager = Main.CardManager;

        string base_id = m_card_definition.BaseID;
        int card_level;
        CardInventory card_inventory;
        
        // This handles the case when reinforced and actual copies of the card are in
        // the donation, in which case our inventory won't have the base card at the
        // proper level. For that reason we don't want to use get_card_reference()
        // which requires the inventory to have the card at the proper level.
        if (card_manager.Inventory.TryGetValue(m_card_definition.BaseID, out card_inventory)) {
            card_level = card_inventory.Card.Level;
        }
        else {
            // Shouldn't happen because our inventory should have at least the base
            // card at level 1. That card is the result of an unreinforced copy of the
            // real card being transformed into the base card.
            card_level = 1;
        }

        CardReferenceBase card_reference = card_manager.get_card_reference(base_id, card_level);

        bool result = m_card_slot.set_card(card_reference, false);

        return result;
    }

    /// <summary>
    /// Waits on unscaled time so the delay ignores Time.timeScale. It then waits one flyoff's
    /// duration before raising the slot count by one per spawn delay. Example: 10 after with a
    /// delta of 4 shows 7, 8, 9, 10.
    /// </summary>
    private IEnumerator show_card_flyoffs_coroutine() {
        float time_end = Time.unscaledTime + m_flyoff_delay;

        while (Time.unscaledTime < time_end) {
            yield return null;
        }

        Choreography.Options options = new Choreography.Options();

        options.ChoreographyOrigin = m_flyoff_source;
        options.BezierOptions.End = m_card_slot.Transform;

        MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoffs<FlyoffPopupCard>(options, m_inventory_delta);

        float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.get_flyoff_duration<FlyoffPopupCard>(1);

        yield return new WaitForSeconds(flyoff_duration);

        int amount = m_inventory_after - m_inventory_delta;

        for (int i = 0; i < m_inventory_delta; i++) {
            amount++;
            m_card_slot.CountOverride = Math.Max(0, amount);
            yield return MonoBehaviourSingleton<FlyoffManager>.Instance.SpawnDelayWaitForSeconds;
        }
    }

    /// <summary>
    /// Any press outside the toggle button closes the secondary donor panel. Presses on the button
    /// itself are left to on_button_donors_secondary_clicked so it can toggle normally.
    /// </summary>
    private void on_ui_press_listener(GameObject game_object, bool is_pressed) {
        if (m_is_showing_secondary_donors && is_pressed && !game_object.transform.IsChildOf(m_button_donors_secondary.transform)) {
            UIHelper.play_tween(m_tween_show_donors_secondary, false);
            m_is_showing_secondary_donors = false;
        }
    }	
	
	/// <summary>
	/// Subscribes only when the tween is assigned; OnDestroy removes the handler either way, which
	/// does nothing if it was never added.
	/// </summary>
	void Awake () {
        if (m_tween_show_donors_secondary != null) {
            UICamera.onPress += on_ui_press_listener;
        }
	}

    void OnDestroy() {
        UICamera.onPress -= on_ui_press_listener;
    }

    /// <summary>
    /// Unhooks itself so later grid repositions do not raise the resize event again.
    /// </summary>
    private void on_reposition() {
        m_grid_donors_secondary.onReposition = null;

        if (on_resize_event != null) {
            on_resize_event(m_grid_donors_secondary.transform);
        }
    }
}
