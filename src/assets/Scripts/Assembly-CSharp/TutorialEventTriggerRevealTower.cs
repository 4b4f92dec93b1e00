/*
 * Fires a tutorial step to reveal the tower when the base conditions pass and the local player
 * could play the tower card right now; it reports Active as its TriggeringTurnBeginState.
 */
using System.Collections;

public class TutorialEventTriggerRevealTower : TutorialEventTrigger {
  public TutorialEventTriggerRevealTower(IDictionary data)
  : base(data) { }

  public override BattleActionState TriggeringTurnBeginState
  {
    get { return BattleActionState.Active; }
  }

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

    BattlePlayer local_player =
      battle.get_player(BattlePlayerType.Local);
    // All four checks must hold, and equal cost passes: ManaCost 3 with ManaCurrent 3 triggers,
    // while ManaCurrent 2 does not.
    return local_player != null &&
           local_player.CanPlayTowerCard &&
           local_player.TowerCard != null &&
           local_player.TowerCard.ManaCost <= local_player.ManaCurrent;
  }
}
