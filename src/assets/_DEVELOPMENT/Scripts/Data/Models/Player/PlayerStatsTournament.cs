/*
 * Loads tournament stats from a dictionary, returning true only when all three keys exist and read
 * as integers.
 */
using System.Collections;

public class PlayerStatsTournament
{
	private static string KEY_CARDS_WON = "cards_won";
	private static string KEY_TOURNAMENT_PLAYED = "tournament_played";
	private static string KEY_TOURNAMENT_WON = "tournament_won";

	public PlayerStatsTournament () { }

	public int CardsWon { get; private set; }

	public int MatchesPlayed { get; private set; }

	public int MatchesWon { get; private set; }

	public bool apply_data (IDictionary data)
	{
		if (!DictHelper.contains_all_keys(data, KEY_CARDS_WON, KEY_TOURNAMENT_PLAYED, KEY_TOURNAMENT_WON))
		{
			return false;
		}

		// One scratch variable receives each read in turn, and it is copied to its property only
		// after a successful read.
		int value = 0;

		if (!DictHelper.try_get_int(data, KEY_CARDS_WON, out value, true)) { return false; }
		CardsWon = value;

		// The tournament_played and tournament_won values are stored as MatchesPlayed and
		// MatchesWon.
		if (!DictHelper.try_get_int(data, KEY_TOURNAMENT_PLAYED, out value, true)) { return false; }
		MatchesPlayed = value;

		if (!DictHelper.try_get_int(data, KEY_TOURNAMENT_WON, out value, true)) { return false; }
		MatchesWon = value;

		return true;
	}
}
