/*
 * Shows the display-name tutorial once, outside battle. A main screen must be showing, no tutorial
 * may be active and the final tutorial battle must be completed. register hooks tutorial-dismiss
 * and screen-show events, each of which re-checks these conditions, then unregisters, shows the
 * tutorial and opens PopupDisplayName. The tutorial completes when that popup is dismissed while
 * it is showing.
 */
using UnityEngine;

public class TutorialDisplayName : TutorialBase
{
    public static void register()
    {
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>())
            return;

        TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
    }

    public static void unregister()
    {
        TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
    }

    static void on_screen_show_listener(ScreenBase screen)
    {
        unsubscribe_and_show();
    }

    static void on_tutorial_dismiss_listener(TutorialBase tutorial)
    {
        unsubscribe_and_show();
    }

    static void unsubscribe_and_show()
    {
        if (Main.BattleManager.IsInBattle)
            return;

        // any main screens
        if (!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
            return;

        // do not proceed if any tutorials are active. this is to ensure another tutorial cannot be triggered in the middle
        // of a tutorial.
        if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
            return;

        // If the player has not received lead card
        if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial(MonoBehaviourSingleton<TutorialManager>.Instance.FinalTutorialBattle))
            return;

        // Unregistering first keeps a later screen show or tutorial dismiss from starting it
        // twice.
        unregister();
        MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialDisplayName>();
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupDisplayName>().show(true);
    }

    void on_popup_dismiss_listener(PopupBase popup)
    {
        // Dismissing any other popup leaves the tutorial open.
        if (IsShowing && popup is PopupDisplayName)
        {
            complete();
        }
    }
}
