/*
 * On each localization pass, writes the clan unlock level from ABVariables.CLANS_UNLOCK_LEVEL into
 * the unlock label.
 */
using UnityEngine;

public class WidgetClansLocked : ResourceBase
{
    #region FIELDS

    [SerializeField]
    private UILabel m_label_unlocks_at_level = null;

    #endregion
    #region METHODS

    public override void localize_strings()
    {
        m_label_unlocks_at_level.text = Localization.Format("PHRASE_CLAN_UNLOCK_LEVEL", ABVariables.CLANS_UNLOCK_LEVEL.Value);
    }

    #endregion
}
