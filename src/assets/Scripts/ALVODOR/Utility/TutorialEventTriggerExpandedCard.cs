using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Adds to the base checks the presence of an enemy unit whose CardID equals the trigger's CardID,
/// and points TriggeredTile at that unit.
/// </summary>
public class TutorialEventTriggerExpandedCard : TutorialEventTrigger {
  public TutorialEventTriggerExpandedCard(IDictionary data) : base(data) {}

  public override bool check_trigger(BattleEventBase battle_event,
      BattleTutorial battle, int round_shown, float idle_duration = 0f) {
    if (!base.check_trigger(battle_event, battle, round_shown, idle_duration)) {
      return false;
    }

    UnitBase unit = battle.UnitManager.EnemyUnits.FirstOrDefault(x => x.CardID == CardID);
    if (unit != null) {
      // Overrides the tile set by the base check with the enemy unit's own position.
      TriggeredTile = unit.BoardPosition;
      return true;
    }
    return false;
  }
}
