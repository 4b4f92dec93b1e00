using System;
using UnityEngine;

public class PopupClanEmblems : PopupScrollable
{
	public const int EMBLEMS_PER_ROW = 9;

	public ClanEmblem SelectedEmblem { get; private set; }

	[SerializeField]
	private UIScrollableGrid m_scrollable_region_list;

	[SerializeField]
	private WidgetScrollableClanEmblem m_widget_selection_preview;

	private WidgetScrollableClanEmblemRow.WidgetData[] m_widget_data;

	public void show(ClanEmblem emblem)
	{
		this.SelectedEmblem = emblem;
		this.m_widget_selection_preview.populate(emblem);
		this.show();
	}

	public void on_accept_click()
	{
		this.dismiss();
	}

	public void on_dismiss_click()
	{
		this.SelectedEmblem = null;
		this.dismiss();
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		this.fetch_data();
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event += new Action<MonoBehaviour, ClanEmblem>(this.on_clan_emblem_clicked_listener);
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event -= new Action<MonoBehaviour, ClanEmblem>(this.on_clan_emblem_clicked_listener);
	}

	protected override void fetch_data()
	{
		ClanEmblem[] clanEmblems = MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems;
		int num = (clanEmblems.Length + 9 - 1) / 9;
		this.m_widget_data = new WidgetScrollableClanEmblemRow.WidgetData[num];
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			this.m_widget_data[i] = new WidgetScrollableClanEmblemRow.WidgetData(clanEmblems, num2, 9, this.SelectedEmblem);
			num2 += 9;
		}
		this.on_data_available(this.m_widget_data);
	}

	private void on_clan_emblem_clicked_listener(MonoBehaviour source, ClanEmblem emblem)
	{
		if (!this.IsShowing)
		{
			return;
		}
		this.SelectedEmblem = emblem;
		for (int i = 0; i < this.m_widget_data.Length; i++)
		{
			this.m_widget_data[i].SelectedEmblem = emblem;
		}
		this.m_widget_selection_preview.populate(emblem);
	}

	protected override void Awake()
	{
		base.Awake();
		this.m_scrollable_region_list.setup();
	}
}
