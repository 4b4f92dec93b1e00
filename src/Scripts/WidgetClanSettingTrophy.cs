/*
 * Steps through a list of trophy thresholds from ClanManager and shows the current one;
 * m_is_clan_total chooses between the total list and the required list. Only an index is stored,
 * and the list is fetched once and cached. Stepping stops at both ends rather than wrapping, and
 * only the click handlers raise on_choose_event.
 */
using System;
using UnityEngine;

///
/// Widget for selecting the trophy requirement of a clan
/// 
public class WidgetClanSettingTrophy : MonoBehaviour
{
    #region EVENTS

    ///
    /// Invoked the player changes a setting
    /// 
    public event Action on_choose_event = null;

    #endregion
    #region FIELDS

    [SerializeField]
    private UIButton m_button_previous = null;
    [SerializeField]
    private UIButton m_button_next = null;
    [SerializeField]
    private UILabel m_label_required_trophies = null;

    /// 
    /// Toggle the data between required and total
    /// </summary>
    [SerializeField]
    private bool m_is_clan_total = false;
    /// <summary>
    /// Index into Trophies, not a trophy value.
    /// </summary>
    [SerializeField]
    private int m_default_index = 0;

    ///
    /// Cache
    /// 
    private int[] m_trophies = null;

    private int m_trophies_index;

    #endregion
    #region PROPERTIES

    private int[] Trophies
    {
        get
        {
            // Filled on first access and kept afterwards, so m_is_clan_total must be set before
            // anything reads Value or calls refresh.
            if (m_trophies == null)
            {
                var clan_manager = MonoBehaviourSingleton<ClanManager>.Instance;
                m_trophies = m_is_clan_total ? clan_manager.ClanTrophiesTotal : clan_manager.ClanTrophiesRequired;
            }
            return m_trophies;
        }
    }

    /// 
    /// Current value of the setting
    /// 
    public int Value
    {
        get
        {
            return Trophies[m_trophies_index];
        }
        set
        {
            // Selects the first entry equal to value; when none matches, the index and the display
            // stay as they were.
            for (int i = 0; i < Trophies.Length; ++i)
            {
                if (Trophies[i] == value)
                {
                    m_trophies_index = i;
                    refresh();
                    return;
                }
            }
        }
    }

    #endregion
    #region METHODS

    ///
    /// Scroll to the next trophy setting
    /// 
    public void on_required_trophies_next_click()
    {
        ++m_trophies_index;
        // Stepping past the end clamps back to the last entry. Example: with 4 entries at index 3,
        // the step goes to 4, which is invalid, so the index returns to 3.
        if (!Trophies.is_index_valid(m_trophies_index))
        {
            m_trophies_index = Trophies.Length - 1;
        }
        refresh();

        if (on_choose_event != null)
        {
            on_choose_event();
        }
    }

    ///
    /// Scroll to the previous trophy setting
    /// 
    public void on_required_trophies_previous_click()
    {
        --m_trophies_index;
        if (!Trophies.is_index_valid(m_trophies_index))
        {
            m_trophies_index = 0;
        }
        refresh();

        if (on_choose_event != null)
        {
            on_choose_event();
        }
    }

    public void refresh()
    {
        m_label_required_trophies.text = Trophies[m_trophies_index].ToString();
        // Example: with 4 entries at index 0, previous is disabled and next enabled; at index 3 it
        // is the reverse.
        m_button_previous.isEnabled = 0 < m_trophies_index;
        m_button_next.isEnabled = m_trophies_index + 1 < Trophies.Length;
    }

    public void reset()
    {
        // Does not raise on_choose_event.
        m_trophies_index = m_default_index;
        refresh();
    }

    private void Awake()
    {
        reset();
    }

    #endregion
}
