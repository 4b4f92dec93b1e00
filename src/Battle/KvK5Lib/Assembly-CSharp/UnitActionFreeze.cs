/*
 * Represents a freeze on a unit, built only from event data. It derives from BattleEventTargeted
 * rather than UnitActionBase. It reads the affected unit from "unit_id" and plays the Flinch
 * animation.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionFreeze : BattleEventTargeted
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitFreeze";

	//---------------------------------------------------------
	// Constants
	private const string KEY_UNIT_ID	= "unit_id";

	//---------------------------------------------------------
	public UnitActionFreeze (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
	}
	
	//---------------------------------------------------------
	public override UnitAnimStateType AnimationType	{ get { return UnitAnimStateType.Flinch; } }

	//---------------------------------------------------------
	protected override string KeyUnitID				{ get { return KEY_UNIT_ID; } }
}
