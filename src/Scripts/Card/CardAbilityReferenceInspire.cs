/*
 * Exposes the inspire values at this reference's level and adds them to the card's display values.
 * Each value is read from the ability's per-level lists, with Level counted from 1 and list
 * indexes from 0.
 */
using System.Collections.Generic;

/// <summary>
/// A unit's inspire at one level: the attack bonus it gives the allies within its range.
/// </summary>
public class CardAbilityReferenceInspire : CardAbilityReferenceBase
{
	private const string DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE = "[INSPIRE_ATTACK_DAMAGE]";
	private const string DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE_BONUS = "[INSPIRE_ATTACK_DAMAGE_BONUS]";
	private const string DISPLAY_VALUE_KEY_INSPIRE_RANGE = "[INSPIRE_RANGE]";

	private CardAbilityInspire m_ability_inspire = null;

	public CardAbilityInspire AbilityInspire
	{
		get
		{
			if (m_ability_inspire == null)
			{
				// The cast is cached once it succeeds; if the base ability is not a
				// CardAbilityInspire, the field stays null and the cast is retried on the next
				// read.
				m_ability_inspire = CardAbilityBase as CardAbilityInspire;
			}
			return m_ability_inspire;
		}
	}

	public int AttackDamage
	{
		// Level 1 reads index 0 and level 3 reads index 2.
		get { return ListHelper.get_clamped_entry(AbilityInspire.AttackDamage, Level - 1); }
	}

	public int AttackDamageBonus
	{
		get { return ListHelper.get_clamped_entry(AbilityInspire.AttackDamageBonus, Level - 1); }
	}

	public int Range
	{
		get { return ListHelper.get_clamped_entry(AbilityInspire.Range, Level - 1); }
	}

	public CardAbilityReferenceInspire(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		// A list the ability lacks leaves its placeholder out of the table rather than giving it a
		// value.
		if (AbilityInspire.AttackDamage != null)
		{
			display_values_table[DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE] = AttackDamage.ToString();
		}

		if (AbilityInspire.AttackDamageBonus != null)
		{
			display_values_table[DISPLAY_VALUE_KEY_INSPIRE_ATTACK_DAMAGE_BONUS] = AttackDamageBonus.ToString();
		}

		if (AbilityInspire.Range != null)
		{
			display_values_table[DISPLAY_VALUE_KEY_INSPIRE_RANGE] = Range.ToString();
		}

		return display_values_table;
	}
}
