// Stand-in for the GC achievements module's AchievementsManager: the achievements services, one adapter each.
// - The adapter named at initialize (the game's "GCAchievementsAdapter") is the game server's achievements service: refresh_data asks the REST
//   server stand-in that the game connected to (its last Dispatch) with the action "achievements/get_progress" and the session fields of the game's
//   last request; the reply {"success": true, "data": {"achievements": [{"identifier", "current_amount", "target_amount", "has_completed",
//   "has_claimed", "additional_data" (object or JSON text)}, ...]}} becomes current_achievement_status, and on a later frame
//   on_achievement_progress_received_event reports the achievements that changed.
// - The platform's achievements (Google Play Games, Game Center) are added and updated here and posted with post_data: the platform belongs to the
//   device's local account, so posting prints each achievement that it newly unlocks.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsManager
{
	private const string ACTION_GET_PROGRESS = "achievements/get_progress";
	private const string KEY_ACTION = "action";
	private const string KEY_SUCCESS = "success";
	private const string KEY_DATA = "data";
	private const string KEY_ACHIEVEMENTS = "achievements";

	/// <summary>(adapter name, the achievements whose progress changed)</summary>
	public static event Action<string, List<AchievementBase>> on_achievement_progress_received_event;

	private string m_adapter_name;
	private string m_last_posted_adapter;
	// The platform achievements as the game set them, and as each platform adapter holds them after post_data.
	private readonly Dictionary<string, AchievementBase> m_platform_achievements = new Dictionary<string, AchievementBase>();
	private readonly Dictionary<string, HashSet<string>> m_unlocked_by_adapter = new Dictionary<string, HashSet<string>>();

	public AchievementsManager()
	{
		current_achievement_status = new List<AchievementBase>();
	}

	/// <summary>The progress that the server's service reported last.</summary>
	public List<AchievementBase> current_achievement_status { get; private set; }

	/// <summary>Names the adapter of the service that keeps the player's progress.</summary>
	public void initialize(string adapter_name)
	{
		m_adapter_name = adapter_name;
	}

	/// <summary>Asks the service for the player's progress; where no server answers, nothing is reported.</summary>
	public void refresh_data()
	{
		Dispatch dispatch = Dispatch.Current;
		if (m_adapter_name == null || dispatch == null)
			return;
		Dictionary<string, object> request = new Dictionary<string, object>(dispatch.SessionFields);
		request[KEY_ACTION] = ACTION_GET_PROGRESS;
		string adapter_name = m_adapter_name;
		dispatch.send(request, reply => on_progress_reply(adapter_name, reply));
	}

	public void add_achievement(string identifier, int target_amount, int current_amount, string additional_data, bool post_immediately)
	{
		m_platform_achievements[identifier] = new AchievementBase
		{
			Identifier = identifier,
			TargetAmount = target_amount,
			AdditionalData = additional_data ?? string.Empty
		};
		update_progress(identifier, current_amount, post_immediately);
	}

	public void update_progress(string identifier, int current_amount, bool post_immediately)
	{
		if (!m_platform_achievements.TryGetValue(identifier, out AchievementBase achievement))
			return;
		achievement.CurrentAmount = current_amount;
		achievement.HasCompleted = current_amount >= achievement.TargetAmount;
		if (post_immediately && m_last_posted_adapter != null)
			post_data(m_last_posted_adapter);
	}

	/// <summary>Posts the platform achievements to that adapter's service: each one complete there for the first time is unlocked (and printed).</summary>
	public void post_data(string adapter_name)
	{
		m_last_posted_adapter = adapter_name;
		if (!m_unlocked_by_adapter.TryGetValue(adapter_name, out HashSet<string> unlocked))
			m_unlocked_by_adapter[adapter_name] = unlocked = new HashSet<string>();
		foreach (AchievementBase achievement in m_platform_achievements.Values)
		{
			if (achievement.HasCompleted && unlocked.Add(achievement.Identifier))
				Debug.Log(adapter_name + ": achievement unlocked: " + achievement.Identifier);
		}
	}

	/// <summary>Forgets the achievements of the player who leaves (the platform keeps what it unlocked).</summary>
	public void clear_achievements()
	{
		m_platform_achievements.Clear();
		current_achievement_status = new List<AchievementBase>();
	}

	private void on_progress_reply(string adapter_name, Dictionary<string, object> reply)
	{
		if (!(reply.TryGetValue(KEY_SUCCESS, out object success) && success is bool && (bool)success))
			return;
		if (!(reply.TryGetValue(KEY_DATA, out object data) && data is Dictionary<string, object> data_dictionary
			&& data_dictionary.TryGetValue(KEY_ACHIEVEMENTS, out object list) && list is List<object> entries))
		{
			Debug.LogError("AchievementsManager: the reply to " + ACTION_GET_PROGRESS + " holds no data.achievements list");
			return;
		}
		Dictionary<string, AchievementBase> previous = new Dictionary<string, AchievementBase>();
		foreach (AchievementBase achievement in current_achievement_status)
			previous[achievement.Identifier] = achievement;
		List<AchievementBase> status = new List<AchievementBase>();
		List<AchievementBase> changed = new List<AchievementBase>();
		foreach (object entry in entries)
		{
			AchievementBase achievement = parse(entry as Dictionary<string, object>);
			if (achievement == null)
				continue;
			if (previous.TryGetValue(achievement.Identifier, out AchievementBase known) && known.same_as(achievement))
			{
				status.Add(known);
				continue;
			}
			status.Add(achievement);
			changed.Add(achievement);
		}
		current_achievement_status = status;
		if (on_achievement_progress_received_event != null)
			on_achievement_progress_received_event(adapter_name, changed);
	}

	private static AchievementBase parse(Dictionary<string, object> entry)
	{
		if (entry == null || !(entry.TryGetValue("identifier", out object identifier) && identifier is string))
			return null;
		entry.TryGetValue("additional_data", out object additional_data);
		return new AchievementBase
		{
			Identifier = (string)identifier,
			CurrentAmount = number(entry, "current_amount"),
			TargetAmount = number(entry, "target_amount"),
			HasCompleted = entry.TryGetValue("has_completed", out object completed) && completed is bool && (bool)completed,
			HasClaimed = entry.TryGetValue("has_claimed", out object claimed) && claimed is bool && (bool)claimed,
			AdditionalData = additional_data == null ? string.Empty : additional_data as string ?? StandInJson.write(additional_data)
		};
	}

	private static double number(Dictionary<string, object> entry, string key)
	{
		return entry.TryGetValue(key, out object value) && (value is long || value is double) ? Convert.ToDouble(value) : 0d;
	}
}
