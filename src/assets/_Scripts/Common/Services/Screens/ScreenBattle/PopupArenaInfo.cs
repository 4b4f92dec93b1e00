/*
 * Popup describing one arena. It fills text labels from the Arena's display strings and fills one
 * chest info widget per configured chest type, using ChestManager's definition for that arena.
 * Tapping a chest info widget toggles a single detail widget placed at that widget's anchor.
 * Tapping the detail, or dismissing the popup, returns the detail to its pool. The info widgets
 * are found once in Awake, and m_chests[i] is paired with the i-th widget found.
 */
using UnityEngine;

public class PopupArenaInfo : PopupBase
{
	[SerializeField] private UIGrid		m_grid;
	[SerializeField] private UILabel	m_label_arena_id;
	[SerializeField] private UILabel	m_label_loot_drops_per_day;

	[SerializeField] private UILabel		m_label_request_common;
	[SerializeField] private UILabel		m_label_request_rare;
	[SerializeField] private UILabel		m_label_requests;
	[SerializeField] private UILabel		m_label_donate_common;
	[SerializeField] private UILabel		m_label_donate_rare;

	[SerializeField] private Transform m_parent_widget_arena_chest_detail;

	[SerializeField] private ChestType[] m_chests;

	private Arena						m_arena;
	private WidgetArenaChestDetail		m_widget_arena_chest_detail;
	/// <summary>
	/// Filled in the order GetComponentsInChildren returns them, which sets which widget shows
	/// which chest type.
	/// </summary>
	private WidgetArenaChestInfo[]		m_widget_arena_chest_info;

	public void show(Arena arena)
	{
		// Fewer info widgets than chest types would overrun the array in the loop below, so the
		// popup is not shown at all. A null arena is rejected the same way.
		if (arena == null || m_widget_arena_chest_info.Length < m_chests.Length)
			return;

		show(UIShowSource.Untracked);

		m_arena = arena;

		m_label_arena_id.text               = arena.DisplayArenaLevel;
		m_label_request_common.text         = arena.DisplayMaxCommonCardsReceivedPerRequest;
		m_label_request_rare.text			= arena.DisplayMaxRareCardsReceivedPerRequest;
		m_label_requests.text				= Localization.Format("DESCRIPTION_REQUESTS_EVERY_HOURS", 8);
		m_label_donate_common.text			= arena.DisplayMaxCommonCardsDonatedPerRequest;
		m_label_donate_rare.text			= arena.DisplayMaxRareCardsDonatedPerRequest;
		m_label_loot_drops_per_day.text		= Localization.Format("DESCRIPTION_LOOT_DROP_RATE", ABVariables.LOOT_DROPS_BASE_DAILY_CAP.Value);

		for (int i = 0; i < m_chests.Length; i++)
		{
			var chest_def = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_definition(m_arena.ID, m_chests[i]);
			m_widget_arena_chest_info[i].populate(chest_def);
		}
	}

	/// <summary>
	/// Returns every info widget found in Awake to its pool, including any beyond the number of
	/// configured chest types, then releases the detail widget if one is open.
	/// </summary>
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		for (int i = 0; i < m_widget_arena_chest_info.Length; i++)
			m_widget_arena_chest_info[i].return_to_pool();

		if (m_widget_arena_chest_detail != null)
		{
			m_widget_arena_chest_detail.return_to_pool();
			m_widget_arena_chest_detail = null;
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		WidgetArenaChestDetail.on_widget_arena_chest_detail_clicked_event += on_widget_arena_chest_detail_clicked_listener;
		WidgetArenaChestInfo.on_widget_arena_chest_info_clicked_event += on_widget_arena_chest_info_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		WidgetArenaChestDetail.on_widget_arena_chest_detail_clicked_event -= on_widget_arena_chest_detail_clicked_listener;
		WidgetArenaChestInfo.on_widget_arena_chest_info_clicked_event -= on_widget_arena_chest_info_clicked_listener;
	}

	/// <summary>
	/// Only the detail this popup currently owns is closed; clicks on any other detail widget are
	/// ignored.
	/// </summary>
	private void on_widget_arena_chest_detail_clicked_listener(WidgetArenaChestDetail widget)
	{
		if (!IsShowing)
			return;
		
		if (m_widget_arena_chest_detail == widget)
		{
			m_widget_arena_chest_detail.return_to_pool();
			m_widget_arena_chest_detail = null;
		}
	}

	/// <summary>
	/// Acts as a toggle. Tapping chest A opens detail A, and tapping A again closes it. Tapping B
	/// while A is open releases A and opens a new detail for B.
	/// </summary>
	private void on_widget_arena_chest_info_clicked_listener(WidgetArenaChestInfo widget)
	{
		if (!IsShowing)
			return;
		
		if (m_widget_arena_chest_detail != null)
		{
			bool is_matching_chest_definition = m_widget_arena_chest_detail.ChestDefinition == widget.ChestDefinition;

			m_widget_arena_chest_detail.return_to_pool();
			m_widget_arena_chest_detail = null;

			// The definitions are compared before the old detail is released, because the
			// reference is cleared above.
			if (is_matching_chest_definition)
				return; // If the widget we clicked is the same as the current one, clear it and don't do anything
		}
		
		// Always true at this point, since any existing detail was released above.
		if (m_widget_arena_chest_detail == null)
		{
		    m_widget_arena_chest_detail = UIPrefabReferences.instantiate<WidgetArenaChestDetail>(false, m_parent_widget_arena_chest_detail, true);
		    m_widget_arena_chest_detail.gameObject.SetActive(true);
		}

		m_widget_arena_chest_detail.populate(widget.ChestDefinition);
		// The detail is moved to the tapped widget's anchor every time it is filled.
		m_widget_arena_chest_detail.transform.position = widget.ChestInfoAnchor.position;
	}

	protected override void Awake()
	{
		base.Awake();

		// Collected once; later changes to the grid's children are not picked up.
		m_widget_arena_chest_info = m_grid.GetComponentsInChildren<WidgetArenaChestInfo>();
	}
}
