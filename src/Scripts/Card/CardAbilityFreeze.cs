/*
 * Adds no fields; only the inherited phase is read.
 */
using System.Collections;


public class CardAbilityFreeze : CardAbilityBase
{
	public CardAbilityFreeze(IDictionary data) : base(data)
	{
	}
}
