using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The activity log: the player's last battles (BattleManager.get_battle_history), newest first, one row each
/// (WidgetScrollableBattle) with both players, their decks, the result and the trophies won or lost.
/// </summary>
public class ScreenActivityLog : ScreenScrollable
{
	#region Fields
	[SerializeField] private GameObject m_display_empty;

	private bool m_is_fetching;
	#endregion

	#region Methods
	/// <summary>Shows the log of the player's battles, fetching it again if the screen already shows.</summary>
	public void show_battles()
	{
		if (IsShowing)
		{
			fetch_data();
			return;
		}

		show(UIShowSource.Untracked);
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		NGUITools.SetActive(m_display_empty, false);
		fetch_data();
	}

	protected override void fetch_data()
	{
		if (m_is_fetching)
		{
			return;
		}

		m_is_fetching = true;
		show_loading(true);
		Main.BattleManager.get_battle_history(on_battle_history_result);
	}

	private void on_battle_history_result(List<BattleInfo> battles)
	{
		m_is_fetching = false;
		if (!IsShowing)
		{
			return;
		}

		if (battles == null)
		{
			show_loading(false);
			show_error_flyoff(Localization.Get("DESCRIPTION_ERROR_OCCURRED_TRY_AGAIN"));
			return;
		}

		battles.sort(SortType.Weight, false);
		NGUITools.SetActive(m_display_empty, battles.Count == 0);

		if (m_scrollable_base != null)
		{
			on_data_available(battles.ToArray());
		}
		else
		{
			show_loading(false);
		}
	}
	#endregion
}
