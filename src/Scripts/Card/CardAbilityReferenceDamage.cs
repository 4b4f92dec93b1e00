/*
 * Turns a damage ability into level-specific numbers: amounts for the all, tower and troop
 * buckets, plus range and target type. get_display_values_table stores each value that has data
 * under a bracketed placeholder key. get_upgrade_data compares two wrappers at different levels
 * and lists the amounts that change. It does so only for performer-targeted damage and for damage
 * in the deathrattle-done phase.
 */
using System.Collections.Generic;
using UnityEngine;


public class CardAbilityReferenceDamage : CardAbilityReferenceBase
{
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL = "[DAMAGE_AMOUNT_ALL]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER = "[DAMAGE_AMOUNT_TOWER]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP = "[DAMAGE_AMOUNT_TROOP]";
	private const string DISPLAY_VALUE_KEY_DAMAGE_RANGE = "[DAMAGE_RANGE]";

	private CardAbilityDamage m_ability_damage = null;

	/// <summary>
	/// Every getter below goes through this cached cast, so all of them require the wrapped ability
	/// to be a CardAbilityDamage.
	/// </summary>
	public CardAbilityDamage AbilityDamage
	{
		get 
		{
			if (m_ability_damage == null) 
			{
				m_ability_damage = CardAbilityBase as CardAbilityDamage;
			}
			return m_ability_damage;
		}
	}

	/// <summary>
	/// Level - 1 picks the entry: Level 3 with DamageAmountAll [10, 15, 20] asks get_clamped_entry
	/// for index 2.
	/// </summary>
	public int DamageAmountAll
	{
		get { return ListHelper.get_clamped_entry(AbilityDamage.DamageAmountAll, Level - 1); }
	}

	public int DamageAmountTroop
	{
		get { return ListHelper.get_clamped_entry(AbilityDamage.DamageAmountTroop, Level - 1); }
	}

	public int DamageAmountTower
	{
		get { return ListHelper.get_clamped_entry(AbilityDamage.DamageAmountTower, Level - 1); }
	}

	/// <summary>
	/// True only for a non-null, non-empty array. The display and upgrade code check this before
	/// reading the matching amount.
	/// </summary>
	public bool HasValidDamageAmountAll
	{
		get { return AbilityDamage.DamageAmountAll != null && AbilityDamage.DamageAmountAll.Length > 0; }
	}

	public bool HasValidDamageAmountTower
	{
		get { return AbilityDamage.DamageAmountTower != null && AbilityDamage.DamageAmountTower.Length > 0; }
	}

	public bool HasValidDamageAmountTroop
	{
		get { return AbilityDamage.DamageAmountTroop != null && AbilityDamage.DamageAmountTroop.Length > 0; }
	}

	public int Range
	{
		get { return ListHelper.get_clamped_entry(AbilityDamage.Range, Level - 1); }
	}

	/// <summary>
	/// Read straight from the ability rather than per level, because the ability stores a single
	/// value.
	/// </summary>
	public TargetType TargetType
	{
		get { return AbilityDamage.TargetType; }
	}

	public CardAbilityReferenceDamage(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		// Replace value if has valid value
		if (HasValidDamageAmountAll) 
		{
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();
		}

		if (HasValidDamageAmountTower) 
		{
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
		}

		if (HasValidDamageAmountTroop) 
		{
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
		}

		if (AbilityDamage.Range != null) 
		{
			display_values_table[DISPLAY_VALUE_KEY_DAMAGE_RANGE] = Range.ToString();
		}

		return display_values_table;
	}

	/// <summary>
	/// Both arguments must be CardAbilityReferenceDamage, or the base empty list is returned. Each
	/// added entry carries a stat type, a localized name, the display key, and the old and new
	/// amounts.
	/// </summary>
	public override List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(ability_original, ability_upgraded);

		CardAbilityReferenceDamage damage_ability_original = ability_original as CardAbilityReferenceDamage;
		CardAbilityReferenceDamage damage_ability_upgraded = ability_upgraded as CardAbilityReferenceDamage;
		if (damage_ability_original == null || damage_ability_upgraded == null) 
		{
			return upgrade_data_list;
		}

		// Performer-targeted damage is reported only through the all bucket. With an original
		// amount of 5 and an upgraded amount of 7, one DamagePerformerDamageAll entry is added;
		// equal amounts add nothing.
		if (damage_ability_original.TargetType == global::TargetType.Performer && damage_ability_upgraded.TargetType == global::TargetType.Performer && damage_ability_original.DamageAmountAll != damage_ability_upgraded.DamageAmountAll)
		{
			upgrade_data_list.Add(new CardUpgradeData(CardStatType.DamagePerformerDamageAll, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_PREFORMER_DAMAGE_ALL", false), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL, damage_ability_original.DamageAmountAll, damage_ability_upgraded.DamageAmountAll));
		}

		// In the deathrattle-done phase each of the three buckets is reported on its own. A bucket
		// is reported when its HasValid check holds and the two wrappers' amounts differ.
		if (damage_ability_original.Phase == PhaseType.UnitDeathrattleDone && damage_ability_upgraded.Phase == PhaseType.UnitDeathrattleDone)
		{
			if (HasValidDamageAmountAll && damage_ability_original.DamageAmountAll != damage_ability_upgraded.DamageAmountAll)
			{
				upgrade_data_list.Add(new CardUpgradeData(CardStatType.DamageDeathRattleDamageAll, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DEATH_RATTLE_DAMAGE_ALL", false), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL, damage_ability_original.DamageAmountAll, damage_ability_upgraded.DamageAmountAll));
			}

			if (HasValidDamageAmountTower && damage_ability_original.DamageAmountTower != damage_ability_upgraded.DamageAmountTower)
			{
				upgrade_data_list.Add(new CardUpgradeData(CardStatType.DamageDeathRattleDamageTower, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DEATH_RATTLE_DAMAGE_TOWER", false), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER, damage_ability_original.DamageAmountTower, damage_ability_upgraded.DamageAmountTower));
			}

			if (HasValidDamageAmountTroop && damage_ability_original.DamageAmountTroop != damage_ability_upgraded.DamageAmountTroop)
			{
				upgrade_data_list.Add(new CardUpgradeData(CardStatType.DamageDeathRattleDamageTroop, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DEATH_RATTLE_DAMAGE_TROOP", false), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP, damage_ability_original.DamageAmountTroop, damage_ability_upgraded.DamageAmountTroop));
			}
		}

		return upgrade_data_list;
	}
}
