/*
 * Reads one level's attack change, move count change and duration from a modify-property ability,
 * and fills the description's placeholder table with them. When a card is compared with its
 * upgrade, it reports a changed attack change as a buff row or a debuff row. Each per-level value
 * is the ability's array entry at Level - 1, so level 1 reads index 0.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A unit's property modification at one level: the attack change (positive a buff, negative a debuff), the move count
/// change and how many turns it lasts.
/// </summary>
public class CardAbilityReferenceModifyProperty : CardAbilityReferenceBase
{
	private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE = "[MODIFY_AMOUNT_ATTACK_DAMAGE]";
	private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_DURATION = "[MODIFY_AMOUNT_DURATION]";
	private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_MOVE_RANGE = "[MODIFY_AMOUNT_MOVE_RANGE]";

	/// <summary>
	/// Caches the base ability cast to the modify-property type. The as-cast leaves it null when
	/// the ability is of another type, and the getter then retries the cast on every read.
	/// </summary>
	private CardAbilityModifyProperty m_ability_modify_property = null;

	public CardAbilityModifyProperty AbilityModifyProperty
	{
		get
		{
			if (m_ability_modify_property == null)
			{
				m_ability_modify_property = CardAbilityBase as CardAbilityModifyProperty;
			}
			return m_ability_modify_property;
		}
	}

	public int AttackDamage
	{
		get { return ListHelper.get_clamped_entry(AbilityModifyProperty.AttackDamage, Level - 1); }
	}

	public int Duration
	{
		get { return ListHelper.get_clamped_entry(AbilityModifyProperty.Duration, Level - 1); }
	}

	public int MoveCount
	{
		get { return ListHelper.get_clamped_entry(AbilityModifyProperty.MoveCount, Level - 1); }
	}

	/// <summary>
	/// True only when the attack array exists and holds an entry, so an empty array adds neither a
	/// placeholder nor an upgrade row.
	/// </summary>
	public bool HasValidAttackDamage
	{
		get { return AbilityModifyProperty.AttackDamage != null && AbilityModifyProperty.AttackDamage.Length > 0; }
	}

	public bool HasValidMoveCount
	{
		get { return AbilityModifyProperty.MoveCount != null && AbilityModifyProperty.MoveCount.Length > 0; }
	}

	public CardAbilityReferenceModifyProperty(int level, CardAbilityBase ability) : base(level)
	{
	}

	public override Dictionary<string, string> get_display_values_table()
	{
		Dictionary<string, string> display_values_table = base.get_display_values_table();

		if (HasValidAttackDamage)
		{
			// Only the size is shown: +3 and -3 both render as "3", and the description text
			// carries the buff or debuff wording.
			display_values_table[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE] = Math.Abs(AttackDamage).ToString();
		}

		if (HasValidMoveCount)
		{
			display_values_table[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_MOVE_RANGE] = MoveCount.ToString();
		}

		if (AbilityModifyProperty.Duration != null)
		{
			display_values_table[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_DURATION] = Duration.ToString();
		}

		return display_values_table;
	}

	public override List<CardUpgradeData> get_upgrade_data(CardAbilityReferenceBase ability_original, CardAbilityReferenceBase ability_upgraded)
	{
		List<CardUpgradeData> upgrade_data_list = base.get_upgrade_data(ability_original, ability_upgraded);

		CardAbilityReferenceModifyProperty modify_original = ability_original as CardAbilityReferenceModifyProperty;
		CardAbilityReferenceModifyProperty modify_upgraded = ability_upgraded as CardAbilityReferenceModifyProperty;
		// The attack check reads the arrays of the instance this is called on, which
		// CardUpgradeData.create makes the original.
		if (modify_original == null || modify_upgraded == null || !HasValidAttackDamage)
		{
			return upgrade_data_list;
		}

		if (modify_original.AttackDamage != modify_upgraded.AttackDamage)
		{
			// The sign of the upgraded value picks the row: an original of -2 and an upgraded -3
			// give a debuff row reading 2 to 3.
			bool is_debuff = modify_upgraded.AttackDamage < 0;
			CardStatType stat_type = is_debuff ? CardStatType.ModifyAttackDamageDebuff : CardStatType.ModifyAttackDamageBuff;
			string name = Localization.Get(is_debuff ? "DISPLAY_NAME_STAT_MODIFY_ATTACK_DAMAGE_DEBUFF" : "DISPLAY_NAME_STAT_MODIFY_ATTACK_DAMAGE_BUFF", false);
			upgrade_data_list.Add(new CardUpgradeData(stat_type, name, DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE, Math.Abs(modify_original.AttackDamage), Math.Abs(modify_upgraded.AttackDamage)));
		}
		return upgrade_data_list;
	}
}
