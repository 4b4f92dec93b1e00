// Stand-in for the game server's record of one objective of a player's quest chest.
public class QuestObjectiveState
{
	public string Name;
	/// <summary>The objective type as the client names it ("battlesWon", ...).</summary>
	public string Type;
	public int Target;
	public int Current;
	public int MatchesPlayed;
}
