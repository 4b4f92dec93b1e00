/// <summary>
/// Tutorial step battle  no actions.
/// </summary>
public class TutorialStepBattleNoActions : TutorialStepBattleBase
{
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleNoActions() : base()
    {
    }
    /// @endcond

    /*==========================================================================
    PROTECTED
    ==========================================================================*/

    protected override void on_show()
    {
        base.on_show();
        // The end-turn arrow is shown after the base show and removed before the base dismiss, so
        // its life sits inside the step's own show and dismiss span.
        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        screen_battle.show_end_turn_arrow();
    }

    protected override void on_dismiss()
    {
        // Looks the battle screen up again; nothing is stored between on_show and on_dismiss.
        ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
        screen_battle.dismiss_end_turn_arrow();

        base.on_dismiss();
    }
}
