/*
 * Loads a player's standard stats (battles won, cards found, highest trophy count, towers
 * destroyed) from a dictionary. apply_data returns false on any missing or unreadable key.
 */
using System.Collections;
using System.Collections.Generic;

public class PlayerStatsStandard
{
	private static string KEY_BATTLES_WON = "battles_won";
	private static string KEY_CARDS_FOUND = "cards_found";
	private static string KEY_HIGHEST_TROPHY_COUNT = "highest_trophy_count";
	private static string KEY_TOWERS_DESTROYED = "towers_destroyed";

	public PlayerStatsStandard () { }

	public int BattlesWon { get; private set; }

	public int CardsFound { get; private set; }

	public int HighestTrophyCount { get; private set; }

	public int TowersDestoyed { get; private set; }

	public bool apply_data (IDictionary data)
	{
		if (!DictHelper.contains_all_keys(data, KEY_BATTLES_WON,
												KEY_CARDS_FOUND,
												KEY_HIGHEST_TROPHY_COUNT,
												KEY_TOWERS_DESTROYED))
		{ return false; }

		int value = 0;

		// The key check only covers presence. If a value then fails to read as an integer, the
		// properties assigned earlier in this sequence keep their new values while the method
		// returns false.
		if (!DictHelper.try_get_int(data, KEY_BATTLES_WON, out value, true)) { return false; }
		BattlesWon = value;

		if (!DictHelper.try_get_int(data, KEY_CARDS_FOUND, out value, true)) { return false; }
		CardsFound = value;

		if (!DictHelper.try_get_int(data, KEY_HIGHEST_TROPHY_COUNT, out value, true)) { return false; }
		HighestTrophyCount = value;

		if (!DictHelper.try_get_int(data, KEY_TOWERS_DESTROYED, out value, true)) { return false; }
		TowersDestoyed = value;

		return true;
	}
}
