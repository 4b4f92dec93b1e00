/*
 * Shows one of four boards: players or clans, local or global. Two flags pick the board, and each
 * tab handler sets one flag and runs refresh. Showing the screen while unlocked marks the data as
 * pending and asks LeaderboardManager for fresh data. Until on_leaderboard_data_set_event clears
 * the pending flag, refresh only shows the loading displays and toggles the grids. After that,
 * refresh rebuilds the chosen grid from the manager's arrays.
 */
using UnityEngine;

/// <summary>
/// The leaderboards (LeaderboardManager): the best players or clans, of the player's region (local) or of the world
/// (global), one list each (WidgetScrollableLeaderboardPlayer / WidgetScrollableLeaderboardClan rows); the tabs choose
/// which board shows. The boards are fetched again each time the screen shows. Locked until the tutorial unlocks it.
/// </summary>
public class ScreenLeaderboards : ScreenBase
{
	#region Fields
	[SerializeField] private GameObject m_parent_locked;
	[SerializeField] private GameObject m_parent_unlocked;
	[SerializeField] private GameObject[] m_displays_loading;
	[SerializeField] private UIScrollableGrid m_scrollable_players;
	[SerializeField] private UIScrollableGrid m_scrollable_clans;
	[SerializeField] private UIButton m_button_players;
	[SerializeField] private UIButton m_button_clans;
	[SerializeField] private UIButton m_button_local;
	[SerializeField] private UIButton m_button_global;

	/// <summary>
	/// Both flags start false, so the global players board shows first. They are not reset on show,
	/// so the choice is kept between showings.
	/// </summary>
	private bool m_is_showing_clans;
	private bool m_is_showing_local;
	/// <summary>
	/// Stays true from the refresh_data request until the data set event arrives.
	/// </summary>
	private bool m_is_data_pending;
	#endregion

	#region Properties
	public static bool IsLocked { get; set; }
	#endregion

	#region Methods
	public void on_players_click()
	{
		m_is_showing_clans = false;
		refresh();
	}

	public void on_clans_click()
	{
		m_is_showing_clans = true;
		refresh();
	}

	public void on_local_click()
	{
		m_is_showing_local = true;
		refresh();
	}

	public void on_global_click()
	{
		m_is_showing_local = false;
		refresh();
	}

	/// <summary>Shows the chosen board, from the data that LeaderboardManager holds.</summary>
	public override void refresh()
	{
		NGUITools.SetActive(m_parent_locked, IsLocked);
		NGUITools.SetActive(m_parent_unlocked, !IsLocked);
		NGUITools.SetActive(m_displays_loading, !IsLocked && m_is_data_pending);

		if (m_button_players != null)
		{
			// The button of the board already shown is disabled and the other is enabled. For
			// example, while players show, the players button is disabled and the clans button is
			// enabled.
			m_button_players.isEnabled = m_is_showing_clans;
		}
		if (m_button_clans != null)
		{
			m_button_clans.isEnabled = !m_is_showing_clans;
		}
		if (m_button_local != null)
		{
			m_button_local.isEnabled = !m_is_showing_local;
		}
		if (m_button_global != null)
		{
			m_button_global.isEnabled = m_is_showing_local;
		}

		NGUITools.SetActive(m_scrollable_players, !IsLocked && !m_is_showing_clans);
		NGUITools.SetActive(m_scrollable_clans, !IsLocked && m_is_showing_clans);

		// While pending, the grids keep their previous rows until the new data arrives.
		if (IsLocked || m_is_data_pending)
		{
			return;
		}

		LeaderboardManager leaderboards = MonoBehaviourSingleton<LeaderboardManager>.Instance;
		if (m_is_showing_clans)
		{
			rebuild(m_scrollable_clans, m_is_showing_local ? leaderboards.LocalClans : leaderboards.GlobalClans);
		}
		else
		{
			rebuild(m_scrollable_players, m_is_showing_local ? leaderboards.LocalPlayers : leaderboards.GlobalPlayers);
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		if (!IsLocked)
		{
			// The flag is set before the request, so the refresh below shows loading instead of
			// old rows.
			m_is_data_pending = true;
			MonoBehaviourSingleton<LeaderboardManager>.Instance.refresh_data();
		}
		refresh();
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		LeaderboardManager.on_leaderboard_data_set_event += on_leaderboard_data_set_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		LeaderboardManager.on_leaderboard_data_set_event -= on_leaderboard_data_set_listener;
	}

	private static void rebuild(UIScrollableGrid scrollable, ISortable[] data)
	{
		if (scrollable != null && data != null)
		{
			// setup runs before every rebuild.
			scrollable.setup();
			scrollable.rebuild(data);
		}
	}

	private void on_leaderboard_data_set_listener()
	{
		// The flag is cleared even while the screen is hidden, so the next refresh rebuilds the
		// board.
		m_is_data_pending = false;
		if (IsShowing)
		{
			refresh();
		}
	}
	#endregion
}
