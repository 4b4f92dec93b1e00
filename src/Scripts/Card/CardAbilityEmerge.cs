/*
 * Adds nothing to CardAbilityBase beyond its phase.
 */
using System.Collections;


public class CardAbilityEmerge : CardAbilityBase
{
	public CardAbilityEmerge(IDictionary data) : base(data)
	{
	}
}
