/// <summary>
/// A unit's siege ability at one level (a flag ability: it has no per-level values).
/// </summary>
public class CardAbilityReferenceSiege : CardAbilityReferenceBase
{
	public CardAbilityReferenceSiege(int level, CardAbilityBase ability) : base(level)
	{
	}
}
