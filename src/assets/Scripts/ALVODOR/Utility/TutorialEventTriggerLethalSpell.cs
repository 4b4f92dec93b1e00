using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Adds to the base checks that the local hand holds a card able to kill the tower that the player
/// can afford now.
/// </summary>
public class TutorialEventTriggerLethalSpell : TutorialEventTrigger {
  public TutorialEventTriggerLethalSpell(IDictionary data) : base(data) {}

  public override bool check_trigger(BattleEventBase battle_event,
      BattleTutorial battle, int round_shown, float idle_duration = 0f) {
    if (!base.check_trigger(battle_event, battle, round_shown, idle_duration)) {
      return false;
    }

    BattlePlayer local_player = battle.get_player(BattlePlayerType.Local);
    CardReferenceBase card_ref = local_player.Hand.FirstOrDefault(x =>
        x != null && x.CanKillTower && x.ManaCost <= local_player.ManaCurrent);
    if (card_ref != null) {
      TriggeredCard = card_ref;
      return true;
    }
    return false;
  }
}
