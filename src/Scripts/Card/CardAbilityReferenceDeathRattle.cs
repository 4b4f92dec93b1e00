/*
 * Wraps a deathrattle ability at a card level and adds nothing to the base display table.
 */
using System.Collections.Generic;
using UnityEngine;


public class CardAbilityReferenceDeathRattle : CardAbilityReferenceBase
{
	private CardAbilityDeathRattle m_ability_death_rattle = null;

	public CardAbilityDeathRattle AbilityDeathRattle
	{
		get 
		{
			// The cast is stored once it succeeds; while it yields null it is redone on each
			// access.
			if (m_ability_death_rattle == null) 
			{
				m_ability_death_rattle = CardAbilityBase as CardAbilityDeathRattle;
			}
			return m_ability_death_rattle;
		}
	}

	public CardAbilityReferenceDeathRattle(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		return display_values_table;
	}
}
