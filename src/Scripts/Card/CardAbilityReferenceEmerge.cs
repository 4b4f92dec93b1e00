/*
 * Wraps an emerge ability at a card level and leaves the base display table as it is.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardAbilityReferenceEmerge : CardAbilityReferenceBase
{
	private CardAbilityEmerge m_ability_emerge = null;

	public CardAbilityEmerge AbilityEmerge
	{
		get 
		{
			// The cast result is kept after its first success; a null result is recomputed on each
			// access.
			if (m_ability_emerge == null) 
			{
				m_ability_emerge = CardAbilityBase as CardAbilityEmerge;
			}
			return m_ability_emerge;
		}
	}

	public CardAbilityReferenceEmerge(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		return display_values_table;
	}
}
