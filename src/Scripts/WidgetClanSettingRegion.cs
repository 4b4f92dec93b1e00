/*
 * Holds the clan region chosen for a filter or setting and opens PopupClanRegion to change it. The
 * default is the entry in ClanManager.ClanRegionsWithAny whose ID equals m_default_index. It is
 * applied at once when load_clan_locations returns true, and otherwise after the one-shot
 * on_clan_regions_loaded_event. A popup dismissal with a selection updates the value and raises
 * on_choose_event, while dismissals of other popups are ignored.
 */
using System;
using System.Linq;
using UnityEngine;

///
/// Widget for selecting the region of a clan
/// 
public class WidgetClanSettingRegion : MonoBehaviour
{
    #region EVENTS

    ///
    /// Invoked the player changes a setting
    /// 
    public event Action on_choose_event = null;

    #endregion
    #region FIELDS

    [SerializeField]
    private UIButton m_button_browse = null;
    [SerializeField]
    private UILabel m_label_region = null;
    /// <summary>
    /// Passed to the popup together with the current value.
    /// </summary>
    [SerializeField]
    private bool m_include_any = false;
    /// <summary>
    /// Region ID matched against ClanRegion.ID to pick the default.
    /// </summary>
    [SerializeField]
    private string m_default_index = "INT";

    #endregion
    #region PROPERTIES

    ///
    /// Current value of the setting
    /// 
    public ClanRegion Value
    {
        get;
        private set;
    }

    #endregion
    #region METHODS

    /// 
    /// Set is_enabled
    /// 
    public void set_enabled(bool is_enabled)
    {
        // The browse button is optional, so nothing is changed when none is assigned.
        if (m_button_browse != null)
        {
            m_button_browse.isEnabled = is_enabled;
        }
    }

    public void set_value(ClanRegion region)
    {
        // The region must be non-null, since its DisplayName is read right away.
        Value = region;
        m_label_region.text = Value.DisplayName;
    }

    ///
    /// OnClick() handler to cycle through options for region
    /// 
    public void on_clan_region_browse_click()
    {
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanRegion>().show(Value, m_include_any);
    }

    public void reset()
    {
        if (MonoBehaviourSingleton<ClanManager>.Instance.load_clan_locations())
        {
            set_value(MonoBehaviourSingleton<ClanManager>.Instance.ClanRegionsWithAny.FirstOrDefault(x => x.ID == m_default_index));
        }
        else
        {
            // Region data is not ready yet, so the default is applied when ClanManager reports it
            // loaded; the listener removes itself at that point.
            ClanManager.on_clan_regions_loaded_event += on_clan_regions_loaded_listener;
        }
    }
    
    private void Awake()
    {
        reset();
    }

    private void OnDestroy()
    {
        // Removes a dismiss subscription that may still be pending from an open popup.
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
    }

    private void on_clan_regions_loaded_listener()
    {
        ClanManager.on_clan_regions_loaded_event -= on_clan_regions_loaded_listener;

        set_value(MonoBehaviourSingleton<ClanManager>.Instance.ClanRegionsWithAny.FirstOrDefault(x => x.ID == m_default_index));
    }

    private void on_popup_dismiss_listener(PopupBase popup)
    {
        PopupClanRegion popup_clan_region = popup as PopupClanRegion;
        if (popup_clan_region != null)
        {
            PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        }
        if (popup_clan_region != null && popup_clan_region.SelectedRegion != null)
        {
            set_value(popup_clan_region.SelectedRegion);

            if (on_choose_event != null)
            {
                on_choose_event();
            }
        }
    }

    #endregion
}
