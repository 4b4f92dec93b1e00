using System.Collections;

/// <summary>
/// PlayerUpgradingData
/// This class hold PlayerLevelData for both old and after level up level
/// </summary>
public class PlayerUpgradingData
{
	private const string KEY_COIN_HP = "coin_hp";
	private const string KEY_LEVEL = "level";
	private const string KEY_LEVEL_UP_DATA = "level_up_data";
	private const string KEY_TOWER_BASE_HP = "tower_base_hp";
	private const string KEY_TOWER_HP = "tower_hp";
	private const string KEY_FOR_NEXT_LEVEL_XP = "for_next_level_xp";

	/// <summary>
	/// Reads the current-level values from the top of data and the post-level-up values from its
	/// nested "level_up_data" dictionary. A missing key makes the constructor return early and
	/// leaves the unset properties at 0.
	/// </summary>
	public PlayerUpgradingData (IDictionary data)
	{
		if (!DictHelper.contains_all_keys(
				data,
				KEY_COIN_HP,
				KEY_LEVEL,
				KEY_FOR_NEXT_LEVEL_XP,
				KEY_TOWER_HP,
				KEY_LEVEL_UP_DATA))
		{ return; }

		PlayerLevelOld = System.Convert.ToInt32(data[KEY_LEVEL]);
		PlayerXpThresholdOld = System.Convert.ToInt32(data[KEY_FOR_NEXT_LEVEL_XP]);

		IDictionary level_up_data_dict = data[KEY_LEVEL_UP_DATA] as IDictionary;

		// By this point the old level and XP threshold are already set, so failing this check
		// leaves only those two filled.
		if (!DictHelper.contains_all_keys(level_up_data_dict, KEY_COIN_HP, KEY_LEVEL, KEY_TOWER_BASE_HP))
		{ return; }

		PlayerLevelNew = System.Convert.ToInt32(level_up_data_dict[KEY_LEVEL]);

		// Each old/new pair comes from two sources: old from data, new from the nested dictionary.
		// The new tower value uses "tower_base_hp", not "tower_hp".
		ManaCoinHealthBonusOld = System.Convert.ToInt32(data[KEY_COIN_HP]);
		ManaCoinHealthBonusNew = System.Convert.ToInt32(level_up_data_dict[KEY_COIN_HP]);

		TowerHealthOld = System.Convert.ToInt32(data[KEY_TOWER_HP]);
		TowerHealthNew = System.Convert.ToInt32(level_up_data_dict[KEY_TOWER_BASE_HP]);
	}

	/// <summary>
	/// Mana coin health bonus for old level
	/// </summary>
	public int ManaCoinHealthBonusOld { get; private set; }

	/// <summary>
	/// Mana coin health bonus after level up
	/// </summary>
	public int ManaCoinHealthBonusNew { get; private set; }

	/// <summary>
	/// Player old level
	/// </summary>
	public int PlayerLevelOld { get; private set; }

	/// <summary>
	/// Player level after level up
	/// </summary>
	public int PlayerLevelNew { get; private set; }

	/// <summary>
	/// Player XP threshold for the OLD level
	/// </summary>
	public int PlayerXpThresholdOld { get; private set; }

	/// <summary>
	/// Tower health bonos for the old level.
	/// </summary>
	public int TowerHealthOld { get; private set; }

	/// <summary>
	/// Tower health bonus after level up
	/// </summary>
	public int TowerHealthNew { get; private set; }
}
