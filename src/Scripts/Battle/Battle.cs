/*
 * Models one networked battle on the client and keeps it in step with the battle server. Local
 * actions (card plays, unit moves and attacks, mulligan, emotes, mana coin, turn end) are checked
 * against the current BattleState and then emitted on the socket adapter. Server replies reach the
 * callbacks registered in add_listeners. Those callbacks apply player, game and board data, turn
 * event lists into battle events queued on the BattleActionManager, and raise the static events
 * that other code subscribes to. A battle moves through connect, init, player ready and turn begin
 * into TurnIdle; each action sets TurnBusy until its reply resets it. end_turn, battle_over and
 * tower death go through the action queue's empty notification before end_battle and quit_battle
 * tear everything down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

/// <summary>
/// A single networked battle between the local player and an opponent.
/// Sends player actions to the battle server and applies the server's responses.
/// </summary>
[Serializable]
public class Battle
{
    /// <summary>
    /// send_emote counts every accepted emote against this limit, local_only ones included. Nothing
    /// in this class resets the counter, so the 31st emote of a battle is refused with
    /// EmoteLimitReached.
    /// </summary>
    public const int MAX_EMOTES = 30;
    /// <summary>
    /// Starting value of m_round_max, and the fallback whenever applied game data lacks round_max.
    /// A later state update without that key therefore sets RoundMax back to 10 instead of keeping
    /// an earlier server value.
    /// </summary>
    public const int DEFAULT_ROUND_MAX = 10;
    /// <summary>
    /// Passed as the error name when a completion callback gets null data, or gets data without the
    /// expected action event. The reply then takes the same error path as a failure reported by the
    /// server, which also frees a TurnBusy turn.
    /// </summary>
    public const string ERROR_MISSING_DATA = "MISSING_DATA";

    /// <summary>
    /// Event names the client emits through SocketAdapter.emit. The strings must match the server
    /// protocol exactly; renaming a constant's value breaks that request.
    /// </summary>
    public const string EVENT_CLIENT_BATTLE_GET = "battleGet";
    public const string EVENT_CLIENT_CARD_PLAY = "cardPlay";
    public const string EVENT_CLIENT_DEBUG_BATTLE_RESTART = "debugBattleRestart";
    public const string EVENT_CLIENT_DISCONNECT_BATTLE = "disconnectBattle";
    public const string EVENT_CLIENT_GAME_STATE_VERSION_GET = "gameStateVersionGet";
    public const string EVENT_CLIENT_HAND_MULLIGAN = "handMulligan";
    public const string EVENT_CLIENT_PLAYER_EMOTE = "playerEmote";
    public const string EVENT_CLIENT_PLAYER_READY = "playerReady";
    public const string EVENT_CLIENT_RESIGN = "battleResign";
    public const string EVENT_CLIENT_TURN_END = "turnEnd";
    public const string EVENT_CLIENT_UNIT_ATTACK = "unitAttack";
    public const string EVENT_CLIENT_UNIT_MOVE = "unitMove";
    public const string EVENT_CLIENT_USE_MANA_COIN = "playerManaCoinUse";
    public const string EVENT_CLIENT_DEBUG_AUTOPLAY_TOGGLE = "debugAutoplayToggle";
    public const string EVENT_CLIENT_DEBUG_FORCE_LOOT_DROP = "debugForceLootDrop";
    public const string EVENT_CLIENT_DEBUG_MANA_TOGGLE = "debugManaToggle";
    public const string EVENT_CLIENT_DEBUG_MOVE_HINT = "debugMoveHint";
    public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_DECK = "debugOverrideSetDeck";
    public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_MAX_ROUNDS = "debugOverrideSetMaxRounds";
    public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_ROUND = "debugOverrideSetRound";
    public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_TIMER = "debugOverrideSetTimer";
    public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_TURN = "debugOverrideSetTurn";
    public const string EVENT_CLIENT_DEBUG_OVERRIDE_SET_PLAYER_MANA = "debugOverrideSetPlayerMana";
    public const string EVENT_CLIENT_DEBUG_CLEAR_ALL_UNITS = "debugClearAllUnits";
    public const string EVENT_CLIENT_DEBUG_PLAYER_SHUFFLE_CARDS = "debugPlayerShuffleCards";
    public const string EVENT_CLIENT_DEBUG_TIMEOUT_RESUME = "debugTimeoutResume";
    public const string EVENT_CLIENT_DEBUG_TURN_TIMER_TOGGLE = "debugTurnTimerToggle";
    public const string EVENT_CLIENT_DEBUG_UNIT_HEALTH_FULL = "debugUnitHealthFull";
    public const string EVENT_CLIENT_DEBUG_UNIT_HEALTH_ONE = "debugUnitHealthOne";
    public const string EVENT_CLIENT_DEBUG_UNIT_HEALTH_UBER = "debugUnitHealthUber";
    public const string EVENT_CLIENT_DEBUG_UNIT_OWNER_TOGGLE = "debugUnitOwnerToggle";

    /// <summary>
    /// Server event names, each registered in add_listeners with a success handler and, for replies
    /// to requests, usually an error handler. Several debug names do not end in _complete; they are
    /// matched as exact strings, so keep them as they are.
    /// </summary>
    public const string EVENT_SERVER_BATTLE_INITIALIZED = "battle_initialized";
    public const string EVENT_SERVER_BATTLE_RESIGN_COMPLETE = "battle_resign_complete";
    public const string EVENT_SERVER_BATTLE_OVER = "battle_over";
    public const string EVENT_SERVER_BATTLE_RECONNECT = "battle_reconnect";
    public const string EVENT_SERVER_CANCEL_MATCH = "cancel_match";
    public const string EVENT_SERVER_CARD_PLAY_COMPLETE = "card_play_complete";
    public const string EVENT_SERVER_CONNECTION_EVENT = "connection_event";
    public const string EVENT_SERVER_GAME_STATE = "game_state";
    public const string EVENT_SERVER_GAME_STATE_VERSION_GET_COMPLETE = "game_state_version_get_complete";
    public const string EVENT_SERVER_MULLIGAN_BEGIN = "mulligan_begin";
    public const string EVENT_SERVER_MULLIGAN_COMPLETE = "hand_mulligan_complete";
    public const string EVENT_SERVER_MULLIGAN_TIMEOUT = "mulligan_timeout";
    public const string EVENT_SERVER_OPPONENT_DISCONNECT = "opponent_disconnect";
    public const string EVENT_SERVER_OPPONENT_RECONNECT = "opponent_reconnect";
    public const string EVENT_SERVER_PLAYER_EMOTE = "player_emote_complete";
    public const string EVENT_SERVER_PLAYER_READY = "player_ready_complete";
    public const string EVENT_SERVER_ROUND_BEGIN = "round_begin";
    public const string EVENT_SERVER_ROUND_END = "round_end";
    public const string EVENT_SERVER_TURN_BEGIN = "turn_begin";
    public const string EVENT_SERVER_TURN_END_COMPLETE = "turn_end_complete";
    public const string EVENT_SERVER_TURN_END_PAUSED = "turn_end_paused";
    public const string EVENT_SERVER_TURN_TIMEOUT = "turn_timeout";
    public const string EVENT_SERVER_UNIT_ATTACK_COMPLETE = "unit_attack_complete";
    public const string EVENT_SERVER_UNIT_MOVE_COMPLETE = "unit_move_complete";
    public const string EVENT_SERVER_USE_MANA_COIN_COMPLETE = "player_mana_coin_use_complete";
    public const string EVENT_SERVER_DEBUG_AUTOPLAY_TOGGLE_COMPLETE = "debug_autoplay_toggle_complete";
    public const string EVENT_SERVER_DEBUG_TURN_TIMER_TOGGLE_COMPLETE = "debug_turn_timer_toggle_complete";
    public const string EVENT_SERVER_DEBUG_MANA_TOGGLE = "debug_mana_toggle_complete";
    public const string EVENT_SERVER_DEBUG_MOVE_HINT_COMPLETE = "debug_move_hint_complete";
    public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_DECK = "debug_override_set_deck_complete";
    public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_MAX_ROUNDS = "debug_override_set_max_rounds";
    public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_ROUND = "debug_override_set_round_complete";
    public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_TIMER = "debug_override_set_timer_complete";
    public const string EVENT_SERVER_DEBUG_PLAYER_SHUFFLE_CARDS = "debug_player_shuffle_cards";
    public const string EVENT_SERVER_DEBUG_TIMEOUT_RESUME_COMPLETE = "debug_timeout_resume_complete";
    public const string EVENT_SERVER_DEBUG_UNIT_HEALTH_FULL = "debug_unit_health_full_complete";
    public const string EVENT_SERVER_DEBUG_UNIT_HEALTH_ONE = "debug_unit_health_one_complete";
    public const string EVENT_SERVER_DEBUG_UNIT_HEALTH_UBER = "debug_unit_health_uber_complete";
    public const string EVENT_SERVER_DEBUG_UNIT_OWNER_TOGGLE = "debug_unit_owner_toggle_complete";
    public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_TURN = "debug_override_set_turn_complete";
    public const string EVENT_SERVER_DEBUG_OVERRIDE_SET_PLAYER_MANA = "debug_override_set_player_mana_complete";
    public const string EVENT_SERVER_DEBUG_CLEAR_ALL_UNITS = "debug_clear_all_units";

    /// <summary>
    /// Dictionary keys used both in payloads sent by the client and in data read from server
    /// replies. A few payload keys ("max_rounds", "turn") are written inline in the debug methods
    /// rather than taken from here.
    /// </summary>
    public const string KEY_ARENA_ID = "arena_id";
    public const string KEY_ARENA_ID_OVERRIDE = "arena_id_override";
    public const string KEY_BASE_ID = "base_id";
    public const string KEY_BATTLE_TYPE = "battle_type";
    public const string KEY_BOARD = "board";
    public const string KEY_CARD_LEVEL = "card_level";
    public const string KEY_CARDS = "cards";
    public const string KEY_CARDS_MULLIGANED = "cards_mulliganed";
    public const string KEY_DEBUG = "debug";
    public const string KEY_EMOTE = "emote";
    public const string KEY_EVENTS = "events";
    public const string KEY_FORCE = "force";
    public const string KEY_GAME = "game";
    public const string KEY_ID = "id";
    public const string KEY_IS_QUICK_PLAY = "is_quick_play";
    public const string KEY_LOSER = "loser_id";
    public const string KEY_LOSER_TROPHIES = "loser_trophies";
    public const string KEY_MANA = "mana";
    public const string KEY_MANA_POOL_NEW = "mana_pool_new";
    public const string KEY_MULLIGAN_NUMBER_OF_CARDS = "mulligan_number_of_cards";
    public const string KEY_MULLIGAN_TIMER = "mulligan_timer";
    public const string KEY_OPPONENT = "opponent";
    public const string KEY_PERFORMER = "performer";
    public const string KEY_PLAYER_ACTIVE_ID = "active_player_id";
    public const string KEY_PLAYER_FIRST_ID = "first_player_id";
    public const string KEY_PLAYERS = "players";
    public const string KEY_POSITION = "position";
    public const string KEY_POSITIONS = "positions";
    public const string KEY_PREVIEW = "preview";
    public const string KEY_RESULTS = "results";
    public const string KEY_ROUND = "round";
    public const string KEY_ROUND_MAX = "round_max";
    public const string KEY_SHOW_MULLIGAN = "show_mulligan";
    public const string KEY_TARGET = "target";
    public const string KEY_TARGET_POSITION = "target_position";
    public const string KEY_TIE = "tie";
    public const string KEY_TILES = "tiles";
    public const string KEY_TIMER = "timer";
    public const string KEY_TURN_TIMER_LEFT = "turn_timer_left";
    public const string KEY_TURN_TIME_MS = "turn_time_ms";
    public const string KEY_UNIT = "unit";
    public const string KEY_UNIT_ID = "unit_id";
    public const string KEY_VERSION = "version";
    public const string KEY_WINNER = "winner_id";
    public const string KEY_WINNER_TROPHIES = "winner_trophies";

    /// <summary>
    /// Server battle type key -> BattleType.
    /// </summary>
    public static readonly Dictionary<string, BattleType> BATTLE_TYPE_TABLE = new Dictionary<string, BattleType>()
    {
        { "rank", BattleType.Ranked },
        { "clan", BattleType.Clan },
        { "friend", BattleType.Friendly },
        { "ftue", BattleType.Tutorial },
        { "training", BattleType.Training },
    };

    /// <summary>
    /// All events are static, so handlers are shared by every Battle instance, and most pass the
    /// Battle so subscribers can tell instances apart. Each is raised behind a null check, so
    /// having no subscribers is fine; subscribers must remove themselves.
    /// </summary>
    public static event Action<Battle, CardActionPlay> on_battle_card_play_event;
    public static event Action<CardReferenceBase, IntVector2, PlayerActionError> on_battle_card_play_error_event;
    public static event Action<Battle> on_battle_connect_begin_event;
    public static event Action<Battle> on_battle_connect_event;
    public static event Action<Battle> on_battle_debug_clearing_all_units_event;
    public static event Action<Battle> on_battle_debug_set_deck_event;
    public static event Action<Battle> on_battle_debug_setting_deck_event;
    public static event Action<Battle> on_battle_debug_set_round_event;
    public static event Action<Battle> on_battle_debug_shuffle_cards_event;
    public static event Action<int> on_battle_debug_unit_toggled_owner_event;
    public static event Action<int> on_battle_debug_unit_toggling_owner_event;
    public static event Action<BattlePlayer, string> on_battle_emote_event;
    public static event Action<Battle, bool> on_battle_init_complete_event;
    public static event Action<Battle, bool> on_battle_init_start_event;
    public static event Action<string, IDictionary> on_battle_mana_coin_use_error_event;
    public static event Action<double> on_battle_mulligan_phase_begin_event;
    public static event Action<List<string>> on_battle_mulligan_phase_complete_event;
    public static event Action on_battle_mulligan_phase_time_out_event;
    public static event Action on_battle_opponent_disconnect_event;
    public static event Action on_battle_opponent_reconnect_event;
    public static event Action<Battle, BattlePlayer, bool> on_battle_over_event;
    public static event Action on_battle_player_ready_event;
    public static event Action<string> on_battle_preview_event;
    public static event Action<Battle, BattleQuitSource> on_battle_quit_event;
    public static event Action<Battle> on_battle_round_begin_event;
    public static event Action<Battle> on_battle_round_end_event;
    public static event Action<Battle> on_battle_server_unavailable_event;
    public static event Action<Battle, BattleEventTurnBegin> on_battle_turn_begin_event;
    public static event Action<Battle> on_battle_turn_beginning_event;
    public static event Action<Battle, bool, int> on_battle_turn_end_event;
    public static event Action<Battle> on_battle_turn_end_pause_event;
    public static event Action<Battle, UnitActionAttack, bool> on_battle_unit_attack_event;
    public static event Action<UnitBase, UnitBase, PlayerActionError> on_battle_unit_attack_error_event;
    public static event Action<Battle, UnitActionMove> on_battle_unit_move_event;
    public static event Action<UnitBase, IntVector2, PlayerActionError> on_battle_unit_move_error_event;

    /// <summary>
    /// Compared with each key of the server's players dictionary in apply_player_data: the matching
    /// entry becomes the Local player and any other key becomes the Enemy.
    /// </summary>
    protected string m_player_battle_id;
    /// <summary>
    /// Set from battle_over results (null for a tie or an id that matches no player) or by
    /// on_unit_action_begin_listener when a tower dies. Read by IsLocalPlayerWinning,
    /// WasTowerDestroyed and on_battle_over_event.
    /// </summary>
    protected BattlePlayer m_winner;
    /// <summary>
    /// Created by end_turn, completed in on_turn_end_complete and cancelled in on_turn_end_error.
    /// Both of those set it back to null, which lets the next end_turn create a fresh one.
    /// </summary>
    protected BattleEventTurnEnd m_end_turn_event;

    private BattleType m_battle_type;
    /// <summary>
    /// Set true by on_turn_timeout and false by on_turn_end_paused. It is reported later by
    /// on_timeout_resume_complete. on_turn_end_complete does not read it and always reports false.
    /// </summary>
    private bool m_has_turn_timed_out;
    private GameMode m_game_mode;
    /// <summary>
    /// Event id of the single outstanding preview request. Every action method calls cancel_preview
    /// first, so at most one preview is pending. Replies whose event id differs from this value are
    /// ignored.
    /// </summary>
    private string m_preview_event_id;
    /// <summary>
    /// Holds the turn-begin event between on_turn_begin and its completion.
    /// on_player_ready_complete checks it to raise the turn-begin notification when it arrives
    /// after the event has already become active.
    /// </summary>
    private BattleEventTurnBegin m_turn_begin_event;
    /// <summary>
    /// Keyed by player type, so it holds at most one Local and one Enemy player. apply_player_data
    /// fills it the first time each type appears; quit_battle shuts the players down and clears it.
    /// </summary>
    private Dictionary<BattlePlayerType, BattlePlayer> m_players = new Dictionary<BattlePlayerType, BattlePlayer>(2);
    private int m_round_max = DEFAULT_ROUND_MAX;
    /// <summary>
    /// Overwritten only when game data carries both show_mulligan and mulligan_number_of_cards.
    /// Otherwise it keeps its last value, true until the server says otherwise.
    /// </summary>
    private bool m_should_show_mulligan = true;

    /// <summary>
    /// Sets the battle up without connecting: the state stays Invalid until connect is called. Both
    /// managers are created and set up here, and this is the only place they are created;
    /// quit_battle shuts them down and sets them to null.
    /// </summary>
    public Battle(string battle_token, string player_battle_id, CardManager card_manager, SocketIOAdapterBase socket_adapter = null)
    {
        BattleToken = battle_token;
        m_player_battle_id = player_battle_id;
        CardManager = card_manager;

        // A caller may pass its own adapter; when none is given, a new SocketIOAdapter is made for
        // this battle.
        if (socket_adapter == null)
        {
            socket_adapter = new SocketIOAdapter();
        }
        SocketAdapter = socket_adapter;

        BattleState = BattleState.Invalid;

        ActionManager = new BattleActionManager();
        ActionManager.setup();

        UnitManager = new UnitManager();
        UnitManager.setup();
    }

    public BattleActionManager ActionManager { get; private set; }
    public int ArenaID { get; private set; }
    public BattleState BattleState { get; private set; }
    public string BattleToken { get; private set; }
    public CardManager CardManager { get; private set; }
    public ForcedMove ForcedMove { get; protected set; }
    /// <summary>
    /// Updated from the version field of every applied game data.
    /// on_game_state_version_get_complete compares a server version against it to decide whether a
    /// full battleGet refetch is needed.
    /// </summary>
    public int GameStateVersion { get; private set; }
    /// <summary>
    /// Set once in init: true when the local player's BoardSide is Right.
    /// </summary>
    public bool IsBoardInverted { get; private set; }
    public bool IsOpponentConnected { get; private set; }
    public int NumEmotesSent { get; protected set; }
    public int NumMulliganCards { get; private set; }
    public BattlePlayer PlayerActive { get; private set; }
    public BattlePlayer PlayerFirst { get; private set; }
    public bool IsReconnectedBattle { get; private set; }
    public int Round { get; private set; }
    public int TrophyDelta { get; private set; }
    /// <summary>
    /// Absolute time, on the Main.CurrentTime clock, at which the turn ends; -1 means the turn has
    /// no timer. For example, 15000 ms left read at CurrentTime 100 gives 115.
    /// </summary>
    public double TurnEndTime { get; protected set; }
    public UnitManager UnitManager { get; private set; }
    public CardReferenceBase SelectedCard { get; set; }
    public UnitBase SelectedUnit { get; set; }
    public SocketIOAdapterBase SocketAdapter { get; private set; }

    public BattlePlayer ActiveBattlePlayer { get { return PlayerActive; } }
    public UnitManager Map { get { return UnitManager; } }

    /// <summary>
    /// The half of the board, in the server's coordinates, that the local player plays from.
    /// </summary>
    public BattleHalf BattleHalf
    {
        // Before any player data is applied, no local player exists and the property falls back to
        // BattleHalf.Local.
        get
        {
            BattlePlayer local_player = get_player(BattlePlayerType.Local);
            return local_player != null ? local_player.BattleHalf : BattleHalf.Local;
        }
    }

    public bool IsLocalPlayerInBattle
    {
        get
        {
            // Relies on the declared order of BattleState. The battle counts from Initialized up
            // to, but not including, BattleEnding, and also needs a local player, which
            // quit_battle removes.
            return BattleState >= BattleState.Initialized && BattleState < BattleState.BattleEnding && get_player(BattlePlayerType.Local) != null;
        }
    }

    public virtual bool AllowExit
    {
        get
        {
            // In the base class only Training battles allow exit. on_battle_resign_complete ends
            // and quits the battle only when this is true.
            return m_battle_type == BattleType.Training;
        }
    }

    public virtual bool AllowResign
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The virtual flags below return fixed defaults here. Subclasses change behaviour by
    /// overriding them rather than by setting state.
    /// </summary>
    public virtual bool AllowSkip
    {
        get
        {
            return false;
        }
    }

    public virtual BattleType BattleType
    {
        get
        {
            return m_battle_type;
        }
    }

    public virtual float MinCardShowDuration
    {
        get
        {
            return 0f;
        }
    }

    public virtual bool ShowTurnTimer
    {
        get
        {
            return true;
        }
    }

    public virtual bool StartWithTowerCard
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Seconds left in the current turn, or -1 if the turn has no timer.
    /// </summary>
    public virtual double TurnSecondsRemaining
    {
        get
        {
            // Example: TurnEndTime 115 at CurrentTime 110 gives 5 seconds; at CurrentTime 120 the
            // result is clamped to 0; a TurnEndTime of -1 returns -1.
            return TurnEndTime < 0d ? -1d : Math.Max(0d, TurnEndTime - Main.CurrentTime);
        }
    }

    public bool HasForcedMove
    {
        get
        {
            // A ForcedMove whose Suggested flag is false counts as forced and one with the flag
            // true counts as only suggested. A null ForcedMove is neither, so the two properties
            // are never both true.
            return ForcedMove != null && !ForcedMove.Suggested;
        }
    }

    public bool HasSuggestedMove
    {
        get
        {
            return ForcedMove != null && ForcedMove.Suggested;
        }
    }

    public bool IsLocalPlayerTurn
    {
        get
        {
            return PlayerActive != null && PlayerActive.BattlePlayerType == BattlePlayerType.Local;
        }
    }

    public bool IsLocalPlayerWinning
    {
        get
        {
            // A declared local winner decides at once. Any other case, including a declared enemy
            // winner, falls through to the tower comparison below.
            if (m_winner != null && m_winner.BattlePlayerType == BattlePlayerType.Local)
            {
                return true;
            }

            // Strictly greater HP wins: local 12 against enemy 8 gives true, while equal HP or a
            // missing tower gives false.
            UnitBase local_tower = UnitManager.get_tower(BattlePlayerType.Local);
            UnitBase enemy_tower = UnitManager.get_tower(BattlePlayerType.Enemy);
            return local_tower != null && enemy_tower != null && local_tower.CurrentHP > enemy_tower.CurrentHP;
        }
    }

    public GameMode GameMode
    {
        get
        {
            return m_game_mode;
        }
    }

    public bool IsTurnOver
    {
        get
        {
            // Both the deferred state (waiting for queued actions) and the state after turnEnd is
            // sent count as over, so end_turn refuses a second request in either.
            return BattleState == BattleState.TurnEnding || BattleState == BattleState.TurnOver;
        }
    }

    public int RoundMax
    {
        get
        {
            return m_round_max;
        }
    }

    public bool ShouldShowMulligan
    {
        get
        {
            return m_should_show_mulligan;
        }
    }

    public bool WasTowerDestroyed
    {
        get
        {
            // A tie or undecided battle has no winner, so the answer is false.
            if (m_winner == null)
            {
                return false;
            }

            // The loser is the type opposite the winner. Its tower counts as destroyed when the
            // tower exists and its HP is not above zero.
            BattlePlayerType loser_type = m_winner.BattlePlayerType == BattlePlayerType.Local ?
                BattlePlayerType.Enemy :
                BattlePlayerType.Local;
            UnitBase tower = UnitManager.get_tower(loser_type);
            return tower != null && !(tower.CurrentHP > 0);
        }
    }

    public static BattleType get_battle_type(string key)
    {
        // On a miss, TryGetValue writes default(BattleType) into the out variable. So "rank" gives
        // Ranked, while an unknown key gives the enum's default value.
        BattleType battle_type = BattleType.Invalid;
        BATTLE_TYPE_TABLE.TryGetValue(key, out battle_type);
        return battle_type;
    }

    public void cancel_preview()
    {
        // Nothing is pending when the id is empty. Clearing the id makes any late reply for the
        // cancelled request fail the id check in preview_events and handle_preview_error.
        if (string.IsNullOrEmpty(m_preview_event_id))
        {
            return;
        }

        SocketAdapter.cancel_event(m_preview_event_id);
        m_preview_event_id = null;
    }

    public void check_game_state_version()
    {
        // The reply is handled by on_game_state_version_get_complete, which refetches the whole
        // battle only if the server's version is newer. on_application_resume_listener calls this
        // on app resume.
        SocketAdapter.emit(EVENT_CLIENT_GAME_STATE_VERSION_GET, (IDictionary)null);
    }

    public virtual void connect(Dictionary<string, string> parameters)
    {
        // The state becomes Connecting before the socket connects, so on_socket_connect_listener
        // can move it to Connected, and a disconnect during connecting is ignored. Callbacks are
        // registered before connect, so events arriving right after connecting already have
        // handlers.
        BattleState = BattleState.Connecting;
        add_listeners();
        SocketAdapter.connect(parameters);

        if (on_battle_connect_begin_event != null)
        {
            on_battle_connect_begin_event(this);
        }
    }

    public virtual bool end_turn()
    {
        // Only the local player's own turn can be ended, and only once: TurnEnding and TurnOver
        // both make IsTurnOver true.
        if (IsTurnOver || PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local)
        {
            return false;
        }

        pre_end_turn();

        // The turn-end event is created and triggered once per request and stays in
        // m_end_turn_event until the server answers.
        if (m_end_turn_event == null)
        {
            m_end_turn_event = new BattleEventTurnEnd();
            m_end_turn_event.on_queued(-1);
            m_end_turn_event.trigger();
        }

        // With no battle actions left to play, turnEnd is sent now. Otherwise the state becomes
        // TurnEnding, and on_battle_action_manager_queue_empty_listener sends turnEnd once the
        // queue drains. The method returns true in both cases.
        if (ActionManager.NumActionsRemaining == 0)
        {
            BattleState = BattleState.TurnOver;
            SocketAdapter.emit(EVENT_CLIENT_TURN_END, (IDictionary)null);
        }
        else
        {
            BattleState = BattleState.TurnEnding;
        }
        return true;
    }

    /// <summary>
    /// Damage relative to the tower's maximum HP. For example, 250 damage against a 1000 MaxHP
    /// tower gives 0.25. Values above 1 are possible, and a missing tower gives 0.
    /// </summary>
    public virtual float get_damage_intensity(BattlePlayerType player_type, int damage_amount)
    {
        UnitBase tower = UnitManager.get_tower(player_type);
        return tower != null ? (float)damage_amount / (float)tower.MaxHP : 0f;
    }

    /// <summary>
    /// Sends each card to replace as its base id and level under cards_mulliganed.
    /// on_mulligan_complete reads the base ids back from the request to report which cards were
    /// replaced, and on_mulligan_error reports null.
    /// </summary>
    public virtual void mulligan(List<CardReferenceBase> cards)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        List<Dictionary<string, object>> card_list = new List<Dictionary<string, object>>();
        foreach (CardReferenceBase card in cards)
        {
            card_list.Add(new Dictionary<string, object>()
            {
                { KEY_BASE_ID, card.BaseID },
                { KEY_CARD_LEVEL, card.Level },
            });
        }
        data[KEY_CARDS_MULLIGANED] = card_list;
        SocketAdapter.emit(EVENT_CLIENT_HAND_MULLIGAN, (IDictionary)data);
    }

    public BattlePlayer get_player(BattlePlayerType battle_player_type)
    {
        // Invalid is never stored, so it returns null without a lookup.
        if (battle_player_type == BattlePlayerType.Invalid)
        {
            return null;
        }

        BattlePlayer player = null;
        if (m_players.TryGetValue(battle_player_type, out player))
        {
            return player;
        }
        return null;
    }

    public BattlePlayer get_player(string player_battle_id)
    {
        // The local entry is checked before the enemy entry, and matching uses each BattlePlayer's
        // own ID. A null or empty id, or an id that matches neither player, returns null.
        if (string.IsNullOrEmpty(player_battle_id))
        {
            return null;
        }

        BattlePlayer player = null;
        if (m_players.TryGetValue(BattlePlayerType.Local, out player) && player != null && player.ID == player_battle_id)
        {
            return player;
        }
        if (m_players.TryGetValue(BattlePlayerType.Enemy, out player) && player != null && player.ID == player_battle_id)
        {
            return player;
        }
        return null;
    }

    public virtual PlayerActionError attack_unit(UnitBase attacker, UnitBase target, bool preview = false)
    {
        // Any earlier preview is cancelled first, so only the latest request can show a preview.
        cancel_preview();

        PlayerActionError error = is_valid_attack(attacker, target, preview);
        if (error != PlayerActionError.None)
        {
            // Failed previews return their error quietly; only real attempts raise the error
            // event.
            if (!preview && on_battle_unit_attack_error_event != null)
            {
                on_battle_unit_attack_error_event(attacker, target, error);
            }
            return error;
        }

        pre_attack_unit(attacker, target, preview);

        // The server receives instance ids plus the board indexes of attacker and target.
        Dictionary<string, object> performer = new Dictionary<string, object>()
        {
            { KEY_ID, attacker.InstanceID },
        };
        Dictionary<string, object> target_data = new Dictionary<string, object>()
        {
            { KEY_ID, target.InstanceID },
        };
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_PERFORMER, performer },
            { KEY_POSITION, attacker.BoardPosition.Index },
            { KEY_TARGET, target_data },
            { KEY_TARGET_POSITION, target.BoardPosition.Index },
        };

        if (preview)
        {
            data[KEY_PREVIEW] = true;
        }
        else
        {
            // A real request sets TurnBusy. Every is_valid_* check then refuses further actions
            // until the attack reply or error sets the state back to TurnIdle.
            BattleState = BattleState.TurnBusy;
        }

        // The emit returns an event id. Keeping it for previews lets preview_events and
        // handle_preview_error recognise the matching reply.
        string event_id = SocketAdapter.emit(EVENT_CLIENT_UNIT_ATTACK, (IDictionary)data);
        if (preview)
        {
            m_preview_event_id = event_id;
        }
        return PlayerActionError.None;
    }

    public virtual PlayerActionError move_unit(UnitBase unit, IntVector2 board_position, bool preview = false, bool debug_opponent = false)
    {
        // Same flow as attack_unit: cancel the old preview, validate, hook, build the payload,
        // then mark TurnBusy or record the preview id.
        cancel_preview();

        PlayerActionError error = is_valid_move(unit, board_position, preview);
        if (error != PlayerActionError.None)
        {
            if (!preview && on_battle_unit_move_error_event != null)
            {
                on_battle_unit_move_error_event(unit, board_position, error);
            }
            return error;
        }

        pre_move_unit(unit, board_position, preview, debug_opponent);

        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_UNIT_ID, unit.InstanceID },
            { KEY_POSITION, unit.BoardPosition.Index },
            { KEY_TARGET_POSITION, board_position.Index },
        };

        if (preview)
        {
            data[KEY_PREVIEW] = true;
        }
        else
        {
            BattleState = BattleState.TurnBusy;
        }

        // Unlike play_card, the opponent flag is added whenever debug_opponent is set, without
        // needing a debug-force flag.
        if (debug_opponent)
        {
            data[KEY_OPPONENT] = true;
        }

        string event_id = SocketAdapter.emit(EVENT_CLIENT_UNIT_MOVE, (IDictionary)data);
        if (preview)
        {
            m_preview_event_id = event_id;
        }
        return PlayerActionError.None;
    }

    public virtual PlayerActionError play_card(CardReferenceBase card, IntVector2 board_position, bool preview = false, bool debug_force = false, bool debug_opponent = false)
    {
        cancel_preview();

        // Validation may bypass the casting rules when debug_force is set on a debug build; see
        // is_valid_play.
        PlayerActionError error = is_valid_play(card, board_position, preview, debug_force);
        if (error != PlayerActionError.None)
        {
            if (!preview && on_battle_card_play_error_event != null)
            {
                on_battle_card_play_error_event(card, board_position, error);
            }
            return error;
        }

        pre_play_card();

        Dictionary<string, object> data = new Dictionary<string, object>();
        data[KEY_BASE_ID] = card.BaseID;
        data[KEY_CARD_LEVEL] = card.Level;
        // The server expects a list of positions; a play always sends exactly one board index.
        data[KEY_POSITIONS] = new int[] { board_position.Index };

        // is_valid_play narrows only its own copy of debug_force. Here the flag is still the
        // caller's value, so the debug and opponent keys follow the caller's arguments.
        if (debug_force)
        {
            data[KEY_DEBUG] = true;
            if (debug_opponent)
            {
                data[KEY_OPPONENT] = true;
            }
        }

        if (preview)
        {
            data[KEY_PREVIEW] = true;
        }
        else
        {
            BattleState = BattleState.TurnBusy;
        }

        string event_id = SocketAdapter.emit(EVENT_CLIENT_CARD_PLAY, (IDictionary)data);
        if (preview)
        {
            m_preview_event_id = event_id;
        }
        return PlayerActionError.None;
    }

    public virtual PlayerActionError send_emote(EmoteBase emote, bool local_only = false)
    {
        if (emote == null)
        {
            return PlayerActionError.Invalid;
        }

        // Example: with 29 emotes sent, the next is accepted and the count becomes 30; the one
        // after returns EmoteLimitReached.
        if (NumEmotesSent >= MAX_EMOTES)
        {
            return PlayerActionError.EmoteLimitReached;
        }

        // The count goes up before the emit, so emotes shown only on this client also use up the
        // limit.
        NumEmotesSent++;

        if (!local_only)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data[KEY_EMOTE] = emote.ID;
            SocketAdapter.emit(EVENT_CLIENT_PLAYER_EMOTE, (IDictionary)data);
        }

        // The local echo is raised straight away. on_player_emote_complete skips server echoes
        // from the local player, so an emote is shown once.
        if (on_battle_emote_event != null)
        {
            on_battle_emote_event(get_player(BattlePlayerType.Local), emote.ID);
        }
        return PlayerActionError.None;
    }

    public virtual PlayerActionError use_mana_coin()
    {
        // Checks run in a fixed order: local player's turn, TurnIdle state, then an available
        // coin; each failure returns Invalid. No TurnBusy is set, so the reply only queues events.
        if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local)
        {
            return PlayerActionError.Invalid;
        }

        if (BattleState != BattleState.TurnIdle)
        {
            return PlayerActionError.Invalid;
        }

        if (!PlayerActive.HasManaCoin)
        {
            return PlayerActionError.Invalid;
        }

        pre_use_mana_coin();
        SocketAdapter.emit(EVENT_CLIENT_USE_MANA_COIN, (IDictionary)null);
        return PlayerActionError.None;
    }

    /// <summary>
    /// Can the local player still cast a card or act with one of their units this turn?
    /// </summary>
    public bool local_player_has_remaining_actions()
    {
        // Checks short-circuit in order: the tower card, then any card in hand that can be cast,
        // then any local spawned unit able to attack or move-attack.
        BattlePlayer player = get_player(BattlePlayerType.Local);
        bool has_actions = player.can_cast_card(player.TowerCard) == PlayerActionError.None;
        has_actions = has_actions || player.Hand.Any(card => player.can_cast_card(card) == PlayerActionError.None);
        has_actions = has_actions || UnitManager.SpawnedUnits.Any(pair =>
            pair.Value.Owner.BattlePlayerType == BattlePlayerType.Local &&
            (pair.Value.can_attack(false) || pair.Value.can_move_attack(false)));
        return has_actions;
    }

    /// <summary>
    /// The player whose turn it is, whose hand and actions the automation plays from.
    /// </summary>
    public BattlePlayer load_active_queue()
    {
        return PlayerActive;
    }

    public void player_ready()
    {
        // The reply sets PlayerReady in on_player_ready_complete, which starts any battle actions
        // queued while waiting.
        SocketAdapter.emit(EVENT_CLIENT_PLAYER_READY, (IDictionary)null);
    }

    public void resign()
    {
        // The adapter's queued events are cancelled before the resign request is emitted.
        // on_battle_resign_complete handles the reply.
        SocketAdapter.cancel_queued_events();
        SocketAdapter.emit(EVENT_CLIENT_RESIGN, (IDictionary)null);
    }

    public void quit_battle(BattleQuitSource source)
    {
        // The Quitting state makes repeated calls no-ops, for example when a socket error and a
        // disconnect both arrive.
        if (BattleState == BattleState.Quitting)
        {
            return;
        }

        BattleState = BattleState.Quitting;
        // Listeners go first, so no server callback or static event reaches this battle during
        // teardown, including the disconnect triggered below.
        remove_listeners();

        if (ActionManager != null)
        {
            ActionManager.shutdown();
            ActionManager = null;
        }

        if (UnitManager != null)
        {
            UnitManager.shutdown();
            UnitManager = null;
        }

        SocketAdapter.disconnect();

        // Every player is shut down before the dictionary is cleared; get_player returns null from
        // then on.
        foreach (KeyValuePair<BattlePlayerType, BattlePlayer> pair in m_players)
        {
            pair.Value.shutdown();
        }
        m_players.Clear();

        // The quit event is raised last, so its handlers see a battle that is already torn down
        // and has state Quitting.
        if (on_battle_quit_event != null)
        {
            on_battle_quit_event(this, source);
        }
    }

    /// <summary>
    /// With Conditional, calls to these methods are left out of builds where neither DEBUG nor
    /// UNITY_EDITOR is defined at the call site. The methods themselves are still compiled.
    /// </summary>
    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_force_new_server()
    {
        // Takes the same steps as the ServiceUnavailable branch of on_socket_error_listener, minus
        // the switch back to Connecting.
        SocketAdapter.disconnect();
        if (on_battle_server_unavailable_event != null)
        {
            on_battle_server_unavailable_event(this);
        }
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_force_loot_drop()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_FORCE_LOOT_DROP, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_restart()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_BATTLE_RESTART, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_deck(CardReferenceBase[] cards)
    {
        string[] card_keys = new string[cards.Length];
        for (int i = 0; i < cards.Length; i++)
        {
            // Each card becomes a base id and level key, for example base id "abc" at level 2
            // gives "abc_L2".
            card_keys[i] = string.Format("{0}_L{1}", cards[i].BaseID, cards[i].Level);
        }

        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_CARDS, card_keys },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_OVERRIDE_SET_DECK, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_max_rounds(int max_rounds)
    {
        // This key is written inline and has no KEY_ constant.
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { "max_rounds", max_rounds },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_OVERRIDE_SET_MAX_ROUNDS, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_round(int round)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_ROUND, round },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_OVERRIDE_SET_ROUND, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_timer(float seconds)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_TIMER, seconds * 1000f },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_OVERRIDE_SET_TIMER, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_unit_health_full(UnitBase unit)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_UNIT_ID, unit.InstanceID },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_UNIT_HEALTH_FULL, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_unit_health_one(UnitBase unit)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_UNIT_ID, unit.InstanceID },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_UNIT_HEALTH_ONE, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_unit_health_uber(UnitBase unit)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_UNIT_ID, unit.InstanceID },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_UNIT_HEALTH_UBER, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_unit_toggle_owner(UnitBase unit)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_UNIT_ID, unit.InstanceID },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_UNIT_OWNER_TOGGLE, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_toggle_autoplay()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_AUTOPLAY_TOGGLE, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_toggle_turn()
    {
        // Sends 1 while it is the local player's turn and 0 otherwise. The registered reply
        // handler, on_debug_set_turn, is empty and leaves client state unchanged.
        int turn = IsLocalPlayerTurn ? 1 : 0;
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { "turn", turn },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_OVERRIDE_SET_TURN, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_player_mana(int mana)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { KEY_MANA, mana },
        };
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_OVERRIDE_SET_PLAYER_MANA, (IDictionary)data);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_clear_all_units()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_CLEAR_ALL_UNITS, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_shuffle_cards()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_PLAYER_SHUFFLE_CARDS, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_toggle_mana()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_MANA_TOGGLE, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_move_hint()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_MOVE_HINT, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_toggle_turn_timer()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_TURN_TIMER_TOGGLE, (IDictionary)null);
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void debug_set_type_and_mode(BattleType battle_type, GameMode game_mode)
    {
        // Only changes local fields; nothing is sent. Later game data replaces the game mode on
        // every apply, and the battle type whenever battle_type is present.
        m_battle_type = battle_type;
        m_game_mode = game_mode;
    }

    protected virtual void add_listeners()
    {
        // Static sources are subscribed with this instance's methods, so remove_listeners must
        // undo exactly these subscriptions or a quit battle would keep reacting.
        BattleActionManager.on_battle_action_manager_queue_empty_event += on_battle_action_manager_queue_empty_listener;
        BattleEventTurnBegin.on_battle_event_turn_begin_complete_event += on_battle_event_turn_begin_complete_listener;
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
        SocketIOAdapterBase.on_socket_connect_event += on_socket_connect_listener;
        SocketIOAdapterBase.on_socket_disconnect_event += on_socket_disconnect_listener;
        SocketIOAdapterBase.on_socket_error_event += on_socket_error_listener;
        UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;

        // Each server event gets a success handler and, where one exists, an error handler.
        // connection_event has only an error handler, which quits the battle.
        SocketAdapter.register_callback(EVENT_SERVER_BATTLE_INITIALIZED, on_battle_initialized, null);
        SocketAdapter.register_callback(EVENT_SERVER_BATTLE_RESIGN_COMPLETE, on_battle_resign_complete, null);
        SocketAdapter.register_callback(EVENT_SERVER_BATTLE_OVER, on_battle_over, null);
        SocketAdapter.register_callback(EVENT_SERVER_BATTLE_RECONNECT, on_battle_reconnect, null);
        SocketAdapter.register_callback(EVENT_SERVER_CANCEL_MATCH, on_cancel_match, null);
        SocketAdapter.register_callback(EVENT_SERVER_CARD_PLAY_COMPLETE, on_card_play_complete, on_card_play_error);
        SocketAdapter.register_callback(EVENT_SERVER_CONNECTION_EVENT, null, on_connection_error);
        SocketAdapter.register_callback(EVENT_SERVER_GAME_STATE, on_game_state, null);
        SocketAdapter.register_callback(EVENT_SERVER_GAME_STATE_VERSION_GET_COMPLETE, on_game_state_version_get_complete, null);
        SocketAdapter.register_callback(EVENT_SERVER_MULLIGAN_BEGIN, on_mulligan_begin, null);
        SocketAdapter.register_callback(EVENT_SERVER_MULLIGAN_COMPLETE, on_mulligan_complete, on_mulligan_error);
        SocketAdapter.register_callback(EVENT_SERVER_MULLIGAN_TIMEOUT, on_mulligan_timeout, null);
        SocketAdapter.register_callback(EVENT_SERVER_OPPONENT_DISCONNECT, on_opponent_disconnect, null);
        SocketAdapter.register_callback(EVENT_SERVER_OPPONENT_RECONNECT, on_opponent_reconnect, null);
        SocketAdapter.register_callback(EVENT_SERVER_PLAYER_EMOTE, on_player_emote_complete, null);
        SocketAdapter.register_callback(EVENT_SERVER_PLAYER_READY, on_player_ready_complete, on_player_ready_error);
        SocketAdapter.register_callback(EVENT_SERVER_ROUND_BEGIN, on_round_begin, null);
        SocketAdapter.register_callback(EVENT_SERVER_ROUND_END, on_round_end, null);
        SocketAdapter.register_callback(EVENT_SERVER_TURN_BEGIN, on_turn_begin, null);
        SocketAdapter.register_callback(EVENT_SERVER_TURN_END_COMPLETE, on_turn_end_complete, on_turn_end_error);
        SocketAdapter.register_callback(EVENT_SERVER_TURN_END_PAUSED, on_turn_end_paused, null);
        SocketAdapter.register_callback(EVENT_SERVER_TURN_TIMEOUT, on_turn_timeout, null);
        SocketAdapter.register_callback(EVENT_SERVER_UNIT_MOVE_COMPLETE, on_unit_move_complete, on_unit_move_error);
        SocketAdapter.register_callback(EVENT_SERVER_UNIT_ATTACK_COMPLETE, on_unit_attack_complete, on_unit_attack_error);
        SocketAdapter.register_callback(EVENT_SERVER_USE_MANA_COIN_COMPLETE, on_mana_coin_use_complete, on_mana_coin_use_error);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_AUTOPLAY_TOGGLE_COMPLETE, on_debug_autoplay_toggle_complete, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_MANA_TOGGLE, on_debug_mana_toggle, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_MOVE_HINT_COMPLETE, on_debug_move_hint_complete, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_OVERRIDE_SET_DECK, on_debug_set_deck, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_OVERRIDE_SET_MAX_ROUNDS, on_debug_set_max_rounds, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_OVERRIDE_SET_ROUND, on_debug_set_round, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_OVERRIDE_SET_TIMER, on_debug_set_timer, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_PLAYER_SHUFFLE_CARDS, on_debug_shuffle_cards, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_TURN_TIMER_TOGGLE_COMPLETE, on_debug_turn_timer_toggle, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_TIMEOUT_RESUME_COMPLETE, on_timeout_resume_complete, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_UNIT_HEALTH_FULL, on_debug_unit_health_full, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_UNIT_HEALTH_ONE, on_debug_unit_health_one, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_UNIT_HEALTH_UBER, on_debug_unit_health_uber, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_UNIT_OWNER_TOGGLE, on_debug_unit_toggle_owner, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_OVERRIDE_SET_TURN, on_debug_set_turn, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_OVERRIDE_SET_PLAYER_MANA, on_debug_set_player_mana, null);
        SocketAdapter.register_callback(EVENT_SERVER_DEBUG_CLEAR_ALL_UNITS, on_debug_clear_all_units, null);
    }

    protected virtual void remove_listeners()
    {
        BattleActionManager.on_battle_action_manager_queue_empty_event -= on_battle_action_manager_queue_empty_listener;
        BattleEventTurnBegin.on_battle_event_turn_begin_complete_event -= on_battle_event_turn_begin_complete_listener;
        SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
        SocketIOAdapterBase.on_socket_connect_event -= on_socket_connect_listener;
        SocketIOAdapterBase.on_socket_disconnect_event -= on_socket_disconnect_listener;
        SocketIOAdapterBase.on_socket_error_event -= on_socket_error_listener;
        UnitActionBase.on_unit_action_begin_event -= on_unit_action_begin_listener;

        // One call drops every adapter callback registered in add_listeners.
        SocketAdapter.unregister_all_callbacks();
    }

    /// <summary>
    /// Hook for subclasses, called by init after players and game data are applied and before the
    /// state becomes Initialized.
    /// </summary>
    protected virtual void on_init(IDictionary data)
    {
    }

    protected virtual PlayerActionError is_valid_attack(UnitBase attacker, UnitBase target, bool preview)
    {
        if (BattleState != BattleState.TurnIdle)
        {
            return PlayerActionError.Invalid;
        }

        if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local)
        {
            return PlayerActionError.Invalid;
        }

        PlayerActionError error = UnitManager.check_attack(attacker, target);
        // AttackFoiledByTaunt does not block the request; the attack is still sent and the
        // server's events decide what happens.
        if (error != PlayerActionError.None && error != PlayerActionError.AttackFoiledByTaunt)
        {
            return error;
        }
        return PlayerActionError.None;
    }

    protected virtual PlayerActionError is_valid_move(UnitBase unit, IntVector2 board_position, bool preview)
    {
        if (BattleState != BattleState.TurnIdle)
        {
            return PlayerActionError.Invalid;
        }

        if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local)
        {
            return PlayerActionError.Invalid;
        }

        // A null unit is reported as InvalidTile, the same as an unreachable position.
        if (unit == null || !unit.is_valid_move(board_position))
        {
            return PlayerActionError.InvalidTile;
        }
        return PlayerActionError.None;
    }

    protected virtual PlayerActionError is_valid_play(CardReferenceBase card, IntVector2 board_position, bool preview, bool debug_force = false)
    {
        // Missing input and a wrong state both give Invalid. The wrong player's turn gives
        // NotPlayerTurn here, while attack and move report it as Invalid.
        if (card == null || board_position == null)
        {
            return PlayerActionError.Invalid;
        }

        if (BattleState != BattleState.TurnIdle)
        {
            return PlayerActionError.Invalid;
        }

        if (PlayerActive == null || PlayerActive.BattlePlayerType != BattlePlayerType.Local)
        {
            return PlayerActionError.NotPlayerTurn;
        }

        // The force flag counts only in debug builds, so elsewhere the normal casting rules of
        // can_cast_card always apply.
        debug_force = debug_force && UnityEngine.Debug.isDebugBuild;
        if (!debug_force)
        {
            PlayerActionError error = PlayerActive.can_cast_card(card);
            if (error != PlayerActionError.None)
            {
                return error;
            }
        }
        return PlayerActionError.None;
    }

    /// <summary>
    /// The pre_ hooks below are empty here. Each runs after validation passes and before the
    /// request is emitted.
    /// </summary>
    protected virtual void pre_attack_unit(UnitBase attacker, UnitBase target, bool preview)
    {
    }

    protected virtual void pre_end_turn()
    {
    }

    protected virtual void pre_move_unit(UnitBase unit, IntVector2 board_position, bool preview, bool debug_opponent)
    {
    }

    protected virtual void pre_play_card()
    {
    }

    protected virtual void pre_use_mana_coin()
    {
    }

    private bool apply_board_data(IDictionary data, bool force_synchronize)
    {
        IDictionary board = null;
        // Needs a board dictionary, a tiles list and an arena_id in the board. Any of them missing
        // returns false before any state changes.
        if (!DictHelper.try_get_object<IDictionary>(data, KEY_BOARD, out board, true))
        {
            return false;
        }

        IList tiles = null;
        if (!DictHelper.try_get_object<IList>(board, KEY_TILES, out tiles, true))
        {
            return false;
        }

        if (!DictHelper.contains_all_keys(board, new string[] { KEY_ARENA_ID }))
        {
            return false;
        }

        // The override is read from the same dictionary that holds the board, and only when it is
        // a non-empty string. For example, "7" sets ArenaID to 7; a numeric override value is
        // ignored.
        if (data.Contains(KEY_ARENA_ID_OVERRIDE) && !string.IsNullOrEmpty(data[KEY_ARENA_ID_OVERRIDE] as string))
        {
            ArenaID = Convert.ToInt32(data[KEY_ARENA_ID_OVERRIDE]);
        }
        else
        {
            ArenaID = Convert.ToInt32(board[KEY_ARENA_ID]);
        }

        // With force_synchronize, tile application is bracketed by setup_for_synchronize and
        // handle_unsynchronized_units. The unit manager can then deal with units the tiles no
        // longer list.
        if (force_synchronize)
        {
            UnitManager.setup_for_synchronize();
        }

        for (int i = 0; i < tiles.Count; i++)
        {
            // A bad tile returns at once, before handle_unsynchronized_units runs, with earlier
            // tiles already applied.
            if (!apply_tile_data(tiles[i] as IDictionary, force_synchronize))
            {
                return false;
            }
        }

        if (force_synchronize)
        {
            UnitManager.handle_unsynchronized_units();
        }
        return true;
    }

    protected virtual bool apply_game_data(IDictionary data, bool force_synchronize = false)
    {
        IDictionary game_data;
        // The version is required. Later steps can still return false partway through, leaving the
        // fields set before that point updated; most callers ignore the result.
        if (!try_get_game_data(data, out game_data))
        {
            return false;
        }

        int version = 0;
        if (!DictHelper.try_get_int(game_data, KEY_VERSION, out version, true))
        {
            return false;
        }
        GameStateVersion = version;

        // try_get_game_mode always succeeds and falls back to Classic, so every apply overwrites
        // m_game_mode.
        try_get_game_mode(game_data, out m_game_mode);

        if (!DictHelper.try_get_int(game_data, KEY_ROUND_MAX, out m_round_max, false))
        {
            m_round_max = DEFAULT_ROUND_MAX;
        }

        string player_first_id;
        // The first player is resolved only once. Once set, later game data cannot change
        // PlayerFirst.
        if (PlayerFirst == null && try_get_player_first_id(game_data, out player_first_id))
        {
            BattlePlayer player_first = get_player(player_first_id);
            if (player_first == null)
            {
                return false;
            }
            PlayerFirst = player_first;
        }

        if (game_data.Contains(KEY_PLAYER_ACTIVE_ID))
        {
            // Player ids resolve through get_player, so apply_player_data must have created the
            // players first; init orders its calls this way. A non-string id becomes null and
            // fails.
            string player_active_id = game_data[KEY_PLAYER_ACTIVE_ID] as string;
            BattlePlayer player_active = get_player(player_active_id);
            if (player_active == null)
            {
                return false;
            }
            PlayerActive = player_active;
        }

        if (game_data.Contains(KEY_BOARD) && !apply_board_data(game_data, force_synchronize))
        {
            return false;
        }

        if (game_data.Contains(KEY_TURN_TIMER_LEFT))
        {
            double timer_left_ms = Convert.ToDouble(game_data[KEY_TURN_TIMER_LEFT]);
            // Example: 20000 ms left at CurrentTime 50 gives TurnEndTime 70. A negative value
            // gives -1, which TurnSecondsRemaining reports as no timer.
            TurnEndTime = timer_left_ms < 0d ? -1d : Main.CurrentTime + timer_left_ms / 1000d;
        }

        // Both keys must be present; if only one is present, neither value changes.
        if (game_data.Contains(KEY_SHOW_MULLIGAN) && game_data.Contains(KEY_MULLIGAN_NUMBER_OF_CARDS))
        {
            m_should_show_mulligan = Convert.ToBoolean(game_data[KEY_SHOW_MULLIGAN]);
            NumMulliganCards = Convert.ToInt32(game_data[KEY_MULLIGAN_NUMBER_OF_CARDS]);
        }

        if (game_data.Contains(KEY_BATTLE_TYPE))
        {
            string battle_type = game_data[KEY_BATTLE_TYPE] as string;
            m_battle_type = get_battle_type(battle_type);
        }

        // Round comes from the game section; its result is ignored, so a missing round keeps the
        // old value.
        apply_round_data(game_data);
        return true;
    }

    private bool apply_player_data(IDictionary data)
    {
        if (!data.Contains(KEY_PLAYERS) || data[KEY_PLAYERS] == null)
        {
            return false;
        }

        IDictionary players = data[KEY_PLAYERS] as IDictionary;
        if (players == null)
        {
            return false;
        }

        IDictionary game_data;
        string player_first_id;
        GameMode game_mode;
        if (try_get_game_data(data, out game_data))
        {
            // The first player id and mode are read from the same payload, so new BattlePlayer
            // objects are created with them. They are fixed at creation; later payloads only call
            // apply_data.
            try_get_player_first_id(game_data, out player_first_id);
            try_get_game_mode(game_data, out game_mode);
        }
        else
        {
            // Without a game section, new players are created in Classic mode.
            player_first_id = string.Empty;
            game_mode = GameMode.Classic;
        }

        foreach (DictionaryEntry entry in players)
        {
            string player_id = entry.Key as string;
            // Only the key equal to m_player_battle_id becomes Local; every other key maps to
            // Enemy. Several non-local ids would all update the single Enemy entry in turn.
            BattlePlayerType player_type = player_id == m_player_battle_id ? BattlePlayerType.Local : BattlePlayerType.Enemy;

            BattlePlayer player = null;
            if (!m_players.TryGetValue(player_type, out player))
            {
                bool is_first = player_id == player_first_id;
                player = new BattlePlayer(this, player_type, is_first, game_mode);
                m_players[player_type] = player;
            }

            // The first player whose data fails stops the loop; players applied before it stay
            // updated.
            if (!player.apply_data(entry.Value as IDictionary, CardManager))
            {
                return false;
            }
        }
        return true;
    }

    private bool apply_round_data_from_root(IDictionary data)
    {
        IDictionary game_data;
        // Reads the round from the game section of a root payload; false if that section or the
        // round is missing.
        return try_get_game_data(data, out game_data) && apply_round_data(game_data);
    }

    private bool apply_round_data(IDictionary data)
    {
        // A missing round or one that Convert cannot turn into an int returns false and leaves
        // Round as it was; for example "3" gives 3.
        if (!data.Contains(KEY_ROUND))
        {
            return false;
        }

        try
        {
            Round = Convert.ToInt32(data[KEY_ROUND]);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    private bool apply_tile_data(IDictionary tile_data, bool force_synchronize)
    {
        // A tile that is not a dictionary fails, which aborts the whole board in apply_board_data.
        // A tile without a unit is fine and changes nothing.
        if (tile_data == null)
        {
            return false;
        }

        if (tile_data.Contains(KEY_UNIT))
        {
            UnitManager.apply_unit_data(tile_data[KEY_UNIT] as IDictionary, this, force_synchronize);
        }
        return true;
    }

    /// <summary>
    /// Not marked Conditional, so it is sent in every build. Turn timeout, turn-end pause and the
    /// queue-empty listener call it once no battle actions remain.
    /// </summary>
    private void debug_turn_timout_resume()
    {
        SocketAdapter.emit(EVENT_CLIENT_DEBUG_TIMEOUT_RESUME, (IDictionary)null);
    }

    private void end_battle(bool is_exiting)
    {
        // The BattleOver guard stops double handling when battle_over and a tower death both end
        // the battle.
        if (BattleState == BattleState.BattleOver)
        {
            return;
        }

        BattleState = BattleState.BattleOver;
        SocketAdapter.emit(EVENT_CLIENT_DISCONNECT_BATTLE, (IDictionary)null);

        // When exiting, quit_battle runs before the over event, so the state seen by handlers is
        // Quitting rather than BattleOver.
        if (is_exiting)
        {
            quit_battle(BattleQuitSource.BattleEnded);
        }

        if (on_battle_over_event != null)
        {
            // The winner may be null after a tie.
            on_battle_over_event(this, m_winner, is_exiting);
        }
    }

    private CardActionPlay get_card_action_play(IDictionary request)
    {
        // Rebuilds the failed play from the original request so the error event can name the card
        // and tile. Any missing key, unknown card or empty position list gives null, and no error
        // event is raised.
        if (request == null || !DictHelper.contains_all_keys(request, new string[] { KEY_POSITIONS, KEY_BASE_ID, KEY_CARD_LEVEL }))
        {
            return null;
        }

        string base_id = request[KEY_BASE_ID] as string;
        if (string.IsNullOrEmpty(base_id))
        {
            return null;
        }

        int level = Convert.ToInt32(request[KEY_CARD_LEVEL]);
        CardReferenceBase card = CardManager.get_card_reference(base_id, level);
        if (card == null)
        {
            return null;
        }

        IList positions = request[KEY_POSITIONS] as IList;
        if (positions == null || positions.Count == 0)
        {
            return null;
        }

        // Only the first position is used, matching play_card, which always sends one.
        IntVector2 position = IntVector2.create(positions[0]);
        if (position == null)
        {
            return null;
        }

        // The play is attributed to whoever is active now, not to the player who sent the request.
        return new CardActionPlay(this, card, position, PlayerActive.BattlePlayerType);
    }

    private bool try_get_game_data(IDictionary data, out IDictionary game_data)
    {
        return DictHelper.try_get_object<IDictionary>(data, KEY_GAME, out game_data, true);
    }

    private bool try_get_player_first_id(IDictionary game_data, out string player_first_id)
    {
        return DictHelper.try_get_object<string>(game_data, KEY_PLAYER_FIRST_ID, out player_first_id, true);
    }

    private bool try_get_game_mode(IDictionary game_data, out GameMode game_mode)
    {
        bool is_quick_play;
        // A missing flag reads as false, giving Classic. The method always returns true.
        DictHelper.try_get_bool(game_data, KEY_IS_QUICK_PLAY, out is_quick_play, false);
        game_mode = is_quick_play ? GameMode.QuickPlay : GameMode.Classic;
        return true;
    }

    private IDictionary get_request_data(string request_name, IDictionary request)
    {
        // Returns the nested dictionary stored under request_name, or null when the name, request
        // or entry is missing or not a dictionary.
        if (string.IsNullOrEmpty(request_name) || request == null || !request.Contains(request_name))
        {
            return null;
        }
        return request[request_name] as IDictionary;
    }

    /// <summary>
    /// Builds the battle events from the server data. Returns null if any event is invalid.
    /// Of several card plays, those without pending events are dropped until one remains.
    /// </summary>
    private List<BattleEventBase> get_events(IDictionary data, IDictionary<int, UnitBase> units)
    {
        IList event_list = null;
        // A missing or empty list gives null, and so does a non-dictionary entry or any event the
        // factory builds as invalid. Entries the factory cannot build at all are skipped.
        if (!DictHelper.try_get_object<IList>(data, KEY_EVENTS, out event_list, true))
        {
            return null;
        }

        if (event_list.Count == 0)
        {
            return null;
        }

        List<BattleEventBase> events = new List<BattleEventBase>(event_list.Count);
        for (int i = 0; i < event_list.Count; i++)
        {
            IDictionary event_data = event_list[i] as IDictionary;
            if (event_data == null)
            {
                return null;
            }

            BattleEventBase battle_event = BattleEventFactory.create(this, units, event_data);
            if (battle_event == null)
            {
                continue;
            }

            if (battle_event.IsValid)
            {
                events.Add(battle_event);
            }
            else
            {
                return null;
            }
        }

        // Example: three card plays, two of them without pending events. The first pass removes
        // one of those two and the second pass removes the other, leaving one. If every card play
        // has pending events, Find returns null and the loop stops.
        for (int count = events.Count(x => x is CardActionPlay); count > 1; count--)
        {
            BattleEventBase card_play = events.Find(x => x is CardActionPlay && x.PendingEvents.Count == 0);
            if (card_play == null)
            {
                break;
            }
            events.Remove(card_play);
        }
        return events;
    }

    private void handle_preview_error(string event_id)
    {
        // A reply to a cancelled or superseded preview is ignored.
        if (event_id != m_preview_event_id)
        {
            return;
        }

        // The preview event is raised with the id for failures too, so listeners learn that this
        // preview is finished either way.
        if (on_battle_preview_event != null)
        {
            on_battle_preview_event(m_preview_event_id);
        }
        m_preview_event_id = null;
    }

    private void init(IDictionary data, bool is_reconnecting)
    {
        IsReconnectedBattle = is_reconnecting;

        // The start event is raised before any validation, so a failing init still raises it
        // before quit_battle.
        if (on_battle_init_start_event != null)
        {
            on_battle_init_start_event(this, IsReconnectedBattle);
        }

        if (data == null)
        {
            quit_battle(BattleQuitSource.BattleError);
            return;
        }

        // Players are applied before game data because apply_game_data resolves the first and
        // active player ids through get_player.
        apply_round_data_from_root(data);

        if (!apply_player_data(data))
        {
            quit_battle(BattleQuitSource.BattleError);
            return;
        }

        BattlePlayer local_player = get_player(BattlePlayerType.Local);
        if (local_player == null)
        {
            quit_battle(BattleQuitSource.BattleError);
            return;
        }

        // The local player must exist before this. Every failure quits with BattleError rather
        // than leaving a half-built battle.
        IsBoardInverted = local_player.BoardSide == BoardSide.Right;

        if (!apply_game_data(data, false))
        {
            quit_battle(BattleQuitSource.BattleError);
            return;
        }

        on_init(data);

        // Initialized lets on_battle_reconnect ignore later reconnect data. The opponent starts
        // out connected.
        BattleState = BattleState.Initialized;
        IsOpponentConnected = true;

        if (on_battle_init_complete_event != null)
        {
            on_battle_init_complete_event(this, IsReconnectedBattle);
        }
    }

    private bool is_preview(IDictionary request)
    {
        bool preview = false;
        // A missing or unreadable preview flag counts as a real request.
        if (DictHelper.try_get_bool(request, KEY_PREVIEW, out preview, false))
        {
            return preview;
        }
        return false;
    }

    private void preview_events(IDictionary data, string event_id)
    {
        if (event_id != m_preview_event_id)
        {
            return;
        }

        if (on_battle_preview_event != null)
        {
            on_battle_preview_event(m_preview_event_id);
        }

        // Preview units are built from the reply's board first, and the events are then resolved
        // against UnitManager.PreviewUnits rather than the live units.
        preview_game_data(data);

        List<BattleEventBase> events = get_events(data, UnitManager.PreviewUnits);
        if (events == null)
        {
            return;
        }

        List<BattleEventBase> root_events = new List<BattleEventBase>();
        // Each event is offered to the roots found so far; the first root whose apply_sub_event
        // accepts it nests it. Example: for events A, B, C where A accepts C, the roots are A and
        // B, with C shown inside A.
        for (int i = 0; i < events.Count; i++)
        {
            BattleEventBase battle_event = events[i];
            bool is_sub_event = false;
            for (int j = 0; j < root_events.Count; j++)
            {
                if (root_events[j].apply_sub_event(battle_event))
                {
                    is_sub_event = true;
                    break;
                }
            }

            if (!is_sub_event)
            {
                root_events.Add(battle_event);
            }
        }

        for (int i = 0; i < root_events.Count; i++)
        {
            root_events[i].preview();
        }

        // Only roots are previewed. Afterwards the preview units are cleared and the id is
        // released for the next preview.
        UnitManager.clear_preview();
        m_preview_event_id = null;
    }

    private void preview_game_data(IDictionary data)
    {
        IDictionary game_data = null;
        if (!DictHelper.try_get_object<IDictionary>(data, KEY_GAME, out game_data, true))
        {
            return;
        }

        IDictionary board = null;
        if (!DictHelper.try_get_object<IDictionary>(game_data, KEY_BOARD, out board, true))
        {
            return;
        }

        IList tiles = null;
        if (!DictHelper.try_get_object<IList>(board, KEY_TILES, out tiles, true))
        {
            return;
        }

        // Only units are applied, with no arena, round or sync handling, and the first
        // non-dictionary tile stops the scan.
        for (int i = 0; i < tiles.Count; i++)
        {
            IDictionary tile_data = tiles[i] as IDictionary;
            if (tile_data == null)
            {
                return;
            }

            if (tile_data.Contains(KEY_UNIT))
            {
                UnitManager.apply_preview_unit_data(tile_data[KEY_UNIT] as IDictionary, this);
            }
        }
    }

    private List<BattleEventBase> process_events(IDictionary data, bool begin_events = true)
    {
        // Game data is applied without forced board sync before events are built, so events
        // resolve against the updated live units.
        apply_game_data(data, false);

        List<BattleEventBase> events = get_events(data, UnitManager.SpawnedUnits);
        if (events == null || events.Count == 0)
        {
            return new List<BattleEventBase>();
        }

        List<BattleEventBase> processed_events = new List<BattleEventBase>(events.Count);
        for (int i = 0; i < events.Count; i++)
        {
            BattleEventBase battle_event = events[i];
            // A taunt on a unit that already has queued actions is dropped.
            if (battle_event is UnitActionTaunt)
            {
                UnitActionTaunt taunt = battle_event as UnitActionTaunt;
                if (taunt.Unit.ActionQueue.Count > 0)
                {
                    continue;
                }
            }

            // The event is kept in the list and also offered to earlier events as a sub-event.
            // Unlike preview_events, an absorbed event is still enqueued on its own.
            processed_events.Add(battle_event);
            for (int j = 0; j < processed_events.Count; j++)
            {
                if (processed_events[j] != battle_event && processed_events[j].apply_sub_event(battle_event))
                {
                    break;
                }
            }

            // Each move gets one extra taunt action per nearby taunter position, appended after
            // it. For example, a move next to two taunters adds two taunt events.
            if (battle_event is UnitActionMove)
            {
                UnitActionMove move = battle_event as UnitActionMove;
                UnitBase unit = move.Unit;
                for (int j = 0; j < unit.NearbyTaunterPositions.Count; j++)
                {
                    UnitBase taunter = UnitManager.get_unit(unit.NearbyTaunterPositions[j]);
                    UnitActionTaunt taunt = new UnitActionTaunt(taunter, unit, move.TargetPosition, move);
                    processed_events.Add(taunt);
                }
            }
        }

        for (int i = 0; i < processed_events.Count; i++)
        {
            // Every processed event is queued first. Actions start only when begin_events is true;
            // on_mana_coin_use_complete passes false so it can attach data before starting.
            ActionManager.enqueue_event(processed_events[i], false);
        }

        if (begin_events)
        {
            ActionManager.begin_events();
        }
        return processed_events;
    }

    private void on_application_resume_listener(bool is_new_session_on_return)
    {
        // After a return to the app, the version check refetches the battle only if the server has
        // moved on.
        check_game_state_version();
    }

    private void on_battle_initialized(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        init(data, false);
    }

    private void on_battle_reconnect(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        // Reconnect data only initialises a battle that is not yet Initialized, so a running
        // battle is not rebuilt.
        if (BattleState < BattleState.Initialized)
        {
            init(data, true);
        }
    }

    private void on_cancel_match(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        quit_battle(BattleQuitSource.ServerCancelled);
    }

    protected virtual void on_card_play_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            // A null payload is handled as a failed play, which also frees a TurnBusy turn.
            on_card_play_error(ERROR_MISSING_DATA, request, triggered_player_id, event_id);
            return;
        }

        if (is_preview(request))
        {
            preview_events(data, event_id);
            return;
        }

        // Player data (hand, mana) is applied before process_events applies the game data and
        // queues the events.
        apply_player_data(data);

        List<BattleEventBase> events = process_events(data, true);
        CardActionPlay card_play = events.Find(x => x is CardActionPlay) as CardActionPlay;
        // A reply without a card play event counts as missing data and goes to the error path.
        if (card_play == null)
        {
            on_card_play_error(ERROR_MISSING_DATA, request, triggered_player_id, event_id);
            return;
        }

        if (BattleState == BattleState.TurnBusy)
        {
            BattleState = BattleState.TurnIdle;
        }

        if (on_battle_card_play_event != null)
        {
            on_battle_card_play_event(this, card_play);
        }
    }

    private void on_card_play_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
        if (is_preview(request))
        {
            handle_preview_error(event_id);
            return;
        }

        CardActionPlay card_play = get_card_action_play(request);

        // The state is reset before the null check, so even a request that cannot be rebuilt frees
        // the turn.
        if (BattleState == BattleState.TurnBusy)
        {
            BattleState = BattleState.TurnIdle;
        }

        if (card_play == null)
        {
            return;
        }

        // Unit cards report InvalidUnitPlay; every other card type reports InvalidCardPlay.
        PlayerActionError error = card_play.CardReference is CardReferenceUnit ?
            PlayerActionError.InvalidUnitPlay :
            PlayerActionError.InvalidCardPlay;
        if (on_battle_card_play_error_event != null)
        {
            on_battle_card_play_error_event(card_play.CardReference, card_play.Position, error);
        }
    }

    protected virtual void on_connection_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
        quit_battle(BattleQuitSource.BattleError);
    }

    /// <summary>
    /// The three empty handlers below take their replies without changing any client state.
    /// </summary>
    private void on_debug_autoplay_toggle_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
    }

    private void on_debug_mana_toggle(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
    }

    private void on_debug_move_hint_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
    }

    private void on_debug_set_deck(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        // The setting and set events bracket the update. Game data is applied with forced board
        // sync before player data here.
        if (on_battle_debug_setting_deck_event != null)
        {
            on_battle_debug_setting_deck_event(this);
        }

        apply_game_data(data, true);
        apply_player_data(data);

        if (on_battle_debug_set_deck_event != null)
        {
            on_battle_debug_set_deck_event(this);
        }
    }

    private void on_debug_set_max_rounds(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        // The debug override replies below share one pattern: resync the board, then apply player
        // data.
        apply_game_data(data, true);
        apply_player_data(data);
    }

    private void on_debug_set_round(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        apply_game_data(data, true);
        apply_player_data(data);

        if (on_battle_debug_set_round_event != null)
        {
            on_battle_debug_set_round_event(this);
        }
    }

    private void on_debug_set_timer(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        apply_game_data(data, true);
        apply_player_data(data);
    }

    private void on_debug_set_turn(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
    }

    private void on_debug_set_player_mana(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        apply_game_data(data, true);
        apply_player_data(data);
    }

    private void on_debug_clear_all_units(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (on_battle_debug_clearing_all_units_event != null)
        {
            on_battle_debug_clearing_all_units_event(this);
        }

        apply_game_data(data, true);
        apply_player_data(data);
    }

    private void on_debug_shuffle_cards(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        apply_game_data(data, true);
        apply_player_data(data);

        if (on_battle_debug_shuffle_cards_event != null)
        {
            on_battle_debug_shuffle_cards_event(this);
        }
    }

    private void on_debug_turn_timer_toggle(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        double turn_time_ms = 0d;
        // Without turn_time_ms the end time is kept. For example, 30000 ms sets it 30 seconds
        // after the current time.
        if (DictHelper.try_get_double(data, KEY_TURN_TIME_MS, out turn_time_ms, false))
        {
            TurnEndTime = Main.CurrentTime + turn_time_ms / 1000d;
        }
    }

    private void on_game_state(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        // Any state at or below TurnBusy in enum order becomes TurnIdle, which frees a turn left
        // busy by a lost reply.
        if (BattleState <= BattleState.TurnBusy)
        {
            BattleState = BattleState.TurnIdle;
        }

        apply_round_data_from_root(data);
        apply_player_data(data);
        // Unlike the action replies, the full game state is applied with forced board sync, after
        // round and player data.
        apply_game_data(data, true);
    }

    private void on_game_state_version_get_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            return;
        }

        int version = 0;
        if (!DictHelper.try_get_int(data, KEY_VERSION, out version, true))
        {
            return;
        }

        // The timer is refreshed from every reply, even when no refetch follows.
        if (data.Contains(KEY_TURN_TIMER_LEFT))
        {
            double timer_left_ms = Convert.ToDouble(data[KEY_TURN_TIMER_LEFT]);
            TurnEndTime = timer_left_ms < 0d ? -1d : Main.CurrentTime + timer_left_ms / 1000d;
        }

        // Example: local version 12 and server version 14 triggers battleGet; equal versions do
        // nothing.
        if (version > GameStateVersion)
        {
            SocketAdapter.emit(EVENT_CLIENT_BATTLE_GET, (IDictionary)null);
        }
    }

    private void on_round_begin(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            return;
        }

        // The round is read from the top level of this payload, not from a game section.
        apply_round_data(data);

        if (on_battle_round_begin_event != null)
        {
            on_battle_round_begin_event(this);
        }
    }

    private void on_round_end(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (on_battle_round_end_event != null)
        {
            on_battle_round_end_event(this);
        }
    }

    private void on_timeout_resume_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        // Mana is captured before player data is applied, so the event reports the amount from
        // before the update.
        BattleState = BattleState.TurnOver;

        int mana = 0;
        BattlePlayer local_player = get_player(BattlePlayerType.Local);
        if (local_player != null)
        {
            mana = local_player.ManaCurrent;
        }

        if (data.Contains(KEY_PLAYERS))
        {
            apply_player_data(data);
        }

        if (on_battle_turn_end_event != null)
        {
            // Reports whether the server ended the turn by timeout (true) or paused it (false).
            on_battle_turn_end_event(this, m_has_turn_timed_out, mana);
        }
    }

    private void on_debug_unit_health_full(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        apply_game_data(data, true);
        apply_player_data(data);
    }

    private void on_debug_unit_health_one(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        apply_game_data(data, true);
        apply_player_data(data);
    }

    private void on_debug_unit_health_uber(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        apply_game_data(data, true);
        apply_player_data(data);
    }

    private void on_debug_unit_toggle_owner(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        int unit_id;
        // The unit id comes from the original request; a request without it makes the whole reply
        // a no-op.
        if (!DictHelper.try_get_int(request, KEY_UNIT_ID, out unit_id, false))
        {
            return;
        }

        if (on_battle_debug_unit_toggling_owner_event != null)
        {
            on_battle_debug_unit_toggling_owner_event(unit_id);
        }

        apply_game_data(data, true);
        apply_player_data(data);

        if (on_battle_debug_unit_toggled_owner_event != null)
        {
            on_battle_debug_unit_toggled_owner_event(unit_id);
        }
    }

    protected virtual void on_turn_begin(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            return;
        }

        // The beginning event fires before any data is applied, so handlers see the old state.
        if (on_battle_turn_beginning_event != null)
        {
            on_battle_turn_beginning_event(this);
        }

        // Game data goes before player data here, the opposite of on_game_state; the players
        // already exist at this point.
        apply_game_data(data, true);
        apply_player_data(data);

        m_turn_begin_event = new BattleEventTurnBegin();
        // The second argument is true only once the state has reached PlayerReady in enum order.
        ActionManager.enqueue_event(m_turn_begin_event, BattleState >= BattleState.PlayerReady);

        // An event that is not yet active leaves the state alone; on_player_ready_complete raises
        // the turn-begin notification later if the event is active by then.
        if (m_turn_begin_event.State != BattleActionState.Active)
        {
            return;
        }

        BattleState = BattleState.TurnIdle;

        if (on_battle_turn_begin_event != null)
        {
            on_battle_turn_begin_event(this, m_turn_begin_event);
        }
    }

    protected virtual void on_turn_end_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        BattleState = BattleState.TurnOver;

        // As in on_timeout_resume_complete, the reported mana is the value from before the new
        // player data.
        int mana = 0;
        BattlePlayer local_player = get_player(BattlePlayerType.Local);
        if (local_player != null)
        {
            mana = local_player.ManaCurrent;
        }

        if (data.Contains(KEY_PLAYERS))
        {
            apply_player_data(data);
        }

        if (m_end_turn_event != null)
        {
            // Completing and clearing the end event lets the next end_turn create a new one.
            m_end_turn_event.complete();
            m_end_turn_event = null;
        }

        if (on_battle_turn_end_event != null)
        {
            on_battle_turn_end_event(this, false, mana);
        }
    }

    private void on_turn_end_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
        // The turn returns to TurnIdle so the player can act or try end_turn again; the cancelled
        // end event is dropped.
        BattleState = BattleState.TurnIdle;

        if (m_end_turn_event != null)
        {
            m_end_turn_event.cancel();
            m_end_turn_event = null;
        }
    }

    protected virtual void on_turn_end_paused(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        BattleState = BattleState.TurnOver;
        m_has_turn_timed_out = false;

        // With nothing left to play the resume is sent at once. Otherwise the TurnOver state makes
        // on_battle_action_manager_queue_empty_listener send it when the queue drains.
        if (ActionManager.NumActionsRemaining == 0)
        {
            debug_turn_timout_resume();
        }

        if (on_battle_turn_end_pause_event != null)
        {
            on_battle_turn_end_pause_event(this);
        }
    }

    private void on_turn_timeout(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        BattleState = BattleState.TurnOver;
        // No turn-end event is raised here; it comes from on_timeout_resume_complete, which
        // carries this timed-out flag.
        m_has_turn_timed_out = true;

        if (ActionManager.NumActionsRemaining == 0)
        {
            debug_turn_timout_resume();
        }
    }

    protected virtual void on_unit_move_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            on_unit_move_error(ERROR_MISSING_DATA, request, triggered_player_id, event_id);
            return;
        }

        if (is_preview(request))
        {
            preview_events(data, event_id);
            return;
        }

        apply_player_data(data);

        List<BattleEventBase> events = process_events(data, true);

        // Unlike card plays, a reply without a move event is not treated as an error; the turn is
        // freed either way.
        if (BattleState == BattleState.TurnBusy)
        {
            BattleState = BattleState.TurnIdle;
        }

        UnitActionMove move = events.Find(x => x is UnitActionMove) as UnitActionMove;
        if (move != null && on_battle_unit_move_event != null)
        {
            on_battle_unit_move_event(this, move);
        }
    }

    private void on_unit_move_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
        if (is_preview(request))
        {
            handle_preview_error(event_id);
            return;
        }

        if (BattleState == BattleState.TurnBusy)
        {
            BattleState = BattleState.TurnIdle;
        }
    }

    protected virtual void on_mana_coin_use_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (is_preview(request))
        {
            preview_events(data, event_id);
            return;
        }

        // Events are queued without starting, so the mana coin event gets its data before
        // ActionManager.begin_events runs.
        List<BattleEventBase> events = process_events(data, false);
        BattleEventManaCoin mana_coin_event = events.FirstOrDefault(e => e is BattleEventManaCoin) as BattleEventManaCoin;
        mana_coin_event.apply_event_data(data);
        ActionManager.begin_events();
    }

    private void on_mana_coin_use_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
        if (is_preview(request))
        {
            handle_preview_error(event_id);
            m_preview_event_id = null;
            return;
        }

        // use_mana_coin never sets TurnBusy, so no state reset is needed here.
        if (on_battle_mana_coin_use_error_event != null)
        {
            on_battle_mana_coin_use_error_event(error_name, request);
        }
    }

    protected virtual void on_unit_attack_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            on_unit_attack_error(ERROR_MISSING_DATA, request, triggered_player_id, event_id);
            return;
        }

        if (is_preview(request))
        {
            preview_events(data, event_id);
            return;
        }

        apply_player_data(data);

        List<BattleEventBase> events = process_events(data, true);

        if (BattleState == BattleState.TurnBusy)
        {
            BattleState = BattleState.TurnIdle;
        }

        UnitActionAttack attack = events.Find(x => x is UnitActionAttack) as UnitActionAttack;
        // The attack event also reports whether the same reply contained a move, as in a
        // move-then-attack.
        UnitActionMove move = events.Find(x => x is UnitActionMove) as UnitActionMove;
        if (attack != null && on_battle_unit_attack_event != null)
        {
            on_battle_unit_attack_event(this, attack, move != null);
        }
    }

    private void on_unit_attack_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
        if (is_preview(request))
        {
            handle_preview_error(event_id);
            return;
        }

        if (BattleState == BattleState.TurnBusy)
        {
            BattleState = BattleState.TurnIdle;
        }
    }

    protected virtual void on_battle_resign_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        // Battle actions still queued on the client are cancelled.
        ActionManager.cancel_events();

        // Only battles that allow exit end and quit here; for any other battle this handler leaves
        // the battle running.
        if (AllowExit)
        {
            SocketAdapter.cancel_queued_events();
            end_battle(true);
        }
    }

    private void on_battle_over(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (BattleState == BattleState.BattleOver)
        {
            return;
        }

        // Anything the adapter still has queued is cancelled before the results are read. A
        // payload without results, or without both winner and loser ids, ends the handler without
        // changing state.
        SocketAdapter.cancel_queued_events();

        if (!data.Contains(KEY_RESULTS))
        {
            return;
        }

        IDictionary results = data[KEY_RESULTS] as IDictionary;
        if (results == null)
        {
            return;
        }

        if (!results.Contains(KEY_WINNER) || !results.Contains(KEY_LOSER))
        {
            return;
        }

        string winner_id = results[KEY_WINNER] as string;
        // A tie leaves m_winner null even when a winner id is present; an unknown winner id also
        // gives null.
        bool is_tie = results.Contains(KEY_TIE) && Convert.ToBoolean(results[KEY_TIE]);

        BattleState = BattleState.BattleEnding;
        m_winner = is_tie ? null : get_player(winner_id);
        TrophyDelta = 0;

        int winner_trophies;
        DictHelper.try_get_int(results, KEY_WINNER_TROPHIES, out winner_trophies, false);
        int loser_trophies = 0;
        DictHelper.try_get_int(results, KEY_LOSER_TROPHIES, out loser_trophies, false);

        // A local win adds BattleManager's win delta. A loss stores the negated loss delta, so a
        // loss delta of 12 gives -12. No winner leaves 0.
        if (m_winner != null)
        {
            if (m_winner.BattlePlayerType == BattlePlayerType.Local)
            {
                TrophyDelta = BattleManager.calculate_win_trophy_delta(winner_trophies, loser_trophies);
            }
            else
            {
                TrophyDelta = -BattleManager.calculate_loss_trophy_delta(loser_trophies, winner_trophies);
            }
        }

        // While actions are still playing, the BattleEnding state defers end_battle to
        // on_battle_action_manager_queue_empty_listener.
        if (ActionManager.NumActionsRemaining == 0)
        {
            bool is_exiting = BattleState < BattleState.Initialized;
            end_battle(is_exiting);
        }
    }

    private void on_mulligan_begin(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            return;
        }

        if (!data.Contains(KEY_MULLIGAN_TIMER))
        {
            return;
        }

        // The timer arrives in milliseconds and is passed on in seconds: 20000 becomes 20.0.
        TimeSpan timer = TimeSpan.FromMilliseconds(Convert.ToDouble(data[KEY_MULLIGAN_TIMER]));
        if (on_battle_mulligan_phase_begin_event != null)
        {
            on_battle_mulligan_phase_begin_event(timer.TotalSeconds);
        }
    }

    protected virtual void on_mulligan_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (data == null)
        {
            return;
        }

        // Player data is applied for either player's mulligan, but only the local player's reply
        // raises the completion event.
        apply_player_data(data);

        BattlePlayer player = get_player(triggered_player_id);
        if (player == null || player.BattlePlayerType != BattlePlayerType.Local)
        {
            return;
        }

        // Without a cards_mulliganed list in the request, null is reported, the same value
        // on_mulligan_error passes. Entries that are not dictionaries or lack a base id are
        // skipped.
        List<string> base_ids = null;
        List<object> mulliganed_cards = null;
        if (DictHelper.try_get_object<List<object>>(request, KEY_CARDS_MULLIGANED, out mulliganed_cards, false))
        {
            base_ids = new List<string>(mulliganed_cards.Count);
            for (int i = 0; i < mulliganed_cards.Count; i++)
            {
                Dictionary<string, object> card_data = mulliganed_cards[i] as Dictionary<string, object>;
                if (card_data == null)
                {
                    continue;
                }

                string base_id = null;
                if (DictHelper.try_get_object<string>(card_data, KEY_BASE_ID, out base_id, true))
                {
                    base_ids.Add(base_id);
                }
            }
        }

        if (on_battle_mulligan_phase_complete_event != null)
        {
            on_battle_mulligan_phase_complete_event(base_ids);
        }
    }

    private void on_mulligan_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
        if (on_battle_mulligan_phase_complete_event != null)
        {
            on_battle_mulligan_phase_complete_event(null);
        }
    }

    private void on_mulligan_timeout(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        if (on_battle_mulligan_phase_time_out_event != null)
        {
            on_battle_mulligan_phase_time_out_event();
        }
    }

    private void on_opponent_disconnect(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        IsOpponentConnected = false;

        if (on_battle_opponent_disconnect_event != null)
        {
            on_battle_opponent_disconnect_event();
        }
    }

    private void on_opponent_reconnect(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        IsOpponentConnected = true;

        if (on_battle_opponent_reconnect_event != null)
        {
            on_battle_opponent_reconnect_event();
        }
    }

    private void on_player_emote_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        BattlePlayer player = get_player(triggered_player_id);
        // Unknown players and the local player are skipped; send_emote already showed the local
        // emote.
        if (player == null || player.BattlePlayerType == BattlePlayerType.Local)
        {
            return;
        }

        string emote_id = null;
        if (!DictHelper.try_get_object<string>(data, KEY_EMOTE, out emote_id, true))
        {
            return;
        }

        if (on_battle_emote_event != null)
        {
            on_battle_emote_event(player, emote_id);
        }
    }

    protected virtual void on_player_ready_complete(IDictionary data, IDictionary request, string triggered_player_id, string event_id)
    {
        // Ready unblocks the queue: actions enqueued while waiting start now.
        BattleState = BattleState.PlayerReady;

        if (on_battle_player_ready_event != null)
        {
            on_battle_player_ready_event();
        }

        if (ActionManager.NumActionsRemaining > 0)
        {
            ActionManager.begin_events();
        }

        // Covers a turn-begin event that was not active when on_turn_begin ran but is active now;
        // if so the turn starts here.
        if (m_turn_begin_event == null || m_turn_begin_event.State != BattleActionState.Active)
        {
            return;
        }

        BattleState = BattleState.TurnIdle;

        if (on_battle_turn_begin_event != null)
        {
            on_battle_turn_begin_event(this, m_turn_begin_event);
        }
    }

    private void on_player_ready_error(string error_name, IDictionary request, string triggered_player_id, string event_id)
    {
    }

    protected virtual void on_battle_action_manager_queue_empty_listener()
    {
        // TurnOver comes from a timeout or pause that was waiting for the queue; the resume is
        // sent now.
        if (BattleState == BattleState.TurnOver)
        {
            debug_turn_timout_resume();
        }

        // The turnEnd deferred by end_turn is sent once the last queued action finishes; a battle
        // ending with actions in flight ends here without exiting.
        if (BattleState == BattleState.TurnEnding)
        {
            SocketAdapter.emit(EVENT_CLIENT_TURN_END, (IDictionary)null);
        }
        else if (BattleState == BattleState.BattleEnding)
        {
            end_battle(false);
        }
    }

    private void on_socket_connect_listener()
    {
        // Only a connect during Connecting advances the state, but the connect event is raised on
        // every socket connect.
        if (BattleState == BattleState.Connecting)
        {
            BattleState = BattleState.Connected;
        }

        if (on_battle_connect_event != null)
        {
            on_battle_connect_event(this);
        }
    }

    private void on_socket_disconnect_listener()
    {
        // Disconnects while Connecting (including the one after ServiceUnavailable) or once the
        // battle is ending or over do not quit.
        if (BattleState != BattleState.Connecting && BattleState < BattleState.BattleEnding)
        {
            quit_battle(BattleQuitSource.BattleError);
        }
    }

    protected virtual void on_socket_error_listener(SocketErrorType error_type, string error_message)
    {
        switch (error_type)
        {
            // Game errors and no error leave the battle running; only a socket error quits.
            case SocketErrorType.None:
            case SocketErrorType.GameError:
                break;
            case SocketErrorType.SocketError:
                quit_battle(BattleQuitSource.BattleError);
                break;
            case SocketErrorType.ServiceUnavailable:
                // Switching back to Connecting before disconnecting keeps
                // on_socket_disconnect_listener from quitting the battle.
                BattleState = BattleState.Connecting;
                SocketAdapter.disconnect();
                if (on_battle_server_unavailable_event != null)
                {
                    on_battle_server_unavailable_event(this);
                }
                break;
        }
    }

    private void on_battle_event_turn_begin_complete_listener(BattleEventTurnBegin turn_begin_event)
    {
        // The static completion event fires for every battle, so only this battle's own turn-begin
        // event is cleared.
        if (m_turn_begin_event == turn_begin_event)
        {
            m_turn_begin_event = null;
        }
    }

    private void on_unit_action_begin_listener(UnitActionBase action)
    {
        if (action is UnitActionDie && action.Unit != null && action.Unit.UnitType == UnitType.Tower)
        {
            // The winner is the owner of the other tower. end_battle runs without exiting, and its
            // BattleOver guard makes a later battle_over reply return early.
            BattlePlayerType winner_type = action.Unit.Owner.BattlePlayerType == BattlePlayerType.Local ?
                BattlePlayerType.Enemy :
                BattlePlayerType.Local;
            m_winner = get_player(winner_type);
            end_battle(false);
        }
    }
}
