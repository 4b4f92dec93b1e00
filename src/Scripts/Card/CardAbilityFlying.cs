/*
 * Keeps only the phase read by the base constructor.
 */
using System.Collections;


public class CardAbilityFlying : CardAbilityBase
{
	public CardAbilityFlying(IDictionary data) : base(data)
	{
	}
}
