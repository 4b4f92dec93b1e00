/*
 * Displays one player leaderboard entry with one background chosen from six, and opens the
 * player's profile popup on click. populate hides the row for null data; otherwise refresh writes
 * the labels and picks the background. Data returns null, so rows expose no sort keys.
 */
using UnityEngine;

public class WidgetScrollableLeaderboardPlayer : WidgetScrollable
{
	[SerializeField] UILabel m_label_clan_name;
	[SerializeField] UILabel m_label_player_trophy_count;
	[SerializeField] UILabel m_label_player_name;
	[SerializeField] UILabel m_label_rank;
	[SerializeField] UISprite m_sprite_clan_emblem;
	[SerializeField] GameObject m_background_normal_even;
	[SerializeField] GameObject m_background_normal_odd;
	[SerializeField] GameObject m_background_player;
	[SerializeField] GameObject m_background_rank_1;
	[SerializeField] GameObject m_background_rank_2;
	[SerializeField] GameObject m_background_rank_3;

	private LeaderboardPlayer m_data = null;

	public override ISortable Data
	{
		get { return null; }
	}

	public override void populate(object data)
	{
		NGUITools.SetActive(gameObject, data != null);
		if (data == null) { return; }
		m_data = data as LeaderboardPlayer;
		refresh();
	}
	
	public override void refresh()
	{
		m_label_clan_name.text = m_data.ClanName;
		m_label_player_trophy_count.text = m_data.TrophyCount.ToString();
		m_label_player_name.text = m_data.PlayerName;
		m_label_rank.text = m_data.DisplayRank;
		m_sprite_clan_emblem.spriteName = m_data.ClanEmblem.ID;
		
		// Priority: local player first, then ranks 1 to 3, then Rank parity. For example, another
		// player at rank 2 gets rank_2, rank 4 gets normal_even, and rank 7 gets normal_odd.
		GameObject active_background = null;
		
		if (m_data.PlayerTag == Main.PlayerProfileManager.PlayerTag)
		{
			active_background = m_background_player;
		}
		else if (m_data.Rank == 1)
		{
			active_background = m_background_rank_1;
		}
		else if (m_data.Rank == 2)
		{
			active_background = m_background_rank_2;
		}
		else if (m_data.Rank == 3)
		{
			active_background = m_background_rank_3;
		}
		else if (m_data.Rank % 2 == 0)
		{
			active_background = m_background_normal_even;
		}
		else
		{
			active_background = m_background_normal_odd;
		}
		
		// Each of the six is switched on only when it is the chosen object, so a reused row drops
		// its previous highlight.
		NGUITools.SetActive(m_background_normal_even, m_background_normal_even == active_background);
		NGUITools.SetActive(m_background_normal_odd, m_background_normal_odd == active_background);
		NGUITools.SetActive(m_background_player, m_background_player == active_background);
		NGUITools.SetActive(m_background_rank_1, m_background_rank_1 == active_background);
		NGUITools.SetActive(m_background_rank_2, m_background_rank_2 == active_background);
		NGUITools.SetActive(m_background_rank_3, m_background_rank_3 == active_background);
	}

	public void on_click()
	{
		// The profile arrives asynchronously through on_get_profile.
		Main.PlayerProfileManager.get_profile(on_get_profile, m_data.PlayerTag);
	}

	private void on_get_profile(PlayerProfile profile)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}
}
