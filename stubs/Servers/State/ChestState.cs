// Stand-in for the game server's record of one chest in a player's slots (free, ranked or quest), with its unlock time.
using System.Collections.Generic;

public class ChestState
{
	public string ChestID;
	/// <summary>"free", "ranked" or "quest".</summary>
	public string Category;
	/// <summary>The chest type's server name ("free", "silver", "gold", "quest", ...).</summary>
	public string Type;
	public int Arena;
	/// <summary>The slot ("slot0", ...) for free and ranked chests.</summary>
	public string Index;
	/// <summary>Unix time from which it opens; -1 while a ranked chest's timer has not started.</summary>
	public double OpensAt = -1;
	/// <summary>The battle that won a ranked chest.</summary>
	public string BattleToken;
	/// <summary>A quest chest's objectives: their type ("battlesWon", ...), name, target and progress.</summary>
	public List<QuestObjectiveState> Objectives = new List<QuestObjectiveState>();
}
