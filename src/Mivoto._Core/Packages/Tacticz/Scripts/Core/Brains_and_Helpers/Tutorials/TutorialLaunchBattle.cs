/*
 * Steers the player toward launching a battle. When no popup is open and the screen manager
 * reports no dismiss transform on the home screen, it marks the primary battle button. Otherwise,
 * after a delay, it marks the dismiss transform reported by the popup or screen manager. The
 * static register and unregister pair keeps tutorial-dismiss and heartbeat listeners hooked until
 * the gating conditions pass, then unhooks them and asks TutorialManager to show this tutorial.
 * While it is showing, every popup or screen show or dismiss re-runs refresh, and the start of
 * matchmaking ends it.
 */
using UnityEngine;

public class TutorialLaunchBattle : TutorialBase
{
    [SerializeField]
    private Transform m_parent_battle;

    [SerializeField]
    private Transform m_parent_dismiss;

    [SerializeField]
    private float m_dismiss_delay = 1.0f;

    /// <summary>
    /// Handle of the pending delayed arrow. It is kept so refresh can stop the arrow before
    /// starting a new one, and it is cleared when the coroutine finishes.
    /// </summary>
    private Coroutine m_coroutine_show_dismiss_arrow;

    /// <summary>
    /// Built once in Awake from m_dismiss_delay, so changing the delay after Awake has no effect.
    /// </summary>
    private WaitForSeconds m_wait_dismiss_delay;

    public static void register()
    {
        // A completed tutorial subscribes to nothing, so the static listeners below are never
        // reached.
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialLaunchBattle>())
        {
            return;
        }

        on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
        TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
    }

    public static void unregister()
    {
        on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
        TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
    }

    protected override void on_show_start()
    {
        base.on_show_start();
        refresh();
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        // Clears the Home navigation hint that refresh sets while the tutorial is showing.
        MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
    }

    protected override void on_match_making_begin_listener(OnMatchMakingBeginEventData on_match_making_begin_event_data)
    {
        // Counts as completion only if the tutorial is visible when matchmaking begins. Otherwise
        // it is dismissed without completing.
        if (IsShowing)
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.None);
            complete();
        }
        else
        {
            dismiss();
        }
    }

    private void on_popup_show_listener(PopupBase popup)
    {
        refresh();
    }

    private void on_popup_dismiss_listener(PopupBase popup)
    {
        refresh();
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        refresh();
    }

    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        refresh();
    }

    private void refresh()
    {
        if (!IsShowing)
        {
            return;
        }

        // A pending arrow from an earlier refresh might point at a transform that is no longer
        // current, so it is stopped first.
        if (m_coroutine_show_dismiss_arrow != null)
        {
            StopCoroutine(m_coroutine_show_dismiss_arrow);
            m_coroutine_show_dismiss_arrow = null;
        }

        MonoBehaviourSingleton<TutorialManager>.Instance.WidgetTutorialHudBottom.set_navigation(TutorialNavigationType.Home);

        var any_popups_active = MonoBehaviourSingleton<PopupManager>.Instance.is_any_active();
        // Open popups take priority. With any popup active the arrow targets the popup manager's
        // dismiss transform, even if a screen also has one.
        var dismiss_transform = any_popups_active
            ? MonoBehaviourSingleton<PopupManager>.Instance.TransformDismiss
            : MonoBehaviourSingleton<ScreenManager>.Instance.TransformDismiss;

        // Hidden right away and shown again only by the coroutine after the delay, so the arrow
        // never stays on an old target.
        NGUITools.SetActive(m_parent_dismiss, false);

        if (dismiss_transform != null)
        {
            m_coroutine_show_dismiss_arrow = StartCoroutine(show_dismiss_arrow_coroutine(dismiss_transform));
        }

        // While a popup is open, the battle marker stays hidden.
        if (any_popups_active)
        {
            NGUITools.SetActive(m_parent_battle, false);
            return;
        }

        var screen_manager = MonoBehaviourSingleton<ScreenManager>.Instance;
        // Example: on ScreenHome with no screen dismiss transform, the battle marker shows. If the
        // screen manager reports a dismiss transform, the marker hides and only the delayed arrow
        // appears.
        var show_battle = dismiss_transform == null && screen_manager.is_active<ScreenHome>();
        NGUITools.SetActive(m_parent_battle, show_battle);

        if (show_battle)
        {
            // The position is copied once per refresh and does not follow the button if it moves
            // later.
            m_parent_battle.position = screen_manager.get<ScreenHome>().get_transform_battle_button_primary().position;
        }
    }

    private System.Collections.IEnumerator show_dismiss_arrow_coroutine(Transform transform_dismiss)
    {
        yield return m_wait_dismiss_delay;

        NGUITools.SetActive(m_parent_dismiss, true);
        m_parent_dismiss.position = transform_dismiss.position;
        // Cleared so a later refresh does not try to stop a coroutine that has already finished.
        m_coroutine_show_dismiss_arrow = null;
    }

    private static void on_tutorial_dismiss_listener(TutorialBase tutorial)
    {
        // Both static listeners feed into the same gate, so either event can trigger the show.
        unsubscribe_and_show();
    }

    private static void on_tutorial_heartbeat_listener()
    {
        unsubscribe_and_show();
    }

    private static void unsubscribe_and_show()
    {
        // Each check returns early and leaves the listeners hooked, so the gate is tried again on
        // the next dismiss or heartbeat.
        if (Main.BattleManager.IsInBattle)
        {
            return;
        }

        if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
        {
            return;
        }

        if (MonoBehaviourSingleton<TutorialManager>.Instance.is_ui_busy())
        {
            return;
        }

        // This tutorial waits until TutorialCardLevelUp is completed.
        if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialCardLevelUp>())
        {
            return;
        }

        // Unhooked before showing, so events that fire afterwards cannot request a second show.
        unregister();
        MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialLaunchBattle>();
    }

    protected override void Awake()
    {
        base.Awake();

        // Cached so each refresh does not allocate a new wait object.
        m_wait_dismiss_delay = new WaitForSeconds(m_dismiss_delay);
    }
}
