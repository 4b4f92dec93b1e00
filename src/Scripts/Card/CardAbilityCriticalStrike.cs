/*
 * Reads per-level critical-hit numbers from the "settings" sub-dictionary: an int array of added
 * damage and a float array of damage scale.
 */
using System.Collections;

public class CardAbilityCriticalStrike : CardAbilityBase
{
	private const string KEY_DAMAGE_ADD = "damage_add";
	private const string KEY_DAMAGE_SCALE = "damage_scale";
	private const string KEY_SETTINGS = "settings";

	public float[] DamageScale { get; private set; }
	public int[] DamageAdded { get; private set; }

	public CardAbilityCriticalStrike(IDictionary data) : base(data)
	{
		// If the settings key is missing, or its value is not a dictionary, both arrays stay null.
		if (DictHelper.contains_all_keys(data, KEY_SETTINGS) == false)
		{
			return;
		}

		IDictionary settings = data[KEY_SETTINGS] as IDictionary;
		if (settings == null) 
		{
			return;
		}

		this.DamageAdded = ListHelper.to_array_int(settings[KEY_DAMAGE_ADD] as IList);
		this.DamageScale = ListHelper.to_array_float(settings[KEY_DAMAGE_SCALE] as IList);
	}
}
