using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tabulate stats for performed damage.
/// </summary>
public class DamageStats
{
    /// <summary>
    /// An accumulator that calculate_damage_stats adds to as it walks an event tree.
    /// </summary>
    public DamageStats()
    {
    }

    public bool IsLethal
    {
        get;
        set;
    }
    public int TotalDamage
    {
        get;
        set;
    }
    public int TowerDamage
    {
        get;
        set;
    }
    public int UnitDamage
    {
        get;
        set;
    }
}

/// <summary>
/// Damage events approximately correspond to a damage command that was received from the received Battle JSON data from the server.
/// A damage event may be a sub action to another event.  It contains the helper data structures to determine who was the
/// target of the damaging effect, who performed the effect, and other targets that also take damage from the same event.
/// </summary>
public class BattleEventDamage : BattleEventTargeted
{
	//
	// Constructors/Finalizer
	//

    static BattleEventDamage()
    {
        // Maps the JSON "type" strings to DamageType. Both "splash" and "splashDamage" make
        // IsSplash true.
        Dictionary<string, DamageType> damage_type_names = new Dictionary<string, DamageType>();
        damage_type_names.Add("basic", DamageType.Basic);
        damage_type_names.Add("confuse", DamageType.Confuse);
        damage_type_names.Add("counter", DamageType.Counter);
        damage_type_names.Add("splash", DamageType.Splash);
        damage_type_names.Add("splashDamage", DamageType.SplashDamage);
        damage_type_names.Add("serial", DamageType.Serial);

        DAMAGE_TYPES = damage_type_names;
    }

    public BattleEventDamage(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    {
        // DamageType stays Invalid until every required field has parsed, so any early return
        // leaves IsValid false.
        this.DamageType = DamageType.Invalid;

        if (!base.IsValid)
        {
            // don't parse other data
            return;
        }

        IDictionary data_dict = this.get_data_dictionary(event_dict);
        if (data_dict == null)
        {
            return;
        }

        // check required keys
        if (!DictHelper.contains_all_keys(data_dict, new string[] { KEY_DAMAGE_AMOUNT, KEY_HP_BEFORE, KEY_HP_NEW }))
        {
            return;
        }

        // get damage type
        DamageType type = DamageType.Invalid;
        if (!DictHelper.try_get_enum<DamageType>(data_dict, KEY_TYPE, DAMAGE_TYPES, out type, false))
        {
            type = DamageType.Invalid;
            return;
        }

        // get the damage amount
        int damage = 0;
        if (!DictHelper.try_get_int(data_dict, KEY_DAMAGE_AMOUNT, out damage, false))
        {
            return;
        }

        // get the hp before the attack
        int hp_begin = 0;
        if (!DictHelper.try_get_int(data_dict, KEY_HP_BEFORE, out hp_begin, false))
        {
            return;
        }

        // get the hp after the attack
        int hp_end = 0;
        if (!DictHelper.try_get_int(data_dict, KEY_HP_NEW, out hp_end, false))
        {
            return;
        }

        // get the optional damage method if present (determines if the damage was an avoidable miss)
        string damage_method = null;
        // Only the method value "P" marks the damage as probabilistic. A missing key or any other
        // value leaves it false.
        this.IsEffectProbabalistic = DictHelper.try_get_object<string>(data_dict, KEY_DAMAGE_METHOD, out damage_method, false) && damage_method == "P";
        this.DamageAmount = damage;
        this.DamageType = type;
        this.HPBefore = hp_begin;
        this.HPNew = hp_end;

        if (battle == null || battle.UnitManager == null || this.Unit.Owner == null)
        {
            return;
        }

        BattlePlayerType player_type = this.Unit.Owner.BattlePlayerType;
        // DamageIntensity stays 0 when there is no battle, no unit manager or no owner.
        this.DamageIntensity = battle.get_damage_intensity(player_type, damage);
    }

    public BattleEventDamage(UnitBase target, int damage_amount, DamageType damage_type = DamageType.Basic, BattleEventBase parent = null)
        : base(NAME, target, parent)
    {
        this.DamageType = damage_type;
        this.DamageAmount = damage_amount;
        this.HPBefore = target.CurrentHP;
        // HPNew is clamped at zero while DamageAmount keeps the full value. For example, 3 HP and
        // 5 damage give HPNew 0 with DamageAmount 5.
        this.HPNew = Math.Max(0, HPBefore - damage_amount);
    }

    //
    // Properties
	//

    public int DamageAmount
    {
        get;
        private set;
    }
    public float DamageIntensity
    {
        get;
        private set;
    }
    public DamageType DamageType
    {
        get;
        private set;
    }
    public int HPBefore
    {
        get;
        private set;
    }
    public int HPNew
    {
        get;
        private set;
    }

    public override UnitAnimStateType AnimationType
    {
        // Damage a unit does to itself does not play a flinch.
        get { return this.Unit != this.PerformerUnit ? UnitAnimStateType.Flinch : UnitAnimStateType.Invalid; }
    }
    public float HpBeforePercentage
    {
        // The float cast avoids integer division. For example, 15 of 20 HP gives 0.75.
        get { return (float)this.HPBefore / Unit.MaxHP; }
    }
    public bool IsCritical
    {
        get
        {
            // Only a direct UnitActionAttack parent can mark the damage critical.
            UnitActionAttack attack_action = this.Parent as UnitActionAttack;
            bool is_crit = attack_action != null && attack_action.IsCritical;
            return is_crit;
        }
    }
    public override bool IsSerial { get { return this.DamageType == DamageType.Serial; } }
    public override bool IsSplash { get { return this.DamageType == DamageType.Splash || this.DamageType == DamageType.SplashDamage; } }
    public override bool IsValid { get { return base.IsValid && this.DamageType != DamageType.Invalid; } }

    //
    // Helpers Methods
	//

    protected override void calculate_damage_stats(DamageStats damage_stats, IDamageSource performer)
    {
        if (damage_stats == null)
        {
            return;
        }
        // Only damage from the given performer counts, and the stats must be gathered per
        // performer.
        if (!performer.Equals(this.Performer))
        {
            return;
        }

        // Each counted event adds to TotalDamage and to exactly one of TowerDamage or UnitDamage.
        damage_stats.TotalDamage += DamageAmount;
        if (this.Unit.UnitType == UnitType.Tower)
        {
            damage_stats.TowerDamage += DamageAmount;
        }
        else
        {
            damage_stats.UnitDamage += DamageAmount;
        }

        // Children such as splash damage are added after this event's own amount.
        base.calculate_damage_stats(damage_stats, performer);
    }
	
	//
	// Data
	//

    private static readonly Dictionary<string, DamageType> DAMAGE_TYPES;


    // JSON keys
    public const string NAME = "unitDamage";
    private const string KEY_DAMAGE_AMOUNT = "damage_amount";
    private const string KEY_DAMAGE_METHOD = "damage_method";
    private const string KEY_HP_BEFORE = "hp_before";
    private const string KEY_HP_NEW = "hp_new";
    private const string KEY_TYPE = "type";
}
