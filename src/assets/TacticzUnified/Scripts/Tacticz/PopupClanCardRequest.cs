/*
 * Lets the player pick a card to request from the clan. On show it fills the capacity labels from
 * the arena whose ID matches the local profile's arena and builds the list. fetch_data keeps
 * inventory cards that are shown and at most Rare, sorts them, and splits them into rows of six
 * that share one selected card ID. Clicking a selected slot records its card, the use button sends
 * the request through DonationManager and closes the popup, and the info button opens the card
 * info popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupClanCardRequest : PopupScrollable
{
	public const int CARDS_PER_ROW = 6;

	[SerializeField]
	private UILabel m_label_capacity_in_arena;

	[SerializeField]
	private UILabel m_label_capacity_common;

	[SerializeField]
	private UILabel m_label_capacity_rare;

	private List<CardInventory> m_cards = new List<CardInventory>(64);

	private string m_selected_card;

	private WidgetScrollableCardRow.WidgetData[] m_widget_data;

	protected override void on_show_start()
	{
		base.on_show_start();
		this.m_label_capacity_in_arena.text = Localization.Format("LABEL_REQUEST_CAPACITY", new object[]
		{
			Main.PlayerProfileManager.LocalProfile.ArenaID
		});
		int arenaID = Main.PlayerProfileManager.LocalProfile.ArenaID;
		List<Arena> arenas = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas;
		// -1 stays in both labels when no arena has the profile's arena ID.
		int max_common_cards = -1;
		int max_rare_cards = -1;
		int i = 0;
		int count = arenas.Count;
		while (i < count)
		{
			Arena arena = arenas[i];
			if (arenaID == arena.ID)
			{
				max_common_cards = arena.MaxCommonCardsReceivedPerRequest;
				max_rare_cards = arena.MaxRareCardsReceivedPerRequest;
				break;
			}
			i++;
		}
		this.m_label_capacity_common.text = Localization.Format("PHRASE_REQUEST_CAPACITY_COMMON", new object[]
		{
			max_common_cards
		});
		this.m_label_capacity_rare.text = Localization.Format("PHRASE_REQUEST_CAPACITY_RARE", new object[]
		{
			max_rare_cards
		});
		this.fetch_data();
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		// Clearing the selection makes the next showing start with no card highlighted.
		this.m_selected_card = null;
	}

	protected override void fetch_data()
	{
		Dictionary<string, CardDefinitionExternalBase> definitionsExternal = Main.CardManager.DefinitionsExternal;
		this.m_cards.Clear();
		foreach (KeyValuePair<string, CardDefinitionExternalBase> entry in definitionsExternal)
		{
			CardDefinitionExternalBase definition = entry.Value;
			// Relies on the rarity enum ordering so that cards at or below Rare pass; a card also
			// needs an inventory entry whose ShowInInventory is set.
			if (definition.ShowInInventory && definition.Rarity <= CardRarity.Rare)
			{
				CardInventory cardInventory = null;
				Main.CardManager.Inventory.TryGetValue(entry.Key, out cardInventory);
				if (cardInventory != null && cardInventory.ShowInInventory)
				{
					this.m_cards.Add(cardInventory);
				}
			}
		}
		this.m_cards.Sort(PopupClanCardRequest.compare_cards);
		// Rounds up to whole rows: 13 cards give (13 + 5) / 6 = 3 rows, the last holding one card.
		int num_rows = (this.m_cards.Count + PopupClanCardRequest.CARDS_PER_ROW - 1) / PopupClanCardRequest.CARDS_PER_ROW;
		this.m_widget_data = new WidgetScrollableCardRow.WidgetData[num_rows];
		int start_index = 0;
		for (int i = 0; i < num_rows; i++)
		{
			this.m_widget_data[i] = new WidgetScrollableCardRow.WidgetData(this.m_cards, start_index, PopupClanCardRequest.CARDS_PER_ROW);
			// Reapplies the stored selection so a rebuild does not lose the highlight.
			this.m_widget_data[i].set_selected(this.m_selected_card);
			start_index += PopupClanCardRequest.CARDS_PER_ROW;
		}
		this.on_data_available(this.m_widget_data);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		WidgetCardSlotInventory.on_use_button_clicked_event += this.on_use_button_clicked_listener;
		WidgetCardSlotInventory.on_card_info_clicked_event += this.on_card_info_clicked_listener;
		WidgetCardSlot.on_card_slot_clicked_event += this.on_card_slot_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetCardSlotInventory.on_use_button_clicked_event -= this.on_use_button_clicked_listener;
		WidgetCardSlotInventory.on_card_info_clicked_event -= this.on_card_info_clicked_listener;
		WidgetCardSlot.on_card_slot_clicked_event -= this.on_card_slot_clicked_listener;
	}

	/// <summary>
	/// Orders by rarity, then mana cost, then display name, so cards of the same rarity and cost
	/// are alphabetical.
	/// </summary>
	private static int compare_cards(CardInventory a, CardInventory b)
	{
		CardDefinitionExternalBase definition_a = a.Card.CardDefinition;
		CardDefinitionExternalBase definition_b = b.Card.CardDefinition;
		if (definition_a.Rarity == definition_b.Rarity)
		{
			if (definition_a.ManaCost == definition_b.ManaCost)
			{
				return definition_a.DisplayName.CompareTo(definition_b.DisplayName);
			}
			return definition_a.ManaCost.CompareTo(definition_b.ManaCost);
		}
		else
		{
			return definition_a.Rarity.CompareTo(definition_b.Rarity);
		}
	}

	/// <summary>
	/// The click events are static and shared by every inventory slot, so each listener returns
	/// unless this popup is showing.
	/// </summary>
	private void on_card_info_clicked_listener(WidgetCardSlotInventory slot)
	{
		if (!this.IsShowing)
		{
			return;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().show(slot.CardReference, false);
	}

	private void on_use_button_clicked_listener(WidgetCardSlotInventory slot)
	{
		if (!this.IsShowing)
		{
			return;
		}
		MonoBehaviourSingleton<DonationManager>.Instance.request_card(slot.CardReference);
		this.dismiss();
	}

	/// <summary>
	/// Only inventory slots that report themselves selected change the selection; the recorded base
	/// ID is then pushed to every row so one card is highlighted across the list.
	/// </summary>
	private void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		if (!this.IsShowing)
		{
			return;
		}
		WidgetCardSlotInventory widgetCardSlotInventory = slot as WidgetCardSlotInventory;
		if (widgetCardSlotInventory == null || !widgetCardSlotInventory.IsSelected)
		{
			return;
		}
		this.m_selected_card = widgetCardSlotInventory.CardReference.BaseID;
		for (int i = 0; i < this.m_widget_data.Length; i++)
		{
			this.m_widget_data[i].set_selected(this.m_selected_card);
		}
	}
}
