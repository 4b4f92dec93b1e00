/*
 * Parses a serial-effect entry into per-level target counts and a damage_amount object, which is
 * split into all, tower and troop arrays.
 */
using System.Collections;

/// <summary>
/// A unit's serial effect: damage dealt to several targets one after another ("damage_amount", "target_count" by level).
/// </summary>
public class CardAbilitySerialEffect : CardAbilityBase
{
	private const string KEY_ALL = "all";
	private const string KEY_DAMAGE_AMOUNT = "damage_amount";
	private const string KEY_TARGET_COUNT = "target_count";
	private const string KEY_TOWER = "tower";
	private const string KEY_TROOP = "troop";

	public int[] DamageAmountAll { get; private set; }
	public int[] DamageAmountTower { get; private set; }
	public int[] DamageAmountTroop { get; private set; }
	public int[] TargetCount { get; private set; }

	public CardAbilitySerialEffect(IDictionary data) : base(data)
	{
		// If either key is missing, all four arrays stay null, and the reference class then shows
		// none of these values.
		if (DictHelper.contains_all_keys(data, KEY_DAMAGE_AMOUNT, KEY_TARGET_COUNT) == false)
		{
			return;
		}

		this.TargetCount = ListHelper.to_array_int(data[KEY_TARGET_COUNT] as IList);

		// Target counts are already set at this point, so a damage_amount that is not an object
		// keeps them while the damage arrays stay null.
		IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;
		if (damage_amount == null)
		{
			return;
		}

		this.DamageAmountAll = ListHelper.to_serial_damage_array(damage_amount[KEY_ALL] as IList);
		this.DamageAmountTower = ListHelper.to_serial_damage_array(damage_amount[KEY_TOWER] as IList);
		this.DamageAmountTroop = ListHelper.to_serial_damage_array(damage_amount[KEY_TROOP] as IList);
	}
}
