/*
 * Raises static events around a loot drop, so listeners elsewhere can react. Units owned by the
 * enemy player raise neither event, and their action finishes at once.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitActionLootDrop : UnitActionBase
{
	//---------------------------------------------------------
	// NAME
	public new const string NAME = "unitLootDrop";

	//---------------------------------------------------------
	// Delegates
	public static event System.Action<UnitActionLootDrop>	on_loot_drop_action_created_event;
	public static event System.Action<UnitActionLootDrop>	on_loot_drop_event;

	//---------------------------------------------------------
	public UnitActionLootDrop (Battle battle, IDictionary<int, UnitBase> units, IDictionary event_dict)
		: base(battle, units, event_dict)
	{
		// The created event fires during construction, before the action runs. Listeners therefore
		// receive an object whose begin step has not happened yet.
		if (Unit.Owner.BattlePlayerType != BattlePlayerType.Enemy) {
			// Invoke the on_loot_drop_action_created_event delegate
			if (on_loot_drop_action_created_event != null) {
				on_loot_drop_action_created_event(this);
			}
		}
	}
	
	//---------------------------------------------------------
	protected override void on_begin ()
	{
		// For non-enemy owners, on_begin does not call complete or base.on_begin itself.
		if (Unit.Owner.BattlePlayerType == BattlePlayerType.Enemy) {
			complete();
			return;
		}

		// Invoke the on_loot_drop_event delegate
		if (on_loot_drop_event != null) {
			on_loot_drop_event(this);
		}
	}
}
