/// <summary>
/// The battle statistics the player ranking keeps: battles won, lost and tied.
/// </summary>
public enum BattleStatType
{
	Win = 0,
	Loss = 1,
	Tie = 2,
}
