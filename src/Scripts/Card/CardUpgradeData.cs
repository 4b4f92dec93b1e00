/*
 * Holds one stat that differs between a card and its upgrade, with both values, its display name
 * and the placeholder key it belongs to. create builds the full list: it compares a unit's HP and
 * attack, then asks each ability pair, or each spell effect pair, for its own rows.
 */
using System.Collections.Generic;

/// <summary>
/// One stat of a card that changes when the card is upgraded: its value before and after, with its display name.
/// </summary>
public class CardUpgradeData
{
	#region Constants
	private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_ALL = "[ATTACK_DAMAGE_AMOUNT_ALL]";
	private const string DISPLAY_VALUE_KEY_HP = "[HP]";
	#endregion

	#region Properties
	public int Amount { get; private set; }
	public int AmountUpgraded { get; private set; }
	public string AttributeName { get; private set; }
	public string DisplayValueKey { get; private set; }
	public CardStatType StatType { get; private set; }
	#endregion

	#region Constructors
	public CardUpgradeData(CardStatType stat_type, string attribute_name, string display_value_key, int amount, int amount_upgraded)
	{
		StatType = stat_type;
		AttributeName = attribute_name;
		DisplayValueKey = display_value_key;
		Amount = amount;
		AmountUpgraded = amount_upgraded;
	}
	#endregion

	#region Statics
	/// <summary>
	/// The stats that differ between a card and its upgraded self: a unit's HP and attack, then what its abilities change;
	/// a spell's or tower's effects.
	/// </summary>
	public static List<CardUpgradeData> create(CardReferenceBase card_original, CardReferenceBase card_upgraded)
	{
		List<CardUpgradeData> upgrade_data_list = new List<CardUpgradeData>();
		// Cards with different base IDs are not one card at two levels, so they yield an empty
		// list.
		if (card_original == null || card_upgraded == null || card_original.BaseID != card_upgraded.BaseID)
		{
			return upgrade_data_list;
		}

		CardReferenceUnit unit_original = card_original as CardReferenceUnit;
		CardReferenceUnit unit_upgraded = card_upgraded as CardReferenceUnit;
		if (unit_original != null && unit_upgraded != null)
		{
			if (unit_original.HP != unit_upgraded.HP)
			{
				upgrade_data_list.Add(new CardUpgradeData(CardStatType.HP, Localization.Get("DISPLAY_NAME_STAT_HP"), DISPLAY_VALUE_KEY_HP, unit_original.HP, unit_upgraded.HP));
			}

			if (unit_original.AttackDamageAll != unit_upgraded.AttackDamageAll)
			{
				upgrade_data_list.Add(new CardUpgradeData(CardStatType.AttackDamageAll, Localization.Get("DISPLAY_NAME_STAT_ATTACK_DAMAGE"), DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_ALL, unit_original.AttackDamageAll, unit_upgraded.AttackDamageAll));
			}

			List<CardAbilityReferenceBase> abilities_original = unit_original.Abilities;
			List<CardAbilityReferenceBase> abilities_upgraded = unit_upgraded.Abilities;
			// Abilities are paired by position and only up to the shorter list: 3 original and 2
			// upgraded abilities compare indices 0 and 1.
			for (int i = 0; i < abilities_original.Count && i < abilities_upgraded.Count; ++i)
			{
				// The call runs on the original ability, so its presence checks use the original's
				// data.
				upgrade_data_list.AddRange(abilities_original[i].get_upgrade_data(abilities_original[i], abilities_upgraded[i]));
			}
			// Returning here keeps a unit pair out of the spell branch.
			return upgrade_data_list;
		}

		CardReferenceSpell spell_original = card_original as CardReferenceSpell;
		CardReferenceSpell spell_upgraded = card_upgraded as CardReferenceSpell;
		if (spell_original != null && spell_upgraded != null)
		{
			List<CardEffectReferenceBase> effects_original = spell_original.Effects;
			List<CardEffectReferenceBase> effects_upgraded = spell_upgraded.Effects;
			for (int i = 0; i < effects_original.Count && i < effects_upgraded.Count; ++i)
			{
				upgrade_data_list.AddRange(effects_original[i].get_upgrade_data(effects_original[i], effects_upgraded[i]));
			}
		}
		// A pair that is neither two units nor two spells yields an empty list.
		return upgrade_data_list;
	}
	#endregion
}
