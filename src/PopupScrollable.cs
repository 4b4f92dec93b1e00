/*
 * Base for popups whose list lives in a grid component on the same object. Subclasses implement
 * fetch_data and pass the results to on_data_available, which rebuilds the grid and hides the
 * loading displays.
 */
using UnityEngine;

public abstract class PopupScrollable : PopupBase
{
	// Protected Methods
	protected abstract void fetch_data();

	// Event Handlers
	protected virtual void on_data_available(ISortable[] data)
	{
		m_scrollable_base.rebuild(data);
		show_loading(false);
	}

	// Public Methods
	public IScrollable get_widget_scrollable(ISortable data)
	{
		// Returns null when Awake found no grid component.
		return(m_scrollable_base != null ? m_scrollable_base.get_widget(data) : null);
	}

	// Protected Methods
	protected override void toggle_additional_input(bool available)
	{
		// Unlike get_widget_scrollable, this assumes the grid component exists.
		m_scrollable_base.toggle_additional_input(available);
	}

	protected void show_loading(bool show)
	{
		NGUITools.SetActive(m_displays_loading, show);
	}

	// Mono Methods
	protected override void Awake()
	{
		base.Awake();
		m_scrollable_base = gameObject.GetComponent<UIScrollableGrid>();
		if (m_scrollable_base != null)
		{
			m_scrollable_base.setup();
		}
	}
	// Cached References
	[SerializeField] private GameObject[]  m_displays_loading = null;

	// Cached Components
	protected UIScrollableGrid m_scrollable_base = null;
}
