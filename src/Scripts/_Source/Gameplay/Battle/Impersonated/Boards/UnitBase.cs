/*
 * Keeps one battle unit's state in step with dictionary snapshots and drives its queued visual
 * actions. apply_data checks the required keys, then copies stats, optional position lists, attack
 * damage and status effects. It resolves abilities and the world-object resource once, then raises
 * on_unit_updated_event. Actions are appended with enqueue_action, applied by type in
 * begin_action, and removed by complete_action or cancel_action, which raise on_unit_idle_event
 * once the queue is empty. The can_*, get_valid_*_count and is_valid_* queries check counts and
 * enabled flags first, then any forced move held by Main.BattleManager.Battle, and otherwise the
 * cached lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class UnitBase : IDamageSource
{
    /// <summary>
    /// apply_data prefixes this to a resource name to form a lookup path, e.g.
    /// "WorldObjects/Units/" + "archer".
    /// </summary>
    public const string UNIT_PATH = "WorldObjects/Units/";
    /// <summary>
    /// apply_data returns false before assigning any field if the dictionary lacks any of these
    /// keys.
    /// </summary>
    private static readonly string[] REQUIRED_KEYS =
    {
        KEY_ATTACK_COUNT,
        KEY_BASE_ID,
        KEY_CURRENT_HP,
        KEY_INSTANCE_ID,
        KEY_IS_ATTACK_ENABLED,
        KEY_IS_MOVE_ENABLED,
        KEY_MAX_HP,
        KEY_MOVE_COUNT,
        KEY_MOVE_COUNT_ORIG,
        KEY_MOVE_RANGE,
        KEY_OWNER_ID,
        KEY_POSITION,
        KEY_UNIT_TYPE
    };

    public const string KEY_CURRENT_HP = "hp";
    public const string KEY_INSTANCE_ID = "id";

    private const string KEY_ABILITIES = "abilities";
    private const string KEY_ALL = "all";
    private const string KEY_ATTACK_BLOCKED_BY_TAUNT_POSITIONS = "attack_blocked_by_taunter_positions";
    private const string KEY_ATTACK_COUNT = "attack_count";
    private const string KEY_ATTACK_DAMAGE = "attack_damage";
    private const string KEY_ATTACK_RANGE = "attack_range";
    private const string KEY_BASE_ID = "base_id";
    private const string KEY_CAN_HIT_TOWER = "can_hit_tower";
    private const string KEY_CAN_KILL_TOWER = "can_kill_tower";
    private const string KEY_CARD_LEVEL_ID = "card_level";
    private const string KEY_EFFECTS = "effects";
    private const string KEY_IS_ATTACK_ENABLED = "is_attack_enabled";
    private const string KEY_IS_MOVE_ENABLED = "is_move_enabled";
    private const string KEY_MAX_HP = "max_hp";
    private const string KEY_MOVE_COUNT = "move_count";
    private const string KEY_MOVE_COUNT_ORIG = "orig_move_count";
    private const string KEY_MOVE_RANGE = "move_range";
    private const string KEY_NEARBY_TAUNTER_POSITIONS = "nearby_taunter_positions";
    private const string KEY_OWNER_ID = "owner_id";
    private const string KEY_POSITION = "position";
    private const string KEY_TOWER_ABILITY_BASE_ID = "tower_ability_base_id";
    private const string KEY_TUTORIAL_RESOURCE_NAME = "tutorial_resource_name";
    private const string KEY_UNIT_RESOURCE_NAME = "unit_resource_name";
    private const string KEY_UNIT_TYPE = "unit_type";
    private const string KEY_VALID_ATTACK_POSITIONS = "valid_attack_positions";
    private const string KEY_VALID_MOVE_POSITIONS = "valid_move_positions";
    private const string KEY_VALID_MOVE_PATHS = "valid_move_paths";
    private const string KEY_VALID_MOVE_ATTACK_POSITIONS = "valid_move_attack_positions";
    private const string KEY_VALUES = "values";
    private const string KEY_VALUES_BONUS = "value_bonus";

    /// <summary>
    /// These lists are only ever passed to GameHelperTacticz update helpers or appended to, so each
    /// field keeps the same list object for the unit's lifetime; the capacities only presize them.
    /// </summary>
    private List<IntVector2> m_attack_blocked_by_taunt_positions = new List<IntVector2>(2);
    /// <summary>
    /// Any entry here makes IsTaunted true.
    /// </summary>
    private List<IntVector2> m_nearby_taunter_positions = new List<IntVector2>(2);
    private List<IntVector2> m_valid_attack_positions = new List<IntVector2>(6);
    private List<IntVector2> m_valid_move_positions = new List<IntVector2>(12);
    /// <summary>
    /// Each inner list is one move path; get_path_with_end_point searches them by their last point.
    /// </summary>
    private List<List<IntVector2>> m_valid_move_paths = new List<List<IntVector2>>(12);
    private List<MoveAttackPosition> m_valid_move_attack_positions = new List<MoveAttackPosition>(12);

    /// <summary>
    /// Abilities stays null until apply_data runs, so TauntRange must not be read before then.
    /// </summary>
    public UnitBase()
    {
        ActionQueue = new List<UnitActionBase>(4);
        StatusEffects = new List<StatusEffectType>(4);

        for (int i = 0; i < m_valid_move_paths.Count; i++)
        {
            m_valid_move_paths[i] = new List<IntVector2>(5);
        }
    }

    public List<CardAbilityReferenceBase> Abilities { get; private set; }

    public List<UnitActionBase> ActionQueue { get; private set; }

    public int AttackCount { get; private set; }

    public int AttackDamageBase { get; private set; }

    public int AttackDamageBonus { get; private set; }

    public int AttackRange { get; private set; }

    public IntVector2 BoardPosition { get; private set; }

    public bool CanHitTower { get; private set; }

    public bool CanKillTower { get; private set; }

    public string CardID { get; private set; }

    public int CurrentHP { get; private set; }

    /// <summary>
    /// Set to true only at the end of a successful apply_data.
    /// </summary>
    public bool HasAppliedData { get; set; }

    public int InstanceID { get; private set; }

    /// <summary>
    /// Set when an enrage action completes and cleared by update_attack_damage whenever the parsed
    /// bonus is 0.
    /// </summary>
    public bool IsEnraged { get; private set; }

    /// <summary>
    /// Becomes true only when a die action completes; nothing here clears it.
    /// </summary>
    public bool IsDead { get; private set; }

    public bool IsMoveEnabled { get; private set; }

    public bool IsAttackEnabled { get; private set; }

    public int Level { get; private set; }

    public int MaxHP { get; private set; }

    public int MoveCount { get; private set; }

    public int MoveCountOrig { get; private set; }

    public int MoveRange { get; private set; }

    public string Name { get; private set; }

    public BattlePlayer Owner { get; private set; }

    public string OwnerID { get; private set; }

    public UnitType UnitType { get; private set; }

    public List<StatusEffectType> StatusEffects { get; private set; }

    public ResourceID WorldObjectResourceID { get; private set; }

    /// <summary>
    /// Clamped so a negative bonus cannot give negative damage, e.g. base 3 and bonus -5 give 0.
    /// </summary>
    public int AttackDamageTotal
    {
        get { return Mathf.Max(0, AttackDamageBase + AttackDamageBonus); }
    }

    public bool IsBusy
    {
        get { return ActionQueue.Count > 0; }
    }

    public bool IsFrozen
    {
        get { return StatusEffects.Contains(StatusEffectType.Freeze); }
    }

    public bool IsTaunted
    {
        get { return m_nearby_taunter_positions.Count > 0; }
    }

    /// <summary>
    /// Float division, e.g. 3 of 4 HP gives 0.75; with MaxHP 0 it yields Infinity or NaN instead of
    /// throwing.
    /// </summary>
    public float HpPercentage
    {
        get { return (float) CurrentHP/MaxHP; }
    }

    public int TauntRange
    {
        get
        {
            // Uses the first taunt ability found; with none the range is 0.
            CardAbilityReferenceTaunt taunt_ability = Abilities.FirstOrDefault(x => x is CardAbilityReferenceTaunt) as CardAbilityReferenceTaunt;
            return (taunt_ability != null) ? taunt_ability.TauntRange : 0;
        }
    }

    public List<IntVector2> NearbyTaunterPositions
    {
        get { return m_nearby_taunter_positions; }
    }

    /// <summary>
    /// Evaluated lazily on each enumeration. During a forced move it yields the forced attack
    /// target when that move is this unit's attack, and nothing otherwise. Without a forced move,
    /// cached targets that are also listed as taunt-blocked are skipped, e.g. targets A, B with B
    /// blocked yields only A.
    /// </summary>
    public IEnumerable<IntVector2> ValidAttackPositions
    {
        get
        {
            if (HasForcedPosition)
            {
                IntVector2 forced_play_position = ForcedAttackPosition;

                if (forced_play_position != null)
                {
                    yield return ForcedAttackPosition;
                }

                yield break;
            }

            for (int i = 0; i < m_valid_attack_positions.Count; i++)
            {
                var position = m_valid_attack_positions[i];

                if (!m_attack_blocked_by_taunt_positions.Contains(position))
                {
                    yield return m_valid_attack_positions[i];
                }
            }

            yield break;
        }
    }

    /// <summary>
    /// Same forced-move rule as ValidAttackPositions, but cached move positions are not filtered by
    /// taunt.
    /// </summary>
    public IEnumerable<IntVector2> ValidMovePositions
    {
        get
        {
            if (HasForcedPosition)
            {
                IntVector2 forced_play_position = ForcedMovePosition;

                if (forced_play_position != null)
                {
                    yield return ForcedMovePosition;
                }

                yield break;
            }

            for (int i = 0; i < m_valid_move_positions.Count; i++)
            {
                yield return m_valid_move_positions[i];
            }

            yield break;
        }
    }

    /// <summary>
    /// Under a forced attack it yields only the first cached entry whose AttackPosition matches the
    /// forced target, so at most one result.
    /// </summary>
    public IEnumerable<MoveAttackPosition> ValidMoveAttackPositions
    {
        get
        {
            if (HasForcedPosition)
            {
                IntVector2 forced_play_position = ForcedAttackPosition;

                if (forced_play_position != null)
                {
                    for (int i = 0; i < m_valid_move_attack_positions.Count; i++)
                    {
                        MoveAttackPosition move_attack_position = m_valid_move_attack_positions[i];

                        if (move_attack_position.AttackPosition == forced_play_position)
                        {
                            yield return move_attack_position;
                            break;
                        }
                    }
                }

                yield break;
            }

            for (int i = 0; i < m_valid_move_attack_positions.Count; i++)
            {
                yield return m_valid_move_attack_positions[i];
            }

            yield break;
        }
    }

    private ResourceID FallbackResourceID
    {
        get
        {
            // Towers and other unit types use different fallback resources when no resource name
            // resolves.
            if (UnitType == UnitType.Tower)
            {
                return WorldObjectManager.FallbackTowerResourceID;
            }
            else
            {
                return WorldObjectManager.FallbackUnitResourceID;
            }
        }
    }

    private IntVector2 ForcedAttackPosition
    {
        get
        {
            if (!HasForcedPosition)
            {
                return null;
            }

            // Returns the target only when the forced move is an attack by this very unit.
            if (Main.BattleManager.Battle.ForcedMove.MoveType != ForcedMoveType.UnitAttack)
            {
                return null;
            }

            if (Main.BattleManager.Battle.ForcedMove.Unit != this)
            {
                return null;
            }

            return Main.BattleManager.Battle.ForcedMove.Target;
        }
    }

    private IntVector2 ForcedMovePosition
    {
        get
        {
            if (!HasForcedPosition)
            {
                return null;
            }

            if (Main.BattleManager.Battle.ForcedMove.MoveType != ForcedMoveType.UnitMove)
            {
                return null;
            }

            if (Main.BattleManager.Battle.ForcedMove.Unit != this)
            {
                return null;
            }

            return Main.BattleManager.Battle.ForcedMove.Target;
        }
    }

    private bool HasForcedPosition
    {
        // Short-circuit order matters: Battle is read only after the manager exists and reports
        // being in battle.
        get { return Main.BattleManager != null && Main.BattleManager.IsInBattle && Main.BattleManager.Battle.HasForcedMove; }
    }

    /// <summary>
    /// Static, so every subscriber hears about every unit and must filter by the passed unit.
    /// </summary>
    public static Action<UnitBase> on_unit_force_sychronize_event = null;
    public static Action<UnitBase> on_unit_idle_event = null;
    public static Action<UnitBase> on_unit_spawn_event = null;

    public static Action<UnitBase, StatusEffectType> on_unit_status_effect_added_event = null;
    public static Action<UnitBase, StatusEffectType> on_unit_status_effect_removed_event = null;
    public static Action<UnitBase> on_unit_updated_event = null;

    public override string ToString()
    {
        // Produces e.g. "Knight(12)".
        return string.Format("{0}({1})", Name, InstanceID);
    }

    /// <summary>
    /// Returns false on null data, a missing required key, no usable position or a failed
    /// conversion. CardID, Level, OwnerID and Owner are assigned before the position check, so they
    /// stay updated even when a later step fails.
    /// </summary>
    public bool apply_data(IDictionary data, Battle battle)
    {
        if (data == null)
        {
            return false;
        }

        if (!DictHelper.contains_all_keys(data, REQUIRED_KEYS))
        {
            return false;
        }

        // A tower ability id, when present, takes precedence over the base card id.
        CardID = (data.Contains(KEY_TOWER_ABILITY_BASE_ID) ? data[KEY_TOWER_ABILITY_BASE_ID] : data[KEY_BASE_ID]) as string;

        Level = Convert.ToInt32(data[KEY_CARD_LEVEL_ID]);
        OwnerID = data[KEY_OWNER_ID] as string;

        if (battle != null)
        {
            Owner = battle.get_player(OwnerID);
        }

        IntVector2 position = IntVector2.create(data[KEY_POSITION]);

        // A null parsed position keeps the previous BoardPosition; the call fails only if the unit
        // never had one.
        BoardPosition = position ?? BoardPosition;

        if (BoardPosition == null)
        {
            return false;
        }

        // Any conversion exception returns false, leaving fields assigned earlier in this block
        // already changed.
        try
        {
            UnitType = (UnitType)Convert.ToInt32(data[KEY_UNIT_TYPE]);

            // Negative HP from the data is stored as 0.
            CurrentHP = Mathf.Max(0, Convert.ToInt32(data[KEY_CURRENT_HP]));
            InstanceID = Convert.ToInt32(data[KEY_INSTANCE_ID]);
            MaxHP = Convert.ToInt32(data[KEY_MAX_HP]);

            MoveCount = Convert.ToInt32(data[KEY_MOVE_COUNT]);
            MoveCountOrig = Convert.ToInt32(data[KEY_MOVE_COUNT_ORIG]);
            MoveRange = Convert.ToInt32(data[KEY_MOVE_RANGE]);

            AttackCount = Convert.ToInt32(data[KEY_ATTACK_COUNT]);
            AttackRange = Convert.ToInt32(data[KEY_ATTACK_RANGE]);

            IsAttackEnabled = Convert.ToBoolean(data[KEY_IS_ATTACK_ENABLED]);
            IsMoveEnabled = Convert.ToBoolean(data[KEY_IS_MOVE_ENABLED]);
            CanHitTower = Convert.ToBoolean(data[KEY_CAN_HIT_TOWER]);
            CanKillTower = Convert.ToBoolean(data[KEY_CAN_KILL_TOWER]);
        }
        catch (Exception)
        {
            return false;
        }

        update_attack_damage(data);
        // Runs after the core fields so that status-effect removal events see the updated stats.
        update_status_effects(data);

        // Each optional list is refreshed only when its key is present; an absent key keeps the
        // previous contents.
        if (data.Contains(KEY_ATTACK_BLOCKED_BY_TAUNT_POSITIONS))
        {
            GameHelperTacticz.update_position_list(m_attack_blocked_by_taunt_positions, data[KEY_ATTACK_BLOCKED_BY_TAUNT_POSITIONS] as IList);
        }

        if (data.Contains(KEY_NEARBY_TAUNTER_POSITIONS))
        {
            GameHelperTacticz.update_position_list(m_nearby_taunter_positions, data[KEY_NEARBY_TAUNTER_POSITIONS] as IList);
        }

        if (data.Contains(KEY_VALID_ATTACK_POSITIONS))
        {
            GameHelperTacticz.update_position_list(m_valid_attack_positions, data[KEY_VALID_ATTACK_POSITIONS] as IList);
        }

        if (data.Contains(KEY_VALID_MOVE_POSITIONS))
        {
            GameHelperTacticz.update_position_list(m_valid_move_positions, data[KEY_VALID_MOVE_POSITIONS] as IList);
        }

        if (data.Contains(KEY_VALID_MOVE_PATHS))
        {
            GameHelperTacticz.update_path_list(m_valid_move_paths, data[KEY_VALID_MOVE_PATHS] as IList);
        }

        if (data.Contains(KEY_VALID_MOVE_ATTACK_POSITIONS))
        {
            GameHelperTacticz.update_position_list(m_valid_move_attack_positions, data[KEY_VALID_MOVE_ATTACK_POSITIONS] as IList);
        }

        CardDefinitionExternalBase card_definition = null;

        // Without a CardManager the definition stays null, so abilities come out empty and Name
        // becomes the localized invalid-name phrase.
        if (Main.CardManager != null)
        {
            card_definition = Main.CardManager.get_definition_external(CardID);
        }

        CardDefinitionUnit card_definition_unit = card_definition as CardDefinitionUnit;

        // Abilities are built only once, from the first available unit definition; later level
        // changes in the data do not rebuild them.
        if ((Abilities == null) && (card_definition_unit != null))
        {
            Abilities = CardAbilityReferenceBase.create(Level, card_definition_unit.Abilities);
        }

        // Use an empty list to prevent errors when the card has no level information.
        if (Abilities == null)
        {
            Abilities = new List<CardAbilityReferenceBase>();
        }

        // The resource is resolved only on the first successful call; later calls keep it even if
        // the resource name changes.
        if (WorldObjectResourceID == null)
        {
            WorldObjectResourceID = get_world_object_resource_id(data, battle);

            if (WorldObjectResourceID == null)
            {
                WorldObjectResourceID = FallbackResourceID;
            }
        }

        HasAppliedData = true;

        // Listeners run before localize_strings, so Name still holds the value from any earlier
        // call (null on the first).
        if (on_unit_updated_event != null)
        {
            on_unit_updated_event(this);
        }

        localize_strings(card_definition);

        return true;
    }

    /// <summary>
    /// Adds the effect without duplicates but raises the added event even when the effect was
    /// already present.
    /// </summary>
    public bool apply_property_modification(BattleEventModifyProperty buff_event)
    {
        if (buff_event.StatusEffectType == StatusEffectType.Invalid)
        {
            return false;
        }

        StatusEffects.add_unique(buff_event.StatusEffectType);

        if (on_unit_status_effect_added_event != null)
        {
            on_unit_status_effect_added_event(this, buff_event.StatusEffectType);
        }

        return true;
    }

    public bool apply_damage(BattleEventDamage damage_event)
    {
        // Damage uses the event's new HP clamped to 0, while apply_heal stores HPAfter unclamped.
        CurrentHP = Mathf.Max(0, damage_event.HPNew);
        return true;
    }

    public bool apply_heal(BattleEventHeal heal_event)
    {
        CurrentHP = heal_event.HPAfter;
        return true;
    }

    /// <summary>
    /// Only move, spawn and die actions change state when they begin; any other type does nothing
    /// here. A move sets the final position and move count at its start, before its animation
    /// completes.
    /// </summary>
    public void begin_action(UnitActionBase action)
    {
        if (action == null)
        {
            return;
        }

        if (action is UnitActionMove)
        {
            begin_move_action(action as UnitActionMove);
            return;
        }

        if (action is UnitActionSpawn)
        {
            spawn();
            return;
        }

        if (action is UnitActionDie)
        {
            // NOTE: We remove all status effects when in the die action so that the HUD list will update correctly
            // Also, we aren't really using the status effects during the death animation
            remove_all_status_effects();
            return;
        }
    }

    /// <summary>
    /// Checks the unfiltered attack list, so a unit whose only targets are taunt-blocked still
    /// reports true here while ValidAttackPositions yields nothing.
    /// </summary>
    public bool can_attack(bool ignore_forced_position = false)
    {
        if ((AttackCount == 0) || !IsAttackEnabled)
        {
            return false;
        }

        if (!ignore_forced_position && HasForcedPosition)
        {
            // Under a forced move only the forced target counts, even if the cached list is empty.
            return ForcedAttackPosition != null;
        }
        
        return m_valid_attack_positions.Count > 0;
    }

    public bool can_move(bool ignore_forced_position = false)
    {
        if ((MoveCount == 0) || !IsMoveEnabled)
        {
            return false;
        }

        if (!ignore_forced_position && HasForcedPosition)
        {
            return ForcedMovePosition != null;
        }
        
        return m_valid_move_positions.Count > 0;
    }

    /// <summary>
    /// Requires both an attack and a move to be available before consulting forced or cached data.
    /// </summary>
    public bool can_move_attack(bool ignore_forced_position = false)
    {
        if ((AttackCount == 0) || !IsAttackEnabled)
        {
            return false;
        }

        if (MoveCount == 0 || !IsMoveEnabled)
        {
            return false;
        }

        if (!ignore_forced_position && HasForcedPosition)
        {
            return ForcedAttackPosition != null;
        }

        return m_valid_move_attack_positions.Count > 0;
    }

    /// <summary>
    /// Removes the action without calling its cancel; the idle event fires whenever the queue ends
    /// up empty, even if the action was not queued.
    /// </summary>
    public void cancel_action(UnitActionBase action)
    {
        if (action != null)
        {
            ActionQueue.Remove(action);
            if (!IsBusy && (on_unit_idle_event != null))
            {
                on_unit_idle_event(this);
            }
        }
    }

    public void complete_action(UnitActionBase action)
    {
        if (action == null)
        {
            return;
        }

        // Death and enrage flags are set only on completion, so they stay false while those
        // animations play.
        if (action is UnitActionDie)
        {
            IsDead = true;
        }
        else if (action is UnitActionEnrage)
        {
            IsEnraged = true;
        }

        ActionQueue.Remove(action);

        if (!IsBusy && (on_unit_idle_event != null))
        {
            on_unit_idle_event(this);
        }
    }

    /// <summary>
    /// Returns 0 or 1 under a forced move; otherwise the raw count, including taunt-blocked
    /// targets.
    /// </summary>
    public int get_valid_attack_count(bool ignore_forced_position = false)
    {
        if ((AttackCount == 0) || !IsAttackEnabled)
        {
            return 0;
        }

        if (!ignore_forced_position && HasForcedPosition)
        {
            return ForcedAttackPosition != null ? 1 : 0;
        }

        return m_valid_attack_positions.Count;
    }

    public int get_valid_move_attack_count(bool ignore_forced_position = false)
    {
        if ((AttackCount == 0) || !IsAttackEnabled)
        {
            return 0;
        }

        if ((MoveCount == 0) || !IsMoveEnabled)
        {
            return 0;
        }

        if (!ignore_forced_position && HasForcedPosition)
        {
            return (ForcedAttackPosition != null ? 1 : 0);
        }
        
        return m_valid_move_attack_positions.Count;
    }

    public UnitActionBase get_next_action()
    {
        // The queue runs first-in first-out, as enqueue_action appends to the end.
        return (ActionQueue.Count > 0) ? ActionQueue[0] : null;
    }

    /// <summary>
    /// Looks at the card definition, not the level-specific Abilities list.
    /// </summary>
    public bool has_ability(CardAbilityType ability_type)
    {
        if (Main.CardManager == null)
        {
            return false;
        }

        CardDefinitionUnit card_definition_unit = Main.CardManager.get_definition_external(CardID) as CardDefinitionUnit;

        return (card_definition_unit != null) && card_definition_unit.has_ability(ability_type);
    }

    public bool has_remaining_actions(bool ignore_forced_position = false)
    {
        // Move-attacks are not counted separately; a unit that can attack or move counts as having
        // actions left.
        return can_attack(ignore_forced_position) || can_move(ignore_forced_position);
    }

    public bool is_valid_attack(UnitBase target)
    {
        // A unit on the same side, including itself, is never a valid target.
        if ((target == null) || (target.OwnerID == OwnerID))
        {
            return false;
        }

        if (!can_attack())
        {
            return false;
        }

        // Matches the target's board position by Equals against the unfiltered attack list.
        return (m_valid_attack_positions.Find(x => target.BoardPosition.Equals(x)) != null);
    }

    public bool is_valid_move(IntVector2 board_position)
    {
        if (board_position == null)
        {
            return false;
        }

        if (!can_move())
        {
            return false;
        }

        return m_valid_move_positions.Find(x => board_position.Equals(x)) != null;
    }

    public bool is_valid_move_attack(IntVector2 board_position)
    {
        if (board_position == null)
        {
            return false;
        }

        if (!can_move_attack())
        {
            return false;
        }

        // Matches against the attack position of each move-attack entry, not its move position.
        return m_valid_move_attack_positions.Find(x => board_position.Equals(x.AttackPosition)) != null;
    }

    public void localize_strings(CardDefinitionExternalBase card_definition)
    {
        if (card_definition != null)
        {
            Name = card_definition.DisplayName;
        }
        else
        {
            Name = Localization.Get("PHRASE_INVALID_NAME");
        }
    }

    public void spawn()
    {
        if (on_unit_spawn_event != null)
        {
            on_unit_spawn_event(this);
        }
    }

    public void force_synchronize()
    {
        // Cancels each queued action from last to first, then clears the queue; both events fire
        // even if the queue was already empty.
        for (int i = ActionQueue.Count - 1; i >= 0; i--)
        {
            ActionQueue[i].cancel();
        }

        ActionQueue.Clear();

        if (on_unit_idle_event != null)
        {
            on_unit_idle_event(this);
        }

        if (on_unit_force_sychronize_event != null)
        {
            on_unit_force_sychronize_event(this);
        }
    }

    public void preview_spawn(IntVector2 board_position)
    {
        // Only moves the unit for previewing; no event is raised.
        BoardPosition = board_position;
    }

    /// <summary>
    /// Calls are compiled out unless UNITY_EDITOR is defined, and at run time it does nothing
    /// outside the sandbox or with a null position.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void sandbox_init(int instance_id, IntVector2 board_position)
    {
        if (!Bootstrapper.IsSandbox)
        {
            return;
        }

        if (board_position == null)
        {
            return;
        }

        InstanceID   = instance_id;
        BoardPosition = board_position;

        CurrentHP    = 1;
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void sandbox_set_can_attack(bool can_attack)
    {
        if (!Bootstrapper.IsSandbox)
        {
            return;
        }
        if (!can_attack)
        {
            IsAttackEnabled = false;
            return;
        }

        IsAttackEnabled = true;

        if (AttackCount < 1)
        {
            AttackCount = 1;
        }

        if (m_valid_attack_positions.Count == 0)
        {
            m_valid_attack_positions.Add(new IntVector2(0, 0));
        }
    }

    public void enqueue_action(UnitActionBase action)
    {
        // Rejects actions built for another unit so that each queue holds only its own unit's
        // actions.
        if (action == null || (action.Unit != this))
        {
            return;
        }

        ActionQueue.Add(action);
    }

    /// <summary>
    /// Returns the first path whose last point matches, skipping empty paths; with no match it
    /// returns a new empty list, never null.
    /// </summary>
    public List<IntVector2> get_path_with_end_point(IntVector2 end_point)
    {
        for (int i = 0; i < m_valid_move_paths.Count; i++)
        {
            List<IntVector2> path = m_valid_move_paths[i];

            int end_index = path.Count - 1 ;

            if (end_index < 0)
            {
                continue;
            }

            if (path[ end_index ] == end_point)
            {
                return path;
            }
        }

        return new List<IntVector2>();
    }

    private ResourceID get_world_object_resource_id(IDictionary data, Battle battle)
    {
        // In a tutorial battle the tutorial resource name wins when present; otherwise the unit
        // resource name is used, and an empty or missing name gives null so the caller uses the
        // fallback.
        bool is_tutorial_battle = battle is BattleTutorial;

        string resource_name = null;

        if (is_tutorial_battle && data.Contains(KEY_TUTORIAL_RESOURCE_NAME))
        {
            resource_name = data[KEY_TUTORIAL_RESOURCE_NAME] as string;
        }
        else if (data.Contains(KEY_UNIT_RESOURCE_NAME))
        {
            resource_name = data[KEY_UNIT_RESOURCE_NAME] as string;
        }

        if (string.IsNullOrEmpty(resource_name))
        {
            return null;
        }

        string resource_path = UNIT_PATH + resource_name;

        ResourceID resource_id = ResourceRecords.Instance.get_resource_id(resource_path);

        return resource_id;
    }

    private void begin_move_action(UnitActionMove move_action)
    {
        BoardPosition = move_action.Path.last();
        MoveCount = move_action.MoveCountNew;
    }

    /// <summary>
    /// Expects data shaped like attack_damage: { values: { all: 3 }, value_bonus: 2 }, giving base
    /// 3, bonus 2 and total 5. A missing "all" keeps the old base. If values is missing or empty,
    /// the method returns before the bonus is read.
    /// </summary>
    private void update_attack_damage(IDictionary data)
    {
        if (!data.Contains(KEY_ATTACK_DAMAGE))
        {
            return;
        }

        IDictionary attack_damage_data = data[KEY_ATTACK_DAMAGE] as IDictionary;

        if ((attack_damage_data == null) || (attack_damage_data.Count == 0))
        {
            return;
        }

        IDictionary values_data = attack_damage_data[KEY_VALUES] as IDictionary;

        if ((values_data == null) || (values_data.Count == 0))
        {
            return;
        }

        int attack_base_damage = 0;

        if (DictHelper.try_get_int(values_data, KEY_ALL, out attack_base_damage))
        {
            AttackDamageBase = attack_base_damage;
        }

        int attack_bonus_damage = 0;

        if (DictHelper.try_get_int(attack_damage_data, KEY_VALUES_BONUS, out attack_bonus_damage))
        {
            AttackDamageBonus = attack_bonus_damage;
        }

        // This tests the parsed local value, so a missing bonus key clears IsEnraged while
        // AttackDamageBonus keeps its old value.
        if (attack_bonus_damage == 0)
        {
            IsEnraged = false;
        }
    }

    private void remove_all_status_effects()
    {
        // Each pop takes one effect off the list, and a removed event is raised for each effect.
        while (StatusEffects.Count > 0)
        {
            StatusEffectType status_effect_type = StatusEffects.pop();

            if (on_unit_status_effect_removed_event != null)
            {
                on_unit_status_effect_removed_event(this, status_effect_type);
            }
        }
    }

    /// <summary>
    /// Rebuilds the effect list from the data and then raises removed events for effects that were
    /// present before but are now absent; no added events are raised here. A missing or empty
    /// effects entry removes everything.
    /// </summary>
    private void update_status_effects(IDictionary data)
    {
        if (!data.Contains(KEY_EFFECTS))
        {
            remove_all_status_effects();
            return;
        }

        IList status_effect_items = data[KEY_EFFECTS] as IList;

        if ((status_effect_items == null) || (status_effect_items.Count == 0))
        {
            remove_all_status_effects();
            return;
        }

        // The old list is kept only for the comparison; StatusEffects then points to a new list,
        // so code still holding the old reference sees stale effects.
        List<StatusEffectType> last_status_effects = StatusEffects;

        StatusEffects = new List<StatusEffectType>(status_effect_items.Count);

        for (int i = 0; i < status_effect_items.Count; i++)
        {
            IDictionary status_effect_data = status_effect_items[i] as IDictionary;

            if (status_effect_data == null)
            {
                return;
            }

            StatusEffectType status_effect_type = StatusEffectHelper.get_status_effect_unit(status_effect_data);

            if (status_effect_type != StatusEffectType.Invalid)
            {
                StatusEffects.add_unique(status_effect_type);
            }
        }

        if (on_unit_status_effect_removed_event != null)
        {
            for (int i = 0; i < last_status_effects.Count; i++)
            {
                if (StatusEffects.Contains(last_status_effects[i]) == false)
                {
                    on_unit_status_effect_removed_event(this, last_status_effects[i]);
                }
            }
        }
    }
}
