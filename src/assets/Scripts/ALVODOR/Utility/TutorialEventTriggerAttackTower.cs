using System.Collections;

/// <summary>
/// Fires only while the local player has not yet damaged a tower: the constructor subscribes to
/// static battle card-play and unit-attack events and counts tower-damaging spells and attacks, and
/// check_trigger adds a check that both counts are still zero.
/// </summary>
public class TutorialEventTriggerAttackTower : TutorialEventTrigger {
  public int AttackCount { get; private set; }

  public int SpellCount { get; private set; }

  public TutorialEventTriggerAttackTower(IDictionary data) : base(data) {
    // Static event subscriptions keep this object alive until remove_listeners runs.
    Battle.on_battle_card_play_event += on_battle_card_play_listener;
    Battle.on_battle_unit_attack_event += on_battle_unit_attack_listener;
  }

  public override void remove_listeners() {
    base.remove_listeners();
    Battle.on_battle_card_play_event -= on_battle_card_play_listener;
    Battle.on_battle_unit_attack_event -= on_battle_unit_attack_listener;
  }

  public override bool check_trigger(BattleEventBase battle_event,
      BattleTutorial battle, int round_shown, float idle_duration = 0f) {
    if (!base.check_trigger(battle_event, battle, round_shown, idle_duration)) {
      return false;
    }
    // The counters are never reset, so after the first tower hit this trigger stays off for the
    // rest of its life.
    return AttackCount == 0 && SpellCount == 0;
  }

  /// <summary>
  /// Counts only local spells that dealt non-zero tower damage; units and enemy cards are ignored.
  /// </summary>
  private void on_battle_card_play_listener(Battle battle, CardActionPlay action) {
    if (action.OwnerType != BattlePlayerType.Local) {
      return;
    }
    if (action.CardReference.CardType != CardType.Spell) {
      return;
    }
    if (action.DamageStats.TowerDamage == 0) {
      return;
    }
    SpellCount += 1;
  }

  /// <summary>
  /// Counts local unit attacks with non-zero tower damage, move-attacks included.
  /// </summary>
  private void on_battle_unit_attack_listener(Battle battle, UnitActionAttack action, bool is_move_attack) {
    if (action.Unit.Owner.BattlePlayerType != BattlePlayerType.Local) {
      return;
    }
    if (action.DamageStats.TowerDamage == 0) {
      return;
    }
    AttackCount += 1;
  }
}
