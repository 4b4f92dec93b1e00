/*
 * During a battle tutorial, marks every castable card (tower card first, then the hand) and every
 * local unit with actions left. Each mark is a prompt widget placed at the item's screen position
 * plus a configured offset. The step dismisses itself as soon as the player selects any card or
 * unit, and all spawned prompts go back to the pool before the base cleanup runs.
 */
using UnityEngine;

using System.Collections.Generic;

public class TutorialStepBattleActionsRemaining : TutorialStepBattleBase
{
	[SerializeField]
	private Vector2 m_prompt_offset_card;

	[SerializeField]
	private Vector2 m_prompt_offset_unit;

	private List<WidgetTutorialPrompt> m_prompts = new List<WidgetTutorialPrompt>();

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

		ScreenBattle screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
		WidgetHand hand = screen.PlayerHand;
		BattlePlayer player = m_battle.get_player(BattlePlayerType.Local);

		// Only cards whose cast check returns PlayerActionError.None get a prompt.
		if (player.can_cast_card(player.TowerCard) == PlayerActionError.None)
			show_prompt(hand.get_anchor(player.TowerCard), m_prompt_offset_card);

		for (int i = 0; i < player.Hand.Count; i++)
		{
			CardReferenceBase card = player.Hand[i];

			if (player.can_cast_card(card) == PlayerActionError.None)
				show_prompt(hand.get_anchor(card), m_prompt_offset_card);
		}

		foreach (UnitBase unit in m_battle.UnitManager.LocalUnits)
			if (unit.has_remaining_actions())
				show_prompt(MonoBehaviourSingleton<BoardManager>.Instance.get_tile_transform(unit.BoardPosition), m_prompt_offset_unit);
	}

	protected override void on_dismiss()
	{
		// Prompts are released before base.on_dismiss, which is where m_battle is cleared and
		// darkening is undone.
		for (int i = 0; i < m_prompts.Count; i++)
			m_prompts[i].return_to_pool();

		m_prompts.Clear();

		base.on_dismiss();
	}

	/// <summary>
	/// A null anchor or a failed instantiate skips the prompt silently, so m_prompts holds only
	/// prompts that were shown.
	/// </summary>
	private void show_prompt(Transform anchor, Vector2 offset)
	{
		if (anchor == null)
			return;

		WidgetTutorialPrompt prompt = UIPrefabReferences.instantiate<WidgetTutorialPrompt>(m_transform);

		if (prompt == null)
			return;

		prompt.show(GameHelperTacticz.screen_position(anchor) + offset);
		m_prompts.Add(prompt);
	}

	private void on_card_select_listener(WidgetCardBase widget_card)
	{
		dismiss();
	}

	private void on_unit_select_listener(WorldObjectUnit world_object_unit)
	{
		dismiss();
	}
}
