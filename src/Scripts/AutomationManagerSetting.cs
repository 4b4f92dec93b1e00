/// <summary>
/// What the AutomationManager does: nothing, or play battles one after another and collect their rewards.
/// </summary>
public enum AutomationManagerSetting
{
	Disabled = 0,
	BattleRewardCycle = 1,
}
