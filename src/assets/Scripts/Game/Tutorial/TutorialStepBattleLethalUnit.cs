/*
 * Points the player at an attack on the enemy tower by the unit standing on the tile that
 * triggered the tutorial event. show_event looks up that unit, forces a UnitAttack move from it
 * onto the enemy tower's board position with an arrow, and lifts the darkening from the unit's
 * world object. While the listeners are active, selecting any unit undarkens the enemy tower's
 * world object as well. Dismissal clears the forced move when an event is set, then runs the base
 * dismissal.
 */
using UnityEngine;

/// <summary>
/// Tutorial step battle  lethal unit.
/// </summary>
public class TutorialStepBattleLethalUnit : TutorialStepBattleBase
{
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleLethalUnit() : base()
    {
    }
    /// @endcond

    public override void show_event(TutorialEvent tutorial_event)
    {
        base.show_event(tutorial_event);

        // With no event there is no trigger to read, so only the base setup runs.
        if (tutorial_event == null)
            return;

        IntVector2 triggered_tile = tutorial_event.Trigger.TriggeredTile;
        // Without a triggering tile, or without a unit on that tile, there is nothing to point at,
        // so the step ends itself at once.
        if (triggered_tile == null)
        {
            dismiss();
            return;
        }

        UnitBase unit = m_battle.UnitManager.get_unit(triggered_tile);
        if (unit == null)
        {
            dismiss();
            return;
        }

        IntVector2 enemy_tower_position = m_battle.UnitManager.get_tower(BattlePlayerType.Enemy).BoardPosition;
        m_battle.force_move(ForcedMoveType.UnitAttack, enemy_tower_position, null, unit, 
            TutorialIndicatorType.Arrow);
        WorldObjectUnit world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit);
        undarken_unit(world_object_unit);
    }

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void add_listeners()
    {
        base.add_listeners();
        ScreenBattle.on_unit_select_event += on_unit_select_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        ScreenBattle.on_unit_select_event -= on_unit_select_listener;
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

    private void on_unit_select_listener(WorldObjectUnit world_object_unit)
    {
        WorldObjectUnit tower_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Enemy);
        undarken_unit(tower_unit);
    }
}
