using SRF;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class for handling execution of battle events.
/// </summary>
[System.Serializable]
public class BattleActionManager
{
    public const string ACTION_QUEUE_LOG_ID = "ActionQueue";

    public static Action on_battle_action_manager_queue_empty_event = null;

    //---------------------------------------------------------------------
    // Members
    //---------------------------------------------------------------------

    // events queue
    private Dictionary<int, BattleEventBase> m_event_queue = new Dictionary<int, BattleEventBase>();
    /// <summary>
    /// Depth of nested dequeue_event calls. The queue-empty callback fires only when this returns
    /// to zero.
    /// </summary>
    private int m_dequeue_count;
    private int m_last_sequence_id;
    /// <summary>
    /// Indexed [Col, Row] on a 7x5 board. Each cell holds the last event enqueued that touches that
    /// tile, so the next event on the tile can wait for it.
    /// </summary>
    private BattleEventBase[,] m_effected_tiles = new BattleEventBase[7, 5];
    /// <summary>
    /// Events with no remaining dependencies that are waiting for begin_events to trigger them.
    /// </summary>
    private List<BattleEventBase> m_unblocked_events = new List<BattleEventBase>(4);

    public BattleActionManager()
    {
    }

    public int NumActionsRemaining { get { return m_event_queue.Count; } }

    public void setup()
    {
        // hook into timeline stuff so that we can remove events when users forfeit
        BattleEventBase.on_battle_event_cancel_event += on_battle_event_cancel_listener;
        BattleEventBase.on_battle_event_complete_event += on_battle_event_complete_listener;
    }

    public void shutdown()
    {
        BattleEventBase.on_battle_event_cancel_event -= on_battle_event_cancel_listener;
        BattleEventBase.on_battle_event_complete_event -= on_battle_event_complete_listener;

        cancel_events();
    }

    public bool is_queued(BattleEventBase action)
    {
        return action != null && m_event_queue.ContainsKey(action.SequenceID);
    }

    public void begin_events()
    {
        while (m_unblocked_events.Count > 0)
        {
            BattleEventBase event_to_trigger = m_unblocked_events.pop();
            // Events cancelled or started since they were unblocked are dropped, not triggered.
            if (event_to_trigger.State == BattleActionState.Queued)
            {
                event_to_trigger.trigger();
            }
        }
    }

    public void cancel_events()
    {
        m_unblocked_events.Clear();

        if (m_event_queue.Count == 0)
            return;
        
        // cancel() may re-enter dequeue_event through the cancel listener, which removes entries
        // from m_event_queue. Iterating a copy keeps the dictionary from changing while it is
        // enumerated.
        List<BattleEventBase> queue_copy = m_event_queue.Values.ToList();
        for(int queue_index = 0; queue_index < queue_copy.Count; queue_index++)
        {
            queue_copy[queue_index].cancel();
        }
        m_event_queue.Clear();
    }

    // Add this event to the action queue.
    public void enqueue_event(BattleEventBase battle_event, bool auto_begin = true)
    {
        if (battle_event == null)
            return;
        
		// An event already queued under its SequenceID is ignored, not queued twice.
		if (m_event_queue.ContainsKey (battle_event.SequenceID))
			return;

		// Sequence numbers are assigned sequentially in the order in which the event is enqueued.
		int next_sequence_number = ++m_last_sequence_id;

		// remove dependencies on any event we do not have in our queue anymore
		battle_event.Dependencies.RemoveAll(x => { return m_event_queue.ContainsKey(x.SequenceID) == false; });

        // Add dependency to all units actions such that they are performed in sequence
        if (battle_event is UnitActionBase)
        {
            UnitActionBase action = battle_event as UnitActionBase;
            if (action.Unit.ActionQueue.Count > 0)
            {
                // Chaining onto the unit's last queued action makes one unit's actions run
                // strictly in sequence.
                battle_event.Dependencies.add_unique(action.Unit.ActionQueue.last(), false);
            }
        }

        // Add dependencies to actions happening within the same tile
        foreach (var tile in battle_event.get_effected_tiles())
        {
            // Tiles outside the 7x5 grid add no ordering.
            if(ArrayExtensions.is_index_valid_multi_dimensional(m_effected_tiles, tile.Col, tile.Row))
            {
                // set dependency on the current event in the event queue
                BattleEventBase effected_tile = m_effected_tiles[tile.Col, tile.Row];
                if (effected_tile != null && m_event_queue.ContainsKey(effected_tile.SequenceID))
                {
                    battle_event.Dependencies.add_unique(effected_tile, false);
                }

                // make sure that the new event is the next event for that tile
                m_effected_tiles[tile.Col, tile.Row] = battle_event;
            }
        }

        // Add event to queue
        m_event_queue[next_sequence_number] = battle_event;
        battle_event.on_queued(next_sequence_number);

        // perform action if there are no dependencies
        if (battle_event.Dependencies.Count == 0)
        {
            // With auto_begin false the event is held until begin_events is called.
            if (auto_begin)
                battle_event.trigger();
            else
                m_unblocked_events.add_unique(battle_event, false);
        }
    }

    public List<BattleEventBase> debug_get_events()
    {
        // Always null outside debug builds.
        if (Debug.isDebugBuild == false)
            return null;

        return m_event_queue.Values.OrderBy(x => x.SequenceID).ToList();
    }

    /// <summary>
    /// Removes this event from the queue and checks if that event was a dependency for another event.
    /// </summary>
    private void dequeue_event(BattleEventBase battle_event)
    {
        if (m_event_queue.Remove(battle_event.SequenceID) == false) return;

        m_dequeue_count++;
        foreach (KeyValuePair<int, BattleEventBase> kvp in m_event_queue)
        {
            // Events already running are not re-triggered. Only waiting events are unblocked.
            if (kvp.Value.IsActive) continue;

            kvp.Value.Dependencies.Remove(battle_event);
            if (kvp.Value.Dependencies.Count == 0)
            {
                m_unblocked_events.add_unique(kvp.Value, false);
            }
        }
        // Triggered events may complete at once and re-enter dequeue_event before this call
        // returns.
        begin_events();

        // if the event dequeued ends up calling more events to dequeue, then we want to ignore the event queue empty delegate to prevent disabling the battle until those events are dequeued as well
        m_dequeue_count--;
        if(m_dequeue_count == 0 && m_event_queue.Count == 0 && on_battle_action_manager_queue_empty_event != null)
            on_battle_action_manager_queue_empty_event();
    }

    private void on_battle_event_cancel_listener(BattleEventBase battle_event)
    {
        // A negative SequenceID means on_queued was never called, so this queue never held the
        // event.
        if (battle_event.SequenceID >= 0)
        {
            dequeue_event(battle_event);
        }
    }

    private void on_battle_event_complete_listener(BattleEventBase battle_event)
    {
        if (battle_event.SequenceID >= 0)
        {
            dequeue_event(battle_event);
        }
    }
}
