/*
 * Reads one level's serial damage and target count from a serial-effect ability, with the damage
 * split into all, tower and troop amounts. It writes each present value into the description's
 * placeholder table. For a card and its upgrade, it adds one row for each value that changed. Each
 * value is the array entry at Level - 1.
 */
using System.Collections.Generic;

/// <summary>
/// A unit's serial effect at one level: how many targets it hits one after another and the damage of each hit.
/// </summary>
public class CardAbilityReferenceSerialEffect : CardAbilityReferenceBase
{
	/// <summary>
	/// These are placeholders in the description text that get_display_values_table replaces with
	/// this level's numbers.
	/// </summary>
	private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL = "[SERIAL_DAMAGE_AMOUNT_ALL]";
	private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER = "[SERIAL_DAMAGE_AMOUNT_TOWER]";
	private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP = "[SERIAL_DAMAGE_AMOUNT_TROOP]";
	private const string DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT = "[SERIAL_TARGET_COUNT]";

	/// <summary>
	/// Holds the base ability cast to the serial-effect type. An as-cast of another type leaves it
	/// null, so the getter tries again on the next read.
	/// </summary>
	private CardAbilitySerialEffect m_ability_serial_effect = null;

	public CardAbilitySerialEffect AbilitySerialEffect
	{
		get
		{
			if (m_ability_serial_effect == null)
			{
				m_ability_serial_effect = CardAbilityBase as CardAbilitySerialEffect;
			}
			return m_ability_serial_effect;
		}
	}

	public int DamageAmountAll
	{
		get { return ListHelper.get_clamped_entry(AbilitySerialEffect.DamageAmountAll, Level - 1); }
	}

	public int DamageAmountTower
	{
		get { return ListHelper.get_clamped_entry(AbilitySerialEffect.DamageAmountTower, Level - 1); }
	}

	public int DamageAmountTroop
	{
		get { return ListHelper.get_clamped_entry(AbilitySerialEffect.DamageAmountTroop, Level - 1); }
	}

	public int TargetCount
	{
		get { return ListHelper.get_clamped_entry(AbilitySerialEffect.TargetCount, Level - 1); }
	}

	/// <summary>
	/// A damage kind counts as present only when its array is non-null and non-empty. The three
	/// kinds are checked independently, so a card may show just its tower damage.
	/// </summary>
	public bool HasValidDamageAmountAll
	{
		get { return AbilitySerialEffect.DamageAmountAll != null && AbilitySerialEffect.DamageAmountAll.Length > 0; }
	}

	public bool HasValidDamageAmountTower
	{
		get { return AbilitySerialEffect.DamageAmountTower != null && AbilitySerialEffect.DamageAmountTower.Length > 0; }
	}

	public bool HasValidDamageAmountTroop
	{
		get { return AbilitySerialEffect.DamageAmountTroop != null && AbilitySerialEffect.DamageAmountTroop.Length > 0; }
	}

	public CardAbilityReferenceSerialEffect(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		if (HasValidDamageAmountAll)
		{
			display_values_table[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();
		}

		if (HasValidDamageAmountTower)
		{
			display_values_table[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
		}

		if (HasValidDamageAmountTroop)
		{
			display_values_table[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
		}

		// The target count is checked for null only, not for having entries.
		if (AbilitySerialEffect.TargetCount != null)
		{
			display_values_table[DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT] = TargetCount.ToString();
		}

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(ability_original, ability_upgraded);

		CardAbilityReferenceSerialEffect serial_original = ability_original as CardAbilityReferenceSerialEffect;
		CardAbilityReferenceSerialEffect serial_upgraded = ability_upgraded as CardAbilityReferenceSerialEffect;
		// If either side is another ability type, the comparison ends with only the base rows.
		if (serial_original == null || serial_upgraded == null)
		{
			return upgrade_data_list;
		}

		// The presence checks read this instance's arrays, which CardUpgradeData.create makes the
		// original's, while the compared values come from both sides. For example, troop damage of
		// 4 then 6 adds a row reading 4 to 6.
		if (HasValidDamageAmountAll && serial_original.DamageAmountAll != serial_upgraded.DamageAmountAll)
		{
			upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialDamageAll, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_ALL", false), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL, serial_original.DamageAmountAll, serial_upgraded.DamageAmountAll));
		}

		if (HasValidDamageAmountTower && serial_original.DamageAmountTower != serial_upgraded.DamageAmountTower)
		{
			upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialDamageTower, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_TOWER", false), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER, serial_original.DamageAmountTower, serial_upgraded.DamageAmountTower));
		}

		if (HasValidDamageAmountTroop && serial_original.DamageAmountTroop != serial_upgraded.DamageAmountTroop)
		{
			upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialDamageTroop, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_TROOP", false), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP, serial_original.DamageAmountTroop, serial_upgraded.DamageAmountTroop));
		}

		// The target count row has no presence check and is added whenever the two levels' counts
		// differ, for example 2 targets becoming 3.
		if (serial_original.TargetCount != serial_upgraded.TargetCount)
		{
			upgrade_data_list.Add(new CardUpgradeData(CardStatType.SerialTargetCount, Localization.Get("DISPLAY_NAME_STAT_SERIAL_TARGET_COUNT", false), DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT, serial_original.TargetCount, serial_upgraded.TargetCount));
		}

		return upgrade_data_list;
	}
}
