/*
 * Parses a serial card effect from a dictionary into per-level target counts, one phase, and
 * per-level damage arrays for all, tower and troop. CardEffectReferenceSerial later reads each
 * array at the index of a card level.
 */
using GARNODORUtility;
using System.Collections;
using UnityEngine.Assertions;

public class CardEffectSerial : CardEffectBase
{
    private const string KEY_ALL    = "all";
    private const string KEY_DAMAGE_AMOUNT = "damage_amount";

    private const string KEY_PHASE        = "phase";
    private const string KEY_TARGET_COUNT = "target_count";
    private const string KEY_TOWER        = "tower";
    private const string KEY_TROOP        = "troop";

    //---------------------------------------------------------------------------------------------
    // properties:
    //---------------------------------------------------------------------------------------------
    public int[]           DamageAmountAll   { get; private set; }
    public int[]           DamageAmountTower { get; private set; }
    public int[]           DamageAmountTroop { get; private set; }
    public PhaseType       Phase             { get; private set; }
    public int[]           TargetCount       { get; private set; }

    //---------------------------------------------------------------------------------------------
    public CardEffectSerial(IDictionary data) : base(data)
    {
        // When contains_all_keys reports either key missing, the constructor returns and every
        // property keeps its default: null arrays and the default PhaseType.
        if (!data.contains_all_keys(KEY_DAMAGE_AMOUNT, KEY_TARGET_COUNT)) return;

        Phase       = CardManager.get_phase_type(data[KEY_PHASE] as string);
        TargetCount = (data[KEY_TARGET_COUNT] as IList).to_array_int();

        IDictionary damage_amount = data[KEY_DAMAGE_AMOUNT] as IDictionary;
        // A damage_amount value that is not a dictionary leaves all three damage arrays null,
        // while Phase and TargetCount stay set.
        if (damage_amount == null) return;

        DamageAmountAll   = (damage_amount[KEY_ALL  ] as IList).to_serial_damage_array();
        DamageAmountTower = (damage_amount[KEY_TOWER] as IList).to_serial_damage_array();
        DamageAmountTroop = (damage_amount[KEY_TROOP] as IList).to_serial_damage_array();
    }
}
