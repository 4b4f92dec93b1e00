/*
 * Plays battles without input while the BattleRewardCycle setting is active. A polling loop reads
 * the top screen once a second and, for the home, battle or battle outro screen, starts a step and
 * waits for it to end, so one step runs at a time. In battle, BattleSetting picks a simple client
 * AI, a debug-menu win or a resignation. Status carries a short text of the current step, and
 * changing either setting stops every coroutine and starts over.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public partial class AutomationManager : MonoBehaviourSingleton<AutomationManager>
{
	/// <summary>
	/// Each wait object is built once and reused; server and restful actions wait four seconds, the
	/// other steps one second.
	/// </summary>
	private readonly WaitForSeconds WAIT_FOR_SECONDS_BATTLE_SERVER_ACTION = new WaitForSeconds(/*seconds*/ 4.0f);
	private readonly WaitForSeconds WAIT_FOR_SECONDS_CHECK_INTERVAL = new WaitForSeconds(/*seconds*/ 1.0f);
	private readonly WaitForSeconds WAIT_FOR_SECONDS_MATCHMAKING = new WaitForSeconds(/*seconds*/ 1.0f);
	private readonly WaitForSeconds WAIT_FOR_SECONDS_POST_BATTLE = new WaitForSeconds(/*seconds*/ 1.0f);
	private readonly WaitForSeconds WAIT_FOR_SECONDS_RESTFUL_ACTION = new WaitForSeconds(/*seconds*/ 4.0f);

	/// <summary>
	/// Spawn lanes in the order tried, from the middle row outward: rows 2, 1, 3, 0, 4 on column 0,
	/// with the inverted list on column 6.
	/// </summary>
	private readonly List<IntVector2> SPAWN_POSITION_PRIORITY = new List<IntVector2> { new IntVector2(0, 2), new IntVector2(0, 1), new IntVector2(0, 3), new IntVector2(0, 0), new IntVector2(0, 4) };
	private readonly List<IntVector2> SPAWN_POSITION_PRIORITY_INVERTED = new List<IntVector2> { new IntVector2(6, 2), new IntVector2(6, 1), new IntVector2(6, 3), new IntVector2(6, 0), new IntVector2(6, 4) };

	public AutomationBattleSetting BattleSetting { get; private set; }
	public AutomationManagerSetting Setting { get; private set; }
	public string Status { get; private set; }
	public bool StopOnError { get; set; }

	public void set(AutomationManagerSetting setting)
	{
		// Setting the current value again is ignored, so running coroutines are not restarted.
		if (Setting == setting)
		{
			return;
		}

		Setting = setting;
		Status = setting.ToString();

		restart_coroutines();
	}

	public void set(AutomationBattleSetting setting)
	{
		if (BattleSetting == setting)
		{
			return;
		}

		BattleSetting = setting;

		restart_coroutines();
	}

	void restart_coroutines()
	{
		// Stopping every coroutine on this behaviour also ends nested steps; settings other than
		// BattleRewardCycle leave the manager idle.
		StopAllCoroutines();

		switch (Setting)
		{
			case AutomationManagerSetting.BattleRewardCycle:
			{
				StartCoroutine(battle_reward_cycle_coroutine());
				break;
			}
		}
	}

	IEnumerator battle_reward_cycle_coroutine()
	{
		while (true)
		{
			yield return WAIT_FOR_SECONDS_CHECK_INTERVAL;

			ScreenBase screen = MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen();

			if (screen == null)
			{
				Status = "No Screen";
				continue;
			}

			ScreenHome screen_home = screen as ScreenHome;

			if (screen_home != null)
			{
				// Yielding the started coroutine suspends this loop until that step completes; the
				// next pass then rereads the screen.
				yield return StartCoroutine(screen_home_coroutine(screen_home));
			}

			ScreenBattle screen_battle = screen as ScreenBattle;

			if (screen_battle != null)
			{
				yield return StartCoroutine(battle_coroutine(screen_battle));
			}

			ScreenBattleOutro screen_battle_outro = screen as ScreenBattleOutro;

			if (screen_battle_outro != null)
			{
				yield return StartCoroutine(outro_coroutine(screen_battle_outro));
			}
		}
	}

	IEnumerator screen_home_coroutine(ScreenHome screen_home)
	{
		// Without the multiplayer unlock tutorial done, this only waits four seconds before
		// queuing a battle anyway.
		if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
		{
			Status = "Skipping Tutorials";

			yield return WAIT_FOR_SECONDS_RESTFUL_ACTION;
		}

		yield return StartCoroutine(find_battle_coroutine(/*screen*/ null));

		Status = "Waiting For Next Battle";

		yield return WAIT_FOR_SECONDS_MATCHMAKING;
	}

	IEnumerator battle_coroutine(ScreenBattle screen_battle)
	{
		// The battle screen can be on top before a battle is reported; the step ends and the next
		// poll retries.
		if (!Main.BattleManager.IsInBattle)
		{
			Status = "Waiting For Battle";

			yield break;
		}

		Battle battle = Main.BattleManager.Battle;

		// The wait ends when the confirm button shows or the battle reaches spawning, and confirm
		// is clicked only in the first case; these checks rely on BattleState values being
		// ordered, since they compare with greater-or-equal.
		if (battle.BattleState == BattleState.PlayerReady && NGUITools.GetActive(screen_battle.Mulligan))
		{
			Status = "Waiting For Mulligan";

			yield return new WaitUntil(() => { return NGUITools.GetActive(screen_battle.Mulligan.TransformButtonConfirm.gameObject) || battle.BattleState >= BattleState.PlayerSpawn; });

			if (NGUITools.GetActive(screen_battle.Mulligan.TransformButtonConfirm.gameObject))
			{
				screen_battle.Mulligan.on_confirm_clicked();

				Status = "Waiting For Player Ready";

				yield return new WaitUntil(() => { return battle.BattleState >= BattleState.PlayerSpawn; });
			}
		}

		if (battle.BattleState >= BattleState.GameOutro)
		{
			Status = "Waiting Battle Outro";

			yield break;
		}

		// A battle setting not listed here ends the step without acting.
		switch (BattleSetting)
		{
			case AutomationBattleSetting.ClientAI:
			{
				yield return StartCoroutine(battle_client_ai_coroutine(screen_battle, battle));

				break;
			}

			case AutomationBattleSetting.Cheat:
			{
				yield return StartCoroutine(battle_cheat_coroutine(battle));

				break;
			}

			case AutomationBattleSetting.Forfeit:
			{
				yield return StartCoroutine(battle_forfeit_coroutine(screen_battle, battle));

				break;
			}
		}
	}

	IEnumerator battle_client_ai_coroutine(ScreenBattle screen_battle, Battle battle)
	{
		while (battle.IsLocalPlayerInBattle)
		{
			// On an ongoing local turn this waits for the active queue to lock; otherwise it waits
			// for the local turn or outro and falls through to act.
			if (battle.IsLocalPlayerTurn)
			{
				Status = "Waiting For Actions";

				yield return new WaitUntil(() => { return battle.load_active_queue().IsLocked; });

				Status = "Actions Finished";
			}
			else
			{
				Status = "Waiting For Turn";

				yield return new WaitUntil(() => { return battle.IsLocalPlayerTurn || battle.BattleState >= BattleState.GameOutro; });
			}

			// Each pass waits a second and takes one action, a unit attack or at most one card
			// cast, until the turn ends or the queue locks.
			while (battle.IsLocalPlayerInBattle && battle.IsLocalPlayerTurn && !battle.load_active_queue().IsLocked)
			{
				yield return WAIT_FOR_SECONDS_CHECK_INTERVAL;

				List<UnitBase> available_units = battle.Map.get_units_on_team(BattlePlayerType.Local);
				// An empty list means no unit can attack or move and attack, so cards are played
				// instead.
				available_units.RemoveAll((UnitBase x) => { return !x.can_attack(/*include_disabled*/ false) && !x.can_move_attack(/*include_disabled*/ false); });

				if (available_units.Count == 0)
				{
					List<CardReferenceBase> cards_in_hand = battle.load_active_queue().Hand.Where(x => x.HasValidCardPlayLocations).ToList();

					// randomize card play order to ensure playing all cards from hand (excess left overs are only randomly selected)
					for (int i = cards_in_hand.Count - 1; i > 0; --i)
					{
						int j = UnityEngine.Random.Range(0, i);
						CardReferenceBase swap = cards_in_hand[i];

						cards_in_hand[i] = cards_in_hand[j];
						cards_in_hand[j] = swap;
					}

					// A copy is walked because cards are removed inside; the first castable kept
					// card ends the loop, and if none is castable the pass plays nothing.
					foreach (CardReferenceBase cur_card in cards_in_hand.ToList())
					{
						CardReferenceBase random_card = cur_card;
						IntVector2 random_card_position = random_card.ValidCardPlayLocations[UnityEngine.Random.Range(0, random_card.ValidCardPlayLocations.Count)];

						// A spell is kept if it would hit an enemy unit at the chosen spot, or
						// once its sightings reach 1.5 times its initial copies (3 for 2 copies);
						// otherwise a random remaining card and spot are drawn, until one is kept
						// or one card is left.
						if (random_card.CardType == CardType.Spell)
						{
							while (cards_in_hand.Count > 1)
							{
								bool has_valid_target_in_spell_area = random_card.ValidCardPlayLocations.Any(x => { return x == random_card_position; });
								int expected_kills = battle.Map.get_num_units_attacked_by_spell(random_card.UnitGameManager, random_card_position, BattlePlayerType.Enemy);

								if ((has_valid_target_in_spell_area && expected_kills > 0)
									|| MonoBehaviourSingleton<BattleCardHandTracker>.Instance.get_num_card_sightings(random_card.CardKey, battle.BattleHalf) >= random_card.InitialCopies * 1.5f)
								{
									// consume card choice immediately to avoid rolling same card on next pass through outer loop
									cards_in_hand.Remove(random_card);

									break;
								}
								else
								{
									cards_in_hand.Remove(random_card);
									random_card = cards_in_hand[UnityEngine.Random.Range(0, cards_in_hand.Count)];
									random_card_position = random_card.ValidCardPlayLocations[UnityEngine.Random.Range(0, random_card.ValidCardPlayLocations.Count)];
								}
							}
						}
						else if (random_card.UnitGameManager.UnitType == UnitType.Spawner)
						{
							while (cards_in_hand.Count > 1)
							{
								bool has_favorable_position_priority = false;
								bool has_no_spawned_units = battle.Map.get_num_units_on_team(BattlePlayerType.Local) == 0;
								// True when the local team holds a unit on none of its spawn lanes
								// is not the test; rather, the active player's half has some
								// occupied lane while the other half's lane on the chosen row is
								// free.
								bool is_spawner_lane_preempted = calculate_is_spawn_preempted(battle, SPAWN_POSITION_PRIORITY, battle.ActiveBattlePlayer.BattleHalf) < SPAWN_POSITION_PRIORITY.Count && !calculate_is_spawn_preempted(battle, SPAWN_POSITION_PRIORITY, battle.ActiveBattlePlayer.BattleHalf != BattleHalf.Local ? BattleHalf.Local : BattleHalf.Enemy, random_card_position);

								// The favoured spot is the last lane (row 4) for caltrops once
								// caltrops were thrown at random spots, else the first (row 2), on
								// column 0 or 6 by half.
								if (random_card.CardType == CardType.Caltrops && MonoBehaviourSingleton<BattleCardHandTracker>.Instance.HasCaltropsBeenThrownAtRandomCardPositions)
								{
									switch (Main.BattleManager.Battle.BattleHalf)
									{
										case BattleHalf.Local:
										{
											has_favorable_position_priority = random_card_position == SPAWN_POSITION_PRIORITY[SPAWN_POSITION_PRIORITY.Count - 1];

											break;
										}

										case BattleHalf.Enemy:
										{
											has_favorable_position_priority = random_card_position == SPAWN_POSITION_PRIORITY_INVERTED[SPAWN_POSITION_PRIORITY.Count - 1];

											break;
										}
									}
								}
								else
								{
									switch (Main.BattleManager.Battle.BattleHalf)
									{
										case BattleHalf.Local:
										{
											has_favorable_position_priority = random_card_position == SPAWN_POSITION_PRIORITY[0];

											break;
										}

										case BattleHalf.Enemy:
										{
											has_favorable_position_priority = random_card_position == SPAWN_POSITION_PRIORITY_INVERTED[0];

											break;
										}
									}
								}

								// A spawner is kept when the local team is empty and the lane test
								// holds, or at the favoured spot already occupied; anything else
								// is redrawn.
								if (has_no_spawned_units && is_spawner_lane_preempted)
								{
									cards_in_hand.Remove(random_card);

									break;
								}
								else if (has_favorable_position_priority)
								{
									bool is_player_spawner = battle.Map.get_unit_on_position(random_card_position) != null;

									if (is_player_spawner)
									{
										cards_in_hand.Remove(random_card);

										break;
									}
								}

								cards_in_hand.Remove(random_card);
								random_card = cards_in_hand[UnityEngine.Random.Range(0, cards_in_hand.Count)];
								random_card_position = random_card.ValidCardPlayLocations[UnityEngine.Random.Range(0, random_card.ValidCardPlayLocations.Count)];
							}
						}
						else if (random_card.UnitGameManager.UnitType == UnitType.Tower)
						{
							while (cards_in_hand.Count > 1)
							{
								// A tower card is kept on the first draw whose spot is among its
								// valid locations.
								if (random_card.ValidCardPlayLocations.Any(x => x == random_card_position))
								{
									cards_in_hand.Remove(random_card);

									break;
								}

								cards_in_hand.Remove(random_card);
								random_card = cards_in_hand[UnityEngine.Random.Range(0, cards_in_hand.Count)];
								random_card_position = random_card.ValidCardPlayLocations[UnityEngine.Random.Range(0, random_card.ValidCardPlayLocations.Count)];
							}
						}

						// The cast happens only without an error; one frame passes and the loop
						// ends so the next pass rebuilds the hand.
						if (battle.load_active_queue().can_cast_card(random_card) == PlayerActionError.None)
						{
							battle.load_active_queue().cast_card(random_card, random_card_position);

							yield return null;

							break;
						}
					}
				}
				else
				{
					// a unit that can act attacks its first target, directly or after a move, before the hand is played
					UnitBase unit = available_units[0];
					// In-place attack positions come before move-then-attack ones; when the first
					// position is null, attack_unit gets a null target.
					IntVector2 target_position = unit.ValidAttackPositions.Concat(unit.ValidMoveAttackPositions.Select(x => x.AttackPosition)).FirstOrDefault();

					battle.attack_unit(unit, target_position != null ? battle.Map.get_unit_on_position(target_position) : null);

					yield return null;
				}
			}
		}
	}

	IEnumerator battle_cheat_coroutine(Battle battle)
	{
		Status = "Waiting For Turn";

		// Waits for the local turn, then runs the debug menu's win routine, unless the outro
		// starts first.
		yield return new WaitUntil(() => { return battle.IsLocalPlayerTurn || battle.BattleState >= BattleState.GameOutro; });

		if (battle.BattleState >= BattleState.GameOutro)
		{
			yield break;
		}

		Status = "Waiting For Tower Death";

		yield return StartCoroutine(DebugMenu.win_game());
	}

	IEnumerator battle_forfeit_coroutine(ScreenBattle screen_battle, Battle battle)
	{
		yield return new WaitUntil(() => { return battle.IsLocalPlayerTurn || battle.BattleState >= BattleState.GameOutro; });

		if (battle.BattleState >= BattleState.GameOutro)
		{
			yield break;
		}

		// Resigns on the local turn, then waits four seconds for the server to act on it.
		Main.BattleManager.resign_battle();

		yield return WAIT_FOR_SECONDS_BATTLE_SERVER_ACTION;
	}

	IEnumerator outro_coroutine(ScreenBattleOutro screen_battle_outro)
	{
		// Either way the step waits a second, then until rewards arrive, before queuing the next
		// battle, which dismisses this screen.
		if (screen_battle_outro.CanAnimationSkip)
		{
			screen_battle_outro.on_skip_animation_click();

			Status = "Skip Outro Animation";
		}
		else
		{
			Status = "Waiting For Outro";
		}

		yield return WAIT_FOR_SECONDS_POST_BATTLE;

		Status = "Waiting Reward Response";

		yield return new WaitUntil(() => { return screen_battle_outro.Rewards != null; });

		yield return StartCoroutine(find_battle_coroutine(screen_battle_outro));

		Status = "Waiting For Next Battle";

		yield return WAIT_FOR_SECONDS_MATCHMAKING;
	}

	IEnumerator find_battle_coroutine(ScreenBase screen)
	{
		// Matchmaking already under way ends the step without queuing again or dismissing the
		// screen.
		if (Main.BattleManager.IsMatchMaking)
		{
			Status = "Waiting For Match Making";

			yield break;
		}

		// Full ranked chest slots are only reported with a four-second wait; no chest is opened
		// here.
		if (MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull)
		{
			Status = "Open All Chests";

			yield return WAIT_FOR_SECONDS_RESTFUL_ACTION;
		}

		// When the arena ID equals 4, the whole current trophy amount is removed in one call.
		if (Main.PlayerProfileManager.LocalProfile.ArenaID == 4)
		{
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.remove_amount(PlayerResourceType.Trophy, MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.Trophy), PlayerResourceSource.DebugMenu);

			Status = "Reset Trophies";

			yield return WAIT_FOR_SECONDS_RESTFUL_ACTION;
		}

		if (screen != null)
		{
			screen.dismiss();
		}

		Status = "Match Making";

		Main.BattleManager.find_battle("Automation");
	}

	/// <summary>
	/// The first spawn lane, in priority order, that a unit already holds on a half's spawn column (the index into the
	/// priority list), or the list's count when every lane is free.
	/// </summary>
	int calculate_is_spawn_preempted(Battle battle, List<IntVector2> position_priority, BattleHalf battle_half)
	{
		// With only row 1 occupied, index 0 (row 2) is free and index 1 is occupied, so 1 is
		// returned; all free gives 5 for these lists.
		for (int i = 0; i < position_priority.Count; ++i)
		{
			if (battle.Map.get_unit_on_position(get_spawn_position(position_priority[i], battle_half)) != null)
			{
				return i;
			}
		}

		return position_priority.Count;
	}

	/// <summary>
	/// Whether a unit already holds the spawn lane of a half that a board position's row belongs to.
	/// </summary>
	bool calculate_is_spawn_preempted(Battle battle, List<IntVector2> position_priority, BattleHalf battle_half, IntVector2 position)
	{
		for (int i = 0; i < position_priority.Count; ++i)
		{
			IntVector2 spawn_position = get_spawn_position(position_priority[i], battle_half);
			if (spawn_position.Row == position.Row && battle.Map.get_unit_on_position(spawn_position) != null)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A spawn position of the local half's priority list, mirrored onto the enemy half's spawn column.
	/// </summary>
	IntVector2 get_spawn_position(IntVector2 local_position, BattleHalf battle_half)
	{
		// The row stays and the column is reflected, so column 0 maps to TOTAL_COLUMNS - 1.
		return battle_half == BattleHalf.Local ? local_position : new IntVector2(BoardManager.TOTAL_COLUMNS - 1 - local_position.Col, local_position.Row);
	}

	void on_debug_log_listener(LogLevel log_level, string message)
	{
		// set(Disabled) stops every coroutine and sets its own status, which is then replaced.
		if (StopOnError
			&& Application.isPlaying
			&& Setting != AutomationManagerSetting.Disabled
			&& log_level == LogLevel.Error)
		{
			set(AutomationManagerSetting.Disabled);

			Status = "Stop On Error";
		}
	}

	void Awake()
	{
		Instance = this;

		DebugManager.OnLogEvent += on_debug_log_listener;
	}
}
