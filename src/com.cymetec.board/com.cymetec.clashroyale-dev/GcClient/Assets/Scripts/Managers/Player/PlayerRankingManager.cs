/*
 * Keeps the player's battle counts, TrueSkill and win streak from RanksGetPlayerRanking responses.
 * load sends the first request. If validation and apply_data both succeed, IsSetup is set and
 * on_loaded_event(true) is raised. Otherwise on_loaded_event(false) is raised and IsSetup stays
 * false. refresh_ranking and the debug calls send requests whose responses pass through the same
 * apply_data, which also forwards the whole response to PlayerResourceManager.
 */
using System;
using System.Collections.Generic;
using GameScene;
using PracticeMode;
using UnityEngine;

public class PlayerRankingManager : IServerDataManager
{
	private const string KEY_ADJUST										= "adjust";
	private const string KEY_BATTLES_LOST								= "battles_lost";
	private const string KEY_BATTLES_TIED								= "battles_tied";
	private const string KEY_BATTLES_WON								= "battles_won";
	public const string KEY_RANKING							 			= "ranking";
	private const string KEY_STAT										= "stat";
	private const string KEY_TRUE_SKILL									= "trueSkill";
	private const string KEY_WIN_STREAK									= "winStreak";
	
	/// <summary>
	/// Maps a stat type to the string sent as "stat" in debug requests. A type not listed here
	/// throws KeyNotFoundException from the indexer.
	/// </summary>
	private static readonly Dictionary<BattleStatType, string> BATTLE_STATS = new Dictionary<BattleStatType, string>
	{
		{ BattleStatType.Loss, "loss" },
		{ BattleStatType.Tie, "tie" },
		{ BattleStatType.Win, "win" },
	};

	// Properties.
	public int BattlesLost { get; private set; }
	public int BattlesTied { get; private set; }
	public int BattlesWon { get; private set; }
	public bool IsSetup { get; private set; }
	public int TrueSkill { get; private set; }
	public int WinStreak { get; private set; }

	// Convenience accessors.
	public int BattlesPlayed { get { return BattlesLost + BattlesTied + BattlesWon; } }
	
	// Availability status.
	public bool IsReadyToLoad { get { return true; } }

	// Events.
	public event Action<IServerDataManager, bool> on_loaded_event;

	// Getter.
	public int get_battle_stat(BattleStatType stat_type)
	{
		// Stat types without a case return 0.
		switch (stat_type)
		{
			case BattleStatType.Loss: return BattlesLost;
			case BattleStatType.Tie: return BattlesTied;
			case BattleStatType.Win: return BattlesWon;
		}
		return 0;
	}
	
	public void load()
	{
		if (IsSetup || !IsReadyToLoad)
		{
			return;
		}
		
		RESTfulServerCallManager.send(RESTfulActionType.RanksGetPlayerRanking, on_init_ranking_data_call_finished);
	}
	
	public void setup()
	{
		// IsSetup only becomes true through a successful load response.
		if (IsSetup)
		{
			return;
		}
		
		IsSetup = false;
	}

	public void shutdown()
	{
		IsSetup = false;
		
		// Zeroing the counts lets the next load pass the no-decrease checks in apply_data.
		BattlesLost = 0;
		BattlesTied = 0;
		BattlesWon = 0;
	}

	public void refresh_ranking()
	{
		RESTfulServerCallManager.send(RESTfulActionType.RanksGetPlayerRanking, on_ranking_refresh_finished);
	}
	
