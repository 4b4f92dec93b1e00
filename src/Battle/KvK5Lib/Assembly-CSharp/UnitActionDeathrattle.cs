/*
 * Marks a unit's deathrattle so it plays the Deathrattle animation. It is built either from event
 * data or directly around a unit. It overrides KeyPosition to null, so it names no position key.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionDeathrattle : UnitActionBase
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitDeathrattle";

	//---------------------------------------------------------
	public UnitActionDeathrattle (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
	}
	
	//---------------------------------------------------------
	public UnitActionDeathrattle (UnitBase unit) : base(NAME, unit)
	{
	}
	
	//---------------------------------------------------------
	public override UnitAnimStateType AnimationType		{ get { return UnitAnimStateType.Deathrattle; } }

	//---------------------------------------------------------
	protected override string KeyPosition				{ get { return null; }}
}
