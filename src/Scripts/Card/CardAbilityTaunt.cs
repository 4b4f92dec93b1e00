using System.Collections;

/// <summary>
/// A unit's taunt: enemies within its range ("range" by level) must attack it first.
/// </summary>
public class CardAbilityTaunt : CardAbilityBase
{
	private const string KEY_RANGE = "range";

	public int[] Range { get; private set; }

	public CardAbilityTaunt(IDictionary data) : base(data)
	{
		if (DictHelper.contains_all_keys(data, KEY_RANGE) == false)
		{
			return;
		}

		this.Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
	}
}
