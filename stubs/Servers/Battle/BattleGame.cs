// Stand-in for one battle of the game's battle server (no game type): the 7x5 board with each side's tower and units, the sides' hands
// and mana, the mulligan, the rounds and turns with their timer (on the engine's simulated time), and the rules that the client's events
// are applied by (card plays, unit moves and attacks, the mana coin, turn ends, resigning); it answers each event with the server events
// that the client's Battle handles, plays the AI's turns, and ends with battle_over once a tower falls or the rounds run out. The game
// server's saved state keeps it as it stands after each event it sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.Fields)]
public sealed class BattleGame
{
	#region Constants
	public const int HAND_SIZE = 4;
	public const int ROUND_MAX = 10;
	public const int TURN_TIME_MS = 45000;
	public const int MULLIGAN_TIME_MS = 20000;
	/// <summary>A tutorial's mulligan is never timed out: the client's tutorial steps take their time.</summary>
	public const int TUTORIAL_MULLIGAN_TIME_MS = 600000;
	public const int MULLIGAN_CARDS = 2;
	public const int MANA_MAX = 10;
	public const int MANA_FIRST_ROUND_CLASSIC = 1;
	public const int MANA_FIRST_ROUND_QUICK_PLAY = 3;
	/// <summary>After a turn timed out, how long the server waits for the client's debugTimeoutResume before it goes on by itself.</summary>
	public const float TIMEOUT_RESUME_SECONDS = 10f;
	/// <summary>The pause between two actions of the AI.</summary>
	public const float AI_STEP_SECONDS = 1.5f;
	/// <summary>The most actions the AI takes in a turn.</summary>
	public const int AI_MAX_STEPS = 30;

	public const string EVENT_CARD_PLAY = "card_play";
	public const string EVENT_UNIT_SPAWN = "unitSpawn";
	public const string EVENT_UNIT_MOVE = "unitMove";
	public const string EVENT_UNIT_ATTACK = "unitAttack";
	public const string EVENT_UNIT_DAMAGE = "unitDamage";
	public const string EVENT_UNIT_HEAL = "unitHeal";
	public const string EVENT_UNIT_DEATH = "unitDeath";
	public const string EVENT_UNIT_MODIFY_PROPERTY = "unitModifyProperty";
	public const string EVENT_UNIT_LOOT_DROP = "unitLootDrop";
	public const string EVENT_MANA_COIN = "playerManaCoinUseBase";

	private const string KEY_SOCKET_EVENT_ID = "socket_event_id";
	#endregion

	#region Types
	private enum Phase
	{
		/// <summary>Initialized, waiting for the player's playerReady.</summary>
		Ready,
		Mulligan,
		Turn,
		/// <summary>The player's turn timed out: waiting for their debugTimeoutResume.</summary>
		TimedOut,
		Over
	}

	/// <summary>The events of one applied action, or why it was refused.</summary>
	private sealed class ActionResult
	{
		public readonly List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();
		public string ErrorName;
		public string ErrorMessage;
		public int ManaBefore;
		public int ManaAfter;

		public bool Failed
		{
			get { return ErrorName != null; }
		}

		public static ActionResult error(string name, string message)
		{
			return new ActionResult { ErrorName = name, ErrorMessage = message };
		}
	}

	/// <summary>Who deals damage: a unit's attack, or a card (a spell, or a tower card acting through its tower).</summary>
	private sealed class Performer
	{
		public BattleSide Side;
		public BattleUnit Unit;
		public BattleCard Card;
	}
	#endregion

	#region Fields
	private BattleMatch m_match;
	[JsonIgnore] private readonly GameServer m_server;
	[JsonIgnore] private readonly System.Random m_random;
	/// <summary>0: the player, 1: the opponent.</summary>
	private BattleSide[] m_sides = new BattleSide[2];
	/// <summary>The units on the board (towers included) by id; a dead unit leaves it.</summary>
	private Dictionary<int, BattleUnit> m_units = new Dictionary<int, BattleUnit>();
	private int m_next_unit_id = 1;
	private int m_next_event_id = 1;
	private int m_round;
	private int m_round_max = ROUND_MAX;
	private int m_first;
	private int m_active;
	private int m_version = 1;
	private Phase m_phase = Phase.Ready;
	private bool m_timer_enabled;
	private int m_turn_time_ms = TURN_TIME_MS;
	private float m_turn_end_time = -1f;
	private bool m_paused;
	private float m_paused_time_left = -1f;
	private float m_mulligan_end_time = -1f;
	private float m_resume_deadline = -1f;
	private float m_next_ai_step = -1f;
	private int m_ai_steps;
	private float m_started_time;
	private int[] m_tower_start_hp = new int[2];
	private bool m_loot_dropped;
	private bool m_force_loot;
	private bool m_has_started;
	private bool m_is_copy;
	/// <summary>The battle's clock when the saved state last took it.</summary>
	private float m_saved_time;
	[JsonIgnore] private SocketSession m_session;
	private readonly List<Dictionary<string, object>> m_loot = new List<Dictionary<string, object>>();
	#endregion

	#region Constructors
	public BattleGame(BattleMatch match, GameServer server, IReadOnlyDictionary<string, string> query)
	{
		m_match = match;
		m_server = server;
		m_random = new System.Random(match.Token.GetHashCode() ^ Environment.TickCount);
		m_timer_enabled = !match.IsTutorial;

		m_sides[0] = create_side(match.Player, false, BattleSide.BOARD_LEFT);
		m_sides[1] = create_side(match.Opponent, true, BattleSide.BOARD_RIGHT);

		// The debug parameters of the connection: a forced hand for the player and a forced first player.
		if (query != null && query.TryGetValue("forceHand", out string force_hand) && !string.IsNullOrEmpty(force_hand))
			force_cards_in_hand(m_sides[0], force_hand);
		string forced_first = null;
		if (query != null)
			query.TryGetValue("forcedFirstPlayerID", out forced_first);
		if (!string.IsNullOrEmpty(forced_first) && forced_first == m_sides[1].ID)
			m_first = 1;
		else if (!string.IsNullOrEmpty(forced_first) || match.IsTutorial)
			m_first = 0;
		else
			m_first = m_random.Next(2);
		m_active = m_first;
		m_sides[1 - m_first].HasManaCoin = true;

		for (int side = 0; side < 2; ++side)
		{
			BattleSide battle_side = m_sides[side];
			int hp = battle_side.TowerCard.TowerHealth;
			// A tutorial's opponent is a pushover: half a tower.
			if (match.IsTutorial && battle_side.IsAI)
				hp = Math.Max(1, hp / 2);
			BattleUnit tower = BattleUnit.create_tower(m_next_unit_id++, battle_side.TowerCard, battle_side.ID, battle_side.TowerPosition, hp);
			battle_side.TowerUnitID = tower.ID;
			m_units[tower.ID] = tower;
			m_tower_start_hp[side] = hp;
		}
	}

	/// <summary>A battle read back from the saved state, in a later start of the program.</summary>
	[JsonConstructor]
	private BattleGame()
	{
		m_server = GameServer.Instance;
		m_random = new System.Random();
	}

	private BattleGame(BattleGame original)
	{
		m_match = original.m_match;
		m_server = original.m_server;
		m_random = new System.Random(original.m_next_event_id);
		m_is_copy = true;
		m_sides = new[] { original.m_sides[0].clone(), original.m_sides[1].clone() };
		foreach (KeyValuePair<int, BattleUnit> pair in original.m_units)
			m_units[pair.Key] = pair.Value.clone();
		m_next_unit_id = original.m_next_unit_id;
		m_next_event_id = original.m_next_event_id;
		m_round = original.m_round;
		m_round_max = original.m_round_max;
		m_first = original.m_first;
		m_active = original.m_active;
		m_version = original.m_version;
		m_phase = original.m_phase;
		m_timer_enabled = original.m_timer_enabled;
		m_turn_end_time = original.m_turn_end_time;
		m_tower_start_hp = original.m_tower_start_hp;
		m_loot_dropped = true;
	}
	#endregion

	#region Properties
	public BattleMatch Match
	{
		get { return m_match; }
	}

	/// <summary>The player readied and the mulligan or the first turn began.</summary>
	public bool HasStarted
	{
		get { return m_has_started; }
	}

	public bool IsOver
	{
		get { return m_phase == Phase.Over; }
	}

	public bool IsConnected
	{
		get { return m_session != null && m_session.IsConnected; }
	}

	internal BattleSide ActiveSide
	{
		get { return m_sides[m_active]; }
	}

	internal int Round
	{
		get { return m_round; }
	}

	private BattleSide Player
	{
		get { return m_sides[0]; }
	}

	private float Now
	{
		get { return Time.time; }
	}
	#endregion

	#region Saved state
	[OnSerializing]
	private void on_serializing(StreamingContext context)
	{
		m_saved_time = Now;
	}

	/// <summary>The engine's clock began again with the program: the battle's times move with it, so that its timers have the time left they had.</summary>
	[OnDeserialized]
	private void on_deserialized(StreamingContext context)
	{
		float shift = Now - m_saved_time;
		m_started_time += shift;
		m_mulligan_end_time = m_mulligan_end_time >= 0f ? m_mulligan_end_time + shift : m_mulligan_end_time;
		m_turn_end_time = m_turn_end_time >= 0f ? m_turn_end_time + shift : m_turn_end_time;
		m_resume_deadline = m_resume_deadline >= 0f ? m_resume_deadline + shift : m_resume_deadline;
		m_next_ai_step = m_next_ai_step >= 0f ? m_next_ai_step + shift : m_next_ai_step;
	}
	#endregion

