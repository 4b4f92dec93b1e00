/*
 * Highlights the home screen's battle button container by pulling it into the tutorial overlay
 * next to a character speech bubble. Two triggers, each enabled by its own AB variable, can
 * request it: the home screen being shown, or a heartbeat after IDLE_DURATION seconds of idle
 * input on home with no popup open. Both triggers go through are_prereqs_met, unhook the
 * listeners, and then either show the tutorial or skip it for players with MAX_RANKED_BATTLES or
 * more battles played. Once showing, it completes on matchmaking, on any popup, on the character's
 * OK button, or on a press released outside the tutorial panel.
 */
using UnityEngine;

public class TutorialLaunchBattle01 : TutorialInteractionHighlight
{
    private const float IDLE_DURATION = 10.0f;
    private const int MAX_RANKED_BATTLES = 10;

    public static void register()
    {
        if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialLaunchBattle01>())
        {
            return;
        }

        // If both AB flags are off, nothing is hooked and neither trigger can show the tutorial.
        if (ABVariables.TUTORIAL_BATTLE_BUTTON_FTUE_TUTORIAL.Value)
        {
            ScreenBase.on_screen_show_event += on_screen_show_listener;
        }

        if (ABVariables.TUTORIAL_BATTLE_BUTTON_CONTEXTUAL_UX_ACTIVE.Value)
        {
            TutorialManager.on_tutorial_heartbeat_event += on_tutorial_heartbeat_listener;
        }
    }

    public static void unregister()
    {
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
        TutorialManager.on_tutorial_heartbeat_event -= on_tutorial_heartbeat_listener;
    }

    public static bool are_prereqs_met()
    {
        if (Main.BattleManager.IsInBattle)
        {
            return false;
        }

        if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
        {
            return false;
        }

        // Any active tutorial blocks this one, so it never stacks on top of another.
        if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
        {
            return false;
        }

        if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
        {
            return false;
        }

        if (ScreenArenas.ArenaIdLastSeen != Main.PlayerProfileManager.LocalProfile.ArenaID)
        {
            return false;
        }

        return true;
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        PopupBase.on_popup_show_event += on_popup_show_listener;
        UICamera.onPress += on_ui_press_listener;
        WidgetTutorialCharacter.on_tutorial_character_ok_clicked_event += on_tutorial_character_ok_clicked_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        UICamera.onPress -= on_ui_press_listener;
        WidgetTutorialCharacter.on_tutorial_character_ok_clicked_event -= on_tutorial_character_ok_clicked_listener;
    }

    private static void on_screen_show_listener(ScreenBase screen)
    {
        if (screen is ScreenHome)
        {
            unsubscribe_and_show();
        }
    }

    private static void on_tutorial_heartbeat_listener()
    {
        // Example: at 9.5 seconds idle it returns; once idle time reaches 10 seconds the remaining
        // checks run.
        if (MonoBehaviourSingleton<InputHandler>.Instance.IdleTime < IDLE_DURATION)
        {
            return;
        }

        if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenHome>())
        {
            return;
        }

        if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
        {
            return;
        }

        unsubscribe_and_show();
    }

    private static void unsubscribe_and_show()
    {
        if (!are_prereqs_met())
        {
            return;
        }

        // Unhooked before either branch, so skipping also ends further triggering.
        unregister();

        // Example: with 10 battles played the tutorial is skipped; with 9 it is shown.
        if (Main.PlayerRankingManager.BattlesPlayed >= MAX_RANKED_BATTLES)
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.skip_tutorial<TutorialLaunchBattle01>();
        }
        else
        {
            MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialLaunchBattle01>();
        }
    }

    protected override Transform fetch_widget_transform()
    {
        var screen_home = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>();
        // are_prereqs_met has already required ScreenHome to be active before the tutorial is
        // shown.
        return screen_home.get_transform_battle_button_container();
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        var description = Localization.Get("TUTORIAL_BATTLE_BUTTON");
        MonoBehaviourSingleton<TutorialManager>.Instance.show_character(
            TutorialCharacterVariant.AweInspired,
            TutorialCharacterPosition.Left,
            TutorialCharacterTextPosition.OK,
            description,
            TransformPanel);

        refresh_button_list();

        // Input is off for one second, and on_ui_press_listener ignores presses while
        // InputDisabled. This stops an early tap from completing the tutorial immediately.
        disable_input(this);
        GameHelper.wait_to_call(this, () => enable_input(this), 1.0f);
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_character();
    }

    protected override void on_match_making_begin_listener(OnMatchMakingBeginEventData on_match_making_begin_event_data)
    {
        if (IsShowing)
        {
            complete();
        }
        else
        {
            dismiss();
        }
    }

    private void on_popup_show_listener(PopupBase popup)
    {
        // Any popup opening while the tutorial is visible counts as completion, not dismissal.
        if (IsShowing)
        {
            complete();
        }
    }

    private void on_tutorial_character_ok_clicked_listener()
    {
        if (IsShowing)
        {
            complete();
        }
    }

    private void on_ui_press_listener(GameObject game_object, bool is_pressed)
    {
        // Only releases count (is_pressed false), so the press that starts a tap does not end the
        // tutorial.
        if (!IsShowing || is_pressed || InputDisabled)
        {
            return;
        }

        // Example: a release on the highlighted button, which is now parented inside the overlay,
        // is ignored here, while a release anywhere outside TransformPanel completes the tutorial.
        if (!game_object.transform.IsChildOf(TransformPanel))
        {
            complete();
        }
    }
}
