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
		int num = -1;
		int num2 = -1;
		int i = 0;
		int count = arenas.Count;
		while (i < count)
		{
			Arena arena = arenas[i];
			if (arenaID == arena.ID)
			{
				num = arena.MaxCommonCardsReceivedPerRequest;
				num2 = arena.MaxRareCardsReceivedPerRequest;
				break;
			}
			i++;
		}
		this.m_label_capacity_common.text = Localization.Format("PHRASE_REQUEST_CAPACITY_COMMON", new object[]
		{
			num
		});
		this.m_label_capacity_rare.text = Localization.Format("PHRASE_REQUEST_CAPACITY_RARE", new object[]
		{
			num2
		});
		this.fetch_data();
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		this.m_selected_card = null;
	}

	protected override void fetch_data()
	{
		Dictionary<string, CardDefinitionExternalBase> definitionsExternal = Main.CardManager.DefinitionsExternal;
		this.m_cards.Clear();
		foreach (KeyValuePair<string, CardDefinitionExternalBase> entry in definitionsExternal)
		{
			CardDefinitionExternalBase definition = entry.Value;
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
		this.m_cards.Sort(new Comparison<CardInventory>(PopupClanCardRequest.compare_cards));
		int num = (this.m_cards.Count + 6 - 1) / 6;
		this.m_widget_data = new WidgetScrollableCardRow.WidgetData[num];
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			this.m_widget_data[i] = new WidgetScrollableCardRow.WidgetData(this.m_cards, num2, 6);
			this.m_widget_data[i].set_selected(this.m_selected_card);
			num2 += 6;
		}
		this.on_data_available(this.m_widget_data);
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		WidgetCardSlotInventory.on_use_button_clicked_event += new Action<WidgetCardSlotInventory>(this.on_use_button_clicked_listener);
		WidgetCardSlotInventory.on_card_info_clicked_event += new Action<WidgetCardSlotInventory>(this.on_card_info_clicked_listener);
		WidgetCardSlot.on_card_slot_clicked_event += new Action<WidgetCardSlot>(this.on_card_slot_clicked_listener);
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetCardSlotInventory.on_use_button_clicked_event -= new Action<WidgetCardSlotInventory>(this.on_use_button_clicked_listener);
		WidgetCardSlotInventory.on_card_info_clicked_event -= new Action<WidgetCardSlotInventory>(this.on_card_info_clicked_listener);
		WidgetCardSlot.on_card_slot_clicked_event -= new Action<WidgetCardSlot>(this.on_card_slot_clicked_listener);
	}

	private static int compare_cards(CardInventory a, CardInventory b)
	{
		CardDefinitionExternalBase cardDefinition = a.Card.CardDefinition;
		CardDefinitionExternalBase cardDefinition2 = b.Card.CardDefinition;
		if (cardDefinition.Rarity == cardDefinition2.Rarity)
		{
			if (cardDefinition.ManaCost == cardDefinition2.ManaCost)
			{
				return cardDefinition.DisplayName.CompareTo(cardDefinition2.DisplayName);
			}
			return cardDefinition.ManaCost.CompareTo(cardDefinition2.ManaCost);
		}
		else
		{
			return cardDefinition.Rarity.CompareTo(cardDefinition2.Rarity);
		}
	}

	private void on_card_info_clicked_listener(WidgetCardSlotInventory slot)
	{
		if (!this.IsShowing)
		{
			return;
		}
		PopupCardInfo popupCardInfo = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>();
		popupCardInfo.show(slot.CardReference, false);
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
