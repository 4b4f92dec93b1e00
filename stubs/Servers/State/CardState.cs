// Stand-in for the game server's record of one card that a player owns: its level and the copies held towards the next upgrade.
public class CardState
{
	public int Level = 1;
	public int Amount;
}
