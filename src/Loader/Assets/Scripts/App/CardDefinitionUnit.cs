/*
 * Turns one unit card's raw dictionary into typed per-level stats, and then into per-level display
 * strings. apply_data checks and parses the data, returning false when a required key is missing
 * or parsing throws, and builds Abilities from the abilities list. build_display_value_table then
 * walks levels 1 to MaxLevel and reads each stat array at index level - 1. For each level it
 * writes attack damage tokens, merges each ability reference's display values and adds critical
 * strike bonus tokens. It also fills m_table_abilities, so get_abilities returns empty lists until
 * that table has been built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CardDefinitionUnit : CardDefinitionExternalBase
{
    #region     public

    public const string KEY_ABILITIES = "abilities";
    public const string KEY_ALL = "all";
    public const string KEY_ATTACK_DAMAGE = "attack_damage";
    public const string KEY_ATTACK_RANGE = "attack_range";
    public const string KEY_DEPLOY_LOCATION = "deploy_location";
    public const string KEY_DEPLOY_RANGE = "deploy_range";
    public const string KEY_HP = "hp_base";
    public const string KEY_MOVE_RANGE = "move_range";
    public const string KEY_TOWER = "tower";
    public const string KEY_TROOP = "troop";
    public const string KEY_TYPE = "type";
    public const string KEY_UNIT_RESOURCE_NAME = "unit_resource_name";
    /// <summary>
    /// Used only when unit_resource_name is absent; a present but non-string value yields null
    /// instead of this name.
    /// </summary>
    public const string FALLBACK_UNIT_RESOURCE_NAME = "UnitBeastDireWolf00";

    #endregion  public

    #region private

    private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_ALL = "[ATTACK_DAMAGE_AMOUNT_ALL]";
    private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER = "[ATTACK_DAMAGE_AMOUNT_TOWER]";
    private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER_DELTA = "[ATTACK_DAMAGE_AMOUNT_TOWER_DELTA]";
    private const string DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TROOP = "[ATTACK_DAMAGE_AMOUNT_TROOP]";

    /// <summary>
    /// Only presence is checked here. attack_damage is not listed, yet apply_data still returns
    /// false without a usable attack_damage dictionary, because indexing the null result throws
    /// inside the try block.
    /// </summary>
    private static readonly string[] REQUIRED_KEYS = new string[]{KEY_HP, KEY_MOVE_RANGE, KEY_DEPLOY_LOCATION, KEY_DEPLOY_RANGE};
    
    /// <summary>
    /// Ability references keyed by level 1..MaxLevel; written only by build_display_value_table and
    /// read by get_abilities.
    /// </summary>
    private Dictionary<int, List<CardAbilityReferenceBase>>  m_table_abilities = new Dictionary<int, List<CardAbilityReferenceBase>>();

    #endregion private

    #region     functions

    #region public
    
    public CardDefinitionUnit()
    {
    }

    public int[] AttackDamageAll { get; private set; }

    public int[] AttackDamageTroop { get; private set; }

    public int[] AttackDamageTower { get; private set; }
    
    public List<CardAbilityBase> Abilities { get; private set; }

    public int[] AttackRange { get; private set; }

    public int[] HP { get; private set; }

    public int[] MoveRange { get; private set; }

    public DeployLocation DeployLocation { get; private set; }

    public int[] DeployRange { get; private set; }

    public string UnitResourceName { get; private set; }

    public override CardType CardType
    {
        get
        {
            return CardType.Unit;
        }
    }

    public override bool apply_data(string id, IDictionary data)
    {
        // The base class parses its part first; types are not checked here, so wrongly typed
        // values are caught by the try block below.
        if (!base.apply_data(id, data) || !DictHelper.contains_all_keys(data, REQUIRED_KEYS))
        {
            return false;
        }

        try
        {
            // attack_range is optional and defaults to a one-entry array holding 1.
            AttackRange = data.Contains(KEY_ATTACK_RANGE) ? ListHelper.to_array_int(data[KEY_ATTACK_RANGE] as IList) : new int[] { 1 };
            HP = ListHelper.to_array_int(data[KEY_HP] as IList);
            MoveRange = ListHelper.to_array_int(data[KEY_MOVE_RANGE] as IList);
            // Case-insensitive parse; an unknown name, or a non-string value that casts to null,
            // makes Enum.Parse throw, which the catch turns into false.
            DeployLocation = (DeployLocation)Enum.Parse(typeof(DeployLocation), data[KEY_DEPLOY_LOCATION] as string, true);
            DeployRange = ListHelper.to_array_int(data[KEY_DEPLOY_RANGE] as IList);
            IDictionary attack_damage = data[KEY_ATTACK_DAMAGE] as IDictionary;
            AttackDamageAll = ListHelper.to_array_int(attack_damage[KEY_ALL] as IList);
            AttackDamageTower = ListHelper.to_array_int(attack_damage[KEY_TOWER] as IList);
            AttackDamageTroop = ListHelper.to_array_int(attack_damage[KEY_TROOP] as IList);
            if (data.Contains(KEY_UNIT_RESOURCE_NAME))
            {
                UnitResourceName = data[KEY_UNIT_RESOURCE_NAME] as string;
            }
            else
            {
                UnitResourceName = FALLBACK_UNIT_RESOURCE_NAME;
            }
        }
        catch (Exception)
        {
            // Properties assigned before the exception keep their values even though the card is
            // rejected.
            return false;
        }

        // A non-list value yields null and leaves Abilities empty. This part runs outside the try,
        // so exceptions here are not turned into false.
        IList abilities = data[KEY_ABILITIES] as IList;
        Abilities = new List<CardAbilityBase>();
        if (abilities != null)
        {
            for (int i = 0; i < abilities.Count; ++i)
            {
                // Entries for which CardAbilityBase.create returns null are dropped, so Abilities
                // may be shorter than the source list.
                CardAbilityBase ability = CardAbilityBase.create(abilities[i] as IDictionary);
                if (ability != null)
                {
                    Abilities.Add(ability);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, or a new empty list for a level that has none,
    /// including every level before build_display_value_table has run.
    /// </summary>
    public List<CardAbilityReferenceBase> get_abilities(int level)
    {
        List<CardAbilityReferenceBase> abilities;
        if (m_table_abilities.TryGetValue(level, out abilities))
        {
            return abilities;
        }
        return new List<CardAbilityReferenceBase>();
    }
    
    public bool has_ability(CardAbilityType ability_type)
    {
        CardAbilityBase ability = Abilities.FirstOrDefault(x => x.AbilityType == ability_type);
        return ability != null;
    }

    protected override Dictionary<int, Dictionary<string, string>> build_display_value_table()
    {
        // The base table must already hold an entry for every level 1..MaxLevel, since table[i] is
        // indexed directly below.
        Dictionary<int, Dictionary<string, string>> table = base.build_display_value_table();
        for (int i = 1; i <= MaxLevel; ++i)
        {
            List<CardAbilityReferenceBase> abilities = CardAbilityReferenceBase.create(i, Abilities);
            m_table_abilities[i] = abilities;
            
            // Levels are 1-based while arrays are 0-based, so level 1 reads entry 0.
            int attack_damage_all = ListHelper.get_clamped_entry(AttackDamageAll, i - 1);
            int attack_damage_tower = ListHelper.get_clamped_entry(AttackDamageTower, i - 1);
            int attack_damage_troop = ListHelper.get_clamped_entry(AttackDamageTroop, i - 1);
            table[i][DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_ALL] = attack_damage_all.ToString();
            table[i][DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER] = attack_damage_tower.ToString();
            // Tower delta is tower minus all damage; with all 40 and tower 55 the token is "15",
            // and it can be negative.
            table[i][DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TOWER_DELTA] = (attack_damage_tower - attack_damage_all).ToString();
            table[i][DISPLAY_VALUE_KEY_ATTACK_DAMAGE_AMOUNT_TROOP] = attack_damage_troop.ToString();
            foreach (CardAbilityReferenceBase ability in abilities)
            {
                Dictionary<string, string> ability_values = ability.get_display_values_table();
                foreach (KeyValuePair<string, string> kvp in ability_values)
                {
                    //make sure we don't overwrite anything...
                    if (table[i].ContainsKey(kvp.Key))
                    {
                        continue;
                    }
                    // Base and unit tokens, and those of earlier abilities, win over later
                    // abilities that use the same key.
                    table[i][kvp.Key] = kvp.Value;
                }

                //////////////////////////////////
                //  Specialization overrides    //
                //////////////////////////////////
                CardAbilityReferenceCriticalStrike critical = ability as CardAbilityReferenceCriticalStrike;
                // The bonus is the truncated gap between normal and scaled damage plus
                // DamageAdded: damage 40 with scale 1.5 gives |40 - 60| = 20, and with DamageAdded
                // 5 the token is "25". These keys skip the overwrite check, so a later critical
                // strike ability replaces an earlier one's values.
                if (critical != null)
                {
                    float damage_scale = critical.DamageScale;
                    int damage_all = (int)(Math.Abs(attack_damage_all - (attack_damage_all * damage_scale)));
                    int damage_tower = (int)(Math.Abs(attack_damage_tower - (attack_damage_tower * damage_scale)));
                    int damage_troop = (int)(Math.Abs(attack_damage_troop - (attack_damage_troop * damage_scale)));
                    table[i]["[CRITICAL_STRIKE_BONUS_DAMAGE_ALL]"] = (damage_all + critical.DamageAdded).ToString();
                    table[i]["[CRITICAL_STRIKE_BONUS_DAMAGE_TOWER]"] = (damage_tower + critical.DamageAdded).ToString();
                    table[i]["[CRITICAL_STRIKE_BONUS_DAMAGE_TROOPS]"] = (damage_troop + critical.DamageAdded).ToString();
                }
            }
        }
        return table;
    }

    #endregion public

    #endregion functions

}
