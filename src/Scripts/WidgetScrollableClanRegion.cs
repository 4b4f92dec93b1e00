/*
 * One region entry in a scrollable list; clicking it raises the static
 * on_clan_region_clicked_event with its ClanRegion. Null data is ignored, so the previous region
 * and label stay in place rather than the entry being hidden.
 */
using System;
using UnityEngine;

public class WidgetScrollableClanRegion : WidgetScrollable
{
    #region EVENTS

    public static Action<ClanRegion> on_clan_region_clicked_event = null;

    #endregion
    #region FIELDS

    [SerializeField]
    private UILabel m_label_region = null;

    /// 
    /// Cache
    /// 
    private ClanRegion m_data;

    #endregion
    #region PROPERTIES

    public override ISortable Data
    {
        get { return m_data; }
    }

    #endregion
    #region METHODS

    
    /// 
    /// Populate the widget with given data
    /// 
    public override void populate(object data)
    {
        if (data == null)
        {
            return;
        }

        m_data = data as ClanRegion;

        m_label_region.text = m_data.DisplayName;
    }

    public override void refresh()
    {
    }
    
    public void OnClick()
    {
        // Activate this scrollable and deactivate all others
        if (on_clan_region_clicked_event != null)
        {
            // Sends only the region, so listeners cannot tell which entry was clicked.
            on_clan_region_clicked_event(m_data);
        }
    }

    #endregion
}
