/*
 * Exposes a heal effect at one card level. Each heal value is the entry of the effect's per-level
 * array at index Level - 1, and a HasValid flag tells whether that array has any entries. Together
 * they fill placeholder keys for display text and list the stats that differ between two levels of
 * the card.
 */
using GARNODORUtility;
using System.Collections.Generic;

public class CardEffectReferenceHeal : CardEffectReferenceBase
{
    private const string DISPLAY_VALUE_KEY_HEAL_AMOUNT_ALL   = "[HEAL_AMOUNT_ALL]";
    private const string DISPLAY_VALUE_KEY_HEAL_AMOUNT_TOWER = "[HEAL_AMOUNT_TOWER]";
    private const string DISPLAY_VALUE_KEY_HEAL_AMOUNT_TROOP = "[HEAL_AMOUNT_TROOP]";
    private const string DISPLAY_VALUE_KEY_HEAL_RANGE        = "[HEAL_RANGE]";

    /// <summary>
    /// Caches the cast of the base class's CardEffectBase; it stays null when that effect is not a
    /// CardEffectHeal.
    /// </summary>
    private CardEffectHeal m_effect_heal;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceHeal(int level, CardEffectBase effect) : base(level) {}

    public CardEffectHeal EffectHeal
    {
        get
        {
            // A failed cast leaves the field null, so the cast repeats on every access and the
            // value getters below throw NullReferenceException.
            if (m_effect_heal == null) m_effect_heal = CardEffectBase as CardEffectHeal;
            return m_effect_heal;
        }
    }

    /// <summary>
    /// Level 1 reads index 0; for example, HealAmountAll [100, 150, 200] at Level 2 gives 150.
    /// </summary>
    public int HealAmountAll             { get { return ListHelper.get_clamped_entry(EffectHeal.HealAmountAll  , Level - 1); } }
    public int HealAmountTower           { get { return ListHelper.get_clamped_entry(EffectHeal.HealAmountTower, Level - 1); } }
    public int HealAmountTroop           { get { return ListHelper.get_clamped_entry(EffectHeal.HealAmountTroop, Level - 1); } }
    public int HealRange                 { get { return ListHelper.get_clamped_entry(EffectHeal.HealRange      , Level - 1); } }

    /// <summary>
    /// These checks guard the getters above: a null or empty array means the card has no heal value
    /// of that kind.
    /// </summary>
    public bool HasValidHealAmountAll    { get { return EffectHeal.HealAmountAll   != null && EffectHeal.HealAmountAll  .Length > 0; } }
    public bool HasValidHealAmountTower  { get { return EffectHeal.HealAmountTower != null && EffectHeal.HealAmountTower.Length > 0; } }
    public bool HasValidHealAmountTroop  { get { return EffectHeal.HealAmountTroop != null && EffectHeal.HealAmountTroop.Length > 0; } }
    public bool HasValidHealRange        { get { return EffectHeal.HealRange       != null && EffectHeal.HealRange      .Length > 0; } }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        // Each key is written only when its array has entries, so a stat the card lacks leaves no
        // placeholder in the table.
        if (HasValidHealAmountAll   ) ret[DISPLAY_VALUE_KEY_HEAL_AMOUNT_ALL  ] = HealAmountAll   .ToString();
        if (HasValidHealAmountTower ) ret[DISPLAY_VALUE_KEY_HEAL_AMOUNT_TOWER] = HealAmountTower .ToString();
        if (HasValidHealAmountTroop ) ret[DISPLAY_VALUE_KEY_HEAL_AMOUNT_TROOP] = HealAmountTroop .ToString();
        if (HasValidHealRange       ) ret[DISPLAY_VALUE_KEY_HEAL_RANGE       ] = HealRange       .ToString();

        return ret;
    }

    public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
    {
        List<CardUpgradeData> ret = base.get_upgrade_data(effect_original, effect_upgraded);

        CardEffectReferenceHeal ref_original = effect_original as CardEffectReferenceHeal;
        CardEffectReferenceHeal ref_upgraded = effect_upgraded as CardEffectReferenceHeal;
        // Returns only the base entries when either argument is not a heal reference.
        if (ref_original == null || ref_upgraded == null) return ret;

        // The HasValid checks read this instance's effect, while the compared values come from the
        // two arguments. An entry is added only when the level values differ, for example 100 at
        // the original level and 150 at the upgraded one. Only the three amounts are compared;
        // HealRange is not.
        if (HasValidHealAmountAll   && ref_original.HealAmountAll   != ref_upgraded.HealAmountAll  ) ret.Add(new CardUpgradeData(CardStatType.HealAmountAll  , Localization.Get("DISPLAY_NAME_STAT_HEAL_AMOUNT_ALL"  ), DISPLAY_VALUE_KEY_HEAL_AMOUNT_ALL  , ref_original.HealAmountAll  , ref_upgraded.HealAmountAll  ));
        if (HasValidHealAmountTower && ref_original.HealAmountTower != ref_upgraded.HealAmountTower) ret.Add(new CardUpgradeData(CardStatType.HealAmountTower, Localization.Get("DISPLAY_NAME_STAT_HEAL_AMOUNT_TOWER"), DISPLAY_VALUE_KEY_HEAL_AMOUNT_TOWER, ref_original.HealAmountTower, ref_upgraded.HealAmountTower));
        if (HasValidHealAmountTroop && ref_original.HealAmountTroop != ref_upgraded.HealAmountTroop) ret.Add(new CardUpgradeData(CardStatType.HealAmountTroop, Localization.Get("DISPLAY_NAME_STAT_HEAL_AMOUNT_TROOP"), DISPLAY_VALUE_KEY_HEAL_AMOUNT_TROOP, ref_original.HealAmountTroop, ref_upgraded.HealAmountTroop));

        return ret;
    }

}
