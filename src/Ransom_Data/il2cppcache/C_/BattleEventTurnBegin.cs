using UnityEngine;
using System;

/// <summary>
/// Encapsulates a turn begin battle event that marks the start of a turn and announces when it has completed.
/// </summary>
public class BattleEventTurnBegin : BattleEventBase
{       
	//
	// Constructors/Finalizer
	//

    public BattleEventTurnBegin() :
        base(NAME)
    {
    }
	
	//
	// Properties
	//
	
    public static event Action<BattleEventTurnBegin> on_battle_event_turn_begin_complete_event = null;

	//
	// Event Methods
	//

    protected override void on_begin()
    {
    }

    /// <summary>
    /// This event does not complete itself on begin, so this handler runs only when complete() is
    /// called from outside.
    /// </summary>
    protected override void on_complete()
    {
        if (on_battle_event_turn_begin_complete_event != null)
        {
            on_battle_event_turn_begin_complete_event(this);
        }
    }

	//
	// Data
	//

    public const string NAME = "turnBegin";
}
