using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Encapsulates a heal action event which heals a targeted tile for a certain amount that may be limited by the maximum health
/// of the player or unit it targets.  The heal event has the same base class as targeted events (damage, ability, effect, modify property).
/// </summary>
public class BattleEventHeal : BattleEventTargeted
{
	//
	// Constructors/Finalizer
	//

    public BattleEventHeal(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
        : base(battle, units, event_dict)
    {
        // The base constructor's result is not checked here. With missing keys, the amounts stay
        // 0.
        IDictionary data_dict = get_data_dictionary(event_dict);
        if (data_dict == null)
        {
            return;
        }

        // check required keys
        if (!DictHelper.contains_all_keys(data_dict, new string[] { KEY_HEAL_AMOUNT, KEY_HP_BEFORE, KEY_HP_AFTER }))
        {
            return;
        }
        else
        {
            // get the heal amount
            int heal_amount = 0;
            if (!DictHelper.try_get_int(data_dict, KEY_HEAL_AMOUNT, out heal_amount, false))
            {
                return;
            }

            // get the hp before the heal
            int hp_begin = 0;
            if (!DictHelper.try_get_int(data_dict, KEY_HP_BEFORE, out hp_begin, false))
            {
                return;
            }

            // get the hp after the heal
            int hp_end = 0;
            if (!DictHelper.try_get_int(data_dict, KEY_HP_AFTER, out hp_end, false))
            {
                return;
            }

            this.HealAmount = heal_amount;
            this.HPBefore = hp_begin;
            this.HPAfter = hp_end;
        }
    }

    public BattleEventHeal(UnitBase target, int heal_amount, BattleEventBase parent = null)
        : base(NAME, target, parent)
    {
        this.HealAmount = heal_amount;
        this.HPBefore = target.CurrentHP;
        // HPAfter is the plain sum with no cap applied here. For example, 8 HP healed by 5 gives
        // 13.
        this.HPAfter = HPBefore + heal_amount;
    }

    //
    // Properties
	//

    public int HealAmount
    {
        get;
        private set;
    }
    public int HPAfter
    {
        get;
        private set;
    }
    public int HPBefore
    {
        get;
        private set;
    }
    /// <summary>
    /// Heal events read the target position and unit ID from heal-specific keys instead of the
    /// targeted defaults.
    /// </summary>
    protected override string KeyPosition { get { return KEY_TARGET_POSITION; } }
    protected override string KeyUnitID { get { return KEY_HEALED_UNIT_ID; } }

	//
	// Data
	//

    public const string NAME = "unitHeal";

    // JSON keys

    private const string KEY_HEAL_AMOUNT = "heal_amount";
    private const string KEY_HEALED_UNIT_ID = "healed_unit_id";
    private const string KEY_HP_AFTER = "target_hp_after";
    private const string KEY_HP_BEFORE = "hp_before";
    private const string KEY_TARGET_POSITION = "healed_unit_position";
}
