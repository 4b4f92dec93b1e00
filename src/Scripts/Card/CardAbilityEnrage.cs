/*
 * Reads a per-level attack damage array from the "settings" sub-dictionary. A missing or
 * non-dictionary settings value leaves AttackDamage null.
 */
using System.Collections;


public class CardAbilityEnrage : CardAbilityBase
{
	private const string KEY_ATTACK_DAMAGE = "attack_damage";
	private const string KEY_SETTINGS = "settings";

	public int[] AttackDamage { get; private set; }

	public CardAbilityEnrage(IDictionary data) : base(data)
	{
		if (DictHelper.contains_all_keys(data, KEY_SETTINGS) == false)
		{
			return;
		}

		IDictionary settings = data[KEY_SETTINGS] as IDictionary;
		if (settings == null) 
		{
			return;
		}

		this.AttackDamage = ListHelper.to_array_int(settings[KEY_ATTACK_DAMAGE] as IList);
	}
}
