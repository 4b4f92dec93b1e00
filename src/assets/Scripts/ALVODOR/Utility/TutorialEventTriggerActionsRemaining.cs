/*
 * Adds to the base checks a requirement that the local player can still act this turn: it passes
 * if the tower card or any hand card can be cast without error, or if any local unit has actions
 * left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialEventTriggerActionsRemaining : TutorialEventTrigger {
  public TutorialEventTriggerActionsRemaining(IDictionary data) : base(data) {}

  public override bool check_trigger(BattleEventBase battle_event,
      BattleTutorial battle, int round_shown, float idle_duration = 0f) {
    if (!base.check_trigger(battle_event, battle, round_shown, idle_duration)) {
      return false;
    }

    BattlePlayer local_player = battle.get_player(BattlePlayerType.Local);
    if (local_player.can_cast_card(local_player.TowerCard) == PlayerActionError.None) {
      return true;
    }

    if (local_player.Hand.Any(x => local_player.can_cast_card(x) == PlayerActionError.None)) {
      return true;
    }

    if (battle.UnitManager.LocalUnits.Any(x => x.has_remaining_actions(false))) {
      return true;
    }

    return false;
  }
}
