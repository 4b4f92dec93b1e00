/*
 * Forces the player to select the unit that triggered the event, points at it with an arrow, and
 * dismisses once that exact unit is selected. An event without a triggered unit dismisses the step
 * at once.
 */
using UnityEngine;


public class TutorialStepBattleAvailableActions : TutorialStepBattleBase
{
	public override void show_event(TutorialEvent tutorial_event)
	{
		base.show_event(tutorial_event);

		if (tutorial_event == null)
			return;

		UnitBase unit = tutorial_event.Trigger.TriggeredUnit;

		if (unit == null)
		{
			dismiss();
			return;
		}

		m_battle.force_move(ForcedMoveType.UnitSelect, unit: unit, indicator_type: TutorialIndicatorType.Arrow);
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		ScreenBattle.on_unit_select_event += on_unit_select_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ScreenBattle.on_unit_select_event -= on_unit_select_listener;
	}

	protected override void on_dismiss()
	{
		// With no event, show_event never ran past its null check, so the clear is skipped.
		if (TutorialEvent != null)
			m_battle.clear_force_move();

		base.on_dismiss();
	}

	private void on_unit_select_listener(WorldObjectUnit world_object_unit)
	{
		// Selecting any other unit is ignored; only the triggered unit ends the step.
		if (world_object_unit != null && TutorialEvent != null && world_object_unit.Unit == TutorialEvent.Trigger.TriggeredUnit)
			dismiss();
	}
}
