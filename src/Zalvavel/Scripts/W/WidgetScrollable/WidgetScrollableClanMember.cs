/*
 * Renders one clan member as a table row. A WidgetData wrapper copies the member's sort keys so
 * the table can sort rows, and populate passes it to refresh, which fills the labels and picks a
 * row background. populate hides the row for null data and turns off both online and offline
 * headers; callers can switch them back on afterward through the write-only properties. A click
 * asks the profile manager for the member's profile and shows it in a popup when the callback
 * arrives.
 */
using UnityEngine;
using System;

public class WidgetScrollableClanMember : WidgetTableScrollable, IQuickScrollable
{
	[SerializeField] UILabel m_label_sort_rank;
	[SerializeField] UILabel m_label_level;
	[SerializeField] UILabel m_label_name;
	[SerializeField] UILabel m_label_role;
	[SerializeField] UILabel m_label_trophy_count;
	[SerializeField] UILabel m_label_weekly_donation_count;
	[SerializeField] UISprite m_sprite_player_emblem;
	[SerializeField] GameObject m_background_normal_even;
	[SerializeField] GameObject m_background_normal_odd;
	[SerializeField] GameObject m_background_player;
	[SerializeField] GameObject m_header_offline;
	[SerializeField] GameObject m_header_online;
	
	private WidgetData m_data = null;

	/// <summary>
	/// Sortable wrapper around a ClanMember; Index is settable so the owner can assign the row
	/// position that drives the rank label and the striping.
	/// </summary>
	public class WidgetData : ISortable
	{
		public ClanMember Member { get; private set; }
		public int Index { get; set; }
		public int SortWeight { get; private set; }
		public string DisplayName { get; private set; }
		public string ObjectName { get; private set; }
		
		public WidgetData()
		{
		}
		
		/// <summary>
		/// Sort weight and both names are copied once here, so these properties keep the values the
		/// member had when populate ran.
		/// </summary>
		public void populate(ClanMember member)
		{
			Member = member;
			SortWeight = member.SortWeight;
			DisplayName = member.DisplayName;
			ObjectName = member.ObjectName;
		}
	}

	public override ISortable Data
	{
		get { return m_data; }
	}

	public bool IsVisible
	{
		get { return m_label_name.isVisible; }
	}
	
	public bool HeaderOnlineActive
	{
		set { m_header_online.SetActive(value); }
	}
	
	public bool HeaderOfflineActive
	{
		set { m_header_offline.SetActive(value); }
	}

	public override void populate(ISortable data)
	{
		NGUITools.SetActive(gameObject, data != null);
		if (data == null) { return; }
		m_data = data as WidgetData;
		HeaderOnlineActive = false;
		HeaderOfflineActive = false;
		refresh();
	}
	
	public void refresh()
	{
		ClanMember member = m_data.Member;
		
		// Index is zero-based, so Index 0 shows rank "1".
		m_label_sort_rank.text = (m_data.Index + 1).ToString();
		m_label_level.text = member.PlayerLevel;
		m_label_name.text = member.PlayerDisplayName;
		m_label_role.text = member.PlayerDisplayRole;
		// Negative trophy counts display as zero, e.g. -5 shows "0".
		m_label_trophy_count.text = Mathf.Max(0, member.PlayerTrophyCount).ToString();
		m_label_weekly_donation_count.text = member.WeeklyDonationCount.ToString();
		m_sprite_player_emblem.spriteName = member.PlayerEmblemID;
		
		// The local player's row gets its own background and neither stripe; other rows alternate
		// by Index parity, e.g. Index 3 is odd and gets the odd stripe.
		bool is_player = member.PlayerTag == Main.PlayerProfileManager.LocalProfile.Tag;
		bool is_odd = (m_data.Index & 1) == 1;
		NGUITools.SetActive(m_background_normal_even, !is_player && !is_odd);
		NGUITools.SetActive(m_background_normal_odd, !is_player && is_odd);
		NGUITools.SetActive(m_background_player, is_player);
	}

	public void on_click()
	{
		Main.PlayerProfileManager.get_profile(on_get_profile, m_data.Member.PlayerTag);
	}

	private void on_get_profile(PlayerProfile profile)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}
}
