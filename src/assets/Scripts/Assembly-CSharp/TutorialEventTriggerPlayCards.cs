/*
 * Fires a tutorial prompt to play cards while the local player has a castable tower card or hand
 * card and has not acted yet this turn. Battle events drive a per-turn flag: a local card play or
 * a local unit attack sets it, and each turn begin clears it. The three handlers are attached in
 * the constructor and detached in remove_listeners, so the two lists must change together.
 */
using System.Collections;
using System.Linq;

public class TutorialEventTriggerPlayCards : TutorialEventTrigger {
  /// <summary>
  /// Once true, check_trigger returns false until the next turn begin event clears it.
  /// </summary>
  bool m_has_done_action_this_turn;

  public TutorialEventTriggerPlayCards(IDictionary data)
  : base(data) {
    Battle.on_battle_card_play_event += on_battle_card_play_listener;
    Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
    Battle.on_battle_unit_attack_event +=
    on_battle_unit_attack_listener;
  }

  public override void remove_listeners() {
    base.remove_listeners();
    Battle.on_battle_card_play_event -= on_battle_card_play_listener;
    Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
    Battle.on_battle_unit_attack_event -=
    on_battle_unit_attack_listener;
  }

  public override bool check_trigger(BattleEventBase battle_event,
                                     BattleTutorial battle,
                                     int round_shown,
                                     float idle_duration = 0) {
    // Checked before the base conditions, so a turn in which the player has already acted
    // short-circuits without evaluating them.
    if (m_has_done_action_this_turn)
      return false;

    bool triggered = base.check_trigger(battle_event,
                                        battle,
                                        round_shown,
                                        idle_duration);
    if (!triggered)
      return false;

    var local_player = battle.get_player(BattlePlayerType.Local);
    var error = local_player.can_cast_card(local_player.TowerCard);
    if (error == PlayerActionError.None)
      return true;

    if (local_player.Hand.Any(
          x => local_player.can_cast_card(x) == PlayerActionError.None))
      return true;

    return false;
  }

  void on_battle_card_play_listener(Battle battle,
                                    CardActionPlay action) {
    if (action.OwnerType != BattlePlayerType.Local)
      return;

    m_has_done_action_this_turn = true;
  }

  void on_battle_unit_attack_listener(Battle battle,
                                      UnitActionAttack action,
                                      bool is_move_attack) {
    // Ownership comes from the attacking unit's owner; a move attack sets the flag just like a
    // plain attack.
    if (action.Unit.Owner.BattlePlayerType != BattlePlayerType.Local)
      return;

    m_has_done_action_this_turn = true;
  }

  void on_battle_turn_begin_listener(Battle battle,
                                     BattleEventTurnBegin
                                     begin_turn_event) {
    m_has_done_action_this_turn = false;
  }
}
