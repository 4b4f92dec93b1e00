/// <summary>
/// The outcome of a battle for the local player. The server names it "win", "lose" or "tie".
/// </summary>
public enum BattleResult
{
	Invalid = -1,
	Win = 0,
	Lose = 1,
	Tie = 2,
}
