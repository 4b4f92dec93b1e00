/*
 * Prompts the player to use up remaining actions. On show it puts an arrow over every local unit
 * that can attack or move-and-attack, and over each castable, visible card including the tower
 * card. Unit arrows are keyed by InstanceID and card arrows by BaseID, so selecting a unit or card
 * pools just that arrow while the step stays up. show_event chooses the character line from the
 * arrow state and shows the character itself instead of using the base auto-show. All remaining
 * arrows return to the pool on dismiss.
 */
using UnityEngine;

using System.Collections.Generic;

public class TutorialStepBattleEndTurnEarly : TutorialStepBattleBase
{
	private Dictionary<string, WidgetTutorialArrow> m_card_arrows = new Dictionary<string, WidgetTutorialArrow>();
	private Dictionary<int, WidgetTutorialArrow> m_unit_arrows = new Dictionary<int, WidgetTutorialArrow>();

	/// <summary>
	/// Turned off because show_event shows the character with its own chosen text.
	/// </summary>
	public override bool AutoShowEventCharacter { get { return false; } }
	public override bool DismissesWithCharacter { get { return false; } }

	public override void show_event(TutorialEvent tutorial_event)
	{
		base.show_event(tutorial_event);

		if (tutorial_event == null)
			return;

		TutorialEventCharacter character = tutorial_event.Character;
		// Any unit arrow selects the attack text, otherwise the card text is used; e.g. one
		// attack-ready unit gives text_attack, none gives text_card.
		string text_key = character.get_text_key(m_unit_arrows.Count > 0 ? "text_attack" : "text_card");
		string text = Localization.Get(text_key);

		MonoBehaviourSingleton<TutorialManager>.Instance.show_character(character, m_tutorial.TransformPanel, text);
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		ScreenBattle.on_card_select_event += on_card_select_listener;
		ScreenBattle.on_unit_select_event += on_unit_select_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ScreenBattle.on_card_select_event -= on_card_select_listener;
		ScreenBattle.on_unit_select_event -= on_unit_select_listener;
	}

	protected override void on_show()
	{
		base.on_show();

		foreach (UnitBase unit in m_battle.UnitManager.LocalUnits)
		{
			// Units that can neither attack nor move-and-attack get no arrow.
			if (!unit.can_attack() && !unit.can_move_attack())
				continue;

			WidgetTutorialArrow arrow = UIPrefabReferences.instantiate<WidgetTutorialArrow>(m_transform);

			if (arrow == null)
				continue;

			m_unit_arrows[unit.InstanceID] = arrow;
			Transform anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(unit.BoardPosition);
			arrow.transform.position = GameHelperTacticz.screen_position(anchor) + TutorialManager.BattlePromptOffsetTile;
			NGUITools.SetActive(arrow, true);
		}

		ScreenBattle screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
		WidgetHand hand = screen.PlayerHand;
		BattlePlayer player = m_battle.get_player(BattlePlayerType.Local);

		try_add_card_arrow(player, player.TowerCard, hand);

		for (int i = 0; i < player.Hand.Count; i++)
		{
			CardReferenceBase card = player.Hand[i];
			try_add_card_arrow(player, card, hand);
		}
	}

	protected override void on_dismiss()
	{
		base.on_dismiss();

		foreach (KeyValuePair<string, WidgetTutorialArrow> kvp in m_card_arrows)
			kvp.Value.return_to_pool();

		m_card_arrows.Clear();

		foreach (KeyValuePair<int, WidgetTutorialArrow> kvp in m_unit_arrows)
			kvp.Value.return_to_pool();

		m_unit_arrows.Clear();
	}

	private void try_add_card_arrow(BattlePlayer player, CardReferenceBase card, WidgetHand hand)
	{
		if (player.can_cast_card(card) != PlayerActionError.None)
			return;

		WidgetCardBase widget_card = hand.get_widget_card(card);

		// Cards with no widget, or a widget inactive in the hierarchy, get no arrow because there
		// is nothing on screen to point at.
		if (widget_card == null || !widget_card.gameObject.activeInHierarchy)
			return;

		WidgetTutorialArrow arrow = UIPrefabReferences.instantiate<WidgetTutorialArrow>(m_transform);

		if (arrow == null)
			return;

		// Keyed by BaseID, the same key on_card_select_listener uses to find and remove this
		// arrow.
		m_card_arrows[card.BaseID] = arrow;
		arrow.transform.position = GameHelperTacticz.screen_position(widget_card.Transform) + TutorialManager.BattlePromptOffsetCard;
		NGUITools.SetActive(arrow, true);
	}

	private void on_card_select_listener(WidgetCardBase widget_card)
	{
		// Only external card widgets carry a CardReference; other widget types are ignored.
		WidgetCardExternalBase widget_card_external = widget_card as WidgetCardExternalBase;

		if (widget_card_external == null)
			return;

		string base_id = widget_card_external.CardReference.BaseID;
		WidgetTutorialArrow arrow = null;

		// A card without an arrow changes nothing, and selection here never dismisses the step.
		if (!m_card_arrows.TryGetValue(base_id, out arrow))
			return;

		m_card_arrows.Remove(base_id);
		arrow.return_to_pool();
	}

	private void on_unit_select_listener(WorldObjectUnit world_object_unit)
	{
		if (world_object_unit == null)
			return;

		UnitBase unit = world_object_unit.Unit;

		if (unit == null)
			return;

		WidgetTutorialArrow arrow = null;

		if (!m_unit_arrows.TryGetValue(unit.InstanceID, out arrow))
			return;

		m_unit_arrows.Remove(unit.InstanceID);
		arrow.return_to_pool();
	}
}
