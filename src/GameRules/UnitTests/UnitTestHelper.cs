/*
 * Builds game managers and a ready Battle for unit tests by answering their server requests with
 * JSON strings held in this class. Most setup_* helpers follow one pattern: set up
 * RESTfulServerCallManager if needed, create or fetch a manager, call setup and then load, and
 * reply to the requests that load left in RESTfulServerCallManager.OutstandingCalls. The card,
 * chest, profile and arena helpers reply by queue position, so they depend on the order in which
 * their manager issues requests; setup_player_resource_manager replies by ActionType instead.
 * setup_battle puts a Battle on top of setup_card_manager and a socket object, and shutdown_battle
 * clears the shared static state that setup_battle and the call manager hold.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class is static and has no fields, only constants and methods. All state a test builds
/// therefore lives in the managers it returns and in static members such as
/// RESTfulServerCallManager and CardActionPlay.CardVisualManager, and those outlast a single test
/// unless shutdown_battle or another teardown resets them.
/// </summary>
public static class UnitTestHelper
{
    /// <summary>
    /// Smallest successful reply shape: success is true, data is an empty object, and a server_time
    /// string sits beside it. It is public so tests outside this class can parse it with
    /// MiniJsonExtensions.dictionary_from_json and pass it to a call's reply when the call only
    /// needs a success with no payload.
    /// </summary>
    public const string EMPTY_RESTFUL_JSON = "{\n    \"success\": true,\n    \"data\": {},\n    \"server_time\": \"2017-10-02T19:51:15+00:00\"\n  }";
    /// <summary>
    /// Failure reply shape: success is false, with a numeric code and an errorstr message and no
    /// data object at all. It is public so a test can answer a call with a failure and check how
    /// the caller reacts.
    /// </summary>
    public const string ERROR_JSON = "{\n    \"success\": false,\n    \"code\": 1,\n    \"errorstr\": \"Error\"\n  }";
    /// <summary>
    /// Card definitions under data.card_list, keyed by card id, with each entry repeating its key
    /// in both id and baseID. There are seven cards: one spell (S1002), five units (U1001, U1002,
    /// U1003, U1004, U1006) and one tower (T1001). Values that change with level are arrays, and
    /// values that don't are still wrapped in one-element arrays, as in mana_cost [3]. Special
    /// behaviour sits in effects for the spell and tower and in abilities for U1003, U1004 and
    /// U1006. A numeric version field sits beside card_list.
    /// </summary>
    private const string CARD_LIST_JSON = @"{
    ""success"": true,
    ""data"": {
      ""card_list"": {
        ""S1002"": {
            ""name"": ""Splosion"",
            ""rarity"": ""common"",
            ""description_primary"": ""Deals [DAMAGE_AMOUNT_TROOP] damage within 1 range of target, [DAMAGE_AMOUNT_TOWER] to enemy tower"",
            ""flavor_text"": ""Flavor Text"",
            ""show_card"": true,
            ""mana_cost"": [ 3 ],
            ""target_count"": [ 1 ],
            ""target_row_only"": false,
            ""target_col_only"": false,
            ""target_type"": ""OPPONENT_ANY"",
            ""target_range"": 1,
            ""max_card_levels"": 10,
            ""max_level_card_cap"": 23,
            ""require_unit"": false,
            ""target_aoe"": true,
            ""card_resource_name"": ""CardSpellSplosion00"",
            ""enable_board_select"": false,
            ""card_type"": ""spell"",
            ""enable"": true,
            ""target_count_min"": 1,
            ""action"": ""damage"",
            ""effects"": [
                {
                    ""type"": ""damage"",
                    ""phase"": ""cardPlay"",
                    ""action"": ""damage"",
                    ""target_type"": ""OPPONENT_ANY"",
                    ""require_unit"": true,
                    ""damage_amount"": {
                        ""troop"": [ 30, 33, 36, 40, 44, 48, 53, 58, 64, 70, 77, 85, 94 ],
                        ""tower"": [ 10, 11, 12, 13, 14, 15, 17, 19, 21, 23, 25, 28, 31 ]
                    }
                },
                {
                    ""type"": ""splash"",
                    ""phase"": ""cardPlay"",
                    ""range"": [ 1 ],
                    ""anchor_type"": ""target"",
                    ""action"": ""damage"",
                    ""target_type"": ""OPPONENT_ALL_ANY"",
                    ""damage_amount"": {
                        ""troop"": [ 30, 33, 36, 40, 44, 48, 53, 58, 64, 70, 77, 85, 94 ],
                        ""tower"": [ 10, 11, 12, 13, 14, 15, 17, 19, 21, 23, 25, 28, 31 ]
                    }
                }
            ],
            ""baseID"": ""S1002"",
            ""id"": ""S1002"",
            ""upgrade_card_requirements"": [
                22,
                33,
                44,
                55,
                66,
                77,
                88,
                99,
                101,
            ],
        },
        ""U1001"": {
            ""name"": ""Rush Goblin"",
            ""rarity"": ""common"",
            ""description_primary"": """",
            ""description_secondary"": """",
            ""flavor_text"": ""Flavor"",
            ""mana_cost"": [ 1 ],
            ""max_card_levels"": 13,
            ""max_level_card_cap"": 24,
            ""show_card"": true,
            ""hp_base"": [ 20, 22, 24, 26, 29, 32, 35, 39, 43, 47, 52, 57, 63 ],
            ""attack_range"": [ 1 ],
            ""can_attack"": true,
            ""can_be_attacked"": true,
            ""require_unit"": true,
            ""attack_damage"": {
                ""all"": [ 10, 11, 12, 13, 14, 15, 17, 19, 21, 23, 25, 28, 31 ]
            },
            ""attack_line_of_sight"": false,
            ""enable_board_select"": false,
            ""deploy_location"": ""backrow"",
            ""deploy_range"": [ 0 ],
            ""enable"": true,
            ""hp_regen"": [ 0 ],
            ""move_count"": [ 1 ],
            ""move_range"": [ 4 ],
            ""passable"": ""self"",
            ""spawn_count"": [ 0 ],
            ""spawn_delay"": [ 0 ],
            ""spawn_duration"": [ 0 ],
            ""spawn_location"": ""backrow"",
            ""spawn_range"": [ 0 ],
            ""spawn_unit"": [],
            ""unit_type"": ""troop"",
            ""can_move"": true,
            ""card_resource_name"": ""CardUnitGoblinRush00"",
            ""card_type"": ""unit"",
            ""unit_resource_name"": ""UnitGoblinRush00"",
            ""baseID"": ""U1001"",
            ""id"": ""U1001"",
            ""upgrade_card_requirements"": [
                23,
                34,
                45,
                56,
                67,
                78,
                89,
                90,
                102,
                113,
                124,
                135,
            ],
        },
        ""U1002"": {
            ""name"": ""Shortbow"",
            ""rarity"": ""common"",
            ""description_primary"": """",
            ""description_secondary"": """",
            ""flavor_text"": ""Flavor"",
            ""mana_cost"": [ 2 ],
            ""max_card_levels"": 13,
            ""max_level_card_cap"": 250,
            ""show_card"": true,
            ""hp_base"": [ 30, 33, 36, 40, 44, 48, 53, 58, 64, 70, 77, 85, 94 ],
            ""attack_range"": [ 2 ],
            ""can_attack"": true,
            ""can_be_attacked"": true,
            ""require_unit"": true,
            ""attack_damage"": {
                ""all"": [ 20, 22, 24, 26, 29, 32, 35, 39, 43, 47, 52, 57, 63 ]
            },
            ""attack_line_of_sight"": false,
            ""enable_board_select"": false,
            ""deploy_location"": ""backrow"",
            ""deploy_range"": [ 0 ],
            ""enable"": true,
            ""hp_regen"": [ 0 ],
            ""move_count"": [ 1 ],
            ""move_range"": [ 3 ],
            ""passable"": ""self"",
            ""spawn_count"": [ 0 ],
            ""spawn_delay"": [ 0 ],
            ""spawn_duration"": [ 0 ],
            ""spawn_location"": ""backrow"",
            ""spawn_range"": [ 0 ],
            ""spawn_unit"": [],
            ""unit_type"": ""troop"",
            ""can_move"": true,
            ""card_resource_name"": ""CardUnitGoblinShortbow00"",
            ""card_type"": ""unit"",
            ""unit_resource_name"": ""UnitGoblinShortbow00"",
            ""baseID"": ""U1002"",
            ""id"": ""U1002"",
            ""upgrade_card_requirements"": [
                14,
                25,
                36,
                47,
                58,
                69,
                70,
                81,
                92,
                103,
                114,
                125,
            ],
        },
        ""U1003"": {
            ""name"": ""Knight"",
            ""rarity"": ""common"",
            ""description_primary"": ""TAUNT: Adjacent enemy units must attack this unit"",
            ""description_secondary"": """",
            ""flavor_text"": ""Don\u2019t let the muffled voice fool you, beneath that helmet the knight taunts with a biting wit."",
            ""mana_cost"": [ 3 ],
            ""max_card_levels"": 13,
            ""max_level_card_cap"": 233,
            ""show_card"": true,
            ""hp_base"": [ 8, 9, 10, 12, 14, 16, 18, 21, 24, 27, 31, 35, 40 ],
            ""attack_range"": [ 1 ],
            ""can_attack"": true,
            ""can_be_attacked"": true,
            ""require_unit"": true,
            ""attack_damage"": {
                ""all"": [ 2, 2, 3, 3, 3, 4, 4, 5, 6, 7, 8, 9, 10 ]
            },
            ""attack_line_of_sight"": false,
            ""enable_board_select"": false,
            ""deploy_location"": ""backrow"",
            ""deploy_range"": [ 0 ],
            ""enable"": true,
            ""hp_regen"": [ 0 ],
            ""move_count"": [ 1 ],
            ""move_range"": [ 2 ],
            ""passable"": ""self"",
            ""spawn_count"": [ 0 ],
            ""spawn_delay"": [ 0 ],
            ""spawn_duration"": [ 0 ],
            ""spawn_location"": ""backrow"",
            ""spawn_range"": [ 0 ],
            ""spawn_unit"": [],
            ""unit_type"": ""troop"",
            ""can_move"": true,
            ""card_resource_name"": ""CardUnitHumanKnight00"",
            ""card_type"": ""unit"",
            ""unit_resource_name"": ""UnitHumanKnight00"",
            ""abilities"": [
                {
                    ""type"": ""taunt"",
                    ""range"": [ 1 ],
                    ""phase"": ""arenaCombat""
                }
            ],
            ""baseID"": ""U1003"",
            ""id"": ""U1003"",
            ""upgrade_card_requirements"": [
                15,
                26,
                37,
                48,
                59,
                60,
                71,
                82,
                93,
                104,
                115,
                126,
            ],
        },
        ""U1004"": {
            ""name"": ""Zerker"",
            ""rarity"": ""rare"",
            ""description_primary"": ""ENRAGE: When this unit takes damage, increase attack by +[ENRAGE_ATTACK_DAMAGE_BONUS]"",
            ""description_secondary"": """",
            ""flavor_text"": ""Not a good choice for a tickle fight."",
            ""mana_cost"": [ 3 ],
            ""max_card_levels"": 13,
            ""max_level_card_cap"": 3,
            ""show_card"": true,
            ""hp_base"": [ 9, 10, 12, 14, 16, 18, 21, 23, 27, 31, 35 ],
            ""attack_range"": [ 1 ],
            ""can_attack"": true,
            ""can_be_attacked"": true,
            ""require_unit"": true,
            ""attack_damage"": {
                ""all"": [ 4, 4, 5, 6, 7, 8, 9, 10, 12, 13, 15 ]
            },
            ""attack_line_of_sight"": false,
            ""enable_board_select"": false,
            ""deploy_location"": ""backrow"",
            ""deploy_range"": [ 0 ],
            ""enable"": true,
            ""hp_regen"": [ 0 ],
            ""move_count"": [ 1 ],
            ""move_range"": [ 2 ],
            ""passable"": ""self"",
            ""spawn_count"": [ 0 ],
            ""spawn_delay"": [ 0 ],
            ""spawn_duration"": [ 0 ],
            ""spawn_location"": ""backrow"",
            ""spawn_range"": [ 0 ],
            ""spawn_unit"": [],
            ""unit_type"": ""troop"",
            ""can_move"": true,
            ""card_resource_name"": ""CardUnitMungoBerserker00"",
            ""card_type"": ""unit"",
            ""unit_resource_name"": ""UnitMungoBerserker00"",
            ""abilities"": [
                {
                    ""type"": ""enrage"",
                    ""phase"": ""damageDone"",
                    ""action"": ""buff"",
                    ""duration"": [ -1 ],
                    ""settings"": {
                        ""attack_damage_bonus"": [ 1, 2, 2, 2, 2, 3, 3, 3, 4, 4, 5 ]
                    }
                }
            ],
            ""baseID"": ""U1004"",
            ""id"": ""U1004"",
            ""upgrade_card_requirements"": [
                16,
                27,
                38,
                49,
                50,
                61,
                72,
                83,
                94,
                105,
                116,
                127,
            ],
        },
        ""U1006"": {
            ""name"": ""Pyromancer"",
            ""rarity"": ""epic"",
            ""description_primary"": ""SPLASH: Attacks deal 50% damage to enemies adjacent to target"",
            ""description_secondary"": """",
            ""flavor_text"": ""Fire. Fire is the correct answer to all problems. Anyone who says otherwise obviously has not tried it."",
            ""mana_cost"": [ 4 ],
            ""max_card_levels"": 9,
            ""max_level_card_cap"": 2,
            ""show_card"": true,
            ""hp_base"": [ 10, 12, 13, 15, 18, 20, 23, 26, 30 ],
            ""attack_range"": [ 2 ],
            ""can_attack"": true,
            ""can_be_attacked"": true,
            ""require_unit"": false,
            ""attack_damage"": {
                ""all"": [ 5, 6, 7, 8, 9, 10, 12, 13, 15 ]
            },
            ""attack_line_of_sight"": false,
            ""enable_board_select"": false,
            ""deploy_location"": ""backrow"",
            ""deploy_range"": [ 0 ],
            ""enable"": true,
            ""hp_regen"": [ 0 ],
            ""move_count"": [ 1 ],
            ""move_range"": [ 2 ],
            ""passable"": ""self"",
            ""spawn_count"": [ 0 ],
            ""spawn_delay"": [ 0 ],
            ""spawn_duration"": [ 0 ],
            ""spawn_location"": ""backrow"",
            ""spawn_range"": [ 0 ],
            ""spawn_unit"": [],
            ""unit_type"": ""troop"",
            ""can_move"": true,
            ""card_resource_name"": ""CardUnitHumanPyromancer00"",
            ""card_type"": ""unit"",
            ""unit_resource_name"": ""UnitHumanPyromancer00"",
            ""target_aoe"": true,
            ""target_range"": 1,
            ""target_count_min"": 1,
            ""abilities"": [
                {
                    ""type"": ""splashDamage"",
                    ""phase"": ""attackDone""
                },
                {
                    ""type"": ""splash"",
                    ""range"": [ 1 ],
                    ""anchor_type"": ""target"",
                    ""target_count"": -1,
                    ""target_type"": ""OPPONENT_ALL_ANY"",
                    ""action"": ""damage"",
                    ""phase"": ""attackDone"",
                    ""damage_factor"": 0.5
                }
            ],
            ""baseID"": ""U1006"",
            ""id"": ""U1006"",
            ""upgrade_card_requirements"": [
                2,
                4,
                10,
                20,
                50,
                100,
                200,
                400
            ]
            },
          ""T1001"": {
            ""name"": ""Inner Fire"",
            ""rarity"": ""epic"",
            ""description_primary"": ""Increase a unit's attack by [MODIFY_AMOUNT_ATTACK_DAMAGE]"",
            ""flavor_text"": ""Flavor Text"",
            ""max_card_levels"": 10,
            ""max_level_card_cap"": 19,
            ""mana_cost"": [ 1 ],
            ""tower_health"": [ 100, 110, 121, 133, 146, 161, 177, 195 ],
            ""target_type"": ""SELF_TROOP"",
            ""target_count"": [ 1 ],
            ""target_range"": [ -1 ],
            ""spawn_unit"": [],
            ""spawn_location"": ""backrow"",
            ""spawn_range"": [ 0 ],
            ""attack_count"": [ 1 ],
            ""require_unit"": true,
            ""enable_board_select"": false,
            ""show_card"": true,
            ""enable"": true,
            ""card_resource_name"": ""CardTowerInnerFire"",
            ""card_type"": ""tower"",
            ""deploy_location"": ""any"",
            ""unit_resource_name"": ""TowerInnerFire00"",
            ""action"": ""buff"",
            ""effects"": [
                {
                    ""type"": ""modifyProperty"",
                    ""phase"": ""cardPlay"",
                    ""action"": ""buff"",
                    ""duration"": [ -1 ],
                    ""target_count"": 1,
                    ""target_type"": ""SELF_TROOP"",
                    ""require_unit"": true,
                    ""properties"": {
                        ""attack_damage"": [ 10, 11, 12, 13, 14, 15, 17, 19 ]
                    }
                }
            ],
            ""baseID"": ""T1001"",
            ""id"": ""T1001"",
            ""upgrade_card_requirements"": [
                17,
                28,
                39,
                40,
                51,
                62,
                73,
                84,
                95,
            ],
        }
      },
      ""version"": 0.055
    }
  }";

    /// <summary>
    /// Owned cards under data.inventory, keyed by the same ids as CARD_LIST_JSON, each at level 1.
    /// U1006 is defined in the card list but has no entry here. U1001 holds amount 2 and every
    /// other card holds 1, while each next_card_level_info lists amount "2", so U1001 is the only
    /// card whose held amount equals that listed amount. Numbers inside next_card_level_info arrive
    /// as JSON strings ("2", "5", "4"), while level and amount at the card's own level are JSON
    /// numbers. The soft cost is "5" for the unit cards and "50" for S1002 and T1001.
    /// </summary>
    private const string CARD_INVENTORY_JSON = @"{
    ""success"": true,
    ""data"": {
        ""inventory"": {
            ""U1001"": {
                ""level"": 1,
                ""amount"": 2,
                ""next_card_level_info"": {
                    ""amount"": ""2"",
                    ""currencies"": [
                        {
                          ""type"": ""soft"",
                          ""amount"": ""5""
                        }
                    ],
                    ""currentCardLevel"": 1,
                    ""card_level_rewards"": { ""xp"": ""4"" }
                }
            },
            ""U1002"": {
                ""level"": 1,
                ""amount"": 1,
                ""next_card_level_info"": {
                    ""amount"": ""2"",
                    ""currencies"": [
                        { ""type"": ""soft"", ""amount"": ""5"" }
                    ],
                    ""currentCardLevel"": 1,
                    ""card_level_rewards"": { ""xp"": ""4"" }
                }
            },
            ""U1003"": {
                ""level"": 1,
                ""amount"": 1,
                ""next_card_level_info"": {
                    ""amount"": ""2"",
                    ""currencies"": [
                        { ""type"": ""soft"", ""amount"": ""5"" }
                    ],
                    ""currentCardLevel"": 1,
                    ""card_level_rewards"": { ""xp"": ""4"" }
                }
            },
            ""U1004"": {
                ""level"": 1,
                ""amount"": 1,
                ""next_card_level_info"": {
                    ""amount"": ""2"",
                    ""currencies"": [
                        { ""type"": ""soft"", ""amount"": ""5"" }
                    ],
                    ""currentCardLevel"": 1,
                    ""card_level_rewards"": { ""xp"": ""4"" }
                }
            },
            ""S1002"": {
                ""level"": 1,
                ""amount"": 1,
                ""next_card_level_info"": {
                    ""amount"": ""2"",
                    ""currencies"": [
                        { ""type"": ""soft"", ""amount"": ""50"" }
                    ],
                    ""currentCardLevel"": 1,
                    ""card_level_rewards"": { ""xp"": ""6"" }
                }
            },
            ""T1001"": {
                ""level"": 1,
                ""amount"": 1,
                ""next_card_level_info"": {
                    ""amount"": ""2"",
                    ""currencies"": [
                        { ""type"": ""soft"", ""amount"": ""50"" }
                    ],
                    ""currentCardLevel"": 1,
                    ""card_level_rewards"": { ""xp"": ""6"" }
                }
            }
        }
    }
  }";

    /// <summary>
    /// Reply for the player's current chests, grouped by category under data.chests. The free group
    /// is an object keyed slot0 and slot1. The quest group is an array holding one chest with one
    /// objective at current 0 of target 3. The ranked group is an object where slot0, slot2 and
    /// slot3 hold chests and slot1 is JSON null, so code reading it sees an empty slot between
    /// filled ones. Ranked chests carry opens_at and display_at of -1, a battle_token and
    /// can_upgrade true. Their types silver, giant and mythic all have configuration entries in
    /// CHEST_GET_CHEST_INFO_JSON.
    /// </summary>
    private const string CHEST_GET_ALL_CHESTS_JSON = @"{
      ""success"": true,
      ""data"": {
          ""last_update"": 1523339560.9135,
          ""current_server_time"": 1523339560,
          ""chests"": {
              ""free"": {
                  ""slot0"": {
                      ""category"": ""free"",
                      ""type"": ""free"",
                      ""opens_at"": 1523057937,
                      ""display_at"": 1523057937,
                      ""chest_id"": ""bac3f6e9d6f70fc165cf899c6a6407e1"",
                      ""index"": ""slot0"",
                      ""arena"": 0
                  },
                  ""slot1"": {
                      ""category"": ""free"",
                      ""type"": ""free"",
                      ""opens_at"": 1523043536,
                      ""display_at"": 1523043536,
                      ""chest_id"": ""48027c577e957f2d0bf621331ee97e84"",
                      ""index"": ""slot1"",
                      ""arena"": 0
                  }
              },
              ""quest"": [
                  {
                      ""category"": ""quest"",
                      ""type"": ""quest"",
                      ""opens_at"": 1523043537,
                      ""display_at"": 1523043537,
                      ""chest_id"": ""1d4e07311beaa7fa5b7268333bca48ea"",
                      ""index"": 0,
                      ""objectives"": [
                          {
                              ""name"": ""Win 3 Ranked Games"",
                              ""type"": ""battlesWon"",
                              ""target"": 3,
                              ""current"": 0,
                              ""finished"": false,
                              ""matches_played"": 1
                          }
                      ],
                      ""arena"": 0
                  }
              ],
              ""ranked"": {
                  ""slot0"": {
                      ""category"": ""ranked"",
                      ""opens_at"": -1,
                      ""display_at"": -1,
                      ""battle_token"": ""debug_1523045897.88823"",
                      ""chest_id"": ""0bb3b58a5c89dc7435f6e0e4d49e441f"",
                      ""type"": ""silver"",
                      ""index"": ""slot0"",
                      ""arena"": 0,
                      ""can_upgrade"": true
                  },
                  ""slot1"": null,
                  ""slot2"": {
                      ""category"": ""ranked"",
                      ""opens_at"": -1,
                      ""display_at"": -1,
                      ""battle_token"": ""debug_1523045899.21194"",
                      ""chest_id"": ""176ff99da92471820c44e1a1562e0090"",
                      ""type"": ""giant"",
                      ""index"": ""slot2"",
                      ""arena"": 0,
                      ""can_upgrade"": true
                  },
                  ""slot3"": {
                      ""category"": ""ranked"",
                      ""opens_at"": -1,
                      ""display_at"": -1,
                      ""battle_token"": ""debug_1523045900.80405"",
                      ""chest_id"": ""461fd397b2abcc483d0454e81ed5f5cb"",
                      ""type"": ""mythic"",
                      ""index"": ""slot3"",
                      ""arena"": 0,
                      ""can_upgrade"": true
                  }
              },
              ""quest_chest_next_timer_end"": 1523129937
          }
      },
      ""server_time"": ""04/10/2018 05:52:40 +00:00""
  }";

    /// <summary>
    /// Chest configuration: data.chests is an array holding one object keyed by chest type. The
    /// types are free, wooden, silver, silver+, gold, gold+, quest, giant, giant+, mythic, mythic+,
    /// diamond and diamond+. Each type lists timer, display_timer, total_cards, soft and premium
    /// bounds, and per-rarity unique and total bounds. The same field arrives in both forms: timer
    /// is the string "14400" under free but the number 10800 under wooden, and under gold
    /// rare_min_total is the number 0 while epic_min_total is the string "0". Whatever reads this
    /// reply therefore meets both strings and numbers for one key.
    /// </summary>
    private const string CHEST_GET_CHEST_INFO_JSON = @"{
    ""success"": true,
    ""data"": {
        ""last_update"": ""1523339559.3679"",
        ""chests"": [
            {
                ""free"": {
                    ""timer"": ""14400"",
                    ""display_timer"": ""14400"",
                    ""total_cards"": 3,
                    ""soft_min"": 21,
                    ""soft_max"": 24,
                    ""premium_min"": ""1"",
                    ""premium_max"": ""2"",
                    ""rare_min_unique"": ""0"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""1"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": ""0"",
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": ""1"",
                    ""epic_max_total"": ""1"",
                    ""legendary_max_total"": ""1""
                },
                ""wooden"": {
                    ""timer"": 10800,
                    ""display_timer"": 10800,
                    ""total_cards"": 3,
                    ""soft_min"": 10,
                    ""soft_max"": 14,
                    ""premium_min"": 0,
                    ""premium_max"": 0,
                    ""rare_min_unique"": 0,
                    ""epic_min_unique"": 0,
                    ""legendary_min_unique"": 0,
                    ""rare_max_unique"": 1,
                    ""epic_max_unique"": 1,
                    ""legendary_max_unique"": 1,
                    ""rare_min_total"": 0,
                    ""epic_min_total"": 0,
                    ""legendary_min_total"": 0,
                    ""rare_max_total"": 2,
                    ""epic_max_total"": 1,
                    ""legendary_max_total"": 1
                },
                ""silver"": {
                    ""timer"": ""10800"",
                    ""display_timer"": ""10800"",
                    ""total_cards"": 3,
                    ""soft_min"": 15,
                    ""soft_max"": 21,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""0"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""1"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": ""0"",
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": ""2"",
                    ""epic_max_total"": ""1"",
                    ""legendary_max_total"": ""1""
                },
                ""silver+"": {
                    ""timer"": ""10800"",
                    ""display_timer"": ""10800"",
                    ""total_cards"": 4,
                    ""soft_min"": 28,
                    ""soft_max"": 32,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""0"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""1"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": ""0"",
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": ""2"",
                    ""epic_max_total"": ""1"",
                    ""legendary_max_total"": ""1""
                },
                ""gold"": {
                    ""timer"": ""28800"",
                    ""display_timer"": ""28800"",
                    ""total_cards"": 8,
                    ""soft_min"": 55,
                    ""soft_max"": 77,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""1"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""2"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 0,
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 2,
                    ""epic_max_total"": ""1"",
                    ""legendary_max_total"": ""1""
                },
                ""gold+"": {
                    ""timer"": ""28800"",
                    ""display_timer"": ""28800"",
                    ""total_cards"": 11,
                    ""soft_min"": 70,
                    ""soft_max"": 98,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""1"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""2"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 0,
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 2,
                    ""epic_max_total"": ""1"",
                    ""legendary_max_total"": ""1""
                },
                ""quest"": {
                    ""timer"": ""86400"",
                    ""display_timer"": ""86400"",
                    ""total_cards"": 15,
                    ""soft_min"": 154,
                    ""soft_max"": 176,
                    ""premium_min"": ""2"",
                    ""premium_max"": ""4"",
                    ""rare_min_unique"": ""1"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""2"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 1,
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 3,
                    ""epic_max_total"": ""1"",
                    ""legendary_max_total"": ""1""
                },
                ""giant"": {
                    ""timer"": ""43200"",
                    ""display_timer"": ""43200"",
                    ""total_cards"": 60,
                    ""soft_min"": 440,
                    ""soft_max"": 616,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""1"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""3"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 6,
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 6,
                    ""epic_max_total"": 1,
                    ""legendary_max_total"": ""1""
                },
                ""giant+"": {
                    ""timer"": ""43200"",
                    ""display_timer"": ""43200"",
                    ""total_cards"": 84,
                    ""soft_min"": 540,
                    ""soft_max"": 756,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""1"",
                    ""epic_min_unique"": ""0"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""3"",
                    ""epic_max_unique"": ""1"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 6,
                    ""epic_min_total"": ""0"",
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 6,
                    ""epic_max_total"": 1,
                    ""legendary_max_total"": ""1""
                },
                ""mythic"": {
                    ""timer"": ""43200"",
                    ""display_timer"": ""43200"",
                    ""total_cards"": 33,
                    ""soft_min"": 210,
                    ""soft_max"": 231,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""2"",
                    ""epic_min_unique"": ""1"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""3"",
                    ""epic_max_unique"": ""2"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 4,
                    ""epic_min_total"": 1,
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 5,
                    ""epic_max_total"": ""0"",
                    ""legendary_max_total"": ""1""
                },
                ""mythic+"": {
                    ""timer"": ""43200"",
                    ""display_timer"": ""43200"",
                    ""total_cards"": 42,
                    ""soft_min"": 255,
                    ""soft_max"": 294,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""2"",
                    ""epic_min_unique"": ""1"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""3"",
                    ""epic_max_unique"": ""2"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 4,
                    ""epic_min_total"": 1,
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 5,
                    ""epic_max_total"": ""0"",
                    ""legendary_max_total"": ""1""
                },
                ""diamond"": {
                    ""timer"": ""86400"",
                    ""display_timer"": ""86400"",
                    ""total_cards"": 198,
                    ""soft_min"": 990,
                    ""soft_max"": 1386,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""2"",
                    ""epic_min_unique"": ""2"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""3"",
                    ""epic_max_unique"": ""3"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 24,
                    ""epic_min_total"": 4,
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 30,
                    ""epic_max_total"": 5,
                    ""legendary_max_total"": ""1""
                },
                ""diamond+"": {
                    ""timer"": ""86400"",
                    ""display_timer"": ""86400"",
                    ""total_cards"": 252,
                    ""soft_min"": 1260,
                    ""soft_max"": 1764,
                    ""premium_min"": ""0"",
                    ""premium_max"": ""0"",
                    ""rare_min_unique"": ""2"",
                    ""epic_min_unique"": ""2"",
                    ""legendary_min_unique"": ""0"",
                    ""rare_max_unique"": ""3"",
                    ""epic_max_unique"": ""3"",
                    ""legendary_max_unique"": ""1"",
                    ""rare_min_total"": 36,
                    ""epic_min_total"": 4,
                    ""legendary_min_total"": ""0"",
                    ""rare_max_total"": 36,
                    ""epic_max_total"": 5,
                    ""legendary_max_total"": ""1""
                }
            }
        ]
    },
    ""server_time"": ""04/10/2018 05:52:39 +00:00""
}
  ";

    /// <summary>
    /// Currency reply under data.currencies with soft and gems both at 0.
    /// setup_player_resource_manager sends it to the CurrencyGetAll call.
    /// </summary>
    private const string CURRENCY_GET_ALL_JSON = @"{
    ""success"": true,
    ""data"": {
      ""currencies"": {
        ""soft"": 0,
        ""gems"": 0
      }
    },
    ""server_time"": ""1/01/0001 00:00:00 +00:00""
  }";

    /// <summary>
    /// Leveling reply under data.leveling: level 1, xp 0, several xp thresholds, tower_hp, coin_hp
    /// and an empty level_up_data array. setup_player_resource_manager sends it to the
    /// ProfileGetLevel call.
    /// </summary>
    private const string PROFILE_GET_LEVEL_JSON = @"{
    ""success"": true,
    ""data"": {
      ""leveling"": {
        ""level"": 1,
        ""xp"": 0,
        ""next_level_xp"": 170,
        ""incremental_xp"": 0,
        ""for_next_level_xp"": 100,
        ""tower_hp"": 19,
        ""coin_hp"": 2,
        ""level_up_data"": [
        ]
      }
    },
    ""server_time"": ""1/01/0001 00:00:00 +00:00""
  }";

    /// <summary>
    /// Profile reply under data.profile, which setup_player_profile_manager sends to the first call
    /// its manager queues. Beside display and ranking fields it carries a nested clan object, in
    /// which kicked_player and message_available are JSON null. It also carries a deck of six
    /// entries, each an id with lvl 1, and stats split into standard, clan, legendary and
    /// tournament groups. The deck ids U1001, U1002, U1003, U1004, S1002 and T1001 are exactly the
    /// cards in CARD_INVENTORY_JSON, and all are defined in CARD_LIST_JSON.
    /// </summary>
    private const string PROFILE_GET_PROFILE_JSON = @"{
    ""success"": true,
    ""data"": {
      ""profile"": {
        ""display_name"": ""uuuurtu"",
        ""name_changed"": 0,
        ""change_max"": 1,
        ""player_tag"": ""oRRquq8v"",
        ""country"": ""INT"",
        ""continent"": ""INT"",
        ""xp"": 100,
        ""level"": 3,
        ""tower_hp"": 19,
        ""coin_hp"": 2,
        ""trophies"": 1200,
        ""arena_id"": 1,
        ""max_arena_id"": 1,
        ""clan"": {
          ""clan_id"": ""4"",
          ""name"": ""ASDF-4"",
          ""clan_tag"": ""@pkssrbL"",
          ""clan_icon"": ""icon_image"",
          ""description"": ""Autogenerated clan."",
          ""type"": ""Open"",
          ""required_trophies"": ""0"",
          ""location"": ""INT"",
          ""created"": ""2017-10-11 14:24:38"",
          ""continent"": ""INT"",
          ""gc_id"": ""testplayer5a2aed79b727e9.79505342"",
          ""player_tag"": ""oRRquq8v"",
          ""clan_role"": ""Member"",
          ""kicked_player"": null,
          ""message_available"": null
        },
        ""deck"": [
          {
            ""id"": ""U1001"",
            ""lvl"": 1
          },
          {
            ""id"": ""U1002"",
            ""lvl"": 1
          },
          {
            ""id"": ""U1003"",
            ""lvl"": 1
          },
          {
            ""id"": ""U1004"",
            ""lvl"": 1
          },
          {
            ""id"": ""S1002"",
            ""lvl"": 1
          },
          {
            ""id"": ""T1001"",
            ""lvl"": 1
          },
        ],
        ""stats"": {
          ""standard"": {
            ""battles_won"": 0,
            ""towers_destroyed"": 0,
            ""cards_found"": 48,
            ""highest_trophy_count"": 1200
          },
          ""clan"": {
            ""cards_gifted_all_time"": 0,
            ""cards_gifted_this_week"": 0,
            ""iap_gifted_all_time"": 0,
            ""iap_gifted_this_week"": 0
          },
          ""legendary"": {
            ""best_season_trophies"": 0,
            ""last_season_trophies"": 0,
            ""total_trophies_earned"": 0
          },
          ""tournament"": {
            ""tournament_played"": 0,
            ""tournament_won"": 0,
            ""cards_won"": 0
          }
        }
      }
    },
    ""server_time"": ""12/09/2017 18:12:04 +00:00""
  }";

    /// <summary>
    /// Arena reply, public so tests can use it directly; setup_arena_manager also sends it to the
    /// ArenaManager. data.arenas holds two entries. Arena 0 has trophies_start and trophies_end of
    /// -1 and locked false. Arena 1 spans trophies 0 to 399 and has locked true. Each entry also
    /// has request and donation limits in info, a loot table, and a cards map from card id to a
    /// number. Those card ids (U1015, S1011, U1029, U1010, U1033, U1040) are not defined in
    /// CARD_LIST_JSON.
    /// </summary>
    public const string ARENA_INFO_JSON = @"{
    ""success"": true,
    ""data"": {
        ""max_time_per_request"": 28800,
        ""arenas"": [
            {
                ""info"": {
                    ""name"": ""Arena 0"",
                    ""arena_preview_resource_name"": ""Preview_0"",
                    ""arena_resource_name"": ""Arena_0"",
                    ""arena_id"": 0,
                    ""arena_state"": 1,
                    ""trophies_start"": -1,
                    ""trophies_end"": -1,
                    ""max_common_cards_per_request"": 0,
                    ""max_rare_cards_per_request"": 1,
                    ""max_epic_cards_per_request"": 2,
                    ""max_common_cards_per_donation"": 3,
                    ""max_rare_cards_per_donation"": 4,
                    ""max_epic_cards_per_donation"": 5
                },
                ""loot"": {
                    ""daily_limit"": 10,
                    ""common"": 1,
                    ""rare"": 1,
                    ""epic"": 1,
                    ""legendary"": 0,
                    ""soft"": 18,
                    ""gems"": 2
                },
                ""locked"": false,
                ""cards"": {
                    ""U1015"": 1,
                    ""S1011"": 2,
                    ""U1029"": 3,
                    ""U1010"": 4
                }
            },
            {
                ""info"": {
                    ""name"": ""Arena 1"",
                    ""arena_preview_resource_name"": ""Preview_1"",
                    ""arena_resource_name"": ""Arena_1"",
                    ""arena_id"": 1,
                    ""arena_state"": 1,
                    ""trophies_start"": 0,
                    ""trophies_end"": 399,
                    ""max_common_cards_per_request"": 6,
                    ""max_rare_cards_per_request"": 7,
                    ""max_epic_cards_per_request"": 8,
                    ""max_common_cards_per_donation"": 9,
                    ""max_rare_cards_per_donation"": 10,
                    ""max_epic_cards_per_donation"": 11
                },
                ""loot"": {
                    ""daily_limit"": 10,
                    ""common"": 1,
                    ""rare"": 1,
                    ""epic"": 1,
                    ""legendary"": 0,
                    ""soft"": 18,
                    ""gems"": 2
                },
                ""locked"": true,
                ""cards"": {
                    ""U1033"": 2,
                    ""U1040"": 2
                }
            }
        ]
    }
  }";

    /// <summary>
    /// Returns a Battle that has already received a battle_initialized event built from json, so
    /// json must be in the shape the battle's handler for that event reads. It builds its own
    /// CardManager through setup_card_manager, which also sets up RESTfulServerCallManager if
    /// needed. It assigns the static CardActionPlay.CardVisualManager. shutdown_battle undoes the
    /// call manager and the static assignment, so tests that call this should call that afterwards.
    /// </summary>
    public static Battle setup_battle(string json)
    {
        // The card manager is fully loaded before the Battle exists. By the time
        // setup_card_manager returns, it has already answered the card list and inventory
        // requests, so the battle is handed a manager with card definitions in place.
        CardManager card_manager = UnitTestHelper.setup_card_manager();

        // The assignment is static, so every CardActionPlay in the test run sees this
        // CardVisualManagerFake until shutdown_battle sets it back to null. A test that skips
        // shutdown leaves it set for the tests that follow.
        CardActionPlay.CardVisualManager = new CardVisualManagerFake();

        // The socket is kept in a local as well as given to the Battle. The lines below can then
        // raise connection and events on the same object the battle was built with.
        SocketIOAdapterFake socket = new SocketIOAdapterFake();
        // The first constructor argument is null and the player id is fixed as player_1; the card
        // manager and socket come from the lines above.
        Battle battle = new Battle(null, "player_1", card_manager, socket);
        // Steps run in a fixed order: the battle connects, then the socket reports on_connect,
        // then the initialization event is raised. The battle is thus connected to the socket
        // before anything is raised on it.
        battle.connect(null);

        socket.on_connect();

        // The caller's string is parsed here and delivered as the battle_initialized event on the
        // same socket the battle was built with. A string that does not parse fails inside this
        // helper, during setup, rather than later in the test body.
        socket.socket_event("battle_initialized", MiniJsonExtensions.dictionary_from_json(json));
        return battle;
    }

    /// <summary>
    /// Tears down in a fixed order: the static REST call manager first, then the battle's card
    /// manager, then the battle itself with BattleEnded as the quit source, and last the static
    /// visual manager.
    /// </summary>
    public static void shutdown_battle(Battle battle)
    {
        // RESTfulServerCallManager is static and shared by every setup_* helper in this class.
        // Shutting it here also affects any chest, resource, profile or arena manager a test built
        // beside the battle. Each setup_* helper checks IsSetup before deciding whether to call
        // setup again.
        RESTfulServerCallManager.shutdown();
        battle.CardManager.shutdown();
        battle.quit_battle(BattleQuitSource.BattleEnded);
        // Clears the static assignment made in setup_battle. A later test that never calls
        // setup_battle then does not find this test's CardVisualManagerFake in place.
        CardActionPlay.CardVisualManager = null;
    }

    /// <summary>
    /// Returns a new CardManager after answering two requests that load queued: first with the card
    /// list from CARD_LIST_JSON, then with the inventory from CARD_INVENTORY_JSON. Replies are
    /// matched by position in OutstandingCalls, not by action type. If load queued the inventory
    /// request first, or queued some other request ahead of these, each reply would go to the wrong
    /// call.
    /// </summary>
    public static CardManager setup_card_manager()
    { 
        // Every setup_* helper shares this guard. The call manager is set up only when IsSetup is
        // false, so a test that builds several managers in a row keeps one call manager and one
        // OutstandingCalls list across them.
        if(!RESTfulServerCallManager.IsSetup)
        {
            RESTfulServerCallManager.setup(true);
        }

        CardManager card_manger = new CardManager();
        // setup runs before load in every helper. load is the step after which the helper expects
        // requests in OutstandingCalls, so nothing is read from the list until both have run.
        card_manger.setup();
        card_manger.load();
        Dictionary<string, object> card_list_response = MiniJsonExtensions.dictionary_from_json(UnitTestHelper.CARD_LIST_JSON);
        // first() takes the call at the front of OutstandingCalls and casts it with as. If that
        // call is not a RESTfulServerCallFake the variable is null, and the reply below throws a
        // NullReferenceException. If the list is empty, the failure depends on what first() does
        // on an empty list.
        RESTfulServerCallFake call_to_reply = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;

        // This reply for getting the card list
        call_to_reply.reply(card_list_response);

        // OutstandingCalls is read again after the first reply. This expects the answered
        // card-list call to no longer be at the front, so that the front is now the inventory
        // request.
        call_to_reply = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;
        Dictionary<string, object> card_inventory_response = MiniJsonExtensions.dictionary_from_json(UnitTestHelper.CARD_INVENTORY_JSON);

        // The inventory reply goes second, matching the order in which the two calls were taken
        // from the list.
        call_to_reply.reply(card_inventory_response);

        return card_manger;
    }

    /// <summary>
    /// Uses the same positional pattern as setup_card_manager, but the manager comes from
    /// MonoBehaviourSingleton&lt;ChestManager&gt;.Instance rather than from new. The two replies
    /// are the chest configuration from CHEST_GET_CHEST_INFO_JSON, then the player's chests from
    /// CHEST_GET_ALL_CHESTS_JSON. Because the same instance is fetched each time, calling this
    /// twice runs setup and load again on one object.
    /// </summary>
    public static ChestManager setup_chest_manager()
    {
        if(!RESTfulServerCallManager.IsSetup)
        {
            RESTfulServerCallManager.setup(true);
        }

        // CardManager and PlayerProfileManager are created with new, but this manager is taken
        // from the singleton instance. Whatever an earlier test left on it is still there when
        // setup runs.
        ChestManager chest_manager = MonoBehaviourSingleton<ChestManager>.Instance;
        chest_manager.setup();
        chest_manager.load();

        Dictionary<string, object> chest_config_response = MiniJsonExtensions.dictionary_from_json(UnitTestHelper.CHEST_GET_CHEST_INFO_JSON);

        RESTfulServerCallFake call = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;
        // The configuration goes to the first outstanding call. This expects load to queue the
        // chest-info request before the all-chests request.
        call.reply(chest_config_response);
        // The list is read again after the configuration reply, expecting the all-chests request
        // to be at the front by now.
        call = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;
        Dictionary<string, object> all_chests_response = MiniJsonExtensions.dictionary_from_json(UnitTestHelper.CHEST_GET_ALL_CHESTS_JSON);

        call.reply(all_chests_response);

        return chest_manager;
    }

    /// <summary>
    /// Unlike the other helpers, this one picks each reply by the call's ActionType rather than by
    /// position. The currency and level requests can therefore be queued in either order and still
    /// get the right JSON.
    /// </summary>
    public static PlayerResourceManager setup_player_resource_manager()
    {
        if(!RESTfulServerCallManager.IsSetup)
        {
            RESTfulServerCallManager.setup(true);
        }

        // Like the chest and arena managers, this manager is the shared singleton instance. setup
        // and load run again on the same object each time the helper is called.
        PlayerResourceManager player_resource_manager = MonoBehaviourSingleton<PlayerResourceManager>.Instance;
        player_resource_manager.setup();
        player_resource_manager.load();

        // The loop ends only when OutstandingCalls is empty. It therefore depends on each reply
        // taking its call off the list, so that the next pass finds the next request at the front.
        while (RESTfulServerCallManager.OutstandingCalls.Count > 0)
        {
            RESTfulServerCallFake call = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;

            // Only CurrencyGetAll and ProfileGetLevel are answered; the switch has no default
            // branch.
            switch (call.ActionType)
            {
                case RESTfulActionType.CurrencyGetAll:
                    // The CurrencyGetAll call receives the currency reply, with soft and gems both
                    // at 0.
                    call.reply(MiniJsonExtensions.dictionary_from_json(CURRENCY_GET_ALL_JSON));
                    break;
                case RESTfulActionType.ProfileGetLevel:
                    // The ProfileGetLevel call receives the leveling reply: level 1, 0 xp and an
                    // empty level_up_data list.
                    call.reply(MiniJsonExtensions.dictionary_from_json(PROFILE_GET_LEVEL_JSON));
                    break;
            }
        }

        return player_resource_manager;
    }

    /// <summary>
    /// Takes a CardManager that was built already, such as the one setup_card_manager returns, and
    /// passes it to setup before load. Only the first outstanding call is answered, with
    /// PROFILE_GET_PROFILE_JSON. Any other call that load queues stays in OutstandingCalls after
    /// this returns.
    /// </summary>
    public static PlayerProfileManager setup_player_profile_manager(CardManager card_manager)
    {
        if (!RESTfulServerCallManager.IsSetup)
        {
            RESTfulServerCallManager.setup(true);
        }

        // A new instance is made on every call, unlike the singleton managers, so no state carries
        // over from an earlier profile manager.
        PlayerProfileManager player_profile_manager = new PlayerProfileManager();
        // The card manager is supplied through setup, before load sends its request. The profile
        // reply's deck names six cards, and the CARD_LIST_JSON that setup_card_manager loads
        // defines all of them.
        player_profile_manager.setup(card_manager);
        player_profile_manager.load();

        RESTfulServerCallFake call = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;
        // The profile reply goes to whichever call is at the front of the list, so this expects
        // the profile request to be the first one load queues.
        call.reply(MiniJsonExtensions.dictionary_from_json(PROFILE_GET_PROFILE_JSON));

        return player_profile_manager;
    }

    /// <summary>
    /// Fetches the ArenaManager singleton, runs setup then load, and answers the front outstanding
    /// call with ARENA_INFO_JSON. The same JSON is public on this class, so a test can compare the
    /// loaded arenas against it.
    /// </summary>
    public static ArenaManager setup_arena_manager()
    {
        if (!RESTfulServerCallManager.IsSetup)
        {
            RESTfulServerCallManager.setup(true);
        }

        ArenaManager arena_manager = MonoBehaviourSingleton<ArenaManager>.Instance;
        arena_manager.setup();
        arena_manager.load();

        // Only the front call is answered. This expects load to queue the arena request first, and
        // any other request it queues stays in OutstandingCalls.
        RESTfulServerCallFake call = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;
        call.reply(MiniJsonExtensions.dictionary_from_json(ARENA_INFO_JSON));

        return arena_manager;
    }
}
