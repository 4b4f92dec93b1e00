/*
 * Runs the client side of getting a player into a battle and back out. It sends a match-making
 * request, then polls every four seconds until a match token arrives, then builds a Battle or
 * BattleTutorial and connects it with the match and server tokens. Status replies from the server
 * fill in the daily counters, pending rewards and the tokens that let reconnect resume an
 * unfinished battle. MatchToken, ServerToken, m_match_settings, IsMatchMaking and Battle are
 * shared state that every request, cancel, quit and listener path sets or clears; setup must run
 * before load and any battle, and shutdown undoes it. Static helpers also compute trophy changes
 * and decide which game modes are offered and unlocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;


public class BattleManager : IServerDataManager
{
	/// <summary>
	/// Seconds between match-making polls; setup also divides the timeout threshold by it to size
	/// m_poll_attempts_max.
	/// </summary>
	public const float POLL_DELAY = 4.0f;

	/// <summary>
	/// KEY_ strings name fields read from server replies or written into request bodies; some serve
	/// both, e.g. KEY_BATTLE_TOKEN goes into the status request after a battle and into the
	/// new-server request.
	/// </summary>
	public const string KEY_ARENA_ID = "arena_id";
	public const string KEY_BATTLE_MODE = "battle_mode";
	public const string KEY_BATTLE_TOKEN = "battle_token";
	public const string KEY_BATTLE_TYPE = "battle_type";
	public const string KEY_CARD_INVENTORY = "cardInventory";
	public const string KEY_CHEST_TYPE = "chest_type";
	public const string KEY_DAILY_BATTLES_PLAYED = "daily_battles_played";
	public const string KEY_DAILY_LOOT_DROPPED = "daily_loot_dropped";
	public const string KEY_FORCE_AI_MODE = "force_ai_mode";
	public const string KEY_HISTORY = "history";
	public const string KEY_MATCH_TOKEN = "token";
	public const string KEY_REWARDS = "rewards";
	public const string KEY_SERVER_TOKEN = "server_token";
	public const string KEY_TRAINING = "training";
	public const string KEY_TUTORIAL_BATTLE = "tutorial_battle";
	public const string KEY_TUTORIAL_GAME_ID = "tutorial_game_id";

	/// <summary>
	/// Name under which CoroutineManager tracks the poll coroutine for this manager, so every start
	/// and stop call here uses the same key.
	/// </summary>
	public const string MATCH_MAKING_POLL_COROUTINE = "match_making_poll_coroutine";

	/// <summary>
	/// PARAM_ strings are the keys of the parameter dictionary passed to Battle.connect;
	/// PARAM_TUTORIAL_ID and PARAM_IS_QUICK_PLAY are also used in match-making requests and status
	/// replies.
	/// </summary>
	public const string PARAM_DEBUG_FORCED_FIRST_PLAYER_ID = "forcedFirstPlayerID";
	public const string PARAM_DEBUG_FORCE_HAND = "forceHand";
	public const string PARAM_MATCH_TOKEN = "match_token";
	public const string PARAM_IS_QUICK_PLAY = "quick_play";
	public const string PARAM_RECONNECT = "reconnect";
	public const string PARAM_SERVER_TOKEN = "server_token";
	public const string PARAM_PLAYER_ID = "player_id";
	public const string PARAM_PLAYER_NAME = "player_name";
	public const string PARAM_TUTORIAL_ID = "tutorial_id";

	/// <summary>
	/// Accepted values of the BATTLES_ACTIVE_GAME_MODE variable as matched by
	/// parse_game_mode_variant; any other string falls back to the ClassicOnly layout.
	/// </summary>
	public const string CLASSIC_ONLY = "ClassicOnly";
	public const string BOTH_ACTIVE = "BothActive";
	public const string BOTH_ACTIVE_SWAPPED = "BothActiveSwapped";
	public const string QUICK_PLAY_ONLY = "QuickPlayOnly";

	/// <summary>
	/// Maps the battle_mode string of a status reply to a GameMode; the quick-play entry shares its
	/// text with the request flag.
	/// </summary>
	public static readonly Dictionary<string, GameMode> GAME_MODES = new Dictionary<string, GameMode>()
	{
		{ "classic", GameMode.Classic },
		{ PARAM_IS_QUICK_PLAY, GameMode.QuickPlay },
	};

	/// <summary>
	/// Shared starting value for both last-known metadata fields; get_pending_battle_meta_data
	/// checks for BattleType.Invalid to tell that no request has been recorded yet.
	/// </summary>
	public static readonly BattleMetaData EMPTY_BATTLE_META_DATA = new BattleMetaData() {
		BattleType = BattleType.Invalid,
		GameMode = GameMode.Invalid,
		TutorialID = null,
	};

	/// <summary>
	/// Static events, so subscribers hear every manager instance and must unsubscribe themselves;
	/// each raise below checks for null first.
	/// </summary>
	public static event Action<BattleMetaData> on_battle_reconnect_event = null;
	public static event Action<BattleRewards> on_battle_rewards_consumed_event = null;
	public static event Action<BattleRewards> on_battle_rewards_available_event = null;
	public static event Action<OnMatchMakingBeginEventData> on_match_making_begin_event = null;
	public static event Action<OnMatchMakingEndEventData> on_match_making_end_event = null;
	public static event Action<string> on_tutorial_server_connect_event = null;
	public static event Action on_tutorial_server_connect_failed_event = null;

	/// <summary>
	/// Raised by the status reply handler: with false when a status request fails, with true only
	/// on the first successful reply.
	/// </summary>
	public event Action<IServerDataManager, bool> on_loaded_event;

	/// <summary>
	/// The battle being connected or played; connect_to_battle creates it, and quit_battle,
	/// shutdown and the quit listener set it back to null. While it is non-null find_battle does
	/// nothing.
	/// </summary>
	public Battle Battle { get; private set; }
	public int ClanBattleArenaID { get; private set; }
	public int DailyBattlesPlayed { get; private set; }
	public int DailyLootDrops { get; private set; }
	public bool DebugForceFirstPlayer { get; set; }
	/// <summary>
	/// True from a match-making request or friendly-battle start until a match is connected or
	/// match making ends; the request and poll handlers ignore replies that arrive while it is
	/// false.
	/// </summary>
	public bool IsMatchMaking { get; private set; }
	public bool IsMatchMakingClanBattle { get; private set; }
	public bool IsSetup { get; private set; }
	public string MatchToken { get; private set; }
	public string ServerToken { get; private set; }
	public ChestType PotentialChestReward { get; private set; }
	/// <summary>
	/// Battle rewards keyed by battle token, filled by process_rewards and removed by
	/// consume_rewards; null before setup and after shutdown.
	/// </summary>
	public Dictionary<string, BattleRewards> Rewards { get; private set; }
	public List<BattleResult> WinLossCurrentSession { get; private set; }

	public GameMode GameModePrimary
	{
		get
		{
			return m_game_mode_primary;
		}
	}

	public GameMode GameModeSecondary
	{
		get
		{
			return m_game_mode_secondary;
		}
	}

	public GameModeVariant GameModeVariant
	{
		get
		{
			return m_game_mode_variant;
		}
	}

	/// <summary>
	/// A battle counts only once it has reached at least the Initialized state, so one that is
	/// still connecting is not in battle yet.
	/// </summary>
	public bool IsInBattle
	{
		get
		{
			return Battle != null && Battle.BattleState >= BattleState.Initialized;
		}
	}

	/// <summary>
	/// Load waits until the shared server-data progress is within one step of the total; with a
	/// total of 5, progress 4 is enough. Unit tests skip the wait.
	/// </summary>
	public bool IsReadyToLoad
	{
		get
		{
			if (Main.IsRunningUnitTests) return true;
			return (Main.ServerDataLoadProgress >= Main.ServerDataLoadTotal - 1);
		}
	}

	/// <summary>
	/// Created once and yielded by every poll, so polling does not allocate a new wait object each
	/// time.
	/// </summary>
	readonly WaitForSeconds WAIT_FOR_SECONDS_POLL = new WaitForSeconds(POLL_DELAY);

	GameMode m_game_mode_primary;
	/// <summary>
	/// Holds QuickPlay only until initialize_game_mode_variant overwrites all three mode fields
	/// during setup.
	/// </summary>
	GameMode m_game_mode_secondary = GameMode.QuickPlay;
	GameModeVariant m_game_mode_variant;
	/// <summary>
	/// Set when a battle ends and a status request goes out; the status reply clears it when
	/// rewards arrive and logs a debug line when they do not.
	/// </summary>
	bool m_is_expecting_battle_results;
	/// <summary>
	/// Metadata from the last status reply and from the last match request;
	/// get_pending_battle_meta_data falls back to these once m_match_settings is gone.
	/// </summary>
	BattleMetaData m_last_battle_status_meta_data = EMPTY_BATTLE_META_DATA;
	BattleMetaData m_last_battle_request_meta_data = EMPTY_BATTLE_META_DATA;
	/// <summary>
	/// Settings of the current search or connection; null means no request is pending. Cancels,
	/// quits and the end of match making all reset it.
	/// </summary>
	MatchSettings m_match_settings;
	/// <summary>
	/// Polls counted for the current non-friendly search, reset in find_battle; the default limit
	/// of 15 holds only until setup recomputes it.
	/// </summary>
	int m_poll_attempts;
	int m_poll_attempts_max = 15;

	/// <summary>
	/// Trophies for a win follow a logistic curve capped at 60 and centred on equal trophies. A
	/// diff of 0 gives 60/2 = 30. A player 200 ahead gets 60/(1+e) ≈ 16.1, rounded to 16, and a
	/// player 200 behind gets about 43.9, rounded to 44. Halves round away from zero.
	/// </summary>
	public static int calculate_win_trophy_delta(int trophy_count_player, int trophy_count_opponent)
	{
		var diff = trophy_count_player - trophy_count_opponent;
		return (int)Math.Round((60 / (1 + Math.Pow(Math.E, 0.005 * diff))), MidpointRounding.AwayFromZero);
	}

	/// <summary>
	/// Trophy losses use the same logistic shape, but the slope comes from ABVariables, so a
	/// higher-ranked loser loses more. At or above the trophy threshold the loss is 60 minus the
	/// curve, which gives 30 at equal trophies; with a slope of 0.005 and a diff of 200 it is 60 −
	/// 16.1 ≈ 44. Below the threshold, the tuned minuend and dividend replace both 60s, giving
	/// low-trophy players their own ceiling and scale.
	/// </summary>
	public static int calculate_loss_trophy_delta(int trophy_count_player, int trophy_count_opponent)
	{
		var flattening_factor = ABVariables.MATCHMAKING_LOSS_EASED_DIFFERENCE_COEFFICIENT.Value;
		var diff = trophy_count_player - trophy_count_opponent;

		if (trophy_count_player < ABVariables.MATCHMAKING_LOSS_EASED_TROPHY_THRESHOLD.Value)
		{
			var loss_eased_base_minuend = ABVariables.MATCHMAKING_LOSS_EASED_BASE_MINUEND.Value;
			var loss_eased_base_dividend = ABVariables.MATCHMAKING_LOSS_EASED_BASE_DIVIDEND.Value;
			return (int)Math.Round(loss_eased_base_minuend - (loss_eased_base_dividend / (1 + Math.Pow(Math.E, flattening_factor * diff))), MidpointRounding.AwayFromZero);
		}
		else
		{
			return (int)Math.Round(60 - (60 / (1 + Math.Pow(Math.E, flattening_factor * diff))), MidpointRounding.AwayFromZero);
		}
	}

	/// <summary>
	/// Sends one status request unless setup has already completed or other server data is still
	/// loading. setup must have run first, because the reply writes into Rewards and
	/// WinLossCurrentSession. After a failed reply IsSetup stays false, so load can be called
	/// again.
	/// </summary>
	public void load()
	{
		if (IsSetup) return;
		if (!IsReadyToLoad) return;

		RESTfulServerCallManager.send(RESTfulActionType.BattleGetStatus, on_get_battle_status_result);
	}

	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_cycle_game_mode_variant()
	{
		switch (m_game_mode_variant)
		{
			case GameModeVariant.ClassicOnly:
				break;

			case GameModeVariant.BothActive:
				break;

			case GameModeVariant.BothActiveSwapped:
				break;

			case GameModeVariant.QuickPlayOnly:
				break;
		}

		initialize_game_mode_variant();
	}

	/// <summary>
	/// Debug request for a ranked match against AI with default settings; calls to it are dropped
	/// from builds that define neither DEBUG nor UNITY_EDITOR.
	/// </summary>
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_start_ranked_ai_battle()
	{
		var settings = this.get_default_find_battle_settings();
		settings.DebugForceAI = true;
		this.find_battle("Debug", settings);
	}

	/// <summary>
	/// m_match_settings is cleared before on_match_making_end runs, so no tutorial failure event is
	/// raised and the end event reports the last request metadata. With no search running, only the
	/// settings are cleared.
	/// </summary>
	public void cancel_match_making(MatchMakingResult result = MatchMakingResult.Cancelled)
	{
		m_match_settings = null;

		if (!IsMatchMaking) return;

		CoroutineManager.Instance.stop_coroutine(this, MATCH_MAKING_POLL_COROUTINE);
		this.on_match_making_end(result);
	}

	/// <summary>
	/// Cancels any friendly battle or ongoing search first. A fresh MatchSettings holding only the
	/// tutorial id then replaces the previous one, so no arena, training flag, token or quick-play
	/// flag goes with the request.
	/// </summary>
	public void connect_to_tutorial_battle(string tutorial_id)
	{
		if (IsMatchMakingClanBattle)
		{
			FriendlyBattleManager.Instance.cancel_battle();
		}

		if (IsMatchMaking)
		{
			cancel_match_making();
		}

		m_match_settings = new MatchSettings() {
			TutorialID = tutorial_id,
		};

		if (BattleManager.on_tutorial_server_connect_event != null)
		{
			BattleManager.on_tutorial_server_connect_event.Invoke(tutorial_id);
		}

		this.begin_match_making();
	}

	/// <summary>
	/// The token must already be a key of Rewards, since the dictionary indexer throws for a
	/// missing key; subscribers see the rewards before they are removed.
	/// </summary>
	public void consume_rewards(string battle_token)
	{
		if (BattleManager.on_battle_rewards_consumed_event != null)
		{
			BattleManager.on_battle_rewards_consumed_event.Invoke(Rewards[battle_token]);
		}
		Rewards.Remove(battle_token);
	}

	/// <summary>
	/// Unlike consume_rewards, this returns null for a null, empty or unknown token.
	/// </summary>
	public BattleRewards get_rewards(string battle_token)
	{
		if (string.IsNullOrEmpty(battle_token)) return null;

		BattleRewards rewards = null;

		if (Rewards.TryGetValue(battle_token, out rewards))
		{
			return rewards;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// The callback gets the parsed list, or null if the request fails or the reply has no history.
	/// </summary>
	public void get_battle_history(Action<List<BattleInfo>> callback)
	{
		RESTfulServerCallManager.send(RESTfulActionType.ActivityGetBattleHistory, null, delegate (GCServerRelay x) {
			this.on_battle_history_result(x, callback);
		});
	}

	/// <summary>
	/// Only the two BothActive variants show a second mode; ClassicOnly and QuickPlayOnly offer a
	/// single one.
	/// </summary>
	public static bool has_secondary_battle_mode(GameModeVariant variant)
	{
		bool has_secondary_battle_mode = (variant == GameModeVariant.BothActive || variant == GameModeVariant.BothActiveSwapped);
		return has_secondary_battle_mode;
	}

	/// <summary>
	/// An unlock level above 1 makes level the only gate; otherwise wins are the gate. With unlock
	/// level 5, a level 3 player gets Level and a level 5 player gets None whatever the wins. With
	/// unlock level 1 and 10 required wins, 2 wins gives Wins.
	/// </summary>
	public static SecondaryBattleModeLockType get_secondary_battle_mode_lock_type(int unlock_level, int level, int unlock_num_wins, int num_wins)
	{
		SecondaryBattleModeLockType lock_type;
		bool by_level = unlock_level > 1;
		if (by_level && level < unlock_level)
		{
			lock_type = SecondaryBattleModeLockType.Level;
		}
		else if (!by_level && num_wins < unlock_num_wins)
		{
			lock_type = SecondaryBattleModeLockType.Wins;
		}
		else
		{
			lock_type = SecondaryBattleModeLockType.None;
		}
		return lock_type;
	}

	/// <summary>
	/// True only on the level-up that crosses the unlock level. With unlock level 5, going from 4
	/// to 5 or from 3 to 7 is true, and going from 5 to 6 is false. Win-gated settings (unlock
	/// level 1 or below) never give true here.
	/// </summary>
	public static bool has_met_secondary_battle_mode_unlock_condition_by_level_up(int unlock_level, int level_before, int level_after)
	{
		bool by_level = (unlock_level > 1);
		bool has_just_been_unlocked = by_level && level_before < unlock_level && unlock_level <= level_after;
		return has_just_been_unlocked;
	}

	public bool has_secondary_battle_mode()
	{
		bool has_secondary_battle_mode = BattleManager.has_secondary_battle_mode(this.m_game_mode_variant);
		return has_secondary_battle_mode;
	}

	/// <summary>
	/// Applies the static rule to the local profile's level and standard-stats win count, taking
	/// both thresholds from ABVariables.
	/// </summary>
	public SecondaryBattleModeLockType get_secondary_battle_mode_lock_type()
	{
		int unlock_level = ABVariables.BATTLES_SECOND_MODE_UNLOCK_LEVEL.Value;
		int unlock_num_wins = ABVariables.BATTLES_SECOND_MODE_UNLOCK_WINS.Value;

		PlayerProfile local_profile = Main.PlayerProfileManager.LocalProfile;

		int level = local_profile.Level;
		int num_wins = local_profile.StatsStandard.BattlesWon;

		SecondaryBattleModeLockType lock_type = get_secondary_battle_mode_lock_type(
			unlock_level,
			level,
			unlock_num_wins,
			num_wins);

		return lock_type;
	}

	public bool has_met_secondary_battle_mode_unlock_condition()
	{
		SecondaryBattleModeLockType lock_type = this.get_secondary_battle_mode_lock_type();
		bool has_met_secondary_battle_mode_unlock_condition = (lock_type == SecondaryBattleModeLockType.None);
		return has_met_secondary_battle_mode_unlock_condition;
	}

	/// <summary>
	/// Same check as the profile-based one, but with the given level in place of the profile's
	/// level; wins still come from the profile.
	/// </summary>
	public bool has_met_secondary_battle_mode_unlock_condition_at_level(int level)
	{
		int unlock_level = ABVariables.BATTLES_SECOND_MODE_UNLOCK_LEVEL.Value;
		int unlock_num_wins = ABVariables.BATTLES_SECOND_MODE_UNLOCK_WINS.Value;

		PlayerProfile local_profile = Main.PlayerProfileManager.LocalProfile;
		int num_wins = local_profile.StatsStandard.BattlesWon;

		SecondaryBattleModeLockType lock_type = get_secondary_battle_mode_lock_type(
			unlock_level,
			level,
			unlock_num_wins,
			num_wins);

		bool has_met_secondary_battle_mode_unlock_condition = (lock_type == SecondaryBattleModeLockType.None);
		return has_met_secondary_battle_mode_unlock_condition;
	}

	public bool has_met_secondary_battle_mode_unlock_condition_by_level_up(int level_before, int level_after)
	{
		int unlock_level = ABVariables.BATTLES_SECOND_MODE_UNLOCK_LEVEL.Value;
		bool has_met_secondary_battle_mode_unlock_condition = BattleManager.has_met_secondary_battle_mode_unlock_condition_by_level_up(unlock_level, level_before, level_after);
		return has_met_secondary_battle_mode_unlock_condition;
	}

	/// <summary>
	/// Reconnects with the stored tokens only. Match data is null, so the server token and chest
	/// reward stay as they are, and listeners get the metadata after connect_to_battle has run.
	/// </summary>
	public void reconnect()
	{
		if (string.IsNullOrEmpty(MatchToken)) return;

		this.connect_to_battle(null, true);

		if (BattleManager.on_battle_reconnect_event != null)
		{
			BattleManager.on_battle_reconnect_event.Invoke(this.get_pending_battle_meta_data());
		}
	}

	/// <summary>
	/// Clears both tokens so reconnect has nothing to resume. Battle stays set, and only its own
	/// resign is called.
	/// </summary>
	public void resign_battle()
	{
		m_match_settings = null;

		MatchToken = string.Empty;
		ServerToken = string.Empty;

		if (Battle != null)
		{
			Battle.resign();
		}
	}

	/// <summary>
	/// Battle is detached before its own quit_battle runs, so during that call IsInBattle is
	/// already false and find_battle is no longer blocked. The poll coroutine is stopped so no
	/// further poll is sent.
	/// </summary>
	public void quit_battle(BattleQuitSource source)
	{
		m_match_settings = null;

		MatchToken = string.Empty;
		ServerToken = string.Empty;

		var battle = Battle;
		Battle = null;

		CoroutineManager.Instance.stop_coroutine(this, MATCH_MAKING_POLL_COROUTINE);

		// If the battle is still in progress, we're bailing out and need to tell the server.
		if (source == BattleQuitSource.PlayerCancelled || (battle != null && battle.BattleState <= BattleState.Initialized))
		{
			// A player cancel always reaches the server; for other sources the cancel is sent only
			// while the battle has not passed Initialized.
			RESTfulServerCallManager.send(RESTfulActionType.MatchMakingCancel);
		}

		if (battle != null)
		{
			battle.quit_battle(source);
		}
	}

	/// <summary>
	/// Friendly battles skip the match-making request. The flags and last request metadata are set
	/// to a clan battle in classic mode, and polling starts at once. m_match_settings is left
	/// untouched, and these polls are not counted, so the attempt limit never ends this wait.
	/// </summary>
	public void begin_connecting_to_friendly_battle(int arena_id)
	{
		IsMatchMaking = true;
		IsMatchMakingClanBattle = true;
		ClanBattleArenaID = arena_id;
		m_last_battle_request_meta_data.BattleType = BattleType.Clan;
		m_last_battle_request_meta_data.GameMode = GameMode.Classic;
		m_last_battle_request_meta_data.TutorialID = null;
		CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, this.match_making_poll_coroutine());
	}

	/// <summary>
	/// An ArenaID of -1 keeps the arena out of the request body; the mode is the primary one of the
	/// current variant.
	/// </summary>
	public FindBattleSettings get_default_find_battle_settings()
	{
		var settings = new FindBattleSettings() {
			ArenaID = -1,
			GameMode = m_game_mode_primary,
			IsTraining = false,
			MatchToken = null,
			DebugForceAI = false,
			DebugForceHand = null,
		};

		return settings;
	}

	/// <summary>
	/// Replaces a mode the variant does not offer with the one it does: QuickPlay under ClassicOnly
	/// becomes Classic, and Classic under QuickPlayOnly becomes QuickPlay. Both BothActive variants
	/// pass the mode through unchanged.
	/// </summary>
	public static GameMode sanitize_game_mode(GameMode mode, GameModeVariant variant)
	{
		GameMode result;
		if (variant == GameModeVariant.ClassicOnly && mode == GameMode.QuickPlay)
		{
			result = GameMode.Classic;
		}
		else if (variant == GameModeVariant.QuickPlayOnly && mode == GameMode.Classic)
		{
			result = GameMode.QuickPlay;
		}
		else
		{
			result = mode;
		}

		return result;
	}

	public void find_battle(string source)
	{
		this.find_battle(source, this.get_default_find_battle_settings());
	}

	/// <summary>
	/// Starts a search unless a battle exists or an equal search is already running. A running
	/// search is restarted only when a new, different match token is given; it is left alone when
	/// no token is given, when the token repeats, or when it has no settings. If the tutorial
	/// manager reports a pending tutorial battle, that tutorial is requested instead of the
	/// settings built here.
	/// </summary>
	public void find_battle(string source, FindBattleSettings settings)
	{
		var arena_id = settings.ArenaID;
		var game_mode = sanitize_game_mode(settings.GameMode, m_game_mode_variant);
		var is_training = settings.IsTraining;
		var match_token = settings.MatchToken;
		var debug_force_ai = settings.DebugForceAI;
		var debug_force_hand = settings.DebugForceHand;

		// Do not start a match if we're in a battle
		if (Battle != null) return;

		// If the user is in a friendly battle we have to cancel it before starting a match
		if (IsMatchMakingClanBattle)
		{
			FriendlyBattleManager.Instance.cancel_battle();
			this.cancel_match_making();
		}

		if (IsMatchMaking)
		{
			// If the previous match settings are not null, then we has already requested that a battle be found
			if (m_match_settings == null) return;

			// And the match token is not null/empty/or the same we can continue, else we'll have to cancel the current search and find a new battle
			if (string.IsNullOrEmpty(match_token) || match_token == m_match_settings.MatchToken) return;

			this.cancel_match_making();
		}

		// In debug builds, an explicit match token first asks the server to reset debug battles.
		if (UnityEngine.Debug.isDebugBuild && !string.IsNullOrEmpty(match_token))
		{
			RESTfulServerCallManager.send(RESTfulActionType.DebugBattlesReset);
		}

		m_match_settings = new MatchSettings() {
			MatchToken = match_token ?? string.Empty,
			IsTraining = is_training,
			ArenaID = arena_id,
		};

		// The debug hand and forced AI are kept only in debug builds; in other builds they are
		// dropped here even if set.
		if (UnityEngine.Debug.isDebugBuild)
		{
			m_match_settings.DebugForceHand = debug_force_hand;
			m_match_settings.DebugForceAI = debug_force_ai;
		}

		// Determine the mode based on player progress
		m_match_settings.GameMode = game_mode;

		IsMatchMakingClanBattle = false;

		// Each new search counts its attempts from zero, so the limit applies per search.
		m_poll_attempts = 0;

		// The tutorial id also decides the BattleType reported in the begin event: a tutorial id
		// gives TutorialTraining or TutorialRanked even when is_training is false.
		var tutorial_id = MonoBehaviourSingleton<TutorialManager>.Instance.get_next_tutorial_battle_id();

		if (on_match_making_begin_event != null)
		{
			var evt_data = new OnMatchMakingBeginEventData() {
				Source = source,
				BattleType = this.get_battle_type(is_training, tutorial_id),
				GameMode = game_mode,
				TutorialID = tutorial_id,
			};
			on_match_making_begin_event(evt_data);
		}

		if (!string.IsNullOrEmpty(tutorial_id))
		{
			this.connect_to_tutorial_battle(tutorial_id);
		}
		else
		{
			this.begin_match_making();
		}
	}

	/// <summary>
	/// Unknown or null strings fall through to the ClassicOnly layout, so the result always has a
	/// valid variant and two different modes.
	/// </summary>
	public static ParsedGameModeVariantData parse_game_mode_variant(string variant_string)
	{
		var parsed_data = new ParsedGameModeVariantData();

		switch (variant_string)
		{
			case BattleManager.CLASSIC_ONLY:
				parsed_data.Variant = GameModeVariant.ClassicOnly;
				parsed_data.ModePrimary = GameMode.Classic;
				parsed_data.ModeSecondary = GameMode.QuickPlay;
				break;

			case BattleManager.BOTH_ACTIVE:
				parsed_data.Variant = GameModeVariant.BothActive;
				parsed_data.ModePrimary = GameMode.Classic;
				parsed_data.ModeSecondary = GameMode.QuickPlay;
				break;

			case BattleManager.BOTH_ACTIVE_SWAPPED:
				parsed_data.Variant = GameModeVariant.BothActiveSwapped;
				parsed_data.ModePrimary = GameMode.QuickPlay;
				parsed_data.ModeSecondary = GameMode.Classic;
				break;

			case BattleManager.QUICK_PLAY_ONLY:
				parsed_data.Variant = GameModeVariant.QuickPlayOnly;
				parsed_data.ModePrimary = GameMode.QuickPlay;
				parsed_data.ModeSecondary = GameMode.Classic;
				break;

			default:
				parsed_data.Variant = GameModeVariant.ClassicOnly;
				parsed_data.ModePrimary = GameMode.Classic;
				parsed_data.ModeSecondary = GameMode.QuickPlay;
				break;
		}

		return parsed_data;
	}

	/// <summary>
	/// Reads the ABVariables value on each call, so calling it again picks up a changed value.
	/// </summary>
	public void initialize_game_mode_variant()
	{
		var data = BattleManager.parse_game_mode_variant(ABVariables.BATTLES_ACTIVE_GAME_MODE.Value
		);
		m_game_mode_variant = data.Variant;
		m_game_mode_primary = data.ModePrimary;
		m_game_mode_secondary = data.ModeSecondary;
	}

	/// <summary>
	/// Must run before load and before any battle, since it creates the reward containers and sizes
	/// the poll limit. With a 30 second timeout, 30 / 4 = 7.5 rounds up to 8, plus one gives 9
	/// polls. Calling it twice without shutdown in between subscribes the listeners twice.
	/// </summary>
	public void setup()
	{
		this.initialize_game_mode_variant();

		PotentialChestReward = ChestType.Invalid;
		Rewards = new Dictionary<string, BattleRewards>();
		WinLossCurrentSession = new List<BattleResult>();

		m_poll_attempts_max = Mathf.CeilToInt(ABVariables.MATCHMAKING_TIMEOUT_THRESHOLD.Value / POLL_DELAY) + 1;

		this.add_listeners();
	}

	/// <summary>
	/// Listeners come off first, so nothing the battle raises while it is quit below reaches this
	/// manager. cancel_match_making runs before the flags are forced false, so it can still send
	/// the server cancel.
	/// </summary>
	public void shutdown()
	{
		this.remove_listeners();

		cancel_match_making();

		if (Rewards != null)
		{
			Rewards.Clear();
			Rewards = null;
		}

		IsSetup = false;
		IsMatchMaking = false;
		IsMatchMakingClanBattle = false;

		MatchToken = string.Empty;
		ServerToken = string.Empty;
		PotentialChestReward = ChestType.Invalid;

		if (Battle != null)
		{
			Battle battle = Battle;
			Battle = null;

			battle.quit_battle(BattleQuitSource.BattleAborted);
		}
	}

	/// <summary>
	/// The Battle and BattleTutorial events are static, so these handlers hear every battle, not
	/// only the one held in Battle.
	/// </summary>
	void add_listeners()
	{
		Battle.on_battle_over_event += on_battle_over_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;
		Battle.on_battle_server_unavailable_event += on_battle_server_unavailable_listener;
		BattleTutorial.on_battle_tutorial_connection_error_event += on_battle_tutorial_connection_error_listener;
	}

	void remove_listeners()
	{
		Battle.on_battle_over_event -= on_battle_over_listener;
		Battle.on_battle_quit_event -= on_battle_quit_listener;
		Battle.on_battle_server_unavailable_event -= on_battle_server_unavailable_listener;
		BattleTutorial.on_battle_tutorial_connection_error_event -= on_battle_tutorial_connection_error_listener;
	}

	/// <summary>
	/// Records the request as the latest metadata and then sends it, so m_match_settings must be
	/// set before this call. The same call retries after failed polls and after user-cancel
	/// replies.
	/// </summary>
	void begin_match_making()
	{
		IsMatchMaking = true;

		m_last_battle_request_meta_data.BattleType = this.get_battle_type(m_match_settings.IsTraining, m_match_settings.TutorialID);
		m_last_battle_request_meta_data.GameMode = m_match_settings.GameMode;
		m_last_battle_request_meta_data.TutorialID = m_match_settings.TutorialID;


		var request_data = m_match_settings.to_request_data();
		RESTfulServerCallManager.send(RESTfulActionType.MatchMakingRequest, request_data, this.on_match_making_request_result);
	}

	/// <summary>
	/// Without a tutorial id, the training flag picks Training or Ranked. With a tutorial id, the
	/// tutorial manager picks between the two tutorial types and is_training is ignored.
	/// </summary>
	BattleType get_battle_type(bool is_training, string tutorial_id)
	{
		BattleType type;

		if (string.IsNullOrEmpty(tutorial_id))
		{
			type = is_training ? BattleType.Training : BattleType.Ranked;
		}
		else
		{
			type = (MonoBehaviourSingleton<TutorialManager>.Instance.is_training_tutorial(tutorial_id) ? BattleType.TutorialTraining : BattleType.TutorialRanked);
		}
		return type;
	}

	/// <summary>
	/// The end event reads the pending metadata before m_match_settings is cleared at the bottom,
	/// so listeners still see the search that ended. The tokens are reset and the server cancel is
	/// sent only when a search was still marked active.
	/// </summary>
	void on_match_making_end(MatchMakingResult match_making_result)
	{
		if (IsMatchMaking)
		{
			IsMatchMaking = false;

			// When we end match making better make sure we clear 
			// it's data so we don't attempt to reconnect.
			MatchToken = string.Empty;
			ServerToken = string.Empty;

			// Make sure we tell the server we're canceling the match in case
			// we're still being matched.
			RESTfulServerCallManager.send(RESTfulActionType.MatchMakingCancel);
		}

		// A failure while a tutorial was being requested also raises the tutorial connect failure
		// event.
		if (match_making_result != MatchMakingResult.Success)
		{
			// If we have an error around something tutorial related,
			// then we should send out that the tutorial server failed to connect.
			bool was_connecting_to_tutorial = (m_match_settings != null && !string.IsNullOrEmpty(m_match_settings.TutorialID));
			if (was_connecting_to_tutorial && BattleManager.on_tutorial_server_connect_failed_event != null)
			{
				BattleManager.on_tutorial_server_connect_failed_event.Invoke();
			}
		}

		if (on_match_making_end_event != null)
		{
			on_match_making_end_event(new OnMatchMakingEndEventData(match_making_result, this.get_pending_battle_meta_data()));
		}

		m_match_settings = null;
	}

	/// <summary>
	/// Uses the live settings when present. Otherwise it returns the last request metadata if a
	/// request was recorded, and falls back to the metadata from the last status reply.
	/// </summary>
	BattleMetaData get_pending_battle_meta_data()
	{
		var meta_data = new BattleMetaData();

		if (m_match_settings != null)
		{
			meta_data.BattleType = this.get_battle_type(m_match_settings.IsTraining, m_match_settings.TutorialID);
			meta_data.GameMode = m_match_settings.GameMode;
			meta_data.TutorialID = m_match_settings.TutorialID;
		}
		else
		{
			if (m_last_battle_request_meta_data.BattleType != BattleType.Invalid)
			{
				meta_data = m_last_battle_request_meta_data;
			}
			else
			{
				meta_data = m_last_battle_status_meta_data;
			}
		}

		return meta_data;
	}

	/// <summary>
	/// Turns a match into a connected Battle. Match data, when given, updates the server token,
	/// battle type and chest reward. The connect parameters are then built from the current tokens
	/// and player id, the battle is created if needed and connected, and the end event reports
	/// Success.
	/// </summary>
	void connect_to_battle(Dictionary<string, object> match_data, bool reconnect)
	{
		IsMatchMaking = false;

		var meta_data = this.get_pending_battle_meta_data();

		if (match_data != null)
		{
			string server_token;
			if (DictHelper.try_get_object(match_data, BattleManager.KEY_SERVER_TOKEN, out server_token, false))
			{
				ServerToken = server_token;
			}

			// A missing battle type in the match data counts as Ranked, and only ranked matches
			// keep a chest reward from it.
			if (!DictHelper.try_get_enum(match_data, BattleManager.KEY_BATTLE_TYPE, Battle.BATTLE_TYPE_TABLE, out meta_data.BattleType, false))
			{
				meta_data.BattleType = BattleType.Ranked;
			}

			ChestType chest_type = ChestType.Invalid;
			if (meta_data.BattleType == BattleType.Ranked && DictHelper.try_get_enum(match_data, KEY_CHEST_TYPE, ChestBase.CHEST_TYPES, out chest_type, false))
			{
				PotentialChestReward = chest_type;
			}
			else
			{
				PotentialChestReward = ChestType.Invalid;
			}
		}

		Dictionary<string, string> parameters = new Dictionary<string, string> {
			{ PARAM_MATCH_TOKEN, MatchToken },
			{ PARAM_SERVER_TOKEN, ServerToken },
			{ PARAM_PLAYER_ID, Main.MetaGamePlayer.BattleID }
		};

		// The reconnect flag is set by reconnect() and for matches that come back in the request
		// reply; matches found by polling connect without it.
		if (reconnect)
		{
			parameters[PARAM_RECONNECT] = "true";
		}

		if (UnityEngine.Debug.isDebugBuild && m_match_settings != null)
		{
			if (!string.IsNullOrEmpty(m_match_settings.DebugForceHand))
			{
				parameters.Add(PARAM_DEBUG_FORCE_HAND, m_match_settings.DebugForceHand);
			}

			if (this.DebugForceFirstPlayer)
			{
				parameters.Add(PARAM_DEBUG_FORCED_FIRST_PLAYER_ID, Main.MetaGamePlayer.BattleID);
			}
		}

		// Regular battles send the player name. Tutorial battles send the tutorial id instead, and
		// their chest reward depends on which tutorial it is, or is cleared if that tutorial is
		// already completed. An id matching none of the six keeps the chest value set earlier.
		if (string.IsNullOrEmpty(meta_data.TutorialID))
		{
			parameters[PARAM_PLAYER_NAME] = Main.PlayerProfileManager.LocalProfile.PlayerName;
		}
		else
		{
			parameters[PARAM_TUTORIAL_ID] = meta_data.TutorialID;

			var tutorial_idx = MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_index(meta_data.TutorialID);
			var has_completed_tutorial = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial(tutorial_idx);
			if (has_completed_tutorial)
			{
				PotentialChestReward = ChestType.Invalid;
			}
			else if (meta_data.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle01>())
			{
				PotentialChestReward = ChestType.Tutorial01;
			}
			else if (meta_data.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle02>())
			{
				PotentialChestReward = ChestType.Tutorial02;
			}
			else if (meta_data.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle03>())
			{
				PotentialChestReward = ChestType.Tutorial03;
			}
			else if (meta_data.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle04>())
			{
				PotentialChestReward = ChestType.Tutorial04;
			}
			else if (meta_data.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle05>())
			{
				PotentialChestReward = ChestType.Tutorial05;
			}
			else if (meta_data.TutorialID == MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle06>())
			{
				PotentialChestReward = ChestType.Tutorial06;
			}
		}

		// An existing Battle is connected again rather than replaced; the tutorial id decides
		// which class a new one gets.
		if (Battle == null)
		{
			if (string.IsNullOrEmpty(meta_data.TutorialID))
			{
				Battle = new Battle(MatchToken, Main.MetaGamePlayer.BattleID, Main.CardManager, null);
			}
			else
			{
				Battle = new BattleTutorial(meta_data.TutorialID, MatchToken, Main.MetaGamePlayer.BattleID, Main.CardManager, null);
			}
		}
		Battle.connect(parameters);

		if (on_match_making_end_event != null)
		{
			on_match_making_end_event.Invoke(new OnMatchMakingEndEventData(MatchMakingResult.Success, meta_data));
		}
	}

	/// <summary>
	/// When the rewards belong to the current match, both tokens are cleared so reconnect has
	/// nothing to resume. MatchToken becomes null here, which the IsNullOrEmpty checks treat like
	/// empty. Ranking and card inventory updates are applied before the reward object is built.
	/// </summary>
	void process_rewards(string battle_token, Dictionary<string, object> data, GameMode game_mode)
	{
		if (battle_token == MatchToken)
		{
			MatchToken = null;
			ServerToken = string.Empty;
		}

		if (data == null) return;

		// data should look something like this:
		// rewards => 
		// {
		//     battle_token => 
		//     {
		//          // the json-encoded battle reward object
		//          reward => "..."
		//     }
		// }

		if (Main.PlayerRankingManager != null)
		{
			Main.PlayerRankingManager.apply_data(data, PlayerResourceSource.Battle);
		}

		// Update the card inventory
		Dictionary<string, object> card_inventory = null;
		if (DictHelper.try_get_object(data, BattleManager.KEY_CARD_INVENTORY, out card_inventory, false))
		{
			if (card_inventory.Count > 0)
			{
				Main.CardManager.apply_inventory_data(card_inventory, CardInventorySource.Loot, null);
			}
		}

		// Create the BattleRewards
		var rewards = BattleRewards.create(battle_token, data, game_mode);
		// When BattleRewards.create returns null, the ranking and inventory updates above still
		// stand, but nothing is stored or announced. A repeated token replaces the stored rewards,
		// yet its result is added to the session list again.
		if (rewards == null) return;

		WinLossCurrentSession.Add(rewards.Result);
		Rewards[battle_token] = rewards;

		if (on_battle_rewards_available_event != null)
		{
			on_battle_rewards_available_event(rewards);
		}
	}

	/// <summary>
	/// Sends one poll after the delay and then ends; on_match_making_poll_result starts it again
	/// when more polling is needed. Friendly-battle polls do not count toward the limit.
	/// </summary>
	IEnumerator match_making_poll_coroutine()
	{
		yield return WAIT_FOR_SECONDS_POLL;

		if (!IsMatchMakingClanBattle)
		{
			m_poll_attempts++;
		}

		RESTfulServerCallManager.send(RESTfulActionType.MatchMakingPoll, this.on_match_making_poll_result);
	}

	/// <summary>
	/// Entries for which BattleInfo.create returns null are skipped instead of failing the whole
	/// list.
	/// </summary>
	void on_battle_history_result(object obj, Action<List<BattleInfo>> callback)
	{
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			if (callback != null) callback(null);
			return;
		}

		// if there is no history, then we can just exit
		IList battle_history = null;
		if (!DictHelper.try_get_object(response.ResponseData, BattleManager.KEY_HISTORY, out battle_history, true))
		{
			if (callback != null) callback(null);
			return;
		}

		// setup each battle_info entry
		List<BattleInfo> battles = new List<BattleInfo>(battle_history.Count);
		for (int idx = 0; idx < battle_history.Count; ++idx)
		{
			var battle_info = BattleInfo.create(battle_history[idx] as IDictionary, false);
			if (battle_info != null) battles.Add(battle_info);
		}

		if (callback != null) callback(battles);
	}

	/// <summary>
	/// Serves both load and the status request sent when a battle ends. Counters, tokens and the
	/// chest reward are overwritten only when the reply carries them, while the mode and type fall
	/// back to the primary mode and Invalid.
	/// </summary>
	void on_get_battle_status_result(object obj)
	{
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			// if we fail trying to load up our battle status, then we
			// should just give up and allow the player to play his battles
			if (on_loaded_event != null) on_loaded_event(this, false);
			return;
		}

		// DailyBattlesPlayed
		int battles_played = 0;
		if (DictHelper.try_get_int(response.ResponseData, BattleManager.KEY_DAILY_BATTLES_PLAYED, out battles_played, false))
		{
			DailyBattlesPlayed = battles_played;
		}

		// DailyLootDrops
		int loot_drops = 0;
		if (DictHelper.try_get_int(response.ResponseData, BattleManager.KEY_DAILY_LOOT_DROPPED, out loot_drops, false))
		{
			DailyLootDrops = loot_drops;
		}

		if (!DictHelper.try_get_enum(response.ResponseData, BattleManager.KEY_BATTLE_MODE, BattleManager.GAME_MODES, out m_last_battle_status_meta_data.GameMode, false))
		{
			m_last_battle_status_meta_data.GameMode = this.GameModePrimary;
		}

		if (!DictHelper.try_get_enum(response.ResponseData, KEY_BATTLE_TYPE, Battle.BATTLE_TYPE_TABLE, out m_last_battle_status_meta_data.BattleType, false))
		{
			m_last_battle_status_meta_data.BattleType = BattleType.Invalid;
		}

		// process rewards
		Dictionary<string, object> rewards = null;
		// Each reward entry is processed with the game mode from the status reply. An entry whose
		// value is not a dictionary reaches process_rewards as null data and only clears the
		// matching tokens.
		if (DictHelper.try_get_object(response.ResponseData, BattleManager.KEY_REWARDS, out rewards, false))
		{
			foreach (var kv in rewards)
			{
				var reward_data = kv.Value as Dictionary<string, object>;
				this.process_rewards(kv.Key, reward_data, m_last_battle_status_meta_data.GameMode);
			}

			m_is_expecting_battle_results = false;
		}
		else if (m_is_expecting_battle_results)
		{
			var battle_id = "null";
			if (Battle != null) battle_id = Battle.BattleToken;
			Log.debug("*****BattleManager expected battle results for " + battle_id + " but received none*****");
		}

		// load in match_token
		string response_match_token;
		if (DictHelper.try_get_object(response.ResponseData, KEY_MATCH_TOKEN, out response_match_token, false))
		{
			if (!string.IsNullOrEmpty(response_match_token))
			{
				MatchToken = response_match_token;
			}
		}

		// load in server_token
		string server_token;
		if (DictHelper.try_get_object(response.ResponseData, KEY_SERVER_TOKEN, out server_token, false))
		{
			if (!string.IsNullOrEmpty(server_token))
			{
				ServerToken = server_token;
			}
		}

		// load in potential chest reward
		ChestType chest_type = ChestType.Invalid;
		if (DictHelper.try_get_enum(response.ResponseData, KEY_CHEST_TYPE, ChestBase.CHEST_TYPES, out chest_type, false))
		{
			PotentialChestReward = chest_type;
		}

		// When the reply brings back both a match token and a tutorial id, settings holding that
		// id are rebuilt, so reconnect then creates a BattleTutorial instead of a regular Battle.
		DictHelper.try_get_object(response.ResponseData, PARAM_TUTORIAL_ID, out m_last_battle_status_meta_data.TutorialID, false);
		if (!string.IsNullOrEmpty(MatchToken) && !string.IsNullOrEmpty(m_last_battle_status_meta_data.TutorialID))
		{
			m_match_settings = new MatchSettings() {
				TutorialID = m_last_battle_status_meta_data.TutorialID,
			};
		}

		// The loaded event with true fires only on the first successful reply; later replies after
		// battles just refresh the data.
		if (!IsSetup)
		{
			IsSetup = true;
			if (on_loaded_event != null) on_loaded_event(this, true);
		}
	}

	/// <summary>
	/// Replies that arrive after the search ended are ignored. A user-cancel code restarts the
	/// request while no match token is held and this is not a friendly battle; otherwise it ends
	/// with NoOpponent. A reply that already holds a match token connects at once as a reconnect.
	/// Anything else goes to an immediate poll, which skips the wait and does not count toward the
	/// limit.
	/// </summary>
	void on_match_making_request_result(object obj)
	{
		if (!IsMatchMaking) return;

		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			// Cleared before on_match_making_end runs, so that call skips the token reset and the
			// server cancel.
			IsMatchMaking = false;
			this.on_match_making_end(MatchMakingResult.Error);
			return;
		}

		if (response.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.USER_CANCELED_MATCH)
		{
			if (!IsMatchMakingClanBattle && String.IsNullOrEmpty(MatchToken))
			{
				begin_match_making();
			}
			else
			{
				this.on_match_making_end(MatchMakingResult.NoOpponent);
			}
			return;
		}

		// Determine if we're immediately matched without polling
		if (response.ResponseData != null && response.ResponseData.ContainsKey(KEY_MATCH_TOKEN))
		{
			MatchToken = response.ResponseData[BattleManager.KEY_MATCH_TOKEN] as string;
			if (!string.IsNullOrEmpty(MatchToken))
			{
				connect_to_battle(response.ResponseData, true);

				if (on_battle_reconnect_event != null)
				{
					on_battle_reconnect_event(this.get_pending_battle_meta_data());
				}
				return;
			}
		}

		RESTfulServerCallManager.send(RESTfulActionType.MatchMakingPoll, this.on_match_making_poll_result);
	}

	/// <summary>
	/// Once the server accepts the new-server request, polling resumes to pick up the new match
	/// data; a failed reply is dropped with no retry.
	/// </summary>
	void on_match_making_request_new_server_result(object obj)
	{
		var response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			return;
		}

		CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, this.match_making_poll_coroutine());
	}

	/// <summary>
	/// After connect_to_battle, IsMatchMaking is false, so later poll replies stop at the first
	/// check. With a Battle present, an opponent cancel quits it and a battle not yet Initialized
	/// keeps polling. Failed replies end a friendly search with the mapped result, but restart a
	/// normal search through a new request that keeps the attempt count.
	/// </summary>
	void on_match_making_poll_result(object obj)
	{
		if (!IsMatchMaking) return;

		var response = obj as RESTfulServerCallBase;

		if (Battle != null)
		{
			if (response != null && response.ResponseErrorCode == RESTfulServerCallBase.ErrorCode.USER_CANCELED_MATCH)
			{
				quit_battle(BattleQuitSource.OpponentCancelled);
			}
			else if (Battle.BattleState < BattleState.Initialized)
			{
				CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, this.match_making_poll_coroutine());
			}
			return;
		}

		if (response == null || !RESTfulServerCallManager.validate_response(response) || response.ResponseErrorCode != RESTfulServerCallBase.ErrorCode.None)
		{
			if (this.IsMatchMakingClanBattle)
			{
				MatchMakingResult result = (response == null) ? MatchMakingResult.NoOpponent : FriendlyBattleManager.Instance.get_match_making_result(response.ResponseErrorCode, MatchMakingResult.NoOpponent);
				this.on_match_making_end(result);
			}
			else
			{
				this.begin_match_making();
			}
			return;
		}

		// A token in the poll reply connects without the reconnect flag; an empty value still
		// overwrites MatchToken but connects nothing.
		if (response.ResponseData != null && response.ResponseData.ContainsKey(KEY_MATCH_TOKEN))
		{
			MatchToken = response.ResponseData[BattleManager.KEY_MATCH_TOKEN] as string;
			if (!string.IsNullOrEmpty(MatchToken))
			{
				connect_to_battle(response.ResponseData, false);
			}
		}

		// Polling continues for friendly battles, while attempts remain, or once a Battle exists;
		// otherwise the search ends with NoOpponent. With a limit of 9, the ninth counted poll
		// that finds no match ends the search.
		if (IsMatchMakingClanBattle || m_poll_attempts < m_poll_attempts_max || Battle != null)
		{
			CoroutineManager.Instance.start_coroutine(this, MATCH_MAKING_POLL_COROUTINE, this.match_making_poll_coroutine());
		}
		else
		{
			this.on_match_making_end(MatchMakingResult.NoOpponent);
		}
	}

	/// <summary>
	/// Asks for a new server for the same battle token; the reply handler restarts polling.
	/// </summary>
	void on_battle_server_unavailable_listener(Battle battle)
	{
		var match_request_data = new Dictionary<string, object>();
		match_request_data[KEY_BATTLE_TOKEN] = battle.BattleToken;
		RESTfulServerCallManager.send(RESTfulActionType.MatchMakingRequestNewServer, match_request_data, this.on_match_making_request_new_server_result);
	}

	/// <summary>
	/// Clears MatchToken and marks results as expected, then asks for status with this battle's
	/// token (plus the tutorial id for tutorial battles) so the reply can deliver the rewards.
	/// </summary>
	void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
	{
		if (is_exiting)
		{
			battle.quit_battle(BattleQuitSource.BattleEnded);
		}

		// Be sure we clear the MatchToken since this battle is over, if we don't this causes issues with
		// tutorials and matchmaking trying to resume server connect to a battle after it's already over.
		m_is_expecting_battle_results = true;
		MatchToken = string.Empty;

		var tutorial_battle = battle as BattleTutorial;
		var battle_status_request_data = new Dictionary<string, object>();
		battle_status_request_data[KEY_BATTLE_TOKEN] = battle.BattleToken;
		if (tutorial_battle != null)
			battle_status_request_data[PARAM_TUTORIAL_ID] = tutorial_battle.TutorialID;
		RESTfulServerCallManager.send(RESTfulActionType.BattleGetStatus, battle_status_request_data, this.on_get_battle_status_result);
	}

	/// <summary>
	/// The condition reads the manager's Battle rather than the battle argument, so a current
	/// tutorial always loses its token. Whatever the source, the settings, Battle and chest reward
	/// are then reset and polling stops.
	/// </summary>
	void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		// Don't reset match token on battle errors or debug disconnects, this allows us to reconnect via the last match token.
		if( (source != BattleQuitSource.BattleError && source != BattleQuitSource.DebugDisconnect) || Battle is BattleTutorial)
		{
			MatchToken = string.Empty;
		}

		// Force the server to know the player left the match.
		if(source == BattleQuitSource.ServerCancelled || source == BattleQuitSource.TutorialSkip || source == BattleQuitSource.TutorialCancelled)
		{
			RESTfulServerCallManager.send(RESTfulActionType.MatchMakingCancel);
		}

		m_match_settings = null;
		Battle = null;
		PotentialChestReward = ChestType.Invalid;
		CoroutineManager.Instance.stop_coroutine(this, MATCH_MAKING_POLL_COROUTINE);
	}

	/// <summary>
	/// Acts only when the current battle is a tutorial. The id is read before the battle quits, and
	/// a new tutorial connection is tried only while the network is connected.
	/// </summary>
	void on_battle_tutorial_connection_error_listener()
	{
		BattleTutorial tutorial = Battle as BattleTutorial;
		if (tutorial == null)
			return;

		string battle_id = tutorial.TutorialID;
		Battle.quit_battle(BattleQuitSource.TutorialCancelled);

		// Only reconnect if the network is connected
		if (NetworkStateManager.isConnected)
		{
			this.connect_to_tutorial_battle(battle_id);
		}
	}

	/// <summary>
	/// Options for one search or connection. ArenaID starts at -1, so the arena is left out unless
	/// one was chosen.
	/// </summary>
	private class MatchSettings
	{
		public MatchSettings()
		{
			ArenaID = -1;
		}

		public int ArenaID { get; set; }
		public GameMode GameMode { get; set; }
		public bool IsTraining { get; set; }
		public string MatchToken { get; set; }
		public string TutorialID { get; set; }

		public string DebugForceHand { get; set; }
		public bool DebugForceAI { get; set; }

		/// <summary>
		/// Adds only keys that carry information: no arena below 0, no training or quick-play flag
		/// when false or Classic, and no empty tokens or tutorial ids. Forced AI is sent only from
		/// debug builds.
		/// </summary>
		public Dictionary<string, object> to_request_data()
		{
			var request_data = new Dictionary<string, object>();

			if (this.ArenaID >= 0)
			{
				request_data[KEY_ARENA_ID] = this.ArenaID;
			}

			if (this.IsTraining)
				request_data[KEY_TRAINING] = true;

			if (!string.IsNullOrEmpty(this.MatchToken))
				request_data[KEY_BATTLE_TOKEN] = this.MatchToken;

			if (!string.IsNullOrEmpty(this.TutorialID))
				request_data[PARAM_TUTORIAL_ID] = this.TutorialID;

			if (this.GameMode == GameMode.QuickPlay)
			{
				request_data[BattleManager.PARAM_IS_QUICK_PLAY] = true;
			}

			if (UnityEngine.Debug.isDebugBuild && this.DebugForceAI)
			{
				request_data[BattleManager.KEY_FORCE_AI_MODE] = true;
			}

			return request_data;
		}
	}
}
