/*
 * Fires a tutorial step when the base conditions pass and the first local non-tower unit able to
 * kill a tower lies outside the region at or beyond row 3 and column 3 of the inversion-converted
 * board; that unit's tile is recorded.
 */
using System.Linq;
using System.Collections;

public class TutorialEventTriggerLethalUnit : TutorialEventTrigger {
  // Constants.
  private const int NUM_RESTRICTED_ROWS = 2;
  private const int NUM_RESTRICTED_COLUMNS = 4;

  public
  TutorialEventTriggerLethalUnit(IDictionary data)
  : base(data) { }

  public override bool check_trigger(BattleEventBase battle_event,
                                     BattleTutorial battle,
                                     int round_shown,
                                     float idle_duration = 0) {
    bool triggered = base.check_trigger(battle_event,
                                        battle,
                                        round_shown,
                                        idle_duration);
    if (!triggered)
      return false;

    UnitBase unit = battle.UnitManager.LocalUnits
                          .FirstOrDefault(x => x.CanKillTower && x.UnitType != UnitType.Tower);
    if (unit == null)
      return false;

    // The comparison uses the converted index, but TriggeredTile below keeps the unit's raw
    // BoardPosition.
    var board_index = BoardManager.Instance.convert_board_index_for_inversion(
                        unit.BoardPosition);
    int min_row = 3;
    int min_col = 3;
    // Both bounds must be met to reject, so row 3, col 1 still triggers, as does row 0, col 5.
    if (board_index.Row >= min_row &&
        board_index.Col >= min_col)
      return false;

    TriggeredTile = unit.BoardPosition;
    return true;
  }
}
