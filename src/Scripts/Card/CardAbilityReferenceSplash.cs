using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit's splash at one level: the range around its target that its attack also hits (the row only, or all around),
/// and the share of the attack's damage the splash deals.
/// </summary>
public class CardAbilityReferenceSplash : CardAbilityReferenceBase
{
	private const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_PERCENT = "[SPLASH_DAMAGE_PERCENT]";
	private const string DISPLAY_VALUE_KEY_SPLASH_RANGE = "[SPLASH_RANGE]";

	private CardAbilitySplash m_ability_splash = null;

	public CardAbilitySplash AbilitySplash
	{
		get
		{
			if (m_ability_splash == null)
			{
				m_ability_splash = CardAbilityBase as CardAbilitySplash;
			}
			return m_ability_splash;
		}
	}

	public int Range
	{
		get { return ListHelper.get_clamped_entry(AbilitySplash.Range, Level - 1); }
	}

	public bool TargetRowOnly
	{
		get { return AbilitySplash.TargetRowOnly; }
	}

	public CardAbilityReferenceSplash(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		if (AbilitySplash.Range != null)
		{
			display_values_table[DISPLAY_VALUE_KEY_SPLASH_RANGE] = Range.ToString();
		}
		display_values_table[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_PERCENT] = Mathf.RoundToInt(AbilitySplash.DamageFactor * 100.0f).ToString();

		return display_values_table;
	}
}
