using System;
using System.Collections;

/// <summary>
/// A unit's splash: its attack also hits the tiles around the target ("range" by level, "target_row_only") for a share
/// of the attack's damage ("damage_factor").
/// </summary>
public class CardAbilitySplash : CardAbilityBase
{
	private const string KEY_DAMAGE_FACTOR = "damage_factor";
	private const string KEY_RANGE = "range";
	private const string KEY_TARGET_ROW_ONLY = "target_row_only";

	public float DamageFactor { get; private set; }
	public int[] Range { get; private set; }
	public bool TargetRowOnly { get; private set; }

	public CardAbilitySplash(IDictionary data) : base(data)
	{
		this.DamageFactor = 1.0f;
		if (DictHelper.contains_all_keys(data, KEY_RANGE) == false)
		{
			return;
		}

		this.Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
		this.TargetRowOnly = data.Contains(KEY_TARGET_ROW_ONLY) && Convert.ToBoolean(data[KEY_TARGET_ROW_ONLY]);

		float damage_factor;
		if (DictHelper.try_get_float(data, KEY_DAMAGE_FACTOR, out damage_factor, false))
		{
			this.DamageFactor = damage_factor;
		}
	}
}
