/*
 * Wraps a mana coin queue event, filled in from the event dictionary by the base constructor and
 * then by apply_event_data. Heal sub events that the base accepts are kept as HealAction. Begin
 * and complete are announced through this type's own static events. Because on_begin does not call
 * the base, begin() leaves the event Active, so something else must call complete().
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// BattleEventManaCoin encapsulates the coin action.
/// </summary>
public class BattleEventManaCoin : BattleEventBase
{       
	//
	// Constructors/Finalizer
	//

    public BattleEventManaCoin(Battle battle, IDictionary event_dict) : 
        base(battle, event_dict)
    {
    }

	//
	// Properties
	//
	
	public static event Action<BattleEventManaCoin> on_battle_event_mana_coin_begin_event = null;
    public static event Action<BattleEventManaCoin> on_battle_event_mana_coin_complete_event = null;
	
    public BattleEventHeal HealAction
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the ID of the player receiving the mana
    /// </summary>
    public string PlayerID
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the mana before anything is applied.
    /// </summary>
    public int ManaBefore
    {
        get;
        private set;
    }

    public int ManaBonus
    {
        get;
        private set;
    }
    public int ManaAfter
    {
        get;
        private set;
    }
	
	//
	// Event Methods
	//

    public override bool apply_sub_event(BattleEventBase sub_event)
    {
        // The base also returns true when the event is already pending or a descendant adopted it,
        // so a deeper heal can still become HealAction.
        if (!base.apply_sub_event(sub_event))
        {
            return false;
        }

        if (sub_event is BattleEventHeal)
        {
            this.HealAction = sub_event as BattleEventHeal;
        }

        return true;
    }
	
	//
	// Methods
	//

    public void apply_event_data(IDictionary data)
    {
        // sanity check
        if (data == null || !data.Contains(KEY_PLAYER_ID))
        {
            return;
        }

        // Yields null when the value is not a string.
        this.PlayerID = data[KEY_PLAYER_ID] as string;

        // get the required data
        int mana = 0;
        if (DictHelper.try_get_int(data, KEY_MANA_BEFORE, out mana, true))
        {
            ManaBefore = mana;
        }
        if (DictHelper.try_get_int(data, KEY_MANA_AFTER, out mana, true))
        {
            ManaAfter = mana;
        }

        // Mana 3 before and 5 after gives 2. If a key is missing, the old value stays (0 at
        // first), so an after value of 4 alone gives 4.
        ManaBonus = ManaAfter - ManaBefore;
    }

    protected override void on_begin()
    {
        if (on_battle_event_mana_coin_begin_event != null)
        {
            on_battle_event_mana_coin_begin_event(this);
        }
    }
    protected override void on_complete()
    {
        if (on_battle_event_mana_coin_complete_event != null)
        {
            on_battle_event_mana_coin_complete_event(this);
        }
    }
	
	//
	// Data
	//

    // JSON keys
    public const string NAME = "playerManaCoinUseBase";
    private const string KEY_MANA_BEFORE = "mana_before";
    private const string KEY_MANA_AFTER = "mana_after";
    private const string KEY_PLAYER_ID = "player_id";
}
