/*
 * Shared row base for friendly battle entries. populate casts the data to FriendlyBattleData,
 * caches it in m_battle for subclasses and for Data, and fills the player name and emblem when
 * those optional widgets are assigned.
 */
using UnityEngine;

public abstract class WidgetFriendlyBattleBase : WidgetTableScrollable
{
    #region FIELDS

    [SerializeField]
    private UILabel m_label_player_display_name = null;
    [SerializeField]
    private UISprite m_sprite_player_emblem = null;

    /// 
    /// Cache
    /// 
    protected FriendlyBattleData m_battle;

    #endregion
    #region PROPERTIES

    public override ISortable Data
    {
        get { return m_battle; }
    }

    #endregion
    #region METHODS

    public override void populate(ISortable data)
    {
        m_battle = data as FriendlyBattleData;

        if (m_label_player_display_name != null)
        {
            m_label_player_display_name.text = m_battle.PlayerDisplayName;
        }

        if (m_sprite_player_emblem != null)
        {
            m_sprite_player_emblem.spriteName = m_battle.PlayerEmblem.ID;
        }
    }

    #endregion
}
