/*
 * Shows the achievement groups as scrollable rows, or only the locked panel while IsLocked.
 * Showing the screen refreshes it, builds the rows and asks AchievementManager to refresh once it
 * is set up. If the manager is not set up yet, fetch_data shows loading and waits in a coroutine,
 * then runs again. Each group update event refreshes the screen while it shows.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's achievements: a row for each achievement group (WidgetScrollableAchievement), with its current tier's
/// goal, progress and rewards, where the reached tiers are claimed. Locked until the tutorial unlocks it (IsLocked).
/// </summary>
public class ScreenAchievements : ScreenScrollable
{
	#region Fields
	[SerializeField] private GameObject m_parent_locked;
	[SerializeField] private GameObject m_parent_unlocked;

	private Coroutine m_wait_for_achievements_coroutine;
	#endregion

	#region Properties
	public static bool IsLocked { get; set; }
	#endregion

	#region Methods
	public override void refresh()
	{
		NGUITools.SetActive(m_parent_locked, IsLocked);
		NGUITools.SetActive(m_parent_unlocked, !IsLocked);

		// The scrollable rows are left untouched while locked or when no scrollable is assigned.
		if (!IsLocked && m_scrollable_base != null)
		{
			base.refresh();
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		refresh();

		if (IsLocked)
		{
			return;
		}

		fetch_data();
		if (Main.AchievementManager.IsSetup)
		{
			Main.AchievementManager.refresh_achievements();
		}
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		// Stops any pending wait, so fetch_data does not run after the screen is gone.
		stop_waiting_for_achievements();
	}

	/// <summary>A row for each achievement group, in the groups' order; once the achievements have loaded.</summary>
	protected override void fetch_data()
	{
		// Stopping the wait first keeps at most one wait running, however often fetch_data is
		// called.
		stop_waiting_for_achievements();

		if (!Main.AchievementManager.IsSetup)
		{
			show_loading(true);
			// Polls IsSetup and then calls fetch_data again, which builds the rows.
			m_wait_for_achievements_coroutine = GameHelper.wait_to_call_until(this, fetch_data, () => Main.AchievementManager.IsSetup);
			return;
		}

		List<AchievementGroup> groups = Main.AchievementManager.AchievementGroups;
		List<WidgetScrollableAchievement.WidgetData> data = new List<WidgetScrollableAchievement.WidgetData>(groups.Count);
		for (int i = 0; i < groups.Count; ++i)
		{
			data.Add(new WidgetScrollableAchievement.WidgetData(groups[i]));
		}
		data.sort(SortType.Weight);

		if (m_scrollable_base != null)
		{
			on_data_available(data.ToArray());
		}
		else
		{
			// Without a scrollable, the loading display is just hidden.
			show_loading(false);
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		AchievementGroup.on_achievement_group_update_event += on_achievement_group_update_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		AchievementGroup.on_achievement_group_update_event -= on_achievement_group_update_listener;
	}

	private void stop_waiting_for_achievements()
	{
		if (m_wait_for_achievements_coroutine != null)
		{
			StopCoroutine(m_wait_for_achievements_coroutine);
			m_wait_for_achievements_coroutine = null;
		}
	}

	private void on_achievement_group_update_listener(AchievementGroup achievement_group)
	{
		if (IsShowing)
		{
			refresh();
		}
	}
	#endregion
}
