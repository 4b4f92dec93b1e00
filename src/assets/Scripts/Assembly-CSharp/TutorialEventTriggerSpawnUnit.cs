/*
 * Fires a tutorial step when a card in the local player's hand has the base ID held in CardID and
 * can be cast now, handing that card on through TriggeredCard.
 */
using System.Collections;
using System.Linq;

public class TutorialEventTriggerSpawnUnit : TutorialEventTrigger {
  public TutorialEventTriggerSpawnUnit(IDictionary data)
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

    var local_player = battle.get_player(BattlePlayerType.Local);
    // Null hand slots are skipped, and the first castable match in hand order is chosen.
    var unit = local_player.Hand.FirstOrDefault(
    x =>
    x != null &&
    x.BaseID == CardID &&
    local_player.can_cast_card(x) == PlayerActionError.None);
    if (unit != null) {
      TriggeredCard = unit;
      return true;
    }

    return false;
  }
}
