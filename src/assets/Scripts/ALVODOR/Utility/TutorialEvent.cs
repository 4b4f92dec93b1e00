/*
 * Describes one tutorial prompt loaded from a data dictionary: the constructor reads optional
 * display settings, an optional character block and a trigger, and the game then asks it whether
 * it can fire and later whether it should be hidden. The trigger subclass is chosen by the event's
 * own ID, falling back to the plain TutorialEventTrigger for unlisted IDs. can_be_triggered hands
 * the event, the battle and RoundShown to the trigger. should_dismiss combines a time cap, turn
 * end and the configured dismiss action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialEvent {
  private const string KEY_CHARACTER = "character";
  private const string KEY_DISMISS = "dismiss";
  private const string KEY_IGNORE_COOLDOWN = "ignore_cooldown";
  private const string KEY_INTERRUPTIBLE = "interruptible";
  private const string KEY_MAX_DURATION = "max_duration";
  private const string KEY_MIN_DURATION = "min_duration";
  private const string KEY_PAUSE = "pause";
  private const string KEY_PRIORITY = "priority";
  private const string KEY_RESOURCE = "resource";
  private const string KEY_TRIGGER = "trigger";

  /// <summary>
  /// Maps an event ID to the trigger subclass built for it. create_trigger looks up the event's ID,
  /// not any field inside the trigger data, so an ID not listed here gets the base trigger.
  /// </summary>
  private readonly Dictionary<string, Func<IDictionary, TutorialEventTrigger>> TRIGGERS =
      new Dictionary<string, Func<IDictionary, TutorialEventTrigger>> {
    {"ACTIONS_REMAINING", a => new TutorialEventTriggerActionsRemaining(a)},
    {"ATTACK_TOWER", a => new TutorialEventTriggerAttackTower(a)},
    {"EXPANDED_CARD", a => new TutorialEventTriggerExpandedCard(a)},
    {"LETHAL_SPELL", a => new TutorialEventTriggerLethalSpell(a)},
    {"LETHAL_UNIT", a => new TutorialEventTriggerLethalUnit(a)},
    {"MANA_PRE", a => new TutorialEventTriggerManaPre(a)},
    {"NO_ACTIONS", a => new TutorialEventTriggerNoActions(a)},
    {"PLAY_CARDS", a => new TutorialEventTriggerPlayCards(a)},
    {"REVEAL_TOWER", a => new TutorialEventTriggerRevealTower(a)},
    {"SPAWN_UNIT", a => new TutorialEventTriggerSpawnUnit(a)},
    {"UNIT_ACTION", a => new TutorialEventTriggerUnitAction(a)},
  };

  public TutorialEvent(string id, IDictionary data) {
    ID = id;
    // -1 marks an event never shown; the base trigger's Once limit treats any RoundShown of 0 or
    // more as already shown.
    RoundShown = -1;

    IDictionary character = null;
    // Each optional key below only overwrites its property when present, so absent keys leave the
    // property's default (false, 0 or null). Character also stays null when
    // TutorialEventCharacter.create rejects the block for a missing or None variant.
    if (DictHelper.try_get_object<IDictionary>(data, KEY_CHARACTER, out character, false)) {
      Character = TutorialEventCharacter.create(character);
    }
    bool ignore_cooldown = false;
    if (DictHelper.try_get_bool(data, KEY_IGNORE_COOLDOWN, out ignore_cooldown, false)) {
      IgnoreCooldown = ignore_cooldown;
    }
    bool is_interruptible = false;
    if (DictHelper.try_get_bool(data, KEY_INTERRUPTIBLE, out is_interruptible, false)) {
      IsInterruptible = is_interruptible;
    }
    float max_duration = 0f;
    // A MaxDuration of 0 or less turns off the time cap in should_dismiss.
    if (DictHelper.try_get_float(data, KEY_MAX_DURATION, out max_duration, false)) {
      MaxDuration = max_duration;
    }
    float min_duration = 0f;
    if (DictHelper.try_get_float(data, KEY_MIN_DURATION, out min_duration, false)) {
      MinDuration = min_duration;
    }
    bool pause = false;
    if (DictHelper.try_get_bool(data, KEY_PAUSE, out pause, false)) {
      PauseBattle = pause;
    }
    int priority = 0;
    if (DictHelper.try_get_int(data, KEY_PRIORITY, out priority, false)) {
      Priority = priority;
    }
    string resource = null;
    if (DictHelper.try_get_object<string>(data, KEY_RESOURCE, out resource, false)) {
      ResourceName = resource;
    }

    IDictionary trigger = null;
    // ID is already assigned above, which create_trigger needs to pick the subclass; if the key is
    // absent Trigger stays null.
    if (DictHelper.try_get_object<IDictionary>(data, KEY_TRIGGER, out trigger, true)) {
      Trigger = create_trigger(trigger);
    }

    TutorialEventActionType dismiss = TutorialEventActionType.TurnBegin;
    // Dismiss names are parsed with the trigger's ACTION_TYPES table, so they use the same words
    // as a trigger's "action" key.
    if (DictHelper.try_get_enum<TutorialEventActionType>(data,
        KEY_DISMISS, TutorialEventTrigger.ACTION_TYPES, out dismiss, false)) {
      DismissActionType = dismiss;
    }
  }

  public TutorialEventCharacter Character { get; private set; }

  public TutorialEventActionType DismissActionType { get; private set; }

  public string ID { get; private set; }

  public bool IgnoreCooldown { get; private set; }

  public bool IsInterruptible { get; private set; }

  /// <summary>
  /// Set from outside while the prompt is on screen; while true, can_be_triggered returns false so
  /// the event cannot fire again on top of itself.
  /// </summary>
  public bool IsActive { get; set; }

  public float MaxDuration { get; private set; }

  public float MinDuration { get; private set; }

  public bool PauseBattle { get; private set; }

  public int Priority { get; private set; }

  public string ResourceName { get; private set; }

  /// <summary>
  /// Set from outside and passed to the trigger as round_shown to enforce its display limit.
  /// </summary>
  public int RoundShown { get; set; }

  public TutorialEventTrigger Trigger { get; private set; }

  /// <summary>
  /// Subclasses such as the attack-tower trigger subscribe to static battle events in their
  /// constructor, so this must be called before the event is discarded to unhook them.
  /// </summary>
  public virtual void remove_listeners() {
    if (Trigger != null) {
      Trigger.remove_listeners();
    }
  }

  public override string ToString() {
    return ID;
  }

  public bool can_be_triggered(BattleEventBase battle_event, BattleTutorial battle, float idle_duration = 0f) {
    return !IsActive && Trigger.check_trigger(battle_event, battle, RoundShown, idle_duration);
  }

  public bool should_dismiss(BattleEventBase battle_event, float show_duration) {
    // Time cap first: with MaxDuration 5 and show_duration 5.0 the prompt closes whatever the
    // event is.
    if (MaxDuration > 0f && show_duration >= MaxDuration) {
      return true;
    }
    // Any turn end closes the prompt, whatever DismissActionType says.
    if (battle_event as BattleEventTurnEnd != null) {
      return true;
    }
    switch (DismissActionType) {
      case TutorialEventActionType.CardOrUnitAction:
        return battle_event as CardActionPlay != null ||
            battle_event as UnitActionAttack != null ||
            battle_event as UnitActionMove != null;
      case TutorialEventActionType.CardPlay:
        return battle_event as CardActionPlay != null;
      case TutorialEventActionType.ManaCoin:
        return battle_event as BattleEventManaCoin != null;
      case TutorialEventActionType.TurnBegin:
        return battle_event as BattleEventTurnBegin != null;
      case TutorialEventActionType.UnitAction:
        return battle_event as UnitActionAttack != null || battle_event as UnitActionMove != null;
      case TutorialEventActionType.UnitAttack:
        return battle_event as UnitActionAttack != null;
      case TutorialEventActionType.UnitMove:
        return battle_event as UnitActionMove != null;
    }
    // Reached for Idle and TurnEnd dismiss types; turn end was already handled above.
    return false;
  }

  /// <summary>
  /// A subclass found by ID gets the same trigger_data the base constructor would read.
  /// </summary>
  private TutorialEventTrigger create_trigger(IDictionary trigger_data) {
    Func<IDictionary, TutorialEventTrigger> func = null;
    if (TRIGGERS.TryGetValue(ID, out func)) {
      return func.Invoke(trigger_data);
    }
    return new TutorialEventTrigger(trigger_data);
  }
}
