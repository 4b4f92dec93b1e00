/*
 * Reads a per-level range from the top level. It also reads per-level attack damage and attack
 * damage bonus arrays from the settings of the first entry in the "effects" list.
 */
using System.Collections;

public class CardAbilityInspire : CardAbilityBase
{
	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_ATTACK_DAMAGE_BONUS = "attack_damage_bonus";
	private const string KEY_EFFECTS = "effects";
	private const string KEY_RANGE = "range";
	private const string KEY_SETTINGS = "settings";

	public int[] AttackDamage { get; private set; }
	public int[] AttackDamageBonus { get; private set; }
	public int[] Range { get; private set; }

	public CardAbilityInspire(IDictionary data) : base(data)
	{
		// Both effects and range must be present before anything is read, so if either is missing
		// all three arrays stay null.
		if (DictHelper.contains_all_keys(data, KEY_EFFECTS, KEY_RANGE) == false)
		{
			return;
		}

		this.Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);

		IList effects = data[KEY_EFFECTS] as IList;
		if (effects == null)
		{
			return;
		}

		// Only effects[0] is read; later effects in the list are ignored.
		IDictionary effect = effects[0] as IDictionary;
		if (effect == null)
		{
			return;
		}

		IDictionary settings = effect[KEY_SETTINGS] as IDictionary;
		if (settings == null)
		{
			return;
		}

		this.AttackDamage = ListHelper.to_array_int(settings[KEY_ATTACK_DAMAGE] as IList);
		this.AttackDamageBonus = ListHelper.to_array_int(settings[KEY_ATTACK_DAMAGE_BONUS] as IList);
	}
}
