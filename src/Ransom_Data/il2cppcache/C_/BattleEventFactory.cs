using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to create the BattleEvent object instances from the raw JSON.  Allows us to manage the factory pattern to generate certain events that need
/// to override the base class BattleEventBase behaviors or that need to manage their own sub-event chains.  This class will
/// allocate all events that come as part of the Queue JSON data, but not all events that may occur within the BattleQueueController.
/// </summary>
public static class BattleEventFactory
{
    // NOTE: this is a delegate class that returns concrete base action event object instances
    private delegate BattleEventBase Factory(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict);
    // NOTE: this hash table associates the factory delegate method with a named action event type in the server's JSON data.
    private static readonly Dictionary<string, Factory> EVENT_TYPES = new Dictionary<string, Factory>
    {
		      
		// concrete action events
        { BattleEventDamage.NAME, (battle, units, event_dict) => new BattleEventDamage(battle, units, event_dict) },
        { BattleEventHeal.NAME, (battle, units, event_dict) => new BattleEventHeal(battle, units, event_dict) },
        { BattleEventManaCoin.NAME, (battle, units, event_dict) => new BattleEventManaCoin(battle, event_dict) },
        { BattleEventModifyProperty.NAME, (battle, units, event_dict) => new BattleEventModifyProperty(battle, units, event_dict) },
	
		// concrete card events
        { "card_play", (battle, units, event_dict) => new CardActionPlay(battle, event_dict) },
	
		// unit events
        { "unitAttack", (battle, units, event_dict) => new UnitActionAttack(battle, units, event_dict) },
        { "unitBattlecry", (battle, units, event_dict) => new UnitActionBattlecry(battle, units, event_dict) },
        { "unitCriticalStrike", (battle, units, event_dict) => new UnitActionCriticalStrike(battle, units, event_dict) },
        { "unitDeathrattle", (battle, units, event_dict) => new UnitActionDeathrattle(battle, units, event_dict) },
        { "unitDeath", (battle, units, event_dict) => new UnitActionDie(battle, units, event_dict) },
        { "unitEnraged", (battle, units, event_dict) => new UnitActionEnrage(battle, units, event_dict) },
        { "unitFreeze", (battle, units, event_dict) => new UnitActionFreeze(battle, units, event_dict) },
        { "unitLootDrop", (battle, units, event_dict) => new UnitActionLootDrop(battle, units, event_dict) },
        { "unitMove", (battle, units, event_dict) => new UnitActionMove(battle, units, event_dict) },
        { "unitSpawn", (battle, units, event_dict) => new UnitActionSpawn(battle, units, event_dict) },
        { "unitTaunt", (battle, units, event_dict) => new UnitActionTaunt(battle, units, event_dict) },
    };

    private const string KEY_NAME = "name";

    /// <summary>
    /// Returns null when "name" is missing, empty or not a string, and when the constructor throws.
    /// Callers must handle null.
    /// </summary>
    public static BattleEventBase create(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
    {
        // make sure we have a name to identify what type of battle event this is in the json data
        if (!event_dict.Contains(KEY_NAME))
        {
            return null;
        }

        // grab the name and make sure it contains something
        string name = event_dict[KEY_NAME] as string;
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        // look up the event type in our hash table to grab the associated factory method
        BattleEventBase ability_action = null;

        // create the event concrete instance and return it
        Factory factory = null;

        // use the default factory method for event types without a concrete implementation
        if (!EVENT_TYPES.TryGetValue(name, out factory))
        {
            // Names not in the table become a plain BattleEventBase, which completes as soon as it
            // begins.
            factory = default_factory;
        }

        try
        {
            // Any exception from a constructor is caught and leads to a null result rather than
            // reaching the caller.
            ability_action = factory(battle, units, event_dict);
        }
        catch (Exception)
        {
        }

        return ability_action;
    }

    // NOTE: default method that wraps the base event class as a concrete event
    private static BattleEventBase default_factory(Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
    {
        // The units map is not used, because the base event has no unit or performer fields.
        return new BattleEventBase(battle, event_dict);
    }
}
