/*
 * Chooses the local unit the tutorial should point at: among spawned units owned by the local
 * player that still have actions, it takes the one nearest the enemy tower and stores both its
 * tile and the unit. It fails when there is no enemy tower or no such unit.
 */
using System.Collections;
using System.Linq;

public class TutorialEventTriggerUnitAction : TutorialEventTrigger {
  public TutorialEventTriggerUnitAction(IDictionary data)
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

    UnitBase enemy_tower = battle.UnitManager.get_tower(BattlePlayerType.Enemy);
    if (enemy_tower == null)
      return false;

    // Starting at int.MaxValue lets the first eligible unit pass the distance check.
    int lowest_distance = int.MaxValue;
    UnitBase focused_unit = null;
    foreach (var kvp in battle.UnitManager.SpawnedUnits) {
      UnitBase unit = kvp.Value;
      if (unit.Owner == null ||
          unit.Owner.BattlePlayerType != BattlePlayerType.Local)
        continue;

      // Make sure we don't focus a unit that has
      // no remaining actions.
      if (!unit.has_remaining_actions())
        continue;

      int distance = IntVector2.distance(unit.BoardPosition,
                                         enemy_tower.BoardPosition);

      if (distance > lowest_distance)
        continue;

      // On equal distance the higher BoardPosition.Index wins: focused Index 5 and a new unit with
      // Index 8, both at distance 2, gives 8; with equal indices the later unit in iteration
      // replaces it.
      if (distance == lowest_distance &&
          focused_unit != null &&
          focused_unit.BoardPosition.Index > unit.BoardPosition.Index)
        continue;

      lowest_distance = distance;
      focused_unit = unit;
    }

    bool result = focused_unit != null;
    if (result) {
      TriggeredTile = focused_unit.BoardPosition;
      TriggeredUnit = focused_unit;
    }
    return result;
  }
}
