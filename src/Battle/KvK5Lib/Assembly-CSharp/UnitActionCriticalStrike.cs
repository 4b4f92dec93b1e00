/*
 * Reads a critical-strike roll from battle event data, or takes it from the caller. It then stamps
 * that outcome onto attack sub-events passed through apply_sub_event. The action has no playback
 * of its own and completes as soon as it begins.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionCriticalStrike : UnitActionBase
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitCriticalStrike";

	//---------------------------------------------------------
	// Constants
	private const string KEY_ATTACKER_ID	= "attacker_id";
	/// <summary>
	/// The success flag sits one level down, inside the dictionary under "roll", not directly in
	/// the event data.
	/// </summary>
	private const string KEY_ROLL			= "roll";
	private const string KEY_SUCCESS		= "success";

	//---------------------------------------------------------
	// Member variables
	private bool m_success	= false;

	//---------------------------------------------------------
	public UnitActionCriticalStrike (UnitBase unit, bool success) : base(NAME, unit)
	{
		m_success = success;
	}
	
	//---------------------------------------------------------
	public UnitActionCriticalStrike (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
		// If the base constructor resolved no unit, or any step below finds no data, m_success
		// keeps its default of false.
		if (Unit == null) {
			return;
		}
		
		IDictionary data = get_data_dictionary(event_dict);
		
		if (data == null) {
			return;
		}

		IDictionary roll;
		if (!DictHelper.try_get_object(data, KEY_ROLL, out roll, true)) {
			return;
		}

		DictHelper.try_get_bool(roll, KEY_SUCCESS, out m_success, true);
	}
	
	//---------------------------------------------------------
	public bool Success							{ get { return m_success; } }
	
	//---------------------------------------------------------
	protected override string KeyPosition		{ get { return null; }}
	/// <summary>
	/// The acting unit is looked up under "attacker_id" rather than the base class's key.
	/// </summary>
	protected override string KeyUnitID			{ get { return KEY_ATTACKER_ID; } }
	
	//---------------------------------------------------------
	public override bool apply_sub_event (BattleEventBase sub_event)
	{
		// Sub-events the base rejects are rejected here too, before any crit flag is set.
		if (!base.apply_sub_event(sub_event)) {
			return false;
		}
		
		UnitActionAttack	action_attack	= sub_event as UnitActionAttack;
		
		if (action_attack != null) {
			// Only UnitActionAttack sub-events are changed. Other accepted sub-events pass through
			// unchanged, and the method still returns true.
			action_attack.IsCritical = m_success;
		}
		
		return true;
	}

	//---------------------------------------------------------
	protected override void on_begin ()
	{
		base.on_begin();
		// Completes right after base.on_begin, so later events are not held up waiting on this
		// one.
		complete();
	}
}
