// Stand-in for the game server's record of one of a player's deck slots: the ids of its cards, the tower card among them.
using System.Collections.Generic;

public class DeckState
{
	public List<string> Cards = new List<string>();
}
