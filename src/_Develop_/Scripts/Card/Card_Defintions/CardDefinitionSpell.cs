/*
 * Spell card definition adding target type, per-level target counts and effects to the external
 * data load. Effects are parsed in apply_data, then expanded per level into effect references by
 * build_display_value_table. That method caches the references for get_effects and merges their
 * display values into each level's placeholder table.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CardDefinitionSpell : CardDefinitionExternalBase {
    public const string KEY_TARGET_TYPE = "target_type";
    public const string KEY_TARGET_COUNT = "target_count";
    public const string KEY_EFFECTS = "effects";

    /// <summary>
    /// Checked only after the base apply_data succeeds.
    /// </summary>
    private static readonly string[] REQUIRED_KEYS = new string[] {
        KEY_TARGET_TYPE,
        KEY_TARGET_COUNT
    };

    private Dictionary<int, List<CardEffectReferenceBase>> m_table_effects = new Dictionary<int, List<CardEffectReferenceBase>>();

    public CardDefinitionSpell() {
        this.Effects = new List<CardEffectBase>();
    }

    public List<CardEffectBase> Effects {
        get;
        protected set;
    }

    public TargetType TargetType {
        get;
        private set;
    }

    public int[] TargetCount {
        get;
        private set;
    }

    public override CardType CardType {
        get {
            return CardType.Spell;
        }
    }

    public override bool apply_data(string id, IDictionary data) {
        if (!base.apply_data(id, data) || !DictHelper.contains_all_keys(data, REQUIRED_KEYS)) {
            return false;
        }

        try {
            this.TargetType = CardManager.get_target_type(data[KEY_TARGET_TYPE] as string);
            this.TargetCount = ListHelper.to_array_int(data[KEY_TARGET_COUNT] as IList);
            // Effects are optional, and entries CardEffectBase.create returns as null are skipped.
            // A value that is not a list makes the loop throw, so apply_data returns false.
            // Effects added before an exception stay, and a repeated call appends again.
            if (data.Contains(KEY_EFFECTS)) {
                IList effects_source = data[KEY_EFFECTS] as IList;
                foreach (object item in effects_source) {
                    CardEffectBase effect = CardEffectBase.create(item as IDictionary);
                    if (effect == null) {
                        continue;
                    }
                    this.Effects.Add(effect);
                }
            }
        } catch (Exception) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Gets the effects at a particular level.
    /// </summary>
    public List<CardEffectReferenceBase> get_effects(int level) {
        // Filled only by build_display_value_table, so before localize_strings, or for levels
        // outside 1..MaxLevel, each call returns a new empty list.
        List<CardEffectReferenceBase> effects;
        if (this.m_table_effects.TryGetValue(level, out effects)) {
            return effects;
        }
        return new List<CardEffectReferenceBase>();
    }

    protected override Dictionary<int, Dictionary<string, string>> build_display_value_table() {
        Dictionary<int, Dictionary<string, string>> table = base.build_display_value_table();
        for (int level = 1; level <= this.MaxLevel; ++level) {
            List<CardEffectReferenceBase> effects = CardEffectReferenceBase.create(level, this.Effects);
            this.m_table_effects[level] = effects;

            foreach (CardEffectReferenceBase effect in effects) {
                Dictionary<string, string> effect_display_table = effect.get_display_values_table();
                foreach (KeyValuePair<string, string> pair in effect_display_table) {
                    // The first value for a key wins: entries already in the table and earlier
                    // effects are kept over later effects with the same placeholder.
                    if (table[level].ContainsKey(pair.Key)) {
                        continue;
                    }
                    table[level][pair.Key] = pair.Value;
                }
            }
        }
        return table;
    }
}