	#region Connection
	/// <summary>
	/// The player's client connected (or connected again): the battle's state goes to it, as battle_initialized while the battle has not
	/// begun, else as battle_reconnect; an earlier connection of theirs is closed.
	/// </summary>
	public void attach(SocketSession session)
	{
		if (m_session != null && m_session != session && m_session.IsConnected)
			m_session.disconnect();
		m_session = session;
		session.on_event_received_event += (event_name, payload) =>
		{
			if (m_session == session)
				receive(event_name, payload);
		};
		session.on_disconnected_event += () =>
		{
			if (m_session == session)
				m_session = null;
		};

		Dictionary<string, object> data = state_payload(true);
		emit(m_has_started ? "battle_reconnect" : "battle_initialized", data);
	}

	/// <summary>Closes the player's connection (the match was cancelled, or the client asked to leave).</summary>
	public void detach(string event_name)
	{
		if (m_session == null)
			return;
		if (event_name != null)
			emit(event_name, new Dictionary<string, object>());
		SocketSession session = m_session;
		m_session = null;
		session.disconnect();
	}
	#endregion

	#region Clock
	/// <summary>A frame of the engine: the mulligan and turn timers, the wait for a timed-out client, and the AI's next action.</summary>
	public void tick()
	{
		float now = Now;
		switch (m_phase)
		{
			case Phase.Mulligan:
				if (m_mulligan_end_time >= 0f && now >= m_mulligan_end_time)
				{
					emit("mulligan_timeout", new Dictionary<string, object>());
					foreach (BattleSide side in m_sides)
						side.Mulliganed = true;
					begin_rounds();
				}
				break;
			case Phase.Turn:
				if (m_turn_end_time >= 0f && now >= m_turn_end_time && !m_paused)
				{
					time_out_turn();
					break;
				}
				if (is_server_played(ActiveSide) && !m_paused && m_next_ai_step >= 0f && now >= m_next_ai_step)
					play_ai_step();
				break;
			case Phase.TimedOut:
				if (now >= m_resume_deadline)
					resume_after_timeout(new Dictionary<string, object>());
				break;
		}
	}
	#endregion

	#region Client events
	private void receive(string event_name, string payload_json)
	{
		Dictionary<string, object> request = null;
		try
		{
			request = ServerJson.read(payload_json ?? "null") as Dictionary<string, object>;
		}
		catch (Newtonsoft.Json.JsonException)
		{
			// Not JSON: the event is taken as one with no data.
		}
		request = request ?? new Dictionary<string, object>();

		switch (event_name)
		{
			case "playerReady": on_player_ready(request); break;
			case "handMulligan": on_hand_mulligan(request); break;
			case "cardPlay": on_card_play(request); break;
			case "unitMove": on_unit_move(request); break;
			case "unitAttack": on_unit_attack(request); break;
			case "playerManaCoinUse": on_mana_coin_use(request); break;
			case "turnEnd": on_turn_end(request); break;
			case "playerEmote": on_player_emote(request); break;
			case "battleResign": on_battle_resign(request); break;
			case "gameStateVersionGet": on_game_state_version_get(request); break;
			case "battleGet": emit("game_state", state_payload(true), request); break;
			case "disconnectBattle": detach(null); break;
			case "debugTimeoutResume": on_timeout_resume(request); break;
			case "tutorialServerPause": on_tutorial_server_pause(request); break;
			case "tutorialServerResume": on_tutorial_server_resume(request); break;
			case "heartbeat":
			case "tutorialClientReady":
			case "tutorialCancelSleep":
				// Nothing to change: the answer tells the client the server is there (it drops a connection that answers nothing).
				emit(snake_case(event_name) + "_complete", new Dictionary<string, object> { { "version", m_version } }, request, Player.ID);
				break;
			default:
				if (event_name.StartsWith("debug", StringComparison.Ordinal))
					on_debug(event_name, request);
				else
					emit(snake_case(event_name) + "_complete", null, request, Player.ID, error("UNKNOWN_EVENT", "The battle server has no event " + event_name));
				break;
		}
	}

	private void on_player_ready(Dictionary<string, object> request)
	{
		emit("player_ready_complete", new Dictionary<string, object>(), request, Player.ID);
		switch (m_phase)
		{
			case Phase.Ready:
				m_has_started = true;
				m_started_time = Now;
				m_phase = Phase.Mulligan;
				m_sides[1].Mulliganed = true;
				int mulligan_ms = m_match.IsTutorial ? TUTORIAL_MULLIGAN_TIME_MS : MULLIGAN_TIME_MS;
				m_mulligan_end_time = m_match.IsTutorial ? -1f : Now + mulligan_ms / 1000f;
				emit("mulligan_begin", new Dictionary<string, object> { { "mulligan_timer", mulligan_ms } });
				break;
			case Phase.Mulligan:
				// A client that connected again during the mulligan: the mulligan goes on where it was.
				if (!Player.Mulliganed)
				{
					double left = m_mulligan_end_time >= 0f ? Math.Max(0f, m_mulligan_end_time - Now) * 1000.0 : TUTORIAL_MULLIGAN_TIME_MS;
					emit("mulligan_begin", new Dictionary<string, object> { { "mulligan_timer", (long)Math.Round(left) } });
				}
				break;
			case Phase.Turn:
			case Phase.TimedOut:
				// A client that connected again during a turn: the turn as it stands.
				emit("turn_begin", turn_payload());
				break;
			case Phase.Over:
				emit("battle_over", new Dictionary<string, object> { { "results", results_payload(m_last_winner, m_last_tie) } });
				break;
		}
	}

	private void on_hand_mulligan(Dictionary<string, object> request)
	{
		if (m_phase != Phase.Mulligan || Player.Mulliganed)
		{
			emit("hand_mulligan_complete", null, request, Player.ID, error("NOT_IN_MULLIGAN", "The mulligan is over"));
			return;
		}

		List<object> cards = request.TryGetValue("cards_mulliganed", out object value) ? value as List<object> : null;
		List<BattleCard> returned = new List<BattleCard>();
		foreach (object entry in cards ?? new List<object>())
		{
			Dictionary<string, object> card = entry as Dictionary<string, object>;
			BattleCard in_hand = Player.find_in_hand(PlainData.get_string(card, "base_id"), PlainData.get_int(card, "card_level", 1));
			if (in_hand == null || returned.Contains(in_hand))
			{
				emit("hand_mulligan_complete", null, request, Player.ID, error("NOT_IN_HAND", "A mulliganed card is not in the hand"));
				return;
			}
			returned.Add(in_hand);
		}
		if (returned.Count > MULLIGAN_CARDS)
		{
			emit("hand_mulligan_complete", null, request, Player.ID, error("TOO_MANY_CARDS", "At most " + MULLIGAN_CARDS + " cards may be mulliganed"));
			return;
		}

		// The cards go under the draw pile and the top cards of the pile take their places.
		foreach (BattleCard card in returned)
			Player.cycle(card);
		Player.Mulliganed = true;
		++m_version;
		emit("hand_mulligan_complete", turn_payload(), request, Player.ID);
		if (m_sides.All(x => x.Mulliganed))
			begin_rounds();
	}

	private void on_card_play(Dictionary<string, object> request)
	{
		const string REPLY = "card_play_complete";
		bool preview = PlainData.get_bool(request, "preview");
		bool debug = PlainData.get_bool(request, "debug");
		BattleSide side = debug && PlainData.get_bool(request, "opponent") ? m_sides[1] : Player;
		if (!can_act(side, debug, REPLY, request))
			return;

		List<object> positions = request.TryGetValue("positions", out object value) ? value as List<object> : null;
		if (positions == null || positions.Count == 0 || !PlainData.try_get_int(positions[0], out int position))
		{
			emit(REPLY, null, request, side.ID, error("INVALID_TILE", "The card play names no tile"));
			return;
		}

		BattleGame target = preview ? copy() : this;
		BattleSide target_side = target.m_sides[Array.IndexOf(m_sides, side)];
		ActionResult result = target.play_card(target_side, PlainData.get_string(request, "base_id"), PlainData.get_int(request, "card_level", 1), position, debug);
		reply_action(REPLY, target, result, request, side, preview);
	}

	private void on_unit_move(Dictionary<string, object> request)
	{
		const string REPLY = "unit_move_complete";
		bool preview = PlainData.get_bool(request, "preview");
		BattleSide side = PlainData.get_bool(request, "opponent") ? m_sides[1] : Player;
		if (!can_act(side, side != Player, REPLY, request))
			return;

		BattleGame target = preview ? copy() : this;
		BattleSide target_side = target.m_sides[Array.IndexOf(m_sides, side)];
		ActionResult result = target.move_unit(target_side, PlainData.get_int(request, "unit_id", -1), PlainData.get_int(request, "target_position", -1));
		reply_action(REPLY, target, result, request, side, preview);
	}

