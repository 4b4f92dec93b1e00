/*
 * Row for a friendly battle in progress, adding the opponent's name and emblem to the player
 * details drawn by the base class.
 */
using UnityEngine;

public class WidgetFriendlyBattleProgress : WidgetFriendlyBattleBase
{
    #region FIELDS

    [SerializeField]
    private UILabel m_label_opponent_player_display_name = null;
    [SerializeField]
    private UISprite m_sprite_opponent_player_emblem = null;

    #endregion
    #region METHODS

    public void on_watch_clicked()
    {
        
    }

    public override void populate(ISortable data)
    {
        // Must run first, since it sets m_battle.
        base.populate(data);

        m_label_opponent_player_display_name.text = m_battle.OpponentDisplayName;
        m_sprite_opponent_player_emblem.spriteName = m_battle.OpponentEmblem.ID;
    }

    #endregion
}