	/// <summary>
	/// All values are parsed before any is assigned, so a rejected response leaves every property
	/// unchanged. Unless the source is DebugMenu, a count below the current one rejects the whole
	/// response, e.g. BattlesWon 10 followed by a response of 9 returns false.
	/// </summary>
	public bool apply_data(Dictionary<string, object> data, PlayerResourceSource source = PlayerResourceSource.Setup)
	{
		if (data == null)
		{
			return false;
		}
		
		// Check for required keys.
		Dictionary<string, object> ranking = null;

		if (!DictHelper.try_get_object(data, KEY_RANKING, out ranking, false))
		{
			return false;
		}

		// Battles Lost.
		var battles_lost = 0;

		if (!DictHelper.try_get_int(ranking, KEY_BATTLES_LOST, out battles_lost, true) ||
			(source != PlayerResourceSource.DebugMenu && battles_lost < BattlesLost))
		{
			return false;
		}

		// Battles Tied.
		var battles_tied = 0;
		
		if (!DictHelper.try_get_int(ranking, KEY_BATTLES_TIED, out battles_tied, true) ||
			(source != PlayerResourceSource.DebugMenu && battles_tied < BattlesTied))
		{
			return false;
		}

		// Battles Won.
		var battles_won = 0;

		if (!DictHelper.try_get_int(ranking, KEY_BATTLES_WON, out battles_won, true) ||
			(source != PlayerResourceSource.DebugMenu && battles_won < BattlesWon))
		{
			return false;
		}

		// True Skill.
		var true_skill = 0;
		
		if (!DictHelper.try_get_int(ranking, KEY_TRUE_SKILL, out true_skill, true))
		{
			return false;
		}

		// Win Streak.
		var win_streak = 0;
		
		if (!DictHelper.try_get_int(ranking, KEY_WIN_STREAK, out win_streak, true))
		{
			return false;
		}
		
		BattlesLost = battles_lost;
		BattlesTied = battles_tied;
		BattlesWon = battles_won;
		TrueSkill = true_skill;
		WinStreak = win_streak;
		
		// Reached only after the ranking has been accepted, and passes the same response and
		// source on.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(data, source, false);
		
		return true;
	}

	/// <summary>
	/// Calls to this method are dropped unless DEBUG or UNITY_EDITOR is defined. Its response is
	/// applied with the DebugMenu source so that lowered counts are accepted.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_adjust_battle_stat(BattleStatType stat_type, int amount)
	{
		var request = new Dictionary<string, object>();

		request[KEY_STAT] = BATTLE_STATS[stat_type];
		request[KEY_ADJUST] = amount;
		RESTfulServerCallManager.send(RESTfulActionType.DebugBattleStatChange, request, on_debug_ranking_refresh_finished);
	}

	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_reset_battle_stat(BattleStatType stat_type)
	{
		var request = new Dictionary<string, object>();
		
		request[KEY_STAT] = BATTLE_STATS[stat_type];
		RESTfulServerCallManager.send(RESTfulActionType.DebugBattleStatReset, request, on_debug_ranking_refresh_finished);
	}

	private void on_init_call_failed()
	{
		if (on_loaded_event != null)
		{
			on_loaded_event(this, false);
		}
	}

	private void on_init_call_succeeded()
	{
		IsSetup = true;
		
		if (on_loaded_event != null)
		{
			on_loaded_event(this, true);
		}
	}

	private void on_init_ranking_data_call_finished(object obj)
	{
		var cast_obj = obj as RESTfulServerCallBase;

		// KEY_RANKING is passed so that validation also checks for the ranking part of the
		// response.
		if (!RESTfulServerCallManager.validate_response(cast_obj, KEY_RANKING))
		{
			on_init_call_failed();
			return;
		}

		if (!apply_data(cast_obj.ResponseData))
		{
			on_init_call_failed();
			return;
		}

		on_init_call_succeeded();
	}

	/// <summary>
	/// Refresh failures are silent here: no event is raised and the current values stay.
	/// </summary>
	private void on_ranking_refresh_finished(object obj)
	{
		var cast_obj = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(cast_obj, KEY_RANKING))
		{
			return;
		}

		apply_data(cast_obj.ResponseData);
	}
	
	private void on_debug_ranking_refresh_finished(object obj)
	{
		var cast_obj = obj as RESTfulServerCallBase;
		
		if (!RESTfulServerCallManager.validate_response(cast_obj, KEY_RANKING))
		{
			return;
		}
		
		apply_data(cast_obj.ResponseData, PlayerResourceSource.DebugMenu);
	}
}
