/*
 * Shows a unit's attack range. For a unit on the focused tile, AttackRange is written into
 * m_label_range, and the board force-highlights that range around the unit in the Enemy highlight
 * state. The label is hidden when there is no focused tile or no unit there. On dismissal the base
 * runs first, then the forced highlights are cleared.
 */
using UnityEngine;

/// <summary>
/// Tutorial step battle  ranged.
/// </summary>
public class TutorialStepBattleRanged : TutorialStepBattleBase
{
    /*==========================================================================
    EXPOSED MEMBERS
    ==========================================================================*/

    [SerializeField] private UILabel m_label_range;

    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleRanged() : base()
    {
    }
    /// @endcond

    public override void snap_to_tile(IntVector2 board_position)
    {
        base.snap_to_tile(board_position);

        if (m_focused_tile == null)
        {
            NGUITools.SetActive(m_label_range, false);
            return;
        }

        UnitBase focused_unit = m_battle.UnitManager.get_unit(m_focused_tile);
        if (focused_unit == null)
        {
            NGUITools.SetActive(m_label_range, false);
            return;
        }

        NGUITools.SetActive(m_label_range, true);
        // An AttackRange of 2 shows "2" on the label and passes 2 as the range to highlight.
        m_label_range.text = focused_unit.AttackRange.ToString();
        MonoBehaviourSingleton<BoardManager>.Instance.force_highlight_range(focused_unit.BoardPosition,
            focused_unit.AttackRange, BoardTileHighlightState.Enemy);
    }

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void on_dismiss()
    {
        base.on_dismiss();
        MonoBehaviourSingleton<BoardManager>.Instance.force_clear_highlights();
    }
}
