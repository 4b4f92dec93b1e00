/*
 * Exposes a modify-property effect at one card level, reading attack damage, duration and move
 * count from the effect's per-level arrays at index Level - 1. The display table shows attack
 * damage as an absolute value. Upgrade data compares only attack damage and labels it as a buff or
 * a debuff according to the effect's ModifyType.
 */
using GARNODORUtility;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardEffectReferenceModifyProperty : CardEffectReferenceBase
{
    private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE = "[MODIFY_AMOUNT_ATTACK_DAMAGE]";
    private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_DURATION      = "[MODIFY_AMOUNT_DURATION]";
    private const string DISPLAY_VALUE_KEY_MODIFY_AMOUNT_MOVE_RANGE    = "[MODIFY_AMOUNT_MOVE_RANGE]";

    private CardEffectModifyProperty m_effect_modify_property;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceModifyProperty(int level, CardEffectBase effect) : base(level) {}

    public CardEffectModifyProperty EffectModifyProperty
    {
        get
        {
            // A failed cast leaves the field null, so the cast repeats on each access and the
            // getters below throw.
            if (m_effect_modify_property == null) m_effect_modify_property = CardEffectBase as CardEffectModifyProperty;
            return m_effect_modify_property;
        }
    }

    /// <summary>
    /// Level 1 reads index 0 of each array.
    /// </summary>
    public int AttackDamage { get { return ListHelper.get_clamped_entry(EffectModifyProperty.AttackDamage, Level - 1); } }
    public int Duration     { get { return ListHelper.get_clamped_entry(EffectModifyProperty.Duration    , Level - 1); } }
    public int MoveCount    { get { return ListHelper.get_clamped_entry(EffectModifyProperty.MoveCount   , Level - 1); } }

    /// <summary>
    /// Duration has no such check, so its array is read in every case.
    /// </summary>
    public bool HasValidAttackDamage { get { return EffectModifyProperty.AttackDamage != null && EffectModifyProperty.AttackDamage.Length > 0; } }
    public bool HasValidMoveCount    { get { return EffectModifyProperty.MoveCount    != null && EffectModifyProperty.MoveCount   .Length > 0; } }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        // The sign is dropped for display: an AttackDamage of -3 becomes "3".
        if (HasValidAttackDamage) ret[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE] = Mathf.Abs(AttackDamage).ToString();
        // MoveCount is written under the move-range placeholder.
        if (HasValidMoveCount   ) ret[DISPLAY_VALUE_KEY_MODIFY_AMOUNT_MOVE_RANGE   ] = MoveCount   .ToString();
        // Duration is written every time, unlike the two guarded values above.
        ret    [DISPLAY_VALUE_KEY_MODIFY_AMOUNT_DURATION] = Duration.ToString();

        return ret;
    }

    public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
    {
        List<CardUpgradeData> ret = base.get_upgrade_data(effect_original, effect_upgraded);

        CardEffectReferenceModifyProperty ref_original = effect_original as CardEffectReferenceModifyProperty;
        CardEffectReferenceModifyProperty ref_upgraded = effect_upgraded as CardEffectReferenceModifyProperty;
        if (ref_original == null || ref_upgraded == null) return ret;

        // Only attack damage yields an upgrade entry; changes in duration or move count add
        // nothing.
        if (HasValidAttackDamage && ref_original.AttackDamage != ref_upgraded.AttackDamage)
        {
            CardStatType stat_type;
            string       name;

            // Buff and Debuff each pick their own stat type and localized name; any other
            // ModifyType gives CardStatType.Invalid with a null name, and the entry is still
            // added.
            switch (EffectModifyProperty.ModifyType)
            {
            case CardEffectModifyType.Buff   : stat_type = CardStatType.ModifyAttackDamageBuff;   name = Localization.Get("DISPLAY_NAME_STAT_MODIFY_ATTACK_DAMAGE_BUFF"  ); break;
            case CardEffectModifyType.Debuff : stat_type = CardStatType.ModifyAttackDamageDebuff; name = Localization.Get("DISPLAY_NAME_STAT_MODIFY_ATTACK_DAMAGE_DEBUFF"); break;
            default                          : stat_type = CardStatType.Invalid                 ; name = null;                                                                   break;
            }

            // Both values are passed as absolute values, so -2 at the original level and -4 at the
            // upgraded one appear as 2 and 4.
            ret.Add(new CardUpgradeData(stat_type, name, DISPLAY_VALUE_KEY_MODIFY_AMOUNT_ATTACK_DAMAGE, Math.Abs(ref_original.AttackDamage), Math.Abs(ref_upgraded.AttackDamage)));
        }

        return ret;
    }

}
