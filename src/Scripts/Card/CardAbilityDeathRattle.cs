/*
 * Carries only the phase from CardAbilityBase and adds no fields.
 */
using System.Collections;


public class CardAbilityDeathRattle : CardAbilityBase
{
	public CardAbilityDeathRattle(IDictionary data) : base(data)
	{
	}
}
