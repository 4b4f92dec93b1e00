/*
 * Row for the local player's own waiting battle, showing its message; cancel asks
 * FriendlyBattleManager to cancel without passing this row's battle.
 */
using UnityEngine;

public class WidgetFriendlyBattleWaitingSelf : WidgetFriendlyBattleBase
{
    #region FIELDS

    [SerializeField]
    private UILabel m_label_message = null;

    #endregion
    #region METHODS

    public void on_cancel_clicked()
    {
        MonoBehaviourSingleton<FriendlyBattleManager>.Instance.cancel_battle();
    }

    public override void populate(ISortable data)
    {
        base.populate(data);

        m_label_message.text = m_battle.Message;
    }

    #endregion
}
