using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This is a base class used to process a battle queue event. Battle queue events are contained in a queue that tells
/// each game client what order to play out different game effects in the battle. An event typically contains a dictionary
/// data structure that encodes the information about the event and a name so we know what kind of event it is.
/// These event instances serve as an object interface to access the raw dictionary data with included helper functions
/// and to manage the announcement calls that process each step of the queue.
/// This class also serves as a base class for derived events that overload different aspects of event behavior like
/// battle ability resolution, damage resolution, healing, etc.
/// 
/// Each event has a unique ID given by the BattleQueueManager and it also has a parent ID relative to another action event 
/// that also exists in the queue.  An easy way to think about this (at least for unit effects) is that spell actions are attached
/// to the card playing event as the parent event.  The card playing event is attached as a child to the BattlecryEvent.  The BattlecryEvent is then a sub event to
/// the BattlePhaseEvent that is in charge of processing all battlecries for a battle round. A card playing effect can contain
/// multiple sub event effects depending on how fast the spell is as well.  Each sub event is 
/// considered a unique event rather than just a part of the card playing event.  When you want to trigger a sub event, you obtain the
/// card playing event by finding it with its event ID and then access its list of sub events and call the methods to trigger a sub event
/// based on the board position the spell resolved against.
/// </summary>
public class BattleEventBase
{
	//
	// Constructors/Finalizer
	//

    public BattleEventBase(string name)
    {
        // This constructor is for events built locally rather than parsed, so ID stays -1 and
        // IsValid is false unless a subclass overrides it.
        this.Name = name;
        this.ID = -1;
        this.ParentID = -1;
        this.PendingEvents = new List<BattleEventBase>();
        this.Dependencies = new List<BattleEventBase>(4);
    }

    /// <summary>
    /// Parses the common event fields: "data", "event_id" and "name" are required, and "parent_id"
    /// and the position inside "data" are optional.
    /// </summary>
    public BattleEventBase(Battle battle, IDictionary event_dict)
    {
        this.ID = -1;
        this.ParentID = -1;

        // need the required keys
        if (!DictHelper.contains_all_keys(event_dict, new string[] { KEY_DATA, KEY_EVENT_ID, KEY_NAME }))
        {
            // Without the required keys the event keeps ID -1, so IsValid reports false.
            return;
        }

        // get the event id
        int event_that_id = 0;
        if (!DictHelper.try_get_int(event_dict, KEY_EVENT_ID, out event_that_id, true))
        {
            return;
        }

        this.ID = event_that_id;

        // get the optional name
        string name = null;
        if (DictHelper.try_get_object<string>(event_dict, KEY_NAME, out name, true))
        {
            this.Name = name;
        }

        // get the optional parent ID
        if (DictHelper.try_get_int(event_dict, KEY_PARENT_ID, out event_that_id, false))
        {
            // Without "parent_id" the event keeps -1 and is treated as a root event by
            // apply_sub_event.
            this.ParentID = event_that_id;
        }

        IDictionary data_dict = get_data_dictionary(event_dict);
        if (data_dict != null && data_dict.Contains(KEY_POSITION))
        {
            this.Position = IntVector2.create(data_dict[KEY_POSITION]);
        }

        this.PendingEvents = new List<BattleEventBase>();
        this.Dependencies = new List<BattleEventBase>(4);
    }

    //
    // Properties
	//

    public List<BattleEventBase> Dependencies
    {
        get;
        private set;
    }
    public int ID
    {
        get;
        private set;
    }
    public bool IsActive
    {
        get { return this.State == BattleActionState.Active; }
    }
    public string Name
    {
        get;
        private set;
    }
    public virtual bool IsProbabalistic { get { return false; } }
    public virtual bool IsSerial { get { return false; } }
    public virtual bool IsSplash { get { return false; } }
    /// <summary>
    /// An ID of -1 marks an event that was never given an ID or failed to parse.
    /// </summary>
    public virtual bool IsValid { get { return this.ID >= 0; } }
    public BattleEventBase Parent
    {
        get;
        protected set;
    }
    public int ParentID
    {
        get;
        protected set;
    }
    public List<BattleEventBase> PendingEvents
    {
        get;
        private set;
    }

    public IntVector2 Position
    {
        get;
        protected set;
    }
    public int SequenceID
    {
        get;
        private set;
    }

    public BattleActionState State
    {
        get;
        private set;
    }

    //
    // Delegate Methods
	//

    public static Action<BattleEventBase> on_battle_event_flyoff_trigger_event = null;


    //
    // Public Methods
    //

