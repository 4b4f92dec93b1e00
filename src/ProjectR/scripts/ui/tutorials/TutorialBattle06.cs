/*
 * Puzzle battle tutorial with a static trigger only. Once registered, each ScreenBattle that is
 * shown makes it check whether the current battle is a BattleTutorial whose ID TutorialManager
 * maps to TutorialBattle06; if so, it is shown.
 */
using UnityEngine;

public class TutorialBattle06 : TutorialBattlePuzzleBase
{
    public static void register()
    {
        ScreenBase.on_screen_show_event += on_screen_show_listener;
    }

    public static void unregister()
    {
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
    }
    
    private static void on_screen_show_listener(ScreenBase screen)
    {
        if (screen is ScreenBattle)
        {
            show_tutorial();
        }
    }
    
    private static void show_tutorial()
    {
        var tutorial = Main.BattleManager.Battle as BattleTutorial;
        
        if (tutorial == null)
        {
            return;
        }

        // A different ID means this battle belongs to another tutorial, so nothing is shown.
        if (tutorial.TutorialID != MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle06>())
        {
            return;
        }
        
        MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattle06>();
    }
}
