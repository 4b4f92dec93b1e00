/// <summary>
/// Tutorial step battle  one target.
/// </summary>
public class TutorialStepBattleOneTarget : TutorialStepBattleBase
{
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleOneTarget() : base()
    {
    }
    /// @endcond

    public override void snap_to_tile(IntVector2 board_position)
    {
        // Picks one attack target for the focused unit and forces a UnitAttack move on it. If the
        // tile, the unit or a target is missing, it returns quietly rather than dismissing.
        base.snap_to_tile(board_position);
        if (m_focused_tile == null)
            return;

        UnitBase unit = m_battle.UnitManager.get_unit(m_focused_tile);
        if (unit == null)
            return;

        IntVector2 attack_position = null;
        // Only the first entry is taken. A direct attack position is preferred, and the
        // AttackPosition of the first move-then-attack entry is the fallback.
        foreach(IntVector2 valid_attack_position in unit.ValidAttackPositions)
        {
            attack_position = valid_attack_position;
            break;
        }
        if (attack_position == null)
        {
            foreach(MoveAttackPosition valid_move_attack_position in unit.ValidMoveAttackPositions)
            {
                attack_position = valid_move_attack_position.AttackPosition;
                break;
            }
        }
        // With neither kind of target, no forced move is made.
        if (attack_position == null)
            return;

        // The trailing false and true set force_move's extra flags; the lethal-unit and spawn-unit
        // steps leave them out.
        m_battle.force_move(ForcedMoveType.UnitAttack, attack_position, null, unit,
            TutorialIndicatorType.Arrow, false, true);
    }

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void add_listeners()
    {
        base.add_listeners();
        ScreenBattle.on_unit_deselect_event += on_unit_deselect_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        ScreenBattle.on_unit_deselect_event -= on_unit_deselect_listener;
    }

    protected override void on_dismiss()
    {
        // Clears the forced move without first checking TutorialEvent, unlike several sibling
        // steps.
        m_battle.clear_force_move();
        base.on_dismiss();
    }

    /*==========================================================================
    PRIVATE
    ==========================================================================*/

    private void on_unit_deselect_listener()
    {
        // Deselecting the unit ends the step.
        dismiss();
    }
}
