/*
 * While the tutorial is showing, calls show_tower_card(true) at the start of each battle round,
 * subscribing and unsubscribing alongside the base listeners.
 */
using UnityEngine;

public abstract class TutorialBattlePuzzleBase : TutorialBattleBase
{
    protected override void add_listeners()
    {
        base.add_listeners();
        global::Battle.on_battle_round_begin_event += on_battle_round_begin_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        global::Battle.on_battle_round_begin_event -= on_battle_round_begin_listener;
    }

    void on_battle_round_begin_listener(Battle battle)
    {
        if (IsShowing)
            show_tower_card(true);
    }
}
