/*
 * Exposes an enrage ability's attack damage at the wrapper's level and writes it into the display
 * table under one placeholder key. It reports the value as an upgrade entry when two levels
 * differ.
 */
using System.Collections.Generic;
using UnityEngine;


public class CardAbilityReferenceEnrage : CardAbilityReferenceBase
{
	private const string DISPLAY_VALUE_KEY_ENRAGE_ATTACK_DAMAGE_BONUS = "[ENRAGE_ATTACK_DAMAGE_BONUS]";

	private CardAbilityEnrage m_ability_enrage = null;

	public CardAbilityEnrage AbilityEnrage
	{
		get 
		{
			if (m_ability_enrage == null) 
			{
				m_ability_enrage = CardAbilityBase as CardAbilityEnrage;
			}
			return m_ability_enrage;
		}
	}

	/// <summary>
	/// Level - 1 indexes AttackDamage: Level 1 with [2, 4, 6] asks get_clamped_entry for index 0.
	/// </summary>
	public int AttackDamage
	{
		get { return ListHelper.get_clamped_entry(AbilityEnrage.AttackDamage, Level - 1); }
	}

	public CardAbilityReferenceEnrage(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		// Replace value if has valid value
		if (AbilityEnrage.AttackDamage != null) 
		{
			// Written only when the array exists; otherwise the key is absent from the table.
			display_values_table[DISPLAY_VALUE_KEY_ENRAGE_ATTACK_DAMAGE_BONUS] = AttackDamage.ToString();
		}

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(ability_original, ability_upgraded);

		CardAbilityReferenceEnrage enrage_ability_original = ability_original as CardAbilityReferenceEnrage;
		CardAbilityReferenceEnrage enrage_ability_upgraded = ability_upgraded as CardAbilityReferenceEnrage;
		// If either argument is another wrapper type, the base empty list is returned.
		if (enrage_ability_original == null || enrage_ability_upgraded == null) 
		{
			return upgrade_data_list;
		}

		// Compares the level values, not the arrays. An original at Level 1 reading 2 and an
		// upgraded wrapper at Level 2 reading 4 differ, so one EnrageAttackDamage entry with 2 and
		// 4 is added.
		if (enrage_ability_original.AttackDamage != enrage_ability_upgraded.AttackDamage)
		{
			upgrade_data_list.Add(new CardUpgradeData(CardStatType.EnrageAttackDamage, Localization.Get("DISPLAY_NAME_STAT_ENRAGE_ATTACK_DAMAGE_BONUS", false), DISPLAY_VALUE_KEY_ENRAGE_ATTACK_DAMAGE_BONUS, enrage_ability_original.AttackDamage, enrage_ability_upgraded.AttackDamage));
		}
		return upgrade_data_list;
	}
}
