/*
 * Lets the player pick a clan region from a scrollable list, and exposes the choice through
 * SelectedRegion after the popup is dismissed. show takes the preselected region and whether to
 * include an "any" entry. On showing, a coroutine waits until ClanManager has region data, then
 * passes the matching list to on_data_available.
 */
using System.Collections;
using UnityEngine;

public class PopupClanRegion : PopupScrollable
{
	[SerializeField] private UIScrollableGrid m_scrollable_region_list;

	private bool m_include_any;

	public ClanRegion SelectedRegion { get; private set; }

	public void show(ClanRegion region, bool include_any)
	{
		SelectedRegion      = region;
		m_include_any       = include_any;
		show(UIShowSource.Untracked);
	}

	public void on_dismiss_click()
	{
		// Closing without picking sets SelectedRegion to null, which marks the choice as
		// cancelled.
		SelectedRegion = null;
		dismiss();
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		fetch_data();
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		WidgetScrollableClanRegion.on_clan_region_clicked_event += on_clan_region_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetScrollableClanRegion.on_clan_region_clicked_event -= on_clan_region_clicked_listener;
	}

	protected override void fetch_data()
	{
		StartCoroutine(populate_widgets_coroutine());
	}

	private void on_clan_region_clicked_listener(ClanRegion region)
	{
		if (!IsShowing)
		{
			return;
		}

		SelectedRegion = region;
		dismiss();
	}

	private IEnumerator populate_widgets_coroutine()
	{
		show_loading(true);
		// Checked every frame while the loading indicator is shown.
		yield return new WaitUntil(() => MonoBehaviourSingleton<ClanManager>.Instance.IsClanRegionDataLoaded);
		on_data_available(m_include_any ? MonoBehaviourSingleton<ClanManager>.Instance.ClanRegionsWithAny : MonoBehaviourSingleton<ClanManager>.Instance.ClanRegions);
	}

	protected override void Awake()
	{
		base.Awake();
		m_scrollable_region_list.setup();
	}
}
