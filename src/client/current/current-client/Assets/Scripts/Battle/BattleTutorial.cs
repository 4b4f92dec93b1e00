/*
 * Runs a tutorial battle on top of the normal battle client. It reads tutorial settings from the
 * initial game data to pick scripted or freeplay mode and, in freeplay, builds a priority-sorted
 * list of tutorial events that battle events are checked against. Server messages registered in
 * add_listeners drive character, tooltip, resource and move prompts, which are passed on as static
 * events for UI listeners. A move prompt fills ForcedMove; the validation overrides then reject
 * any other action, and the matching completion callback raises the completion event and resets
 * it. Pausing freezes the turn clock in m_paused_turn_seconds_remaining until a pre_ action hook
 * calls resume_server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Tutorial-specific battle; every override either narrows what the player may do or adds tutorial
/// signalling before handing off to the base battle.
/// </summary>
public class BattleTutorial : Battle
{
	private const string EVENT_CLIENT_TUTORIAL_CANCEL_SLEEP = "tutorialCancelSleep";
	private const string EVENT_CLIENT_TUTORIAL_READY = "tutorialClientReady";
	private const string EVENT_CLIENT_TUTORIAL_SERVER_PAUSE = "tutorialServerPause";
	private const string EVENT_CLIENT_TUTORIAL_SERVER_RESUME = "tutorialServerResume";
	private const string EVENT_SERVER_TUTORIAL_CHARACTER_DISPLAY = "tutorial_character_display";
	private const string EVENT_SERVER_TUTORIAL_CHARACTER_HIDE = "tutorial_character_hide";
	private const string EVENT_SERVER_TUTORIAL_MOVE_DISPLAY = "tutorial_move_display";
	private const string EVENT_SERVER_TUTORIAL_RESOURCE_DISPLAY = "tutorial_resource_display";
	private const string EVENT_SERVER_TUTORIAL_RESOURCE_HIDE = "tutorial_resource_hide";
	private const string EVENT_SERVER_TUTORIAL_SERVER_PAUSE_COMPLETE = "tutorial_server_pause_complete";
	private const string EVENT_SERVER_TUTORIAL_SERVER_RESUME_COMPLETE = "tutorial_server_resume_complete";
	private const string EVENT_SERVER_TUTORIAL_SHOW_CARD = "tutorial_show_card";
	private const string EVENT_SERVER_TUTORIAL_TOOLTIP_DISPLAY = "tutorial_tooltip_display";
	private const string EVENT_SERVER_TUTORIAL_TOOLTIP_HIDE = "tutorial_tooltip_hide";
	private const string KEY_CARD = "card";
	private const string KEY_CHARACTER = "character";
	private const string KEY_DATA = "data";
	private const string KEY_DURATION = "duration";
	private const string KEY_FTUE_STEP = "ftue_step";
	private const string KEY_INDICATOR = "indicator";
	private const string KEY_MOVE_TYPE = "move_type";
	private const string KEY_NEXT_MOVE = "next_move";
	private const string KEY_PAUSE_GAME = "pause_game";
	private const string KEY_POSITION_UNIT = "unit_position";
	private const string KEY_POSITION_TARGET = "target_position";
	private const string KEY_RESOURCE = "resource";
	private const string KEY_RESOURCE_POSITION = "resource_position";
	private const string KEY_SHOW_TURN_TIMER = "show_turn_timer";
	private const string KEY_TIME = "time";
	private const string KEY_TEXT = "text";
	private const string KEY_TUTORIAL_EVENTS = "tutorial_events";
	private const string KEY_TUTORIAL_MODE = "tutorial_mode";
	private const string KEY_TUTORIAL_SETTINGS = "tutorial_settings";
	private const string KEY_WIDGET = "widget";
	/// <summary>
	/// Sentinel meaning "not paused": IsPaused treats any other stored value as paused, so
	/// pause_client stores a real remaining time and resume_client puts this value back.
	/// </summary>
	private const double UNPAUSED = double.NegativeInfinity;

	/// <summary>
	/// Stands in for the data block of a PLAYER_ACTION_INVALID move, which carries none, so the
	/// Contains lookups in on_tutorial_move_display find nothing and target, unit and card stay
	/// null. It is never written to here.
	/// </summary>
	private static readonly Dictionary<object, object> EMPTY_DICTIONARY = new Dictionary<object, object>();
	/// <summary>
	/// Maps the server's position word to the character anchor; an unmapped word makes
	/// on_tutorial_character_display drop the whole message.
	/// </summary>
	public static readonly Dictionary<string, TutorialCharacterPosition> CHARACTER_POSITIONS = new Dictionary<string, TutorialCharacterPosition>
	{
		{
			"BOTTOM",
			TutorialCharacterPosition.Bottom
		},
		{
			"RIGHT",
			TutorialCharacterPosition.Right
		},
		{
			"LEFT",
			TutorialCharacterPosition.Left
		}
	};
	/// <summary>
	/// Looked up with the optional second word of the server's character string; an unknown word
	/// drops the message.
	/// </summary>
	public static readonly Dictionary<string, TutorialCharacterTextPosition> CHARACTER_TEXT_POSITIONS = new Dictionary<string, TutorialCharacterTextPosition>
	{
		{
			"LEFT",
			TutorialCharacterTextPosition.Left
		},
		{
			"OK",
			TutorialCharacterTextPosition.OK
		},
		{
			"TOP",
			TutorialCharacterTextPosition.Top
		}
	};
	/// <summary>
	/// Looked up with the first word of the server's character string; an unknown variant drops the
	/// message.
	/// </summary>
	public static readonly Dictionary<string, TutorialCharacterVariant> CHARACTER_VARIANTS = new Dictionary<string, TutorialCharacterVariant>
	{
		{
			"NORMAL",
			TutorialCharacterVariant.Normal
		},
		{
			"CRAZED",
			TutorialCharacterVariant.Crazed
		},
		{
			"AWE_INSPIRED",
			TutorialCharacterVariant.AweInspired
		}
	};
	/// <summary>
	/// Keyed by the id of the server's next_move block; an unknown id makes
	/// on_tutorial_move_display stop after the requirements have already been reset.
	/// </summary>
	public static readonly Dictionary<string, ForcedMoveType> FORCED_MOVE_TYPES = new Dictionary<string, ForcedMoveType>
	{
		{
			"PLAYER_PLAY_CARD",
			ForcedMoveType.CardPlay
		},
		{
			"PLAYER_END_TURN",
			ForcedMoveType.EndTurn
		},
		{
			"PLAYER_MANA_COIN",
			ForcedMoveType.ManaCoin
		},
		{
			"PLAYER_MULLIGAN",
			ForcedMoveType.Mulligan
		},
		{
			"PLAYER_ATTACK_UNIT",
			ForcedMoveType.UnitAttack
		},
		{
			"PLAYER_MOVE_UNIT",
			ForcedMoveType.UnitMove
		},
		{
			"PLAYER_EMOTE",
			ForcedMoveType.Emote
		},
		{
			"PLAYER_ACTION_INVALID",
			ForcedMoveType.Invalid
		}
	};
	/// <summary>
	/// An indicator value that is missing or unmapped falls back to None in
	/// on_tutorial_move_display.
	/// </summary>
	private static readonly Dictionary<string, TutorialIndicatorType> INDICATOR_TYPES = new Dictionary<string, TutorialIndicatorType>
	{
		{
			"NONE",
			TutorialIndicatorType.None
		},
		{
			"ARROW",
			TutorialIndicatorType.Arrow
		},
		{
			"ARROW_WITH_TRAIL",
			TutorialIndicatorType.ArrowWithTrail
		}
	};
	/// <summary>
	/// A tutorial_mode value that is missing or unmapped leaves the battle in Scripted mode.
	/// </summary>
	private static readonly Dictionary<string, BattleTutorialMode> TUTORIAL_MODES = new Dictionary<string, BattleTutorialMode>
	{
		{
			"freeplay",
			BattleTutorialMode.Freeplay
		},
		{
			"scripted",
			BattleTutorialMode.Scripted
		}
	};

	/// <summary>
	/// Set by skip so the resign completion quits with the TutorialSkip source instead of running
	/// normal resign handling.
	/// </summary>
	private bool m_is_skipping;
	/// <summary>
	/// Earliest Main.CurrentTime at which cancel_sleep may emit again. It limits that message to
	/// once per second and is pushed one second out whenever a character, resource or tooltip
	/// prompt appears.
	/// </summary>
	private double m_next_cancel_sleep_time;
	/// <summary>
	/// Remaining turn seconds captured when pausing. TurnSecondsRemaining reports this value while
	/// paused, and resume_server restarts the clock from it.
	/// </summary>
	private double m_paused_turn_seconds_remaining = UNPAUSED;
	/// <summary>
	/// Set from the server's tutorial_show_card time and cleared to zero each time the action queue
	/// empties.
	/// </summary>
	private float m_min_card_show_duration;
	/// <summary>
	/// Read from tutorial settings with a default of false; while false, TurnSecondsRemaining
	/// reports -1.
	/// </summary>
	private bool m_show_turn_timer;
	/// <summary>
	/// Computed from the REVEAL_TOWER event in setup_tutorial_events; stays false when that event
	/// is absent.
	/// </summary>
	private bool m_start_with_tower_card;

	public bool IsTrainingTutorial { get; private set; }
	public string TutorialID { get; private set; }
	public List<TutorialEvent> TutorialEvents { get; private set; }
	public BattleTutorialMode TutorialMode { get; private set; }

	public override bool AllowExit
	{
		// Training tutorials can always be exited, whatever the base rule says.
		get { return base.AllowExit || IsTrainingTutorial; }
	}

	public override bool AllowResign
	{
		get { return false; }
	}

	public override bool AllowSkip
	{
		get
		{
			// Checks the skip flags up to this tutorial's battle index, clamped to the last entry.
			// Example: index 1 with three flags checks entries 0 and 1; index 5 with three flags
			// checks 0 through 2. A negative index runs no iterations, giving false.
			int limit = Math.Min(
				MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_index(TutorialID),
				ABVariables.TUTORIAL_SKIP_BUTTONS.Length - 1);
			for (int i = 0; i <= limit; i++)
			{
				if (ABVariables.TUTORIAL_SKIP_BUTTONS[i].Value)
				{
					// Any enabled flag offers skip only when exit is not allowed, so the two
					// options are never offered together.
					return !AllowExit;
				}
			}

			return false;
		}
	}

	public override BattleType BattleType
	{
		get { return IsTrainingTutorial ? BattleType.TutorialTraining : BattleType.Tutorial; }
	}

	public bool IsPaused
	{
		get { return (m_paused_turn_seconds_remaining != UNPAUSED); }
	}

	public override float MinCardShowDuration
	{
		get { return m_min_card_show_duration; }
	}

	public override bool ShowTurnTimer
	{
		get { return m_show_turn_timer; }
	}

	public override bool StartWithTowerCard
	{
		get { return m_start_with_tower_card; }
	}

	public override double TurnSecondsRemaining
	{
		get
		{
			// Return -1 if showing turn timer is disabled.
			if (!m_show_turn_timer)
			{
				return -1.0;
			}

			// While paused the frozen value is returned, so the displayed timer stops instead of
			// counting down with the base clock.
			return IsPaused ? m_paused_turn_seconds_remaining : base.TurnSecondsRemaining;
		}
	}

	public delegate void TutorialCharacterShowAction(
		TutorialCharacterVariant variant,
		TutorialCharacterPosition position,
		TutorialCharacterTextPosition text_position,
		string text,
		bool slide_in);

	public static event TutorialCharacterShowAction on_battle_tutorial_character_show_event;
	public static event Action on_battle_tutorial_character_dismiss_event;
	public static event Action on_battle_tutorial_connection_error_event;
	public static event Action<TutorialEvent> on_battle_tutorial_event_triggered_event;
	public static event Action<ForcedMove, TutorialIndicatorType> on_battle_tutorial_force_move_event;
	public static event Action<ForcedMove> on_battle_tutorial_force_move_complete_event;
	public static event Action<bool> on_battle_tutorial_pause_event;
	public static event Action<string, IntVector2> on_battle_tutorial_step_show_event;
	public static event Action<string> on_battle_tutorial_step_dismiss_event;
	public static event Action<string, string, float> on_battle_tutorial_tooltip_show_event;
	public static event Action<string> on_battle_tutorial_tooltip_dismiss_event;

	/// <summary>
	/// Only the ID is stored here; training status, mode and events are filled in by on_init from
	/// the server's game data.
	/// </summary>
	public BattleTutorial(string tutorial_id,
												string battle_token,
												string player_battle_id,
												CardManager card_manager,
												SocketIOAdapterBase socket_adapter = null)
			: base(battle_token, player_battle_id, card_manager, socket_adapter)
	{
		TutorialID = tutorial_id;
	}

	public static bool is_battle_tutorial<T>() where T : TutorialBattleBase
	{
		// Checks the battle currently held by Main.BattleManager.
		return is_battle_tutorial<T>(Main.BattleManager.Battle);
	}

	public static bool is_battle_tutorial<T>(Battle battle) where T : TutorialBattleBase
	{
		BattleTutorial battle_tutorial = battle as BattleTutorial;
		// True only for a tutorial battle whose ID equals the ID the TutorialManager associates
		// with T; null or a non-tutorial battle gives false.
		return battle_tutorial != null && battle_tutorial.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<T>();
	}

	public static bool is_battle_tutorial_scripted()
	{
		return is_battle_tutorial_scripted(Main.BattleManager.Battle);
	}

	public static bool is_battle_tutorial_scripted(Battle battle)
	{
		BattleTutorial battle_tutorial = battle as BattleTutorial;
		// A null or non-tutorial battle gives false rather than throwing.
		return battle_tutorial != null && battle_tutorial.TutorialMode == BattleTutorialMode.Scripted;
	}

	/// <summary>
	/// Ending the turn is refused while a forced move of another type is pending. In freeplay with
	/// actions still available, the turn-end event is first offered to the tutorial triggers. If
	/// one fires, the end is abandoned so the tutorial can prompt instead. Returns true only when
	/// base.end_turn ran and succeeded.
	/// </summary>
	public override bool end_turn()
	{
		bool success = false;

		if (HasForcedMove && ForcedMove.MoveType != ForcedMoveType.EndTurn)
		{
			return success;
		}

		m_end_turn_event = new BattleEventTurnEnd();

		TutorialEvent ftue_event = null;
		if (TutorialMode == BattleTutorialMode.Freeplay && local_player_has_remaining_actions())
		{
			ftue_event = check_tutorial_event_triggers(m_end_turn_event, 0f);
		}

		if (ftue_event != null)
		{
			// Dropping the event keeps a cancelled turn end from lingering in m_end_turn_event.
			m_end_turn_event = null;
		}
		else
		{
			// Queued with -1 and triggered locally so listeners see the turn end before the base
			// request is sent.
			m_end_turn_event.on_queued(-1);
			m_end_turn_event.trigger();
		}

		if (ftue_event == null)
		{
			success = base.end_turn();
		}

		return success;
	}

	/// <summary>
	/// Fixed thresholds that ignore the player type. Example: 2 damage gives 0, 3 or 4 gives 0.15,
	/// and 5 or more gives 0.3.
	/// </summary>
	public override float get_damage_intensity(BattlePlayerType player_type, int damage_amount)
	{
		if (damage_amount < 3)
		{
			return 0f;
		}
		else if (damage_amount <= 4)
		{
			return 0.15f;
		}
		return 0.3f;
	}

	/// <summary>
	/// With a forced move pending, only a mulligan of exactly the one forced card passes. Example:
	/// with card A forced, [A] proceeds, while [B] or [A, B] returns silently without calling the
	/// base.
	/// </summary>
	public override void mulligan(List<CardReferenceBase> cards)
	{
		if (HasForcedMove)
		{
			if (ForcedMove.MoveType != ForcedMoveType.Mulligan)
			{
				return;
			}
			else if (cards.Count != 1)
			{
				return;
			}
			else if (cards[0] != ForcedMove.Card)
			{
				return;
			}
		}

		base.mulligan(cards);
	}

	public override PlayerActionError send_emote(EmoteBase emote, bool local_only = false)
	{
		// The caller's local_only argument is ignored and true is always passed on.
		return base.send_emote(emote, true);
	}

	public override PlayerActionError use_mana_coin()
	{
		PlayerActionError error = PlayerActionError.Invalid;

		// Invalid is returned without calling the base when a different forced move is pending.
		if (HasForcedMove && ForcedMove.MoveType != ForcedMoveType.ManaCoin)
		{
			return error;
		}

		return base.use_mana_coin();
	}

	/// <summary>
	/// Sends tutorialCancelSleep only when the battle is not quitting, the one-second gap has
	/// passed, no actions are queued, and any pending forced move is of the Invalid type.
	/// </summary>
	public void cancel_sleep()
	{
		if (BattleState == BattleState.Quitting)
		{
			return;
		}
		else if (Main.CurrentTime < m_next_cancel_sleep_time)
		{
			return;
		}
		else if (ActionManager.NumActionsRemaining > 0)
		{
			return;
		}
		else if (HasForcedMove && ForcedMove.MoveType != ForcedMoveType.Invalid)
		{
			return;
		}

		// Set before emitting so a second call within the same second is dropped.
		m_next_cancel_sleep_time = Main.CurrentTime + 1.0;
		SocketAdapter.emit(EVENT_CLIENT_TUTORIAL_CANCEL_SLEEP, (IDictionary)null);
	}

	// Called from the tutorial when the current step is complete.
	public void continue_tutorial()
	{
		// States are compared by their numeric order, so every state ordered before Resigning
		// counts as still running. With actions still queued nothing is sent; the queue-empty
		// listener calls this again once they finish.
		if ((int) BattleState < (int) BattleState.Resigning &&
		    ActionManager != null &&
		    ActionManager.NumActionsRemaining == 0)
		{
			SocketAdapter.emit(EVENT_CLIENT_TUTORIAL_READY, (IDictionary)null);
		}
	}

	/// <summary>
	/// Returns the first tutorial event that fires for this battle event, or null. Only freeplay,
	/// the local player's active turn and loaded events are considered.
	/// </summary>
	public TutorialEvent check_tutorial_event_triggers(BattleEventBase battle_event, float idle_duration)
	{
		if (TutorialMode == BattleTutorialMode.Scripted)
		{
			return null;
		}
		else if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local)
		{
			return null;
		}
		else if (TutorialEvents == null)
		{
			return null;
		}

		TutorialEvent ftue_event = null;
		// The list is sorted by descending priority. Reaching an active event stops the scan, so
		// an active event blocks every lower-priority event while higher-priority ones ahead of it
		// can still fire.
		for (int i = 0, count = TutorialEvents.Count; i < count; i++)
		{
			TutorialEvent ftue = TutorialEvents[i];

			if (ftue.IsActive)
			{
				break;
			}
			else if (ftue.can_be_triggered(battle_event, this, idle_duration))
			{
				ftue_event = ftue;
				break;
			}
		}

		// Listeners hear about a trigger before the caller acts on the returned event.
		if (ftue_event != null && on_battle_tutorial_event_triggered_event != null)
		{
			on_battle_tutorial_event_triggered_event(ftue_event);
		}

		return ftue_event;
	}

	// Called from Freeplay FTUE events when a Forced Move is complete.
	// May be called when the move is invalid in the first place, if the game should not be paused.
	public void clear_force_move()
	{
		ForcedMove = null;
	}

	// Called from Freeplay FTUE events to simulate the local player only being able to do a single move.
	public void force_move(ForcedMoveType forced_move_type,
												IntVector2 target = null,
												CardReferenceBase card = null,
												UnitBase unit = null,
												TutorialIndicatorType indicator_type = TutorialIndicatorType.None,
												bool preview = false,
												bool suggested = false)
	{
		// The existing ForcedMove instance is reused and every field overwritten, so holders of
		// the reference see the new move. The indicator is not stored; it only goes out with the
		// event.
		if (ForcedMove == null)
		{
			ForcedMove = new ForcedMove();
		}

		ForcedMove.MoveType = forced_move_type;
		ForcedMove.Card = card;
		ForcedMove.Unit = unit;
		ForcedMove.Suggested = suggested;
		ForcedMove.Target = target;
		ForcedMove.Preview = preview;

		if (on_battle_tutorial_force_move_event != null)
		{
			on_battle_tutorial_force_move_event(ForcedMove, indicator_type);
		}
	}

	public bool has_shown_tutorial_event(string event_id)
	{
		if (string.IsNullOrEmpty(event_id) || TutorialEvents == null)
		{
			return false;
		}

		TutorialEvent ftue_event = TutorialEvents.Find(x => x.ID == event_id);
		if (ftue_event == null)
		{
			return false;
		}
		// A negative RoundShown means not yet shown; an empty ID, no events or an unknown ID all
		// give false.
		return ftue_event.RoundShown >= 0;
	}

	// Called when the server is sending hard-coded events to the client.
	public void pause_client()
	{
		// Freezes the clock at the base battle's current remaining time.
		pause_client(base.TurnSecondsRemaining);
	}

	// Called when the server is sending hard-coded events to the client and the client needs a custom timer value above zero.
	public void pause_client(double turn_seconds_remaining)
	{
		// Storing any value other than UNPAUSED marks the battle paused; this overload does not
		// contact the server.
		m_paused_turn_seconds_remaining = turn_seconds_remaining;

		if (on_battle_tutorial_pause_event != null)
		{
			on_battle_tutorial_pause_event(true);
		}
	}

	// Called when the server is triggering Freeplay FTUE events with different requirements.
	public bool pause_server(TutorialEvent tutorial_event = null)
	{
		// Returns true without emitting again if already paused. Otherwise it freezes the local
		// clock, sends the pause request with the optional ftue_step id, and returns false.
		if (IsPaused)
		{
			return true;
		}

		pause_client();

		Hashtable data = null;
		if (tutorial_event != null)
		{
			data = new Hashtable();
			data[KEY_FTUE_STEP] = tutorial_event.ID;
		}
		SocketAdapter.emit(EVENT_CLIENT_TUTORIAL_SERVER_PAUSE, data);
		return false;
	}

	public void resume_client()
	{
		// Restores the sentinel without touching TurnEndTime, so the base clock shows whatever
		// time it already had.
		m_paused_turn_seconds_remaining = UNPAUSED;

		if (on_battle_tutorial_pause_event != null)
		{
			on_battle_tutorial_pause_event(false);
		}
	}

	public void resume_client(double turn_seconds_remaining)
	{
		// Re-bases the turn end so the base clock counts down from the given value. Example:
		// resuming with 12.5 seconds at CurrentTime 100 sets TurnEndTime to 112.5.
		TurnEndTime = Main.CurrentTime + turn_seconds_remaining;
		resume_client();
	}

	public bool resume_server()
	{
		// Returns false and sends nothing when not paused, which lets the pre_ hooks call this on
		// every action.
		if (!IsPaused)
		{
			return false;
		}

		// The clock restarts from the frozen remaining time before the server is told to resume.
		resume_client(m_paused_turn_seconds_remaining);
		SocketAdapter.emit(EVENT_CLIENT_TUTORIAL_SERVER_RESUME, (IDictionary)null);
		return true;
	}

	public void skip()
	{
		m_is_skipping = true;
		// Queued outgoing events are cancelled before resigning; the resign completion then sees
		// m_is_skipping and quits with the skip source.
		SocketAdapter.cancel_queued_events();
		resign();
	}

	/// <summary>
	/// Calls to this method are removed from builds that define neither DEBUG nor UNITY_EDITOR.
	/// </summary>
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_set_tutorial_id(string tutorial_id)
	{
		TutorialID = tutorial_id;
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		// Feeds every battle event's begin and completion into the tutorial trigger checks.
		BattleEventBase.on_battle_event_complete_event += on_battle_event_complete_listener;
		BattleEventBase.on_battle_event_begin_event += on_battle_event_begin_listener;

		// Each server tutorial message is routed to its handler below; remove_listeners detaches
		// the static battle event handlers.
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_CHARACTER_DISPLAY, on_tutorial_character_display);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_CHARACTER_HIDE, on_tutorial_character_hide);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_MOVE_DISPLAY, on_tutorial_move_display);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_RESOURCE_DISPLAY, on_tutorial_resource_display);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_RESOURCE_HIDE, on_tutorial_resource_hide);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_SERVER_PAUSE_COMPLETE, on_tutorial_server_pause_complete);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_SERVER_RESUME_COMPLETE, on_tutorial_server_resume_complete);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_SHOW_CARD, on_tutorial_show_card);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_TOOLTIP_DISPLAY, on_tutorial_tooltip_display);
		SocketAdapter.register_callback(EVENT_SERVER_TUTORIAL_TOOLTIP_HIDE, on_tutorial_tooltip_hide);
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		BattleEventBase.on_battle_event_complete_event -= on_battle_event_complete_listener;
		BattleEventBase.on_battle_event_begin_event -= on_battle_event_begin_listener;

		// Each tutorial event detaches its own listeners too; none exist in scripted mode, where
		// TutorialEvents stays null.
		if (TutorialEvents != null)
		{
			for (int i = 0, count = TutorialEvents.Count; i < count; i++)
			{
				TutorialEvents[i].remove_listeners();
			}
		}
	}

	/// <summary>
	/// Every application of game data also sets the pause state from pause_game, so a missing flag
	/// resumes the clock. A missing game block returns false even when the base succeeded.
	/// </summary>
	protected override bool apply_game_data(IDictionary data, bool force_synchronize = false)
	{
		bool success = base.apply_game_data(data, force_synchronize);

		IDictionary game_data = null;
		if (!DictHelper.try_get_object(data, KEY_GAME, out game_data, true))
		{
			return false;
		}

		// Optional: Toggle the client-side timer on/off.
		bool pause_game = false;
		DictHelper.try_get_bool(game_data, KEY_PAUSE_GAME, out pause_game, false);

		if (pause_game)
		{
			pause_client();
		}
		else
		{
			resume_client();
		}

		return success;
	}

	protected override void on_init(IDictionary data)
	{
		// Scripted mode is set first, so missing game data or settings leave a scripted tutorial
		// with no events.
		IsTrainingTutorial = MonoBehaviourSingleton<TutorialManager>.Instance.is_training_tutorial(TutorialID);

		TutorialMode = BattleTutorialMode.Scripted;

		IDictionary game_data = null;
		if (!DictHelper.try_get_object(data, KEY_GAME, out game_data, true))
		{
			return;
		}

		IDictionary tutorial_settings = null;
		if (!DictHelper.try_get_object(game_data, KEY_TUTORIAL_SETTINGS, out tutorial_settings, false))
		{
			return;
		}

		DictHelper.try_get_bool(tutorial_settings, KEY_SHOW_TURN_TIMER, out m_show_turn_timer, false);

		BattleTutorialMode tutorial_mode = BattleTutorialMode.Scripted;
		if (DictHelper.try_get_enum(tutorial_settings, KEY_TUTORIAL_MODE, TUTORIAL_MODES, out tutorial_mode, false))
		{
			TutorialMode = tutorial_mode;
		}

		// Tutorial events are only built in freeplay mode; scripted tutorials rely on server
		// messages alone.
		if (tutorial_mode == BattleTutorialMode.Freeplay)
		{
			IDictionary tutorial_events = null;
			if (DictHelper.try_get_object(tutorial_settings, KEY_TUTORIAL_EVENTS, out tutorial_events, false))
			{
				setup_tutorial_events(tutorial_events);
			}
		}
	}


	/// <summary>
	/// When the action queue drains, the card show delay is cleared and, if the battle is still
	/// running, the server is told the client is ready.
	/// </summary>
	protected override void on_battle_action_manager_queue_empty_listener()
	{
		base.on_battle_action_manager_queue_empty_listener();

		// Don't wait to show the next tutorial step once the battle actions are complete.
		m_min_card_show_duration = 0.0f;
		if ((int) BattleState < (int) BattleState.Resigning)
		{
			continue_tutorial();
		}
	}

	/// <summary>
	/// With a forced move pending, an attack passes only when its preview flag matches the forced
	/// move's, the type is UnitAttack, the attacker is the forced unit, and the target stands on
	/// the forced Target position. A null target is rejected.
	/// </summary>
	protected override PlayerActionError is_valid_attack(UnitBase attacker, UnitBase target, bool preview)
	{
		// Preview attacks are used to highlight actionable units, but in scripted tutorial we want to hide it all!
		if (preview && TutorialMode == BattleTutorialMode.Scripted)
		{
			return PlayerActionError.Invalid;
		}

		// Validation for tutorial FTUEs.
		if (HasForcedMove)
		{
			if (ForcedMove.Preview != preview)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.MoveType != ForcedMoveType.UnitAttack)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.Unit != attacker)
			{
				return PlayerActionError.Invalid;
			}
			else if (target == null || target.BoardPosition != ForcedMove.Target)
			{
				return PlayerActionError.Invalid;
			}
		}

		return base.is_valid_attack(attacker, target, preview);
	}

	/// <summary>
	/// Same pattern as is_valid_attack for moves: matching preview flag, UnitMove type, the forced
	/// unit and the forced board position.
	/// </summary>
	protected override PlayerActionError is_valid_move(UnitBase unit, IntVector2 board_position, bool preview)
	{
		// Preview moves are used to highlight actionable units, but in scripted tutorial we want to hide it all!
		if (preview && TutorialMode == BattleTutorialMode.Scripted)
		{
			return PlayerActionError.Invalid;
		}

		// Validation for tutorial FTUEs.
		if (HasForcedMove)
		{
			if (ForcedMove.Preview != preview)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.MoveType != ForcedMoveType.UnitMove)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.Unit != unit)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.Target != board_position)
			{
				return PlayerActionError.Invalid;
			}
		}

		return base.is_valid_move(unit, board_position, preview);
	}

	/// <summary>
	/// Same pattern for card plays, except that a null forced Target accepts any board position.
	/// </summary>
	protected override PlayerActionError is_valid_play(CardReferenceBase card, IntVector2 board_position, bool preview, bool debug_force = false)
	{
		// Preview plays are used to highlight actionable cards, but in scripted tutorial we want to hide it all!
		if (preview && TutorialMode == BattleTutorialMode.Scripted)
		{
			return PlayerActionError.Invalid;
		}

		// Validation for tutorial FTUEs.
		if (HasForcedMove)
		{
			if (ForcedMove.Preview != preview)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.MoveType != ForcedMoveType.CardPlay)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.Card != card)
			{
				return PlayerActionError.Invalid;
			}
			else if (ForcedMove.Target != null && ForcedMove.Target != board_position)
			{
				return PlayerActionError.Invalid;
			}
		}

		return base.is_valid_play(card, board_position, preview, debug_force);
	}

	/// <summary>
	/// Each player action resumes a paused freeplay step first, restarting the clock and telling
	/// the server.
	/// </summary>
	protected override void pre_attack_unit(UnitBase attacker, UnitBase target, bool preview)
	{
		resume_server();
	}

	protected override void pre_end_turn()
	{
		resume_server();
	}

	protected override void pre_move_unit(UnitBase unit, IntVector2 board_position, bool preview, bool debug_opponent)
	{
		resume_server();
	}

	protected override void pre_play_card()
	{
		resume_server();
	}

	protected override void pre_use_mana_coin()
	{
		resume_server();
	}

	/// <summary>
	/// The skip flag replaces the base resign handling with a direct quit.
	/// </summary>
	protected override void on_battle_resign_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (m_is_skipping)
		{
			quit_battle(BattleQuitSource.TutorialSkip);
		}
		else
		{
			base.on_battle_resign_complete(data, request, triggered_player_id, event_id);
		}
	}

	/// <summary>
	/// A suggested card play is left in place when the card is played; only a required one is
	/// completed and reset.
	/// </summary>
	protected override void on_card_play_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (ForcedMove != null && ForcedMove.MoveType == ForcedMoveType.CardPlay && !ForcedMove.Suggested)
		{
			if (on_battle_tutorial_force_move_complete_event != null)
			{
				on_battle_tutorial_force_move_complete_event(ForcedMove);
			}

			reset_requirements();
		}

		base.on_card_play_complete(data, request, triggered_player_id, event_id);
	}

	/// <summary>
	/// Before the battle is active, or at any time in scripted mode, connection errors go to the
	/// tutorial's own listeners instead of the base handling.
	/// </summary>
	protected override void on_connection_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
	{
		if ((int) BattleState < (int) BattleState.Active || TutorialMode == BattleTutorialMode.Scripted)
		{
			if (on_battle_tutorial_connection_error_event != null)
			{
				on_battle_tutorial_connection_error_event();
			}
		}
		else
		{
			base.on_connection_error(error_name, request, triggered_player_id, event_id);
		}
	}

	/// <summary>
	/// Each completion override below finishes a pending forced move of its own type, raising the
	/// completion event and resetting the move before the base handling runs.
	/// </summary>
	protected override void on_mana_coin_use_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (HasForcedMove && ForcedMove.MoveType == ForcedMoveType.ManaCoin)
		{
			if (on_battle_tutorial_force_move_complete_event != null)
			{
				on_battle_tutorial_force_move_complete_event(ForcedMove);
			}

			reset_requirements();
		}

		base.on_mana_coin_use_complete(data, request, triggered_player_id, event_id);
	}

	protected override void on_mulligan_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (HasForcedMove && ForcedMove.MoveType == ForcedMoveType.Mulligan)
		{
			if (on_battle_tutorial_force_move_complete_event != null)
			{
				on_battle_tutorial_force_move_complete_event(ForcedMove);
			}

			reset_requirements();
		}

		base.on_mulligan_complete(data, request, triggered_player_id, event_id);
	}

	protected override void on_turn_end_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (HasForcedMove && ForcedMove.MoveType == ForcedMoveType.EndTurn)
		{
			if (on_battle_tutorial_force_move_complete_event != null)
			{
				on_battle_tutorial_force_move_complete_event(ForcedMove);
			}

			reset_requirements();
		}

		base.on_turn_end_complete(data, request, triggered_player_id, event_id);
	}

	/// <summary>
	/// A paused turn end also counts as completing a forced EndTurn move.
	/// </summary>
	protected override void on_turn_end_paused(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (HasForcedMove && ForcedMove.MoveType == ForcedMoveType.EndTurn)
		{
			if (on_battle_tutorial_force_move_complete_event != null)
			{
				on_battle_tutorial_force_move_complete_event(ForcedMove);
			}

			reset_requirements();
		}

		base.on_turn_end_paused(data, request, triggered_player_id, event_id);
	}

	/// <summary>
	/// Needs the character, position and text keys; any missing or unmapped piece drops the message
	/// without showing anything.
	/// </summary>
	private void on_tutorial_character_display(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (!DictHelper.contains_all_keys(data, KEY_CHARACTER, KEY_POSITION, KEY_TEXT))
		{
			return;
		}

		// KEY_CHARACTER: Expected format:
		// NORMAL | CRAZED | AWE_INSPIRED
		// NORMAL | CRAZED | AWE_INSPIRED TOP | LEFT
		string character = null;
		if (!DictHelper.try_get_object(data, KEY_CHARACTER, out character, true))
		{
			return;
		}

		// The first word picks the variant and an optional second word the text position, which
		// defaults to Left. Example: "CRAZED TOP" gives Crazed and Top, "CRAZED" gives Crazed and
		// Left, and "CRAZED UP" is dropped. Words after the second are ignored.
		string[] character_types = character.Split(' ');
		if (character_types.Length == 0)
		{
			return;
		}

		TutorialCharacterVariant character_variant = TutorialCharacterVariant.None;
		if (!CHARACTER_VARIANTS.TryGetValue(character_types[0], out character_variant))
		{
			return;
		}

		TutorialCharacterTextPosition character_text_position = TutorialCharacterTextPosition.Left;
		if ((character_types.Length > 1) && (!CHARACTER_TEXT_POSITIONS.TryGetValue(character_types[1], out character_text_position)))
		{
			return;
		}

		TutorialCharacterPosition character_position = TutorialCharacterPosition.Right;
		if (!DictHelper.try_get_enum(data, KEY_POSITION, CHARACTER_POSITIONS, out character_position, true))
		{
			return;
		}

		string text = null;
		if (!DictHelper.try_get_object(data, KEY_TEXT, out text, true))
		{
			return;
		}

		// Showing a prompt holds off cancel_sleep for another second.
		m_next_cancel_sleep_time = Main.CurrentTime + 1.0;

		string move_type = null;
		// Slide-in is used only when move_type is present and exactly "SLIDE".
		bool slide_in = DictHelper.try_get_object(data, KEY_MOVE_TYPE, out move_type, false) && move_type == "SLIDE";

		if (on_battle_tutorial_character_show_event != null)
		{
			on_battle_tutorial_character_show_event(character_variant, character_position, character_text_position, text, slide_in);
		}
	}

	private void on_tutorial_character_hide(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (on_battle_tutorial_character_dismiss_event != null)
		{
			on_battle_tutorial_character_dismiss_event();
		}
	}

	/// <summary>
	/// The previous forced move is reset before parsing, so any early return leaves no old prompt
	/// active.
	/// </summary>
	private void on_tutorial_move_display(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		reset_requirements();

		IDictionary next_move = null;
		if (!DictHelper.try_get_object(data, KEY_NEXT_MOVE, out next_move, true))
		{
			return;
		}

		ForcedMoveType forced_move_type = ForcedMoveType.Invalid;
		if (!DictHelper.try_get_enum(next_move, KEY_ID, FORCED_MOVE_TYPES, out forced_move_type, true))
		{
			return;
		}

		IDictionary forced_move_data = null;
		if (forced_move_type == ForcedMoveType.Invalid)
		{
			forced_move_data = EMPTY_DICTIONARY;
		}
		else if (!DictHelper.try_get_object(next_move, KEY_DATA, out forced_move_data, true))
		{
			return;
		}

		// The position key is preferred over target_position; with neither present the target
		// stays null.
		IntVector2 target = null;
		if (forced_move_data.Contains(KEY_POSITION))
		{
			target = IntVector2.create(forced_move_data[KEY_POSITION]);
		}
		else if (forced_move_data.Contains(KEY_POSITION_TARGET))
		{
			target = IntVector2.create(forced_move_data[KEY_POSITION_TARGET]);
		}

		UnitBase unit = null;
		// A unit position that cannot be parsed or has no unit on it drops the whole prompt.
		if (forced_move_data.Contains(KEY_POSITION_UNIT))
		{
			IntVector2 unit_position = IntVector2.create(forced_move_data[KEY_POSITION_UNIT]);
			if (unit_position == null)
			{
				return;
			}

			unit = UnitManager.get_unit(unit_position);
			if (unit == null)
			{
				return;
			}
		}

		CardReferenceBase card = null;
		IDictionary card_data = null;
		if (DictHelper.try_get_object(forced_move_data, KEY_CARD, out card_data, false))
		{
			CardReferenceData crd = new CardReferenceData(card_data);
			card = CardManager.get_card_reference(crd);

			// A tower card overrides any unit found above with the local player's tower.
			if (card is CardReferenceTower)
			{
				unit = UnitManager.get_tower(BattlePlayerType.Local);
			}
		}

		TutorialIndicatorType indicator_type;
		if (!DictHelper.try_get_enum(data, KEY_INDICATOR, INDICATOR_TYPES, out indicator_type, false))
		{
			indicator_type = TutorialIndicatorType.None;
		}

		// Server prompts never set preview or suggested, so previews are rejected while such a
		// move is pending.
		force_move(forced_move_type, target, card, unit, indicator_type);
	}

	private void on_tutorial_resource_display(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		string resource = null;
		if (!DictHelper.try_get_object(data, KEY_RESOURCE, out resource, true))
		{
			return;
		}

		m_next_cancel_sleep_time = Main.CurrentTime + 1.0;

		// The position is read straight from the data without a key check.
		IntVector2 board_position = IntVector2.create(data[KEY_RESOURCE_POSITION]);
		if (on_battle_tutorial_step_show_event != null)
		{
			on_battle_tutorial_step_show_event(resource, board_position);
		}
	}

	private void on_tutorial_resource_hide(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		string resource = null;
		if (!DictHelper.try_get_object(data, KEY_RESOURCE, out resource, true))
		{
			return;
		}

		if (on_battle_tutorial_step_dismiss_event != null)
		{
			on_battle_tutorial_step_dismiss_event(resource);
		}
	}

	private void on_tutorial_server_pause_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		pause_client();
	}

	private void on_tutorial_server_resume_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		resume_client();
	}

	/// <summary>
	/// A missing or non-integer time leaves the current duration unchanged.
	/// </summary>
	private void on_tutorial_show_card(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		int duration = 0;
		if (!DictHelper.try_get_int(data, KEY_TIME, out duration, true))
		{
			return;
		}

		m_min_card_show_duration = duration;
	}

	private void on_tutorial_tooltip_display(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		string widget = null;
		if (!DictHelper.try_get_object(data, KEY_WIDGET, out widget, true))
		{
			return;
		}

		string text = null;
		if (!DictHelper.try_get_object(data, KEY_TEXT, out text, true))
		{
			return;
		}

		m_next_cancel_sleep_time = Main.CurrentTime + 1.0;

		// A missing duration is passed on as zero.
		double duration = 0f;
		DictHelper.try_get_double(data, KEY_DURATION, out duration, false);

		if (on_battle_tutorial_tooltip_show_event != null)
		{
			on_battle_tutorial_tooltip_show_event(widget, text, (float) duration);
		}
	}

	private void on_tutorial_tooltip_hide(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		string widget = null;
		if (!DictHelper.try_get_object(data, KEY_WIDGET, out widget, true))
		{
			return;
		}

		if (on_battle_tutorial_tooltip_dismiss_event != null)
		{
			on_battle_tutorial_tooltip_dismiss_event(widget);
		}
	}

	protected override void on_unit_attack_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (HasForcedMove && ForcedMove.MoveType == ForcedMoveType.UnitAttack)
		{
			if (on_battle_tutorial_force_move_complete_event != null)
			{
				on_battle_tutorial_force_move_complete_event(ForcedMove);
			}

			reset_requirements();
		}

		base.on_unit_attack_complete(data, request, triggered_player_id, event_id);
	}

	protected override void on_unit_move_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
	{
		if (HasForcedMove && ForcedMove.MoveType == ForcedMoveType.UnitMove)
		{
			if (on_battle_tutorial_force_move_complete_event != null)
			{
				on_battle_tutorial_force_move_complete_event(ForcedMove);
			}

			reset_requirements();
		}

		base.on_unit_move_complete(data, request, triggered_player_id, event_id);
	}

	/// <summary>
	/// Any real socket error ends the tutorial battle with the BattleError source; the base handler
	/// is not called.
	/// </summary>
	protected override void on_socket_error_listener(SocketErrorType error_type, string error_message)
	{
		if (error_type == SocketErrorType.None)
		{
			return;
		}

		quit_battle(BattleQuitSource.BattleError);
	}

	/// <summary>
	/// Resets the shared ForcedMove in place and announces it with no indicator so listeners can
	/// clear their highlights.
	/// </summary>
	private void reset_requirements()
	{
		if (ForcedMove == null)
		{
			return;
		}

		ForcedMove.reset();
		if (on_battle_tutorial_force_move_event != null)
		{
			on_battle_tutorial_force_move_event(ForcedMove, TutorialIndicatorType.None);
		}
	}

	/// <summary>
	/// Entries with a non-string or empty key, or a non-dictionary value, are skipped.
	/// </summary>
	private void setup_tutorial_events(IDictionary tutorial_events)
	{
		TutorialEvents = new List<TutorialEvent>(tutorial_events.Count);

		foreach (DictionaryEntry entry in tutorial_events)
		{
			string tutorial_event_id = entry.Key as string;
			IDictionary tutorial_event_data = entry.Value as IDictionary;

			if (string.IsNullOrEmpty(tutorial_event_id) || tutorial_event_data == null)
			{
				continue;
			}

			TutorialEvent tutorial_event = new TutorialEvent(tutorial_event_id, tutorial_event_data);
			TutorialEvents.Add(tutorial_event);

			// The tower card is present at start only when the current Round is already past
			// REVEAL_TOWER's trigger round. Example: Round 3 with trigger round 2 gives true.
			if (tutorial_event_id == "REVEAL_TOWER")
			{
				m_start_with_tower_card = (Round > tutorial_event.Trigger.Round);
			}
		}

		// Descending priority lets check_tutorial_event_triggers take the first match; List.Sort
		// is unstable, so equal priorities keep no guaranteed order.
		TutorialEvents.Sort((x, y) => y.Priority.CompareTo(x.Priority));
	}

	private void on_battle_event_complete_listener(BattleEventBase battle_event)
	{
		check_tutorial_event_triggers(battle_event, 0f);
	}

	private void on_battle_event_begin_listener(BattleEventBase battle_event)
	{
		// Turn-end events are skipped when they begin; end_turn runs its own trigger check before
		// queuing one.
		if (battle_event is BattleEventTurnEnd)
		{
			return;
		}

		check_tutorial_event_triggers(battle_event, 0f);
	}
}
