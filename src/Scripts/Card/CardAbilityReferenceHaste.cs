/// <summary>
/// A unit's haste ability at one level (a flag ability: it has no per-level values).
/// </summary>
public class CardAbilityReferenceHaste : CardAbilityReferenceBase
{
	public CardAbilityReferenceHaste(int level, CardAbilityBase ability) : base(level)
	{
	}
}
