/// <summary>
/// Tutorial step battle  unit info.
/// </summary>
public class TutorialStepBattleUnitInfo : TutorialStepBattleBase
{
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleUnitInfo() : base()
    {
    }
    /// @endcond

    public override void show_event(TutorialEvent tutorial_event)
    {
        // Locks the unit card for the event's MinDuration and then unlocks it; on_dismiss also
        // unlocks it, so an early end does not leave it locked.
        base.show_event(tutorial_event);

        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        screen_battle.lock_unit_card();
        // wait_to_call runs on this component, and the lambda captures the screen looked up above.
        GameHelper.wait_to_call(this, ()=>
            {
                screen_battle.unlock_unit_card();
            }, tutorial_event.MinDuration);
    }

    /// <summary>
    /// Empty override, so the base snap_to_tile never runs for this step.
    /// </summary>
    public override void snap_to_tile(IntVector2 board_position)
    {
    }

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void add_listeners()
    {
        base.add_listeners();
        ScreenBattle.on_unit_card_dismiss_event += on_unit_card_dismiss_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        ScreenBattle.on_unit_card_dismiss_event -= on_unit_card_dismiss_listener;
    }

    protected override void on_dismiss()
    {
        // The base dismissal runs first, then the card is unlocked; outside sandbox mode the unit
        // card is also dismissed.
        base.on_dismiss();
        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        screen_battle.unlock_unit_card();

        if (Bootstrapper.IsSandbox)
            return;

        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().dismiss_unit_card();
    }

    /*==========================================================================
    PRIVATE
    ==========================================================================*/

    private void on_unit_card_dismiss_listener(WidgetCardBase widget_card)
    {
        // Closing the unit card ends the step.
        dismiss();
    }
}
