/*
 * Runs a battle tutorial on top of a BattleTutorial battle. On show it takes the current battle,
 * restores each tutorial event's shown round from saved ints, and caches the battle screen. The
 * static listeners then drive everything else. Forced moves become arrows, trails and delayed
 * localized prompts on cards, the mana coin, mulligan cards, units or tiles, and select and
 * deselect listeners rebuild them. Tutorial events are shown as a step or a character, gated by
 * the local turn, a cooldown, priority and interruptibility, and dismissed by battle events,
 * timing or a character click. Update refreshes the card trail and idle triggers each frame, and
 * dismissal clears indicators, overlays, prompts and saved event keys.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base for tutorial controllers that specialize in battle tutorials.
/// </summary>
public abstract class TutorialBattleBase : TutorialBase
{
    #region Constants

    /// <summary>
    /// Step shown right after a long-press-unit step completes for the current tutorial event, so
    /// that event continues into the unit info step.
    /// </summary>
    private const string STEP_UNIT_INFO_NAME = "StepUnitInfo";

    // Forced move anchor position for spells that require targeting (normally the cursor).
    private static readonly IntVector2 DEFAULT_SPELL_TARGET = new IntVector2(3, 2);

    // Mapping of proper localization keys for generating prompts.
    private static readonly Dictionary<TutorialPromptType, string> PROMPT_LOCALIZATION_KEYS = new Dictionary<TutorialPromptType, string>(default(EnumEqualityComparer<TutorialPromptType>))
    {
        { TutorialPromptType.Select, "LABEL_SELECT" },
        { TutorialPromptType.Spawn, "LABEL_SPAWN" },
        { TutorialPromptType.Move, "LABEL_MOVE" },
        { TutorialPromptType.Attack, "LABEL_ATTACK" },
        { TutorialPromptType.Use, "LABEL_USE" },
        { TutorialPromptType.Cast, "LABEL_CAST" },
        { TutorialPromptType.TapAndHold, "LABEL_TAP_AND_HOLD" },
    };
    #endregion

    #region Fields

    /// <summary>
    /// Passed as the timing value of the mulligan card tooltip, and also used as the wait before
    /// the mulligan arrow is rebuilt after a card is picked.
    /// </summary>
    [SerializeField]
    private float m_tooltip_mulligan_card_delay = 4f;

    /// <summary>
    /// Set at the end of on_show_start, so it stays unset when the sandbox branch or the
    /// non-tutorial battle branch returns early; the arrow helpers read it for the selected card,
    /// hand, unit and mulligan widget.
    /// </summary>
    protected ScreenBattle m_screen_battle;

    // Current prompt coroutine (if any).
    private Coroutine m_coroutine_prompt;

    // Idle time when last session ended.
    private float m_idle_begin_time;

    // The current indicator type being displayed.
    private TutorialIndicatorType m_indicator_type;

    // Prompt for any active prompt coroutine 
    private WidgetTutorialPrompt m_prompt;

    // Cached yield for prompt delay.
    private WaitForSeconds m_prompt_wait;

    // Any card forced on (to expand the sweep trail for this card).
    private WidgetCardBase m_forced_card;

    // Cached target for trails and prompts.
    private IntVector2 m_target;

    // Cached overlays being displayed for forced moves (if necessary).
    private Dictionary<WidgetCardBase, WidgetCardOverlay> m_overlays = new Dictionary<WidgetCardBase, WidgetCardOverlay>();

    // Time stamp when the most recent tutorial event was shown.
    private float m_tutorial_event_show_time;

    // Cooldown time when any on-demand tutorial event can be shown again.
    private float m_tutorial_event_cooldown_end = float.NegativeInfinity;

    // Current tutorial event being showed (if any).
    private TutorialEvent m_tutorial_event;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TutorialBattleBase"/> class.
    /// </summary>
    protected TutorialBattleBase()
    {

    }
    #endregion

    #region TutorialBase Methods

    /// <summary>
    /// Add event listeners.
    /// </summary>
    protected override void add_listeners()
    {
        // Every subscription here is to a static event, so each one must be mirrored in
        // remove_listeners. Otherwise the event keeps a reference to this instance and keeps
        // calling it after teardown.
        base.add_listeners();
        global::Battle.on_battle_over_event += on_battle_over_listener;
        global::Battle.on_battle_quit_event += on_battle_quit_listener;
        BattleActionManager.on_battle_action_manager_queue_empty_event += on_battle_action_manager_queue_empty_listener;
        BattleEventBase.on_battle_event_queued_event += on_battle_event_queued_listener;
        BattleEventTurnBegin.on_battle_event_turn_begin_complete_event += on_battle_event_turn_begin_complete_listener;
        BattleTutorial.on_battle_tutorial_character_dismiss_event += on_battle_tutorial_character_dismiss_listener;
        BattleTutorial.on_battle_tutorial_character_show_event += on_battle_tutorial_character_show_listener;
        BattleTutorial.on_battle_tutorial_event_triggered_event += on_battle_tutorial_event_triggered_listener;
        BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;
        BattleTutorial.on_battle_tutorial_step_dismiss_event += on_battle_tutorial_step_dismiss_listener;
        BattleTutorial.on_battle_tutorial_step_show_event += on_battle_tutorial_step_show_listener;
        ScreenBattle.on_card_deselect_event += on_card_deselect_listener;
        ScreenBattle.on_card_select_event += on_card_select_listener;
        ScreenBattle.on_round_counter_click_event += on_round_counter_click_listener;
        ScreenBattle.on_unit_select_event += on_unit_select_listener;
        TutorialManager.on_tutorial_skip_event += on_tutorial_skip_listener;
        // Any UI press while showing reaches on_ui_press_listener, which cancels the battle's
        // sleep.
        UICamera.onPress += on_ui_press_listener;
        // Lets a tutorial event that is recorded but not yet active be shown once its triggering
        // unit goes idle.
        UnitBase.on_unit_idle_event += on_unit_idle_listener;
        WidgetBattlePlayerMana.on_widget_battle_player_mana_click_event += on_widget_battle_player_mana_click_listener;
        WidgetCardBase.on_card_scale_change_begin_event += on_card_scale_change_begin_listener;
        WidgetCardBase.on_card_scale_change_end_event += on_card_scale_change_end_listener;
        WidgetMulligan.on_mulligan_card_select_event += on_mulligan_card_select_listener;
        WidgetMulligan.on_mulligan_show_event += on_mulligan_show_listener;
        WidgetTutorialCharacter.on_tutorial_character_dismiss_clicked_event += on_tutorial_character_dismiss_clicked_listener;
    }

    /// <summary>
    /// Remove event listeners.
    /// </summary>
    protected override void remove_listeners()
    {
        // Exact mirror of add_listeners; an entry missing here would leave a static event pointing
        // at this instance.
        base.remove_listeners();
        global::Battle.on_battle_over_event -= on_battle_over_listener;
        global::Battle.on_battle_quit_event -= on_battle_quit_listener;
        BattleActionManager.on_battle_action_manager_queue_empty_event -= on_battle_action_manager_queue_empty_listener;
        BattleEventBase.on_battle_event_queued_event -= on_battle_event_queued_listener;
        BattleEventTurnBegin.on_battle_event_turn_begin_complete_event -= on_battle_event_turn_begin_complete_listener;
        BattleTutorial.on_battle_tutorial_character_dismiss_event -= on_battle_tutorial_character_dismiss_listener;
        BattleTutorial.on_battle_tutorial_character_show_event -= on_battle_tutorial_character_show_listener;
        BattleTutorial.on_battle_tutorial_event_triggered_event -= on_battle_tutorial_event_triggered_listener;
        BattleTutorial.on_battle_tutorial_force_move_event -= on_battle_tutorial_force_move_listener;
        BattleTutorial.on_battle_tutorial_step_dismiss_event -= on_battle_tutorial_step_dismiss_listener;
        BattleTutorial.on_battle_tutorial_step_show_event -= on_battle_tutorial_step_show_listener;
        ScreenBattle.on_card_deselect_event -= on_card_deselect_listener;
        ScreenBattle.on_card_select_event -= on_card_select_listener;
        ScreenBattle.on_round_counter_click_event -= on_round_counter_click_listener;
        ScreenBattle.on_unit_select_event -= on_unit_select_listener;
        TutorialManager.on_tutorial_skip_event -= on_tutorial_skip_listener;
        UICamera.onPress -= on_ui_press_listener;
        UnitBase.on_unit_idle_event -= on_unit_idle_listener;
        WidgetBattlePlayerMana.on_widget_battle_player_mana_click_event -= on_widget_battle_player_mana_click_listener;
        WidgetCardBase.on_card_scale_change_begin_event -= on_card_scale_change_begin_listener;
        WidgetCardBase.on_card_scale_change_end_event -= on_card_scale_change_end_listener;
        WidgetMulligan.on_mulligan_card_select_event -= on_mulligan_card_select_listener;
        WidgetMulligan.on_mulligan_show_event -= on_mulligan_show_listener;
        WidgetTutorialCharacter.on_tutorial_character_dismiss_clicked_event -= on_tutorial_character_dismiss_clicked_listener;
    }

    /// <summary>
    /// Start building the tutorial.
    /// </summary>
    protected override void on_show_start()
    {
        // The base setup runs first, then the battle-specific state is built on top of it.
        base.on_show_start();
        // In the sandbox the method returns before Battle and m_screen_battle are assigned.
        if (Bootstrapper.IsSandbox)
        {
            return;
        }
        // The as cast gives null when the active battle is not a tutorial battle, and the tutorial
        // then dismisses itself instead of running without one.
        Battle = Main.BattleManager.Battle as BattleTutorial;
        if (Battle == null)
        {
            dismiss();
            return;
        }
        List<TutorialEvent> tutorial_events = Battle.TutorialEvents;
        // Training tutorials skip restoring shown rounds, so their events keep whatever RoundShown
        // they already have.
        if (tutorial_events != null && !Battle.IsTrainingTutorial)
        {
            for (int index = 0; index < tutorial_events.Count; index++)
            {
                TutorialEvent tutorial_event = tutorial_events[index];
                // A Once-limited event the player has already completed gets int.MaxValue. Any
                // other event reads the round saved under the same key that show_tutorial_event
                // writes, or -1 when no key exists; for example, an event saved in round 3
                // restores RoundShown = 3.
                if (tutorial_event.Trigger.DisplayLimit == TutorialEventDisplayLimit.Once && MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial_event(tutorial_event.ID))
                {
                    tutorial_event.RoundShown = int.MaxValue;
                }
                else
                {
                    tutorial_event.RoundShown = SaveSystem.get_int("TutorialEvent::" + tutorial_event.ID, -1);
                }
            }
        }
        // Cached once here; show_tower_card instead fetches the screen again each time.
        m_screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
    }

    /// <summary>
    /// Start tearing down the tutorial.
    /// </summary>
    protected override void on_dismiss_start()
    {
        // The base teardown runs first; the battle-specific state below is released after it.
        base.on_dismiss_start();
        // Each overlay still held (a card that started expanding and has not finished shrinking)
        // goes back to its pool before the map is cleared.
        foreach (KeyValuePair<WidgetCardBase, WidgetCardOverlay> kvp in m_overlays)
        {
            kvp.Value.return_to_pool();
        }
        m_overlays.Clear();
        // Both the TutorialManager trail and the BoardManager trail are dismissed because the two
        // show_trail overloads use different systems.
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();
        // Deletes the saved round of every event, so keys written by show_tutorial_event only last
        // until the tutorial is dismissed.
        if (Battle != null && Battle.TutorialEvents != null)
        {
            for (int index = 0; index < Battle.TutorialEvents.Count; ++index)
            {
                TutorialEvent tutorial_event = Battle.TutorialEvents[index];
                SaveSystem.delete_key("TutorialEvent::" + tutorial_event.ID, SaveKeyType.Other);
            }
        }
        // A battle that has not reached BattleOver is quit with BattleAborted, so dismissing the
        // tutorial does not leave its battle running.
        if (Battle != null && Battle.BattleState < BattleState.BattleOver)
        {
            Battle.quit_battle(BattleQuitSource.BattleAborted);
        }
        // Battle becomes null here, which later guards (deferred mulligan arrow, schedule_prompt,
        // idle updates, skip) check.
        Battle = null;
        m_forced_card = null;
        m_target = null;
    }

    /// <summary>
    /// Handle a step completing successfully.
    /// </summary>
    /// <param name="tutorial_step"></param>
    protected override void on_step_complete(TutorialStepBase tutorial_step)
    {
        // The base runs first; everything after it only concerns the active tutorial event.
        base.on_step_complete(tutorial_step);
        // Only matters while a tutorial event is showing.
        if (m_tutorial_event == null)
        {
            return;
        }
        TutorialStepBattleBase tutorial_step_battle = tutorial_step as TutorialStepBattleBase;
        // Ignores steps that are not battle steps or that belong to some other event, so unrelated
        // step completions cannot end the current event.
        if (tutorial_step_battle == null || tutorial_step_battle.TutorialEvent != m_tutorial_event)
        {
            return;
        }
        // A completed long-press-unit step does not end the event: the unit info step is shown and
        // given the same event, which stays current and active.
        if (tutorial_step_battle is TutorialStepBattleLongPressUnit)
        {
            show_step(STEP_UNIT_INFO_NAME);
            TutorialStepBattleBase ts = CurrentStep as TutorialStepBattleBase;
            if (ts != null)
            {
                ts.show_event(m_tutorial_event);
            }
        }
        else
        {
            // Any other step of this event finishing ends the event, which also resumes the server
            // and restarts the cooldown.
            dismiss_tutorial_event();
        }
    }

    /// <summary>
    /// Check if this card should use an overlay when hovering.
    /// </summary>
    /// <param name="widget_card"></param>
    /// <returns></returns>
    protected virtual bool should_show_overlay(WidgetCardBase widget_card)
    {
        // Default is no overlay; subclasses override this to have
        // on_card_scale_change_begin_listener request an overlay for a card as it expands.
        return false;
    }

    /// <summary>
    /// Show or hide the tower card.
    /// </summary>
    /// <param name="show"></param>
    protected void show_tower_card(bool show)
    {
        // The screen is looked up again from ScreenManager rather than taken from the cached
        // field.
        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        WidgetHand player_hand = screen_battle.PlayerHand;
        player_hand.show_tower_card(show);
    }

    /// <summary>
    /// Show a tutorial event.
    /// </summary>
    /// <param name="tutorial_event"></param>
    private void show_tutorial_event(TutorialEvent tutorial_event)
    {
        // Events are only shown on the local player's turn and never while the turn is ending;
        // otherwise the call does nothing and the event is not recorded.
        if (!Battle.IsLocalPlayerTurn || Battle.BattleState == BattleState.TurnEnding)
        {
            return;
        }
        UnitBase triggered_unit = tutorial_event.Trigger.TriggeredUnit;
        // A busy triggering unit also blocks the show, again without recording the event.
        if (triggered_unit != null && triggered_unit != null && triggered_unit.IsBusy)
        {
            return;
        }
        // The show time is the reference for MinDuration checks, should_dismiss elapsed times and
        // the duration reported on dismissal.
        m_tutorial_event = tutorial_event;
        m_tutorial_event_show_time = Time.unscaledTime;
        // A resource step takes precedence; the character is only used when the event has no
        // ResourceName.
        if (!string.IsNullOrEmpty(tutorial_event.ResourceName))
        {
            show_step(tutorial_event.ResourceName);
            TutorialStepBattleBase ts = CurrentStep as TutorialStepBattleBase;
            if (ts != null)
            {
                ts.show_event(tutorial_event);
            }
        }
        else if (tutorial_event.Character != null)
        {
            TutorialEventCharacter ev = tutorial_event.Character;
            MonoBehaviourSingleton<TutorialManager>.Instance.show_character(ev, TransformPanel);
        }
        // Marks the event active and stamps the current round in memory.
        tutorial_event.IsActive = true;
        tutorial_event.RoundShown = Battle.Round;
        // The round is saved under TutorialEvent::<ID> unless the limit is Unlimited;
        // on_show_start reads it back and on_dismiss_start deletes it.
        if (tutorial_event.Trigger.DisplayLimit != TutorialEventDisplayLimit.Unlimited)
        {
            SaveSystem.set_int("TutorialEvent::" + tutorial_event.ID, Battle.Round);
        }
        // The server is paused with the event as argument; dismiss_tutorial_event resumes it.
        if (tutorial_event.PauseBattle)
        {
            Battle.pause_server(tutorial_event);
        }
        // Starts the cooldown checked by the trigger listener. With a delay of 5 and a show at
        // time 100, non-IgnoreCooldown events are refused until 105.
        m_tutorial_event_cooldown_end = Time.unscaledTime + ABVariables.AI_CONTEXTUAL_UX_DELAY.Value;

        // Raised only after all state is set, so handlers see the event as active and current.
        if (on_tutorial_event_shown_event != null)
        {
            on_tutorial_event_shown_event(tutorial_event);
        }
    }

    /// <summary>
    /// Dismiss the current tutorial event if any.
    /// </summary>
    private void dismiss_tutorial_event()
    {
        // Safe to call repeatedly; with no current event it does nothing.
        if (m_tutorial_event == null)
        {
            return;
        }
        // The local copy keeps the event for the dismissed notification after the field is
        // cleared.
        TutorialEvent tutorial_event = m_tutorial_event;
        // The field is cleared before the teardown calls below, so a nested call into this method
        // stops at the null check.
        m_tutorial_event.IsActive = false;
        m_tutorial_event = null;

        // Only a step that is still showing is dismissed.
        if (CurrentStep != null && CurrentStep.IsShowing)
        {
            CurrentStep.dismiss();
        }
        // Character, arrows, both trails and any prompt are all removed, whatever this event
        // actually used.
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();
        // Resumes the server even when the event did not pause it.
        Battle.resume_server();
        // Dismissal restarts the same cooldown as showing, so a following event waits the delay
        // again.
        m_tutorial_event_cooldown_end = Time.unscaledTime + ABVariables.AI_CONTEXTUAL_UX_DELAY.Value;

        // Time the event stayed up, measured in unscaled time from show_tutorial_event.
        float duration = Time.unscaledTime - m_tutorial_event_show_time;
        if (on_tutorial_event_dismissed_event != null)
        {
            on_tutorial_event_dismissed_event(tutorial_event, duration);
        }
    }

    /// <summary>
    /// Dismiss the specified tutorial event if it is still active and its dismissal criteria is met.
    /// </summary>
    /// <param name="tutorial_event"></param>
    private void try_dismiss_tutorial_event(TutorialEvent tutorial_event)
    {
        // Acts only if the given event is still the current one, so a delayed retry for a replaced
        // event does nothing.
        if (m_tutorial_event != tutorial_event)
        {
            return;
        }
        // Enforces MinDuration: with MinDuration 2 and elapsed 0.5, the retry is scheduled 1.5
        // seconds later and then passes on to dismissal.
        float elapsed = Time.unscaledTime - m_tutorial_event_show_time;
        if (elapsed < m_tutorial_event.MinDuration)
        {
            GameHelper.wait_to_call(this, delegate ()
            {
                try_dismiss_tutorial_event(tutorial_event);
            }, m_tutorial_event.MinDuration - elapsed);
        }
        else
        {
            dismiss_tutorial_event();
        }
    }

    /// <summary>
    /// Show an arrow to select a card (if necessary).
    /// Note: It is possible for a card to be selected already if the user hovers over it
    /// so we want to be careful not to deselect it as they may currently be using it.
    /// </summary>
    /// <param name="card"></param>
    /// <param name="target"></param>
    private void show_arrow_card_play(CardReferenceBase card, IntVector2 target)
    {
        // Check if any card is selected.
        WidgetCardExternalBase widget_card_external = m_screen_battle.SelectedCard as WidgetCardExternalBase;
        // A selected card that is expanding, expanded, shrinking or playing is left alone, so
        // indicators are not rebuilt under a card the player is handling.
        if (widget_card_external != null)
        {
            if (widget_card_external.IsExpanded || widget_card_external.IsExpanding || widget_card_external.IsShrinking || widget_card_external.IsPlaying)
            {
                return;
            }
        }

        // If right card is selected, show trail to beacon.
        if (widget_card_external != null && widget_card_external.CardReference == card)
        {
            // Recording the card and target lets update_trail draw the trail from the card to the
            // target every frame.
            m_forced_card = widget_card_external;
            m_target = target;
            show_arrow(target);
            // The prompt type comes from the card type and is anchored on the target tile.
            schedule_prompt(transpose(card.CardType), MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(target), TutorialManager.BattlePromptOffsetTile);
        }
        else
        {
            // Select the card in the hand position.
            WidgetHand hand = m_screen_battle.PlayerHand;
            // The forced card has to be in the player's hand; when it is not, the whole tutorial
            // is dismissed.
            WidgetCardBase widget_card = hand.get_widget_card(card);
            if (widget_card == null)
            {
                dismiss();
                return;
            }

            // Check if any card is expanded first (bring back to hand).
            if (widget_card != null)
            {
                // Same guard as for the selected card: no indicators while this hand card is
                // changing scale or being played.
                if (widget_card.IsExpanded || widget_card.IsExpanding || widget_card.IsShrinking || widget_card.IsPlaying)
                {
                    return;
                }
            }
            // Before the right card is selected, the player is told to select it, with the prompt
            // on the card and the arrow at it.
            schedule_prompt(TutorialPromptType.Select, widget_card.Transform, TutorialManager.BattlePromptOffsetCard);
            show_arrow(widget_card.Transform);
        }
    }

    /// <summary>
    /// Show an arrow to target a coin card play.
    /// </summary>
    /// <param name="target"></param>
    private void show_arrow_mana_coin(IntVector2 target)
    {
        // Only a selected mana coin card counts here; any other selection falls through to the
        // hand anchor branch.
        WidgetCardManaCoin widget_card_mana_coin = m_screen_battle.SelectedCard as WidgetCardManaCoin;
        if (widget_card_mana_coin != null)
        {
            // Unlike card plays, IsPlaying is not checked for the mana coin.
            if (widget_card_mana_coin.IsExpanded || widget_card_mana_coin.IsExpanding || widget_card_mana_coin.IsShrinking)
            {
                return;
            }
        }

        // If right card is selected, show trail to beacon.
        if (widget_card_mana_coin != null)
        {
            // Any selected mana coin is treated as the right card, since the forced move names no
            // specific coin.
            m_forced_card = widget_card_mana_coin;
            m_target = target;
            show_arrow(target);
            schedule_prompt(TutorialPromptType.Cast, MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(target), TutorialManager.BattlePromptOffsetTile);
        }
        else
        {
            // Select the card in the hand position.
            WidgetHand hand = m_screen_battle.PlayerHand;
            // The hand's mana card anchor stands in for the coin; if it is missing, the tutorial
            // is dismissed.
            Transform widget_card = hand.ManaCardAnchor;
            if (widget_card == null)
            {
                dismiss();
                return;
            }
            schedule_prompt(TutorialPromptType.Select, widget_card, TutorialManager.BattlePromptOffsetManaCoin);
            show_arrow(widget_card);
        }
    }

    /// <summary>
    /// Show an arrow to select mulligan cards and show a trail (if necessary).
    /// </summary>
    /// <param name="forced_mulligan_card"></param>
    private void show_arrow_mulligan(CardReferenceBase forced_mulligan_card)
    {
        // The confirm button is shown only when exactly one card is selected.
        int num_selected_cards = m_screen_battle.Mulligan.NumCardsSelected;
        // With 0 selected, the arrow points at the forced card and the button is hidden. With 1,
        // the button shows and the arrow points at it. With 2, the button is hidden but the arrow
        // still points at it.
        m_screen_battle.Mulligan.show_confirm_button(num_selected_cards == 1);

        // Show direct arrow to single recommended card.
        if (num_selected_cards == 0)
        {
            Transform anchor = m_screen_battle.Mulligan.get_card_anchor(forced_mulligan_card);
            show_arrow(anchor);
        }

        // Show arrow to confirm button.
        else
        {
            show_arrow(m_screen_battle.Mulligan.TransformButtonConfirm);
        }
    }

    /// <summary>
    /// Get a promt type from a card type.
    /// </summary>
    /// <param name="card_type"></param>
    /// <returns></returns>
    private TutorialPromptType transpose(CardType card_type)
    {
        // Unit maps to Spawn, Spell to Cast and Tower to Use.
        switch (card_type)
        {
            case CardType.Unit:
                return TutorialPromptType.Spawn;
            case CardType.Spell:
                return TutorialPromptType.Cast;
            case CardType.Tower:
                return TutorialPromptType.Use;
        }
        // Any other card type gives Invalid, and schedule_prompt then shows no prompt.
        return TutorialPromptType.Invalid;
    }

    /// <summary>
    /// Show an arrow to select a unit and a trail to attack or move (if necessary).
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="target"></param>
    private void show_arrow_unit_attack_or_move(UnitBase unit, IntVector2 target)
    {
        // Until the forced unit is the selected unit, the arrow and a Select prompt sit on the
        // unit's tile.
        if (m_screen_battle.SelectedUnit == null || m_screen_battle.SelectedUnit.Unit != unit)
        {
            show_arrow(unit.BoardPosition);
            schedule_prompt(TutorialPromptType.Select, MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(unit.BoardPosition), TutorialManager.BattlePromptOffsetTile);
        }
        else
        {
            // Once it is selected, the arrow moves to the target; a trail from unit to target is
            // added only in ArrowWithTrail mode.
            show_arrow(target);
            if (m_indicator_type == TutorialIndicatorType.ArrowWithTrail)
            {
                show_trail(unit.BoardPosition, target);
            }
            ForcedMove forced_move = Battle.ForcedMove;
            if (forced_move != null)
            {
                if (forced_move.MoveType == ForcedMoveType.UnitAttack)
                {
                    // Preview equal to true asks for TapAndHold instead of Attack; other forced
                    // move types get no prompt here.
                    schedule_prompt((forced_move.Preview == true ? TutorialPromptType.TapAndHold : TutorialPromptType.Attack), MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(target), TutorialManager.BattlePromptOffsetTile);
                }
                else if (forced_move.MoveType == ForcedMoveType.UnitMove)
                {
                    // Same choice for moves: TapAndHold when Preview is true, otherwise Move.
                    schedule_prompt((forced_move.Preview == true ? TutorialPromptType.TapAndHold : TutorialPromptType.Move), MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(target), TutorialManager.BattlePromptOffsetTile);
                }
            }
        }
    }

    /// <summary>
    /// Toggle a tooltip.
    /// </summary>
    /// <param name="placement"></param>
    /// <param name="text"></param>
    protected void toggle_tooltip(TooltipPlacement placement, string text)
    {
        // Clicking the same placement again hides an open tooltip instead of stacking a second
        // one; 6f is always passed when showing.
        if (MonoBehaviourSingleton<TooltipManager>.Instance.is_active(placement))
        {
            MonoBehaviourSingleton<TooltipManager>.Instance.dismiss_tooltip(placement);
        }
        else
        {
            MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(placement, text, 6f);
        }
    }
    #endregion

    #region TutorialBase Properties

    /// <summary>
    /// Popups are not disabled.
    /// </summary>
    protected override bool DisablePopups
    {
        // Popups stay enabled while battle tutorials run.
        get { return false; }
    }

    /// <summary>
    /// Get the battle for this tutorial controller.
    /// </summary>
    public BattleTutorial Battle
    {
        // Assigned in on_show_start and set back to null in on_dismiss_start.
        get;
        private set;
    }
    #endregion

    #region Virtual Properties

    /// <summary>
    /// Can the mana orb show a tooltip?
    /// </summary>
    protected virtual bool HasTooltipMana
    {
        // Checked by the mana click listener before it toggles the mana tooltip.
        get { return true; }
    }

    /// <summary>
    /// Can the round counter show a tooltip?
    /// </summary>
    protected virtual bool HasTooltipRound
    {
        // Checked by the round counter click listener before it toggles the round tooltip.
        get { return true; }
    }
    #endregion

    #region Unity Methods

    /// <summary>
    /// Returns true in every case. When a popup is active, the back navigation is passed to the
    /// popup manager.
    /// </summary>
    public override bool navigate_backwards()
    {
        if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
        {
            MonoBehaviourSingleton<PopupManager>.Instance.navigate_backwards();
        }
        return true;
    }

    /// <summary>
    /// Show an arrow to a single board position.
    /// </summary>
    /// <param name="board_position"></param>
    /// <param name="press_delay"></param>
    public void show_arrow(IntVector2 board_position, float press_delay = 0f)
    {
        // Points the arrow at the tile's transform, with press_delay passed through to the
        // tutorial manager.
        Transform anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(TransformPanel, anchor, press_delay);
    }

    /// <summary>
    /// Show an arrow from a board position to a drag destination (transform).
    /// </summary>
    /// <param name="anchor_board_position"></param>
    /// <param name="drag_board_position"></param>
    public void show_arrow(IntVector2 anchor_board_position, IntVector2 drag_board_position)
    {
        // Both tiles are turned into transforms so the arrow shows a drag from one tile to the
        // other.
        Transform anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(anchor_board_position);
        Transform drag = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(drag_board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(TransformPanel, anchor, drag);
    }

    /// <summary>
    /// Show an arrow from a transform to a board position.
    /// </summary>
    /// <param name="anchor"></param>
    /// <param name="drag_board_position"></param>
    public void show_arrow(Transform anchor, IntVector2 drag_board_position = null)
    {
        // The default null drag position is passed straight to get_tile_transform, and the arrow
        // is anchored on the given transform.
        Transform drag = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(drag_board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(TransformPanel, anchor, drag);
    }

    /// <summary>
    /// Show a trail from one board position to another board position.
    /// </summary>
    /// <param name="start_board_position"></param>
    /// <param name="end_board_position"></param>
    public void show_trail(IntVector2 start_board_position, IntVector2 end_board_position)
    {
        // This trail lives in BoardManager, while the transform overload below uses
        // TutorialManager, so teardown has to dismiss both.
        MonoBehaviourSingleton<BoardManager>.Instance.show_trail(start_board_position, end_board_position);
    }

    /// <summary>
    /// Show a trail from a transform to a board position.
    /// </summary>
    /// <param name="start_transform"></param>
    /// <param name="end_board_position"></param>
    public void show_trail(Transform start_transform, IntVector2 end_board_position)
    {
        // The end tile is turned into a transform so the trail can follow a moving start
        // transform, such as a card in hand.
        Transform drag = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(end_board_position);
        MonoBehaviourSingleton<TutorialManager>.Instance.show_trail(start_transform, drag);
    }

    /// <summary>
    /// Cancel any outstanding prompt.
    /// </summary>
    private void cancel_prompt()
    {
        // Stops any pending delayed prompt and pools any visible one, so at most one prompt exists
        // after scheduling.
        if (m_coroutine_prompt != null)
        {
            StopCoroutine(m_coroutine_prompt);
            m_coroutine_prompt = null;
        }
        if (m_prompt != null)
        {
            m_prompt.return_to_pool();
            m_prompt = null;
        }
    }

    /// <summary>
    /// Coroutine to handle showing prompts.
    /// </summary>
    /// <param name="prompt_type"></param>
    /// <param name="anchor"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    private IEnumerator prompt_coroutine(TutorialPromptType prompt_type, Transform anchor, Vector2 offset)
    {
        // The WaitForSeconds built in Awake is reused by every prompt, so prompts always appear
        // after the same delay.
        yield return m_prompt_wait;
        // Any prompt still visible is replaced rather than duplicated.
        if (m_prompt != null)
        {
            m_prompt.return_to_pool();
            m_prompt = null;
        }
        // Invalid ends the coroutine after the delay without showing anything.
        if (prompt_type == TutorialPromptType.Invalid)
        {
            m_coroutine_prompt = null;
            yield break;
        }
        // Created under the tutorial panel; if instantiation gives null, nothing is shown and no
        // event is raised.
        m_prompt = UIPrefabReferences.instantiate<WidgetTutorialPrompt>(TransformPanel);
        if (m_prompt != null)
        {
            string text_key = null;
            PROMPT_LOCALIZATION_KEYS.TryGetValue(prompt_type, out text_key);
            // The position is the anchor's screen position plus the offset, read after the delay,
            // so it reflects where the anchor is at that moment.
            m_prompt.show(anchor.screen_position() + offset, Localization.Get(text_key), false);
            if (on_tutorial_prompt_show_event != null)
            {
                on_tutorial_prompt_show_event(prompt_type);
            }
        }
        // Clearing the handle tells cancel_prompt that only the prompt object is left to pool.
        m_coroutine_prompt = null;
    }

    /// <summary>
    /// Schedule a prompt for an anchor.
    /// </summary>
    /// <param name="prompt_type"></param>
    /// <param name="anchor"></param>
    /// <param name="offset"></param>
    private void schedule_prompt(TutorialPromptType prompt_type, Transform anchor, Vector2 offset = default(Vector2))
    {
        // With no battle or an Invalid type, the call returns without cancelling any prompt that
        // is already pending or visible.
        bool prompt_enabled = Battle != null && prompt_type != TutorialPromptType.Invalid;
        if (!prompt_enabled)
        {
            return;
        }
        // Cancelling first keeps only the latest request; an earlier pending prompt never appears.
        cancel_prompt();
        m_coroutine_prompt = StartCoroutine(prompt_coroutine(prompt_type, anchor, offset));
    }

    /// <summary>
    /// Update and show or hide any trail(s) as needed.
    /// </summary>
    private void update_trail()
    {
        // Trails for cards are kept up only in ArrowWithTrail mode.
        if (m_indicator_type != TutorialIndicatorType.ArrowWithTrail)
        {
            return;
        }
        // Without a recorded forced card (cleared on every forced move change), the
        // TutorialManager trail is removed.
        if (m_forced_card == null)
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
            return;
        }
        // An expanded card hides the trail, since the card no longer sits in the hand.
        if (m_forced_card.IsExpanded)
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
            return;
        }
        // Redrawn every frame so the trail follows the card's transform.
        show_trail(m_forced_card.Transform, m_target);
    }

    /// <summary>
    /// Update the idle tutorial events to start/stop/update them.
    /// </summary>
    private void update_idle_tutorial_events()
    {
        // Idle events are skipped in Scripted mode and with no battle.
        if (Battle == null || Battle.TutorialMode == BattleTutorialMode.Scripted)
        {
            return;
        }
        // Only evaluated while the turn is idle.
        if (Battle.BattleState != BattleState.TurnIdle)
        {
            return;
        }

        // The current event may end on elapsed time alone; null is passed as the battle event.
        if (m_tutorial_event != null && m_tutorial_event.should_dismiss(null, Time.unscaledTime - m_tutorial_event_show_time))
        {
            dismiss_tutorial_event();
        }
        // A non-interruptible event blocks any new idle trigger while it is up.
        if (m_tutorial_event != null && !m_tutorial_event.IsInterruptible)
        {
            return;
        }
        // Pending actions mean the board is not idle yet.
        if (Battle.ActionManager.NumActionsRemaining > 0)
        {
            return;
        }
        // The idle duration is measured from the last empty action queue or turn begin; for
        // example, m_idle_begin_time 40 and now 47 passes 7.
        Battle.check_tutorial_event_triggers(null, Time.unscaledTime - m_idle_begin_time);
    }

    /// <summary>
    /// Handle awake.
    /// </summary>
    protected override void Awake()
    {
        // The prompt delay is read from the AB variable once, when the component wakes.
        base.Awake();
        // Changes to the variable after Awake do not change the prompt delay.
        m_prompt_wait = new WaitForSeconds(ABVariables.TUTORIAL_ACTION_PROMPT_TIME_DELAY.Value);
    }

    /// <summary>
    /// Listen for tutorial events.
    /// </summary>
    public static event Action<TutorialEvent, float> on_tutorial_event_dismissed_event;
    /// <summary>
    /// A win by the local human completes the tutorial; any other outcome, including a null winner,
    /// dismisses it.
    /// </summary>
    private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
    {
        if (IsShowing == false)
        {
            return;
        }
        if (winner != null && winner.BattlePlayerType == BattlePlayerType.LocalHuman)
        {
            complete();
        }
        else
        {
            dismiss();
        }
    }

    /// <summary>
    /// Quitting the battle by any route dismisses the tutorial if it is showing.
    /// </summary>
    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        if (IsShowing)
        {
            dismiss();
        }
    }

    /// <summary>
    /// The text key is localized here before the character is shown.
    /// </summary>
    private void on_battle_tutorial_character_show_listener(TutorialCharacterVariant character_variant, TutorialCharacterPosition side, TutorialCharacterTextPosition text_position, string text_key, bool slide_in)
    {
        show_character(character_variant, side, text_position, Localization.Get(text_key), slide_in);
    }

    /// <summary>
    /// Only hides the character; the current tutorial event is left as it is.
    /// </summary>
    private void on_battle_tutorial_character_dismiss_listener()
    {
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
    }

    /// <summary>
    /// Raised by show_tutorial_event once an event has been shown and its state recorded.
    /// </summary>
    public static event Action<TutorialEvent> on_tutorial_event_shown_event;
    /// <summary>
    /// Accepts a triggered event only past the cooldown (unless IgnoreCooldown). A current event is
    /// replaced only if it is interruptible and of strictly lower priority: current 2 and new 3
    /// swaps, current 2 and new 2 keeps the current one.
    /// </summary>
    private void on_battle_tutorial_event_triggered_listener(TutorialEvent tutorial_event)
    {
        if (tutorial_event == null)
        {
            return;
        }

        // Make sure we are not cooling down or don't care about cooldown.
        if (Time.unscaledTime < m_tutorial_event_cooldown_end && !tutorial_event.IgnoreCooldown)
        {
            return;
        }

        // Make sure we are not already displaying, and if we are, that the new event is higher priority.
        if (m_tutorial_event != null)
        {
            if (!m_tutorial_event.IsInterruptible || m_tutorial_event.Priority >= tutorial_event.Priority)
            {
                return;
            }
            dismiss_tutorial_event();
        }
        show_tutorial_event(tutorial_event);
    }

    /// <summary>
    /// Each forced move change starts from a clean slate: the forced card, target, arrow, both
    /// trails and any prompt are cleared.
    /// </summary>
    private void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
    {
        // Always clean up any indicators first.
        m_forced_card = null;
        // Clearing m_target together with m_forced_card stops update_trail from drawing toward an
        // old target.
        m_target = null;
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();

        // Normally no indicator type.
        m_indicator_type = forced_move != null ? indicator_type : TutorialIndicatorType.None;
        // A null forced move forces None, so only a real forced move builds indicators.
        if (m_indicator_type == TutorialIndicatorType.None)
        {
            return;
        }

        // View the forced move type (action required).
        switch (forced_move.MoveType)
        {
            case ForcedMoveType.CardPlay:
                // A card play with no target aims at DEFAULT_SPELL_TARGET.
                show_arrow_card_play(forced_move.Card, forced_move.Target ?? DEFAULT_SPELL_TARGET);
                break;
            case ForcedMoveType.EndTurn:
                // End turn only gets an arrow at the end turn control, with no prompt.
                show_arrow(m_screen_battle.TransformEndTurnReady);
                break;
            case ForcedMoveType.ManaCoin:
                // The mana coin also falls back to the default target.
                show_arrow_mana_coin(forced_move.Target ?? DEFAULT_SPELL_TARGET);
                break;
            case ForcedMoveType.Mulligan:
                // Mulligan arrows depend on how many cards are already selected.
                show_arrow_mulligan(forced_move.Card);
                break;
            case ForcedMoveType.UnitAttack:
            case ForcedMoveType.UnitMove:
                // Unit attack and move share one path; move types that are not listed, such as
                // UnitSelect, build no indicator.
                show_arrow_unit_attack_or_move(forced_move.Unit, forced_move.Target);
                break;
        }
    }

    /// <summary>
    /// Raised from prompt_coroutine after a prompt widget has been shown.
    /// </summary>
    public static event Action<TutorialPromptType> on_tutorial_prompt_show_event;
    /// <summary>
    /// Dismisses only a step that is showing and whose name matches, so requests for other steps
    /// are ignored.
    /// </summary>
    private void on_battle_tutorial_step_dismiss_listener(string step_name)
    {
        if (CurrentStep == null || CurrentStep.IsShowing == false)
        {
            return;
        }
        if (CurrentStep.name != step_name)
        {
            return;
        }
        CurrentStep.dismiss();
    }

    /// <summary>
    /// Any step already showing is dismissed first; an empty name therefore just clears the current
    /// step.
    /// </summary>
    private void on_battle_tutorial_step_show_listener(string step_name, IntVector2 board_position)
    {
        if (CurrentStep != null && CurrentStep.IsShowing)
        {
            CurrentStep.dismiss();
        }
        if (!string.IsNullOrEmpty(step_name))
        {
            show_step(step_name);
            TutorialStepBattleBase ts = CurrentStep as TutorialStepBattleBase;
            // The new step snaps to the tile only when it is a battle step and a board position
            // was given.
            if (ts != null && board_position != null)
            {
                ts.snap_to_tile(board_position);
            }
        }
    }

    /// <summary>
    /// Overlays are only added at the start of an expansion, and only for cards the subclass
    /// chooses.
    /// </summary>
    private void on_card_scale_change_begin_listener(WidgetCardBase widget_card, bool is_expanding, CardExpandSource source)
    {
        if (!IsShowing)
        {
            return;
        }
        if (!is_expanding)
        {
            return;
        }
        if (!should_show_overlay(widget_card))
        {
            return;
        }
        // A null overlay is not stored; a stored one replaces any earlier entry for the same card
        // widget.
        WidgetCardOverlay widget_card_overlay = MonoBehaviourSingleton<TutorialManager>.Instance.show_card_overlay(widget_card, source);
        if (widget_card_overlay != null)
        {
            m_overlays[widget_card] = widget_card_overlay;
        }
    }

    /// <summary>
    /// Acts only when a shrink finishes.
    /// </summary>
    private void on_card_scale_change_end_listener(WidgetCardBase widget_card, bool is_expanding, CardExpandSource source)
    {
        if (!IsShowing)
        {
            return;
        }
        if (is_expanding)
        {
            return;
        }

        // Show updated expanded indicators.
        ForcedMove forced_move = Battle.ForcedMove;
        if (forced_move != null)
        {
            // Expanded cards must match to set.
            if (source == CardExpandSource.LongPressCard || source == CardExpandSource.LongPressUnit)
            {
                // Rebuilding happens after a long-press shrink, either for the forced card play's
                // own card or for any card during a ManaCoin forced move.
                WidgetCardExternalBase widget_card_external = widget_card as WidgetCardExternalBase;
                if ((forced_move.MoveType == ForcedMoveType.CardPlay && widget_card_external != null && widget_card_external.CardReference == forced_move.Card) || forced_move.MoveType == ForcedMoveType.ManaCoin)
                {
                    // The rebuild is deferred through GameHelper.wait_to_call rather than run
                    // inside the scale change callback.
                    GameHelper.wait_to_call(this, on_card_selection_changed);
                }
            }
        }

        // Remove any overlays we set.
        WidgetCardOverlay widget_card_overlay = null;
        // The overlay added at expansion begin is pooled and removed once the card has shrunk.
        if (m_overlays.TryGetValue(widget_card, out widget_card_overlay))
        {
            widget_card_overlay.return_to_pool();
            m_overlays.Remove(widget_card);
        }
    }

    /// <summary>
    /// Only reacts during a Mulligan forced move.
    /// </summary>
    private void on_mulligan_card_select_listener(WidgetCardExternalBase card, bool is_selected)
    {
        if (!IsShowing)
        {
            return;
        }
        if (Battle.ForcedMove == null || Battle.ForcedMove.MoveType != ForcedMoveType.Mulligan)
        {
            return;
        }
        // Shows the mulligan tooltip on the picked card, selected or not.
        MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(card.TooltipAnchor, Localization.Get("TOOLTIP_MULLIGAN"), m_tooltip_mulligan_card_delay);
        if (m_indicator_type != TutorialIndicatorType.None)
        {
            // The arrow is rebuilt after the tooltip delay. Battle and its forced move are checked
            // again because the tutorial may have been dismissed in the meantime, which sets
            // Battle to null.
            GameHelper.wait_to_call(this, delegate ()
            {
                if (Battle != null && Battle.ForcedMove != null)
                {
                    show_arrow_mulligan(Battle.ForcedMove.Card);
                }
            }, m_tooltip_mulligan_card_delay);
        }
    }

    /// <summary>
    /// The mulligan widget appearing advances the tutorial script.
    /// </summary>
    private void on_mulligan_show_listener()
    {
        if (!IsShowing)
        {
            return;
        }
        Battle.continue_tutorial();
    }

    /// <summary>
    /// The round counter tooltip can be turned off by subclasses through HasTooltipRound.
    /// </summary>
    private void on_round_counter_click_listener()
    {
        if (!IsShowing || !HasTooltipRound)
        {
            return;
        }
        // The tooltip text is formatted with the battle's maximum round count.
        toggle_tooltip(TooltipPlacement.WidgetRoundCounter, Localization.Format("TOOLTIP_ROUND_COUNTER", Battle.RoundMax));
    }

    /// <summary>
    /// Handle clicking the tutorial character.
    /// </summary>
    private void on_tutorial_character_dismiss_clicked_listener()
    {
        // Clicks are ignored when the tutorial is not showing.
        if (!IsShowing)
        {
            return;
        }
        // Clicks count only once MinDuration has passed; with no current event they always count.
        float elapsed = Time.unscaledTime - m_tutorial_event_show_time;
        bool can_press = m_tutorial_event == null || m_tutorial_event.MinDuration < elapsed;
        if (can_press)
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
            TutorialStepBattleBase tpb = CurrentStep as TutorialStepBattleBase;
            // The event ends with the character only when the current battle step says so;
            // otherwise only the character goes away.
            if (tpb != null && tpb.DismissesWithCharacter)
            {
                dismiss_tutorial_event();
            }
        }
    }

    /// <summary>
    /// An empty action queue marks the start of the idle period used for idle triggers.
    /// </summary>
    private void on_battle_action_manager_queue_empty_listener()
    {
        if (IsShowing)
        {
            m_idle_begin_time = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Queued battle events only matter while a tutorial event is up.
    /// </summary>
    private void on_battle_event_queued_listener(BattleEventBase battle_event)
    {
        // Ensure we care about dismissal criteria.
        if (!IsShowing || m_tutorial_event == null)
        {
            return;
        }

        // Immediately dismiss any open events on turn end (idle tutorials will restart after turn end).
        if (battle_event is BattleEventTurnEnd)
        {
            // Turn end dismisses right away, without waiting for MinDuration.
            dismiss_tutorial_event();
        }

        // Otherwise check the dismissal criteria to see if they should be dismissed.
        else if (m_tutorial_event.should_dismiss(battle_event, Time.unscaledTime - m_tutorial_event_show_time))
        {
            // Other matching events go through try_dismiss_tutorial_event, which waits out any
            // remaining MinDuration.
            try_dismiss_tutorial_event(m_tutorial_event);
        }
    }

    /// <summary>
    /// When a turn begins, the tutorial script advances and the idle timer restarts.
    /// </summary>
    private void on_battle_event_turn_begin_complete_listener(BattleEventTurnBegin turn_begin_event)
    {
        if (IsShowing)
        {
            Battle.continue_tutorial();
            m_idle_begin_time = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Deselecting rebuilds indicators, for example moving the arrow back to the hand card.
    /// </summary>
    private void on_card_deselect_listener(WidgetCardBase widget_card)
    {
        if (IsShowing)
        {
            on_card_selection_changed();
        }
    }

    /// <summary>
    /// Selecting rebuilds indicators, for example moving the arrow from the hand card to the target
    /// tile.
    /// </summary>
    private void on_card_select_listener(WidgetCardBase widget_card)
    {
        if (IsShowing)
        {
            on_card_selection_changed();
        }
    }

    /// <summary>
    /// Update any prompt or trail depending on the current selection.
    /// </summary>
    private void on_card_selection_changed()
    {
        // Only card play and mana coin forced moves depend on card selection.
        ForcedMove forced_move = Battle.ForcedMove;
        if (forced_move == null)
        {
            return;
        }
        if (forced_move.MoveType != ForcedMoveType.CardPlay && forced_move.MoveType != ForcedMoveType.ManaCoin)
        {
            return;
        }

        // Dismiss all indicators first.
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        // Old indicators are cleared even when the mode is None, so nothing stale stays on screen.
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();

        // Normally no indicator type.
        if (m_indicator_type == TutorialIndicatorType.None)
        {
            // The None mode stops here, after the clean-up.
            return;
        }

        // Rebuild arrows as necessary depending on card type.
        IntVector2 target = forced_move.Target ?? DEFAULT_SPELL_TARGET;
        // Card plays use the forced card; anything else reaching this point is a ManaCoin move.
        if (forced_move.MoveType == ForcedMoveType.CardPlay)
        {
            show_arrow_card_play(forced_move.Card, target);
        }
        else
        {
            show_arrow_mana_coin(target);
        }
    }

    /// <summary>
    /// Skips only when the skip targets this controller's runtime type and the battle is not yet
    /// over.
    /// </summary>
    private void on_tutorial_skip_listener(Type type)
    {
        if (IsShowing && type == GetType() && Battle != null && Battle.BattleState < BattleState.BattleOver)
        {
            Battle.skip();
        }
    }

    /// <summary>
    /// Unit selection matters only for unit attack, move or select forced moves.
    /// </summary>
    private void on_unit_select_listener(WorldObjectUnit world_object_unit)
    {
        if (!IsShowing)
        {
            return;
        }
        ForcedMove forced_move = Battle.ForcedMove;
        if (forced_move == null)
        {
            return;
        }
        if (forced_move.MoveType != ForcedMoveType.UnitAttack && forced_move.MoveType != ForcedMoveType.UnitMove && forced_move.MoveType != ForcedMoveType.UnitSelect)
        {
            return;
        }

        // Dismiss all indicators first.
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();
        // Old indicators are cleared before any rebuild, including in None mode.
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_trail();
        MonoBehaviourSingleton<BoardManager>.Instance.dismiss_trail();
        cancel_prompt();

        // Normally no indicator type.
        if (m_indicator_type == TutorialIndicatorType.None)
        {
            return;
        }

        // Rebuild arrows as necessary depending on card type.
        if (forced_move.MoveType != ForcedMoveType.UnitSelect)
        {
            // UnitSelect ends with indicators cleared; the other two move types rebuild their
            // arrow and prompt.
            show_arrow_unit_attack_or_move(forced_move.Unit, forced_move.Target);
        }
    }

    /// <summary>
    /// Only the press-down half of a press reaches the battle.
    /// </summary>
    private void on_ui_press_listener(GameObject game_object, bool is_pressed)
    {
        if (!IsShowing || !is_pressed)
        {
            return;
        }
        // Any press cancels the battle's sleep.
        Battle.cancel_sleep();
    }

    /// <summary>
    /// Re-shows the current event only when it is recorded but inactive and tied to this unit that
    /// just went idle.
    /// </summary>
    private void on_unit_idle_listener(UnitBase unit)
    {
        if (!IsShowing || unit == null || m_tutorial_event == null || m_tutorial_event.IsActive || m_tutorial_event.Trigger.TriggeredUnit != unit)
        {
            return;
        }
        // show_tutorial_event still applies its turn and busy checks.
        show_tutorial_event(m_tutorial_event);
    }

    /// <summary>
    /// The mana tooltip can be turned off by subclasses through HasTooltipMana.
    /// </summary>
    private void on_widget_battle_player_mana_click_listener(WidgetBattlePlayerMana widget)
    {
        if (!IsShowing || !HasTooltipMana)
        {
            return;
        }
        toggle_tooltip(TooltipPlacement.WidgetMana, Localization.Get("TOOLTIP_MANA_COUNTER"));
    }

    /// <summary>
    /// Each frame the trail is refreshed first, then idle events are checked and may trigger or
    /// dismiss.
    /// </summary>
    private void Update()
    {
        update_trail();
        update_idle_tutorial_events();
    }
    #endregion
}
