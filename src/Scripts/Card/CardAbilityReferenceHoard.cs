/// <summary>
/// A unit's hoard ability at one level (a flag ability: it has no per-level values).
/// </summary>
public class CardAbilityReferenceHoard : CardAbilityReferenceBase
{
	public CardAbilityReferenceHoard(int level, CardAbilityBase ability) : base(level)
	{
	}
}
