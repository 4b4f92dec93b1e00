/*
 * Shows how far a unit can move. When the focused tile holds a unit, its MoveRange is written into
 * m_label_move, and the board force-highlights that range around the unit in the Local highlight
 * state. With no focused tile or no unit, the label is hidden. Dismissal runs the base first and
 * then clears the forced highlights.
 */
using UnityEngine;

/// <summary>
/// Tutorial step battle  move.
/// </summary>
public class TutorialStepBattleMove : TutorialStepBattleBase
{
    /*==========================================================================
    EXPOSED MEMBERS
    ==========================================================================*/

    [SerializeField] private UILabel m_label_move;

    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleMove() : base()
    {
    }
    /// @endcond

    public override void snap_to_tile(IntVector2 board_position)
    {
        base.snap_to_tile(board_position);

        if (m_focused_tile == null)
        {
            NGUITools.SetActive(m_label_move, false);
            return;
        }

        UnitBase unit = m_battle.UnitManager.get_unit(m_focused_tile);
        if (unit == null)
        {
            NGUITools.SetActive(m_label_move, false);
            return;
        }
        NGUITools.SetActive(m_label_move, true);
        // For a unit with MoveRange 3, the label reads "3" and 3 is passed as the range to
        // highlight.
        m_label_move.text = unit.MoveRange.ToString();
        MonoBehaviourSingleton<BoardManager>.Instance.force_highlight_range(unit.BoardPosition,
            unit.MoveRange, BoardTileHighlightState.Local);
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
