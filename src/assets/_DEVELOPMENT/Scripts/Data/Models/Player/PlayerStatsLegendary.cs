/*
 * Loads a player's legendary-season trophy figures from a dictionary through apply_data. It
 * returns true only when every field is present and reads as an integer. Until then, the three
 * properties stay at zero.
 */
using System.Collections;
using System.Collections.Generic;

public class PlayerStatsLegendary
{
	private static string KEY_BEST_SEASON_TROPHIES = "best_season_trophies";
	private static string KEY_LAST_SEASON_TROPHIES = "last_season_trophies";
	private static string KEY_TOTAL_TROPHIES_EARNED = "total_trophies_earned";

	public PlayerStatsLegendary () { }

	public int BestSeasonTrophies { get; private set; }

	public int LastSeasonTrophies { get; private set; }

	public int TotalTrophiesEarned { get; private set; }

	public bool apply_data (IDictionary data)
	{
		// All three keys are checked up front, so a missing key fails before any property changes.
		if (!DictHelper.contains_all_keys(data, KEY_BEST_SEASON_TROPHIES,
												KEY_LAST_SEASON_TROPHIES,
												KEY_TOTAL_TROPHIES_EARNED))
		{ return false; }

		int value = 0;

		if (!DictHelper.try_get_int(data, KEY_BEST_SEASON_TROPHIES, out value, true)) { return false; }
		BestSeasonTrophies = value;

		if (!DictHelper.try_get_int(data, KEY_LAST_SEASON_TROPHIES, out value, true)) { return false; }
		LastSeasonTrophies = value;

		if (!DictHelper.try_get_int(data, KEY_TOTAL_TROPHIES_EARNED, out value, true)) { return false; }
		TotalTrophiesEarned = value;

		return true;
	}
}
