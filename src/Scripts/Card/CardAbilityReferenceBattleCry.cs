/*
 * Wraps a battle cry ability at a card level; its display table is the base one, unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardAbilityReferenceBattleCry : CardAbilityReferenceBase
{
	private CardAbilityBattleCry m_ability_battle_cry = null;

	public CardAbilityBattleCry AbilityBattleCry
	{
		get 
		{
			// The cast is cached on its first success; a null result is retried on each later
			// access.
			if (m_ability_battle_cry == null) 
			{
				m_ability_battle_cry = CardAbilityBase as CardAbilityBattleCry;
			}
			return m_ability_battle_cry;
		}
	}

	public CardAbilityReferenceBattleCry(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		return display_values_table;
	}
}
