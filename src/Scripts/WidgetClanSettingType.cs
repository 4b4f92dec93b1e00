/*
 * Cycles through ClanManager.ClanTypes by index and shows the current type's display name. Unlike
 * the trophy widget, it reads the list from ClanManager on every access, and stepping wraps around
 * at both ends. The click handlers raise on_choose_event after refreshing.
 */
using System;
using UnityEngine;

///
/// Widget for selecting the type of a clan
/// 
public class WidgetClanSettingType : MonoBehaviour
{
    #region EVENTS

    ///
    /// Invoked the player changes a setting
    /// 
    public event Action on_choose_event = null;

    #endregion
    #region FIELDS

    [SerializeField]
    private UILabel m_label_clan_type = null;
    [SerializeField]
    private int m_default_index = 0;

    ///
    /// Index into the list of types
    /// 
    private int m_clan_type_index;
    
    #endregion
    #region PROPERTIES

    /// 
    /// Current value of the setting
    /// 
    public ClanType Value
    {
        get
        {
            // The live array is read on every access, so the stored index must stay within its
            // current length.
            return MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes[m_clan_type_index];
        }
        set 
        {
            // Matches with ==; a value with no match leaves the index and the label unchanged.
            for (int i = 0; i < MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.Length; ++i)
            {
                if (MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes[i] == value)
                {
                    m_clan_type_index = i;
                    refresh();
                    return;
                }
            }
        }
    }

    #endregion
    #region METHODS

    ///
    /// Scroll to the next clan type
    /// 
    public void on_clan_type_next_click()
    {
        ++m_clan_type_index;
        // Stepping past the end wraps to the first type. Example: with 3 types at index 2, the
        // step goes to index 0.
        if (!MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.is_index_valid(m_clan_type_index))
        {
            m_clan_type_index = 0;
        }
        refresh();

        if (on_choose_event != null)
        {
            on_choose_event();
        }
    }

    ///
    /// Scroll to the previous clan type
    /// 
    public void on_clan_type_previous_click()
    {
        --m_clan_type_index;
        // Stepping below zero wraps to the last type, at index Length - 1.
        if (!MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.is_index_valid(m_clan_type_index))
        {
            m_clan_type_index = MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes.Length - 1;
        }
        refresh();

        if (on_choose_event != null)
        {
            on_choose_event();
        }
    }

    public void refresh()
    {
        m_label_clan_type.text = MonoBehaviourSingleton<ClanManager>.Instance.ClanTypes[m_clan_type_index].DisplayName;
    }

    public void reset()
    {
        // Resets without raising on_choose_event.
        m_clan_type_index = m_default_index;
        refresh();
    }

    private void Awake()
    {
        reset();
    }

    #endregion
}
