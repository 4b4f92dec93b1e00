/*
 * Drives a Battle end to end against SocketIOAdapterFake. Each test builds battle state by feeding
 * canned JSON server events through socket_event, then calls Battle commands such as attack_unit,
 * move_unit, play_card, end_turn and send_emote, and checks the returned PlayerActionError, the
 * BattleState and the exposed properties. Outgoing traffic is captured through the adapter's
 * static emit event into m_last_socket_message, and every static Battle event is routed into a
 * private listener that records flags and last values in fields. setup creates a fresh Battle and
 * subscribes the listeners, and shutdown quits the battle and removes them. The helpers
 * init_battle, set_battle_state and begin_turn move a battle forward in a fixed order: connect,
 * on_connect, battle_initialized, player_ready_complete, then game_state or turn_begin.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitTestBattle : UnitTest.TestCase {

  /// <summary>
  /// Payload for battle_initialized and battle_reconnect. It sets game version 1, round 0 and
  /// active_player_id player_1, and places one tower per player: unit 2 on tile 7 owned by player_1
  /// and unit 3 on tile 27 owned by player_2, each at 28 of 28 hp. player_1 starts with mana 1 and
  /// board_side right. After this payload the tests expect IsBoardInverted to be true,
  /// GameStateVersion to read 1 and PlayerActive to be the local player. test_turn_timeout reads
  /// the mana 1 back as ManaCurrent straight after init_battle.
  /// </summary>
  private const string BATTLE_INITIALIZED_JSON = @"{
    ""data"": {
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""board_side"": ""right"",
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""board_side"": ""left"",
        }
      },
      ""game"": {
        ""version"": 1,
        ""active_player_id"": ""player_1"",
        ""round"" : 0,
        ""board"" : {
          ""arena_id"": 1,
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      }
    }
  }";

  /// <summary>
  /// Server message for battle_over that names player_1 as winner_id and player_2 as loser_id. The
  /// Battle is built with LOCAL_BATTLE_ID player_1, so test_battle_over expects
  /// on_battle_over_listener to receive the local BattlePlayer as winner. The assertions read only
  /// that outcome; the envelope fields around data (player_id, name, err, latency_ms) are not
  /// checked.
  /// </summary>
  private const string BATTLE_OVER_JSON = @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": """",
    ""socket_event_id"": """",
    ""request"": { },
    ""name"": ""battle_over"",
    ""message"": null,
    ""data"": {
        ""results"": {
            ""loser_id"": ""player_2"",
            ""winner_id"": ""player_1"",
            ""battle_duration"": 410,
            ""battle_last_round"": 3,
            ""matched_on_rule"": null
        }
    },
    ""err"": null,
    ""latency_ms"": 9,
    ""datetime"": ""2017-10-10T18:52:07.371Z""
  }";

  /// <summary>
  /// Payload for cancel_match. test_cancel_match asserts only that this event makes the battle
  /// raise its quit event with BattleQuitSource.MatchCanceled, so none of the fields here are read
  /// by an assertion.
  /// </summary>
  private const string CANCEL_MATCH_JSON = @"{
    ""_type"": 9999,
    ""_type_name"": ""INVALID"",
    ""request"": null,
    ""latency_ms"": 261,
    ""datetime"": ""2017-10-09T22:03:24.632Z""
  }";

  /// <summary>
  /// Server reply for card_play_complete after the local player plays U1002 at level 1 on tile 2.
  /// The request echoes base_id, card_level and positions [2], the same values play_card emits. The
  /// board now holds the new unit 4 on tile 2 beside both towers, and game version is 3. The events
  /// list holds card_play (event_id 6) and unitSpawn, whose parent_id 6 ties it to that play.
  /// test_play_card expects two actions queued afterwards, one for each of these two events.
  /// test_preview reuses this reply with its request fields edited.
  /// </summary>
  private const string CARD_PLAY_JSON = @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": ""player_1"",
    ""socket_event_id"": ""player_1_5"",
    ""request"": {
        ""base_id"": ""U1002"",
        ""card_level"": 1,
        ""positions"": [
            2
        ],
        ""socket_event_id"": ""player_1_5"",
        ""handler_name"": ""cardPlay"",
        ""complete_handler_name"": ""cardPlayComplete""
    },
    ""name"": ""card_play_complete"",
    ""message"": null,
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 88,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": true
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": true
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 3,
            ""pause_game"": false,
            ""round"": 0,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": false,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 523922,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 2,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 4,
                            ""name"": ""Deadeye"",
                            ""base_id"": ""U1002"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U1002_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 2,
                            ""hp"": 3,
                            ""max_hp"": 3,
                            ""attack_range"": 2,
                            ""orig_attack_range"": 2,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 3,
                            ""orig_move_range"": 3,
                            ""move_count"": 1,
                            ""orig_move_count"": 1,
                            ""unit_type"": 2,
                            ""valid_move_positions"": [ 0, 1, 3, 4, 5, 6, 8, 9, 11, 12, 13, 17 ],
                            ""valid_move_paths"": [
                                { ""0"": 1, ""1"": 0 },
                                { ""0"": 1 },
                                { ""0"": 3 },
                                { ""0"": 3, ""1"": 4 },
                                { ""0"": 7, ""1"": 6, ""2"": 5 },
                                { ""0"": 7, ""1"": 6 },
                                { ""0"": 7, ""1"": 8 },
                                { ""0"": 7, ""1"": 8, ""2"": 9 },
                                { ""0"": 7, ""1"": 12, ""2"": 11 },
                                { ""0"": 7, ""1"": 12 },
                                { ""0"": 7, ""1"": 12, ""2"": 13 },
                                { ""0"": 7, ""1"": 12, ""2"": 17 }
                            ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [
                                {
                                    ""attack_position"": ""27"",
                                    ""move_position"": 17
                                }
                            ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                            ""unit_resource_name"": ""UnitGoblinShortbow00"",
                            ""attack_damage"": {
                                ""values"": { ""all"": 2 },
                                ""value_bonus"": 0
                            },
                            ""goal_move_to_position"": -1
                        }
                    },
                    {
                        ""position"": 7,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        },
        ""events"": [
            {
                ""name"": ""card_play"",
                ""data"": {
                    ""id"": ""U1002_L1"",
                    ""card_id"": ""U1002"",
                    ""card_level"": 1,
                    ""positions"": [ 2 ]
                },
                ""event_id"": 6
            },
            {
                ""name"": ""unitSpawn"",
                ""parent_id"": 6,
                ""data"": {
                    ""unit_id"": 4,
                    ""lvl_id"": ""U1002_L1"",
                    ""base_id"": ""U1002"",
                    ""card_id"": ""U1002"",
                    ""level"": 1,
                    ""position"": 2,
                    ""name"": ""Deadeye"",
                    ""valid_move_positions"": [ 0, 1, 3, 4, 5, 6, 8, 9, 11, 12, 13, 17 ],
                    ""valid_attack_positions"": [ ],
                    ""valid_move_attack_positions"": [ ]
                },
                ""event_id"": 7
            }
        ]
    }
  }";

  /// <summary>
  /// Emote reply triggered_by player_2, the enemy. test_emote expects on_battle_emote_listener to
  /// fire with the enemy BattlePlayer and the emote id TEST_emote_1.
  /// </summary>
  private const string EMOTE_ENEMY_JSON = @"{
    ""data"": { ""emote"": ""TEST_emote_1"" },
    ""triggered_by"": ""player_2"",
    ""request"":{}
  }";

  /// <summary>
  /// Emote reply triggered_by player_1, the local player. send_emote has already raised the emote
  /// listener for the local player, and test_emote expects this echo to raise nothing further, so
  /// both recorders stay null.
  /// </summary>
  private const string EMOTE_LOCAL_JSON = @"{
    ""data"": { ""emote"": ""TEST_emote_1"" },
    ""triggered_by"": ""player_1"",
    ""request"":{}
  }";

  /// <summary>
  /// Minimal payload with empty data and request, used wherever only the event name matters:
  /// player_ready_complete, turn_end_paused, opponent_disconnect and opponent_reconnect. Some
  /// callers pass it as the raw string and others parse it into a dictionary first, so both
  /// socket_event overloads receive it.
  /// </summary>
  private const string EMPTY_EVENT_JSON = @"{
    ""data"": {},
    ""request"": {}
  }";

  /// <summary>
  /// Full game_state in which player_1 already has unit 4 on tile 17. The game block carries
  /// battle_type training and arena_id_override as the string 4, while board.arena_id is null.
  /// test_training expects ArenaID 4 and BattleType.Training after this state is applied, so here
  /// the 4 can only come from the override string. Apart from those two game fields the payload
  /// matches GAME_STATE_ATTACK_JSON, including version 4.
  /// </summary>
  private const string GAME_STATE_TRAINING_JSON = @"{
    ""data"": {
      ""players"": {
          ""player_1"": {
              ""id"": ""player_1"",
              ""name"": ""Player 1"",
              ""mana"": 88,
              ""has_mana_coin"": false,
              ""bonus_mana_applied"": 0,
              ""mana_hoard"": 0,
              ""board_side"": ""left"",
              ""tower_ability"": {
                  ""id"": ""T1001_L1"",
                  ""base_id"": ""T1001"",
                  ""card_name"": ""Inner Fire"",
                  ""card_level"": 1,
                  ""mana_cost"": 1,
                  ""valid_target_positions"": [ 27 ],
                  ""valid_deploy_positions"": [],
                  ""playable"": true
              },
              ""tower_attack_count"": 1,
              ""clan_name"": """",
              ""country"": ""US"",
              ""region"": ""NA"",
              ""language"": ""us-en"",
              ""true_skill"": 100,
              ""shop_booster"": 0,
              ""vip_level"": 0,
              ""daily_drop_count"": 0,
              ""game_drop_count"": 0,
              ""trophies"": 0,
              ""opponent_trophies"": 61,
              ""active_cards"": [ {}, {}, {}, {} ],
              ""mulliganed"": true
          },
          ""player_2"": {
              ""id"": ""player_2"",
              ""name"": ""Player 2"",
              ""mana"": 0,
              ""has_mana_coin"": true,
              ""bonus_mana_applied"": 0,
              ""mana_hoard"": 0,
              ""board_side"": ""right"",
              ""tower_ability"": {
                  ""id"": ""T1001_L1"",
                  ""base_id"": ""T1001"",
                  ""card_name"": ""Inner Fire"",
                  ""card_level"": 1,
                  ""mana_cost"": 1,
                  ""valid_target_positions"": [ 7 ],
                  ""valid_deploy_positions"": [],
                  ""playable"": false
              },
              ""tower_attack_count"": 1,
              ""clan_name"": """",
              ""country"": ""US"",
              ""region"": ""NA"",
              ""language"": ""us-en"",
              ""true_skill"": 131.99844554891,
              ""shop_booster"": 0,
              ""vip_level"": 0,
              ""daily_drop_count"": 0,
              ""game_drop_count"": 0,
              ""trophies"": 61,
              ""opponent_trophies"": 0
          }
      },
      ""game"": {
          ""version"": 4,
          ""pause_game"": false,
          ""arena_id_override"": ""4"",
          ""round"": 0,
          ""active_player_id"": ""player_1"",
          ""first_player_id"": ""player_1"",
          ""show_mulligan"": false,
          ""mulligan_number_of_cards"": 2,
          ""turn_timer_left"": 504170,
          ""battle_type"": ""training"",
          ""board"": {
              ""arena_id"": null,
              ""board_layout"": { ""x"": 7, ""y"": 5 },
              ""board_name"": ""Area1"",
              ""tiles"": [
                  {
                      ""position"": 7,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 2,
                          ""name"": ""Tower"",
                          ""base_id"": ""U9999"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U9999_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_1"",
                          ""position"": 7,
                          ""hp"": 28,
                          ""max_hp"": 28,
                          ""attack_range"": -1,
                          ""orig_attack_range"": -1,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 0,
                          ""orig_move_range"": 0,
                          ""move_count"": 0,
                          ""orig_move_count"": 0,
                          ""unit_type"": 3,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [ 27 ],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardTowerSteadyShot"",
                          ""unit_resource_name"": ""TowerSteadyShot00"",
                          ""tower_ability_id"": ""T1001_L1"",
                          ""tower_ability_base_id"": ""T1001""
                      }
                  },
                  {
                      ""position"": 17,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 4,
                          ""name"": ""Deadeye"",
                          ""base_id"": ""U1002"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U1002_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_1"",
                          ""position"": 17,
                          ""hp"": 3,
                          ""max_hp"": 3,
                          ""attack_range"": 2,
                          ""orig_attack_range"": 2,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 3,
                          ""orig_move_range"": 3,
                          ""move_count"": 0,
                          ""orig_move_count"": 1,
                          ""unit_type"": 2,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [ 27 ],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                          ""unit_resource_name"": ""UnitGoblinShortbow00"",
                          ""attack_damage"": {
                              ""values"": { ""all"": 2 },
                              ""value_bonus"": 0
                          },
                          ""goal_move_to_position"": -1
                      }
                  },
                  {
                      ""position"": 27,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 3,
                          ""name"": ""Tower"",
                          ""base_id"": ""U9999"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U9999_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_2"",
                          ""position"": 27,
                          ""hp"": 28,
                          ""max_hp"": 28,
                          ""attack_range"": -1,
                          ""orig_attack_range"": -1,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 0,
                          ""orig_move_range"": 0,
                          ""move_count"": 0,
                          ""orig_move_count"": 0,
                          ""unit_type"": 3,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [ 7 ],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardTowerSteadyShot"",
                          ""unit_resource_name"": ""TowerSteadyShot00"",
                          ""tower_ability_id"": ""T1001_L1"",
                          ""tower_ability_base_id"": ""T1001""
                      }
                  }
              ]
          }
      }
    }
  }";

  /// <summary>
  /// game_state at version 4 used by test_attack. Unit 4, owned by player_1, stands on tile 17 with
  /// attack_count 1, move_count 0 and valid_attack_positions [27]. That makes enemy tower 3 on tile
  /// 27 its only listed target, while friendly tower 2 on tile 7 is not listed. The board matches
  /// the one in UNIT_MOVE_JSON. test_check_game_state also sends this payload to move
  /// GameStateVersion from 1 to 4.
  /// </summary>
  private const string GAME_STATE_ATTACK_JSON = @"{
    ""data"": {
      ""players"": {
          ""player_1"": {
              ""id"": ""player_1"",
              ""name"": ""Player 1"",
              ""mana"": 88,
              ""has_mana_coin"": false,
              ""bonus_mana_applied"": 0,
              ""mana_hoard"": 0,
              ""board_side"": ""left"",
              ""tower_ability"": {
                  ""id"": ""T1001_L1"",
                  ""base_id"": ""T1001"",
                  ""card_name"": ""Inner Fire"",
                  ""card_level"": 1,
                  ""mana_cost"": 1,
                  ""valid_target_positions"": [ 27 ],
                  ""valid_deploy_positions"": [],
                  ""playable"": true
              },
              ""tower_attack_count"": 1,
              ""clan_name"": """",
              ""country"": ""US"",
              ""region"": ""NA"",
              ""language"": ""us-en"",
              ""true_skill"": 100,
              ""shop_booster"": 0,
              ""vip_level"": 0,
              ""daily_drop_count"": 0,
              ""game_drop_count"": 0,
              ""trophies"": 0,
              ""opponent_trophies"": 61,
              ""active_cards"": [ {}, {}, {}, {} ],
              ""mulliganed"": true
          },
          ""player_2"": {
              ""id"": ""player_2"",
              ""name"": ""Player 2"",
              ""mana"": 0,
              ""has_mana_coin"": true,
              ""bonus_mana_applied"": 0,
              ""mana_hoard"": 0,
              ""board_side"": ""right"",
              ""tower_ability"": {
                  ""id"": ""T1001_L1"",
                  ""base_id"": ""T1001"",
                  ""card_name"": ""Inner Fire"",
                  ""card_level"": 1,
                  ""mana_cost"": 1,
                  ""valid_target_positions"": [ 7 ],
                  ""valid_deploy_positions"": [],
                  ""playable"": false
              },
              ""tower_attack_count"": 1,
              ""clan_name"": """",
              ""country"": ""US"",
              ""region"": ""NA"",
              ""language"": ""us-en"",
              ""true_skill"": 131.99844554891,
              ""shop_booster"": 0,
              ""vip_level"": 0,
              ""daily_drop_count"": 0,
              ""game_drop_count"": 0,
              ""trophies"": 61,
              ""opponent_trophies"": 0
          }
      },
      ""game"": {
          ""version"": 4,
          ""pause_game"": false,
          ""round"": 0,
          ""active_player_id"": ""player_1"",
          ""first_player_id"": ""player_1"",
          ""show_mulligan"": false,
          ""mulligan_number_of_cards"": 2,
          ""turn_timer_left"": 504170,
          ""board"": {
              ""arena_id"": null,
              ""board_layout"": { ""x"": 7, ""y"": 5 },
              ""board_name"": ""Area1"",
              ""tiles"": [
                  {
                      ""position"": 7,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 2,
                          ""name"": ""Tower"",
                          ""base_id"": ""U9999"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U9999_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_1"",
                          ""position"": 7,
                          ""hp"": 28,
                          ""max_hp"": 28,
                          ""attack_range"": -1,
                          ""orig_attack_range"": -1,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 0,
                          ""orig_move_range"": 0,
                          ""move_count"": 0,
                          ""orig_move_count"": 0,
                          ""unit_type"": 3,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [ 27 ],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardTowerSteadyShot"",
                          ""unit_resource_name"": ""TowerSteadyShot00"",
                          ""tower_ability_id"": ""T1001_L1"",
                          ""tower_ability_base_id"": ""T1001""
                      }
                  },
                  {
                      ""position"": 17,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 4,
                          ""name"": ""Deadeye"",
                          ""base_id"": ""U1002"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U1002_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_1"",
                          ""position"": 17,
                          ""hp"": 3,
                          ""max_hp"": 3,
                          ""attack_range"": 2,
                          ""orig_attack_range"": 2,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 3,
                          ""orig_move_range"": 3,
                          ""move_count"": 0,
                          ""orig_move_count"": 1,
                          ""unit_type"": 2,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [ 27 ],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                          ""unit_resource_name"": ""UnitGoblinShortbow00"",
                          ""attack_damage"": {
                              ""values"": { ""all"": 2 },
                              ""value_bonus"": 0
                          },
                          ""goal_move_to_position"": -1
                      }
                  },
                  {
                      ""position"": 27,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 3,
                          ""name"": ""Tower"",
                          ""base_id"": ""U9999"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U9999_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_2"",
                          ""position"": 27,
                          ""hp"": 28,
                          ""max_hp"": 28,
                          ""attack_range"": -1,
                          ""orig_attack_range"": -1,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 0,
                          ""orig_move_range"": 0,
                          ""move_count"": 0,
                          ""orig_move_count"": 0,
                          ""unit_type"": 3,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [ 7 ],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardTowerSteadyShot"",
                          ""unit_resource_name"": ""TowerSteadyShot00"",
                          ""tower_ability_id"": ""T1001_L1"",
                          ""tower_ability_base_id"": ""T1001""
                      }
                  }
              ]
          }
      }
    }
  }";

  /// <summary>
  /// game_state at version 3 used by test_move. Unit 4 sits on tile 2 with move_count 1 and
  /// valid_move_positions 0, 1, 3, 4, 5, 6, 8, 9, 11, 12, 13 and 17. valid_move_paths spells each
  /// route out as numbered steps; for example, 7 then 12 then 17 reaches 17. Tile 10 is missing
  /// from the list, so test_move uses it as the destination expected to fail.
  /// valid_move_attack_positions pairs a move to 17 with an attack on 27.
  /// </summary>
  private const string GAME_STATE_MOVE_JSON = @"{
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 88,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": true
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": true
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 3,
            ""pause_game"": false,
            ""round"": 0,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": false,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 523922,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 2,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 4,
                            ""name"": ""Deadeye"",
                            ""base_id"": ""U1002"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U1002_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 2,
                            ""hp"": 3,
                            ""max_hp"": 3,
                            ""attack_range"": 2,
                            ""orig_attack_range"": 2,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 3,
                            ""orig_move_range"": 3,
                            ""move_count"": 1,
                            ""orig_move_count"": 1,
                            ""unit_type"": 2,
                            ""valid_move_positions"": [ 0, 1, 3, 4, 5, 6, 8, 9, 11, 12, 13, 17 ],
                            ""valid_move_paths"": [
                                { ""0"": 1, ""1"": 0 },
                                { ""0"": 1 },
                                { ""0"": 3 },
                                { ""0"": 3, ""1"": 4 },
                                { ""0"": 7, ""1"": 6, ""2"": 5 },
                                { ""0"": 7, ""1"": 6 },
                                { ""0"": 7, ""1"": 8 },
                                { ""0"": 7, ""1"": 8, ""2"": 9 },
                                { ""0"": 7, ""1"": 12, ""2"": 11 },
                                { ""0"": 7, ""1"": 12 },
                                { ""0"": 7, ""1"": 12, ""2"": 13 },
                                { ""0"": 7, ""1"": 12, ""2"": 17 }
                            ],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [
                                {
                                    ""attack_position"": ""27"",
                                    ""move_position"": 17
                                }
                            ],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                            ""unit_resource_name"": ""UnitGoblinShortbow00"",
                            ""attack_damage"": {
                                ""values"": { ""all"": 2 },
                                ""value_bonus"": 0
                            },
                            ""goal_move_to_position"": -1
                        }
                    },
                    {
                        ""position"": 7,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        }
    }
  }";

  /// <summary>
  /// game_state before any card is played. player_1 has mana 2, and the hand lists Deadeye first
  /// (U1002, mana_cost 2, playable), then Knight (U1003, mana_cost 3, not playable), then two empty
  /// entries. test_play_card depends on these numbers: Knight needs 3 against 2 mana and is
  /// expected to fail with InsufficientMana, while Deadeye at 2 of 2 is accepted. Round is -1 and
  /// show_mulligan is true, but no assertion reads them.
  /// </summary>
  private const string GAME_STATE_PLAY_CARD = @"{
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 2,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [
                    {
                        ""id"": ""U1002_L1"",
                        ""base_id"": ""U1002"",
                        ""card_name"": ""Deadeye"",
                        ""card_level"": 1,
                        ""mana_cost"": 2,
                        ""valid_target_positions"": [ ],
                        ""valid_deploy_positions"": [ 0, 1, 2, 3, 4 ],
                        ""playable"": true
                    },
                    {
                        ""id"": ""U1003_L1"",
                        ""base_id"": ""U1003"",
                        ""card_name"": ""Knight"",
                        ""card_level"": 1,
                        ""mana_cost"": 3,
                        ""valid_target_positions"": [ ],
                        ""valid_deploy_positions"": [ 0, 1, 2, 3, 4 ],
                        ""playable"": false
                    },
                    {},
                    {}
                ],
                ""mulliganed"": false
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 1,
            ""pause_game"": false,
            ""round"": -1,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": true,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 0,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 7,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        }
    }
  }";

  /// <summary>
  /// Same layout as GAME_STATE_PLAY_CARD with an empty hand, except that the enemy tower (unit 3 on
  /// tile 27, owned by player_2) has hp 0 of max_hp 28. test_battle_over expects
  /// IsLocalPlayerWinning to turn true as soon as this state is applied, before any battle_over
  /// message arrives.
  /// </summary>
  private const string GAME_STATE_TOWER_DESTOYED = @"{
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 2,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": false
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 1,
            ""pause_game"": false,
            ""round"": -1,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": true,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 0,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 7,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 0,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        }
    }
  }";

  /// <summary>
  /// Reply to gameStateVersionGet that reports version 1, the version the battle already holds
  /// after BATTLE_INITIALIZED_JSON, together with turn_timer_left 15000. test_check_game_state
  /// expects no follow-up emit and a TurnSecondsRemaining of 15, which is 15000 divided by 1000.
  /// </summary>
  private const string GAME_STATE_VERSION_GET_SAME_VERSION_JSON = @"{
    ""data"": {
      ""version"": 1,
      ""turn_timer_left"": 15000,
    },
    ""request"":{}
  }";

  /// <summary>
  /// Reply that reports version 2, newer than the held version 1. test_check_game_state expects it
  /// to trigger a battleGet emit, while GameStateVersion stays at 1 until a full game_state is
  /// applied.
  /// </summary>
  private const string GAME_STATE_VERSION_GET_NEW_VERSION_JSON = @"{
    ""data"": {
      ""version"": 2,
      ""turn_timer_left"": 15000,
    },
    ""request"":{}
  }";

  /// <summary>
  /// round_begin payload carrying round 1; subtest_round_begin expects Battle.Round to read 1
  /// afterwards and the round begin listener to have fired.
  /// </summary>
  private const string ROUND_BEGIN_JSON = @"{
    ""data"": {""round"":1},
    ""request"":{}
  }";

  /// <summary>
  /// turn_begin payload that makes player_1, the local player, active with turn_timer_left 30000;
  /// subtest_turn_begin expects that to read as 30 in TurnSecondsRemaining. The board repeats the
  /// two-tower layout of BATTLE_INITIALIZED_JSON, and both players keep mana 1. begin_turn sends it
  /// in test_end_turn to start a fresh local turn.
  /// </summary>
  private const string TURN_BEGIN_LOCAL_JSON = @"{
    ""data"": {
      ""game"": {
        ""version"": 1,
        ""active_player_id"": ""player_1"",
        ""round"" : 0,
        ""turn_timer_left"": 30000,
        ""board"" : {
          ""arena_id"": 1,
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      },
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""bonus"": 0,
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""bonus"": 1,
        }
      }
    }
  }";

  /// <summary>
  /// Identical to TURN_BEGIN_LOCAL_JSON except that active_player_id is player_2. After it,
  /// IsLocalPlayerTurn is expected to be false, IsTurnOver false and the state PlaySubState, and
  /// end_turn emits nothing.
  /// </summary>
  private const string TURN_BEGIN_ENEMY_JSON = @"{
    ""data"": {
      ""game"": {
        ""version"": 1,
        ""active_player_id"": ""player_2"",
        ""round"" : 0,
        ""turn_timer_left"": 30000,
        ""board"" : {
          ""arena_id"": 1,
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      },
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""bonus"": 0,
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""bonus"": 1,
        }
      }
    }
  }";

  /// <summary>
  /// Payload with only the players block, used for turn_end_complete, turn_timeout and
  /// debug_timeout_resume_complete. It drops player_1's mana from the 1 set at initialization to 0.
  /// The tests expect the turn-end listener to report local_mana_remaining 1, the amount held
  /// before this payload, and local_player.ManaCurrent to read 0 afterwards.
  /// </summary>
  private const string TURN_END_JSON = @"{
    ""data"": {
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 0,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""bonus"": 0,
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""bonus"": 1,
        }
      }
    }
  }";

  /// <summary>
  /// Server reply for unit_attack_complete after unit 4 on tile 17 attacks unit 3 on tile 27. On
  /// the board, unit 4 now has attack_count 0 and unit 3 is at hp 26. The events are unitAttack
  /// (event_id 9) and unitDamage (parent_id 9). Its damage_amount of 2 takes hp_before 28 to hp_new
  /// 26, the same 2 as unit 4's attack_damage. test_attack expects AttackCount 0 and two queued
  /// actions after it, one per event.
  /// </summary>
  private const string UNIT_ATTACK_JSON = @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": ""player_1"",
    ""socket_event_id"": ""player_1_7"",
    ""request"": {
        ""performer"": { ""id"": 4 },
        ""position"": 17,
        ""target"": { ""id"": 3 },
        ""target_position"": 27,
        ""socket_event_id"": ""player_1_7"",
        ""handler_name"": ""unitAttack"",
        ""complete_handler_name"": ""unitAttackComplete""
    },
    ""name"": ""unit_attack_complete"",
    ""message"": null,
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 88,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": true
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": true
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 5,
            ""pause_game"": false,
            ""round"": 0,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": false,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 501372,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 7,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 17,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 4,
                            ""name"": ""Deadeye"",
                            ""base_id"": ""U1002"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U1002_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 17,
                            ""hp"": 3,
                            ""max_hp"": 3,
                            ""attack_range"": 2,
                            ""orig_attack_range"": 2,
                            ""attack_count"": 0,
                            ""orig_attack_count"": 1,
                            ""move_range"": 3,
                            ""orig_move_range"": 3,
                            ""move_count"": 0,
                            ""orig_move_count"": 1,
                            ""unit_type"": 2,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": false,
                            ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                            ""unit_resource_name"": ""UnitGoblinShortbow00"",
                            ""attack_damage"": {
                                ""values"": { ""all"": 2 },
                                ""value_bonus"": 0
                            },
                            ""goal_move_to_position"": -1
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 26,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        },
        ""events"": [
            {
                ""name"": ""unitAttack"",
                ""data"": {
                    ""unit_id"": 4,
                    ""unit_position"": 17,
                    ""target_unit_id"": 3,
                    ""target_position"": 27
                },
                ""event_id"": 9
            },
            {
                ""name"": ""unitDamage"",
                ""parent_id"": 9,
                ""data"": {
                    ""target_unit_id"": 3,
                    ""target_position"": 27,
                    ""type"": ""basic"",
                    ""damage_amount"": 2,
                    ""hp_before"": 28,
                    ""hp_new"": 26,
                    ""performer_id"": ""U1002"",
                    ""performer_unit_id"": 4,
                    ""performer_base_id"": ""U1002"",
                    ""performer_level"": 1,
                    ""performer_position"": 17,
                    ""target_method"": ""D"",
                    ""damage_method"": ""D""
                },
                ""event_id"": 10
            }
        ],
        ""performer_id"": 4,
        ""performer_position"": 17,
        ""attacker_attack_count"": 0
    },
    ""err"": null,
    ""latency_ms"": 9,
    ""datetime"": ""2017-10-06T19:05:59.785Z""
    }";

  /// <summary>
  /// Server reply for unit_move_complete after unit 4 moves from tile 2 to tile 17 along the path
  /// 7, 12, 17. The request echoes unit_id 4, position 2 and target_position 17, the values
  /// move_unit emits. The board shows unit 4 on tile 17 with move_count 0 and
  /// valid_attack_positions [27], and game version is 4. Its single unitMove event matches the one
  /// action test_move expects to remain queued.
  /// </summary>
  private const string UNIT_MOVE_JSON = @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": ""player_1"",
    ""socket_event_id"": ""player_1_6"",
    ""request"": {
      ""unit_id"": 4,
      ""position"": 2,
      ""target_position"": 17,
      ""socket_event_id"": ""player_1_6"",
      ""handler_name"": ""unitMove"",
      ""complete_handler_name"": ""unitMoveComplete""
    },
    ""name"": ""unit_move_complete"",
    ""message"": null,
    ""data"": {
      ""players"": {
          ""player_1"": {
            ""id"": ""player_1"",
            ""name"": ""Player 1"",
            ""mana"": 88,
            ""has_mana_coin"": false,
            ""bonus_mana_applied"": 0,
            ""mana_hoard"": 0,
            ""board_side"": ""left"",
            ""tower_ability"": {
              ""id"": ""T1001_L1"",
              ""base_id"": ""T1001"",
              ""card_name"": ""Inner Fire"",
              ""card_level"": 1,
              ""mana_cost"": 1,
              ""valid_target_positions"": [ 27 ],
              ""valid_deploy_positions"": [],
              ""playable"": true
            },
            ""tower_attack_count"": 1,
            ""clan_name"": """",
            ""country"": ""US"",
            ""region"": ""NA"",
            ""language"": ""us-en"",
            ""true_skill"": 100,
            ""shop_booster"": 0,
            ""vip_level"": 0,
            ""daily_drop_count"": 0,
            ""game_drop_count"": 0,
            ""trophies"": 0,
            ""opponent_trophies"": 61,
            ""active_cards"": [ {}, {}, {}, {} ],
            ""mulliganed"": true
          },
          ""player_2"": {
            ""id"": ""player_2"",
            ""name"": ""Player 2"",
            ""mana"": 0,
            ""has_mana_coin"": true,
            ""bonus_mana_applied"": 0,
            ""mana_hoard"": 0,
            ""board_side"": ""right"",
            ""tower_ability"": {
              ""id"": ""T1001_L1"",
              ""base_id"": ""T1001"",
              ""card_name"": ""Inner Fire"",
              ""card_level"": 1,
              ""mana_cost"": 1,
              ""valid_target_positions"": [ 7 ],
              ""valid_deploy_positions"": [],
              ""playable"": false
            },
            ""tower_attack_count"": 1,
            ""clan_name"": """",
            ""country"": ""US"",
            ""region"": ""NA"",
            ""language"": ""us-en"",
            ""true_skill"": 131.99844554891,
            ""shop_booster"": 0,
            ""vip_level"": 0,
            ""daily_drop_count"": 0,
            ""game_drop_count"": 0,
            ""trophies"": 61,
            ""opponent_trophies"": 0
          }
      },
      ""game"": {
        ""version"": 4,
        ""pause_game"": false,
        ""round"": 0,
        ""active_player_id"": ""player_1"",
        ""first_player_id"": ""player_1"",
        ""show_mulligan"": false,
        ""mulligan_number_of_cards"": 2,
        ""turn_timer_left"": 504170,
        ""board"": {
          ""arena_id"": null,
          ""board_layout"": { ""x"": 7, ""y"": 5 },
          ""board_name"": ""Area1"",
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 17,
              ""effects"": [],
              ""unit"": {
                ""id"": 4,
                ""name"": ""Deadeye"",
                ""base_id"": ""U1002"",
                ""card_level"": 1,
                ""lvl_id"": ""U1002_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 17,
                ""hp"": 3,
                ""max_hp"": 3,
                ""attack_range"": 2,
                ""orig_attack_range"": 2,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 3,
                ""orig_move_range"": 3,
                ""move_count"": 0,
                ""orig_move_count"": 1,
                ""unit_type"": 2,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [ 27 ],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                ""unit_resource_name"": ""UnitGoblinShortbow00"",
                ""attack_damage"": {
                  ""values"": { ""all"": 2 },
                  ""value_bonus"": 0
                },
                ""goal_move_to_position"": -1
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      },
      ""events"": [
        {
          ""name"": ""unitMove"",
          ""data"": {
            ""unit_id"": 4,
            ""valid_move_positions"": [ 2, 6, 8, 10, 11, 12, 13, 14, 15, 16, 18, 19, 20, 21, 22, 23, 24, 26, 28 ],
            ""valid_attack_positions"": [ 27 ],
            ""old_position"": 2,
            ""new_position"": 17,
            ""path"": [ 7, 12, 17 ],
            ""new_move_count"": 0
          },
          ""event_id"": 8
        }
      ]
    }
  }";

  /// <summary>
  /// Second player key used throughout the JSON constants; subtest_battle_initialized compares the
  /// enemy player's ID with it, and the payloads name this id as the one active in an enemy turn.
  /// </summary>
  private const string ENEMY_BATTLE_ID = "player_2";
  /// <summary>
  /// The Battle is constructed with this id, so every player_1 entry in the payloads is treated as
  /// the local player and the other key as the enemy.
  /// </summary>
  private const string LOCAL_BATTLE_ID = "player_1";

  /// <summary>
  /// Battle under test. setup builds a new one each time and shutdown quits it and drops the
  /// reference; every helper and test works on it.
  /// </summary>
  private Battle m_battle;
  /// <summary>
  /// Set by on_battle_card_play_error_listener. test_play_card and test_preview clear it before a
  /// call, so a true value afterwards can only come from that call.
  /// </summary>
  private bool m_battle_card_play_error_listener_called;
  /// <summary>
  /// Set by on_battle_init_complete_listener, which first asserts that the start flag below is set.
  /// A true value therefore also proves that the init start event fired before the init complete
  /// event.
  /// </summary>
  private bool m_battle_init_complete_listener_called;
  /// <summary>
  /// Set by on_battle_init_start_listener and checked inside the complete listener to enforce the
  /// start-then-complete order.
  /// </summary>
  private bool m_battle_init_start_listener_called;
  /// <summary>
  /// Cleared by test_opponent_disconnect just before opponent_disconnect is sent, so true
  /// afterwards belongs to that event.
  /// </summary>
  private bool m_battle_opponent_disconnect_listener_called;
  /// <summary>
  /// Cleared just before opponent_reconnect is sent, mirroring the disconnect flag.
  /// </summary>
  private bool m_battle_opponent_reconnect_listener_called;
  /// <summary>
  /// Cleared in subtest_battle_initialized before player_ready_complete, so true proves the ready
  /// reply raised the listener.
  /// </summary>
  private bool m_battle_player_ready_listener_called;
  /// <summary>
  /// Set when round_begin raises its listener; checked in subtest_round_begin.
  /// </summary>
  private bool m_battle_round_begin_listener_called;
  /// <summary>
  /// test_end_turn asserts this is still false straight after end_turn, so the turn-end listener
  /// must wait for the server's turn_end_complete and must not fire when end_turn is called.
  /// </summary>
  private bool m_battle_turn_end_listener_called;
  /// <summary>
  /// Turn-end pause flag, set by the turn_end_paused event; test_end_turn checks it after each
  /// pause message.
  /// </summary>
  private bool m_battle_turn_end_pause_listener_called;
  /// <summary>
  /// test_attack clears this after the expected rejection so the check after unit_attack_complete
  /// sees only errors raised by the reply.
  /// </summary>
  private bool m_battle_unit_attack_error_listener_called;
  /// <summary>
  /// Built by UnitTestHelper.setup_card_manager and handed to the Battle. test_play_card also uses
  /// it to look up card references outside the hand. shutdown calls its own shutdown.
  /// </summary>
  private CardManager m_card_manager;
  /// <summary>
  /// is_timeout value from the last turn-end event. The tests expect false when the turn ends
  /// through turn_end_complete and true when it ends through debug_timeout_resume_complete after
  /// turn_timeout.
  /// </summary>
  private bool m_is_timeout;
  /// <summary>
  /// Last card play action raised by the battle; test_play_card expects the Deadeye reference
  /// inside it, and test_preview expects it to be null.
  /// </summary>
  private CardActionPlay m_last_card_action;
  /// <summary>
  /// Emote id recorded by the emote listener; test_emote nulls it between steps to tell which call
  /// raised the listener.
  /// </summary>
  private string m_last_emote_id;
  /// <summary>
  /// Player recorded with the emote, the local player for sends and the enemy player for replies
  /// from player_2.
  /// </summary>
  private BattlePlayer m_last_emote_player;
  /// <summary>
  /// Preview id from the preview listener; test_preview compares it with the EventID of the emitted
  /// cardPlay.
  /// </summary>
  private string m_last_preview_id;
  /// <summary>
  /// Last outgoing message captured from SocketIOAdapterFake.on_socket_emit_event. Tests null it
  /// before an action, so a null value afterwards proves nothing was emitted and a non-null value
  /// shows what the action sent.
  /// </summary>
  private SocketEventInfo m_last_socket_message;
  /// <summary>
  /// Error text passed to socket error listeners; test_connection_failure expects the exact string
  /// given to on_error.
  /// </summary>
  private string m_last_socket_error_message;
  /// <summary>
  /// Turn-begin event from the last turn_begin. begin_turn and subtest_turn_begin clear it, check
  /// that a new one arrived, and complete it.
  /// </summary>
  private BattleEventTurnBegin m_last_turn_begin_event;
  /// <summary>
  /// Shared by the attack and move listeners, so it holds whichever of the two fired last. Tests
  /// clear it before the completion event they check.
  /// </summary>
  private UnitActionBase m_last_unit_action;
  /// <summary>
  /// Nullable so that HasValue separates the case where no quit was raised from any real
  /// BattleQuitSource value.
  /// </summary>
  private BattleQuitSource? m_quit_source;
  /// <summary>
  /// Fake adapter the Battle talks to. Tests call socket_event, on_connect and on_error on it to
  /// deliver server-side events.
  /// </summary>
  private SocketIOAdapterFake m_socket_adapter;
  /// <summary>
  /// Set when the adapter raises its static disconnect event; test_quit_battle expects quit_battle
  /// to cause it.
  /// </summary>
  private bool m_socket_disconnect_listener_called;
  /// <summary>
  /// Attacker passed to the attack error listener; test_attack compares it with the unit whose
  /// attack was rejected.
  /// </summary>
  private UnitBase m_unit;
  /// <summary>
  /// Winner passed to the battle over listener; test_battle_over nulls it first so a non-null value
  /// proves battle_over set it.
  /// </summary>
  private BattlePlayer m_winner;

  /// <summary>
  /// Starts at -1, a value neither expected result uses, so an assertion for 1 fails if the
  /// turn-end listener never ran.
  /// </summary>
  private int m_local_mana_remaining = -1;

  /// <summary>
  /// Parameterless constructor; all per-test state is created in setup.
  /// </summary>
  public UnitTestBattle() { }

  /// <summary>
  /// Runs before each test. It builds a card manager and a SocketIOAdapterFake, constructs the
  /// Battle for player_1 over them, and subscribes every recording listener. The Battle and adapter
  /// events are reached through their type names, so they are static and shared across instances.
  /// Subscribing here and unsubscribing in shutdown keeps exactly one set of this instance's
  /// handlers attached for the duration of a test.
  /// </summary>
  public override void setup() {
    m_card_manager = UnitTestHelper.setup_card_manager();
    m_socket_adapter = new SocketIOAdapterFake();
    // The Battle receives the fake adapter, so every socket_event call in the tests reaches it,
    // and every message it emits comes back through on_socket_emit_event. The local id decides
    // which player key in the payloads is treated as Local.
    m_battle = new Battle(null, LOCAL_BATTLE_ID, m_card_manager, m_socket_adapter);
    // Cleared so that a message captured earlier on this instance cannot satisfy a later emit
    // check.
    m_last_socket_message = null;
    // Each listener only records what it receives into a field; the tests then assert on those
    // fields after driving the battle.
    Battle.on_battle_card_play_event += on_battle_card_play_listener;
    Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
    Battle.on_battle_emote_event += on_battle_emote_listener;
    Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
    Battle.on_battle_init_start_event += on_battle_init_start_listener;
    Battle.on_battle_opponent_disconnect_event += on_battle_opponent_disconnect_listener;
    Battle.on_battle_opponent_reconnect_event += on_battle_opponent_reconnect_listener;
    Battle.on_battle_over_event += on_battle_over_listener;
    Battle.on_battle_player_ready_event += on_battle_player_ready_listener;
    Battle.on_battle_preview_event += on_battle_preview_listener;
    Battle.on_battle_quit_event += on_battle_quit_listener;
    Battle.on_battle_round_begin_event += on_battle_round_begin_listener;
    Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
    Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
    Battle.on_battle_turn_end_pause_event += on_battle_turn_end_paused_listener;
    Battle.on_battle_unit_attack_event += on_battle_unit_attack_listener;
    Battle.on_battle_unit_attack_error_event += on_battle_unit_attack_error_listener;
    Battle.on_battle_unit_move_event += on_battle_unit_move_listener;
    // Socket-level events belong to the adapter types: disconnect and error on
    // SocketIOAdapterBase, and outgoing emits on SocketIOAdapterFake, which is how tests observe
    // what the battle sends.
    SocketIOAdapterBase.on_socket_disconnect_event += on_socket_disconnect_listener;
    SocketIOAdapterBase.on_socket_error_event += on_socket_error_listener;
    SocketIOAdapterFake.on_socket_emit_event += on_socket_emit_listener;
  }

  /// <summary>
  /// Runs after each test. It quits the battle, releases the card manager and
  /// RESTfulServerCallManager, then removes every subscription added in setup. Because the events
  /// are static, a missed removal would leave this instance's listeners attached, receiving events
  /// raised by the next test's Battle.
  /// </summary>
  public override void shutdown() {
    // The battle quits while the listeners are still attached, so the quit and disconnect
    // listeners still run for this final quit. BattleEnded is passed however the test left the
    // battle.
    m_battle.quit_battle(BattleQuitSource.BattleEnded);
    m_battle = null;
    m_card_manager.shutdown();
    m_card_manager = null;
    // RESTfulServerCallManager is shut down through its type name after the card manager has been
    // shut down and released.
    RESTfulServerCallManager.shutdown();
    // Removal mirrors setup one for one. A listener added there without a matching removal here
    // would stay attached to the static event after the test ends.
    Battle.on_battle_card_play_error_event -= on_battle_card_play_error_listener;
    Battle.on_battle_card_play_event -= on_battle_card_play_listener;
    Battle.on_battle_emote_event -= on_battle_emote_listener;
    Battle.on_battle_init_complete_event -= on_battle_init_complete_listener;
    Battle.on_battle_init_start_event -= on_battle_init_start_listener;
    Battle.on_battle_opponent_disconnect_event -= on_battle_opponent_disconnect_listener;
    Battle.on_battle_opponent_reconnect_event -= on_battle_opponent_reconnect_listener;
    Battle.on_battle_over_event -= on_battle_over_listener;
    Battle.on_battle_player_ready_event -= on_battle_player_ready_listener;
    Battle.on_battle_preview_event -= on_battle_preview_listener;
    Battle.on_battle_quit_event -= on_battle_quit_listener;
    Battle.on_battle_round_begin_event -= on_battle_round_begin_listener;
    Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
    Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
    Battle.on_battle_turn_end_pause_event -= on_battle_turn_end_paused_listener;
    Battle.on_battle_unit_attack_event -= on_battle_unit_attack_listener;
    Battle.on_battle_unit_attack_error_event -= on_battle_unit_attack_error_listener;
    Battle.on_battle_unit_move_event -= on_battle_unit_move_listener;
    SocketIOAdapterBase.on_socket_disconnect_event -= on_socket_disconnect_listener;
    SocketIOAdapterBase.on_socket_error_event -= on_socket_error_listener;
    SocketIOAdapterFake.on_socket_emit_event -= on_socket_emit_listener;
  }

  /// <summary>
  /// Checks that a game_state carrying battle_type training and arena_id_override updates
  /// BattleType and ArenaID. set_battle_state runs init_battle first because a new battle starts in
  /// NotStarted.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_training() {

    set_battle_state(GAME_STATE_TRAINING_JSON);

    // board.arena_id is null in this payload and was 1 in the init payload, so the expected 4
    // comes from the arena_id_override string.
    UnitTest.Assert.isEqual(4, m_battle.ArenaID);
    UnitTest.Assert.isTrue(m_battle.BattleType == BattleType.Training);
  }

  /// <summary>
  /// Walks one attack through three stages. First, an attack on a friendly unit is rejected.
  /// Second, an accepted attack emits unitAttack and waits in PlayCompleteSubState. Third, the
  /// unit_attack_complete reply yields the attack action and lowers AttackCount.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_attack() {

    // The attack state puts unit 4 of player_1 on tile 17 with one attack left, enemy tower 3 on
    // 27 and local tower 2 on 7. The lookups below fetch those three by instance id.
    set_battle_state(GAME_STATE_ATTACK_JSON);
    UnitBase attacker = m_battle.UnitManager.get_unit(4);
    UnitBase targeted = m_battle.UnitManager.get_unit(3);
    UnitBase tower = m_battle.UnitManager.get_unit(2);
    UnitTest.Assert.isNotNull(attacker);
    UnitTest.Assert.isNotNull(targeted);
    UnitTest.Assert.isNotNull(tower);

    // All three recorders are cleared so the assertions after the rejected attack reflect that
    // single call.
    m_last_socket_message = null;
    m_last_unit_action = null;
    m_unit = null;
    // Attacking unit 2, which belongs to the same player, is expected to return NoActionsRemaining
    // without emitting. The state stays in PlaySubState, the attack error listener receives the
    // attacker, and no unit action is created.
    PlayerActionError e = m_battle.attack_unit(attacker, tower, false);
    UnitTest.Assert.isEqual(PlayerActionError.NoActionsRemaining, e);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    UnitTest.Assert.isNull(m_last_socket_message);
    UnitTest.Assert.isTrue(m_battle_unit_attack_error_listener_called);
    UnitTest.Assert.isNull(m_last_unit_action);
    UnitTest.Assert.isEqual(attacker, m_unit);
    // AttackCount is still 1 from the game state, so the rejected call spent nothing.
    UnitTest.Assert.isEqual(1, attacker.AttackCount);

    // Unit 3 on tile 27 is in the attacker's valid_attack_positions, so this call is accepted. It
    // emits unitAttack and moves to PlayCompleteSubState until the server reply arrives.
    e = m_battle.attack_unit(attacker, targeted, false);
    UnitTest.Assert.isEqual(PlayerActionError.None, e);
    UnitTest.Assert.isEqual(BattleState.PlayCompleteSubState, m_battle.BattleState);
    UnitTest.Assert.isNotNull(m_last_socket_message);
    UnitTest.Assert.isEqual("unitAttack", m_last_socket_message.EventName);
    UnitTest.Assert.isNotNull(m_last_socket_message.Data);
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("performer"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("position"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("target"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("target_position"));
    UnitTest.Assert.isFalse(m_last_socket_message.Data.Contains("preview"));
    // For this state the emitted position is 17 and target_position is 27, read back from the
    // units' board indices; the message also carries no preview key because the call was not a
    // preview.
    UnitTest.Assert.isEqual(attacker.BoardPosition.Index, (int)m_last_socket_message.Data["position"]);
    UnitTest.Assert.isEqual(targeted.BoardPosition.Index, (int)m_last_socket_message.Data["target_position"]);
    // performer and target are nested dictionaries holding only an id, expected to be 4 for the
    // attacker and 3 for the target. The as cast yields null for any other type, which the
    // isNotNull checks catch.
    Dictionary<string, object> performer_dict = m_last_socket_message.Data["performer"] as Dictionary<string, object>;
    UnitTest.Assert.isNotNull(performer_dict);
    UnitTest.Assert.isEqual(attacker.InstanceID, (int)performer_dict["id"]);
    Dictionary<string, object> target_dict = m_last_socket_message.Data["target"] as Dictionary<string, object>;
    UnitTest.Assert.isNotNull(target_dict);
    UnitTest.Assert.isEqual(targeted.InstanceID, (int)target_dict["id"]);

    // Recorders are reset before the server reply. The error flag is still true from the rejected
    // attack, so clearing it is what lets the check below see only errors raised by the reply.
    m_last_socket_message = null;
    m_last_unit_action = null;
    m_battle_unit_attack_error_listener_called = false;
    // The reply carries the board after the hit (unit 3 at 26 of 28 hp, unit 4 with attack_count
    // 0) plus the unitAttack and unitDamage events.
    m_socket_adapter.socket_event("unit_attack_complete", UNIT_ATTACK_JSON);
    UnitTest.Assert.isFalse(m_battle_unit_attack_error_listener_called);
    UnitTest.Assert.isNotNull(m_last_unit_action);
    UnitTest.Assert.isEqual(attacker, m_last_unit_action.Unit);
    UnitTest.Assert.isTrue(m_last_unit_action.IsActive);
    // AttackCount now reads 0, the attack_count the reply's board gives unit 4; before the reply
    // it read 1.
    UnitTest.Assert.isEqual(0, attacker.AttackCount);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    // Two actions are queued, one for each entry in the reply's events list, and the state has
    // gone from PlayCompleteSubState back to PlaySubState.
    UnitTest.Assert.isEqual(2, m_battle.ActionManager.NumActionsRemaining);
    // m_unit was not cleared after the rejected attack, so it still holds the attacker recorded
    // then.
    UnitTest.Assert.isEqual(attacker, m_unit);
  }

  /// <summary>
  /// Follows the normal opening of a battle in order: construction, connect, adapter connect,
  /// battle_initialized, the player ready round trip, round_begin, and turn_begin for each player.
  /// The subtests share m_battle and must run in this order because each expects the state the
  /// previous one left.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_battle() {

    UnitTest.Assert.isNotNull(m_battle.ActionManager);
    UnitTest.Assert.isNotNull(m_battle.SocketAdapter);
    UnitTest.Assert.isNotNull(m_battle.UnitManager);
    // A freshly constructed battle already exposes its action manager, unit manager and adapter,
    // but its state is NotStarted.
    UnitTest.Assert.isEqual(BattleState.NotStarted, m_battle.BattleState);

    // connect alone stops at Connecting; Connected is reached only after the adapter's on_connect
    // callback below.
    m_battle.connect(null);
    UnitTest.Assert.isEqual(BattleState.Connecting, m_battle.BattleState);

    m_socket_adapter.on_connect();
    UnitTest.Assert.isEqual(BattleState.Connected, m_battle.BattleState);
    // Once connected, resign is allowed and BattleType reads Normal before any game_state has been
    // received.
    UnitTest.Assert.isTrue(m_battle.AllowResign);
    UnitTest.Assert.isEqual(BattleType.Normal, m_battle.BattleType);
    subtest_battle_initialized();
    subtest_round_begin();
    subtest_turn_begin();
  }

  /// <summary>
  /// Checks that a state with the enemy tower at 0 hp makes IsLocalPlayerWinning true, and that
  /// battle_over then names the local player as winner and sets WasTowerDestroyed.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_battle_over() {

    init_battle();
    BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);
    // After initialization both towers are at 28 of 28 hp and neither flag is set.
    UnitTest.Assert.isFalse(m_battle.WasTowerDestroyed);
    UnitTest.Assert.isFalse(m_battle.IsLocalPlayerWinning);

    // Applying the state with the enemy tower at hp 0 is expected to set IsLocalPlayerWinning on
    // its own; WasTowerDestroyed is checked only after battle_over.
    set_battle_state(GAME_STATE_TOWER_DESTOYED);
    UnitTest.Assert.isTrue(m_battle.IsLocalPlayerWinning);

    m_winner = null;
    // BATTLE_OVER_JSON names player_1 as winner_id, which resolves to the local BattlePlayer
    // because the Battle was built with LOCAL_BATTLE_ID.
    m_socket_adapter.socket_event("battle_over", BATTLE_OVER_JSON);
    UnitTest.Assert.isNotNull(m_winner);
    UnitTest.Assert.isEqual(local_player, m_winner);
    UnitTest.Assert.isTrue(m_battle.IsLocalPlayerWinning);
    UnitTest.Assert.isTrue(m_battle.WasTowerDestroyed);
  }

  /// <summary>
  /// Delivers the initialization payload through battle_reconnect. The expected results match the
  /// normal path: Initialized state, version 1, init listeners run and both players present. In
  /// addition, IsReconnectedBattle must be true.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_battle_reconnect() {

    m_battle.connect(null);
    m_socket_adapter.on_connect();

    // The same payload as a normal initialization; only the event name differs.
    m_socket_adapter.socket_event("battle_reconnect", BATTLE_INITIALIZED_JSON);
    UnitTest.Assert.isEqual(BattleState.Initialized, m_battle.BattleState);
    UnitTest.Assert.isEqual(1, m_battle.GameStateVersion);
    UnitTest.Assert.isTrue(m_battle_init_complete_listener_called);
    UnitTest.Assert.isNotNull(m_battle.get_player(BattlePlayerType.Local));
    UnitTest.Assert.isNotNull(m_battle.get_player(BattlePlayerType.Enemy));
    UnitTest.Assert.isTrue(m_battle.IsBoardInverted);
    // The only flag asserted differently from subtest_battle_initialized, which expects
    // IsReconnectedBattle to be false.
    UnitTest.Assert.isTrue(m_battle.IsReconnectedBattle);
  }

  /// <summary>
  /// Pins BattleManager's static trophy calculations to fixed values. The first argument is 100 or
  /// 1000, across a range of second arguments. Any change to either calculation must still give
  /// every listed pair.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_battle_trophy_counts() {

    // With a first argument of 100, the win delta rises as the second argument rises: 23 at 0, 30
    // at 100, 44 at 300, 53 at 500 and 59 at 1000.
    UnitTest.Assert.isEqual(23, BattleManager.calculate_win_trophy_delta(100, 0));
    UnitTest.Assert.isEqual(26, BattleManager.calculate_win_trophy_delta(100, 50));
    UnitTest.Assert.isEqual(30, BattleManager.calculate_win_trophy_delta(100, 100));
    UnitTest.Assert.isEqual(34, BattleManager.calculate_win_trophy_delta(100, 150));
    UnitTest.Assert.isEqual(37, BattleManager.calculate_win_trophy_delta(100, 200));
    UnitTest.Assert.isEqual(41, BattleManager.calculate_win_trophy_delta(100, 250));
    UnitTest.Assert.isEqual(44, BattleManager.calculate_win_trophy_delta(100, 300));
    UnitTest.Assert.isEqual(53, BattleManager.calculate_win_trophy_delta(100, 500));
    UnitTest.Assert.isEqual(59, BattleManager.calculate_win_trophy_delta(100, 1000));

    // The loss delta moves the other way for a first argument of 100: 25 at 0, 20 at 100, 11 at
    // 300 and 5 at 500.
    UnitTest.Assert.isEqual(25, BattleManager.calculate_loss_trophy_delta(100, 0));
    UnitTest.Assert.isEqual(22, BattleManager.calculate_loss_trophy_delta(100, 50));
    UnitTest.Assert.isEqual(20, BattleManager.calculate_loss_trophy_delta(100, 100));
    UnitTest.Assert.isEqual(18, BattleManager.calculate_loss_trophy_delta(100, 150));
    UnitTest.Assert.isEqual(15, BattleManager.calculate_loss_trophy_delta(100, 200));
    UnitTest.Assert.isEqual(13, BattleManager.calculate_loss_trophy_delta(100, 250));
    UnitTest.Assert.isEqual(11, BattleManager.calculate_loss_trophy_delta(100, 300));
    UnitTest.Assert.isEqual(5, BattleManager.calculate_loss_trophy_delta(100, 500));
    // From 799 through 900 the expected loss delta stays at 1, and it reaches 0 only at 1000.
    UnitTest.Assert.isEqual(1, BattleManager.calculate_loss_trophy_delta(100, 799));
    UnitTest.Assert.isEqual(1, BattleManager.calculate_loss_trophy_delta(100, 800));
    UnitTest.Assert.isEqual(1, BattleManager.calculate_loss_trophy_delta(100, 801));
    UnitTest.Assert.isEqual(1, BattleManager.calculate_loss_trophy_delta(100, 900));
    UnitTest.Assert.isEqual(0, BattleManager.calculate_loss_trophy_delta(100, 1000));

    // With a first argument of 1000, the loss delta is 44 for 799 through 801, 37 at 900, 30 at
    // 1000, 23 at 1100, 5 at 1500 and 0 at 2000.
    UnitTest.Assert.isEqual(44, BattleManager.calculate_loss_trophy_delta(1000, 799));
    UnitTest.Assert.isEqual(44, BattleManager.calculate_loss_trophy_delta(1000, 800));
    UnitTest.Assert.isEqual(44, BattleManager.calculate_loss_trophy_delta(1000, 801));
    UnitTest.Assert.isEqual(37, BattleManager.calculate_loss_trophy_delta(1000, 900));
    UnitTest.Assert.isEqual(30, BattleManager.calculate_loss_trophy_delta(1000, 1000));
    UnitTest.Assert.isEqual(30, BattleManager.calculate_loss_trophy_delta(1000, 1000));
    UnitTest.Assert.isEqual(23, BattleManager.calculate_loss_trophy_delta(1000, 1100));
    UnitTest.Assert.isEqual(5, BattleManager.calculate_loss_trophy_delta(1000, 1500));
    UnitTest.Assert.isEqual(0, BattleManager.calculate_loss_trophy_delta(1000, 2000));
  }

  /// <summary>
  /// A cancel_match event is expected to raise the quit event with MatchCanceled. Only connect is
  /// called first, without the adapter's on_connect.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_cancel_match() {

    m_battle.connect(null);
    // Cleared so that HasValue afterwards can only come from this event.
    m_quit_source = null;
    m_socket_adapter.socket_event("cancel_match", CANCEL_MATCH_JSON);
    UnitTest.Assert.isTrue(m_quit_source.HasValue);
    UnitTest.Assert.isEqual(BattleQuitSource.MatchCanceled, m_quit_source.Value);
  }

  /// <summary>
  /// Checks the version handshake. check_game_state_version emits gameStateVersionGet. A reply with
  /// the held version emits nothing and only refreshes the turn timer. A reply with a newer version
  /// emits battleGet, and the version changes only when the game_state that follows arrives.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_check_game_state() {

    init_battle();

    // Test state version
    UnitTest.Assert.isEqual(1, m_battle.GameStateVersion);
    // Version 1 comes from BATTLE_INITIALIZED_JSON; the recorder is cleared so the emit check sees
    // only the request this call sends.
    m_last_socket_message = null;
    m_battle.check_game_state_version();
    assert_socket_emit("gameStateVersionGet");

    // Same state version.
    m_last_socket_message = null;
    // The reply reports version 1, equal to the held version, so nothing is emitted. Its
    // turn_timer_left of 15000 still sets TurnSecondsRemaining to 15.
    m_socket_adapter.socket_event("game_state_version_get_complete", GAME_STATE_VERSION_GET_SAME_VERSION_JSON);
    UnitTest.Assert.isNull(m_last_socket_message);
    UnitTest.Assert.isEqual(15f, (float)m_battle.TurnSecondsRemaining);
    UnitTest.Assert.isEqual(1, m_battle.GameStateVersion);

    // New state version.
    m_socket_adapter.socket_event("game_state_version_get_complete", GAME_STATE_VERSION_GET_NEW_VERSION_JSON);
    // Version 2 triggers battleGet but does not change GameStateVersion, which stays 1 until a
    // full state is applied.
    assert_socket_emit("battleGet");
    UnitTest.Assert.isEqual(1, m_battle.GameStateVersion);
    // Applying GAME_STATE_ATTACK_JSON sets the version to that payload's own value, 4, not to the
    // 2 announced by the version reply.
    m_socket_adapter.socket_event("game_state", GAME_STATE_ATTACK_JSON);
    UnitTest.Assert.isEqual(4, m_battle.GameStateVersion);
  }

  /// <summary>
  /// An adapter error while Connecting is expected to move the battle to Quitting, raise the quit
  /// event with BattleError, and pass the error text unchanged to socket error listeners.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_connection_failure() {

    m_battle.connect(null);
    UnitTest.Assert.isEqual(BattleState.Connecting, m_battle.BattleState);
    string error = "Test Error Message";
    // on_error makes the adapter raise its static error event, which on_socket_error_listener
    // records.
    m_socket_adapter.on_error(error);
    UnitTest.Assert.isEqual(BattleState.Quitting, m_battle.BattleState);
    UnitTest.Assert.isTrue(m_quit_source.HasValue);
    UnitTest.Assert.isEqual(BattleQuitSource.BattleError, m_quit_source.Value);
    UnitTest.Assert.isEqual(error, m_last_socket_error_message);
  }

  /// <summary>
  /// The three expected points fit damage divided by the local tower's MaxHP. MaxHP is 28 from the
  /// init payload, so 0 gives 0, 28 gives 1, and 28 / 2 = 14 gives 0.5.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_damage_intensity() {

    init_battle();
    UnitBase local_tower = m_battle.UnitManager.get_tower(BattlePlayerType.Local);
    UnitTest.Assert.isEqual(0f, m_battle.get_damage_intensity(BattlePlayerType.Local, 0));
    UnitTest.Assert.isEqual(1f, m_battle.get_damage_intensity(BattlePlayerType.Local, local_tower.MaxHP));
    UnitTest.Assert.isEqual(0.5f, m_battle.get_damage_intensity(BattlePlayerType.Local, local_tower.MaxHP / 2));
  }

  /// <summary>
  /// Covers emote sends, the server echoes of local and enemy emotes, a null emote, sends with the
  /// second argument true, and the limit of 30 sent emotes.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_emote() {

    init_battle();
    BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);
    BattlePlayer enemy_player = m_battle.get_player(BattlePlayerType.Enemy);
    UnitTest.Assert.isEqual(0, m_battle.NumEmotesSent);

    string emote_id = "TEST_emote_1";
    EmoteBase emote = new EmoteFake(emote_id);
    // A local send raises the emote listener at once with the local player and increments
    // NumEmotesSent from 0 to 1. It also emits playerEmote carrying the id under the key emote.
    PlayerActionError e = m_battle.send_emote(emote, false);
    UnitTest.Assert.isEqual(PlayerActionError.None, e);
    UnitTest.Assert.isEqual(1, m_battle.NumEmotesSent);
    UnitTest.Assert.isEqual(local_player, m_last_emote_player);
    UnitTest.Assert.isEqual(emote_id, m_last_emote_id);
    assert_socket_emit("playerEmote");
    UnitTest.Assert.isEqual(emote_id, m_last_socket_message.Data["emote"] as string);
    // Recorders are cleared so the two replies below can be told apart.
    m_last_socket_message = null;
    m_last_emote_player = null;
    m_last_emote_id = null;

    // The echo of the local player's own emote raises nothing, so both recorders stay null; the
    // local listener call already happened during send_emote.
    m_socket_adapter.socket_event("player_emote_complete", EMOTE_LOCAL_JSON);
    UnitTest.Assert.isNull(m_last_emote_player);
    UnitTest.Assert.isNull(m_last_emote_id);
    // An emote triggered_by player_2 is raised with the enemy BattlePlayer and the same emote id.
    m_socket_adapter.socket_event("player_emote_complete", EMOTE_ENEMY_JSON);
    UnitTest.Assert.isEqual(enemy_player, m_last_emote_player);
    UnitTest.Assert.isEqual(emote_id, m_last_emote_id);
    m_last_socket_message = null;
    m_last_emote_player = null;
    m_last_emote_id = null;

    // A null emote returns Invalid without counting, raising the listener or emitting; the count
    // stays 1.
    e = m_battle.send_emote(null, false);
    UnitTest.Assert.isEqual(PlayerActionError.Invalid, e);
    UnitTest.Assert.isEqual(1, m_battle.NumEmotesSent);
    UnitTest.Assert.isNull(m_last_emote_id);
    UnitTest.Assert.isNull(m_last_emote_player);
    UnitTest.Assert.isNull(m_last_socket_message);

    // With the second argument true, the emote is still counted (now 2) and raised locally with
    // the local player, but nothing is emitted.
    e = m_battle.send_emote(emote, true);
    UnitTest.Assert.isEqual(PlayerActionError.None, e);
    UnitTest.Assert.isEqual(2, m_battle.NumEmotesSent);
    UnitTest.Assert.isEqual(local_player, m_last_emote_player);
    UnitTest.Assert.isEqual(emote_id, m_last_emote_id);
    UnitTest.Assert.isNull(m_last_socket_message);

    // Sends until the count reaches 30; starting from 2, the loop runs 28 times, and every call
    // must succeed.
    while (m_battle.NumEmotesSent < 30) {
      e = m_battle.send_emote(emote, true);
      UnitTest.Assert.isEqual(PlayerActionError.None, e);
    }
    // The 31st attempt returns EmoteLimitReached and leaves the count at 30.
    e = m_battle.send_emote(emote, true);
    UnitTest.Assert.isEqual(PlayerActionError.EmoteLimitReached, e);
    UnitTest.Assert.isEqual(30, m_battle.NumEmotesSent);
  }

  /// <summary>
  /// Covers ending the turn in four situations: the local turn with nothing pending, the enemy's
  /// turn, the local turn while an action is still running, and a turn-end pause that arrives while
  /// an action is running.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_end_turn() {
    init_battle();
    BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);

    // End My Turn
    UnitTest.Assert.isTrue(m_battle.IsLocalPlayerTurn);
    UnitTest.Assert.isFalse(m_battle.IsTurnOver);
    m_last_socket_message = null;
    // On the local turn, end_turn marks the turn over, enters TurnOver and emits turnEnd at once.
    // Neither the turn-end listener nor the pause listener fires until the server answers.
    m_battle.end_turn();
    UnitTest.Assert.isTrue(m_battle.IsLocalPlayerTurn);
    UnitTest.Assert.isTrue(m_battle.IsTurnOver);
    UnitTest.Assert.isEqual(BattleState.TurnOver, m_battle.BattleState);
    UnitTest.Assert.isFalse(m_battle_turn_end_listener_called);
    UnitTest.Assert.isFalse(m_battle_turn_end_pause_listener_called);
    assert_socket_emit("turnEnd");
    m_last_socket_message = null;
    m_battle.end_turn();
    UnitTest.Assert.isNull(m_last_socket_message); // No emit since turn is already over.
    Dictionary<string, object> empty_dict = MiniJsonExtensions.dictionary_from_json(EMPTY_EVENT_JSON);
    // turn_end_paused raises the pause listener but not the turn-end listener, and the battle
    // answers it with a debugTimeoutResume emit.
    m_socket_adapter.socket_event("turn_end_paused", empty_dict);
    UnitTest.Assert.isFalse(m_battle_turn_end_listener_called);
    UnitTest.Assert.isTrue(m_battle_turn_end_pause_listener_called);
    assert_socket_emit("debugTimeoutResume");
    // turn_end_complete with TURN_END_JSON finally raises the turn-end listener; is_timeout is
    // false on this path.
    m_socket_adapter.socket_event("turn_end_complete", TURN_END_JSON);
    UnitTest.Assert.isTrue(m_battle_turn_end_listener_called);
    UnitTest.Assert.isFalse(m_is_timeout);
    // The reported 1 is the mana player_1 held from the init payload; the payload then sets
    // ManaCurrent to 0.
    UnitTest.Assert.isEqual(1, m_local_mana_remaining);
    UnitTest.Assert.isEqual(0, local_player.ManaCurrent);
    m_last_socket_message = null;
    m_battle.end_turn();
    UnitTest.Assert.isNull(m_last_socket_message); // No emit since it's not local player's turn.

    // End Their Turn
    begin_turn(TURN_BEGIN_ENEMY_JSON);
    // Once the enemy turn begins, IsTurnOver is false again and the state is PlaySubState.
    UnitTest.Assert.isFalse(m_battle.IsLocalPlayerTurn);
    UnitTest.Assert.isFalse(m_battle.IsTurnOver);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    m_last_socket_message = null;
    m_battle.end_turn();
    UnitTest.Assert.isNull(m_last_socket_message); // No emit since it's not local player's turn.

    // End My Turn With Previous Action In Progress
    begin_turn(TURN_BEGIN_LOCAL_JSON);
    // A TestAction enqueued with true keeps the action manager busy until complete() is called on
    // it.
    UnitTest.TestAction ta = new UnitTest.TestAction(m_battle.ActionManager);
    m_battle.ActionManager.enqueue_event(ta, true);
    m_last_socket_message = null;
    m_battle.end_turn();
    UnitTest.Assert.isTrue(m_battle.IsLocalPlayerTurn);
    UnitTest.Assert.isTrue(m_battle.IsTurnOver);
    // With an action in progress, end_turn marks the turn over but enters TurnEnding rather than
    // TurnOver, and holds back the turnEnd emit.
    UnitTest.Assert.isEqual(BattleState.TurnEnding, m_battle.BattleState);
    UnitTest.Assert.isNull(m_last_socket_message); // No emit until the current action is done.
    // Completing the pending action releases the deferred turnEnd emit.
    ta.complete();
    assert_socket_emit("turnEnd");

    // End My Turn With Previous Action In Progress & Long Turn End Pause
    m_last_socket_message = null;
    // A new pending action is queued before the pause message arrives.
    ta = new UnitTest.TestAction(m_battle.ActionManager);
    m_battle.ActionManager.enqueue_event(ta, true);
    // The earlier pause was answered immediately with debugTimeoutResume. Here an action is in
    // progress, so the test expects the pause flag set and nothing emitted.
    m_socket_adapter.socket_event("turn_end_paused", empty_dict);
    UnitTest.Assert.isTrue(m_battle_turn_end_pause_listener_called);
    UnitTest.Assert.isNull(m_last_socket_message);
  }

  /// <summary>
  /// Checks move_unit for a tile outside valid_move_positions and for a reachable tile, then
  /// applies the unit_move_complete reply.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_move() {

    set_battle_state(GAME_STATE_MOVE_JSON);
    UnitBase unit = m_battle.UnitManager.get_unit(4);
    // IntVector2 is built here from a single tile index. 17 is in unit 4's valid_move_positions;
    // 10 is not.
    IntVector2 move_position = new IntVector2(17);
    IntVector2 invalid_position = new IntVector2(10);
    UnitTest.Assert.isNotNull(unit);

    m_last_socket_message = null;
    // Moving to tile 10 returns InvalidTile, leaves the state at PlaySubState and emits nothing.
    PlayerActionError e = m_battle.move_unit(
      unit,
      invalid_position,
      false, false);
    UnitTest.Assert.isEqual(PlayerActionError.InvalidTile, e);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    UnitTest.Assert.isNull(m_last_socket_message);

    // Moving to 17 is accepted: it emits unitMove and waits in PlayCompleteSubState for the reply.
    e = m_battle.move_unit(
      unit,
      move_position,
      false, false);
    UnitTest.Assert.isEqual(PlayerActionError.None, e);
    UnitTest.Assert.isEqual(BattleState.PlayCompleteSubState, m_battle.BattleState);
    UnitTest.Assert.isNotNull(m_last_socket_message);
    UnitTest.Assert.isEqual("unitMove", m_last_socket_message.EventName);
    UnitTest.Assert.isNotNull(m_last_socket_message.Data);
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("unit_id"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("position"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("target_position"));
    UnitTest.Assert.isFalse(m_last_socket_message.Data.Contains("preview"));
    UnitTest.Assert.isEqual(unit.InstanceID, (int)m_last_socket_message.Data["unit_id"]);
    // The emitted position equals the unit's current index, still 2 here, because the move takes
    // effect only when the reply is applied.
    UnitTest.Assert.isEqual(unit.BoardPosition.Index, (int)m_last_socket_message.Data["position"]);
    UnitTest.Assert.isEqual(move_position.Index, (int)m_last_socket_message.Data["target_position"]);

    m_last_socket_message = null;
    m_last_unit_action = null;
    // UNIT_MOVE_JSON reports the move from 2 to 17 along 7, 12, 17 and carries the board with unit
    // 4 on 17.
    m_socket_adapter.socket_event("unit_move_complete", UNIT_MOVE_JSON);
    UnitTest.Assert.isNotNull(m_last_unit_action);
    UnitTest.Assert.isEqual(unit, m_last_unit_action.Unit);
    UnitTest.Assert.isTrue(m_last_unit_action.IsActive);
    // After the reply, the unit's board index is 17, matching the target that was emitted.
    UnitTest.Assert.isEqual(move_position.Index, unit.BoardPosition.Index);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    // One action is queued, matching the single unitMove event in the reply.
    UnitTest.Assert.isEqual(1, m_battle.ActionManager.NumActionsRemaining);
  }

  /// <summary>
  /// Checks that IsOpponentConnected is true after initialization, false after opponent_disconnect
  /// and true again after opponent_reconnect, with each event raising its own listener.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_opponent_disconnect() {

    init_battle();
    UnitTest.Assert.isTrue(m_battle.IsOpponentConnected);
    Dictionary<string, object> empty_dict = MiniJsonExtensions.dictionary_from_json(EMPTY_EVENT_JSON);
    // Each flag is cleared just before its event, so a true result belongs to that event.
    m_battle_opponent_disconnect_listener_called = false;
    m_socket_adapter.socket_event("opponent_disconnect", empty_dict);
    UnitTest.Assert.isTrue(m_battle_opponent_disconnect_listener_called);
    UnitTest.Assert.isFalse(m_battle.IsOpponentConnected);

    // Reconnect reuses the same empty payload; only the event name drives the change back to
    // connected.
    m_battle_opponent_reconnect_listener_called = false;
    m_socket_adapter.socket_event("opponent_reconnect", empty_dict);
    UnitTest.Assert.isTrue(m_battle_opponent_reconnect_listener_called);
    UnitTest.Assert.isTrue(m_battle.IsOpponentConnected);
  }

  /// <summary>
  /// Checks play_card against insufficient mana, a card not in the hand and a playable card, then
  /// applies the card_play_complete reply.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_play_card() {

    set_battle_state(GAME_STATE_PLAY_CARD);
    BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);
    // The first hand entry comes from active_cards in GAME_STATE_PLAY_CARD, the Deadeye card with
    // base_id U1002 and cost 2.
    CardReferenceBase deadeye = local_player.Hand.first();
    // Knight is fetched from the card manager, though it also appears in the hand with cost 3.
    // U1001 exists in the card manager but is not in the hand.
    CardReferenceBase knight = m_card_manager.get_card_reference("U1003", 1);
    CardReferenceBase missing_card = m_card_manager.get_card_reference("U1001", 1);
    UnitTest.Assert.isNotNull(deadeye);
    UnitTest.Assert.isNotNull(knight);
    UnitTest.Assert.isNotNull(missing_card);
    IntVector2 position = new IntVector2(2);

    m_last_socket_message = null;
    m_battle_card_play_error_listener_called = false;
    // Knight costs 3 against player_1's 2 mana, so this returns InsufficientMana, raises the card
    // play error listener and emits nothing.
    PlayerActionError e = m_battle.play_card(
      knight,
      position,
      false, false, false);
    UnitTest.Assert.isEqual(PlayerActionError.InsufficientMana, e);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    UnitTest.Assert.isNull(m_last_socket_message);
    UnitTest.Assert.isTrue(m_battle_card_play_error_listener_called);

    // U1001 is not among the hand's active_cards, so the result is NotInHand and the state stays
    // PlaySubState.
    e = m_battle.play_card(
      missing_card,
      position,
      false, false, false);
    UnitTest.Assert.isEqual(PlayerActionError.NotInHand, e);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    UnitTest.Assert.isNull(m_last_socket_message);

    // Deadeye costs 2 with 2 mana available, so this succeeds, emits cardPlay and enters
    // PlayCompleteSubState.
    e = m_battle.play_card(
      deadeye,
      position,
      false, false, false);
    UnitTest.Assert.isEqual(PlayerActionError.None, e);
    UnitTest.Assert.isEqual(BattleState.PlayCompleteSubState, m_battle.BattleState);
    UnitTest.Assert.isNotNull(m_last_socket_message);
    UnitTest.Assert.isEqual("cardPlay", m_last_socket_message.EventName);
    UnitTest.Assert.isNotNull(m_last_socket_message.Data);
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("base_id"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("card_level"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("positions"));
    UnitTest.Assert.isFalse(m_last_socket_message.Data.Contains("preview"));
    UnitTest.Assert.isEqual(deadeye.BaseID, m_last_socket_message.Data["base_id"] as string);
    UnitTest.Assert.isEqual(deadeye.Level, (int)m_last_socket_message.Data["card_level"]);
    // positions is emitted as an int array holding a single tile index, here 2. The as cast yields
    // null for any other type, which the next check catches.
    int[] positions = m_last_socket_message.Data["positions"] as int[];
    UnitTest.Assert.isNotNull(positions);
    UnitTest.Assert.isEqual(1, positions.Length);
    UnitTest.Assert.isEqual(position.Index, positions[0]);

    m_last_socket_message = null;
    m_last_unit_action = null;
    m_battle_card_play_error_listener_called = false;
    // The reply is expected to raise the card play listener with an active action whose
    // CardReference is the same Deadeye reference, compared with ==. It should leave two actions
    // queued, matching the card_play and unitSpawn events.
    m_socket_adapter.socket_event("card_play_complete", CARD_PLAY_JSON);
    UnitTest.Assert.isFalse(m_battle_card_play_error_listener_called);
    UnitTest.Assert.isNotNull(m_last_card_action);
    UnitTest.Assert.isTrue(deadeye == m_last_card_action.CardReference);
    UnitTest.Assert.isTrue(m_last_card_action.IsActive);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    UnitTest.Assert.isEqual(2, m_battle.ActionManager.NumActionsRemaining);
  }

  /// <summary>
  /// Plays the same Deadeye card with the first flag true and checks that it is treated as a
  /// preview. The emit carries a preview key, the battle stays in PlaySubState, and the matching
  /// reply yields a preview id instead of a card action.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_preview() {

    set_battle_state(GAME_STATE_PLAY_CARD);
    BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);
    CardReferenceBase deadeye = local_player.Hand.first();
    UnitTest.Assert.isNotNull(deadeye);
    IntVector2 position = new IntVector2(2);

    m_last_socket_message = null;
    m_battle_card_play_error_listener_called = false;
    PlayerActionError e = m_battle.play_card(
      deadeye,
      position,
      true, false, false);
    UnitTest.Assert.isEqual(PlayerActionError.None, e);
    // Unlike a normal play, the preview does not enter PlayCompleteSubState.
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    UnitTest.Assert.isNotNull(m_last_socket_message);
    UnitTest.Assert.isEqual("cardPlay", m_last_socket_message.EventName);
    UnitTest.Assert.isNotNull(m_last_socket_message.Data);
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("base_id"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("card_level"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("positions"));
    UnitTest.Assert.isTrue(m_last_socket_message.Data.Contains("preview"));
    UnitTest.Assert.isEqual(deadeye.BaseID, m_last_socket_message.Data["base_id"] as string);
    UnitTest.Assert.isEqual(deadeye.Level, (int)m_last_socket_message.Data["card_level"]);
    int[] positions = m_last_socket_message.Data["positions"] as int[];
    UnitTest.Assert.isNotNull(positions);
    UnitTest.Assert.isEqual(1, positions.Length);
    UnitTest.Assert.isEqual(position.Index, positions[0]);

    // The emitted message's EventID is kept so the reply can be tied to this exact request.
    string event_id = m_last_socket_message.EventID;
    // The reply is built from CARD_PLAY_JSON, parsed into a dictionary so its request section can
    // be edited before it is sent.
    Dictionary<string, object> p = MiniJsonExtensions.dictionary_from_json(CARD_PLAY_JSON);
    Dictionary<string, object> request = null;
    UnitTest.Assert.isTrue(DictHelper.try_get_object(p, "request", out request));
    // Setting preview to true and replacing socket_event_id player_1_5 with the emitted EventID
    // makes the reply describe the preview just sent.
    request["preview"] = true;
    request["socket_event_id"] = event_id;

    m_last_socket_message = null;
    m_last_unit_action = null;
    m_battle_card_play_error_listener_called = false;
    m_socket_adapter.socket_event("card_play_complete", p);
    UnitTest.Assert.isFalse(m_battle_card_play_error_listener_called);
    // A preview reply is expected to raise no card action; the preview listener receives the
    // emitted EventID instead.
    UnitTest.Assert.isNull(m_last_card_action);
    UnitTest.Assert.isEqual(event_id, m_last_preview_id);
    UnitTest.Assert.isEqual(BattleState.PlaySubState, m_battle.BattleState);
    // No actions are queued from a preview reply, although the same events list produced two in
    // test_play_card.
    UnitTest.Assert.isEqual(0, m_battle.ActionManager.NumActionsRemaining);

  }

  /// <summary>
  /// Quitting a battle that was never connected is expected to reach Quit and set ActionManager and
  /// UnitManager to null. It should also raise the socket disconnect event and report BattleAborted
  /// to the quit listener.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_quit_battle() {

    m_battle.quit_battle(BattleQuitSource.BattleAborted);
    UnitTest.Assert.isEqual(BattleState.Quit, m_battle.BattleState);
    UnitTest.Assert.isNull(m_battle.ActionManager);
    UnitTest.Assert.isNull(m_battle.UnitManager);
    UnitTest.Assert.isTrue(m_socket_disconnect_listener_called);
    UnitTest.Assert.isTrue(m_quit_source.HasValue);
    UnitTest.Assert.isEqual(BattleQuitSource.BattleAborted, m_quit_source.Value);
  }

  /// <summary>
  /// After initialization, resign is expected to emit battleResign.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_resign() {
    init_battle();
    m_battle.resign();
    assert_socket_emit("battleResign");
  }

  /// <summary>
  /// Covers a local turn timeout answered through the debug resume round trip, then a timeout
  /// during the enemy turn while an action is still in progress.
  /// </summary>
  [UnitTest.UnitTestMethod]
  public void test_turn_timeout() {

    init_battle();
    BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);

    // TURN_END_JSON is parsed once and reused as the payload for turn_timeout and
    // debug_timeout_resume_complete. It sets player_1's mana to 0, while initialization left it at
    // 1.
    Dictionary<string, object> p = MiniJsonExtensions.dictionary_from_json(TURN_END_JSON);
    UnitTest.Assert.isEqual(1, local_player.ManaCurrent);

    m_last_socket_message = null;
    // turn_timeout moves the battle to TurnTimeout, and the battle answers with a
    // debugTimeoutResume emit.
    m_socket_adapter.socket_event("turn_timeout", p);
    UnitTest.Assert.isEqual(BattleState.TurnTimeout, m_battle.BattleState);
    assert_socket_emit("debugTimeoutResume");

    m_last_socket_message = null;
    // The resume reply raises the turn-end listener with is_timeout true and local_mana_remaining
    // 1, and lowers ManaCurrent to 0. The state stays at TurnTimeout and nothing further is
    // emitted.
    m_socket_adapter.socket_event("debug_timeout_resume_complete", p);
    UnitTest.Assert.isEqual(BattleState.TurnTimeout, m_battle.BattleState);
    UnitTest.Assert.isTrue(m_battle_turn_end_listener_called);
    UnitTest.Assert.isTrue(m_is_timeout);
    UnitTest.Assert.isEqual(1, m_local_mana_remaining);
    UnitTest.Assert.isEqual(0, local_player.ManaCurrent);
    UnitTest.Assert.isNull(m_last_socket_message);

    // Test resume during other player's timeout.
    begin_turn(TURN_BEGIN_ENEMY_JSON);
    // The enemy turn begin clears the turn-over flag left by the timeout.
    UnitTest.Assert.isFalse(m_battle.IsTurnOver);
    // A pending TestAction keeps the action manager busy through the next timeout.
    UnitTest.TestAction ta = new UnitTest.TestAction(m_battle.ActionManager);
    m_battle.ActionManager.enqueue_event(ta, true);
    m_last_socket_message = null;
    m_socket_adapter.socket_event("turn_timeout", p);
    UnitTest.Assert.isNull(m_last_socket_message); // No emit while there's an event in progress.
    // Completing the pending action releases the deferred debugTimeoutResume emit.
    ta.complete();
    assert_socket_emit("debugTimeoutResume");
  }

  /// <summary>
  /// Asserts that the last captured emit has the given name. Callers must null
  /// m_last_socket_message before the action under test, or a message captured earlier could
  /// satisfy the check.
  /// </summary>
  private void assert_socket_emit(string event_name) {
    UnitTest.Assert.isNotNull(m_last_socket_message);
    UnitTest.Assert.isEqual(event_name, m_last_socket_message.EventName);
  }

  /// <summary>
  /// Sends turn_begin and completes the resulting BattleEventTurnBegin, so later steps start with
  /// no turn-begin event left active. Clearing the field first makes the isNotNull check prove this
  /// event raised the listener, and that check runs before complete() is called on it.
  /// </summary>
  private void begin_turn(string json) {
    m_last_turn_begin_event = null;
    m_socket_adapter.socket_event("turn_begin", json);
    UnitTest.Assert.isNotNull(m_last_turn_begin_event);
    m_last_turn_begin_event.complete();
  }

  /// <summary>
  /// Brings a new battle to the ready state: connect, adapter connect, battle_initialized with the
  /// given payload (or BATTLE_INITIALIZED_JSON when json is null), then player_ready_complete. It
  /// sends player_ready_complete directly, without calling player_ready first.
  /// </summary>
  private void init_battle(string json = null) {

    m_battle.connect(null);
    m_socket_adapter.on_connect();

    // The payload is parsed into a dictionary here, so battle_initialized goes through the
    // dictionary overload of socket_event.
    Dictionary<string, object> p = MiniJsonExtensions.dictionary_from_json(json ?? BATTLE_INITIALIZED_JSON);
    m_socket_adapter.socket_event("battle_initialized", p);
    m_socket_adapter.socket_event("player_ready_complete", EMPTY_EVENT_JSON);
  }

  /// <summary>
  /// Applies a game_state payload, running init_battle first while the battle is below Initialized.
  /// The comparison relies on BattleState values being ordered so that each pre-initialization
  /// state compares below Initialized. A battle that is already initialized only receives the new
  /// state.
  /// </summary>
  private void set_battle_state(string json) {

    // Ensure battle is initialized first.
    if (m_battle.BattleState < BattleState.Initialized)
      init_battle();

    // Emit state.
    m_socket_adapter.socket_event("game_state", json);
  }

  /// <summary>
  /// Sends battle_initialized and checks the version, the init listeners, both players, board
  /// orientation and the non-reconnect flag, then runs the player ready round trip. test_battle
  /// calls it after connect and on_connect.
  /// </summary>
  private void subtest_battle_initialized() {

    Dictionary<string, object> p = MiniJsonExtensions.dictionary_from_json(BATTLE_INITIALIZED_JSON);
    m_socket_adapter.socket_event("battle_initialized", p);
    UnitTest.Assert.isEqual(BattleState.Initialized, m_battle.BattleState);
    UnitTest.Assert.isEqual(1, m_battle.GameStateVersion);
    UnitTest.Assert.isTrue(m_battle_init_complete_listener_called);
    UnitTest.Assert.isNotNull(m_battle.get_player(BattlePlayerType.Local));
    UnitTest.Assert.isNotNull(m_battle.get_player(BattlePlayerType.Enemy));
    UnitTest.Assert.isTrue(m_battle.IsBoardInverted);
    UnitTest.Assert.isFalse(m_battle.IsReconnectedBattle);
    BattlePlayer local_player = m_battle.get_player(BattlePlayerType.Local);
    UnitTest.Assert.isEqual(LOCAL_BATTLE_ID, local_player.ID);
    // player_1 is the active_player_id in the payload, so the local player is the active one.
    UnitTest.Assert.isEqual(local_player, m_battle.PlayerActive);
    UnitTest.Assert.isEqual(local_player, m_battle.get_player(LOCAL_BATTLE_ID));
    BattlePlayer enemy_player = m_battle.get_player(BattlePlayerType.Enemy);
    UnitTest.Assert.isEqual(ENEMY_BATTLE_ID, enemy_player.ID);
    // player_ready emits playerReady. The PlayerReady state and the ready listener follow only
    // after the player_ready_complete reply.
    m_battle.player_ready();
    UnitTest.Assert.isNotNull(m_last_socket_message);
    UnitTest.Assert.isEqual("playerReady", m_last_socket_message.EventName);
    m_battle_player_ready_listener_called = false;
    m_socket_adapter.socket_event("player_ready_complete", EMPTY_EVENT_JSON);
    UnitTest.Assert.isTrue(m_battle_player_ready_listener_called);
    UnitTest.Assert.isEqual(BattleState.PlayerReady, m_battle.BattleState);
  }

  /// <summary>
  /// Sends round_begin with round 1 and checks the round begin listener and Round.
  /// </summary>
  private void subtest_round_begin() {

    Dictionary<string, object> p = MiniJsonExtensions.dictionary_from_json(ROUND_BEGIN_JSON);
    m_socket_adapter.socket_event("round_begin", p);
    UnitTest.Assert.isTrue(m_battle_round_begin_listener_called);
    UnitTest.Assert.isEqual(1, m_battle.Round);
  }

  /// <summary>
  /// Sends the enemy turn begin, then the local one. Each raises an event that is still Active
  /// right after delivery. The enemy event is completed before the local turn begins, and the local
  /// event is left active.
  /// </summary>
  private void subtest_turn_begin() {

    // Test enemy's turn begin.
    Dictionary<string, object> p = MiniJsonExtensions.dictionary_from_json(TURN_BEGIN_ENEMY_JSON);
    m_socket_adapter.socket_event("turn_begin", p);
    UnitTest.Assert.isNotNull(m_last_turn_begin_event);
    UnitTest.Assert.isEqual(BattleActionState.Active, m_last_turn_begin_event.State);
    // A turn_timer_left of 30000 reads as 30 seconds remaining.
    UnitTest.Assert.isEqual(30f, (float)m_battle.TurnSecondsRemaining);
    UnitTest.Assert.isEqual(ENEMY_BATTLE_ID, m_battle.PlayerActive.ID);
    UnitTest.Assert.isFalse(m_battle.IsLocalPlayerTurn);
    // The enemy turn-begin event is completed before the local one is sent, and the field is
    // cleared so the next isNotNull check proves a new event arrived.
    m_last_turn_begin_event.complete();
    m_last_turn_begin_event = null;

    // Test local player's turn begin.
    p = MiniJsonExtensions.dictionary_from_json(TURN_BEGIN_LOCAL_JSON);
    m_socket_adapter.socket_event("turn_begin", p);
    UnitTest.Assert.isNotNull(m_last_turn_begin_event);
    UnitTest.Assert.isEqual(BattleActionState.Active, m_last_turn_begin_event.State);
    UnitTest.Assert.isEqual(30f, (float)m_battle.TurnSecondsRemaining);
    UnitTest.Assert.isEqual(LOCAL_BATTLE_ID, m_battle.PlayerActive.ID);
    UnitTest.Assert.isTrue(m_battle.IsLocalPlayerTurn);
  }

  /// <summary>
  /// Records only that a card play error occurred; the card, position and error code are ignored.
  /// </summary>
  private void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error) {
    m_battle_card_play_error_listener_called = true;
  }

  /// <summary>
  /// Keeps the last card play action for test_play_card and test_preview.
  /// </summary>
  private void on_battle_card_play_listener(Battle battle, CardActionPlay action) {
    m_last_card_action = action;
  }

  /// <summary>
  /// Stores the player and the emote id together so test_emote can tell a local send from an enemy
  /// reply.
  /// </summary>
  private void on_battle_emote_listener(BattlePlayer player, string emote_id) {
    m_last_emote_player = player;
    m_last_emote_id = emote_id;
  }

  /// <summary>
  /// Asserts that the event comes from the battle under test and that the init start listener
  /// already ran, so a complete raised without a start fails the test from inside the listener.
  /// </summary>
  private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting) {
    UnitTest.Assert.isEqual(m_battle, battle);
    UnitTest.Assert.isTrue(m_battle_init_start_listener_called);
    m_battle_init_complete_listener_called = true;
  }

  /// <summary>
  /// Marks that initialization started for this battle; is_reconnecting is not recorded.
  /// </summary>
  private void on_battle_init_start_listener(Battle battle, bool is_reconnecting) {
    UnitTest.Assert.isEqual(m_battle, battle);
    m_battle_init_start_listener_called = true;
  }

  /// <summary>
  /// Flag only; the event carries no arguments.
  /// </summary>
  private void on_battle_opponent_disconnect_listener() {
    m_battle_opponent_disconnect_listener_called = true;
  }

  /// <summary>
  /// Flag only, the counterpart of the disconnect listener.
  /// </summary>
  private void on_battle_opponent_reconnect_listener() {
    m_battle_opponent_reconnect_listener_called = true;
  }

  /// <summary>
  /// Keeps the winner for test_battle_over; the battle and is_exiting arguments are ignored.
  /// </summary>
  private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting) {
    m_winner = winner;
  }

  /// <summary>
  /// Stores the preview id that test_preview compares with the emitted EventID.
  /// </summary>
  private void on_battle_preview_listener(string preview_id) {
    m_last_preview_id = preview_id;
  }

  /// <summary>
  /// Stores the source in the nullable field, so tests can check both that a quit happened and
  /// which source was reported.
  /// </summary>
  private void on_battle_quit_listener(Battle battle, BattleQuitSource source) {
    m_quit_source = source;
  }

  /// <summary>
  /// Checks the sender and sets the round begin flag.
  /// </summary>
  private void on_battle_round_begin_listener(Battle battle) {
    UnitTest.Assert.isEqual(m_battle, battle);
    m_battle_round_begin_listener_called = true;
  }

  /// <summary>
  /// Keeps the turn-begin event so tests can read its State and call complete() on it.
  /// </summary>
  private void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event) {
    UnitTest.Assert.isEqual(m_battle, battle);
    m_last_turn_begin_event = turn_begin_event;
  }

  /// <summary>
  /// Records the flag, is_timeout and the reported local mana; tests compare these after
  /// turn_end_complete and debug_timeout_resume_complete.
  /// </summary>
  private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining) {
    UnitTest.Assert.isEqual(m_battle, battle);
    m_battle_turn_end_listener_called = true;
    m_is_timeout = is_timeout;
    m_local_mana_remaining = local_mana_remaining;
  }

  /// <summary>
  /// Checks the sender and sets the pause flag that test_end_turn reads after each turn_end_paused.
  /// </summary>
  private void on_battle_turn_end_paused_listener(Battle battle) {
    UnitTest.Assert.isEqual(m_battle, battle);
    m_battle_turn_end_pause_listener_called = true;
  }

  /// <summary>
  /// Stores the attack action in the field shared with moves; is_move_attack is ignored.
  /// </summary>
  private void on_battle_unit_attack_listener(Battle battle, UnitActionAttack attack_action, bool is_move_attack) {
    m_last_unit_action = attack_action;
  }

  /// <summary>
  /// Marks the error and keeps the attacker for test_attack; the target and error code are not
  /// recorded.
  /// </summary>
  private void on_battle_unit_attack_error_listener(UnitBase attacker, UnitBase target, PlayerActionError error) {
    m_battle_unit_attack_error_listener_called = true;
    m_unit = attacker;
  }

  /// <summary>
  /// Stores the move action in the same field as attacks, so only the latest of either is kept.
  /// </summary>
  private void on_battle_unit_move_listener(Battle battle, UnitActionMove move_action) {
    m_last_unit_action = move_action;
  }

  /// <summary>
  /// Flag for the player ready event, cleared in subtest_battle_initialized before the reply is
  /// sent.
  /// </summary>
  private void on_battle_player_ready_listener() {
    m_battle_player_ready_listener_called = true;
  }

  /// <summary>
  /// Set when the adapter raises its static disconnect event, which test_quit_battle expects
  /// quit_battle to cause.
  /// </summary>
  private void on_socket_disconnect_listener() {
    m_socket_disconnect_listener_called = true;
  }

  /// <summary>
  /// Keeps only the message text; the error type is ignored.
  /// </summary>
  private void on_socket_error_listener(SocketErrorType error_type, string error_message) {
    m_last_socket_error_message = error_message;
  }

  /// <summary>
  /// Captures each outgoing message but keeps only the latest, so a check sees only the most recent
  /// emit.
  /// </summary>
  private void on_socket_emit_listener(SocketEventInfo event_info) {
    m_last_socket_message = event_info;
  }

}
