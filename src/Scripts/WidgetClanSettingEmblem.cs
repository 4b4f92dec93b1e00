/*
 * Shows the clan emblem currently chosen and lets the player pick another through the
 * PopupClanEmblems popup. Browsing subscribes to the static popup-dismiss event. The listener
 * ignores dismissals of other popup types and unsubscribes when an emblem popup closes. Only when
 * that popup reports a selection does it store the emblem and raise on_choose_event.
 */
using System;
using UnityEngine;

///
/// Widget for setting clan emblem
/// 
public class WidgetClanSettingEmblem : MonoBehaviour
{
    #region EVENTS

    public event System.Action on_choose_event = null;

    #endregion
    #region FIELDS

    [SerializeField]
    private UISprite m_sprite_emblem = null;
    /// <summary>
    /// Emblem ID looked up in OnEnable when no value has been set yet.
    /// </summary>
    [SerializeField]
    private string m_default = "IconClan00";

    #endregion
    #region PROPERTIES

    public ClanEmblem Value
    {
        get;
        private set;
    }

    #endregion
    #region METHODS

    public void on_browse_click()
    {
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanEmblems>().show(Value);
    }

    public void set_value(ClanEmblem emblem)
    {
        Value = emblem;
        m_sprite_emblem.spriteName = emblem.ID;
    }

    private void OnDestroy()
    {
        // The dismiss subscription is static, so it is removed here in case the widget is
        // destroyed while the popup is still open.
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
    }

    private void OnEnable()
    {
        if(Value == null)
        {
            set_value(MonoBehaviourSingleton<ClanManager>.Instance.emblem_from_id(m_default));
        }
    }

    private void on_popup_dismiss_listener(PopupBase popup)
    {
        PopupClanEmblems popup_clan_emblems = popup as PopupClanEmblems;
        if(popup_clan_emblems != null)
        {
            PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        }
        if(popup_clan_emblems != null && popup_clan_emblems.SelectedEmblem != null)
        {
            set_value(popup_clan_emblems.SelectedEmblem);

            if (on_choose_event != null)
            {
                on_choose_event();
            }
        }
    }

    #endregion
}
