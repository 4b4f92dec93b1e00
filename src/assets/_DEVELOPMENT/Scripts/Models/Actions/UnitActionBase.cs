/*
 * Base for battle actions performed by a single unit. It binds the action to a unit and its board
 * position, either directly or by looking up a unit ID in an event dictionary. It forwards queue,
 * begin, complete and cancel to that unit before raising the matching static event. An action is
 * valid only once a unit is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class UnitActionBase : BattleEventBase
{
	public static Action<UnitActionBase> on_unit_action_begin_event = null;
	public static Action<UnitActionBase> on_unit_action_complete_event = null;
	public static Action<UnitActionBase> on_unit_action_queue_event = null;
	public static Action<UnitActionBase> on_unit_action_trigger_event = null;

	private const string KEY_POSITION = "position";
	private const string KEY_UNIT_ID = "unit_id";

	public UnitActionBase (string name) : base(name) { }

	public UnitActionBase (string name, UnitBase unit) : base(name)
	{
		Unit = unit;
		Position = unit.BoardPosition;
	}

	/// <summary>
	/// Subclasses can rename the unit-ID and position keys by overriding KeyUnitID and KeyPosition.
	/// An empty position key skips the read and falls back to the unit's board position, as does a
	/// null parsed position.
	/// </summary>
	public UnitActionBase (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, event_dict)
	{
		IDictionary data_dict = get_data_dictionary(event_dict);
		if (data_dict == null) { return; }

		int unit_id = -1;
		if (!DictHelper.try_get_int(data_dict, KeyUnitID, out unit_id, false)) { return; }

		UnitBase unit = null;
		if (!units.TryGetValue(unit_id, out unit)) { return; }

		Unit = unit;

		if (!string.IsNullOrEmpty(KeyPosition))
		{
			Position = IntVector2.create(data_dict[KeyPosition]);
		}

		if (Position == null) { Position = Unit.BoardPosition; }
	}

	public UnitBase Unit { get; protected set; }

	public virtual UnitAnimStateType AnimationType
	{
		get { return UnitAnimStateType.Invalid; }
	}

	public override bool IsValid
	{
		get { return (Unit != null); }
	}

	protected virtual string KeyPosition
	{
		get { return KEY_POSITION; }
	}

	protected virtual string KeyUnitID
	{
		get { return KEY_UNIT_ID; }
	}

	public override IEnumerable<IntVector2> get_effected_tiles ()
	{
		yield return Position;
	}

	public override void cancel ()
	{
		// The action is removed from its unit before the base cancellation runs.
		Unit.cancel_action(this);

		base.cancel();
	}

	public override void on_queued (int sequence_id)
	{
		base.on_queued(sequence_id);

		Unit.enqueue_action(this);

		if (on_unit_action_queue_event != null) { on_unit_action_queue_event(this); }
	}

	public override void trigger ()
	{
		// Triggering an already active action does nothing and raises no trigger event.
		if (IsActive) { return; }

		if (on_unit_action_trigger_event != null) { on_unit_action_trigger_event(this); }

		base.trigger();
	}

	protected override void on_begin ()
	{
		Unit.begin_action(this);

		if (on_unit_action_begin_event != null) { on_unit_action_begin_event(this); }
	}

	protected override void on_complete ()
	{
		Unit.complete_action(this);

		if (on_unit_action_complete_event != null) { on_unit_action_complete_event(this); }
	}
}