	private void on_unit_attack(Dictionary<string, object> request)
	{
		const string REPLY = "unit_attack_complete";
		bool preview = PlainData.get_bool(request, "preview");
		if (!can_act(Player, false, REPLY, request))
			return;

		int attacker_id = PlainData.get_int(PlainData.get_dictionary(request, "performer"), "id", -1);
		int target_id = PlainData.get_int(PlainData.get_dictionary(request, "target"), "id", -1);
		BattleGame target = preview ? copy() : this;
		ActionResult result = target.attack_unit(target.m_sides[0], attacker_id, target_id);
		reply_action(REPLY, target, result, request, Player, preview);
	}

	private void on_mana_coin_use(Dictionary<string, object> request)
	{
		const string REPLY = "player_mana_coin_use_complete";
		if (!can_act(Player, false, REPLY, request))
			return;
		bool preview = PlainData.get_bool(request, "preview");
		BattleGame target = preview ? copy() : this;
		ActionResult result = target.use_mana_coin(target.m_sides[0]);
		reply_action(REPLY, target, result, request, Player, preview);
	}

	private void on_turn_end(Dictionary<string, object> request)
	{
		if (!can_act(Player, false, "turn_end_complete", request))
			return;
		end_turn(request, false);
	}

	private void on_player_emote(Dictionary<string, object> request)
	{
		string emote = PlainData.get_string(request, "emote");
		if (string.IsNullOrEmpty(emote))
		{
			emit("player_emote_complete", null, request, Player.ID, error("MISSING_DATA", "No emote"));
			return;
		}
		emit("player_emote_complete", new Dictionary<string, object> { { "emote", emote } }, request, Player.ID);
	}

	private void on_battle_resign(Dictionary<string, object> request)
	{
		if (m_phase == Phase.Over)
		{
			emit("battle_resign_complete", null, request, Player.ID, error("BATTLE_OVER", "The battle is over"));
			return;
		}
		emit("battle_resign_complete", turn_payload(), request, Player.ID);
		finish(1, false, "resign");
	}

	private void on_game_state_version_get(Dictionary<string, object> request)
	{
		emit("game_state_version_get_complete", new Dictionary<string, object>
		{
			{ "version", m_version },
			{ "turn_timer_left", turn_timer_left() }
		}, request, Player.ID);
	}

	private void on_timeout_resume(Dictionary<string, object> request)
	{
		if (m_phase == Phase.TimedOut)
			resume_after_timeout(request);
		else
			// Nothing is paused: the client only hears that the server is there.
			emit("debug_timeout_resume_ignored", new Dictionary<string, object> { { "version", m_version } }, request, Player.ID);
	}

	private void on_tutorial_server_pause(Dictionary<string, object> request)
	{
		if (!m_paused)
		{
			m_paused = true;
			m_paused_time_left = m_turn_end_time >= 0f ? Math.Max(0f, m_turn_end_time - Now) : -1f;
		}
		emit("tutorial_server_pause_complete", new Dictionary<string, object> { { "ftue_step", PlainData.get_string(request, "ftue_step", string.Empty) } }, request, Player.ID);
	}

	private void on_tutorial_server_resume(Dictionary<string, object> request)
	{
		if (m_paused)
		{
			m_paused = false;
			if (m_paused_time_left >= 0f && m_turn_end_time >= 0f)
				m_turn_end_time = Now + m_paused_time_left;
			if (m_next_ai_step >= 0f)
				m_next_ai_step = Math.Max(m_next_ai_step, Now + AI_STEP_SECONDS);
		}
		emit("tutorial_server_resume_complete", new Dictionary<string, object>(), request, Player.ID);
	}

	/// <summary>Whether the side may act now; else the refusal is sent as the reply's error.</summary>
	private bool can_act(BattleSide side, bool debug, string reply, Dictionary<string, object> request)
	{
		if (m_phase == Phase.Over)
		{
			emit(reply, null, request, side.ID, error("BATTLE_OVER", "The battle is over"));
			return false;
		}
		if (m_phase != Phase.Turn || (!debug && ActiveSide != side))
		{
			emit(reply, null, request, side.ID, error("NOT_PLAYER_TURN", "It is not " + side.Name + "'s turn"));
			return false;
		}
		return true;
	}

	/// <summary>Sends an action's reply: its error, or the players, the board and its events (a preview's from the copy it was tried on).</summary>
	private void reply_action(string reply, BattleGame game, ActionResult result, Dictionary<string, object> request, BattleSide side, bool preview)
	{
		if (result.Failed)
		{
			emit(reply, null, request, side.ID, error(result.ErrorName, result.ErrorMessage));
			return;
		}
		if (!preview)
			after_action();
		emit(reply, game.action_payload(result), request, side.ID);
	}
	#endregion

	#region Debug events
	private void on_debug(string event_name, Dictionary<string, object> request)
	{
		string reply = snake_case(event_name) + "_complete";
		Dictionary<string, object> data = null;
		BattleUnit unit = m_units.TryGetValue(PlainData.get_int(request, "unit_id", -1), out BattleUnit found) ? found : null;
		switch (event_name)
		{
			case "debugOverrideSetDeck":
			{
				List<BattleCard> cards = new List<BattleCard>();
				foreach (object key in request.TryGetValue("cards", out object list) && list is List<object> entries ? entries : new List<object>())
				{
					BattleCard card = parse_card_key(key as string);
					if (card != null && !card.IsTower)
						cards.Add(card);
				}
				if (cards.Count == 0)
				{
					emit(reply, null, request, Player.ID, error("INVALID_DATA", "No cards of the card list"));
					return;
				}
				Player.Hand.Clear();
				Player.DrawPile = cards;
				Player.draw_to(HAND_SIZE);
				break;
			}
			case "debugOverrideSetMaxRounds":
				m_round_max = Math.Max(m_round + 1, PlainData.get_int(request, "max_rounds", m_round_max));
				reply = "debug_override_set_max_rounds";
				break;
			case "debugOverrideSetRound":
				m_round = Math.Max(0, Math.Min(m_round_max - 1, PlainData.get_int(request, "round", m_round)));
				ActiveSide.Mana = round_mana(ActiveSide);
				break;
			case "debugOverrideSetTimer":
				m_turn_time_ms = Math.Max(1000, PlainData.get_int(request, "timer", m_turn_time_ms));
				if (m_turn_end_time >= 0f)
					m_turn_end_time = Now + m_turn_time_ms / 1000f;
				break;
			case "debugOverrideSetTurn":
				if (m_phase != Phase.Turn)
				{
					emit(reply, null, request, Player.ID, error("NOT_IN_TURN", "No turn to hand over"));
					return;
				}
				// "turn" is 1 while the player's turn runs: the turn goes to the other side.
				emit(reply, new Dictionary<string, object> { { "turn", m_active == 0 ? 0 : 1 } }, request, Player.ID);
				begin_turn(1 - m_active);
				return;
			case "debugOverrideSetPlayerMana":
				Player.Mana = Math.Max(0, PlainData.get_int(request, "mana", Player.Mana));
				break;
			case "debugUnitHealthFull":
			case "debugUnitHealthOne":
			case "debugUnitHealthUber":
			case "debugUnitOwnerToggle":
				if (unit == null)
				{
					emit(reply, null, request, Player.ID, error("NO_UNIT", "No unit " + PlainData.get_string(request, "unit_id")));
					return;
				}
				if (event_name == "debugUnitHealthFull")
					unit.HP = unit.MaxHP;
				else if (event_name == "debugUnitHealthOne")
					unit.HP = 1;
				else if (event_name == "debugUnitHealthUber")
					unit.HP = unit.MaxHP = Math.Max(unit.MaxHP, 999);
				else if (!unit.IsTower)
					unit.OwnerID = unit.OwnerID == m_sides[0].ID ? m_sides[1].ID : m_sides[0].ID;
				break;
			case "debugAutoplayToggle":
				Player.Autoplay = !Player.Autoplay;
				if (Player.Autoplay && m_phase == Phase.Turn && m_active == 0)
					m_next_ai_step = Now + AI_STEP_SECONDS;
				data = new Dictionary<string, object> { { "autoplay", Player.Autoplay } };
				break;
			case "debugManaToggle":
				Player.InfiniteMana = !Player.InfiniteMana;
				if (Player.InfiniteMana)
					Player.Mana = MANA_MAX;
				data = new Dictionary<string, object> { { "infinite_mana", Player.InfiniteMana }, { "players", players_payload() } };
				break;
			case "debugMoveHint":
				data = new Dictionary<string, object> { { "hint", BattleAI.next_move(this, Player).to_request() } };
				break;
			case "debugClearAllUnits":
				foreach (BattleUnit troop in m_units.Values.Where(x => !x.IsTower).ToList())
					m_units.Remove(troop.ID);
				reply = "debug_clear_all_units";
				break;
			case "debugPlayerShuffleCards":
				Player.DrawPile.AddRange(Player.Hand);
				Player.Hand.Clear();
				shuffle(Player.DrawPile);
				Player.draw_to(HAND_SIZE);
				reply = "debug_player_shuffle_cards";
				break;
			case "debugTurnTimerToggle":
				m_timer_enabled = !m_timer_enabled;
				m_turn_end_time = m_timer_enabled && m_phase == Phase.Turn ? Now + m_turn_time_ms / 1000f : -1f;
				data = new Dictionary<string, object> { { "turn_time_ms", m_timer_enabled ? m_turn_time_ms : -1 } };
				break;
			case "debugForceLootDrop":
				m_force_loot = true;
				m_loot_dropped = false;
				data = new Dictionary<string, object> { { "loot_drop_forced", true } };
				break;
			case "debugBattleRestart":
				emit(reply, new Dictionary<string, object>(), request, Player.ID);
				restart();
				return;
			default:
				emit(reply, null, request, Player.ID, error("UNKNOWN_EVENT", "The battle server has no event " + event_name));
				return;
		}
		++m_version;
		emit(reply, data ?? state_payload(false), request, Player.ID);
	}

