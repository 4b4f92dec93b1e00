/*
 * Teaches the battle preview by forcing an attack on the enemy tower. snap_to_tile snaps the base
 * to the enemy tower's position instead of the given tile. It then forces a UnitAttack from the
 * unit at the passed tile onto the tower and undarkens the tower. m_display appears on show. Once
 * a battle preview fires, the display is hidden, the screen's preview is locked, and the step
 * dismisses after the event's MinDuration. Dismissal clears the forced move and unlocks the
 * preview.
 */
using UnityEngine;

/// <summary>
/// Tutorial step battle  preview.
/// </summary>
public class TutorialStepBattlePreview : TutorialStepBattleBase
{
    /*==========================================================================
    EXPOSED MEMBERS
    ==========================================================================*/

    [SerializeField] private GameObject m_display;

    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattlePreview() : base()
    {
    }
    /// @endcond

    public override void snap_to_tile(IntVector2 board_position)
    {
        UnitBase unit_tower = m_battle.UnitManager.get_tower(BattlePlayerType.Enemy);
        // Without an enemy tower there is nothing to target, and the step is left unchanged.
        if (unit_tower == null)
            return;


        base.snap_to_tile(unit_tower.BoardPosition);
        if (m_focused_tile == null)
        {
            dismiss();
            return;
        }

        // The unit comes from the passed board_position, while the base was snapped to the tower's
        // tile.
        UnitBase focused_unit = m_battle.UnitManager.get_unit(board_position);
        if (focused_unit == null)
        {
            dismiss();
            return;
        }

        m_battle.force_move(ForcedMoveType.UnitAttack, unit_tower.BoardPosition, null, focused_unit, TutorialIndicatorType.Arrow,
            true);

        undarken_unit(MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit_tower));
    }

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void add_listeners()
    {
        base.add_listeners();
        Battle.on_battle_preview_event += on_battle_preview_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        Battle.on_battle_preview_event -= on_battle_preview_listener;
    }

    protected override void on_show()
    {
        base.on_show();

        NGUITools.SetActive(m_display, true);
    }

    protected override void on_dismiss()
    {
        m_battle.clear_force_move();

        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        screen_battle.unlock_preview();

        base.on_dismiss();
    }

    /*==========================================================================
    PRIVATE
    ==========================================================================*/

    private void on_battle_preview_listener(string preview_id)
    {
        NGUITools.SetActive(m_display, false);

        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        screen_battle.lock_preview();

        // Dismissal waits TutorialEvent.MinDuration, so the locked preview stays up at least that
        // long.
        GameHelper.wait_to_call(this, dismiss, TutorialEvent.MinDuration);
    }
}
