/*
 * Reveals the hand's tower card, then forces it to be played on the enemy tower. show_event first
 * forces an Invalid move and stores the event. For an active turn-begin trigger, it waits for the
 * next completed BattleEventTurnBegin before the base show and the reveal; otherwise both happen
 * at once. The reveal spawns m_tower_reveal_fx at the tower card anchor. When that effect
 * completes, a CardPlay of the active player's tower card onto the enemy tower is forced. Card
 * selection toggles the screen darkening and the board highlights.
 */
using UnityEngine;

/// <summary>
/// Tutorial step battle  tower card reveal.
/// </summary>
public class TutorialStepBattleTowerCardReveal : TutorialStepBattleBase
{
    /*==========================================================================
    EXPOSED MEMBERS
    ==========================================================================*/

    [SerializeField] private VisualEffectType m_tower_reveal_fx = VisualEffectType.Invalid;

    /*==========================================================================
    PRIVATE VARIABLES
    ==========================================================================*/

    private VisualEffectBase m_visual_effect;

    
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleTowerCardReveal() : base()
    {
    }
    /// @endcond

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void add_listeners()
    {
        base.add_listeners();
        ScreenBattle.on_card_deselect_event += on_card_deselect_listener;
        ScreenBattle.on_card_select_event += on_card_select_listener;
        VisualEffectBase.on_visual_effect_complete_event += on_visual_effect_complete_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        ScreenBattle.on_card_deselect_event -= on_card_deselect_listener;
        ScreenBattle.on_card_select_event -= on_card_select_listener;
        VisualEffectBase.on_visual_effect_complete_event -= on_visual_effect_complete_listener;
    }

    protected override void on_show()
    {
        base.on_show();

        // With no tutorial mode on the battle, on_show skips the reveal; show_event can still
        // perform it.
        if (m_battle.TutorialMode == BattleTutorialMode.None)
            return;

        show_tower_card();
    }

    public override void show_event(TutorialEvent tutorial_event)
    {
        // An Invalid forced move with no target, card, unit or indicator is set first; the real
        // CardPlay move is forced only after the reveal effect completes.
        m_battle.force_move(ForcedMoveType.Invalid, null, null, null, TutorialIndicatorType.None);

        TutorialEvent = tutorial_event;

        TutorialEventTrigger trigger = tutorial_event.Trigger;
        // For an active turn-begin trigger, the show waits until a turn-begin battle event has
        // completed.
        if (trigger.ActionType == TutorialEventActionType.TurnBegin && trigger.TriggeringTurnBeginState == BattleActionState.Active)
        {
            BattleEventBase.on_battle_event_complete_event += on_battle_event_complete_listener;
        }
        else
        {
            show_event();
        }
    }

    protected override void on_dismiss()
    {
        if (TutorialEvent != null)
            m_battle.clear_force_move();

        base.on_dismiss();
    }

    /*==========================================================================
    PRIVATE
    ==========================================================================*/

    private void on_card_select_listener(WidgetCardBase widget_card)
    {
        if (TutorialEvent == null)
            return;

        WidgetCardExternalBase widget_card_external = widget_card as WidgetCardExternalBase;
        if (widget_card_external == null || widget_card_external.CardReference.CardType != CardType.Tower)
        {
            // Picking anything but a tower card darkens the screen and hides the board highlights.
            // Picking the tower card undoes that and darkens parts of the battle UI through two
            // darken_ui calls.
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(999999.0f);
            MonoBehaviourSingleton<BoardManager>.Instance.toggle_highlights(false);
        }
        else
        {
            MonoBehaviourSingleton<BattleCameraController>.Instance.undarken_screen();
            MonoBehaviourSingleton<BoardManager>.Instance.toggle_highlights(true);

            ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
            screen_battle.darken_ui(true, false, true);
            screen_battle.darken_ui(false, false, false, false, false, false, false, false, true);
        }
    }

    private void on_card_deselect_listener(WidgetCardBase widget_card)
    {
        // Deselecting any card re-darkens the screen while an event is set.
        if (TutorialEvent != null)
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(999999.0f);
    }

    private void on_battle_event_complete_listener(BattleEventBase battle_event)
    {
        // Other battle events are ignored. The handler removes itself on the first turn-begin, so
        // the deferred show runs once.
        if (battle_event as BattleEventTurnBegin == null)
            return; 

        BattleEventBase.on_battle_event_complete_event -= on_battle_event_complete_listener;

        show_event();
    }

    private void on_visual_effect_complete_listener(VisualEffectBase visual_effect)
    {
        // Only the completion of this step's own reveal effect counts; the listener then
        // unsubscribes, so the move is forced once.
        if (visual_effect != m_visual_effect)
            return;

        VisualEffectBase.on_visual_effect_complete_event -= on_visual_effect_complete_listener;
        m_visual_effect = null;

        // No move is forced if the event is gone, the battle is missing or at or past Finishing,
        // or there is no active player.
        if (TutorialEvent == null || m_battle == null
            || m_battle.BattleState >= BattleState.Finishing || m_battle.PlayerActive == null)
        {
            return;
        }

        CardReferenceBase tower_card = m_battle.PlayerActive.TowerCard;
        IntVector2 enemy_tower_position = m_battle.UnitManager.get_tower(BattlePlayerType.Enemy).BoardPosition;
        m_battle.force_move(ForcedMoveType.CardPlay, enemy_tower_position, tower_card, null, TutorialIndicatorType.Arrow);
    }

    private void show_event()
    {
        // Called from both show_event and the turn-begin handler, so both paths run the base show
        // before the reveal.
        base.show_event(TutorialEvent);
        show_tower_card();
    }

    private void show_tower_card()
    {
        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        WidgetHand widget_player_hand = screen_battle.PlayerHand;

        widget_player_hand.show_tower_card(true);
        m_visual_effect = MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(m_tower_reveal_fx, 
            widget_player_hand.TowerCardAnchor);
    }
}
