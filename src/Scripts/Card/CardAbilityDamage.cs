/*
 * Reads per-level damage for the all, tower and troop buckets from the "damage_amount"
 * sub-dictionary. It also reads a per-level range and a target type from the top level.
 */
using System.Collections;

public class CardAbilityDamage : CardAbilityBase
{
	private const string KEY_ALL = "all";
	private const string KEY_DAMAGE_AMOUNT = "damage_amount";
	private const string KEY_RANGE = "range";
	private const string KEY_TARGET_TYPE = "target_type";
	private const string KEY_TOWER = "tower";
	private const string KEY_TROOP = "troop";

	public int[] DamageAmountAll { get; private set; }
	public int[] DamageAmountTower { get; private set; }
	public int[] DamageAmountTroop { get; private set; }
	public int[] Range { get; private set; }
	public TargetType TargetType { get; private set; }

	public CardAbilityDamage(IDictionary data) : base(data)
	{
		// Range and TargetType are read only when damage_amount is present, so an entry without it
		// leaves all five properties at their defaults.
		if (DictHelper.contains_all_keys(data, KEY_DAMAGE_AMOUNT) == false) 
		{
			return;
		}

		this.Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
		this.TargetType = CardManager.get_target_type(data[KEY_TARGET_TYPE] as string);

		// If damage_amount exists but is not a dictionary, Range and TargetType are already set
		// while the three damage arrays stay null.
		IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;
		if (damage_amount == null)
		{
			return;
		}

		this.DamageAmountAll = ListHelper.to_array_int(damage_amount[KEY_ALL] as IList);
		this.DamageAmountTower = ListHelper.to_array_int(damage_amount[KEY_TOWER] as IList);
		this.DamageAmountTroop = ListHelper.to_array_int(damage_amount[KEY_TROOP] as IList);
	}
}
