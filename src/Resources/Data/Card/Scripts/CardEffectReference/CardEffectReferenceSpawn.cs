/*
 * Exposes the unit a spawn effect produces at one card level: SpawnedUnit is the SpawnedUnits
 * entry at index Level - 1. Its card reference, looked up through Main.CardManager, supplies the
 * attack, range, HP and move values for the display table. Upgrade data reports a change in the
 * spawned unit's level when both levels spawn the same base card.
 */
using GARNODORUtility;
using System.Collections.Generic;

public class CardEffectReferenceSpawn : CardEffectReferenceBase
{
    private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL     = "[SPAWNED_UNIT_{0}_ATTACK_ALL]";
    private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE    = "[SPAWNED_UNIT_{0}_ATTACK_RANGE]";
    private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP              = "[SPAWNED_UNIT_{0}_HP]";
    private const string DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE      = "[SPAWNED_UNIT_{0}_MOVE_RANGE]";

    private CardEffectSpawn m_effect_spawn;

    //============================================================================
    // public:
    //============================================================================
    public CardEffectReferenceSpawn(int level, CardEffectBase effect) : base(level) {}

    public CardEffectSpawn EffectSpawn
    {
        get
        {
            // A failed cast leaves the field null, so the cast repeats on each access and
            // SpawnedUnit throws.
            if (m_effect_spawn == null) m_effect_spawn = CardEffectBase as CardEffectSpawn;
            return m_effect_spawn;
        }
    }

    /// <summary>
    /// Each card level names one unit reference; Level 2 reads index 1.
    /// </summary>
    public CardReferenceData SpawnedUnit { get { return ListHelper.get_clamped_entry(EffectSpawn.SpawnedUnits, Level - 1); } }

    /// <summary>
    /// Fixed at 0, so the keys below always take a form like "[SPAWNED_UNIT_0_HP]".
    /// </summary>
    public int SpawnedUnitIndex { get { return 0; } }

    public override Dictionary<string, string> get_display_values_table()
    {
        Dictionary<string, string> ret = base.get_display_values_table();

        CardReferenceUnit card_reference = Main.CardManager.get_card_reference(SpawnedUnit) as CardReferenceUnit;
        // When the referenced card is not a unit, no spawned-unit keys are added.
        if (card_reference == null) return ret;

        string key_attack_all     = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_ALL, SpawnedUnitIndex);
        string key_attack_range   = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_ATTACK_RANGE, SpawnedUnitIndex);
        string key_hp             = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP, SpawnedUnitIndex);
        string key_move_range     = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_MOVE_RANGE, SpawnedUnitIndex);

        ret[key_attack_all  ] = card_reference.AttackDamageAll.ToString();
        ret[key_attack_range] = card_reference.AttackRange.ToString();
        ret[key_hp          ] = card_reference.HP.ToString();
        ret[key_move_range  ] = card_reference.MoveRange.ToString();

        return ret;
    }

    public override List<CardUpgradeData> get_upgrade_data(CardEffectReferenceBase effect_original, CardEffectReferenceBase effect_upgraded)
    {
        List<CardUpgradeData> ret = base.get_upgrade_data(effect_original, effect_upgraded);

        CardEffectReferenceSpawn ref_original = effect_original as CardEffectReferenceSpawn;
        CardEffectReferenceSpawn ref_upgraded = effect_upgraded as CardEffectReferenceSpawn;
        if (ref_original == null || ref_upgraded == null) return ret;

        // A change of base card between the two levels is not reported; only a level change of the
        // same base card is.
        if (ref_original.SpawnedUnit.BaseID == ref_upgraded.SpawnedUnit.BaseID && ref_original.SpawnedUnit.CardLevel != ref_upgraded.SpawnedUnit.CardLevel)
        {
            // The entry carries the HP placeholder with index 0 as its key.
            string key = string.Format(DISPLAY_VALUE_KEY_SPAWNED_UNIT_HP, 0);
            ret.Add(new CardUpgradeData(CardStatType.SpawnUnitLevel, Localization.Get("DISPLAY_NAME_STAT_SPAWN_UNIT_LEVEL"), key, ref_original.SpawnedUnit.CardLevel, ref_upgraded.SpawnedUnit.CardLevel));
        }

        return ret;
    }

}
