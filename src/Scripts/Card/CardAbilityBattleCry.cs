/*
 * Holds no data beyond the phase read by CardAbilityBase.
 */
using System.Collections;

public class CardAbilityBattleCry : CardAbilityBase
{
	public CardAbilityBattleCry(IDictionary data) : base(data)
	{
	}
}
