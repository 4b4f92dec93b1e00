/*
 * Base for scrollable friend-picker screens: it sorts incoming entries by weight and keeps each
 * entry's selected flag, the select-all toggle and the accept button in step. Select-all writes to
 * every entry, while single toggles recount the selection.
 */
using UnityEngine;

public abstract class ScreenFacebookScrollable
    : ScreenScrollable
{
    [SerializeField]
    protected UIButton m_button_accept;
    [SerializeField]
    private UILabel m_label_empty;
    [SerializeField]
    private UIToggle m_toggle_select_all;

    public void on_select_all_click()
    {
        // Every entry is cast to WidgetScrollableFacebook.WidgetData and set to the toggle's
        // current value.
        for (int i = 0; i < this.m_scrollable_base.Data.Count; i++)
        {
            WidgetScrollableFacebook.WidgetData data = this.m_scrollable_base.Data[i] as WidgetScrollableFacebook.WidgetData;
            data.IsSelected = this.m_toggle_select_all.value;
        }

        // All entries now share one state, so accept is available exactly when the toggle is on.
        this.m_button_accept.IsAvailable = this.m_toggle_select_all.value;
        this.m_scrollable_base.refresh();
    }

    public void on_widget_toggle()
    {
        this.refresh_buttons();
    }

    protected override void on_data_available(ISortable[] data)
    {
        // Entries are sorted by weight before the base class receives them.
        SortingHelper.sort(data, SortType.Weight, false);
        base.on_data_available(data);
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        this.fetch_data();
        this.refresh_buttons();

        // With no entries the empty label shows and select-all is hidden.
        bool no_friends = this.m_scrollable_base.Data.Count == 0;
        NGUITools.SetActive(this.m_label_empty, no_friends);
        NGUITools.SetActive(this.m_toggle_select_all, !no_friends);
    }

    private void refresh_buttons()
    {
        int friend_count = 0;

        for (int i = 0; i < this.m_scrollable_base.Data.Count; i++)
        {
            WidgetScrollableFacebook.WidgetData data = this.m_scrollable_base.Data[i] as WidgetScrollableFacebook.WidgetData;

            if (data.IsSelected)
            {
                friend_count++;
            }
        }

        // Example: 2 of 5 entries selected gives count 2, so accept is available and select-all
        // shows unchecked.
        this.m_button_accept.IsAvailable = friend_count > 0;

        // With zero entries, 0 equals 0, so the toggle is set on even though it is hidden.
        this.m_toggle_select_all.value = friend_count == this.m_scrollable_base.Data.Count;
    }
}
