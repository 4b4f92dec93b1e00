using UnityEngine;

///
/// Toggle switch widget for setting clan joinable state
/// 
public class WidgetClanSettingJoinableClans : MonoBehaviour
{
    #region FIELDS

    [SerializeField]
    private UILabel m_label_joinable_clans = null;
    [SerializeField]
    private bool m_default = false;

    #endregion
    #region PROPERTIES

    ///
    /// If true, search for joinable clans only
    /// 
    public bool Value
    {
        get;
        private set;
    }

    #endregion
    #region METHODS

    ///
    /// OnClick() handler to cycle through options for joinable clans
    /// 
    public void on_joinable_clans_click()
    {
        // Each click flips between on and off.
        Value = !Value;
        refresh();
    }

    public void refresh()
    {
        m_label_joinable_clans.text = Value ? Localization.Get("PHRASE_ON") : Localization.Get("PHRASE_OFF");
    }

    /// <summary>
    /// Restores the inspector default and relabels. It is also called from Awake, so the label is
    /// set before first display.
    /// </summary>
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
