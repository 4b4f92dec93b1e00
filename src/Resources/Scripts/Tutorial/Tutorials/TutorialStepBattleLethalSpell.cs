/*
 * Makes the player play the event's card on the enemy tower. It forces a CardPlay move at the
 * tower's tile with an arrow, and lifts the card out of the darkened hand with a glow. An event
 * without a card dismisses the step at once. Selecting any card undarkens the enemy tower so the
 * target stands out.
 */
using UnityEngine;


public class TutorialStepBattleLethalSpell : TutorialStepBattleBase
{
	public override void show_event(TutorialEvent tutorial_event)
	{
		base.show_event(tutorial_event);

		if (tutorial_event == null)
			return;

		CardReferenceBase card = tutorial_event.Trigger.TriggeredCard;

		if (card == null)
		{
			dismiss();
			return;
		}

		IntVector2 tower_position = m_battle.UnitManager.get_tower(BattlePlayerType.Enemy).BoardPosition;

		m_battle.force_move(ForcedMoveType.CardPlay, tower_position, card, indicator_type: TutorialIndicatorType.Arrow);

		ScreenBattle screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
		WidgetHand hand = screen.PlayerHand;
		WidgetCardBase widget_card = hand.get_widget_card(card);

		widget_card.darken(false);
		widget_card.set_glow(true);
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		ScreenBattle.on_card_select_event += on_card_select_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ScreenBattle.on_card_select_event -= on_card_select_listener;
	}

	protected override void on_dismiss()
	{
		// The force-move is cleared only when an event was received.
		if (TutorialEvent != null)
			m_battle.clear_force_move();

		base.on_dismiss();
	}

	private void on_card_select_listener(WidgetCardBase widget_card)
	{
		WorldObjectUnit world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_tower(BattlePlayerType.Enemy);
		undarken_unit(world_object_unit);
	}
}
