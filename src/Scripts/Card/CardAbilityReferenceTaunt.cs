/*
 * Gives the taunt range for one level, which is the ability's range entry at Level - 1. It adds
 * the range to the description's placeholder table when the ability has a range array.
 */
using System.Collections.Generic;

/// <summary>
/// A unit's taunt at one level: the range within which enemies must attack it.
/// </summary>
public class CardAbilityReferenceTaunt : CardAbilityReferenceBase
{
	private const string DISPLAY_VALUE_KEY_TAUNT_RANGE = "[TAUNT_RANGE]";

	/// <summary>
	/// The as-cast leaves this null for another ability type, and the getter then casts again on
	/// each read.
	/// </summary>
	private CardAbilityTaunt m_ability_taunt = null;

	public CardAbilityTaunt AbilityTaunt
	{
		get
		{
			if (m_ability_taunt == null)
			{
				m_ability_taunt = CardAbilityBase as CardAbilityTaunt;
			}
			return m_ability_taunt;
		}
	}

	public int TauntRange
	{
		get { return ListHelper.get_clamped_entry(AbilityTaunt.Range, Level - 1); }
	}

	public CardAbilityReferenceTaunt(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		if (AbilityTaunt.Range != null)
		{
			display_values_table[DISPLAY_VALUE_KEY_TAUNT_RANGE] = TauntRange.ToString();
		}

		return display_values_table;
	}
}
