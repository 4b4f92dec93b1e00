/*
 * Exposes a splash effect at one card level. Damage amounts and range are read from the effect's
 * per-level arrays at index Level - 1, while the target type and the row-only flag are shared by
 * every level. The damage getters return -1 when their array is null or empty. The display table
 * and the upgrade list both skip any damage kind that has no array.
 */
using GARNODORUtility;
using System;
using System.Collections.Generic;

public class CardEffectReferenceSplash : CardEffectReferenceBase
{
    private const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL   = "[SPLASH_DAMAGE_AMOUNT_ALL]";
    private const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER = "[SPLASH_DAMAGE_AMOUNT_TOWER]";
    private const string DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP = "[SPLASH_DAMAGE_AMOUNT_TROOP]";
    private const string DISPLAY_VALUE_KEY_SPLASH_RANGE               = "[SPLASH_RANGE]";

    private CardEffectSplash m_effect_splash;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceSplash(int level, CardEffectBase effect) : base(level) {}

    public CardEffectSplash EffectSplash
    {
        get
        {
            // A failed cast leaves the field null, so the cast repeats on each access and every
            // getter that reads EffectSplash throws.
            if (m_effect_splash == null) m_effect_splash = CardEffectBase as CardEffectSplash;
            return m_effect_splash;
        }
    }

    /// <summary>
    /// -1 marks a missing damage kind, and the callers below check HasValid first, so it never
    /// reaches display text. For example, DamageAmountTower [10, 20] at Level 2 reads 20, and a
    /// null tower array yields -1.
    /// </summary>
    public int DamageAmountAll     { get { if (!HasValidDamageAmountAll  ) return -1; else return ListHelper.get_clamped_entry(EffectSplash.DamageAmountAll  , Level - 1); } }
    public int DamageAmountTower   { get { if (!HasValidDamageAmountTower) return -1; else return ListHelper.get_clamped_entry(EffectSplash.DamageAmountTower, Level - 1); } }
    public int DamageAmountTroop   { get { if (!HasValidDamageAmountTroop) return -1; else return ListHelper.get_clamped_entry(EffectSplash.DamageAmountTroop, Level - 1); } }

    /// <summary>
    /// These checks also keep the getters above from indexing a null array.
    /// </summary>
    public bool HasValidDamageAmountAll   { get { return EffectSplash.DamageAmountAll   != null && EffectSplash.DamageAmountAll  .Length > 0; } }
    public bool HasValidDamageAmountTower { get { return EffectSplash.DamageAmountTower != null && EffectSplash.DamageAmountTower.Length > 0; } }
    public bool HasValidDamageAmountTroop { get { return EffectSplash.DamageAmountTroop != null && EffectSplash.DamageAmountTroop.Length > 0; } }

    /// <summary>
    /// Range is a required key in CardEffectSplash, so it is read here without a validity check.
    /// </summary>
    public int       Range          { get { return ListHelper.get_clamped_entry(EffectSplash.Range, Level - 1); } }
    /// <summary>
    /// Both pass through without a level index.
    /// </summary>
    public TargetType TargetType    { get { return EffectSplash.TargetType; } }
    public bool       TargetRowOnly { get { return EffectSplash.TargetRowOnly; } }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        if (HasValidDamageAmountAll  ) ret[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL  ] = DamageAmountAll  .ToString();
        if (HasValidDamageAmountTower) ret[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER] = DamageAmountTower.ToString();
        if (HasValidDamageAmountTroop) ret[DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP] = DamageAmountTroop.ToString();
        // Range is always written, unlike the guarded damage values.
        ret[DISPLAY_VALUE_KEY_SPLASH_RANGE] = Range.ToString();

        return ret;
    }

    public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
    {
        List<CardUpgradeData> ret = base.get_upgrade_data(effect_original, effect_upgraded);

        CardEffectReferenceSplash ref_original = effect_original as CardEffectReferenceSplash;
        CardEffectReferenceSplash ref_upgraded = effect_upgraded as CardEffectReferenceSplash;
        // Returns only the base entries when either argument is not a splash reference.
        if (ref_original == null || ref_upgraded == null) return ret;

        // The HasValid checks read this instance's effect, while the values come from the two
        // arguments. An entry is added only when the two level values differ. Changes in range,
        // target type or the row-only flag add no entry.
        if (HasValidDamageAmountAll   && ref_original.DamageAmountAll   != ref_upgraded.DamageAmountAll  ) ret.Add(new CardUpgradeData(CardStatType.SplashDamageAmountAll  , Localization.Get("DISPLAY_NAME_STAT_SPLASH_DAMAGE_AMOUNT_ALL"  ), DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_ALL  , ref_original.DamageAmountAll  , ref_upgraded.DamageAmountAll  ));
        if (HasValidDamageAmountTower && ref_original.DamageAmountTower != ref_upgraded.DamageAmountTower) ret.Add(new CardUpgradeData(CardStatType.SplashDamageAmountTower, Localization.Get("DISPLAY_NAME_STAT_SPLASH_DAMAGE_AMOUNT_TOWER"), DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TOWER, ref_original.DamageAmountTower, ref_upgraded.DamageAmountTower));
        if (HasValidDamageAmountTroop && ref_original.DamageAmountTroop != ref_upgraded.DamageAmountTroop) ret.Add(new CardUpgradeData(CardStatType.SplashDamageAmountTroop, Localization.Get("DISPLAY_NAME_STAT_SPLASH_DAMAGE_AMOUNT_TROOP"), DISPLAY_VALUE_KEY_SPLASH_DAMAGE_AMOUNT_TROOP, ref_original.DamageAmountTroop, ref_upgraded.DamageAmountTroop));

        return ret;
    }

}
