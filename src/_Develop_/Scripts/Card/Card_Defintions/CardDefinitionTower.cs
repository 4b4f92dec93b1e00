/*
 * Tower card definition built on the spell definition, adding per-level target range and tower
 * health arrays and a [TOWER_RANGE] placeholder for descriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardDefinitionTower : CardDefinitionSpell {
    public const string KEY_TARGET_RANGE = "target_range";
    public const string KEY_TOWER_HEALTH = "tower_health";
    private const string DISPLAY_VALUE_KEY_TOWER_RANGE = "[TOWER_RANGE]";

	public CardDefinitionTower() {
        // Replaces the list created by the CardDefinitionSpell constructor, which runs first.
        this.Effects = new List<CardEffectBase>();
    }

    public int[] TargetRange {
        get;
        private set;
    }

    public int[] TowerHealth {
        get;
        private set;
    }
    
    public override CardType CardType {
        get {
            return CardType.Tower;
        }
    }

    public override bool apply_data(string id, IDictionary data) {
        // Both keys are required on top of everything the spell and base definitions check.
        if (!base.apply_data(id, data) || !DictHelper.contains_all_keys(data, KEY_TARGET_RANGE, KEY_TOWER_HEALTH)) {
            return false;
        }

        this.TargetRange = ListHelper.to_array_int(data[KEY_TARGET_RANGE] as IList);
        this.TowerHealth = ListHelper.to_array_int(data[KEY_TOWER_HEALTH] as IList);

        return true;
    }

    protected override Dictionary<int, Dictionary<string, string>> build_display_value_table() {
        Dictionary<int, Dictionary<string, string>> table = base.build_display_value_table();
        for (int level = 1; level <= this.MaxLevel; ++level) {
            // Level n uses TargetRange index n-1 through get_clamped_entry. This assignment runs
            // after the spell's effect values are merged, so it overrides an effect value with the
            // same key.
            table[level][DISPLAY_VALUE_KEY_TOWER_RANGE] = ListHelper.get_clamped_entry(this.TargetRange, level - 1).ToString();
        }
        return table;
    }
}
