/*
 * Exposes a critical strike ability's damage scale and added damage at the wrapper's level, each
 * taken from the ability's per-level arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardAbilityReferenceCriticalStrike : CardAbilityReferenceBase
{
	public const string DISPLAY_VALUE_KEY_CRITICAL_STRIKE_BONUS_DAMAGE_ALL = "[CRITICAL_STRIKE_BONUS_DAMAGE_ALL]";
	public const string DISPLAY_VALUE_KEY_CRITICAL_STRIKE_BONUS_DAMAGE_TOWER = "[CRITICAL_STRIKE_BONUS_DAMAGE_TOWER]";
	public const string DISPLAY_VALUE_KEY_CRITICAL_STRIKE_BONUS_DAMAGE_TROOPS = "[CRITICAL_STRIKE_BONUS_DAMAGE_TROOPS]";

	private CardAbilityCriticalStrike m_ability_critical_strike = null;

	public CardAbilityCriticalStrike AbilityCriticalStrike
	{
		get 
		{
			if (m_ability_critical_strike == null) 
			{
				m_ability_critical_strike = CardAbilityBase as CardAbilityCriticalStrike;
			}
			return m_ability_critical_strike;
		}
	}

	/// <summary>
	/// Level 2 asks get_clamped_entry for index 1 of DamageScale. Both getters read through
	/// AbilityCriticalStrike, so they need CardAbilityBase to be a CardAbilityCriticalStrike.
	/// </summary>
	public float DamageScale
	{
		get { return ListHelper.get_clamped_entry(AbilityCriticalStrike.DamageScale, Level - 1); }
	}

	public int DamageAdded
	{
		get { return ListHelper.get_clamped_entry(AbilityCriticalStrike.DamageAdded, Level - 1); }
	}

	public CardAbilityReferenceCriticalStrike(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();
		return display_values_table;
	}
}
