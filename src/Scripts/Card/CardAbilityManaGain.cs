/*
 * Carries the inherited phase and no other data.
 */
using System.Collections;


public class CardAbilityManaGain : CardAbilityBase
{
	public CardAbilityManaGain(IDictionary data) : base(data)
	{
	}
}
