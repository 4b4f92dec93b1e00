/*
 * Parses a damage effect: phase, range and target type from the top level, plus per-level damage
 * arrays for all, tower and troop targets from the damage_amount dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardEffectDamage : CardEffectBase
{
    private const string KEY_ALL = "all";
    private const string KEY_DAMAGE_AMOUNT = "damage_amount";
    private const string KEY_PHASE = "phase";
    private const string KEY_RANGE = "range";
    private const string KEY_TARGET_TYPE = "target_type";
    private const string KEY_TOWER = "tower";
    private const string KEY_TROOP = "troop";

    public CardEffectDamage(IDictionary data) : base(data)
    {
        // Without damage_amount every property keeps its default: the arrays are null and Phase
        // and TargetType hold their enum defaults.
        if (!DictHelper.contains_all_keys(data, new string[] { KEY_DAMAGE_AMOUNT }))
        {
            //we don't know what kind of damage to do
            return;
        }

        // A missing phase or target_type key passes null to the CardManager conversion.
        Phase = CardManager.get_phase_type(data[KEY_PHASE] as string);
        Range = ListHelper.to_array_int(data[KEY_RANGE] as IList);
        TargetType = CardManager.get_target_type(data[KEY_TARGET_TYPE] as string);
        IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;
        // If damage_amount is not a dictionary, Phase, Range and TargetType are kept but the three
        // damage arrays stay null.
        if (damage_amount == null)
        {
            return;
        }
        DamageAmountAll = ListHelper.to_array_int(damage_amount[KEY_ALL] as IList);
        DamageAmountTower = ListHelper.to_array_int(damage_amount[KEY_TOWER] as IList);
        DamageAmountTroop = ListHelper.to_array_int(damage_amount[KEY_TROOP] as IList);
    }

    #region     public

    public int[] DamageAmountAll { get; private set; }

    public int[] DamageAmountTower { get; private set; }

    public int[] DamageAmountTroop { get; private set; }

    public PhaseType Phase { get; private set; }

    public int[] Range { get; private set; }

    public TargetType TargetType { get; private set; }

    #endregion public
}
