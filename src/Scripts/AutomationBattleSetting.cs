/// <summary>
/// How the AutomationManager plays a battle: with the client-side AI, by cheating to a win, or by forfeiting.
/// </summary>
public enum AutomationBattleSetting
{
	ClientAI = 0,
	Cheat = 1,
	Forfeit = 2,
}
