/*
 * Holds nothing but the phase set in CardAbilityBase.
 */
using System.Collections;


public class CardAbilityHaste : CardAbilityBase
{
	public CardAbilityHaste(IDictionary data) : base(data)
	{
	}
}
