/*
 * Records a unit's death. The dead unit is read from "dead_unit_id" in event data. Any damage
 * stats this action computes are marked as lethal.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionDie : UnitActionBase
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitDeath";

	//---------------------------------------------------------
	// Constants
	private const string KEY_DEAD_UNIT_ID	= "dead_unit_id";

	//---------------------------------------------------------
	public UnitActionDie (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
	}
	
	//---------------------------------------------------------
	public UnitActionDie (UnitBase unit) : base(NAME, unit)
	{
	}

	//---------------------------------------------------------
	protected override string KeyUnitID { get { return KEY_DEAD_UNIT_ID; } }
	
	//---------------------------------------------------------
	protected override void calculate_damage_stats (DamageStats damage_stats, IDamageSource performer)
	{
		// The performer is ignored, and only the lethal flag is set. A null damage_stats is
		// skipped quietly.
		if (damage_stats != null) {
			damage_stats.IsLethal = true;
		}
	}
}
