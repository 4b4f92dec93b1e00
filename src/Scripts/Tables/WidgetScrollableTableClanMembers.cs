/*
 * Keeps a clan member table's data and its section headers in step. update_data swaps in a new
 * member list and sort mode, resets the table and starts the base table's update coroutine. After
 * the update, on_table_updated marks the loader holding the first online member and the one
 * holding the first offline member, but only when sorting by online status. update_data has to run
 * first, because on_table_updated reads the m_data list it stores.
 */
using System.Collections.Generic;

public class WidgetScrollableTableClanMembers : UIScrollableTable
{
	private List<ISortable> m_data;
	private ClanMemberSortMethod m_clan_member_sort_method = ClanMemberSortMethod.OnlineStatus;

	public override IList<ISortable> Data { get { return m_data; } }

	public void update_data(List<WidgetScrollableClanMember.WidgetData> data, ClanMemberSortMethod sort_method)
	{
		// Each row is cast to ISortable so the base table can hold it through its Data property.
		m_data = data.ConvertAll<ISortable>(x => x as ISortable);
		m_clan_member_sort_method = sort_method;
		reset();
		StartCoroutine(update_table_coroutine());
	}

	protected override WidgetTableLoader create_loader()
	{ return UIPrefabReferences.instantiate<WidgetClanMemberLoader>(m_table.transform); }

	protected override void on_table_updated(WidgetTableLoader loader)
	{
		if (loader == null) return;
		// Both indices start at -1, meaning no row has been found yet for that header.
		int online_header_index = -1;
		int offline_header_index = -1;
		// The scan runs in list order. For example, rows [online, online, offline, offline] give
		// an online header at 0 and an offline header at 2.
		if (m_clan_member_sort_method == ClanMemberSortMethod.OnlineStatus)
		{
			for (int i = 0; i < m_data.Count; i++)
			{
				WidgetScrollableClanMember.WidgetData data = m_data[i] as WidgetScrollableClanMember.WidgetData;
				if (data == null) continue;
				if (online_header_index < 0 && data.Member.Online)
					online_header_index = i;
				else if (offline_header_index < 0 && !data.Member.Online)
					offline_header_index = i;
				// The scan stops once both first rows are known.
				if (online_header_index >= 0 && offline_header_index >= 0) break;
			}
		}
		for (int i = 0; i < m_table_loaders.Count; i++)
		{
			WidgetClanMemberLoader c_loader = m_table_loaders[i] as WidgetClanMemberLoader;
			if (c_loader == null) continue;
			// Under any other sort every loader clears both headers, so headers left from an
			// online-status sort don't stay on screen.
			if (m_clan_member_sort_method != ClanMemberSortMethod.OnlineStatus)
			{ c_loader.set_header(false, false); continue; }
			// The loader is matched back to its list position by looking up the row it displays.
			int data_index = m_data.IndexOf(m_table_loaders[i].Data);
			c_loader.set_header(data_index == online_header_index, data_index == offline_header_index);
		}
	}
}
