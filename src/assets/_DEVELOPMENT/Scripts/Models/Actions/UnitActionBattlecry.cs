/*
 * A battlecry action for one unit with no extra data, built directly or from a battle event with
 * the base keys.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionBattlecry : UnitActionBase
{
	public const string NAME = "unitBattlecry";

	public UnitActionBattlecry (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict) : base(battle, units, event_dict) { }

	public UnitActionBattlecry (UnitBase unit) : base(NAME, unit) { }
}
