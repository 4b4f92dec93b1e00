/*
 * On each enable, sets the label to the localized text for quick play or for classic mode, based
 * on the primary game mode.
 */
using UnityEngine;

public class QuickPlayTextSwap : MonoBehaviour
{
    [SerializeField] private UILabel m_label;
    [SerializeField] private string m_key_classic = string.Empty;
    [SerializeField] private string m_key_quick_play = string.Empty;

    private void OnEnable()
    {
        if (Main.BattleManager.GameModePrimary == GameMode.QuickPlay)
        {
            m_label.text = Localization.Get(m_key_quick_play);
        }
        else
        {
            m_label.text = Localization.Get(m_key_classic);
        }
    }
}
