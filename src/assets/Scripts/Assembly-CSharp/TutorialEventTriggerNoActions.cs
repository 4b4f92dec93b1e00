/*
 * Fires a tutorial step when the local player is stuck: the base conditions pass, yet the tower
 * card cannot be cast, no card in hand can be cast, and no local unit has actions left.
 */
using System.Collections;
using System.Linq;

public class TutorialEventTriggerNoActions : TutorialEventTrigger {
  public TutorialEventTriggerNoActions(IDictionary data)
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
    // Any usable option ends the check with false, tested in order: tower card, then hand cards,
    // then units.
    var error = local_player.can_cast_card(local_player.TowerCard);
    if (error == PlayerActionError.None)
      return false;

    if (local_player.Hand.Any(x => local_player.can_cast_card(x) == PlayerActionError.None))
      return false;

    if (battle.UnitManager.LocalUnits.Any(x => x.has_remaining_actions()))
      return false;

    return true;
  }
}
