/*
 * Base for screens backed by a UIScrollableGrid, which Awake takes from the same game object and
 * sets up. Subclasses provide fetch_data, and on_data_available rebuilds the grid from the sorted
 * data and hides the loading displays. Refresh, extra input toggling and the dirty check all pass
 * through to the grid.
 */
using UnityEngine;

/// Base screen showing a scrollable grid.
public abstract class ScreenScrollable : ScreenBase
{

    [SerializeField] private GameObject[] m_displays_loading;

    protected UIScrollableGrid m_scrollable_base;
    protected abstract void fetch_data();

    public bool IsScrollableDirty
    {
        get
        {
            return m_scrollable_base.DirtyCounter > 0;
        }
    }

    public override void refresh()
    {
        m_scrollable_base.refresh();
    }

    public IScrollable get_widget_scrollable(ISortable data)
    {
        // Only this lookup tolerates a missing grid, returning null; the other members use
        // m_scrollable_base directly.
        return m_scrollable_base != null ? m_scrollable_base.get_widget(data) : null;
    }

    protected virtual void on_data_available(ISortable[] data)
    {
        m_scrollable_base.rebuild(data);
        show_loading(false);
    }

    protected override void toggle_additional_input(bool available)
    {
        m_scrollable_base.toggle_additional_input(available);
    }

    protected void show_loading(bool show)
    {
        NGUITools.SetActive(m_displays_loading, show);
    }

    protected override void Awake()
    {
        base.Awake();

        m_scrollable_base = gameObject.GetComponent<UIScrollableGrid>();
        if (m_scrollable_base != null)
        {
            m_scrollable_base.setup();
        }
    }

}