	/// <summary>debugBattleRestart: the same match from its start, on a fresh board; the client gets it as a new battle_initialized.</summary>
	private void restart()
	{
		BattleGame fresh = new BattleGame(m_match, m_server, null);
		m_match.Game = fresh;
		SocketSession session = m_session;
		m_session = null;
		m_phase = Phase.Over;
		if (session != null && session.IsConnected)
			fresh.attach(session);
	}

	/// <summary>A debug card key ("U1002_L3", or a card id at level 1) as a card, or null.</summary>
	private BattleCard parse_card_key(string key)
	{
		if (string.IsNullOrEmpty(key))
			return null;
		int level = 1;
		int level_at = key.LastIndexOf("_L", StringComparison.Ordinal);
		string card_id = key;
		if (level_at > 0 && int.TryParse(key.Substring(level_at + 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
		{
			card_id = key.Substring(0, level_at);
			level = parsed;
		}
		Dictionary<string, object> definition = m_server.Data.get_card(card_id);
		return definition == null ? null : new BattleCard(card_id, level, definition);
	}
	#endregion

	#region Turns
	/// <summary>The mulligan is over: the first round begins with the first player's turn.</summary>
	private void begin_rounds()
	{
		m_mulligan_end_time = -1f;
		m_round = 0;
		emit("round_begin", new Dictionary<string, object> { { "round", m_round } });
		begin_turn(m_first);
	}

	/// <summary>A side's turn begins: its round's mana, its tower card and its units' moves and attacks come back, and the timer runs.</summary>
	private void begin_turn(int side_index)
	{
		m_active = side_index;
		BattleSide side = ActiveSide;
		side.Mana = side.InfiniteMana ? MANA_MAX : round_mana(side);
		side.ManaBonus = 0;
		side.TowerAttackCount = side.TowerCard.AttackCount;
		foreach (BattleUnit unit in m_units.Values)
		{
			if (unit.OwnerID == side.ID)
				unit.refresh();
		}
		m_phase = Phase.Turn;
		m_turn_end_time = m_timer_enabled ? Now + m_turn_time_ms / 1000f : -1f;
		m_ai_steps = 0;
		m_next_ai_step = is_server_played(side) ? Now + AI_STEP_SECONDS : -1f;
		++m_version;
		emit("turn_begin", turn_payload());
	}

	/// <summary>The active side ends its turn (turnEnd, or the AI): turn_end_complete, then the next turn (or round, or the battle's end).</summary>
	private void end_turn(Dictionary<string, object> request, bool timed_out)
	{
		BattleSide side = ActiveSide;
		side.Mana = 0;
		side.ManaBonus = 0;
		m_turn_end_time = -1f;
		m_next_ai_step = -1f;
		++m_version;
		Dictionary<string, object> data = turn_payload();
		if (timed_out)
			emit("debug_timeout_resume_complete", data, request, side.ID);
		else
			emit("turn_end_complete", data, request, side.ID);
		next_turn();
	}

	private void next_turn()
	{
		if (m_active == m_first)
		{
			begin_turn(1 - m_first);
			return;
		}
		emit("round_end", new Dictionary<string, object> { { "round", m_round } });
		if (m_round + 1 >= m_round_max)
		{
			finish_by_towers();
			return;
		}
		++m_round;
		emit("round_begin", new Dictionary<string, object> { { "round", m_round } });
		begin_turn(m_first);
	}

	/// <summary>The turn's time ran out: the player's client hears turn_timeout and resumes with debugTimeoutResume; the AI just ends its turn.</summary>
	private void time_out_turn()
	{
		if (is_server_played(ActiveSide))
		{
			end_turn(new Dictionary<string, object>(), false);
			return;
		}
		m_phase = Phase.TimedOut;
		m_turn_end_time = -1f;
		m_resume_deadline = Now + TIMEOUT_RESUME_SECONDS;
		ActiveSide.Mana = 0;
		ActiveSide.ManaBonus = 0;
		emit("turn_timeout", turn_payload(), null, ActiveSide.ID);
	}

	private void resume_after_timeout(Dictionary<string, object> request)
	{
		m_phase = Phase.Turn;
		end_turn(request, true);
	}

	private int round_mana(BattleSide side)
	{
		int first = m_match.IsQuickPlay ? MANA_FIRST_ROUND_QUICK_PLAY : MANA_FIRST_ROUND_CLASSIC;
		return Math.Max(0, Math.Min(first + m_round, MANA_MAX));
	}

	/// <summary>Whether the server plays the side's turns (the AI, or the player under debug autoplay).</summary>
	private static bool is_server_played(BattleSide side)
	{
		return side.IsAI || side.Autoplay;
	}

	/// <summary>One action of the AI's turn (or of the autoplayed player's), sent as the client would see a human opponent's; the last one ends the turn.</summary>
	private void play_ai_step()
	{
		BattleSide side = ActiveSide;
		BattleAIMove move = m_ai_steps++ < AI_MAX_STEPS ? BattleAI.next_move(this, side) : BattleAIMove.end_turn();
		Dictionary<string, object> request = move.to_request();
		ActionResult result;
		string reply;
		switch (move.Kind)
		{
			case BattleAIMove.MoveKind.PlayCard:
				reply = "card_play_complete";
				result = play_card(side, move.Card.ID, move.Card.Level, move.Position, false);
				break;
			case BattleAIMove.MoveKind.Move:
				reply = "unit_move_complete";
				result = move_unit(side, move.UnitID, move.Position);
				break;
			case BattleAIMove.MoveKind.Attack:
				reply = "unit_attack_complete";
				result = attack_unit(side, move.UnitID, move.TargetUnitID);
				break;
			case BattleAIMove.MoveKind.ManaCoin:
				reply = "player_mana_coin_use_complete";
				result = use_mana_coin(side);
				break;
			default:
				end_turn(request, false);
				return;
		}
		if (result.Failed)
		{
			// A move the rules refuse ends the AI's turn rather than looping on it.
			Debug.LogWarning("BattleServer: the AI's " + move.Kind + " was refused (" + result.ErrorName + "): " + result.ErrorMessage);
			end_turn(new Dictionary<string, object>(), false);
			return;
		}
		m_next_ai_step = Now + AI_STEP_SECONDS;
		after_action();
		emit(reply, action_payload(result), request, side.ID);
	}

	/// <summary>
	/// After an applied action, before its reply: a fallen tower ends the battle. battle_over goes first, for the client ends the battle
	/// as the tower's death begins (Battle.on_unit_action_begin_listener), with the result it has by then.
	/// </summary>
	private void after_action()
	{
		if (m_phase == Phase.Over)
			return;
		bool player_tower = m_units.ContainsKey(m_sides[0].TowerUnitID);
		bool opponent_tower = m_units.ContainsKey(m_sides[1].TowerUnitID);
		if (player_tower && opponent_tower)
			return;
		if (!player_tower && !opponent_tower)
			finish(0, true, "tower");
		else
			finish(player_tower ? 0 : 1, false, "tower");
	}
	#endregion

	#region Actions
	private ActionResult play_card(BattleSide side, string card_id, int level, int position, bool force)
	{
		BattleCard card;
		if (side.TowerCard != null && side.TowerCard.ID == card_id && (side.TowerCard.Level == level || force))
			card = side.TowerCard;
		else
			card = side.find_in_hand(card_id, level);
		if (card == null && force)
		{
			Dictionary<string, object> definition = m_server.Data.get_card(card_id);
			card = definition != null ? new BattleCard(card_id, level, definition) : null;
		}
		if (card == null)
			return ActionResult.error("NOT_IN_HAND", card_id + " level " + level + " is not in the hand");
		if (card.IsTower && side.TowerAttackCount <= 0 && !force)
			return ActionResult.error("TOWER_ALREADY_USED", "The tower card was used this turn");
		if (card.ManaCost > side.Mana && !force)
			return ActionResult.error("INSUFFICIENT_MANA", card.Name + " costs " + card.ManaCost + " mana, " + side.Name + " has " + side.Mana);
		List<int> valid = card.IsUnit ? deploy_positions(side, card) : target_positions(side, card);
		if (!valid.Contains(position))
			return ActionResult.error("INVALID_TILE", card.Name + " can not be played on tile " + position);

		ActionResult result = new ActionResult();
		int card_play = add_event(result, EVENT_CARD_PLAY, new Dictionary<string, object>
		{
			{ "id", card.LevelID },
			{ "card_id", card.ID },
			{ "card_level", card.Level },
			{ "positions", new List<object> { position } },
			{ "player_id", side.ID }
		});

		if (card.IsUnit)
		{
			BattleUnit unit = BattleUnit.create_troop(m_next_unit_id++, card, side.ID, position);
			m_units[unit.ID] = unit;
			add_event(result, EVENT_UNIT_SPAWN, new Dictionary<string, object>
			{
				{ "unit_id", unit.ID },
				{ "position", position },
				{ "base_id", card.ID },
				{ "card_id", card.ID },
				{ "level", card.Level },
				{ "lvl_id", card.LevelID },
				{ "name", card.Name }
			}, card_play);
		}
		else
		{
			Performer performer = new Performer { Side = side, Card = card, Unit = card.IsTower ? tower_of(side) : null };
			apply_effects(result, card_play, performer, unit_at(position), position);
		}

		if (!side.InfiniteMana)
			side.Mana -= Math.Min(side.Mana, card.ManaCost);
		if (card.IsTower)
			side.TowerAttackCount = Math.Max(0, side.TowerAttackCount - 1);
		else if (side.Hand.Contains(card))
			side.cycle(card);
		++m_version;
		return result;
	}

	private ActionResult move_unit(BattleSide side, int unit_id, int target)
	{
		if (!m_units.TryGetValue(unit_id, out BattleUnit unit))
			return ActionResult.error("NO_UNIT", "No unit " + unit_id + " on the board");
		if (unit.OwnerID != side.ID)
			return ActionResult.error("NOT_UNIT_OWNER", unit.Card.Name + " is not " + side.Name + "'s");
		if (!unit.CanMoveNow)
			return ActionResult.error("NO_ACTIONS_REMAINING", unit.Card.Name + " can not move this turn");
		Dictionary<int, List<int>> paths = reachable(unit);
		if (!paths.TryGetValue(target, out List<int> path))
			return ActionResult.error("INVALID_TILE", unit.Card.Name + " can not move to tile " + target);

		ActionResult result = new ActionResult();
		add_move(result, unit, target, path);
		++m_version;
		return result;
	}

	private ActionResult attack_unit(BattleSide side, int attacker_id, int target_id)
	{
		if (!m_units.TryGetValue(attacker_id, out BattleUnit attacker))
			return ActionResult.error("NO_UNIT", "No unit " + attacker_id + " on the board");
		if (attacker.OwnerID != side.ID)
			return ActionResult.error("NOT_UNIT_OWNER", attacker.Card.Name + " is not " + side.Name + "'s");
		if (!m_units.TryGetValue(target_id, out BattleUnit target) || target.OwnerID == side.ID)
			return ActionResult.error("INVALID_TARGET", "No enemy unit " + target_id + " on the board");
		if (!attacker.CanAttackNow)
			return ActionResult.error("NO_ACTIONS_REMAINING", attacker.Card.Name + " can not attack this turn");

		ActionResult result = new ActionResult();
		if (BattleBoard.distance(attacker.Position, target.Position) > attacker.AttackRange)
		{
			// Out of range: the unit moves first to the nearest tile the target is in range from, if it can reach one.
			int move_tile = move_attack_tile(attacker, target);
			if (move_tile < 0)
				return ActionResult.error("OUT_OF_RANGE", target.Card.Name + " is out of " + attacker.Card.Name + "'s range");
			add_move(result, attacker, move_tile, reachable(attacker)[move_tile]);
		}

		int attack = add_event(result, EVENT_UNIT_ATTACK, new Dictionary<string, object>
		{
			{ "unit_id", attacker.ID },
			{ "unit_position", attacker.Position },
			{ "target_unit_id", target.ID },
			{ "target_position", target.Position }
		});
		attacker.AttackCount = Math.Max(0, attacker.AttackCount - 1);
		attacker.MoveCount = 0;
		damage(result, attack, new Performer { Side = side, Unit = attacker, Card = attacker.Card }, target, attacker.AttackTotal, "basic");
		++m_version;
		return result;
	}

	private ActionResult use_mana_coin(BattleSide side)
	{
		if (!side.HasManaCoin)
			return ActionResult.error("NO_MANA_COIN", side.Name + " has no mana coin");
		BattleUnit tower = tower_of(side);
		ActionResult result = new ActionResult { ManaBefore = side.Mana };
		side.HasManaCoin = false;
		side.Mana += 1;
		side.ManaBonus += 1;
		result.ManaAfter = side.Mana;
		int coin = add_event(result, EVENT_MANA_COIN, new Dictionary<string, object>
		{
			{ "player_id", side.ID },
			{ "mana_before", result.ManaBefore },
			{ "mana_after", result.ManaAfter }
		});
		// The coin also mends the tower by the player level's coin_hp (never past its full hit points).
		if (tower != null)
			heal(result, coin, null, tower, side.Entrant.CoinHP);
		++m_version;
		return result;
	}

	private void add_move(ActionResult result, BattleUnit unit, int target, List<int> path)
	{
		int old_position = unit.Position;
		unit.Position = target;
		unit.MoveCount = Math.Max(0, unit.MoveCount - 1);
		add_event(result, EVENT_UNIT_MOVE, new Dictionary<string, object>
		{
			{ "unit_id", unit.ID },
			{ "old_position", old_position },
			{ "new_position", target },
			{ "path", path.Cast<object>().ToList() },
			{ "new_move_count", unit.MoveCount },
			{ "valid_move_positions", reachable(unit).Keys.OrderBy(x => x).Cast<object>().ToList() },
			{ "valid_attack_positions", attack_positions(unit).Cast<object>().ToList() }
		});
	}

	/// <summary>A spell's or a tower card's effects on its target (and, for a splash, the units around it), as sub-events of the card play.</summary>
	private void apply_effects(ActionResult result, int parent, Performer performer, BattleUnit target, int position)
	{
		foreach (Dictionary<string, object> effect in performer.Card.Effects)
		{
			string type = PlainData.get_string(effect, "type", string.Empty);
			string target_type = PlainData.get_string(effect, "target_type", performer.Card.TargetType);
			switch (type)
			{
				case "damage":
					if (target != null && matches(performer.Side, target, target_type) && !target.IsDead)
						damage(result, parent, performer, target, performer.Card.effect_amount(effect, "damage_amount", target.IsTower), "basic");
					break;
				case "splash":
				{
					int range = BattleCard.at_level(effect.TryGetValue("range", out object value) ? value : null, performer.Card.Level, 1);
					foreach (BattleUnit other in m_units.Values.Where(x => x != target && BattleBoard.distance(x.Position, position) <= range).OrderBy(x => x.Position).ToList())
					{
						if (matches(performer.Side, other, target_type) && !other.IsDead)
							damage(result, parent, performer, other, performer.Card.effect_amount(effect, "damage_amount", other.IsTower), "splash");
					}
					break;
				}
				case "heal":
					if (target != null && matches(performer.Side, target, target_type))
						heal(result, parent, performer, target, performer.Card.effect_amount(effect, "heal_amount", target.IsTower));
					break;
				case "modifyProperty":
					if (target != null && matches(performer.Side, target, target_type))
						modify(result, parent, performer, target, effect);
					break;
			}
		}
	}

	/// <summary>Damage to a unit: unitDamage, and unitDeath when it falls (the unit leaves the board; a player's kill may drop loot).</summary>
	private void damage(ActionResult result, int parent, Performer performer, BattleUnit target, int amount, string type)
	{
		amount = Math.Max(0, amount);
		int hp_before = target.HP;
		target.HP = Math.Max(0, target.HP - amount);
		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{ "target_unit_id", target.ID },
			{ "target_position", target.Position },
			{ "type", type },
			{ "damage_amount", amount },
			{ "hp_before", hp_before },
			{ "hp_new", target.HP },
			{ "performer_id", performer.Card.ID },
			{ "performer_base_id", performer.Card.ID },
			{ "performer_level", performer.Card.Level },
			{ "target_method", "D" },
			{ "damage_method", "D" }
		};
		if (performer.Unit != null)
		{
			data["performer_unit_id"] = performer.Unit.ID;
			data["performer_position"] = performer.Unit.Position;
		}
		int damage_event = add_event(result, EVENT_UNIT_DAMAGE, data, parent);
		if (!target.IsDead)
			return;

		m_units.Remove(target.ID);
		int death = add_event(result, EVENT_UNIT_DEATH, new Dictionary<string, object>
		{
			{ "dead_unit_id", target.ID },
			{ "position", target.Position },
			{ "base_id", target.Card.ID }
		}, damage_event);

		// The player's first kill of an enemy troop may drop loot (ranked battles under the day's limit, or a forced drop).
		BattleUnit looter = performer.Unit != null && m_units.ContainsKey(performer.Unit.ID) ? performer.Unit : tower_of(performer.Side);
		if (performer.Side == m_sides[0] && !target.IsTower && looter != null && !m_loot_dropped && (m_match.LootCard != null || m_force_loot))
		{
			m_loot_dropped = true;
			if (m_match.LootCard == null)
				m_server.prepare_battle_loot(m_match, true);
			if (m_match.LootCard != null)
			{
				m_loot.Add(new Dictionary<string, object> { { "cards", new List<object> { ServerJson.copy(m_match.LootCard) } } });
				if (m_match.LootSoft > 0)
					m_loot.Add(new Dictionary<string, object> { { "currencies", new Dictionary<string, object> { { "soft", m_match.LootSoft } } } });
				add_event(result, EVENT_UNIT_LOOT_DROP, new Dictionary<string, object>
				{
					{ "unit_id", looter.ID },
					{ "position", target.Position }
				}, death);
			}
		}
	}

	private void heal(ActionResult result, int parent, Performer performer, BattleUnit target, int amount)
	{
		int hp_before = target.HP;
		target.HP = Math.Min(target.MaxHP, target.HP + Math.Max(0, amount));
		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{ "healed_unit_id", target.ID },
			{ "healed_base_id", target.Card.ID },
			{ "healed_level", target.Card.Level },
			{ "healed_unit_position", target.Position },
			{ "heal_amount", amount },
			{ "hp_before", hp_before },
			{ "target_hp_after", target.HP }
		};
		if (performer != null)
		{
			data["performer_base_id"] = performer.Card.ID;
			data["performer_level"] = performer.Card.Level;
			if (performer.Unit != null)
				data["performer_unit_id"] = performer.Unit.ID;
		}
		add_event(result, EVENT_UNIT_HEAL, data, parent);
	}

	/// <summary>A buff or debuff of a unit's properties (a tower card's attack buff): the unit's stats change and it carries the effect.</summary>
	private void modify(ActionResult result, int parent, Performer performer, BattleUnit target, Dictionary<string, object> effect)
	{
		Dictionary<string, object> properties = PlainData.get_dictionary(effect, "properties") ?? new Dictionary<string, object>();
		Dictionary<string, object> modifies = new Dictionary<string, object>();
		Dictionary<string, object> applied = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> property in properties)
		{
			int amount = BattleCard.at_level(property.Value, performer.Card.Level, 0);
			object new_value;
			switch (property.Key)
			{
				case "attack_damage":
					target.AttackBonus += amount;
					new_value = attack_damage_payload(target);
					break;
				case "move_count":
					target.MoveCount = Math.Max(0, target.MoveCount + amount);
					new_value = target.MoveCount;
					break;
				case "hp":
					target.MaxHP = Math.Max(1, target.MaxHP + amount);
					target.HP = Math.Max(1, Math.Min(target.MaxHP, target.HP + amount));
					new_value = target.HP;
					break;
				default:
					continue;
			}
			modifies[property.Key] = new Dictionary<string, object> { { "modify_amount", amount }, { "new_value", new_value } };
			applied[property.Key] = amount;
		}
		if (modifies.Count == 0)
			return;
		target.Effects.Add(new Dictionary<string, object> { { "type", "modifyProperty" }, { "properties", applied }, { "performer_base_id", performer.Card.ID } });
		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{ "type", "modifyProperty" },
			{ "action", PlainData.get_string(effect, "action", "buff") },
			{ "target_unit_id", target.ID },
			{ "target_position", target.Position },
			{ "performer_id", performer.Card.ID },
			{ "performer_base_id", performer.Card.ID },
			{ "performer_level", performer.Card.Level },
			{ "property_modifies", modifies }
		};
		if (performer.Unit != null)
		{
			data["performer_unit_id"] = performer.Unit.ID;
			data["performer_position"] = performer.Unit.Position;
		}
		add_event(result, EVENT_UNIT_MODIFY_PROPERTY, data, parent);
	}

	private int add_event(ActionResult result, string name, Dictionary<string, object> data, int parent = -1)
	{
		int event_id = m_next_event_id++;
		Dictionary<string, object> battle_event = new Dictionary<string, object>
		{
			{ "name", name },
			{ "event_id", event_id },
			{ "data", data }
		};
		if (parent >= 0)
			battle_event["parent_id"] = parent;
		result.Events.Add(battle_event);
		return event_id;
	}
	#endregion

	#region Board queries
	internal BattleUnit unit_at(int position)
	{
		foreach (BattleUnit unit in m_units.Values)
		{
			if (unit.Position == position)
				return unit;
		}
		return null;
	}

	internal BattleUnit tower_of(BattleSide side)
	{
		return m_units.TryGetValue(side.TowerUnitID, out BattleUnit tower) ? tower : null;
	}

	internal BattleSide opponent_of(BattleSide side)
	{
		return side == m_sides[0] ? m_sides[1] : m_sides[0];
	}

	internal IEnumerable<BattleUnit> units_of(BattleSide side)
	{
		return m_units.Values.Where(x => x.OwnerID == side.ID).OrderBy(x => x.ID).ToList();
	}

	internal IEnumerable<BattleUnit> enemies_of(BattleSide side)
	{
		return m_units.Values.Where(x => x.OwnerID != side.ID).OrderBy(x => x.ID).ToList();
	}

	/// <summary>The tiles where a side may deploy a unit card: free tiles of its back column and the deploy_range columns before it.</summary>
	internal List<int> deploy_positions(BattleSide side, BattleCard card)
	{
		List<int> positions = new List<int>();
		if (!card.IsUnit)
			return positions;
		bool anywhere = card.DeployLocation == "any";
		for (int tile = 0; tile < BattleBoard.TILES; ++tile)
		{
			int depth = (BattleBoard.column(tile) - side.BackColumn) * side.Forward;
			if ((anywhere || (depth >= 0 && depth <= card.DeployRange)) && unit_at(tile) == null)
				positions.Add(tile);
		}
		return positions;
	}

	/// <summary>The tiles a spell or a tower card may be aimed at: those of the units its target type names (a tower card only with a use left).</summary>
	internal List<int> target_positions(BattleSide side, BattleCard card)
	{
		List<int> positions = new List<int>();
		if (card.IsUnit || (card.IsTower && side.TowerAttackCount <= 0))
			return positions;
		foreach (BattleUnit unit in m_units.Values.OrderBy(x => x.Position))
		{
			if (matches(side, unit, card.TargetType))
				positions.Add(unit.Position);
		}
		return positions;
	}

	/// <summary>Whether a unit is of the kind a target type names: SELF_/OPPONENT_/ANY_ for whose, TROOP/TOWER/ANY for what.</summary>
	internal bool matches(BattleSide side, BattleUnit unit, string target_type)
	{
		string[] parts = (target_type ?? "OPPONENT_ANY").ToUpperInvariant().Split('_');
		string whose = parts[0];
		string what = parts[parts.Length - 1];
		bool own = unit.OwnerID == side.ID;
		if ((whose == "SELF" && !own) || (whose == "OPPONENT" && own))
			return false;
		if ((what == "TROOP" && unit.IsTower) || (what == "TOWER" && !unit.IsTower))
			return false;
		return true;
	}

	/// <summary>The tiles a unit can move to this turn, each with its path (the tiles after its own): up to its move range, through free tiles or passable units, to a free tile.</summary>
	internal Dictionary<int, List<int>> reachable(BattleUnit unit)
	{
		Dictionary<int, List<int>> paths = new Dictionary<int, List<int>>();
		if (!unit.CanMoveNow)
			return paths;
		Dictionary<int, int> previous = new Dictionary<int, int> { { unit.Position, -1 } };
		Dictionary<int, int> steps = new Dictionary<int, int> { { unit.Position, 0 } };
		Queue<int> frontier = new Queue<int>();
		frontier.Enqueue(unit.Position);
		while (frontier.Count > 0)
		{
			int tile = frontier.Dequeue();
			if (steps[tile] >= unit.MoveRange)
				continue;
			foreach (int next in BattleBoard.neighbours(tile))
			{
				if (previous.ContainsKey(next))
					continue;
				BattleUnit occupant = unit_at(next);
				if (occupant != null && !passable(unit, occupant))
					continue;
				previous[next] = tile;
				steps[next] = steps[tile] + 1;
				frontier.Enqueue(next);
			}
		}
		foreach (int tile in previous.Keys)
		{
			if (tile == unit.Position || unit_at(tile) != null)
				continue;
			List<int> path = new List<int>();
			for (int step = tile; step != unit.Position; step = previous[step])
				path.Insert(0, step);
			paths[tile] = path;
		}
		return paths;
	}

	private static bool passable(BattleUnit unit, BattleUnit occupant)
	{
		switch (unit.Card.Passable)
		{
			case "all": return true;
			case "none": return false;
			default: return occupant.OwnerID == unit.OwnerID;
		}
	}

	/// <summary>The tiles of the enemies a unit can attack from where it stands.</summary>
	internal List<int> attack_positions(BattleUnit unit)
	{
		List<int> positions = new List<int>();
		if (!unit.CanAttackNow)
			return positions;
		foreach (BattleUnit enemy in m_units.Values.OrderBy(x => x.Position))
		{
			if (enemy.OwnerID != unit.OwnerID && BattleBoard.distance(unit.Position, enemy.Position) <= unit.AttackRange)
				positions.Add(enemy.Position);
		}
		return positions;
	}

	/// <summary>The tile a unit would move to so as to attack a target out of its range (the nearest one by path), or -1.</summary>
	internal int move_attack_tile(BattleUnit unit, BattleUnit target)
	{
		if (!unit.CanAttackNow || !unit.CanMoveNow)
			return -1;
		int best = -1;
		int best_steps = int.MaxValue;
		foreach (KeyValuePair<int, List<int>> pair in reachable(unit).OrderBy(x => x.Key))
		{
			if (BattleBoard.distance(pair.Key, target.Position) <= unit.AttackRange && pair.Value.Count < best_steps)
			{
				best = pair.Key;
				best_steps = pair.Value.Count;
			}
		}
		return best;
	}

	/// <summary>The enemies a unit can attack only after a move, each with the tile it would move to.</summary>
	internal List<KeyValuePair<BattleUnit, int>> move_attack_targets(BattleUnit unit)
	{
		List<KeyValuePair<BattleUnit, int>> targets = new List<KeyValuePair<BattleUnit, int>>();
		if (!unit.CanAttackNow || !unit.CanMoveNow)
			return targets;
		foreach (BattleUnit enemy in m_units.Values.Where(x => x.OwnerID != unit.OwnerID).OrderBy(x => x.Position))
		{
			if (BattleBoard.distance(unit.Position, enemy.Position) <= unit.AttackRange)
				continue;
			int tile = move_attack_tile(unit, enemy);
			if (tile >= 0)
				targets.Add(new KeyValuePair<BattleUnit, int>(enemy, tile));
		}
		return targets;
	}

	/// <summary>The damage a spell or tower card would deal to the opponent's tower if aimed at it.</summary>
	internal int tower_damage(BattleSide side, BattleCard card)
	{
		BattleUnit tower = tower_of(opponent_of(side));
		if (tower == null || card.IsUnit || !target_positions(side, card).Contains(tower.Position))
			return 0;
		int total = 0;
		foreach (Dictionary<string, object> effect in card.Effects)
		{
			if (PlainData.get_string(effect, "type") == "damage" && matches(side, tower, PlainData.get_string(effect, "target_type", card.TargetType)))
				total += card.effect_amount(effect, "damage_amount", true);
		}
		return total;
	}
	#endregion

	#region Payloads
	/// <summary>battle_initialized, battle_reconnect and game_state: the players and the whole game (with a tutorial's settings).</summary>
	private Dictionary<string, object> state_payload(bool with_settings)
	{
		return new Dictionary<string, object>
		{
			{ "players", players_payload() },
			{ "game", game_payload(with_settings) }
		};
	}

	/// <summary>turn_begin, and the replies that carry the players (with the game, whose first player and mode the client reads along).</summary>
	private Dictionary<string, object> turn_payload()
	{
		return new Dictionary<string, object>
		{
			{ "game", game_payload(false) },
			{ "players", players_payload() }
		};
	}

	private Dictionary<string, object> action_payload(ActionResult result)
	{
		Dictionary<string, object> data = new Dictionary<string, object>
		{
			{ "players", players_payload() },
			{ "game", game_payload(false) },
			{ "events", result.Events.Cast<object>().ToList() }
		};
		if (result.Events.Count > 0 && (string)result.Events[0]["name"] == EVENT_MANA_COIN)
		{
			Dictionary<string, object> coin = (Dictionary<string, object>)result.Events[0]["data"];
			data["player_id"] = coin["player_id"];
			data["mana_before"] = result.ManaBefore;
			data["mana_after"] = result.ManaAfter;
		}
		return data;
	}

	private Dictionary<string, object> game_payload(bool with_settings)
	{
		bool show_mulligan = m_phase <= Phase.Mulligan && !Player.Mulliganed;
		Dictionary<string, object> game = new Dictionary<string, object>
		{
			{ "version", m_version },
			{ "active_player_id", ActiveSide.ID },
			{ "first_player_id", m_sides[m_first].ID },
			{ "round", m_round },
			{ "round_max", m_round_max },
			{ "is_quick_play", m_match.IsQuickPlay },
			{ "battle_type", m_match.BattleType },
			{ "turn_timer_left", turn_timer_left() },
			{ "show_mulligan", show_mulligan },
			{ "mulligan_number_of_cards", MULLIGAN_CARDS },
			{ "pause_game", m_paused },
			{ "board", board_payload() }
		};
		if (with_settings && m_match.IsTutorial)
		{
			game["tutorial_settings"] = new Dictionary<string, object>
			{
				{ "show_turn_timer", m_timer_enabled },
				{ "tutorial_mode", "freeplay" },
				{ "tutorial_events", new Dictionary<string, object>() }
			};
		}
		return game;
	}

	/// <summary>The turn's time left in milliseconds, -1 for a turn with no timer (or no turn).</summary>
	private long turn_timer_left()
	{
		if (m_paused && m_paused_time_left >= 0f)
			return (long)Math.Round(m_paused_time_left * 1000.0);
		if (m_phase != Phase.Turn || m_turn_end_time < 0f)
			return -1;
		return (long)Math.Round(Math.Max(0f, m_turn_end_time - Now) * 1000.0);
	}

	private Dictionary<string, object> board_payload()
	{
		List<object> tiles = new List<object>();
		foreach (BattleUnit unit in m_units.Values.OrderBy(x => x.Position))
		{
			tiles.Add(new Dictionary<string, object>
			{
				{ "position", unit.Position },
				{ "effects", new List<object>() },
				{ "unit", unit_payload(unit) }
			});
		}
		return new Dictionary<string, object>
		{
			{ "arena_id", m_match.ArenaID },
			{ "board_layout", new Dictionary<string, object> { { "x", BattleBoard.COLUMNS }, { "y", BattleBoard.ROWS } } },
			{ "tiles", tiles }
		};
	}

	private Dictionary<string, object> unit_payload(BattleUnit unit)
	{
		BattleSide owner = m_sides.FirstOrDefault(x => x.ID == unit.OwnerID) ?? m_sides[0];
		bool active = owner == ActiveSide && m_phase == Phase.Turn;
		Dictionary<int, List<int>> paths = active ? reachable(unit) : new Dictionary<int, List<int>>();
		List<object> move_paths = new List<object>();
		foreach (KeyValuePair<int, List<int>> pair in paths.OrderBy(x => x.Key))
		{
			Dictionary<string, object> path = new Dictionary<string, object>();
			for (int step = 0; step < pair.Value.Count; ++step)
				path[step.ToString(CultureInfo.InvariantCulture)] = pair.Value[step];
			move_paths.Add(path);
		}
		List<object> move_attacks = new List<object>();
		if (active)
		{
			foreach (KeyValuePair<BattleUnit, int> pair in move_attack_targets(unit))
				move_attacks.Add(new Dictionary<string, object> { { "attack_position", pair.Key.Position }, { "move_position", pair.Value } });
		}
		List<int> attacks = active ? attack_positions(unit) : new List<int>();
		BattleUnit enemy_tower = tower_of(opponent_of(owner));
		bool reaches_tower = enemy_tower != null && (attacks.Contains(enemy_tower.Position) || move_attacks.Any(x => (int)((Dictionary<string, object>)x)["attack_position"] == enemy_tower.Position));

		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			{ "id", unit.ID },
			{ "name", unit.Card.Name },
			{ "base_id", unit.Card.ID },
			{ "card_level", unit.Card.Level },
			{ "lvl_id", unit.Card.LevelID },
			{ "effects", unit.Effects.Select(x => ServerJson.copy(x)).ToList() },
			{ "owner_id", unit.OwnerID },
			{ "position", unit.Position },
			{ "hp", unit.HP },
			{ "max_hp", unit.MaxHP },
			{ "attack_range", unit.AttackRange },
			{ "orig_attack_range", unit.AttackRange },
			{ "attack_count", unit.IsTower ? owner.TowerAttackCount : unit.AttackCount },
			{ "orig_attack_count", unit.IsTower ? owner.TowerCard.AttackCount : unit.AttackCountOrig },
			{ "move_range", unit.MoveRange },
			{ "orig_move_range", unit.MoveRange },
			{ "move_count", unit.MoveCount },
			{ "orig_move_count", unit.MoveCountOrig },
			{ "unit_type", unit.IsTower ? BattleUnit.UNIT_TYPE_TOWER : BattleUnit.UNIT_TYPE_TROOP },
			{ "valid_move_positions", paths.Keys.OrderBy(x => x).Cast<object>().ToList() },
			{ "valid_move_paths", move_paths },
			{ "valid_attack_positions", attacks.Cast<object>().ToList() },
			{ "nearby_taunter_positions", new List<object>() },
			{ "attack_blocked_by_taunter_positions", new List<object>() },
			{ "valid_move_attack_positions", move_attacks },
			{ "valid_deploy_positions", new List<object>() },
			{ "valid_target_positions", unit.IsTower ? target_positions(owner, owner.TowerCard).Cast<object>().ToList() : new List<object>() },
			{ "is_move_enabled", unit.IsMoveEnabled },
			{ "is_attack_enabled", unit.IsAttackEnabled },
			{ "can_hit_tower", !unit.IsTower },
			{ "can_kill_tower", !unit.IsTower && enemy_tower != null && reaches_tower && unit.AttackTotal >= enemy_tower.HP },
			{ "playable", active && (paths.Count > 0 || attacks.Count > 0 || move_attacks.Count > 0) },
			{ "card_resource_name", unit.Card.CardResourceName },
			{ "unit_resource_name", unit.Card.UnitResourceName },
			{ "attack_damage", attack_damage_payload(unit) }
		};
		if (unit.IsTower)
		{
			payload["tower_ability_id"] = unit.Card.LevelID;
			payload["tower_ability_base_id"] = unit.Card.ID;
			payload["tutorial_resource_name"] = unit.Card.UnitResourceName;
		}
		return payload;
	}

	private static Dictionary<string, object> attack_damage_payload(BattleUnit unit)
	{
		return new Dictionary<string, object>
		{
			{ "values", new Dictionary<string, object> { { "all", unit.AttackDamage } } },
			{ "value_bonus", unit.AttackBonus }
		};
	}

	private Dictionary<string, object> players_payload()
	{
		Dictionary<string, object> players = new Dictionary<string, object>();
		foreach (BattleSide side in m_sides)
			players[side.ID] = side_payload(side);
		return players;
	}

	private Dictionary<string, object> side_payload(BattleSide side)
	{
		List<object> hand = new List<object>();
		foreach (BattleCard card in side.Hand)
		{
			// The opponent's hand is hidden: empty cards, which the client skips.
			hand.Add(side.IsAI ? new Dictionary<string, object>() : card_payload(side, card));
		}
		return new Dictionary<string, object>
		{
			{ "id", side.ID },
			{ "name", side.Name },
			{ "mana", side.Mana },
			{ "bonus_mana_applied", side.ManaBonus },
			{ "has_mana_coin", side.HasManaCoin },
			{ "board_side", side.BoardSide },
			{ "tower_attack_count", side.TowerAttackCount },
			{ "trophies", side.Entrant.Trophies },
			{ "opponent_trophies", opponent_of(side).Entrant.Trophies },
			{ "clan_name", side.Entrant.ClanName ?? string.Empty },
			{ "clan_icon", side.Entrant.ClanIcon ?? string.Empty },
			{ "tower_ability", card_payload(side, side.TowerCard) },
			{ "active_cards", hand },
			{ "mulliganed", side.Mulliganed }
		};
	}

	private Dictionary<string, object> card_payload(BattleSide side, BattleCard card)
	{
		List<int> deploy = deploy_positions(side, card);
		List<int> targets = target_positions(side, card);
		bool affordable = side.Mana >= card.ManaCost;
		BattleUnit enemy_tower = tower_of(opponent_of(side));
		return new Dictionary<string, object>
		{
			{ "id", card.LevelID },
			{ "base_id", card.ID },
			{ "card_name", card.Name },
			{ "card_level", card.Level },
			{ "mana_cost", card.ManaCost },
			{ "valid_deploy_positions", deploy.Cast<object>().ToList() },
			{ "valid_target_positions", targets.Cast<object>().ToList() },
			{ "playable", side == ActiveSide && m_phase == Phase.Turn && affordable && (deploy.Count > 0 || targets.Count > 0) },
			{ "can_kill_tower", enemy_tower != null && tower_damage(side, card) >= enemy_tower.HP }
		};
	}

	private Dictionary<string, object> results_payload(int winner, bool tie)
	{
		BattleSide winning = m_sides[winner];
		BattleSide losing = m_sides[1 - winner];
		int winner_trophies = tie ? winning.Entrant.Trophies : GameServer.shown_winner_trophies(winning.Entrant.Trophies, losing.Entrant.Trophies, winner == 0, m_trophies);
		return new Dictionary<string, object>
		{
			{ "winner_id", winning.ID },
			{ "loser_id", losing.ID },
			{ "tie", tie },
			{ "winner_trophies", winner_trophies },
			{ "loser_trophies", losing.Entrant.Trophies },
			{ "battle_duration", (long)Math.Round(Math.Max(0f, Now - m_started_time)) },
			{ "battle_last_round", m_round },
			{ "reason", m_finish_reason }
		};
	}
	#endregion

	#region End
	private int m_last_winner;
	private bool m_last_tie;
	private string m_finish_reason = string.Empty;
	/// <summary>The trophies the game server gave or took for the battle (GameServer.battle_finished).</summary>
	private int m_trophies;

	/// <summary>The rounds ran out: the side whose tower stands higher wins; equal towers tie.</summary>
	private void finish_by_towers()
	{
		int player_hp = tower_of(m_sides[0]) != null ? tower_of(m_sides[0]).HP : 0;
		int opponent_hp = tower_of(m_sides[1]) != null ? tower_of(m_sides[1]).HP : 0;
		if (player_hp == opponent_hp)
			finish(m_first, true, "rounds");
		else
			finish(player_hp > opponent_hp ? 0 : 1, false, "rounds");
	}

	/// <summary>
	/// The battle ends: the player's rewards are computed and kept for BattleGetStatus (GameServer.battle_finished), then battle_over.
	/// A tie still names a winner and a loser (the client needs both); "tie" says they drew.
	/// </summary>
	private void finish(int winner, bool tie, string reason)
	{
		if (m_phase == Phase.Over)
			return;
		m_phase = Phase.Over;
		m_turn_end_time = -1f;
		m_next_ai_step = -1f;
		m_last_winner = winner;
		m_last_tie = tie;
		m_finish_reason = reason;
		++m_version;

		BattleUnit player_tower = tower_of(m_sides[0]);
		BattleUnit opponent_tower = tower_of(m_sides[1]);
		BattleOutcome outcome = new BattleOutcome
		{
			Result = tie ? BattleOutcome.RESULT_TIE : winner == 0 ? BattleOutcome.RESULT_WIN : BattleOutcome.RESULT_LOSE,
			Reason = reason,
			TowerHealthLocalStart = m_tower_start_hp[0],
			TowerHealthLocalEnd = player_tower != null ? player_tower.HP : 0,
			TowerHealthEnemyStart = m_tower_start_hp[1],
			TowerHealthEnemyEnd = opponent_tower != null ? opponent_tower.HP : 0,
			PlayerTrophies = m_sides[0].Entrant.Trophies,
			OpponentTrophies = m_sides[1].Entrant.Trophies,
			Rounds = m_round + 1,
			DurationSeconds = Math.Max(0f, Now - m_started_time)
		};
		outcome.Loot.AddRange(m_loot);
		m_match.IsOver = true;
		try
		{
			m_trophies = m_server.battle_finished(m_match, outcome);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		Debug.Log("BattleServer: battle " + m_match.Token + " over (" + reason + "): " + Player.Name + " " + outcome.Result);
		emit("battle_over", new Dictionary<string, object> { { "results", results_payload(winner, tie) } });
	}

	/// <summary>The match was cancelled (match_making/cancel) before its battle began: the client hears cancel_match and the connection closes.</summary>
	public void cancel()
	{
		m_phase = Phase.Over;
		m_turn_end_time = -1f;
		m_next_ai_step = -1f;
		detach("cancel_match");
	}

	/// <summary>The player left a battle under way (match_making/cancel): they lose it, as if they had resigned.</summary>
	public void forfeit()
	{
		if (m_phase != Phase.Over)
			finish(1, false, "resign");
	}
	#endregion

	#region Helpers
	private BattleSide create_side(BattleEntrant entrant, bool is_ai, string board_side)
	{
		BattleSide side = new BattleSide
		{
			ID = entrant.BattleID,
			Entrant = entrant,
			IsAI = is_ai,
			BoardSide = board_side
		};
		foreach (KeyValuePair<string, int> pair in entrant.Cards)
		{
			Dictionary<string, object> definition = m_server.Data.get_card(pair.Key);
			if (definition != null)
				side.DrawPile.Add(new BattleCard(pair.Key, pair.Value, definition));
		}
		shuffle(side.DrawPile);
		side.draw_to(HAND_SIZE);
		Dictionary<string, object> tower_definition = m_server.Data.get_card(entrant.TowerCardID);
		if (tower_definition == null)
			throw new InvalidOperationException("The tower card " + entrant.TowerCardID + " of " + entrant.Name + " is not in cards.json");
		side.TowerCard = new BattleCard(entrant.TowerCardID, entrant.TowerCardLevel, tower_definition);
		side.TowerAttackCount = side.TowerCard.AttackCount;
		return side;
	}

	/// <summary>The debug hand (forceHand: card ids, or ids with _L and a level, comma separated) goes first into the player's hand.</summary>
	private void force_cards_in_hand(BattleSide side, string force_hand)
	{
		List<BattleCard> forced = new List<BattleCard>();
		foreach (string key in force_hand.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			BattleCard card = parse_card_key(key);
			if (card != null && !card.IsTower)
				forced.Add(card);
		}
		if (forced.Count == 0)
			return;
		List<BattleCard> all = new List<BattleCard>(side.Hand);
		all.AddRange(side.DrawPile);
		side.Hand.Clear();
		side.DrawPile = forced.Concat(all).ToList();
		side.draw_to(HAND_SIZE);
	}

	private void shuffle(List<BattleCard> cards)
	{
		for (int i = cards.Count - 1; i > 0; --i)
		{
			int j = m_random.Next(i + 1);
			BattleCard card = cards[i];
			cards[i] = cards[j];
			cards[j] = card;
		}
	}

	private BattleGame copy()
	{
		return new BattleGame(this);
	}

	private static Dictionary<string, object> error(string name, string message)
	{
		return new Dictionary<string, object> { { "name", name }, { "message", message } };
	}

	/// <summary>A client event's name as the server's replies spell it ("playerManaCoinUse" → "player_mana_coin_use").</summary>
	private static string snake_case(string name)
	{
		StringBuilder text = new StringBuilder(name.Length + 8);
		foreach (char character in name)
		{
			if (char.IsUpper(character))
			{
				if (text.Length > 0)
					text.Append('_');
				text.Append(char.ToLowerInvariant(character));
			}
			else
			{
				text.Append(character);
			}
		}
		return text.ToString();
	}

	/// <summary>Sends an event to the player's client: { name, data, request (the client's, echoed), triggered_by, err }.</summary>
	private void emit(string event_name, Dictionary<string, object> data, Dictionary<string, object> request = null, string triggered_by = null, Dictionary<string, object> err = null)
	{
		if (m_is_copy)
			return;
		m_server.battle_changed();
		if (m_session == null || !m_session.IsConnected)
			return;
		Dictionary<string, object> message = new Dictionary<string, object>
		{
			{ "name", event_name },
			{ "data", data },
			{ "request", request ?? new Dictionary<string, object>() },
			{ "triggered_by", triggered_by ?? string.Empty },
			{ "err", err }
		};
		m_session.emit(event_name, ServerJson.write(message));
	}
	#endregion
}
