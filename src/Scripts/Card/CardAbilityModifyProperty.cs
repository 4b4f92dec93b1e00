/*
 * Reads a per-level duration from the top level, and per-level attack damage and move count from
 * the "properties" sub-dictionary.
 */
using System.Collections;


public class CardAbilityModifyProperty : CardAbilityBase
{
	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_DURATION = "duration";
	private const string KEY_MOVE_COUNT = "move_count";
	private const string KEY_PROPERTIES = "properties";

	public int[] AttackDamage { get; private set; }
	public int[] Duration { get; private set; }
	public int[] MoveCount { get; private set; }

	public CardAbilityModifyProperty(IDictionary data) : base(data)
	{
		// Duration is read only when properties is present. If properties is not a dictionary,
		// Duration is set but the other two arrays stay null.
		if (DictHelper.contains_all_keys(data, KEY_PROPERTIES) == false)
		{
			return;
		}

		this.Duration = ListHelper.to_array_int(data[KEY_DURATION] as IList);

		IDictionary properties = data[KEY_PROPERTIES] as IDictionary;
		if (properties == null) 
		{
			return;
		}

		this.AttackDamage = ListHelper.to_array_int(properties[KEY_ATTACK_DAMAGE] as IList);
		this.MoveCount = ListHelper.to_array_int(properties[KEY_MOVE_COUNT] as IList);
	}
}
