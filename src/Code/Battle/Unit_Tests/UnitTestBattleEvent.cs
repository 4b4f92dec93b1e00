/*
 * Tests the battle event classes (card plays, damage, heal and property changes) against a board
 * loaded from a JSON fixture. setup builds a fresh Battle, installs a fake card visual manager on
 * the static CardActionPlay hook and subscribes three listeners that record the last
 * CardActionPlay seen at begin, resolve and complete. shutdown undoes each of those steps so
 * static state does not carry from one test to the next. Each test builds events from JSON
 * fixtures or by constructor, links them with apply_sub_event and queues them with on_queued. It
 * then steps trigger, resolve, trigger_sub_events and complete by hand, asserting states, parent
 * links, flags and damage totals after each step.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using UnitTest;

/// <summary>
/// Every test method reads m_battle and the fake visual manager that setup installs, so setup must
/// run before a test method and shutdown after it to drop the static hooks again.
/// </summary>
public class UnitTestBattleEvent : TestCase
{
  /// <summary>
  /// Built fresh in setup from BATTLE_INITIALIZED_JSON and released in shutdown; tests cancel
  /// queued unit actions and enqueue events on it, so it must not be reused between tests.
  /// </summary>
  private Battle m_battle = null;
  /// <summary>
  /// The same instance is assigned to the static CardActionPlay.CardVisualManager. Tests set its
  /// Targets to null before a step, so a non-null Targets afterward shows that this step spawned
  /// visuals.
  /// </summary>
  private CardVisualManagerFake m_card_visual_manager = null;
  /// <summary>
  /// This field and the next two are written only by the listeners below. Tests null all three
  /// before a step and then check which ones were set, to see which CardActionPlay events that step
  /// raised.
  /// </summary>
  private CardActionPlay m_last_card_action_begin = null;
  private CardActionPlay m_last_card_action_complete = null;
  private CardActionPlay m_last_card_action_resolve = null;

  /// <summary>
  /// Starting board: player_1 is active, holds the mana coin and sits on the right. Tiles hold unit
  /// 4 (player_1, position 17), unit 5 (player_2, position 18), unit 6 (player_2, tile 28), tower 2
  /// (player_1, position 7, 28 HP) and tower 3 (player_2, position 27, 20 HP). Each tower lists the
  /// other tower's position as its only valid target. Tests fetch units by these ids through
  /// get_unit.
  /// </summary>
  private const string BATTLE_INITIALIZED_JSON = 
    "{\n" +
    "    \"data\": {\n" +
    "      \"players\": {\n" +
    "        \"player_1\": {\n" +
    "          \"id\": \"player_1\",\n" +
    "          \"name\": \"Player 1\",\n" +
    "          \"mana\": 1,\n" +
    "          \"bonus_mana_applied\": 0,\n" +
    "          \"tower_attack_count\": 1,\n" +
    "          \"has_mana_coin\": true,\n" +
    "          \"board_side\": \"right\",\n" +
    "          \"active_cards\": [],\n" +
    "        },\n" +
    "        \"player_2\": {\n" +
    "          \"id\": \"player_2\",\n" +
    "          \"name\": \"Player 2\",\n" +
    "          \"mana\": 1,\n" +
    "          \"bonus_mana_applied\": 0,\n" +
    "          \"tower_attack_count\": 1,\n" +
    "          \"has_mana_coin\": false,\n" +
    "          \"board_side\": \"left\",\n" +
    "        }\n" +
    "      },\n" +
    "      \"game\": {\n" +
    "        \"version\": 1,\n" +
    "        \"active_player_id\": \"player_1\",\n" +
    "        \"round\" : 0,\n" +
    "        \"board\" : {\n" +
    "          \"arena_id\": 1,\n" +
    "          \"tiles\": [\n" +
    "            {\n" +
    "              \"position\": 17,\n" +
    "              \"effects\": [ ],\n" +
    "              \"unit\": {\n" +
    "                \"id\": 4,\n" +
    "                \"name\": \"Deadeye\",\n" +
    "                \"base_id\": \"U1002\",\n" +
    "                \"card_level\": 1,\n" +
    "                \"lvl_id\": \"U1002_L1\",\n" +
    "                \"effects\": [ ],\n" +
    "                \"owner_id\": \"player_1\",\n" +
    "                \"position\": 17,\n" +
    "                \"hp\": 3,\n" +
    "                \"max_hp\": 3,\n" +
    "                \"attack_range\": 2,\n" +
    "                \"orig_attack_range\": 2,\n" +
    "                \"attack_count\": 1,\n" +
    "                \"orig_attack_count\": 1,\n" +
    "                \"move_range\": 3,\n" +
    "                \"orig_move_range\": 3,\n" +
    "                \"move_count\": 1,\n" +
    "                \"orig_move_count\": 1,\n" +
    "                \"unit_type\": 2,\n" +
    "                \"valid_move_positions\": [ ],\n" +
    "                \"valid_move_paths\": [ ],\n" +
    "                \"valid_attack_positions\": [ ],\n" +
    "                \"nearby_taunter_positions\": [ ],\n" +
    "                \"attack_blocked_by_taunter_positions\": [ ],\n" +
    "                \"valid_move_attack_positions\": [ ],\n" +
    "                \"valid_deploy_positions\": [ ],\n" +
    "                \"valid_target_positions\": [ ],\n" +
    "                \"is_move_enabled\": true,\n" +
    "                \"is_attack_enabled\": true,\n" +
    "                \"playable\": true,\n" +
    "                \"card_resource_name\": \"CardUnitGoblinShortbow00\",\n" +
    "                \"unit_resource_name\": \"UnitGoblinShortbow00\",\n" +
    "                \"attack_damage\": {\n" +
    "                  \"values\": { \"all\": 2 },\n" +
    "                  \"value_bonus\": 0\n" +
    "                },\n" +
    "                \"goal_move_to_position\": -1\n" +
    "              }\n" +
    "            },\n" +
    "            {\n" +
    "              \"position\": 18,\n" +
    "              \"effects\": [ ],\n" +
    "              \"unit\": {\n" +
    "                \"id\": 5,\n" +
    "                \"name\": \"Deadeye\",\n" +
    "                \"base_id\": \"U1002\",\n" +
    "                \"card_level\": 1,\n" +
    "                \"lvl_id\": \"U1002_L1\",\n" +
    "                \"effects\": [ ],\n" +
    "                \"owner_id\": \"player_2\",\n" +
    "                \"position\": 18,\n" +
    "                \"hp\": 3,\n" +
    "                \"max_hp\": 3,\n" +
    "                \"attack_range\": 2,\n" +
    "                \"orig_attack_range\": 2,\n" +
    "                \"attack_count\": 1,\n" +
    "                \"orig_attack_count\": 1,\n" +
    "                \"move_range\": 3,\n" +
    "                \"orig_move_range\": 3,\n" +
    "                \"move_count\": 1,\n" +
    "                \"orig_move_count\": 1,\n" +
    "                \"unit_type\": 2,\n" +
    "                \"valid_move_positions\": [ ],\n" +
    "                \"valid_move_paths\": [ ],\n" +
    "                \"valid_attack_positions\": [ ],\n" +
    "                \"nearby_taunter_positions\": [ ],\n" +
    "                \"attack_blocked_by_taunter_positions\": [ ],\n" +
    "                \"valid_move_attack_positions\": [ ],\n" +
    "                \"valid_deploy_positions\": [ ],\n" +
    "                \"valid_target_positions\": [ ],\n" +
    "                \"is_move_enabled\": true,\n" +
    "                \"is_attack_enabled\": true,\n" +
    "                \"playable\": true,\n" +
    "                \"card_resource_name\": \"CardUnitGoblinShortbow00\",\n" +
    "                \"unit_resource_name\": \"UnitGoblinShortbow00\",\n" +
    "                \"attack_damage\": {\n" +
    "                  \"values\": { \"all\": 2 },\n" +
    "                  \"value_bonus\": 0\n" +
    "                },\n" +
    "                \"goal_move_to_position\": -1\n" +
    "              }\n" +
    "            },\n" +
    "            {\n" +
    "              \"position\": 28,\n" +
    "              \"effects\": [ ],\n" +
    "              \"unit\": {\n" +
    "                \"id\": 6,\n" +
    "                \"name\": \"Deadeye\",\n" +
    "                \"base_id\": \"U1002\",\n" +
    "                \"card_level\": 1,\n" +
    "                \"lvl_id\": \"U1002_L1\",\n" +
    "                \"effects\": [ ],\n" +
    "                \"owner_id\": \"player_2\",\n" +
    "                \"position\": 18,\n" +
    "                \"hp\": 3,\n" +
    "                \"max_hp\": 3,\n" +
    "                \"attack_range\": 2,\n" +
    "                \"orig_attack_range\": 2,\n" +
    "                \"attack_count\": 1,\n" +
    "                \"orig_attack_count\": 1,\n" +
    "                \"move_range\": 3,\n" +
    "                \"orig_move_range\": 3,\n" +
    "                \"move_count\": 1,\n" +
    "                \"orig_move_count\": 1,\n" +
    "                \"unit_type\": 2,\n" +
    "                \"valid_move_positions\": [ ],\n" +
    "                \"valid_move_paths\": [ ],\n" +
    "                \"valid_attack_positions\": [ ],\n" +
    "                \"nearby_taunter_positions\": [ ],\n" +
    "                \"attack_blocked_by_taunter_positions\": [ ],\n" +
    "                \"valid_move_attack_positions\": [ ],\n" +
    "                \"valid_deploy_positions\": [ ],\n" +
    "                \"valid_target_positions\": [ ],\n" +
    "                \"is_move_enabled\": true,\n" +
    "                \"is_attack_enabled\": true,\n" +
    "                \"playable\": true,\n" +
    "                \"card_resource_name\": \"CardUnitGoblinShortbow00\",\n" +
    "                \"unit_resource_name\": \"UnitGoblinShortbow00\",\n" +
    "                \"attack_damage\": {\n" +
    "                  \"values\": { \"all\": 2 },\n" +
    "                  \"value_bonus\": 0\n" +
    "                },\n" +
    "                \"goal_move_to_position\": -1\n" +
    "              }\n" +
    "            },            {\n" +
    "              \"position\": 7,\n" +
    "              \"effects\": [],\n" +
    "              \"unit\": {\n" +
    "                \"id\": 2,\n" +
    "                \"name\": \"Tower\",\n" +
    "                \"base_id\": \"U9999\",\n" +
    "                \"card_level\": 1,\n" +
    "                \"lvl_id\": \"U9999_L1\",\n" +
    "                \"effects\": [],\n" +
    "                \"owner_id\": \"player_1\",\n" +
    "                \"position\": 7,\n" +
    "                \"hp\": 28,\n" +
    "                \"max_hp\": 28,\n" +
    "                \"attack_range\": -1,\n" +
    "                \"orig_attack_range\": -1,\n" +
    "                \"attack_count\": 1,\n" +
    "                \"orig_attack_count\": 1,\n" +
    "                \"move_range\": 0,\n" +
    "                \"orig_move_range\": 0,\n" +
    "                \"move_count\": 0,\n" +
    "                \"orig_move_count\": 0,\n" +
    "                \"unit_type\": 3,\n" +
    "                \"valid_move_positions\": [],\n" +
    "                \"valid_move_paths\": [],\n" +
    "                \"valid_attack_positions\": [],\n" +
    "                \"nearby_taunter_positions\": [],\n" +
    "                \"attack_blocked_by_taunter_positions\": [],\n" +
    "                \"valid_move_attack_positions\": [],\n" +
    "                \"valid_deploy_positions\": [],\n" +
    "                \"valid_target_positions\": [ 27 ],\n" +
    "                \"is_move_enabled\": true,\n" +
    "                \"is_attack_enabled\": true,\n" +
    "                \"playable\": true,\n" +
    "                \"card_resource_name\": \"CardTowerSteadyShot\",\n" +
    "                \"unit_resource_name\": \"TowerSteadyShot00\",\n" +
    "                \"tower_ability_id\": \"T1001_L1\",\n" +
    "                \"tower_ability_base_id\": \"T1001\"\n" +
    "              }\n" +
    "            },\n" +
    "            {\n" +
    "              \"position\": 27,\n" +
    "              \"effects\": [],\n" +
    "              \"unit\": {\n" +
    "                \"id\": 3,\n" +
    "                \"name\": \"Tower\",\n" +
    "                \"base_id\": \"U9999\",\n" +
    "                \"card_level\": 1,\n" +
    "                \"lvl_id\": \"U9999_L1\",\n" +
    "                \"effects\": [],\n" +
    "                \"owner_id\": \"player_2\",\n" +
    "                \"position\": 27,\n" +
    "                \"hp\": 20,\n" +
    "                \"max_hp\": 20,\n" +
    "                \"attack_range\": -1,\n" +
    "                \"orig_attack_range\": -1,\n" +
    "                \"attack_count\": 1,\n" +
    "                \"orig_attack_count\": 1,\n" +
    "                \"move_range\": 0,\n" +
    "                \"orig_move_range\": 0,\n" +
    "                \"move_count\": 0,\n" +
    "                \"orig_move_count\": 0,\n" +
    "                \"unit_type\": 3,\n" +
    "                \"valid_move_positions\": [],\n" +
    "                \"valid_move_paths\": [],\n" +
    "                \"valid_attack_positions\": [],\n" +
    "                \"nearby_taunter_positions\": [],\n" +
    "                \"attack_blocked_by_taunter_positions\": [],\n" +
    "                \"valid_move_attack_positions\": [],\n" +
    "                \"valid_deploy_positions\": [],\n" +
    "                \"valid_target_positions\": [ 7 ],\n" +
    "                \"is_move_enabled\": true,\n" +
    "                \"is_attack_enabled\": true,\n" +
    "                \"playable\": true,\n" +
    "                \"card_resource_name\": \"CardTowerSteadyShot\",\n" +
    "                \"unit_resource_name\": \"TowerSteadyShot00\",\n" +
    "                \"tower_ability_id\": \"T1001_L1\",\n" +
    "                \"tower_ability_base_id\": \"T1001\"\n" +
    "              }\n" +
    "            }\n" +
    "          ]\n" +
    "        }\n" +
    "      }\n" +
    "    }\n" +
    "  }";

  /// <summary>
  /// A card_play for spell S1002 level 1 at position 12 with event_id 1. The event_id becomes the
  /// event's ID, and the sub-event fixtures below name it as parent_id 1. With no parent_id key
  /// here, test_sub_events expects ParentID -1.
  /// </summary>
  private const string CARD_PLAY_SPELL_JSON = 
    "{\n" +
    "    \"name\": \"card_play\",\n" +
    "    \"data\": {\n" +
    "      \"id\": \"S1002_L1\",\n" +
    "      \"card_id\": \"S1002\",\n" +
    "      \"card_level\": 1,\n" +
    "      \"positions\": [ 12 ]\n" +
    "    },\n" +
    "    \"event_id\": 1\n" +
    "  }";

  /// <summary>
  /// Same shape as the spell fixture, but plays T1001_L1, the base id both towers carry as
  /// tower_ability_base_id, at position 17. test_card_play_tower_1 expects this card to produce a
  /// non-null TowerAbilityAction, while the spell produces none.
  /// </summary>
  private const string CARD_PLAY_TOWER_JSON =
    "{\n" +
    "    \"name\": \"card_play\",\n" +
    "    \"data\": {\n" +
    "      \"id\": \"T1001_L1\",\n" +
    "      \"card_id\": \"T1001\",\n" +
    "      \"card_level\": 1,\n" +
    "      \"positions\": [ 17 ]\n" +
    "    },\n" +
    "    \"event_id\": 1\n" +
    "  }";

  /// <summary>
  /// Unit 4 at 17 deals 2 damage to tower 3 at 27, taking it from 10 to 8 HP, with target_method
  /// and damage_method both "D". test_damage expects HpBeforePercentage 0.5, which matches
  /// hp_before 10 over tower 3's max_hp of 20.
  /// </summary>
  private const string DAMAGE_JSON =
    "{\n" +
    "    \"name\": \"unitDamage\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"target_unit_id\": 3,\n" +
    "      \"target_position\": 27,\n" +
    "      \"type\": \"basic\",\n" +
    "      \"damage_amount\": 2,\n" +
    "      \"hp_before\": 10,\n" +
    "      \"hp_new\": 8,\n" +
    "      \"performer_id\": \"U1002\",\n" +
    "      \"performer_unit_id\": 4,\n" +
    "      \"performer_base_id\": \"U1002\",\n" +
    "      \"performer_level\": 1,\n" +
    "      \"performer_position\": 17,\n" +
    "      \"target_method\": \"D\",\n" +
    "      \"damage_method\": \"D\"\n" +
    "    },\n" +
    "    \"event_id\": 2\n" +
    "  }";

  /// <summary>
  /// Identical to DAMAGE_JSON except that damage_method is "P" and event_id is 3. test_damage
  /// expects IsEffectProbabalistic true and IsTargetProbabalistic false, so this fixture isolates
  /// damage_method as the field behind the effect flag.
  /// </summary>
  private const string DAMAGE_EFFECT_PROBABALISTIC_JSON =
    "{\n" +
    "    \"name\": \"unitDamage\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"target_unit_id\": 3,\n" +
    "      \"target_position\": 27,\n" +
    "      \"type\": \"basic\",\n" +
    "      \"damage_amount\": 2,\n" +
    "      \"hp_before\": 10,\n" +
    "      \"hp_new\": 8,\n" +
    "      \"performer_id\": \"U1002\",\n" +
    "      \"performer_unit_id\": 4,\n" +
    "      \"performer_base_id\": \"U1002\",\n" +
    "      \"performer_level\": 1,\n" +
    "      \"performer_position\": 17,\n" +
    "      \"target_method\": \"D\",\n" +
    "      \"damage_method\": \"P\"\n" +
    "    },\n" +
    "    \"event_id\": 3\n" +
    "  }";

  /// <summary>
  /// Here tower 2 at 7 is the performer and target_method is "P" while damage_method is "D".
  /// test_damage expects only IsTargetProbabalistic to be set, with IsProbabalistic true whenever
  /// either flag is.
  /// </summary>
  private const string DAMAGE_TARGET_PROBABALISTIC_JSON =
    "{\n" +
    "    \"name\": \"unitDamage\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"target_unit_id\": 3,\n" +
    "      \"target_position\": 27,\n" +
    "      \"type\": \"basic\",\n" +
    "      \"damage_amount\": 2,\n" +
    "      \"hp_before\": 10,\n" +
    "      \"hp_new\": 8,\n" +
    "      \"performer_id\": \"T1001\",\n" +
    "      \"performer_unit_id\": 2,\n" +
    "      \"performer_base_id\": \"U1002\",\n" +
    "      \"performer_level\": 1,\n" +
    "      \"performer_position\": 7,\n" +
    "      \"target_method\": \"P\",\n" +
    "      \"damage_method\": \"D\"\n" +
    "    },\n" +
    "    \"event_id\": 4\n" +
    "  }";

  /// <summary>
  /// Heal of 3 on unit 2, from 10 to 13 HP. test_heal expects the event's Unit to be the unit found
  /// by healed_unit_id 2, and HealAmount, HPBefore and HPAfter to match these fields.
  /// </summary>
  private const string HEAL_JSON =
    "{\n" +
    "    \"name\": \"unitHeal\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"healed_unit_id\": 2,\n" +
    "      \"healed_base_id\": \"U9999\",\n" +
    "      \"healed_level\": 1,\n" +
    "      \"healed_unit_position\": 27,\n" +
    "      \"heal_amount\": 3,\n" +
    "      \"hp_before\": 10,\n" +
    "      \"target_hp_after\": 13\n" +
    "    },\n" +
    "    \"event_id\": 5\n" +
    "  }";

  /// <summary>
  /// A buff that raises unit 4's attack_damage by 3, giving value_bonus 3, with event_id 6.
  /// test_modify_property expects AttackBuff with no animation (Invalid). test_sub_events uses this
  /// fixture as the child of the spell fixture.
  /// </summary>
  private const string MODIFY_PROPERTY_ATTACK_BUFF_JSON =
    "{\n" +
    "    \"name\": \"unitModifyProperty\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"type\": \"modifyProperty\",\n" +
    "      \"action\": \"buff\",\n" +
    "      \"target_unit_id\": 4,\n" +
    "      \"target_position\": 17,\n" +
    "      \"performer_id\": \"S1002\",\n" +
    "      \"performer_unit_id\": 3,\n" +
    "      \"performer_base_id\": \"S1002\",\n" +
    "      \"performer_level\": 1,\n" +
    "      \"performer_position\": 3,\n" +
    "      \"property_modifies\": {\n" +
    "        \"attack_damage\": {\n" +
    "          \"modify_amount\": 3,\n" +
    "          \"new_value\": {\n" +
    "            \"values\": { \"all\": 2 },\n" +
    "            \"value_bonus\": 3\n" +
    "          }\n" +
    "        }\n" +
    "      }\n" +
    "    },\n" +
    "    \"event_id\": 6\n" +
    "  }";

  /// <summary>
  /// A debuff that lowers unit 5's attack_damage by 3. test_modify_property expects Disarm with a
  /// Flinch animation: the debuff action on the same property gives a different status type from
  /// the buff above.
  /// </summary>
  private const string MODIFY_PROPERTY_DISARM_JSON =
    "{\n" +
    "    \"name\": \"unitModifyProperty\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"type\": \"modifyProperty\",\n" +
    "      \"action\": \"debuff\",\n" +
    "      \"target_unit_id\": 5,\n" +
    "      \"target_position\": 18,\n" +
    "      \"performer_id\": \"S1002\",\n" +
    "      \"performer_unit_id\": 3,\n" +
    "      \"performer_base_id\": \"S1002\",\n" +
    "      \"performer_level\": 1,\n" +
    "      \"performer_position\": 3,\n" +
    "      \"property_modifies\": {\n" +
    "        \"attack_damage\": {\n" +
    "          \"modify_amount\": -3,\n" +
    "          \"new_value\": {\n" +
    "            \"values\": { \"all\": 2 },\n" +
    "            \"value_bonus\": -2\n" +
    "          }\n" +
    "        }\n" +
    "      }\n" +
    "    },\n" +
    "    \"event_id\": 7\n" +
    "  }";

  /// <summary>
  /// A debuff that sets both is_attack_enabled and is_move_enabled to false on unit 5.
  /// test_modify_property expects Freeze, and ModifiesAttackDamage false because attack_damage is
  /// absent.
  /// </summary>
  private const string MODIFY_PROPERTY_FREEZE_JSON =
    "{\n" +
    "    \"name\": \"unitModifyProperty\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"type\": \"modifyProperty\",\n" +
    "      \"action\": \"debuff\",\n" +
    "      \"target_unit_id\": 5,\n" +
    "      \"target_position\": 18,\n" +
    "      \"performer_id\": \"S1002\",\n" +
    "      \"performer_unit_id\": 3,\n" +
    "      \"performer_base_id\": \"S1002\",\n" +
    "      \"performer_level\": 1,\n" +
    "      \"performer_position\": 3,\n" +
    "      \"property_modifies\": {\n" +
    "        \"is_attack_enabled\": {\n" +
    "          \"modify_amount\": false,\n" +
    "          \"new_value\": false\n" +
    "        },\n" +
    "        \"is_move_enabled\": {\n" +
    "          \"modify_amount\": false,\n" +
    "          \"new_value\": false\n" +
    "        }\n" +
    "      }\n" +
    "    },\n" +
    "    \"event_id\": 8\n" +
    "  }";

  /// <summary>
  /// A buff that raises unit 4's move_count by 1. test_modify_property expects Haste with no
  /// animation and ModifiesAttackDamage false.
  /// </summary>
  private const string MODIFY_PROPERTY_HASTE_JSON =
    "{\n" +
    "    \"name\": \"unitModifyProperty\",\n" +
    "    \"parent_id\": 1,\n" +
    "    \"data\": {\n" +
    "      \"type\": \"modifyProperty\",\n" +
    "      \"action\": \"buff\",\n" +
    "      \"target_unit_id\": 4,\n" +
    "      \"target_position\": 17,\n" +
    "      \"performer_id\": \"S1003\",\n" +
    "      \"performer_unit_id\": 3,\n" +
    "      \"performer_base_id\": \"S1003\",\n" +
    "      \"performer_level\": 1,\n" +
    "      \"performer_position\": 3,\n" +
    "      \"property_modifies\": {\n" +
    "        \"move_count\": {\n" +
    "          \"modify_amount\": 1,\n" +
    "          \"new_value\": 1\n" +
    "        }\n" +
    "      }\n" +
    "    },\n" +
    "    \"event_id\": 9\n" +
    "  }";

  /// <summary>
  /// The battle is built before the hooks are installed. CardVisualManager and the three events are
  /// static on CardActionPlay, so they are shared by every instance the tests create and must be
  /// undone in shutdown.
  /// </summary>
  public override void setup()
  {
    // Loads the board fixture into a new Battle; the unit ids and positions the tests use come
    // from this JSON.
    m_battle = UnitTestHelper.setup_battle(BATTLE_INITIALIZED_JSON);
    
    m_card_visual_manager = new CardVisualManagerFake();
    // Every CardActionPlay created from here on passes its visual targets to this fake, which is
    // how tests observe spawned visuals without a real visual manager.
    CardActionPlay.CardVisualManager = m_card_visual_manager;
    // These subscriptions live on static events. Without the matching removals in shutdown,
    // listeners from earlier test instances would keep firing and overwrite fields of objects that
    // are no longer in use.
    CardActionPlay.on_card_action_complete_event += on_card_action_complete_listener;
    CardActionPlay.on_card_action_resolve_event += on_card_action_resolve_listener;
    CardActionPlay.on_card_play_begin_event += on_card_play_begin_listener;
  }

  /// <summary>
  /// Reverses setup: releases the battle, then clears the static visual manager and removes the
  /// three listeners so the next test starts without them.
  /// </summary>
  public override void shutdown()
  {
    UnitTestHelper.shutdown_battle(m_battle);
    m_battle = null;
    m_card_visual_manager = null;
    
    // Cleared so that no CardActionPlay created after this test keeps reporting to this test's
    // fake.
    CardActionPlay.CardVisualManager = null;
    CardActionPlay.on_card_action_complete_event -= on_card_action_complete_listener;
    CardActionPlay.on_card_action_resolve_event -= on_card_action_resolve_listener;
    CardActionPlay.on_card_play_begin_event -= on_card_play_begin_listener;
  }

  /// <summary>
  /// Checks how a sub event is linked to its parent: ids taken from JSON, the Parent reference set
  /// by apply_sub_event, rejection of a parent loop, handling of a repeated link, and the
  /// dependency set up on queueing.
  /// </summary>
  [UnitTestMethod]
  public void test_sub_events()
  {
    // Parsed from the spell fixture, so ID is 1 from event_id and ParentID is -1 because the
    // fixture has no parent_id.
    CardActionPlay card_play = 
      new CardActionPlay(
        m_battle,
        MiniJsonExtensions.dictionary_from_json(CARD_PLAY_SPELL_JSON) as Dictionary<string, object>);

    // Parsed with parent_id 1, yet Parent stays null until apply_sub_event attaches the object;
    // the parent id alone does not look up the parent.
    BattleEventModifyProperty modify_property_buff = 
      new BattleEventModifyProperty(
        m_battle,
        m_battle.UnitManager.SpawnedUnits,
        MiniJsonExtensions.dictionary_from_json(MODIFY_PROPERTY_ATTACK_BUFF_JSON) as Dictionary<string, object>);

    Assert.isEqual(1, card_play.ID);
    Assert.isEqual(6, modify_property_buff.ID);
    Assert.isEqual(-1, card_play.ParentID);
    Assert.isEqual(1, modify_property_buff.ParentID);
    Assert.isEqual(0, card_play.PendingEvents.Count);
    Assert.isNull(modify_property_buff.Parent);
    
    // Linking returns true, sets the child's Parent to card_play, leaves ParentID at 1 and adds
    // the child to PendingEvents.
    Assert.isTrue(card_play.apply_sub_event(modify_property_buff));
    Assert.isEqual(1, modify_property_buff.ParentID);
    Assert.isEqual(card_play, modify_property_buff.Parent);
    Assert.isEqual(1, card_play.PendingEvents.Count);
    
    // A BattleEventBase can not have a sub event that participates in a parent ID loop.
    Assert.isFalse(modify_property_buff.apply_sub_event(card_play));

    // Try adding same sub event as the slot is occipied by the same sub event.
    Assert.isTrue(card_play.apply_sub_event(modify_property_buff));
    // Applying the same child a second time still returns true but adds no entry, so PendingEvents
    // stays at one.
    Assert.isEqual(1, card_play.PendingEvents.Count);

    // With a card as parent, the child's Performer and PerformerCard resolve to the card reference
    // and PerformerUnit is null.
    Assert.isEqual(card_play.CardReference, modify_property_buff.PerformerCard);
    Assert.isEqual(card_play.CardReference, modify_property_buff.Performer);
    Assert.isNull(modify_property_buff.PerformerUnit);

    // Queueing the parent with sequence 1 sets its state to Queued and its SequenceID to 1. The
    // already-linked child then lists card_play among its Dependencies.
    card_play.on_queued(1);
    Assert.isEqual(BattleActionState.Queued, card_play.State);
    Assert.isEqual(1, card_play.SequenceID);
    Assert.isTrue(modify_property_buff.Dependencies.Contains(card_play));
  }

  /// <summary>
  /// Runs a spell card through its full lifecycle with five sub events: buff, disarm, two basic
  /// damages and one splash damage. Each sub event is started by trigger_sub_events and not by the
  /// parent's resolve.
  /// </summary>
  [UnitTestMethod]
  public void test_card_play_spell()
  {
    // Units 4, 5 and 6 and tower 3 from the board fixture; each becomes a target of a sub event
    // below.
    UnitBase unit_1 = m_battle.UnitManager.get_unit(4);
    UnitBase unit_2 = m_battle.UnitManager.get_unit(5);
    UnitBase unit_3 = m_battle.UnitManager.get_unit(6);
    UnitBase unit_player2 = m_battle.UnitManager.get_unit(3);

    // This unit may have had an attack queued by TurnLogic loading after a card event was applied.
    clear_unit_action_queue(unit_1);
    // Cancels any queued unit actions so that only the events built here run.
    clear_unit_action_queue(unit_2);
    clear_unit_action_queue(unit_3);
    clear_unit_action_queue(unit_player2);

    // Setup events for battle.
    CardActionPlay card_play = 
      new CardActionPlay(
        m_battle,
        MiniJsonExtensions.dictionary_from_json(CARD_PLAY_SPELL_JSON) as Dictionary<string, object>);

    // The card reference is resolved from card_id S1002. OwnerType matches the active player's
    // type, player_1 in the fixture, since the JSON gives no owner. The flags are all false, and
    // the spell has no TowerAbilityAction.
    Assert.isEqual("S1002", card_play.CardReference.BaseID);
    Assert.isTrue(card_play.IsValid);
    Assert.isEqual(m_battle.PlayerActive.BattlePlayerType, card_play.OwnerType);
    Assert.isNull(card_play.TowerAbilityAction);
    Assert.isEqual(12, card_play.Position.Index);
    Assert.isFalse(card_play.IsSerial);
    Assert.isFalse(card_play.IsSplash);
    Assert.isFalse(card_play.IsProbabalistic);

    // With no sub events yet, the only affected tile is the card's own position 12.
    IEnumerable<IntVector2> target_positions = card_play.get_effected_tiles();
    Assert.isEqual(1, target_positions.Count());
    Assert.isEqual(card_play.Position, target_positions.First());

    // get_target_tiles is given a null list by ref and the test expects it to come back allocated,
    // holding the same single position.
    List<IntVector2> target_positions_2 = null;
    card_play.get_target_tiles(ref target_positions_2);
    Assert.isNotNull(target_positions_2);
    Assert.isEqual(1, target_positions_2.Count);
    Assert.isEqual(card_play.Position, target_positions_2[0]);

    BattleEventModifyProperty modify_property_buff = 
      new BattleEventModifyProperty(
        m_battle,
        m_battle.UnitManager.SpawnedUnits,
        MiniJsonExtensions.dictionary_from_json(MODIFY_PROPERTY_ATTACK_BUFF_JSON) as Dictionary<string, object>);

    BattleEventModifyProperty modify_property_disarm =
      new BattleEventModifyProperty(
        m_battle,
        m_battle.UnitManager.SpawnedUnits,
        MiniJsonExtensions.dictionary_from_json(MODIFY_PROPERTY_DISARM_JSON) as Dictionary<string, object>);

    Assert.isTrue(card_play.apply_sub_event(modify_property_buff));
    Assert.isTrue(card_play.apply_sub_event(modify_property_disarm));

    // The damage constructor takes the damaged unit, amount, type and parent. Its Position is the
    // unit's board position, and with a card parent its Performer is the card reference.
    BattleEventDamage unit_damage_splash = 
      new BattleEventDamage(
        unit_2, 
        2, 
        DamageType.Basic, 
        card_play);

    // The damage event is linked as a third sub event of the spell.
    Assert.isTrue(card_play.apply_sub_event(unit_damage_splash));
    Assert.isEqual(card_play.CardReference, unit_damage_splash.Performer);
    Assert.isEqual(unit_2.BoardPosition, unit_damage_splash.Position);

    // Once sub events exist, the affected tiles come from them and the card's own position 12
    // drops out: one entry for each of the three sub events applied so far.
    target_positions = card_play.get_effected_tiles();
    Assert.isEqual(3, target_positions.Count());
    Assert.isFalse(target_positions.Contains(card_play.Position));
    Assert.isTrue(target_positions.Contains(modify_property_buff.Position));
    Assert.isTrue(target_positions.Contains(modify_property_disarm.Position));
    Assert.isTrue(target_positions.Contains(unit_damage_splash.Position));

    // Cleared before reuse so that the count checked below reflects only this call.
    target_positions_2.Clear();
    card_play.get_target_tiles(ref target_positions_2);
    Assert.isNotNull(target_positions_2);
    Assert.isEqual(3, target_positions_2.Count);
    Assert.isTrue(target_positions_2.Contains(modify_property_buff.Position));
    Assert.isTrue(target_positions_2.Contains(modify_property_disarm.Position));
    Assert.isTrue(target_positions_2.Contains(unit_damage_splash.Position));

    // A basic hit on unit 6 and a splash hit on tower 3 complete the set of five sub events.
    BattleEventDamage unit_damage_serial = 
      new BattleEventDamage(
        unit_3, 
        2, 
        DamageType.Basic, 
        card_play);

    BattleEventDamage unit_damage_serial_back = 
      new BattleEventDamage(
        unit_player2, 
        2, 
        DamageType.Splash, 
        card_play);

    Assert.isTrue(card_play.apply_sub_event(unit_damage_serial));
    Assert.isTrue(card_play.apply_sub_event(unit_damage_serial_back));

    // Queueing the card fills DamageStats from its damage sub events: three hits of 2 give 6 in
    // total, 2 of it on tower 3 and 4 on units 5 and 6. No hit is lethal, because each 2-point hit
    // lands on a 3 HP unit or a 20 HP tower. Visuals are not spawned yet.
    card_play.on_queued(-1);
    Assert.isEqual(BattleActionState.Queued, card_play.State);
    Assert.isFalse(card_play.HasSpawnedVisuals);
    Assert.isNotNull(card_play.DamageStats);
    Assert.isFalse(card_play.DamageStats.IsLethal);
    Assert.isEqual(6, card_play.DamageStats.TotalDamage);
    Assert.isEqual(2, card_play.DamageStats.TowerDamage);
    Assert.isEqual(4, card_play.DamageStats.UnitDamage);
    // Each sub event is also queued by its own call, after the parent.
    modify_property_buff.on_queued(-1);
    modify_property_disarm.on_queued(-1);
    unit_damage_splash.on_queued(-1);
    unit_damage_serial.on_queued(-1);
    unit_damage_serial_back.on_queued(-1);

    // CardActionPlay.trigger()
    m_last_card_action_begin = null;
    // All three listener fields are reset so the assertions after trigger see only what trigger
    // raised.
    m_last_card_action_complete = null;
    m_last_card_action_resolve = null;
    // trigger moves the card to Active and raises only the begin event; visuals still are not
    // spawned.
    card_play.trigger();
    Assert.isEqual(BattleActionState.Active, card_play.State);
    Assert.isFalse(card_play.HasSpawnedVisuals);
    Assert.isEqual(card_play, m_last_card_action_begin);
    Assert.isNull(m_last_card_action_complete);
    Assert.isNull(m_last_card_action_resolve);

    // CardActionPlay.resolve()
    m_last_card_action_begin = null;
    m_last_card_action_complete = null;
    m_last_card_action_resolve = null;
    // Targets is nulled so that a non-null value after resolve proves resolve passed targets to
    // the fake.
    m_card_visual_manager.Targets = null;
    // resolve spawns the card's visuals and raises only the resolve event; the card stays Active
    // until complete.
    card_play.resolve();
    Assert.isEqual(BattleActionState.Active, card_play.State);
    Assert.isTrue(card_play.HasSpawnedVisuals);
    Assert.isNotNull(m_card_visual_manager.Targets);
    Assert.isEqual(card_play, m_last_card_action_resolve);
    Assert.isNull(m_last_card_action_complete);
    Assert.isNull(m_last_card_action_begin);

    // After the parent resolves, the disarm is still Queued and still depends on the card; sub
    // events start only through trigger_sub_events.
    Assert.isEqual(BattleActionState.Queued, modify_property_disarm.State);
    Assert.isTrue(modify_property_disarm.Dependencies.Contains(card_play));

    // Triggering at the disarm's position activates only the disarm; the buff and all three damage
    // events stay inactive.
    card_play.trigger_sub_events(modify_property_disarm.Position, true);

    // Spawn Visuals
    Assert.isTrue(modify_property_disarm.IsActive);
    Assert.isFalse(unit_damage_splash.IsActive);
    Assert.isFalse(unit_damage_serial.IsActive);
    Assert.isFalse(unit_damage_serial_back.IsActive);
    Assert.isFalse(modify_property_buff.IsActive);

    // The disarm is completed before the next trigger_sub_events call, and the splash damage is
    // still inactive at that point.
    modify_property_disarm.complete();

    Assert.isFalse(unit_damage_splash.IsActive);
    // Called here with false; this call activates only the splash damage.
    card_play.trigger_sub_events(unit_damage_splash.Position, false);
    
    // Spawn Visuals
    Assert.isTrue(unit_damage_splash.IsActive);
    Assert.isFalse(unit_damage_serial.IsActive);
    Assert.isFalse(unit_damage_serial_back.IsActive);
    Assert.isFalse(modify_property_buff.IsActive);

    unit_damage_splash.complete();

    // Triggering at the serial damage's position activates both the hit on unit 6 and the splash
    // on tower 3. The buff stays inactive because it is never triggered in this test.
    card_play.trigger_sub_events(unit_damage_serial.Position, true);

    // Spawn Visuals
    Assert.isTrue(unit_damage_serial.IsActive);
    Assert.isTrue(unit_damage_serial_back.IsActive);
    Assert.isFalse(modify_property_buff.IsActive);

    // CardActionPlay.complete()
    m_last_card_action_begin = null;
    // Listener fields are reset again so the complete step can be checked on its own.
    m_last_card_action_complete = null;
    m_last_card_action_resolve = null;
    // complete raises only the complete event, even though the buff sub event was never triggered.
    card_play.complete();
    Assert.isNull(m_last_card_action_resolve);
    Assert.isEqual(card_play, m_last_card_action_complete);
    Assert.isNull(m_last_card_action_begin);
  }

  /// <summary>
  /// Runs a tower ability card parsed from JSON. The card owns a separate TowerAbilityAction, which
  /// takes over the visuals and the state changes that the spell handled itself.
  /// </summary>
  [UnitTestMethod]
  public void test_card_play_tower_1()
  {
    // Tower 3, owned by player_2, is the damage target.
    UnitBase tower = m_battle.UnitManager.get_unit(3);
    
    // This unit may have had an attack queued by TurnLogic loading after a card event was applied.
    clear_unit_action_queue(tower);

    CardActionPlay tower_ability = 
      new CardActionPlay(
        m_battle,
        MiniJsonExtensions.dictionary_from_json(CARD_PLAY_TOWER_JSON) as Dictionary<string, object>);

    Assert.isEqual("T1001", tower_ability.CardReference.BaseID);
    Assert.isTrue(tower_ability.IsValid);
    Assert.isEqual(m_battle.PlayerActive.BattlePlayerType, tower_ability.OwnerType);
    Assert.isNotNull(tower_ability.TowerAbilityAction);
    Assert.isFalse(tower_ability.IsSerial);
    Assert.isFalse(tower_ability.IsSplash);
    Assert.isFalse(tower_ability.IsProbabalistic);

    BattleEventDamage unit_damage = 
      new BattleEventDamage(
        tower, 
        2, 
        DamageType.Basic, 
        tower_ability);
    
    // One 2-point hit on tower 3, with the tower ability card as parent.
    Assert.isTrue(tower_ability.apply_sub_event(unit_damage));

    // Queueing the card also queues its TowerAbilityAction with the same sequence id, -1.
    // DamageStats counts the single hit: 2 in total, all of it tower damage, none on units.
    tower_ability.on_queued(-1);
    Assert.isEqual(BattleActionState.Queued, tower_ability.TowerAbilityAction.State);
    Assert.isEqual(-1, tower_ability.TowerAbilityAction.SequenceID);
    Assert.isNotNull(tower_ability.DamageStats);
    Assert.isFalse(tower_ability.DamageStats.IsLethal);
    Assert.isEqual(2, tower_ability.DamageStats.TotalDamage);
    Assert.isEqual(2, tower_ability.DamageStats.TowerDamage);
    Assert.isEqual(0, tower_ability.DamageStats.UnitDamage);
    unit_damage.on_queued(-1);

    // trigger leaves the tower action Queued; it only becomes Active on resolve.
    tower_ability.trigger();
    Assert.isEqual(BattleActionState.Queued, tower_ability.TowerAbilityAction.State);

    m_last_card_action_begin = null;
    m_last_card_action_complete = null;
    m_last_card_action_resolve = null;
    m_card_visual_manager.Targets = null;
    // resolve activates the tower action and raises the resolve event, but unlike the spell it
    // spawns no visuals: HasSpawnedVisuals stays false and Targets stays null.
    tower_ability.resolve();
    Assert.isEqual(BattleActionState.Active, tower_ability.TowerAbilityAction.State);
    Assert.isFalse(tower_ability.HasSpawnedVisuals);
    Assert.isNull(m_card_visual_manager.Targets);
    Assert.isTrue(tower_ability.IsActive);
    Assert.isEqual(tower_ability, m_last_card_action_resolve);
    Assert.isNull(m_last_card_action_complete);
    Assert.isNull(m_last_card_action_begin);

    // Visuals come from the tower action's spawn_visuals, which gives the fake exactly one target,
    // the damaged tower.
    tower_ability.TowerAbilityAction.spawn_visuals();
    Assert.isTrue(tower_ability.HasSpawnedVisuals);
    Assert.isNotNull(m_card_visual_manager.Targets);
    Assert.isEqual(1, m_card_visual_manager.Targets.Count);

    // Completing the tower action leaves the card Active here; the card's own complete call then
    // moves it to Complete.
    tower_ability.TowerAbilityAction.complete();
    Assert.isEqual(BattleActionState.Active, tower_ability.State);

    tower_ability.complete();
    Assert.isEqual(BattleActionState.Complete, tower_ability.State);

    // Cleared so that the fake holds no targets from this test.
    m_card_visual_manager.Targets = null;
  }

  /// <summary>
  /// Same tower ability, but built with the constructor that takes a card reference, board position
  /// and owner instead of JSON. Here the test expects completing only the tower action to leave the
  /// card Complete.
  /// </summary>
  [UnitTestMethod]
  public void test_card_play_tower_2()
  {
    // Looks up the card reference by base id T1001 at level 1.
    CardReferenceBase card_reference = m_battle.CardManager.get_card_reference("T1001", 1);
    UnitBase tower = m_battle.UnitManager.get_unit(3);
    
    // This unit may have had an attack queued by TurnLogic loading after a card event was applied.
    clear_unit_action_queue(tower);

    // Setup spell.
    CardActionPlay tower_ability = 
      new CardActionPlay(
        m_battle, 
        card_reference,
        tower.BoardPosition,
        BattlePlayerType.Local);

    BattleEventDamage unit_damage = 
      new BattleEventDamage(
        tower, 
        2, 
        DamageType.Basic, 
        tower_ability);

    Assert.isTrue(tower_ability.apply_sub_event(unit_damage));

    tower_ability.on_queued(-1);
    unit_damage.on_queued(-1);

    // CardActionPlay.trigger()
    tower_ability.trigger();

    // CardActionPlay.resolve()
    m_card_visual_manager.Targets = null;
    // resolve and then spawn_visuals fill Targets, which is then cleared; Clear would throw if
    // spawn_visuals had left Targets null.
    tower_ability.resolve();
    tower_ability.TowerAbilityAction.spawn_visuals();
    m_card_visual_manager.Targets.Clear();

    // CardActionPlay.complete()
    tower_ability.TowerAbilityAction.complete();
    // No complete call is made on the card itself before this check.
    Assert.isEqual(BattleActionState.Complete, tower_ability.State);

    m_card_visual_manager.Targets = null;
  }

  /// <summary>
  /// Same setup as the previous test, but complete is called on the tower action without calling
  /// spawn_visuals first.
  /// </summary>
  [UnitTestMethod]
  public void test_card_play_tower_3()
  {
    CardReferenceBase card_reference = m_battle.CardManager.get_card_reference("T1001", 1);
    UnitBase tower = m_battle.UnitManager.get_unit(3);

    // This unit may have had an attack queued by TurnLogic loading after a card event was applied.
    clear_unit_action_queue(tower);

    // Setup spell.
    CardActionPlay tower_ability = 
      new CardActionPlay(
        m_battle, 
        card_reference,
        tower.BoardPosition,
        BattlePlayerType.Local);

    BattleEventDamage unit_damage = 
      new BattleEventDamage(
        tower, 
        2, 
        DamageType.Basic, 
        tower_ability);

    Assert.isTrue(tower_ability.apply_sub_event(unit_damage));

    tower_ability.on_queued(-1);
    unit_damage.on_queued(-1);

    // CardActionPlay.trigger()
    tower_ability.trigger();

    // CardActionPlay.resolve()
    m_card_visual_manager.Targets = null;
    tower_ability.resolve();
    // Completing the tower action straight after resolve still spawns its visuals with one target,
    // while the card stays Active.
    tower_ability.TowerAbilityAction.complete();
    Assert.isEqual(BattleActionState.Active, tower_ability.State);
    Assert.isTrue(tower_ability.HasSpawnedVisuals); 
    Assert.isEqual(1, m_card_visual_manager.Targets.Count);
    m_card_visual_manager.Targets.Clear();
    m_card_visual_manager.Targets = null;
  }

  /// <summary>
  /// Runs the tower ability through the battle's ActionManager with a heal queued ahead of it. This
  /// checks that the card does not start until the earlier event completes.
  /// </summary>
  [UnitTestMethod]
  public void test_card_play_tower_4()
  {
    CardReferenceBase card_reference = m_battle.CardManager.get_card_reference("T1001", 1);
    // The heal targets the Local player's tower, while the damage below targets tower 3.
    UnitBase player_tower = m_battle.UnitManager.get_tower(BattlePlayerType.Local);
    UnitBase tower = m_battle.UnitManager.get_unit(3);

    // This unit may have had an attack queued by TurnLogic loading after a card event was applied.
    clear_unit_action_queue(tower);

    // Setup spell.
    BattleEventHeal unit_heal = 
      new BattleEventHeal(player_tower, 1, null);

    // The heal is enqueued with true, and the card and its damage with false below; the meaning of
    // the flag is not checked here.
    m_battle.ActionManager.enqueue_event(unit_heal, true);

    CardActionPlay tower_ability = 
      new CardActionPlay(
        m_battle, 
        card_reference,
        tower.BoardPosition,
        BattlePlayerType.Local);

    BattleEventDamage unit_damage = 
      new BattleEventDamage(
        tower, 
        2, 
        DamageType.Basic, 
        tower_ability);

    // The result of apply_sub_event is not asserted in this test.
    tower_ability.apply_sub_event(unit_damage);

    m_battle.ActionManager.enqueue_event(tower_ability, false);
    m_battle.ActionManager.enqueue_event(unit_damage, false);
    // After begin_events the card and its tower action are still Queued, because the heal ahead of
    // them has not completed.
    m_battle.ActionManager.begin_events();
    Assert.isEqual(BattleActionState.Queued, tower_ability.State);
    Assert.isEqual(BattleActionState.Queued, tower_ability.TowerAbilityAction.State);

    // Spell
    unit_heal.complete();
    // Completing the heal lets the manager advance, and the card becomes Active without a direct
    // trigger call.
    Assert.isEqual(BattleActionState.Active, tower_ability.State);
    tower_ability.resolve();
    tower_ability.TowerAbilityAction.complete();
    // The card stays Active after its tower action completes. Targets must be non-null here, since
    // the Clear call after this line would throw otherwise.
    Assert.isEqual(BattleActionState.Active, tower_ability.State);
    m_card_visual_manager.Targets.Clear();
    m_card_visual_manager.Targets = null;
  }

  /// <summary>
  /// Checks damage events built from JSON and by constructor: parsed amounts and HP, unit lookup by
  /// id, the probabilistic flags, parent linking, and how the damage type and parent set validity
  /// and flags.
  /// </summary>
  [UnitTestMethod]
  public void test_damage()
  {
    UnitBase attacker = m_battle.UnitManager.get_unit(4);
    UnitBase target = m_battle.UnitManager.get_unit(3);

    // An attack by unit 4 from its own position, used as the parent for the constructed damage
    // below.
    UnitActionAttack attack = new UnitActionAttack(attacker, attacker.BoardPosition, false);

    // The target is looked up by target_unit_id 3 and the performer by performer_unit_id 4 in the
    // spawned units, so Unit is tower 3 and PerformerUnit and Performer are unit 4.
    BattleEventDamage from_json = 
      new BattleEventDamage(
        m_battle, 
        m_battle.UnitManager.SpawnedUnits, 
        MiniJsonExtensions.dictionary_from_json(DAMAGE_JSON) as Dictionary<string, object>);

    Assert.isEqual(2, from_json.DamageAmount);
    // Only a positive intensity is required; its exact value is not checked.
    Assert.isTrue(from_json.DamageIntensity > 0.0f);
    Assert.isEqual(DamageType.Basic, from_json.DamageType);
    Assert.isEqual(10, from_json.HPBefore);
    Assert.isEqual(8, from_json.HPNew);
    // A damage event parsed from JSON expects the Flinch animation, while the constructed one
    // below expects Invalid.
    Assert.isEqual(UnitAnimStateType.Flinch, from_json.AnimationType);
    Assert.isEqual(target, from_json.Unit);
    Assert.isEqual(attacker, from_json.PerformerUnit);
    Assert.isEqual(attacker, from_json.Performer);
    // 10 HP before over tower 3's max of 20 gives 0.5.
    Assert.isEqual(0.5f, from_json.HpBeforePercentage);
    Assert.isFalse(from_json.IsCritical);
    Assert.isFalse(from_json.IsSerial);
    Assert.isFalse(from_json.IsSplash);
    Assert.isTrue(from_json.IsValid);
    Assert.isFalse(from_json.IsEffectProbabalistic);
    Assert.isFalse(from_json.IsTargetProbabalistic);
    Assert.isFalse(from_json.IsProbabalistic);

    BattleEventDamage from_json_probabalistic =
      new BattleEventDamage(
        m_battle,
        m_battle.UnitManager.SpawnedUnits,
        MiniJsonExtensions.dictionary_from_json(DAMAGE_EFFECT_PROBABALISTIC_JSON) as Dictionary<string, object>);

    Assert.isTrue(from_json_probabalistic.IsEffectProbabalistic);
    Assert.isFalse(from_json_probabalistic.IsTargetProbabalistic);
    Assert.isTrue(from_json_probabalistic.IsProbabalistic);

    BattleEventDamage from_json_probabalistic_target =
      new BattleEventDamage(
        m_battle,
        m_battle.UnitManager.SpawnedUnits,
        MiniJsonExtensions.dictionary_from_json(DAMAGE_TARGET_PROBABALISTIC_JSON) as Dictionary<string, object>);

    Assert.isFalse(from_json_probabalistic_target.IsEffectProbabalistic);
    Assert.isTrue(from_json_probabalistic_target.IsTargetProbabalistic);
    Assert.isTrue(from_json_probabalistic_target.IsProbabalistic);
    
    // Here the damaged unit and the attack's unit are both the attacker. HPBefore comes from the
    // unit's CurrentHP and HPNew is 2 less, for example 3 to 1 for unit 4 at its fixture HP.
    BattleEventDamage hard_coded = 
      new BattleEventDamage(
        attacker,
        2,
        DamageType.Basic,
        attack);

    // The constructor links the parent directly: Parent is the attack and ParentID is the attack's
    // ID, with no apply_sub_event call.
    Assert.isEqual(attack, hard_coded.Parent);
    Assert.isEqual(attack.ID, hard_coded.ParentID);
    Assert.isEqual(2, from_json.DamageAmount);
    Assert.isEqual(attacker.CurrentHP, hard_coded.HPBefore);
    Assert.isEqual(attacker.CurrentHP - 2, hard_coded.HPNew);
    Assert.isEqual(attacker, hard_coded.Unit);
    Assert.isEqual(attacker, hard_coded.PerformerUnit);
    Assert.isEqual(attacker, hard_coded.Performer);
    Assert.isEqual(UnitAnimStateType.Invalid, hard_coded.AnimationType);

    // Create an invalid card reference.
    BattleEventDamage invalid_hard_coded =
      new BattleEventDamage(
        target,
        2,
        DamageType.Invalid,
        null);
    // With DamageType.Invalid and no parent the event reports invalid. The serial and splash cases
    // below also have no parent yet are valid, so the damage type is what makes this event
    // invalid.
    Assert.isFalse(invalid_hard_coded.IsValid);

    // Test damage flags.
    UnitActionAttack critical_attack = new UnitActionAttack(attacker, attacker.BoardPosition, false);
    // The critical flag is set on the parent attack, and the damage event reads it from there.
    critical_attack.IsCritical = true;
    BattleEventDamage is_critical =
      new BattleEventDamage(
        target,
        2,
        DamageType.Basic,
        critical_attack);

    Assert.isTrue(is_critical.IsValid);
    Assert.isTrue(is_critical.IsCritical);

    // IsSerial and IsSplash follow the DamageType passed in, and both events are valid even with a
    // null parent.
    BattleEventDamage is_serial =
      new BattleEventDamage(
        target,
        2,
        DamageType.Serial,
        null);

    Assert.isTrue(is_serial.IsValid);
    Assert.isTrue(is_serial.IsSerial);

    BattleEventDamage is_splash =
      new BattleEventDamage(
        target,
        2,
        DamageType.Splash,
        null);

    Assert.isTrue(is_splash.IsValid);
    Assert.isTrue(is_splash.IsSplash);
  }

  /// <summary>
  /// Parses HEAL_JSON and checks that the amounts and HP values carry over, that healed_unit_id 2
  /// resolves to tower 2, and that every flag is false.
  /// </summary>
  [UnitTestMethod]
  public void test_heal()
  {
    // Unit 2 is player_1's tower at position 7 in the board fixture.
    UnitBase unit = m_battle.UnitManager.get_unit(2);
    
    BattleEventHeal from_json = 
      new BattleEventHeal(
        m_battle, 
        m_battle.UnitManager.SpawnedUnits, 
        MiniJsonExtensions.dictionary_from_json(HEAL_JSON) as Dictionary<string, object>);

    Assert.isEqual(3, from_json.HealAmount);
    Assert.isEqual(10, from_json.HPBefore);
    Assert.isEqual(13, from_json.HPAfter);
    Assert.isEqual(UnitAnimStateType.Invalid, from_json.AnimationType);
    Assert.isEqual(unit, from_json.Unit);
    Assert.isTrue(from_json.IsValid);
    Assert.isFalse(from_json.IsSerial);
    Assert.isFalse(from_json.IsSplash);
    Assert.isFalse(from_json.IsEffectProbabalistic);
    Assert.isFalse(from_json.IsTargetProbabalistic);
    Assert.isFalse(from_json.IsProbabalistic);
  }

  /// <summary>
  /// The status type comes from the action combined with the modified properties: buff on
  /// attack_damage gives AttackBuff and debuff on it gives Disarm. Debuff on both enable flags
  /// gives Freeze and buff on move_count gives Haste. Of the four, only Disarm expects a Flinch
  /// animation.
  /// </summary>
  [UnitTestMethod]
  public void test_modify_property()
  {
    // Unit 4 is the target of the buff and haste fixtures, and unit 5 of the disarm and freeze
    // fixtures.
    UnitBase unit_1 = m_battle.UnitManager.get_unit(4);
    UnitBase unit_2 = m_battle.UnitManager.get_unit(5);
    
    BattleEventModifyProperty from_json_modify_attack_buff = 
      new BattleEventModifyProperty(
        m_battle, 
        m_battle.UnitManager.SpawnedUnits, 
        MiniJsonExtensions.dictionary_from_json(MODIFY_PROPERTY_ATTACK_BUFF_JSON) as Dictionary<string, object>);

    Assert.isEqual(StatusEffectType.AttackBuff, from_json_modify_attack_buff.StatusEffectType);
    Assert.isEqual(UnitAnimStateType.Invalid, from_json_modify_attack_buff.AnimationType);
    Assert.isEqual(unit_1, from_json_modify_attack_buff.Unit);
    Assert.isTrue(from_json_modify_attack_buff.IsValid);
    Assert.isFalse(from_json_modify_attack_buff.IsSerial);
    Assert.isFalse(from_json_modify_attack_buff.IsSplash);
    Assert.isTrue(from_json_modify_attack_buff.ModifiesAttackDamage);
    Assert.isFalse(from_json_modify_attack_buff.IsEffectProbabalistic);
    Assert.isFalse(from_json_modify_attack_buff.IsTargetProbabalistic);
    Assert.isFalse(from_json_modify_attack_buff.IsProbabalistic);

    BattleEventModifyProperty from_json_modify_attack_debuff = 
      new BattleEventModifyProperty(
        m_battle, 
        m_battle.UnitManager.SpawnedUnits, 
        MiniJsonExtensions.dictionary_from_json(MODIFY_PROPERTY_DISARM_JSON) as Dictionary<string, object>);

    Assert.isEqual(StatusEffectType.Disarm, from_json_modify_attack_debuff.StatusEffectType);
    Assert.isEqual(UnitAnimStateType.Flinch, from_json_modify_attack_debuff.AnimationType);
    Assert.isEqual(unit_2, from_json_modify_attack_debuff.Unit);
    Assert.isTrue(from_json_modify_attack_debuff.IsValid);
    Assert.isFalse(from_json_modify_attack_debuff.IsSerial);
    Assert.isFalse(from_json_modify_attack_debuff.IsSplash);
    Assert.isTrue(from_json_modify_attack_debuff.ModifiesAttackDamage);
    Assert.isFalse(from_json_modify_attack_debuff.IsEffectProbabalistic);
    Assert.isFalse(from_json_modify_attack_debuff.IsTargetProbabalistic);
    Assert.isFalse(from_json_modify_attack_debuff.IsProbabalistic);

    BattleEventModifyProperty from_json_modify_move_freeze = 
      new BattleEventModifyProperty(
        m_battle, 
        m_battle.UnitManager.SpawnedUnits, 
        MiniJsonExtensions.dictionary_from_json(MODIFY_PROPERTY_FREEZE_JSON) as Dictionary<string, object>);

    Assert.isEqual(StatusEffectType.Freeze, from_json_modify_move_freeze.StatusEffectType);
    Assert.isEqual(UnitAnimStateType.Invalid, from_json_modify_move_freeze.AnimationType);
    Assert.isEqual(unit_2, from_json_modify_move_freeze.Unit);
    Assert.isTrue(from_json_modify_move_freeze.IsValid);
    Assert.isFalse(from_json_modify_move_freeze.IsSerial);
    Assert.isFalse(from_json_modify_move_freeze.IsSplash);
    Assert.isFalse(from_json_modify_move_freeze.ModifiesAttackDamage);
    Assert.isFalse(from_json_modify_move_freeze.IsEffectProbabalistic);
    Assert.isFalse(from_json_modify_move_freeze.IsTargetProbabalistic);
    Assert.isFalse(from_json_modify_move_freeze.IsProbabalistic);

    BattleEventModifyProperty from_json_modify_move_haste = 
      new BattleEventModifyProperty(
        m_battle, 
        m_battle.UnitManager.SpawnedUnits, 
        MiniJsonExtensions.dictionary_from_json(MODIFY_PROPERTY_HASTE_JSON) as Dictionary<string, object>);

    Assert.isEqual(StatusEffectType.Haste, from_json_modify_move_haste.StatusEffectType);
    Assert.isEqual(UnitAnimStateType.Invalid, from_json_modify_move_haste.AnimationType);
    Assert.isEqual(unit_1, from_json_modify_move_haste.Unit);
    Assert.isTrue(from_json_modify_move_haste.IsValid);
    Assert.isFalse(from_json_modify_move_haste.IsSerial);
    Assert.isFalse(from_json_modify_move_haste.IsSplash);
    Assert.isFalse(from_json_modify_move_haste.ModifiesAttackDamage);
    Assert.isFalse(from_json_modify_move_haste.IsEffectProbabalistic);
    Assert.isFalse(from_json_modify_move_haste.IsTargetProbabalistic);
    Assert.isFalse(from_json_modify_move_haste.IsProbabalistic);
  }

  /// <summary>
  /// Empties a unit's action queue by cancelling its front action until none remain; an empty queue
  /// is left unchanged.
  /// </summary>
  private void clear_unit_action_queue(UnitBase unit)
  {
    // The loop ends only if cancel removes the action from ActionQueue; an action that stayed at
    // the front would be returned again by first() on every pass.
    while (unit.ActionQueue.Count > 0)
    {
      UnitActionBase action = unit.ActionQueue.first();

      action.cancel();
    }
  }

  /// <summary>
  /// Each listener keeps only the most recent action, so a step that raises the same event twice
  /// looks the same to the tests as one that raises it once.
  /// </summary>
  private void on_card_action_complete_listener(CardActionPlay action)
  {
    m_last_card_action_complete = action;
  }

  private void on_card_action_resolve_listener(CardActionPlay action)
  {
    m_last_card_action_resolve = action;
  }

  private void on_card_play_begin_listener(CardActionPlay action)
  {
    m_last_card_action_begin = action;
  }
}
