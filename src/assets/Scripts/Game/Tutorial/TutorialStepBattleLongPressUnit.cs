/*
 * Steers the player into long-pressing a unit to open its card. snap_to_tile reads m_focused_tile
 * after the base call. When an event is active, it forces a UnitInfo move on the unit there, then
 * asks the battle tutorial to show an arrow over that tile, passing m_press_delay. The step
 * dismisses itself as soon as a unit card is shown. Dismissal clears the forced move and the
 * tutorial manager's arrow before the base dismissal runs.
 */
using UnityEngine;

/// <summary>
/// Tutorial step battle  long press unit.
/// </summary>
public class TutorialStepBattleLongPressUnit : TutorialStepBattleBase
{
    /*==========================================================================
    EXPOSED MEMBERS
    ==========================================================================*/

    [SerializeField] private float m_press_delay = 1.0f;
    
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleLongPressUnit() : base()
    {
    }
    /// @endcond

    public override void snap_to_tile(IntVector2 board_position)
    {
        base.snap_to_tile(board_position);
        // In sandbox mode only the base snapping runs.
        if (Bootstrapper.IsSandbox)
            return;

        // Both missing cases end the whole tutorial through m_tutorial, not just this step.
        if (m_focused_tile == null)
        {
            m_tutorial.dismiss();
            return;
        }

        UnitBase unit = m_battle.UnitManager.get_unit(m_focused_tile);
        if (unit == null)
        {
            m_tutorial.dismiss();
            return;
        }

        if (TutorialEvent != null)
        {
            m_battle.force_move(ForcedMoveType.UnitInfo, null, null, unit, 
                TutorialIndicatorType.None);
        }
        // m_tutorial must be a TutorialBattleBase here, or the as-cast yields null.
        TutorialBattleBase tutorial_battle = m_tutorial as TutorialBattleBase;
        tutorial_battle.show_arrow(m_focused_tile, m_press_delay);
    }

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void on_dismiss()
    {
        if (TutorialEvent != null)
            m_battle.clear_force_move();

        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();

        base.on_dismiss();
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        ScreenBattle.on_unit_card_show_event += on_unit_card_show_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        ScreenBattle.on_unit_card_show_event -= on_unit_card_show_listener;
    }

    /*==========================================================================
    PRIVATE
    ==========================================================================*/

    private void on_unit_card_show_listener(WidgetCardBase widget_card)
    {
        dismiss();
    }
}
