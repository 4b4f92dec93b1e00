/// <summary>
/// Tutorial step battle  mana coin restore health.
/// </summary>
public class TutorialStepBattleManaCoinRestoreHealth : TutorialStepBattleBase
{
    /*==========================================================================
    PUBLIC
    ==========================================================================*/

    /// @cond
    public TutorialStepBattleManaCoinRestoreHealth() : base()
    {
    }
    /// @endcond

    public override void show_event(TutorialEvent tutorial_event)
    {
        base.show_event(tutorial_event);
        // A null event gets only the base behaviour.
        if (tutorial_event == null)
            return;

        // Undarkens the local player's own tower so it stands out while this step is shown.
        WorldObjectUnit player_tower = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Local);
        undarken_unit(player_tower);
    }
}
