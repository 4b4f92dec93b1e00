/*
 * Extends the matchmaking screen with the player's active deck and a press-to-enlarge card view.
 * Awake gathers the slot widgets from the grid, and each show fills them from the active deck and
 * turns on the spinner. Pressing an external card widget creates an enlarged copy on the far side
 * of the screen with a faded background, while release, a new press or dismissal returns it to the
 * pool.
 */
using UnityEngine;

/// Screen on which MatchMaking happens, showing the user his deck.
public class ScreenMatchMakingDeck : ScreenMatchMaking
{
	[SerializeField] private UIGrid m_current_deck_grid;
	[SerializeField] private WidgetCardSlotInventory m_current_deck_tower_card;
	[SerializeField] private GameObject m_display_spinner;
	[SerializeField] private Transform m_expanded_card_anchor_left;
	[SerializeField] private Transform m_expanded_card_anchor_right;

	private WidgetCardSlotInventory[] m_current_deck_card_slots;

	private WidgetCardBase m_expanded_card;

	//
	// Inherited Methods
	//

	protected override void add_listeners()
	{
		base.add_listeners();

		WidgetCardBase.on_card_press_event += on_card_press_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		WidgetCardBase.on_card_press_event -= on_card_press_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		Deck active_deck = Main.DeckManager.ActiveDeck;
		int card_slot_index = 0;
		// Cards hidden from the inventory are skipped, and the tower card goes to its own slot;
		// the index advances only for other cards, so a tower plus seven cards fills grid slots 0
		// to 6.
		foreach (CardReferenceBase card_reference in active_deck.Cards)
		{
			if (!Main.CardManager.Inventory[card_reference.BaseID].ShowInInventory)
			{
				continue;
			}

			WidgetCardSlotInventory card_slot = null;

			if (card_reference.CardType == CardType.Tower)
			{
				card_slot = m_current_deck_tower_card;
			}
			else
			{
				card_slot = m_current_deck_card_slots[card_slot_index++];
			}

			card_slot.set_card(card_reference);
		}

		m_current_deck_grid.Reposition();

		NGUITools.SetActive(m_display_spinner, true);
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType._2D);

		if (m_expanded_card != null)
		{
			m_expanded_card.return_to_pool();
			m_expanded_card = null;
		}
	}

	protected override void show_error(string error_key)
	{
		base.show_error(error_key);

		NGUITools.SetActive(m_display_spinner, false);
	}

	private void on_card_press_listener(WidgetCardBase widget_card, bool is_pressed)
	{
		if (!IsShowing)
		{
			return;
		}

		// Only external card widgets carry a CardReference to enlarge; presses on other card types
		// are ignored.
		WidgetCardExternalBase widget_card_ext = widget_card as WidgetCardExternalBase;

		if (widget_card_ext == null)
		{
			return;
		}

		// Any enlarged card is removed first, on press and on release alike, so at most one
		// exists.
		if (m_expanded_card != null)
		{
			m_expanded_card.return_to_pool();
			m_expanded_card = null;
		}

		if (!is_pressed)
		{
			MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType._2D);
			return;
		}

		// A press on the left half of the screen anchors the card on the right, and vice versa: x
		// = 300 on a 1920-wide screen gives 0.16, so the right anchor is used.
		Transform anchor = m_expanded_card_anchor_left;
		float x_screen_extent = UICamera.lastEventPosition.x / Screen.width;

		if (x_screen_extent < 0.5f)
		{
			anchor = m_expanded_card_anchor_right;
		}

		m_expanded_card = WidgetCardExternalBase.create(widget_card_ext.CardReference, anchor, is_detailed: true, enable_clipping: false);

		// The faded background is enabled only if a card was actually created.
		if (m_expanded_card != null)
		{
			MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType._2D);
			m_expanded_card.LocalScale = Vector3.one;
		}
	}

	protected override void Awake()
	{
		// Collects every slot under the grid, including inactive ones, before the base Awake runs;
		// on_show_start indexes into this array.
		m_current_deck_card_slots = m_current_deck_grid.GetComponentsInChildren<WidgetCardSlotInventory>(true);
		base.Awake();
	}
}
