/*
 * Builds a card definition from a data dictionary and derives its localized, per-level text.
 * apply_data must run first: it validates required keys, reads mana cost, rarity, level limits and
 * upgrade requirements, and loads the CardAssetInfo. localize_strings then resolves the asset's
 * localization keys. It calls build_display_value_table, which subclasses override to add
 * per-level placeholder values, then build_display_values, which substitutes them into each
 * description format. The per-level getters only return text after that step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public abstract class CardDefinitionExternalBase : CardDefinitionBase {
    public const string KEY_CARD_RESOURCE_NAME  = "card_resource_name";
    public const string KEY_CARD_TYPE           = "card_type";
    public const string KEY_UPGRADE_CARD_REQUIREMENTS = "upgrade_card_requirements";
    public const string KEY_MANA_COST           = "mana_cost";
    public const string KEY_MAX_CARD_LEVELS     = "max_card_levels";
    public const string KEY_MAX_LEVEL_CARD_CAP  = "max_level_card_cap";
    public const string KEY_SHOW_IN_INVENTORY   = "show_card";

    public const string KEY_RARITY = "rarity";

    /// <summary>
    /// Resource name get_prefab_references tries when the named card asset fails to load.
    /// </summary>
    public const string FALLBACK_CARD_RESOURCE_NAME = "CardUnitBeastDireWolf00";

    /// <summary>
    /// Rarity, resource name, upgrade requirements and card cap are not checked here; a missing
    /// rarity still fails inside apply_data's try block.
    /// </summary>
    private static readonly string[] REQUIRED_KEYS = new string[] {
        KEY_MANA_COST,
        KEY_MAX_CARD_LEVELS,
        KEY_SHOW_IN_INVENTORY
    };

    public abstract CardType CardType {
        get;
    }

    /// <summary>
    /// Keyed by level, then by placeholder text; replaced as a whole by localize_strings.
    /// </summary>
    private Dictionary<int, Dictionary<string, string>> m_table_display_values = new Dictionary<int, Dictionary<string, string>>();
    private Dictionary<int, string> m_table_descriptions_primary = new Dictionary<int, string>();
    private Dictionary<int, string> m_table_descriptions_primary_short = new Dictionary<int, string>();
    private Dictionary<int, string> m_table_descriptions_secondary = new Dictionary<int, string>();
    private Dictionary<int, string> m_table_descriptions_secondary_short = new Dictionary<int, string>();
    private Dictionary<int, string> m_table_display_names_with_level = new Dictionary<int, string>();

    public string DescriptionPrimaryFormat {
        get;
        protected set;
    }

    public string DescriptionPrimaryShortFormat {
        get;
        protected set;
    }

    public string DescriptionSecondaryFormat {
        get;
        protected set;
    }

    public string DescriptionSecondaryShortFormat {
        get;
        protected set;
    }

    public string DisplayName {
        get;
        protected set;
    }

    public string EnglishName {
        get;
        protected set;
    }

    public string FlavorText {
        get;
        protected set;
    }

    public int ManaCost {
        get;
        private set;
    }

    public CardRarity Rarity {
        get;
        private set;
    }

    public int MaxLevel {
        get;
        private set;
    }

    public int MaxLevelCardCap {
        get;
        private set;
    }

    public int[] UpgradeCardRequirements {
        get;
        private set;
    }

    /// <summary>
    /// Clamps level to 1..MaxLevel, then adds every upgrade requirement from index level-1 onward
    /// to MaxLevelCardCap. With requirements [2, 4, 10], cap 20 and MaxLevel 4: level 1 gives
    /// 20+2+4+10 = 36, level 3 gives 20+10 = 30, and level 4 gives just 20 because the loop starts
    /// past the end.
    /// </summary>
    public int calculate_max_allowed_cards_for_level(int level) {
        int max_allowed = this.MaxLevelCardCap;
        level = UnityEngine.Mathf.Clamp(level, 1, this.MaxLevel);
        for (int i = level - 1; i < this.UpgradeCardRequirements.Length; ++i) {
            max_allowed += this.UpgradeCardRequirements[i];
        }
        return max_allowed;
    }

    //--------------------------------------------------------------------------
    public string get_description_primary(int level) {
        // Null for a level with no entry (outside 1..MaxLevel or before localize_strings) and for
        // a level whose format string was empty.
        string text;
        if (this.m_table_descriptions_primary.TryGetValue(level, out text)) {
            return text;
        }
        return null;
    }

    //--------------------------------------------------------------------------
    public string get_description_primary_short(int level) {
        string text;
        if (this.m_table_descriptions_primary_short.TryGetValue(level, out text)) {
            return text;
        }
        return null;
    }

    //--------------------------------------------------------------------------
    public string get_description_secondary(int level) {
        string text;
        if (this.m_table_descriptions_secondary.TryGetValue(level, out text)) {
            return text;
        }
        return null;
    }

    //--------------------------------------------------------------------------
    public string get_description_secondary_short(int level) {
        string text;
        if (this.m_table_descriptions_secondary_short.TryGetValue(level, out text)) {
            return text;
        }
        return null;
    }

    //--------------------------------------------------------------------------
    public string get_display_name_with_level(int level) {
        // Names exist only for levels 1..MaxLevel, built from the LABEL_CARD_INFO_NAME format.
        string text;
        if (this.m_table_display_names_with_level.TryGetValue(level, out text)) {
            return text;
        }
        return null;
    }

    //--------------------------------------------------------------------------
    public int get_first_upgrade_card_requirement(int fallback = -1) {
        // Gives the fallback when there are no upgrade requirements, as when the data lacked
        // upgrade_card_requirements.
        int max_upgrades = fallback;
        if (this.UpgradeCardRequirements.Length > 0) {
            max_upgrades = this.UpgradeCardRequirements[0];
        }
        return max_upgrades;
    }

    //--------------------------------------------------------------------------
    public int get_upgrade_card_requirement_from_level(int level, int fallback = -1) {
        // At MaxLevel the cap is returned; otherwise level n reads index n-1. With requirements
        // [2, 4, 10] and MaxLevel 4: level 2 gives 4, level 4 gives MaxLevelCardCap, and level 0
        // or 5 gives fallback.
        int requirement;
        if (level == this.MaxLevel) {
            requirement = this.MaxLevelCardCap;
        } else {
            int index = level - 1;
            if (0 <= index && index < this.UpgradeCardRequirements.Length) {
                requirement = this.UpgradeCardRequirements[index];
            } else {
                requirement = fallback;
            }
        }
        return requirement;
    }

    //--------------------------------------------------------------------------
    public virtual bool apply_data(string base_id, IDictionary data) {
        // Null data or a missing required key returns false before any field is set.
        if (data == null) {
            return false;
        }
        if (!DictHelper.contains_all_keys(data, REQUIRED_KEYS)) {
            return false;
        }

        // BaseID, ShowInInventory and upgrade requirements are assigned before the empty-ID check
        // and the parsing below, so a later false return leaves them set.
        this.BaseID = base_id;
        this.ShowInInventory = Convert.ToBoolean(data[KEY_SHOW_IN_INVENTORY]);

        List<object> upgrades;
        // Entries convert one by one; one that fails stays 0 while the rest still load. A missing
        // key yields an empty array, so UpgradeCardRequirements is never null past this point.
        if (DictHelper.try_get_object(data, KEY_UPGRADE_CARD_REQUIREMENTS, out upgrades, true)) {
            this.UpgradeCardRequirements = new int[upgrades.Count];
            for (int i = 0; i < upgrades.Count; ++i) {
                try {
                    this.UpgradeCardRequirements[i] = Convert.ToInt32(upgrades[i]);
                } catch {
                    // Unconvertible entries keep the default value.
                }
            }
        } else {
            this.UpgradeCardRequirements = new int[0];
        }

        if (string.IsNullOrEmpty(BaseID)) {
            return false;
        }

        try {
            // A list keeps only its first value; otherwise the value converts directly.
            IList mana = data[KEY_MANA_COST] as IList;
            if (mana != null) {
                this.ManaCost = ListHelper.to_array_int(mana)[0];
            } else {
                this.ManaCost = Convert.ToInt32(data[KEY_MANA_COST]);
            }
            // Parsed case-insensitively. A missing or unrecognized rarity throws, and the catch
            // turns that into false, as with bad mana or level values; fields set before the throw
            // keep their values.
            this.Rarity = (CardRarity)Enum.Parse(typeof(CardRarity), data[KEY_RARITY] as string, true);
            this.MaxLevel = Convert.ToInt32(data[KEY_MAX_CARD_LEVELS]);
        } catch (Exception) {
            return false;
        }

        int max_level;
        // Optional key: the success result is not checked.
        DictHelper.try_get_int(data, KEY_MAX_LEVEL_CARD_CAP, out max_level, true);
        this.MaxLevelCardCap = max_level;
        // Null when the data names no card resource.
        this.m_asset_info = this.get_prefab_references(data);
        return true;
    }

    //--------------------------------------------------------------------------
    public void localize_strings() {
        // Relies on apply_data having set the asset info and MaxLevel. The display value table is
        // rebuilt before build_display_values, which reads it for every level.
        this.DisplayName = Localization.Get(this.m_asset_info.KeyDisplayName, false) ?? string.Empty;
        this.FlavorText = Localization.Get(this.m_asset_info.KeyFlavorText, false) ?? string.Empty;
        this.DescriptionPrimaryFormat = Localization.Get(this.m_asset_info.KeyDescriptionPrimary, false) ?? string.Empty;
        this.DescriptionPrimaryShortFormat = Localization.Get(this.m_asset_info.KeyDescriptionPrimaryShort, false) ?? string.Empty;
        this.DescriptionSecondaryFormat = Localization.Get(this.m_asset_info.KeyDescriptionSecondary, false) ?? string.Empty;
        this.DescriptionSecondaryShortFormat = Localization.Get(this.m_asset_info.KeyDescriptionSecondaryShort, false) ?? string.Empty;
        this.m_table_display_values = this.build_display_value_table();
        this.build_display_values();
    }

    //--------------------------------------------------------------------------
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    private void set_english_name() {
        // The Conditional attributes compile calls to this method only when DEBUG or UNITY_EDITOR
        // is defined; it asks Localization for the English text of the display name key.
        this.EnglishName = Localization.Get(this.m_asset_info.KeyDisplayName, "English", false) ?? string.Empty;
    }

    //--------------------------------------------------------------------------
    protected virtual Dictionary<int, Dictionary<string, string>> build_display_value_table() {
        // One empty entry per level 1..MaxLevel; build_display_values indexes each level directly,
        // so overrides must keep these entries.
        Dictionary<int, Dictionary<string, string>> table = new Dictionary<int, Dictionary<string, string>>();
        for (int level = 1; level <= this.MaxLevel; ++level) {
            table[level] = new Dictionary<string, string>();
        }
        return table;
    }

    //--------------------------------------------------------------------------
    protected void build_display_values() {
        // Clearing first drops levels left from an earlier, larger MaxLevel.
        this.m_table_descriptions_primary.Clear();
        this.m_table_descriptions_primary_short.Clear();
        this.m_table_descriptions_secondary.Clear();
        this.m_table_descriptions_secondary_short.Clear();
        this.m_table_display_names_with_level.Clear();

        for (int level = 1; level <= this.MaxLevel; ++level) {
            this.m_table_display_names_with_level[level] = Localization.Format("LABEL_CARD_INFO_NAME", level, this.DisplayName);
    
            if (!string.IsNullOrEmpty(this.DescriptionPrimaryFormat)) {
                // Each placeholder key is replaced literally, e.g. "Deals [DAMAGE] damage" with
                // ("[DAMAGE]", "12") becomes "Deals 12 damage". Replacements follow the table's
                // enumeration order, so a value containing another key can be replaced again.
                StringBuilder text = new StringBuilder(this.DescriptionPrimaryFormat);
                foreach (KeyValuePair<string, string> pair in this.m_table_display_values[level]) {
                    text.Replace(pair.Key, pair.Value);
                }
                this.m_table_descriptions_primary[level] = text.ToString();
            } else {
                this.m_table_descriptions_primary[level] = null;
            }

            if (!string.IsNullOrEmpty(this.DescriptionPrimaryShortFormat)) {
                StringBuilder text = new StringBuilder(this.DescriptionPrimaryShortFormat);
                foreach (KeyValuePair<string, string> pair in this.m_table_display_values[level]) {
                    text.Replace(pair.Key, pair.Value);
                }
                this.m_table_descriptions_primary_short[level] = text.ToString();
            } else {
                this.m_table_descriptions_primary_short[level] = null;
            }

            if (!string.IsNullOrEmpty(this.DescriptionSecondaryFormat)) {
                StringBuilder text = new StringBuilder(this.DescriptionSecondaryFormat);
                foreach (KeyValuePair<string, string> pair in this.m_table_display_values[level]) {
                    text.Replace(pair.Key, pair.Value);
                }
                this.m_table_descriptions_secondary[level] = text.ToString();
            } else {
                this.m_table_descriptions_secondary[level] = null;
            }

            if (!string.IsNullOrEmpty(this.DescriptionSecondaryShortFormat)) {
                StringBuilder text = new StringBuilder(this.DescriptionSecondaryShortFormat);
                foreach (KeyValuePair<string, string> pair in this.m_table_display_values[level]) {
                    text.Replace(pair.Key, pair.Value);
                }
                this.m_table_descriptions_secondary_short[level] = text.ToString();
            } else {
                this.m_table_descriptions_secondary_short[level] = null;
            }
        }
    }

    //--------------------------------------------------------------------------
    private CardAssetInfo get_prefab_references(IDictionary data) {
        // A missing or empty resource name returns null without trying the fallback.
        if (!data.Contains(KEY_CARD_RESOURCE_NAME)) {
            return null;
        }
        string resource_name = data[KEY_CARD_RESOURCE_NAME] as string;
        if (string.IsNullOrEmpty(resource_name)) {
            return null;
        }
        // For a resource name X the path is "Cards/X", resolved to a ResourceID through
        // ResourceRecords.
        string definition_path = CARD_ASSETS_PATH + resource_name;
        ResourceID resource_id = ResourceRecords.Instance.get_resource_id(definition_path);
        CardAssetInfo card_asset_info = ResourceManager.load<CardAssetInfo>(resource_id);

        // If the named asset doesn't load, the fallback asset is tried; the result can still be
        // null.
        if (card_asset_info == null) {
            definition_path = CARD_ASSETS_PATH + FALLBACK_CARD_RESOURCE_NAME;
            resource_id = ResourceRecords.Instance.get_resource_id(definition_path);
            card_asset_info = ResourceManager.load<CardAssetInfo>(resource_id);
        }

        return card_asset_info;
    }

}