    public override string ToString()
    {
        return string.Format("{0}({1})", Name, ID);
    }

    /// <summary>
    /// Attaches sub_event under this event or under the first descendant whose ID equals its
    /// ParentID, searching depth-first. Returns false if no event in this subtree owns it.
    /// </summary>
    public virtual bool apply_sub_event(BattleEventBase sub_event)
    {
        // sanity check
        if (sub_event == this)
        {
            return false;
        }

        // maybe we already have it?
        if (this.PendingEvents.Contains(sub_event))
        {
            return true;
        }

        // check to see if we are the owner of this sub event
        if (sub_event.ParentID == this.ID)
        {
            // attach it to this action event
            this.PendingEvents.Add(sub_event);
            sub_event.Parent = this;

            // on_queued only gives dependencies to children that are already present, so a child
            // attached after queuing has to pick up the same dependency here.
            if (this.State == BattleActionState.Queued)
            {
				sub_event.Dependencies.add_unique(this, false);
            }

            return true;
        }

        for (int i = 0; i < this.PendingEvents.Count; ++i)
        {
            if (this.PendingEvents[i].apply_sub_event(sub_event))
            {
                return true;
            }
        }

        return false;
    }

    public virtual IEnumerable<IntVector2> get_effected_tiles()
    {
        yield break;
    }

    /// <summary>
    /// The caller's list is reused and cleared. Only direct targeted children count, and splash
    /// targets are left out.
    /// </summary>
    public virtual void get_target_tiles(ref List<IntVector2> targets)
    {
        if (targets == null)
        {
            targets = new List<IntVector2>();
        }
        else
        {
            targets.Clear();
        }

        for (int i = 0; i < this.PendingEvents.Count; ++i)
        {
            BattleEventTargeted targeted_event = this.PendingEvents[i] as BattleEventTargeted;
            if (targeted_event != null && !targeted_event.IsSplash)
            {
                targets.Add(targeted_event.Position);
            }
        }
    }

    /// <summary>
    /// Puts the event into the ready state so that when all of it's dependencies are cleared, the event will begin execution.
    /// </summary>
    public virtual void trigger()
    {
        // A queued event with dependencies left does nothing here. It begins once the parent's
        // trigger_sub_events has removed the parent from its Dependencies.
        if (this.State == BattleActionState.Queued && this.Dependencies.Count == 0)
        {
            this.begin();
        }
    }
    /// <summary>
    /// Triggers all sub events whose target position is equal to the given board position.  This will cause the triggered sub events to be readied
    /// for execution.
    /// </summary>
    public virtual void trigger_sub_events(IntVector2 board_position, bool trigger_splash)
    {
        // Matching uses ==. When begin passes null, this finds a child whose Position is also
        // null, if there is one.
        int ndx = this.PendingEvents.FindIndex(x => x.Position == board_position);
        if (!PendingEvents.is_index_valid(ndx))
        {
            if (board_position == null)
            {
                return;
            }
            else if (!trigger_splash && board_position != this.Position)
            {
                return;
            }
            else if (PendingEvents.Count == 0)
            {
                return;
            }

            // With no match, it falls back to the first pending child, but only for splash
            // triggering or for this event's own position.
            ndx = 0;
        }

        this.trigger_sub_events(ndx, trigger_splash);
    }

    public virtual void preview()
    {
        if (on_battle_event_preview_event != null)
        {
            on_battle_event_preview_event(this);
        }

        // Children of a probabilistic event are not previewed, because their outcome may not
        // happen.
        if (this.IsProbabalistic)
        {
            return;
        }

        for (int i = 0; i < this.PendingEvents.Count; ++i)
        {
            this.PendingEvents[i].preview();
        }
    }
    public virtual void cancel()
    {
        // Cancelling marks the event Complete without calling on_complete or raising the complete
        // event.
        this.State = BattleActionState.Complete;

        if (on_battle_event_cancel_event != null)
        {
            on_battle_event_cancel_event(this);
        }
    }

    /// <summary>
    /// Only takes effect from the Default state, so queuing twice does not reset SequenceID or add
    /// duplicate dependencies.
    /// </summary>
    public virtual void on_queued(int sequence_id)
    {
        if (this.State != BattleActionState.Default)
        {
            return;
        }

        this.State = BattleActionState.Queued;
        this.SequenceID = sequence_id;

        // these parents are the antecedents of this action and we can't resolve without them fully resolving
        for (int i = 0; i < PendingEvents.Count; ++i)
        {
			// Each child now waits on this event until this event triggers it.
			PendingEvents[i].Dependencies.add_unique(this, false);
        }

        if (on_battle_event_queued_event != null)
        {
            on_battle_event_queued_event(this);
        }
    }

