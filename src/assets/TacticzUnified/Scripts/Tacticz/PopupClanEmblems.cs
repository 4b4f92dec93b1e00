/*
 * Lets the player choose a clan emblem from a grid that starts on a given emblem. show stores that
 * emblem and the preview, fetch_data splits the emblem list into rows of nine that all carry the
 * current selection, and an emblem click updates the selection, every row and the preview.
 * Accepting keeps SelectedEmblem for the caller to read, while dismissing sets it to null.
 */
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
		// Null is what tells a caller reading SelectedEmblem after dismissal that the choice was
		// cancelled.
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
		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event += this.on_clan_emblem_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event -= this.on_clan_emblem_clicked_listener;
	}

	protected override void fetch_data()
	{
		ClanEmblem[] clanEmblems = MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems;
		// Rounds up to whole rows: 20 emblems give (20 + 8) / 9 = 3 rows, the last with two
		// emblems.
		int num_rows = (clanEmblems.Length + PopupClanEmblems.EMBLEMS_PER_ROW - 1) / PopupClanEmblems.EMBLEMS_PER_ROW;
		this.m_widget_data = new WidgetScrollableClanEmblemRow.WidgetData[num_rows];
		int start_index = 0;
		for (int i = 0; i < num_rows; i++)
		{
			this.m_widget_data[i] = new WidgetScrollableClanEmblemRow.WidgetData(clanEmblems, start_index, PopupClanEmblems.EMBLEMS_PER_ROW, this.SelectedEmblem);
			start_index += PopupClanEmblems.EMBLEMS_PER_ROW;
		}
		this.on_data_available(this.m_widget_data);
	}

	private void on_clan_emblem_clicked_listener(MonoBehaviour source, ClanEmblem emblem)
	{
		// The emblem click event is static, so clicks are ignored unless this popup is showing.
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
		// The scrollable grid is set up once in Awake, before any showing fills it.
		this.m_scrollable_region_list.setup();
	}
}
