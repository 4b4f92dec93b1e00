/*
 * Fires a tutorial step once the base trigger conditions pass and the local player holds a mana
 * coin; a missing local player makes it return false instead of failing.
 */
using System.Collections;

public class TutorialEventTriggerManaPre : TutorialEventTrigger {
  public TutorialEventTriggerManaPre(IDictionary data)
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

    BattlePlayer local_player = battle.get_player(BattlePlayerType.Local);
    return local_player != null && local_player.HasManaCoin;
  }
}