    /// <summary>
    /// Execute the action to start resolving it.  This is the public function used to begin action playback.
    /// </summary>
    public void begin()
    {
        // State must be Active before on_begin runs, because the base on_begin calls complete().
        // For a plain event the order is Active, Complete, the complete event, sub events with a
        // null position triggered, and then the begin event.
        this.State = BattleActionState.Active;

        this.on_begin();
        this.trigger_sub_events(null, false);

        if (on_battle_event_begin_event != null)
        {
            on_battle_event_begin_event(this);
        }
    }
	
    public void complete()
    {
        this.State = BattleActionState.Complete;
        this.on_complete();

        if (on_battle_event_complete_event != null)
        {
            on_battle_event_complete_event(this);
        }
    }

    /// <summary>
    /// The search starts at Parent, not at this event, and returns null if no ancestor is of type
    /// T.
    /// </summary>
    public T find_ancestor<T>() where T : BattleEventBase
    {
        BattleEventBase ancestor = this.Parent;

        while (ancestor != null && !(ancestor is T))
        {
            ancestor = ancestor.Parent;
        }

        return ancestor as T;
    }
    
    public void trigger_flyoffs()
    {
        // Fly-offs fire at most once per event, even if several paths call this.
        if (this.m_has_triggered_flyoffs)
        {
            return;
        }

        this.m_has_triggered_flyoffs = true;

        for (int i = 0; i < PendingEvents.Count; ++i)
        {
            BattleEventBase child = PendingEvents[i];
            if (child is BattleEventTargeted)
            {
                // gets the call to start the spell fly-offs
                PendingEvents[i].trigger_flyoffs();
            }
        }

        // called after the children have done their flyoffs so the children know about their halt-on-hit properties
        if (on_battle_event_flyoff_trigger_event != null)
        {
            on_battle_event_flyoff_trigger_event(this);
        }
    }

    //
    // Overridable Methods
	//

    protected virtual void calculate_damage_stats(DamageStats damage_stats, IDamageSource performer)
    {
        if (damage_stats == null)
        {
            return;
        }

        // Triggered children have already been removed from PendingEvents, so only children not
        // yet triggered are counted.
        for (int child_ndx = 0; child_ndx < this.PendingEvents.Count; ++child_ndx)
        {
            BattleEventBase child = this.PendingEvents[child_ndx];
            child.calculate_damage_stats(damage_stats, performer);
        }
    }

    /// <summary>
    /// By default an event completes as soon as it begins. Subclasses that play something out
    /// override this and call complete() themselves.
    /// </summary>
    protected virtual void on_begin()
    {
        this.complete();
    }

    protected virtual void on_complete()
    {
    }
	
    //
    // Helper Methods
	//

    protected IDictionary get_data_dictionary(IDictionary event_dict)
    {
        IDictionary data = event_dict[KEY_DATA] as IDictionary;

        return data;
    }
    protected void trigger_sub_events(int sub_event_index, bool trigger_splash)
    {
        if (!this.PendingEvents.is_index_valid(sub_event_index))
        {
            return;
        }

        do
        {
            // only trigger the one event at this point and leave the rest lined up in the queue to be resolved after this one
            BattleEventBase sub_action = this.PendingEvents[sub_event_index];
            // The dependency must be removed before trigger(), because trigger() only begins an
            // event once Dependencies is empty.
            sub_action.Dependencies.Remove(this);
            sub_action.trigger();

            // remove this event so it isn't triggered again or considered as a dependency
            this.PendingEvents.RemoveAt(sub_event_index);

        } while (trigger_splash && (sub_event_index < this.PendingEvents.Count && this.PendingEvents[sub_event_index].IsSplash));
    }

	//
	// Data
	//

    public static event Action<BattleEventBase> on_battle_event_begin_event = null;
    public static event Action<BattleEventBase> on_battle_event_cancel_event = null;
    public static event Action<BattleEventBase> on_battle_event_complete_event = null;
    public static event Action<BattleEventBase> on_battle_event_preview_event = null;
    public static event Action<BattleEventBase> on_battle_event_queued_event = null;

    // event dictionary keys
    public const string KEY_PARENT_ID = "parent_id";
    private const string KEY_DATA = "data";
    private const string KEY_EVENT_ID = "event_id";
    private const string KEY_NAME = "name";
    private const string KEY_POSITION = "position";

    private bool m_has_triggered_flyoffs;
}
