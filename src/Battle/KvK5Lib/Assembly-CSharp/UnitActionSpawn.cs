/*
 * Spawns a unit with the Summon animation. Before the base preview runs, it previews the unit
 * appearing at the event's position.
 */
using System.Collections.Generic;
using System.Collections;

public class UnitActionSpawn : UnitActionBase
{
	//---------------------------------------------------------
	//spawn constants
	public new const string NAME = "unitSpawn";

	//---------------------------------------------------------
	public UnitActionSpawn (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, units, event_dict) {}
	public UnitActionSpawn (UnitBase unit) : base(NAME, unit) {}

	//---------------------------------------------------------
	public override UnitAnimStateType AnimationType	{ get { return UnitAnimStateType.Summon; } }

	//---------------------------------------------------------
	public override void preview ()
	{
		// The spawn preview at Position happens first, then the base preview.
		Unit.preview_spawn(Position);
		base.preview();
	}
}
