/// <summary>
/// Toast about received clan cards that counts as relevant only while received cards are pending
/// and no battle, loading screen, matchmaking screen or card popup is active. Clicking it opens the
/// card popup, and once its show animation ends it restarts its wait countdown.
/// </summary>
public class ToastClanCardReceived : ToastBase
{
    public static bool CanShow
    {
        get
        {
            if (MonoBehaviourSingleton<DonationManager>.Instance.CardsReceived.Count == 0)
            {
                return false;
            }

            if (Main.BattleManager.IsInBattle)
            {
                return false;
            }

            if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>()
                || MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenMatchMaking>())
            {
                return false;
            }

            // Once the toast's own click has opened this popup, the toast is no longer shown.
            if (MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupClanCardReceived>())
            {
                return false;
            }

            return true;
        }
    }

    public override void on_click()
    {
        base.on_click();
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanCardReceived>().show();
    }

    public override bool is_relevant()
    {
        // Relevance uses the same static checks as CanShow.
        return CanShow;
    }

    protected override void on_show_tweens_finished()
    {
        base.on_show_tweens_finished();

        m_remaining_wait = m_wait_duration;
        StartCoroutine(waiting_coroutine());
    }
}
