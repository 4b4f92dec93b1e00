/*
 * Guides the player through upgrading a card outside battle. Static register hooks global events,
 * and each one re-checks whether the tutorial may start, picks a target card, unregisters and
 * shows it. While it shows, screen, popup and click events move m_current_state between TapCard,
 * TapCardUpgrade and TapPopupUpgrade. refresh turns on the hint object for that state, and Update
 * keeps the hints on the deck slot. Clicking upgrade on the target card completes the tutorial.
 * s_target_card links the static selection to the showing instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TutorialCardLevelUp : TutorialInteractionHighlight
{
    /// <summary>
    /// Only TapCard, TapCardUpgrade and TapPopupUpgrade have hint objects in refresh; the other
    /// states show none.
    /// </summary>
    enum State
    {
        TapCard,
        TapCardUpgrade,
        TapPopupUpgrade,

        // hidden
        WaitingForPopup,
        WaitingForScreen,
        WaitingForTapCard,
    }

    /// <summary>
    /// Preferred upgrade target; if it cannot be upgraded, any upgradeable card is used instead.
    /// </summary>
    const string TARGET_CARD_BASE_ID = "U1010";

    /// <summary>
    /// Static so the card picked in unsubscribe_and_show reaches the shown instance. It is compared
    /// by reference with clicked slots and upgraded cards.
    /// </summary>
    static CardReferenceBase s_target_card = null;

    WidgetCardSlotInventory DeckCardSlot
    {
        // Finds the target's slot in the card collection screen and caches it once found. It stays
        // null, and is retried on the next access, while the screen or target is missing.
        get
        {
            if (m_deck_card_slot == null && s_target_card != null)
            {
                ScreenCardCollection screenCardCollection = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenCardCollection>();
                if (screenCardCollection != null)
                {
                    m_deck_card_slot = screenCardCollection.get_current_deck_slot(s_target_card);
                }
            }
            return m_deck_card_slot;
        }
    }

    /// <summary>
    /// Applied to the deck slot's glow whenever the highlight is pulled onto it.
    /// </summary>
    [SerializeField]
    int m_glow_render_queue = 3018;

    [SerializeField]
    Transform m_parent_tap_deck_card;

    [SerializeField]
    Transform m_parent_tap_deck_card_upgrade;

    [SerializeField]
    Transform m_parent_tap_card_info_upgrade;

    WidgetCardSlotInventory m_deck_card_slot;
    /// <summary>
    /// Depth of the slot's selected panel before it was raised; restored on card-info click and on
    /// dismiss.
    /// </summary>
    int m_deck_card_slot_depth;

    /// <summary>
    /// Starts waiting for the card screen, where the highlight targets the HUD bottom anchor.
    /// </summary>
    State m_current_state = State.WaitingForScreen;

    public static void register()
    {
        // Once completed, no listeners are attached, so the tutorial never triggers again.
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialCardLevelUp>())
            return;

        TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
        TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
        PopupBase.on_popup_dismiss_event += static_on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event += static_on_screen_show_listener;
    }

    public static void unregister()
    {
        TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
        TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
        PopupBase.on_popup_dismiss_event -= static_on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event -= static_on_screen_show_listener;
    }

    protected override Transform fetch_widget_transform()
    {
        // TapCardUpgrade and the hidden waiting states other than WaitingForScreen return null.
        switch (m_current_state)
        {
            case State.WaitingForScreen:
                return UIManager.HUDBottom.Anchor;

            case State.TapCard:
                return DeckCardSlot.transform;

            case State.TapPopupUpgrade:
                return MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().Anchor;
        }
        return null;
    }

    protected override void on_show_start()
    {
        base.on_show_start();
        // The HUD is locked to the card collection, and all hints stay hidden until a state is
        // reached.
        UIManager.HUDBottom.tutorial_lock<ScreenCardCollection>();
        MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Cards);
        NGUITools.SetActive(m_parent_tap_deck_card, false);
        NGUITools.SetActive(m_parent_tap_deck_card_upgrade, false);
        NGUITools.SetActive(m_parent_tap_card_info_upgrade, false);
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        WidgetCardSlotInventory slot = DeckCardSlot;
        // If the slot was never found, the depth restore, unlock, navigation reset and
        // widget-parent restore below are all skipped.
        if (slot == null) return;

        UIPanel panel = slot.Controller.PanelSelected;
        if (panel != null) panel.depth = m_deck_card_slot_depth;

        DeckCardSlot.TutorialLocked = false;

        UIManager.HUDBottom.unlock_all_buttons();
        MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
        restore_widget_parent();
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        PopupCardInfo.on_upgrade_clicked_event += on_upgrade_clicked_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
        ScreenCardCollection.on_ftue_scroll_finished_event += on_ftue_scroll_finished_listener;
        WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
        WidgetCardSlotInventory.on_card_info_clicked_event += on_card_info_clicked_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        PopupCardInfo.on_upgrade_clicked_event -= on_upgrade_clicked_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
        ScreenCardCollection.on_ftue_scroll_finished_event -= on_ftue_scroll_finished_listener;
        WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
        WidgetCardSlotInventory.on_card_info_clicked_event -= on_card_info_clicked_listener;
    }

    /// <summary>
    /// All four static listeners funnel into the same start check.
    /// </summary>
    static void static_on_popup_dismiss_listener(PopupBase popup)
    {
        unsubscribe_and_show();
    }

    static void static_on_screen_show_listener(ScreenBase screen)
    {
        unsubscribe_and_show();
    }

    static void on_tutorial_dismiss_listener(TutorialBase tutorial)
    {
        unsubscribe_and_show();
    }

    static void on_tutorial_heartbeat_listener()
    {
        unsubscribe_and_show();
    }

    /// <summary>
    /// Checks in order: not in battle, a main screen is showing, the UI is not busy and the
    /// unlock-chest tutorial is complete. Only then is a target searched for.
    /// </summary>
    static void unsubscribe_and_show()
    {
        if (Main.BattleManager.IsInBattle)
            return;

        // any main screens
        if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
            return;

        // do not proceed if any tutorials are active. this is to ensure another tutorial cannot be triggered in the middle
        // of a tutorial.
        if (MonoBehaviourSingleton<TutorialManager>.Instance.is_ui_busy())
            return;

        // Tutorial is currently looking for cards to upgrade. We could hard code showing at stage 1
        // but it's messy and we can check to see if they've already unlocked a chest.
        if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockChest>())
            return;

        // Check for certain cards to upgrage. The cards are found and referenced.
        CardInventory cardInventory;
        if (Main.CardManager.Inventory.TryGetValue(TARGET_CARD_BASE_ID, out cardInventory) && cardInventory.CanUpgrade)
        {
            // satisfies conditions
            s_target_card = cardInventory.Card;
        }
        else
        {
            // go get a more random card for upgrade
            IEnumerable<KeyValuePair<string, CardInventory>> upgradeable_cards = Main.CardManager.Inventory.Where(x => x.Value.CanUpgrade);
            if (!upgradeable_cards.Any())
                return;

            s_target_card = upgradeable_cards.First().Value.Card;
        }

        // Unregistering before showing stops later events from starting the tutorial a second
        // time.
        unregister();
        MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialCardLevelUp>();
    }

    void refresh()
    {
        MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Cards);
        // Each hint is active only in its own state, e.g. TapCardUpgrade shows just the
        // upgrade-button hint.
        NGUITools.SetActive(m_parent_tap_deck_card, m_current_state == State.TapCard);
        NGUITools.SetActive(m_parent_tap_deck_card_upgrade, m_current_state == State.TapCardUpgrade);
        NGUITools.SetActive(m_parent_tap_card_info_upgrade, m_current_state == State.TapPopupUpgrade);
    }

    void on_popup_show_listener(PopupBase popup)
    {
        if (!IsShowing) return;

        PopupCardInfo popupCardInfo = popup as PopupCardInfo;
        // For the card-info popup, the slot's glow is reset, the highlight moves to the popup and
        // the popup is locked.
        if (popupCardInfo != null)
        {
            DeckCardSlot.Controller.reset_glow_render_queue();
            restore_widget_parent();
            pull_interaction_widget();
            popupCardInfo.TutorialLocked = true;
        }
    }

    void on_popup_dismiss_listener(PopupBase popup)
    {
        if (!IsShowing) return;

        PopupCardInfo popupCardInfo = popup as PopupCardInfo;
        // Closing card info returns the flow to tapping the deck card.
        if (popupCardInfo != null)
        {
            m_current_state = State.TapCard;
            refresh();
        }
    }

    void on_upgrade_clicked_listener(CardReferenceBase card)
    {
        if (!IsShowing) return;
        // Only the exact target reference completes the tutorial.
        if (card == s_target_card)
            complete();
    }

    void on_screen_show_listener(ScreenBase screen)
    {
        if (!IsShowing) return;

        ScreenCardCollection screenCardCollection = screen as ScreenCardCollection;
        // Entering the card collection locks the slot and raises its panel above the tutorial
        // panel, saving the old depth.
        if (screenCardCollection != null)
        {
            m_current_state = State.TapCard;

            DeckCardSlot.TutorialLocked = true;
            UIPanel panel = DeckCardSlot.Controller.PanelSelected;
            if (panel != null)
            {
                m_deck_card_slot_depth = panel.depth;
                // E.g. a tutorial panel at depth 10 puts the slot panel at 11.
                panel.depth = m_panel.depth + 1;
            }

            // If the first-time scroll already ran, input is disabled and the highlight is pulled
            // after 0.25s. Otherwise the faded background is removed and
            // on_ftue_scroll_finished_listener pulls it later.
            if (screenCardCollection.DidShowFTUEScroll)
            {
                screenCardCollection.disable_input(this);
                GameHelper.wait_to_call(this, () =>
                {
                    restore_widget_parent();
                    pull_interaction_widget();
                    DeckCardSlot.Controller.set_glow_render_queue(m_glow_render_queue);
                }, 0.25f);
            }
            else
            {
                MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType);
            }
            refresh();
        }
    }

    void on_screen_dismiss_listener(ScreenBase screen)
    {
        if (!IsShowing) return;

        // Leaving the card screen goes back to waiting, which hides every hint.
        if (screen is ScreenCardCollection)
        {
            m_current_state = State.WaitingForScreen;
            refresh();
        }
    }

    void on_card_info_clicked_listener(WidgetCardSlotInventory slot)
    {
        if (!IsShowing) return;

        if (slot != null && slot.CardReference != null)
        {
            // Opening info on the target moves the flow to the popup's upgrade button and returns
            // the slot panel to its saved depth.
            if (slot.CardReference == s_target_card)
            {
                m_current_state = State.TapPopupUpgrade;
                refresh();

                UIPanel panel = DeckCardSlot.Controller.PanelSelected;
                if (panel != null) panel.depth = m_deck_card_slot_depth;
            }
        }
    }

    void on_card_slot_clicked_listener(WidgetCardSlot slot)
    {
        if (!IsShowing) return;

        // In TapCard, tapping the target card moves to TapCardUpgrade. In TapCardUpgrade, any slot
        // click goes back to TapCard; other states ignore clicks.
        switch (m_current_state)
        {
            case State.TapCard:
                if (slot != null && slot.CardReference != null)
                {
                    if (slot.CardReference == s_target_card)
                    {
                        m_current_state = State.TapCardUpgrade;
                        refresh();
                    }
                }
                break;
            case State.TapCardUpgrade:
                m_current_state = State.TapCard;
                refresh();
                break;
        }
    }

    void on_ftue_scroll_finished_listener(ScreenCardCollection screen)
    {
        if (!IsShowing) return;
        // Restores the faded background, moves the highlight onto the slot with its glow and
        // disables scrolling input.
        MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType);
        restore_widget_parent();
        pull_interaction_widget();
        DeckCardSlot.Controller.set_glow_render_queue(m_glow_render_queue);
        screen.disable_input(this);
    }

    void Update()
    {
        // Each frame, the active hint is moved to the slot's current card or upgrade-button
        // position.
        if (DeckCardSlot != null)
        {
            switch (m_current_state)
            {
                case State.TapCard:
                    m_parent_tap_deck_card.position = DeckCardSlot.CardAnchorPosition;
                    break;
                case State.TapCardUpgrade:
                    m_parent_tap_deck_card_upgrade.position = DeckCardSlot.ButtonUpgradePosition;
                    break;
            }
        }
    }
}
