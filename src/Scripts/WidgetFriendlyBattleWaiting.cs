/*
 * Row for another player's open friendly battle: clicking it joins the battle, and it shows the
 * battle message and arena info. A timer counts the time since the battle was created, once per
 * second. An info panel opens from a button and closes when any press lands outside it, through
 * the global UICamera.onPress hook registered while the row is enabled.
 */
using System.Linq;
using UnityEngine;
using System.Collections;

public class WidgetFriendlyBattleWaiting : WidgetFriendlyBattleBase
{
    #region FIELDS

    [SerializeField]
    private UILabel m_label_elapse = null;
    [SerializeField]
    private UILabel m_label_message = null;
    [SerializeField]
    private UILabel m_label_info = null;
    [SerializeField]
    private GameObject m_display_info = null;

    /// <summary>
    /// One WaitForSeconds shared by every row's timer, so no new object is created per tick.
    /// </summary>
    private static readonly WaitForSeconds TIMER_INTERVAL = new WaitForSeconds(1.0f);

    /// <summary>
    /// Blocks on_info_clicked from the press that closed the panel until the release re-arms it.
    /// </summary>
    private bool m_can_show_info = true;

    #endregion
    #region METHODS

    public void on_battle_clicked()
    {
        MonoBehaviourSingleton<FriendlyBattleManager>.Instance.join_battle(m_battle);
    }
  
    public void on_info_clicked()
    {
        if (m_can_show_info)
        {
            NGUITools.SetActive(m_display_info, true);
            UIHelper.play_tweens(m_display_info, true, true);
        }
    }

    public override void populate(ISortable data)
    {
        base.populate(data);

        m_label_message.text = m_battle.Message;

        Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == m_battle.ArenaID);
        // When no arena has the battle's ArenaID, the info label keeps its previous text.
        if (arena != null)
        {
            m_label_info.text = Localization.Format("LABEL_BATTLE_INFO", arena.ID, arena.Name);
        }

        NGUITools.SetActive(m_display_info, false);
    }

    private void on_ui_press_listener(GameObject game_object, bool is_pressed)
    {
        if (!is_pressed && !m_can_show_info)
        {
            GameHelper.wait_to_call(this, () =>
            {
                m_can_show_info = true;
            }, 0.0f, false);
        }
        else if(is_pressed && NGUITools.GetActive(m_display_info) && !game_object.transform.IsChildOf(m_display_info.transform))
        {
            // Presses inside the panel's own hierarchy keep it open.
            NGUITools.SetActive(m_display_info, false);
            m_can_show_info = false;
        }
    }

    private IEnumerator timer_coroutine()
    {
        while (true)
        {
            yield return TIMER_INTERVAL;

            // time since that thing happened
            if (Data != null)
            {
                // Shows the gap between Main.Date and the battle's Created time, first updated
                // after one second.
                m_label_elapse.text = Localization.Format("PHRASE_AGO", StringDefinitions.build_timer(Main.Date - m_battle.Created));
            }
        }
    }

    private void OnEnable()
    {
        UICamera.onPress += on_ui_press_listener;
        m_can_show_info = true;
        StartCoroutine(timer_coroutine());
    }

    private void OnDisable()
    {
        UICamera.onPress -= on_ui_press_listener;
    }

    #endregion
}
