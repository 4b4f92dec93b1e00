/*
 * Toast shown while a friendly battle is being looked for. Its priority is fixed at int.MaxValue,
 * so no other toast can push it out. It switches between a waiting display and a found display,
 * and it dismisses itself when matchmaking fails, when the battle is cancelled, or when the
 * matchmaking screen closes. Each of its listeners ignores events while the toast's object is
 * inactive.
 */
using UnityEngine;

public class ToastFriendlyBattle : ToastBase
{
    [SerializeField] private GameObject m_display_waiting;
    [SerializeField] private GameObject m_display_found;

    public override void show()
    {
        base.show();

        // The two displays are exclusive and follow the manager's waiting flag as read right after
        // the show tweens start.
        NGUITools.SetActive(m_display_found, !MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle);
        NGUITools.SetActive(m_display_waiting, MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle);
    }

    public void on_close_click()
    {
        // The cancel request is sent before the toast slides out.
        MonoBehaviourSingleton<FriendlyBattleManager>.Instance.cancel_battle();
        dismiss();
    }

    public override void add_listeners()
    {
        base.add_listeners();

        BattleManager.on_match_making_end_event += on_match_making_end_listener;
        FriendlyBattleManager.on_battle_cancel_success_event += on_battle_cancel_success_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
    }

    public override bool is_relevant()
    {
        return MonoBehaviourSingleton<FriendlyBattleManager>.Instance.IsWaitingForBattle;
    }

    protected override int fetch_priority()
    {
        return int.MaxValue;
    }

    private void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data)
    {
        MatchMakingResult result = on_match_making_end_event_data.Result;

        if (!NGUITools.GetActive(gameObject))
        {
            return;
        }

        // Only Success keeps the toast up, showing the found display. Every other result dismisses
        // it with tweens.
        switch (result)
        {
            case MatchMakingResult.Success:
                NGUITools.SetActive(m_display_found, true);
                NGUITools.SetActive(m_display_waiting, false);
                break;
            default:
                dismiss();
                break;
        }
    }

    private void on_battle_cancel_success_listener()
    {
        if (!NGUITools.GetActive(gameObject))
        {
            return;
        }

        dismiss();
    }

    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        if (!NGUITools.GetActive(gameObject))
        {
            return;
        }

        // Closing the matchmaking screen removes the toast at once, without its dismiss tweens.
        if (screen is ScreenMatchMaking)
        {
            dismiss(false);
        }
    }
}
