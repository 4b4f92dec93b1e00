/*
 * Step selector for a clan member count, which the click handlers keep between 1 and
 * ClanManager.ClanMembersMax. Two optional links to other instances keep a minimum and maximum
 * pair in order: refreshing this widget nudges a linked lower-bound widget down, or a linked
 * upper-bound widget up, by one step.
 */
using UnityEngine;

///
/// Widget for selecting the number of players in a clan
/// 
public class WidgetClanSettingMemberCount : MonoBehaviour
{
    #region FIELDS

    [SerializeField]
    private UIButton m_button_previous = null;
    [SerializeField]
    private UIButton m_button_next = null;
    [SerializeField]
    private UILabel m_label_required_trophies = null;
    /// <summary>
    /// Optional; when set, its value is kept at or below this one.
    /// </summary>
    [SerializeField]
    private WidgetClanSettingMemberCount m_widget_member_count_lower_bounds = null;
    /// <summary>
    /// Optional; when set, its value is kept at or above this one.
    /// </summary>
    [SerializeField]
    private WidgetClanSettingMemberCount m_widget_member_count_upper_bounds = null;

    [SerializeField]
    private int m_default = 1;

    #endregion
    #region PROPERTIES

    ///
    /// Current player count
    /// 
    public int Value
    {
        get;
        private set;
    }

    #endregion
    #region METHODS

    ///
    /// Scroll to the next member count setting
    /// 
    public void on_member_count_next_click()
    {
        Value = Mathf.Clamp(Value + 1, 1, MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax);
        refresh();
    }
    
    ///
    /// Scroll to the previous member count setting
    /// 
    public void on_member_count_previous_click()
    {
        Value = Mathf.Clamp(Value - 1, 1, MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax);
        refresh();
    }
    
    public void refresh()
    {
        // Set other setting
        if (m_widget_member_count_lower_bounds != null && m_widget_member_count_lower_bounds.Value > Value)
        {
            m_widget_member_count_lower_bounds.on_member_count_previous_click();
        }
        if (m_widget_member_count_upper_bounds != null && m_widget_member_count_upper_bounds.Value < Value)
        {
            m_widget_member_count_upper_bounds.on_member_count_next_click();
        }

        m_label_required_trophies.text = Value.ToString();
        m_button_previous.isEnabled = Value > 1;
        m_button_next.isEnabled = Value < MonoBehaviourSingleton<ClanManager>.Instance.ClanMembersMax;
    }
    
    public void reset()
    {
        Value = m_default;
        refresh();
    }
    
    private void Awake()
    {
        reset();
    }

    #endregion
}
