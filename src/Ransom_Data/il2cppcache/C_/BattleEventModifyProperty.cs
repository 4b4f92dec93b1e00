using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handles a JSON event that is generated when a unit gets modified by a buff or debuff.
/// </summary>
public class BattleEventModifyProperty : BattleEventTargeted
{
	//
	// Constructors/Finalizer
	//

    public BattleEventModifyProperty(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    {
        // StatusEffectType stays Invalid unless the base parsed and the data contains "type",
        // which keeps IsValid false.
        this.StatusEffectType = StatusEffectType.Invalid;

        if (!base.IsValid)
        {
            // no data fields or keys
            return;
        }

        IDictionary data_dict = this.get_data_dictionary(event_dict);
        if (data_dict == null)
        {
            return;
        }

        // check to make sure we have to correct keys to parse the status effect type
        if (!data_dict.Contains(KEY_TYPE))
        {
            return;
        }

        // The full event dictionary is passed here, not data_dict.
        this.StatusEffectType = StatusEffectHelper.get_status_effect_event(event_dict);
    }

    public BattleEventModifyProperty(UnitBase target_unit, StatusEffectType status_effect_type, BattleEventBase parent)
        : base(NAME, target_unit, parent)
    {
        this.StatusEffectType = status_effect_type;
    }

    public StatusEffectType StatusEffectType
    {
        get;
        private set;
    }

    public override UnitAnimStateType AnimationType
    {
        get
        {
            // Only Confuse and Disarm play a flinch. Every other status shows no reaction
            // animation.
            switch (StatusEffectType)
            {
                case StatusEffectType.Confuse:
                case StatusEffectType.Disarm:
                    return UnitAnimStateType.Flinch;
                default:
                    return UnitAnimStateType.Invalid;
            }
        }
    }
    public override bool IsValid { get { return base.IsValid && this.StatusEffectType != StatusEffectType.Invalid; } }
    public bool ModifiesAttackDamage
    {
        get { return StatusEffectType == StatusEffectType.Disarm || StatusEffectType == StatusEffectType.AttackBuff; }
    }
	
	//
	// Data
	//

    // JSON keys
    public const string NAME = "unitModifyProperty";
    private const string KEY_TYPE = "type";
}
