/*
 * Exposes a serial effect at one card level. The damage amounts for all, tower and troop and the
 * target count are read from the effect's per-level arrays at index Level - 1, while Phase is
 * shared by every level. The display table fills the serial placeholders. Upgrade data compares
 * damage and target count only when both compared levels use the CardPlay phase.
 */
using GARNODORUtility;
using System.Collections.Generic;

public class CardEffectReferenceSerial : CardEffectReferenceBase
{
    private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL   = "[SERIAL_DAMAGE_AMOUNT_ALL]";
    private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER = "[SERIAL_DAMAGE_AMOUNT_TOWER]";
    private const string DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP = "[SERIAL_DAMAGE_AMOUNT_TROOP]";
    private const string DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT        = "[SERIAL_TARGET_COUNT]";

    private CardEffectSerial m_effect_serial;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceSerial(int level, CardEffectBase effect) : base(level) {}

    public CardEffectSerial EffectSerial
    {
        get
        {
            // A failed cast leaves the field null, so the cast repeats on each access and every
            // getter that reads EffectSerial throws.
            if (m_effect_serial == null) m_effect_serial = CardEffectBase as CardEffectSerial;
            return m_effect_serial;
        }
    }

    /// <summary>
    /// Level 1 reads index 0; with DamageAmountAll [3, 4, 5], Level 3 reads 5.
    /// </summary>
    public int DamageAmountAll     { get { return ListHelper.get_clamped_entry(EffectSerial.DamageAmountAll  , Level - 1); } }
    public int DamageAmountTroop   { get { return ListHelper.get_clamped_entry(EffectSerial.DamageAmountTroop, Level - 1); } }
    public int DamageAmountTower   { get { return ListHelper.get_clamped_entry(EffectSerial.DamageAmountTower, Level - 1); } }

    /// <summary>
    /// A null or empty array means the effect has no damage of that kind; CardEffectSerial leaves
    /// these arrays null when damage_amount is missing or is not a dictionary.
    /// </summary>
    public bool HasValidDamageAmountAll   { get { return EffectSerial.DamageAmountAll   != null && EffectSerial.DamageAmountAll  .Length > 0; } }
    public bool HasValidDamageAmountTower { get { return EffectSerial.DamageAmountTower != null && EffectSerial.DamageAmountTower.Length > 0; } }
    public bool HasValidDamageAmountTroop { get { return EffectSerial.DamageAmountTroop != null && EffectSerial.DamageAmountTroop.Length > 0; } }

    /// <summary>
    /// Phase has no per-level array, so it is the same at every level of the card.
    /// </summary>
    public PhaseType Phase { get { return EffectSerial.Phase; } }
    /// <summary>
    /// TargetCount has no HasValid guard and is read in every case.
    /// </summary>
    public int TargetCount { get { return ListHelper.get_clamped_entry(EffectSerial.TargetCount, Level - 1); } }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        if (HasValidDamageAmountAll  ) ret[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL  ] = DamageAmountAll  .ToString();
        if (HasValidDamageAmountTower) ret[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
        if (HasValidDamageAmountTroop) ret[DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
        // Target count is always written, unlike the guarded damage values.
        ret[DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT] = TargetCount.ToString();

        return ret;
    }

    public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase ability_original, CardEffectReferenceBase ability_upgraded)
    {
        List<CardUpgradeData> ret = base.get_upgrade_data(ability_original, ability_upgraded);

        CardEffectReferenceSerial ref_original = ability_original as CardEffectReferenceSerial;
        CardEffectReferenceSerial ref_upgraded = ability_upgraded as CardEffectReferenceSerial;
        // Returns only the base entries when either argument is not a serial reference.
        if (ref_original == null || ref_upgraded == null) return ret;

        // If either side uses any other phase, no serial entries are added at all.
        if (ref_original.Phase == PhaseType.CardPlay && ref_upgraded.Phase == PhaseType.CardPlay)
        {
            // The HasValid checks read this instance's effect, while the compared values come from
            // the two arguments. An entry is added only when the values differ, for example
            // DamageAmountAll of 3 at the original level and 4 at the upgraded one.
            if (HasValidDamageAmountAll   && ref_original.DamageAmountAll   != ref_upgraded.DamageAmountAll  ) ret.Add(new CardUpgradeData(CardStatType.SerialDamageAll  , Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_ALL"  ), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_ALL  , ref_original.DamageAmountAll  , ref_upgraded.DamageAmountAll  ));
            if (HasValidDamageAmountTower && ref_original.DamageAmountTower != ref_upgraded.DamageAmountTower) ret.Add(new CardUpgradeData(CardStatType.SerialDamageTower, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_TOWER"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TOWER, ref_original.DamageAmountTower, ref_upgraded.DamageAmountTower));
            if (HasValidDamageAmountTroop && ref_original.DamageAmountTroop != ref_upgraded.DamageAmountTroop) ret.Add(new CardUpgradeData(CardStatType.SerialDamageTroop, Localization.Get("DISPLAY_NAME_STAT_SERIAL_DAMAGE_TROOP"), DISPLAY_VALUE_KEY_SERIAL_DAMAGE_AMOUNT_TROOP, ref_original.DamageAmountTroop, ref_upgraded.DamageAmountTroop));

            // Target count is compared without a validity check.
            if (ref_original.TargetCount != ref_upgraded.TargetCount) ret.Add(new CardUpgradeData(CardStatType.SerialTargetCount, Localization.Get("DISPLAY_NAME_STAT_SERIAL_TARGET_COUNT"), DISPLAY_VALUE_KEY_SERIAL_TARGET_COUNT, ref_original.TargetCount, ref_upgraded.TargetCount));
        }

        return ret;
    }

}
