/*
 * Shows one clan in a list with emblem, name, member count out of the clan maximum and trophy
 * total, striped by row index, and opens the clan info popup on click. WidgetData carries the
 * clan, its sort keys and the row index. populate shows or hides the row, and refresh writes the
 * fields, skipping any label that is not assigned.
 */
using UnityEngine;
using System;

public class WidgetScrollableClan : WidgetScrollable, IQuickScrollable
{
	[SerializeField] UISprite m_clan_emblem;
	[SerializeField] UILabel m_clan_name;
	[SerializeField] UILabel m_clan_members;
	[SerializeField] UILabel m_clan_trophy_count;
	[SerializeField] GameObject m_background_normal_even;
	[SerializeField] GameObject m_background_normal_odd;

	private WidgetData m_data = null;
	
	public class WidgetData : ISortable
	{
		public Clan Clan { get; private set; }
		public int Index { get; private set; }
		public int SortWeight { get; private set; }
		public string DisplayName { get; private set; }
		public string ObjectName { get; private set; }
		
		public WidgetData()
		{
		}
		
		/// <summary>
		/// With a null clan only Clan and Index are set, and the sort fields keep their previous
		/// values.
		/// </summary>
		public void populate(Clan clan, int index = 0)
		{
			Clan = clan;
			Index = index;
			if (clan != null)
			{
				SortWeight = clan.SortWeight;
				DisplayName = clan.DisplayName;
				ObjectName = clan.ObjectName;
			}
		}
	}

	public override ISortable Data
	{
		get { return m_data; }
	}

	public bool IsVisible
	{
		// False when no emblem sprite is assigned.
		get { return m_clan_emblem != null && m_clan_emblem.isVisible; }
	}

	public override void populate(object data)
	{
		NGUITools.SetActive(gameObject, data != null);
		if (data == null) { return; }
		m_data = data as WidgetData;
		refresh();
	}
	
	public override void refresh()
	{
		Clan clan = m_data.Clan;

		if (m_clan_emblem != null)
		{
			m_clan_emblem.spriteName = clan.ClanEmblem.ID;
		}

		if (m_clan_name != null)
		{
			m_clan_name.text = clan.ClanName;
		}

		if (m_clan_members != null)
		{
			// e.g. 12 members with a maximum of 50 shows "12/50".
			m_clan_members.text = string.Format("{0}/{1}", clan.ClanMemberCount, MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax);
		}

		if (m_clan_trophy_count != null)
		{
			m_clan_trophy_count.text = clan.ClanTrophyCount.ToString();
		}

		// Even indices get the even stripe, e.g. Index 0 is even and Index 1 is odd.
		bool is_odd = (m_data.Index & 1) == 1;
		NGUITools.SetActive(m_background_normal_even, !is_odd);
		NGUITools.SetActive(m_background_normal_odd, is_odd);
	}

	public void on_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanInfo>().show(m_data.Clan);
	}
}
