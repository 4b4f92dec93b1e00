/// <summary>
/// Table loader for clan member rows: create_widget_visual instantiates an active
/// WidgetScrollableClanMember under the anchor and fills it with the row data. set_header toggles
/// that widget's online and offline headers, and does nothing when the visual is missing or of
/// another type.
/// </summary>
public class WidgetClanMemberLoader : WidgetTableLoader {
    public void set_header(bool online_header, bool offline_header) {
        WidgetScrollableClanMember widget = m_widget_visuals as WidgetScrollableClanMember;
        if (widget == null) {
            return;
        }
        widget.HeaderOnlineActive = online_header;
        widget.HeaderOfflineActive = offline_header;
    }

    protected override WidgetTableScrollable create_widget_visual(ISortable data) {
        WidgetTableScrollable widget = UIPrefabReferences.instantiate<WidgetScrollableClanMember>(m_anchor_widget);
        widget.gameObject.SetActive(true);
        widget.populate(data);
        return widget;
    }
}
