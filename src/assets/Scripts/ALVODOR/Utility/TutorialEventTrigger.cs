/*
 * Decides whether a tutorial event should fire for a given battle event: the constructor parses
 * action, card, display limit, idle delay, round test, selection and tile filters from data, and
 * check_trigger runs them in order against the event and the BattleTutorial state. On success it
 * records the card, tile and unit that caused the match in the Triggered properties for the caller
 * to read. Subclasses override check_trigger, call the base first and add their own test, and may
 * subscribe to battle events, which remove_listeners must undo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialEventTrigger {
  private const string KEY_ACTION = "action";
  private const string KEY_CARD_ID = "card_id";
  private const string KEY_DELAY = "delay";
  private const string KEY_DISPLAY_LIMIT = "display_limit";
  private const string KEY_PLAYER = "player";
  private const string KEY_ROUND = "round";
  private const string KEY_ROUND_COMPARISON = "round_comparison";
  private const string KEY_SELECTION = "selection";
  private const string KEY_TILES = "tiles";

  private enum CompareType {
    EqualTo,
    GreaterThan,
    GreaterThanEqualTo,
    LessThan,
    LessThanEqualTo,
  }

  /// <summary>
  /// Public because TutorialEvent reuses it to parse its "dismiss" key.
  /// </summary>
  public static Dictionary<string, TutorialEventActionType> ACTION_TYPES = new Dictionary<string, TutorialEventActionType> {
    {"idle", TutorialEventActionType.Idle},
    {"card_or_unit_action", TutorialEventActionType.CardOrUnitAction},
    {"card_play", TutorialEventActionType.CardPlay},
    {"mana_coin", TutorialEventActionType.ManaCoin},
    {"turn_begin", TutorialEventActionType.TurnBegin},
    {"turn_end", TutorialEventActionType.TurnEnd},
    {"move", TutorialEventActionType.UnitMove},
    {"unit_action", TutorialEventActionType.UnitAction},
    {"unit_attack", TutorialEventActionType.UnitAttack},
  };

  private static Dictionary<string, TutorialEventDisplayLimit> DISPLAY_LIMITS = new Dictionary<string, TutorialEventDisplayLimit> {
    {"once", TutorialEventDisplayLimit.Once},
    {"once_per_turn", TutorialEventDisplayLimit.OncePerTurn},
    {"unlimited", TutorialEventDisplayLimit.Unlimited},
  };

  private static Dictionary<string, CompareType> COMPARE_TYPES = new Dictionary<string, CompareType> {
    {"=", CompareType.EqualTo},
    {">", CompareType.GreaterThan},
    {">=", CompareType.GreaterThanEqualTo},
    {"<", CompareType.LessThan},
    {"<=", CompareType.LessThanEqualTo},
  };

  private static Dictionary<string, TutorialEventSelectionType> SELECTION_TYPES = new Dictionary<string, TutorialEventSelectionType> {
    {"any", TutorialEventSelectionType.Any},
    {"none", TutorialEventSelectionType.None},
    {"card", TutorialEventSelectionType.Card},
    {"unit", TutorialEventSelectionType.Unit},
    {"unit_with_attack", TutorialEventSelectionType.UnitWithAttack},
    {"unit_with_tower_attack", TutorialEventSelectionType.UnitWithTowerAttack},
  };

  /// <summary>
  /// The round test applied by check_round; only used when Round is 0 or more.
  /// </summary>
  private CompareType m_compare_type;

  public TutorialEventTrigger(IDictionary data) {
    TutorialEventActionType action_type = TutorialEventActionType.TurnBegin;
    if (DictHelper.try_get_enum<TutorialEventActionType>(data, KEY_ACTION, ACTION_TYPES, out action_type, false)) {
      ActionType = action_type;
    }

    string card_id = null;
    if (DictHelper.try_get_object<string>(data, KEY_CARD_ID, out card_id, false)) {
      CardID = card_id;
    }

    TutorialEventDisplayLimit display = TutorialEventDisplayLimit.Once;
    if (DictHelper.try_get_enum<TutorialEventDisplayLimit>(data,
        KEY_DISPLAY_LIMIT, DISPLAY_LIMITS, out display, false)) {
      DisplayLimit = display;
    }

    float delay = 0f;
    if (DictHelper.try_get_float(data, KEY_DELAY, out delay, false)) {
      IdleDelay = delay;
    }

    // -1 means no round condition; check_round then always passes.
    Round = -1;
    int round = 0;
    if (DictHelper.try_get_int(data, KEY_ROUND, out round, false)) {
      Round = round;
    }
    DictHelper.try_get_enum<CompareType>(data, KEY_ROUND_COMPARISON, COMPARE_TYPES, out m_compare_type, false);

    TutorialEventSelectionType selection = TutorialEventSelectionType.Any;
    if (DictHelper.try_get_enum<TutorialEventSelectionType>(data, KEY_SELECTION, SELECTION_TYPES, out selection, false)) {
      Selection = selection;
    }

    IList tiles = null;
    if (DictHelper.try_get_object<IList>(data, KEY_TILES, out tiles, false)) {
      Tiles = new List<IntVector2>(tiles.Count);
      // Tiles is only built when the data has a tiles list, so a null or empty Tiles means no tile
      // filter.
      GameHelperTacticz.update_position_list(Tiles, tiles, true);
    }
  }

  public TutorialEventActionType ActionType { get; private set; }

  public string CardID { get; private set; }

  public TutorialEventDisplayLimit DisplayLimit { get; private set; }

  public float IdleDelay { get; private set; }

  public int Round { get; private set; }

  public TutorialEventSelectionType Selection { get; private set; }

  public List<IntVector2> Tiles { get; private set; }

  /// <summary>
  /// These three are written by check_trigger and its subclasses and describe the last successful
  /// match.
  /// </summary>
  public CardReferenceBase TriggeredCard { get; protected set; }

  public IntVector2 TriggeredTile { get; protected set; }

  public UnitBase TriggeredUnit { get; protected set; }

  /// <summary>
  /// Turn-begin triggers fire on this state; subclasses can override it to fire at a different
  /// stage of the turn.
  /// </summary>
  public virtual BattleActionState TriggeringTurnBeginState {
    get { return BattleActionState.Complete; }
  }

  public virtual void remove_listeners() {}

  public virtual bool check_trigger(BattleEventBase battle_event,
      BattleTutorial battle, int round_shown, float idle_duration = 0f) {
    // Cleared first so a failed check never leaves values from an earlier match behind.
    TriggeredCard = null;
    TriggeredTile = null;
    TriggeredUnit = null;

    if (!check_battle_event(battle_event)) {
      return false;
    }
    // Once: any recorded round, including 0, means the event was already shown.
    if (DisplayLimit == TutorialEventDisplayLimit.Once && round_shown >= 0) {
      return false;
    }
    // OncePerTurn: with round_shown 3, it is blocked while battle.Round is 3 and allowed again at
    // round 4.
    if (DisplayLimit == TutorialEventDisplayLimit.OncePerTurn && round_shown >= battle.Round) {
      return false;
    }
    // Idle triggers wait until idle_duration reaches IdleDelay; with delay 4, 3.5 seconds fails
    // and 4.0 passes.
    if (ActionType == TutorialEventActionType.Idle && idle_duration < IdleDelay) {
      return false;
    }
    // Only fires during the local player's turn.
    if (battle.PlayerActive.BattlePlayerType != BattlePlayerType.Local) {
      return false;
    }
    if (!check_selection(battle)) {
      return false;
    }
    if (!check_round(battle.Round)) {
      return false;
    }

    IntVector2 pos = get_position(battle_event, battle);
    // With a tile filter, an event with no position can never match.
    if (Tiles != null && Tiles.Count > 0) {
      if (pos == null || !Tiles.Contains(pos)) {
        return false;
      }
    }

    TriggeredTile = pos;

    // A unit action names the acting unit; otherwise unit-based selections use the currently
    // selected unit.
    UnitActionBase action = battle_event as UnitActionBase;
    if (action != null) {
      TriggeredUnit = action.Unit;
    } else if (Selection == TutorialEventSelectionType.Unit ||
        Selection == TutorialEventSelectionType.UnitWithAttack ||
        Selection == TutorialEventSelectionType.UnitWithTowerAttack) {
      TriggeredUnit = battle.SelectedUnit;
    }

    return true;
  }

  /// <summary>
  /// Event type must fit ActionType; action events must be Complete, and card or unit IDs must
  /// match CardID when one is set.
  /// </summary>
  private bool check_battle_event(BattleEventBase battle_event) {
    switch (ActionType) {
      case TutorialEventActionType.Idle: {
        // Idle checks are made with no battle event, so a null event is required here.
        return battle_event == null;
      }
      case TutorialEventActionType.CardOrUnitAction: {
        return (battle_event as CardActionPlay != null ||
            battle_event as UnitActionAttack != null ||
            battle_event as UnitActionMove != null) &&
            battle_event.State == BattleActionState.Complete && (check_card(battle_event) || check_unit(battle_event));
      }
      case TutorialEventActionType.CardPlay: {
        return battle_event as CardActionPlay != null &&
            battle_event.State == BattleActionState.Complete && check_card(battle_event);
      }
      case TutorialEventActionType.ManaCoin: {
        return battle_event as BattleEventManaCoin != null &&
            battle_event.State == BattleActionState.Complete;
      }
      case TutorialEventActionType.TurnBegin: {
        return battle_event as BattleEventTurnBegin != null &&
            battle_event.State == TriggeringTurnBeginState;
      }
      case TutorialEventActionType.TurnEnd: {
        // Turn end matches every state except Complete, so it fires before the turn has finished
        // ending.
        return battle_event as BattleEventTurnEnd != null &&
            battle_event.State != BattleActionState.Complete;
      }
      case TutorialEventActionType.UnitAction: {
        return (battle_event as UnitActionAttack != null ||
            battle_event as UnitActionMove != null) &&
            battle_event.State == BattleActionState.Complete && check_unit(battle_event);
      }
      case TutorialEventActionType.UnitAttack: {
        return battle_event as UnitActionAttack != null &&
            battle_event.State == BattleActionState.Complete && check_unit(battle_event);
      }
      case TutorialEventActionType.UnitMove: {
        return battle_event as UnitActionMove != null &&
            battle_event.State == BattleActionState.Complete && check_unit(battle_event);
      }
    }
    return false;
  }

  /// <summary>
  /// No CardID accepts any card; otherwise the played card's BaseID must equal CardID.
  /// </summary>
  private bool check_card(BattleEventBase battle_event) {
    if (string.IsNullOrEmpty(CardID)) {
      return true;
    }
    CardActionPlay action = battle_event as CardActionPlay;
    if (action == null) {
      return false;
    }
    return action.CardReference.BaseID == CardID;
  }

  /// <summary>
  /// Compares the battle round against Round: with Round 3 and "&gt;=", round 4 passes and round 2
  /// fails.
  /// </summary>
  private bool check_round(int round) {
    if (Round < 0) {
      return true;
    }
    switch (m_compare_type) {
      case CompareType.EqualTo: {
        return round == Round;
      }
      case CompareType.GreaterThan: {
        return round > Round;
      }
      case CompareType.GreaterThanEqualTo: {
        return round >= Round;
      }
      case CompareType.LessThan: {
        return round < Round;
      }
      case CompareType.LessThanEqualTo: {
        return round <= Round;
      }
    }
    return false;
  }

  /// <summary>
  /// Only units owned by the local player count as a selected unit.
  /// </summary>
  private bool check_selection(BattleTutorial battle) {
    UnitBase sel_unit = battle.SelectedUnit;
    bool sel_card = battle.SelectedCard != null;
    bool sel_local_unit = sel_unit != null && sel_unit.Owner.BattlePlayerType == BattlePlayerType.Local;

    switch (Selection) {
      case TutorialEventSelectionType.Any: {
        return true;
      }
      case TutorialEventSelectionType.None: {
        return !sel_card && !sel_local_unit;
      }
      case TutorialEventSelectionType.Card: {
        return sel_card;
      }
      case TutorialEventSelectionType.Unit: {
        return sel_local_unit;
      }
      case TutorialEventSelectionType.UnitWithAttack: {
        // Requires exactly one valid target: direct attacks plus move-attacks must add up to 1, so
        // 1+0 passes and 1+1 fails.
        return sel_local_unit &&
            sel_unit.get_valid_attack_count(false) +
            sel_unit.get_valid_move_attack_count(false) == 1;
      }
      case TutorialEventSelectionType.UnitWithTowerAttack: {
        return sel_local_unit && sel_unit.CanHitTower &&
            sel_unit.get_valid_attack_count(false) +
            sel_unit.get_valid_move_attack_count(false) == 1;
      }
    }
    return false;
  }

  /// <summary>
  /// Like check_card but compares the acting unit's CardID with CardID.
  /// </summary>
  private bool check_unit(BattleEventBase battle_event) {
    if (string.IsNullOrEmpty(CardID)) {
      return true;
    }
    UnitActionBase action = battle_event as UnitActionBase;
    if (action == null) {
      return false;
    }
    return action.Unit.CardID == CardID;
  }

  private IntVector2 get_position(BattleEventBase battle_event, BattleTutorial battle) {
    // For selection types at or after Unit in the enum, a selected unit's board position wins over
    // the event's position.
    if (Selection >= TutorialEventSelectionType.Unit && battle.SelectedUnit != null) {
      return battle.SelectedUnit.BoardPosition;
    }
    UnitActionMove move = battle_event as UnitActionMove;
    if (move != null) {
      // A move reports the last tile of its path, which is where the unit ends up.
      return move.Path.last();
    }
    return battle_event != null ? battle_event.Position : null;
  }
}
