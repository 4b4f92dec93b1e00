/*
 * Battle tutorial that uses the shared screen-show trigger and ID check, and also shows a tower
 * ability tooltip once. The first tower card the local player plays, while the tutorial is showing
 * and tutorial mode is on, opens a tooltip that has no automatic dismissal. The next turn end
 * closes it. Both battle listeners are attached and detached along with the base listeners.
 */
using UnityEngine;

public class TutorialBattle03 : TutorialBattleBase
{
    /// <summary>
    /// Stays true after the first tower card, so later tower cards show no tooltip.
    /// </summary>
    private bool m_has_played_tower_card;
    private TooltipBase m_tooltip_tower_ability;

    public static void register()
    {
        ScreenBase.on_screen_show_event += on_screen_show_listener;
    }

    public static void unregister()
    {
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
    }
    
    protected override void add_listeners()
    {
        base.add_listeners();
        CardActionPlay.on_card_action_complete_event += on_card_action_complete_listener;
        // global:: selects the Battle type rather than the Battle member read in
        // on_card_action_complete_listener.
        global::Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        CardActionPlay.on_card_action_complete_event -= on_card_action_complete_listener;
        global::Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
    }
    
    protected override bool should_show_overlay(WidgetCardBase widget_card)
    {
        return widget_card is WidgetCardExternalBase;
    }
    
    private static void on_screen_show_listener(ScreenBase screen)
    {
        if (screen is ScreenBattle)
        {
            show_tutorial();
        }
    }
    
    private void on_card_action_complete_listener(CardActionPlay action)
    {
        if (!IsShowing)
        {
            return;
        }

        if (Battle.TutorialMode == BattleTutorialMode.None || action.OwnerType != BattlePlayerType.Local ||
            !(action.CardReference is CardReferenceTower) || m_has_played_tower_card)
        {
            return;
        }
        
        m_tooltip_tower_ability = MonoBehaviourSingleton<TooltipManager>.Instance.show_tooltip(TooltipPlacement.TowerCard,
            Localization.Get("TOOLTIP_TOWER_ABILITY"), -1f);
        m_has_played_tower_card = true;
    }
    
    private void on_battle_turn_end_listener(Battle battle, bool has_timed_out, int local_mana_remaining)
    {
        if (!IsShowing)
        {
            return;
        }
        
        if (m_tooltip_tower_ability != null)
        {
            m_tooltip_tower_ability.dismiss();
            // Cleared so that later turn ends do nothing.
            m_tooltip_tower_ability = null;
        }
    }

    private static void show_tutorial()
    {
        var tutorial = Main.BattleManager.Battle as BattleTutorial;
        
        if (tutorial == null)
        {
            return;
        }

        // Any other tutorial battle ID leaves this tutorial unshown.
        if (tutorial.TutorialID != MonoBehaviourSingleton<TutorialManager>.Instance.get_tutorial_battle_id<TutorialBattle03>())
        {
            return;
        }
        
        MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialBattle03>();
    }
}
