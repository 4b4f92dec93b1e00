/*
 * Exposes one level's values of a damage effect and turns them into display tokens and upgrade
 * rows. Amount and range getters read the effect's arrays at index Level - 1 through
 * get_clamped_entry. The HasValid checks report whether an array exists and is non-empty.
 * get_display_values_table adds a token only for amounts that pass those checks and for a range
 * array that exists. get_upgrade_data compares an original and an upgraded reference and lists
 * only the damage values that changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardEffectReferenceDamage : CardEffectReferenceBase
{
    private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL = "[DAMAGE_AMOUNT_ALL]";
    private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER = "[DAMAGE_AMOUNT_TOWER]";
    private const string DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP = "[DAMAGE_AMOUNT_TROOP]";
    private const string DISPLAY_VALUE_KEY_DAMAGE_RANGE = "[DAMAGE_RANGE]";

    public CardEffectReferenceDamage(int level, CardEffectBase effect) : base(level)
    {

    }

    #region     public

    public CardEffectDamage EffectDamage
    {
        get
        {
            // The result is cached once the cast succeeds. Before create assigns CardEffectBase,
            // or for a non-damage effect, this returns null and the getters below throw on it.
            if (m_effect_damage == null)
            {
                m_effect_damage = CardEffectBase as CardEffectDamage;
            }
            return m_effect_damage;
        }
    }

    public int DamageAmountAll
    {
        // Level is 1-based, so level 3 reads index 2.
        get { return ListHelper.get_clamped_entry(EffectDamage.DamageAmountAll, Level - 1); }
    }

    public int DamageAmountTroop
    {
        get { return ListHelper.get_clamped_entry(EffectDamage.DamageAmountTroop, Level - 1); }
    }

    public int DamageAmountTower
    {
        get { return ListHelper.get_clamped_entry(EffectDamage.DamageAmountTower, Level - 1); }
    }

    public bool HasValidDamageAmountAll
    {
        get { return EffectDamage.DamageAmountAll != null && EffectDamage.DamageAmountAll.Length > 0; }
    }

    public bool HasValidDamageAmountTower
    {
        get { return EffectDamage.DamageAmountTower != null && EffectDamage.DamageAmountTower.Length > 0; }
    }

    public bool HasValidDamageAmountTroop
    {
        get { return EffectDamage.DamageAmountTroop != null && EffectDamage.DamageAmountTroop.Length > 0; }
    }

    public PhaseType Phase
    {
        get { return EffectDamage.Phase; }
    }
    public int Range
    {
        get { return ListHelper.get_clamped_entry(EffectDamage.Range, Level - 1); }
    }

    public TargetType TargetType
    {
        get { return EffectDamage.TargetType; }
    }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> table = base.get_display_values_table();
        if (HasValidDamageAmountAll)
        {
            table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL] = DamageAmountAll.ToString();
        }
        if (HasValidDamageAmountTower)
        {
            table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
        }
        if (HasValidDamageAmountTroop)
        {
            table[DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
        }
        // The range token is added whenever the effect has a Range array.
        if (EffectDamage.Range != null)
        {
            table[DISPLAY_VALUE_KEY_DAMAGE_RANGE] = Range.ToString();
        }

        return table;
    }

    public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
    {
        List<CardUpgradeData> stats = base.get_upgrade_data(effect_original, effect_upgraded);
        CardEffectReferenceDamage original = effect_original as CardEffectReferenceDamage;
        CardEffectReferenceDamage upgrade = effect_upgraded as CardEffectReferenceDamage;
        // Both arguments must be damage references; otherwise no rows are added.
        if ((original == null)||(upgrade == null))
        {
            return stats;
        }

        // The HasValid checks read this instance's effect, while the compared values come from
        // original and upgrade.
        if (HasValidDamageAmountAll && (original.DamageAmountAll != upgrade.DamageAmountAll))
        {
            stats.Add(new CardUpgradeData(CardStatType.DamageDamageAmountAll, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DAMAGE_AMOUNT_ALL", false), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_ALL, original.DamageAmountAll, upgrade.DamageAmountAll));
        }

        // Tower and troop rows are skipped when either side equals its all amount. With all 40 and
        // tower 40 before, and all 50 and tower 50 after, only the all row is listed.
        if (HasValidDamageAmountTower && (original.DamageAmountTower != upgrade.DamageAmountTower)
            && (original.DamageAmountTower != original.DamageAmountAll)
            && (upgrade.DamageAmountTower != upgrade.DamageAmountAll))
        {
            stats.Add(new CardUpgradeData(CardStatType.DamageDamageAmountTower, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DAMAGE_AMOUNT_TOWER", false), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TOWER, original.DamageAmountTower, upgrade.DamageAmountTower));
        }

        if (HasValidDamageAmountTroop && (original.DamageAmountTroop != upgrade.DamageAmountTroop)
            && (original.DamageAmountTroop != original.DamageAmountAll)
            && (upgrade.DamageAmountTroop != upgrade.DamageAmountAll))
        {
            stats.Add(new CardUpgradeData(CardStatType.DamageDamageAmountTroop, Localization.Get("DISPLAY_NAME_STAT_DAMAGE_DAMAGE_AMOUNT_TROOP", false), DISPLAY_VALUE_KEY_DAMAGE_AMOUNT_TROOP, original.DamageAmountTroop, upgrade.DamageAmountTroop));
        }
        return stats;
    }
    #endregion public

    #region private

    private CardEffectDamage m_effect_damage;

    #endregion private
}
