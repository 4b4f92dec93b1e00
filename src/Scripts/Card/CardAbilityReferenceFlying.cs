/*
 * Wraps a flying ability at a card level and adds no display values of its own.
 */
using System.Collections.Generic;
using UnityEngine;


public class CardAbilityReferenceFlying : CardAbilityReferenceBase
{
	private CardAbilityFlying m_ability_flying = null;

	public CardAbilityFlying AbilityFlying
	{
		get 
		{
			// The successful cast is cached; while the cast yields null it is retried on every
			// access.
			if (m_ability_flying == null) 
			{
				m_ability_flying = CardAbilityBase as CardAbilityFlying;
			}
			return m_ability_flying;
		}
	}

	public CardAbilityReferenceFlying(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		return display_values_table;
	}
}
