/*
 * Displays one clan leaderboard entry and opens that clan's info popup on click. Data returns
 * null, so entries expose no sort keys. refresh copies name, member count, score and rank into
 * labels, and on_click requests the clan by tag and shows the popup from the callback.
 */
using UnityEngine;

public class WidgetScrollableLeaderboardClan : WidgetScrollable
{
	[SerializeField] UILabel m_label_clan_name;
	[SerializeField] UILabel m_label_clan_members;
	[SerializeField] UILabel m_label_clan_score;
	[SerializeField] UILabel m_label_rank;

	private LeaderboardClan m_data = null;

	public override ISortable Data
	{
		get { return null; }
	}

	public override void populate(object data)
	{
		NGUITools.SetActive(gameObject, data != null);
		if (data == null) { return; }
		// Input of another type leaves m_data null, and refresh then returns without touching the
		// labels.
		m_data = data as LeaderboardClan;
		refresh();
	}
	
	public override void refresh()
	{
		if (m_data == null)
		{
			return;
		}
		
		m_label_clan_name.text = m_data.ClanName;
		m_label_clan_members.text = m_data.ClanMemberCount.ToString();
		m_label_clan_score.text = m_data.ClanScore.ToString();
		m_label_rank.text = m_data.Rank.ToString();
	}
	
	public void on_click()
	{
		MonoBehaviourSingleton<ClanManager>.Instance.get_clan(on_get_clan, m_data.ClanTag, null);
	}
	
	private void on_get_clan(Clan clan)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanInfo>().show(clan);
	}
}
