/*
 * Stores only the phase that the base constructor reads.
 */
using System.Collections;

public class CardAbilityHoard : CardAbilityBase
{
	public CardAbilityHoard(IDictionary data) : base(data)
	{
	}
}
