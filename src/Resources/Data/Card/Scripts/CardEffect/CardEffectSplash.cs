/*
 * Parses a splash card effect into a target type, a per-level range, a row-only flag, a damage
 * factor and optional per-level damage arrays for all, tower and troop. CardEffectReferenceSplash
 * reads these by card level for display text and upgrade comparisons.
 */
using GARNODORUtility;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;

public class CardEffectSplash : CardEffectBase
{
    private const string KEY_ALL            = "all";
    private const string KEY_DAMAGE_AMOUNT  = "damage_amount";
    private const string KEY_DAMAGE_FACTOR  = "damage_factor";
    private const string KEY_RANGE          = "range";
    private const string KEY_TARGET_TYPE    = "target_type";
    private const string KEY_TARGET_ROW_ONLY = "target_row_only";
    private const string KEY_TOWER          = "tower";
    private const string KEY_TROOP          = "troop";

    //---------------------------------------------------------------------------------------------
    // properties:
    //---------------------------------------------------------------------------------------------
    public int[]      DamageAmountAll   { get; private set; }
    public int[]      DamageAmountTower { get; private set; }
    public int[]      DamageAmountTroop { get; private set; }
    public float      DamageFactor      { get; private set; }
    public int[]      Range             { get; private set; }
    public TargetType TargetType        { get; private set; }
    public bool       TargetRowOnly     { get; private set; }

    //---------------------------------------------------------------------------------------------
    public CardEffectSplash(IDictionary data) : base(data)
    {
        // Without both target_type and range nothing is read, and DamageFactor stays at the float
        // default of 0, not 1.
        if (!data.contains_all_keys(KEY_TARGET_TYPE, KEY_RANGE)) return;

        float damage_factor;
        // A failed read falls back to 1.0 instead of leaving the factor at 0.
        if(!data.try_get_float(KEY_DAMAGE_FACTOR, out damage_factor, false))
        {
            damage_factor = 1.0f;
        }
        DamageFactor = damage_factor;

        // The string is parsed as a TargetTypeServer member name and then converted to TargetType
        // through its underlying integer value; Enum.Parse throws when the string is null or names
        // no member.
        TargetType    = (TargetType)System.Enum.Parse(typeof(TargetTypeServer), data[KEY_TARGET_TYPE] as string);
        Range         = (data[KEY_RANGE] as IList).to_array_int();
        // Convert.ToBoolean returns false for a null entry, so target_row_only may be left out.
        TargetRowOnly = System.Convert.ToBoolean(data[KEY_TARGET_ROW_ONLY]);

        IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;
        // Without damage_amount the three arrays stay null, and the reference class reports that
        // through its HasValid properties.
        if (damage_amount != null)
        {
            DamageAmountAll   = (damage_amount[KEY_ALL  ] as IList).to_array_int();
            DamageAmountTower = (damage_amount[KEY_TOWER] as IList).to_array_int();
            DamageAmountTroop = (damage_amount[KEY_TROOP] as IList).to_array_int();
        }
    }
}
