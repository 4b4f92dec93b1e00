/// <summary>
/// A unit's freeze ability at one level (a flag ability: it has no per-level values).
/// </summary>
public class CardAbilityReferenceFreeze : CardAbilityReferenceBase
{
	public CardAbilityReferenceFreeze(int level, CardAbilityBase ability) : base(level)
	{
	}
}
