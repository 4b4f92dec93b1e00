/// <summary>
/// A unit's mana gain ability at one level (a flag ability: it has no per-level values).
/// </summary>
public class CardAbilityReferenceManaGain : CardAbilityReferenceBase
{
	public CardAbilityReferenceManaGain(int level, CardAbilityBase ability) : base(level)
	{
	}
}
