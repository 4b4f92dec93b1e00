/*
 * Guides the player to play the card that triggered the tutorial event onto the board. show_event
 * picks a target tile, forces a CardPlay move there with an arrow, and undarkens and lights up
 * that card's widget in the hand. While the triggering card is selected, a TutorialBattleLight01
 * effect is spawned at the forced move's target. Selecting another card, or deselecting, stops
 * that effect. Dismissal clears the forced move when an event is set and stops any live light
 * effect.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Tutorial step battle  spawn unit.
/// </summary>
public class TutorialStepBattleSpawnUnit : TutorialStepBattleBase
{
    /*==========================================================================
    PRIVATE VARIABLES
    ==========================================================================*/
    
    private VisualEffectBase m_visual_effect_light;
        
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleSpawnUnit() : base()
    {
    }
    /// @endcond

    public override void show_event(TutorialEvent tutorial_event)
    {
        base.show_event(tutorial_event);

        if (tutorial_event == null)
            return;

        CardReferenceBase card_reference = tutorial_event.Trigger.TriggeredCard;
        // A missing card, or one with no valid play locations, ends the step, since no target
        // could be forced.
        if (card_reference == null || !card_reference.HasValidCardPlayLocations)
        {
            dismiss();
            return;
        }

        // The preferred tile is column 6 when the board is inverted, else column 0, and always row
        // 2; an inverted board gives (6, 2).
        int column = (m_battle.IsBoardInverted) ? 6 : 0;
        IntVector2 card_play_board_position = new IntVector2(column, 2);

        // If that tile is not a valid target, the first entry of ValidCardPlayLocations is used
        // instead.
        if (!card_reference.is_valid_target(card_play_board_position))
            card_play_board_position = card_reference.ValidCardPlayLocations.First();

        m_battle.force_move(ForcedMoveType.CardPlay, card_play_board_position, card_reference,
            null, TutorialIndicatorType.Arrow);

        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        WidgetHand widget_player_hand = screen_battle.PlayerHand;    

        WidgetCardBase widget_card = widget_player_hand.get_widget_card(card_reference);
        widget_card.darken(false);
        widget_card.set_glow(true);
    }

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void add_listeners()
    {
        base.add_listeners();
        ScreenBattle.on_card_deselect_event += on_card_deselect_listener;
        ScreenBattle.on_card_select_event += on_card_select_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        ScreenBattle.on_card_deselect_event -= on_card_deselect_listener;
        ScreenBattle.on_card_select_event -= on_card_select_listener;
    }

    protected override void on_dismiss()
    {
        if (TutorialEvent != null)
            m_battle.clear_force_move();

        if (m_visual_effect_light != null)
        {
            m_visual_effect_light.stop();
            m_visual_effect_light = null;
        }

        base.on_dismiss();
    }

    /*==========================================================================
    PRIVATE
    ==========================================================================*/

    private void on_card_deselect_listener(WidgetCardBase widget_card)
    {
        if (m_visual_effect_light != null)
        {
            m_visual_effect_light.stop();
            m_visual_effect_light = null;
        }
    }

    private void on_card_select_listener(WidgetCardBase widget_card)
    {
        if (TutorialEvent == null)
            return;

        CardReferenceBase card_reference = TutorialEvent.Trigger.TriggeredCard;
        // Only external widget cards carry a CardReference to compare against the triggering card.
        WidgetCardExternalBase widget_card_external = widget_card as WidgetCardExternalBase;

        // Not an external widget card or not the correct card, then stop the effect
        if (widget_card_external == null || widget_card_external.CardReference != card_reference)
        {
            if (m_visual_effect_light != null)
            {
                m_visual_effect_light.stop();
                m_visual_effect_light = null;
            }
            return;
        }

        // Ignore the hints
        if (m_battle.ForcedMove == null || m_battle.ForcedMove.Target == null)
            return;

        // A forced move with a target is needed; its board tile is converted to world space to
        // place the light effect.
        IntVector2 board_position = m_battle.ForcedMove.Target;
        Vector3 hint_position = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(board_position);
        m_visual_effect_light = 
            MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(VisualEffectType.TutorialBattleLight01,
            hint_position);
    }
}
