using System.Collections;

/// <summary>
/// A unit's siege ability: it attacks with a siege attack (a flag ability; the battle server applies its rules).
/// </summary>
public class CardAbilitySiege : CardAbilityBase
{
	public CardAbilitySiege(IDictionary data) : base(data)
	{
	}
}
