/*
 * Resolves the unit that a spawn ability brings at this level and looks that card up to fill the
 * description's placeholders with its attack, attack range, HP and move range. For an upgrade, it
 * reports a change in the spawned unit's level. The spawned unit is the ability's list entry at
 * Level - 1.
 */
using System.Collections.Generic;

/// <summary>
/// A unit's spawn ability at one level: the unit (card and level) it spawns, whose stats its description shows.
/// </summary>
public class CardAbilityReferenceSpawn : CardAbilityReferenceBase
{
	/// <summary>
	/// Fills the {0} of each key below, so the HP key becomes "[SPAWNED_UNIT_0_HP]".
	/// </summary>
	private const int SPAWNED_UNIT_INDEX = 0;
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL = "[SPAWNED_UNIT_{0}_ATTACK_ALL]";
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE = "[SPAWNED_UNIT_{0}_ATTACK_RANGE]";
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP = "[SPAWNED_UNIT_{0}_HP]";
	private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE = "[SPAWNED_UNIT_{0}_MOVE_RANGE]";

	private CardAbilitySpawn m_ability_spawn = null;

	public CardAbilitySpawn AbilitySpawn
	{
		get
		{
			if (m_ability_spawn == null)
			{
				m_ability_spawn = CardAbilityBase as CardAbilitySpawn;
			}
			return m_ability_spawn;
		}
	}

	public CardReferenceData SpawnedUnit
	{
		get { return ListHelper.get_clamped_entry(AbilitySpawn.SpawnedUnits, Level - 1); }
	}

	public CardAbilityReferenceSpawn(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		CardReferenceData spawned_unit = SpawnedUnit;
		// Without a spawned unit or a card manager, the table holds just the base values; a lookup
		// that yields no unit card does the same.
		if (spawned_unit == null || Main.CardManager == null)
		{
			return display_values_table;
		}

		CardReferenceUnit card_reference = Main.CardManager.get_card_reference(spawned_unit) as CardReferenceUnit;
		if (card_reference == null)
		{
			return display_values_table;
		}

		// The stats come from the card reference looked up for the spawned unit's own data, which
		// includes its card level.
		display_values_table[string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL, SPAWNED_UNIT_INDEX)] = card_reference.AttackDamageAll.ToString();
		display_values_table[string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE, SPAWNED_UNIT_INDEX)] = card_reference.AttackRange.ToString();
		display_values_table[string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP, SPAWNED_UNIT_INDEX)] = card_reference.HP.ToString();
		display_values_table[string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE, SPAWNED_UNIT_INDEX)] = card_reference.MoveRange.ToString();

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(ability_original, ability_upgraded);

		CardAbilityReferenceSpawn spawn_original = ability_original as CardAbilityReferenceSpawn;
		CardAbilityReferenceSpawn spawn_upgraded = ability_upgraded as CardAbilityReferenceSpawn;
		if (spawn_original == null || spawn_upgraded == null || spawn_original.SpawnedUnit == null || spawn_upgraded.SpawnedUnit == null)
		{
			return upgrade_data_list;
		}

		// A row is added only when both sides spawn the same card at different levels, for example
		// level 2 becoming 3; a different card gives no row.
		if (spawn_original.SpawnedUnit.BaseID == spawn_upgraded.SpawnedUnit.BaseID && spawn_original.SpawnedUnit.CardLevel != spawn_upgraded.SpawnedUnit.CardLevel)
		{
			// The row is tied to the spawned unit's HP placeholder.
			string key = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP, SPAWNED_UNIT_INDEX);
			upgrade_data_list.Add(new CardUpgradeData(CardStatType.SpawnUnitLevel, Localization.Get("DISPLAY_NAME_STAT_SPAWN_UNIT_LEVEL", false), key, spawn_original.SpawnedUnit.CardLevel, spawn_upgraded.SpawnedUnit.CardLevel));
		}

		return upgrade_data_list;
	}
}
