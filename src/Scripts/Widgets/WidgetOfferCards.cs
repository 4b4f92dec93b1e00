/*
 * Shows a card offer with an inventory slot and an amount label. On confirm it plays card flyoffs
 * and then counts the slot's number up. The count shown first is the inventory size minus the
 * offer amount. After the flyoffs, on_confirm's coroutine raises the count one card per spawn
 * delay and then dismisses the parent popup.
 */
using UnityEngine;
using System;
using System.Collections;

public class WidgetOfferCards : WidgetOfferBase
{
	private const string AMOUNT_FORMAT = "{0}x {1}";

	[SerializeField]
	private UILabel m_label_amount;
	[SerializeField]
	private WidgetCardSlotInventory m_widget_card_slot_inventory;

	private ExternalOfferCards m_offer;

	public void populate(ExternalOfferCards offer)
	{
		NGUITools.SetActive(this, true);
		m_offer = offer;
		m_widget_card_slot_inventory.set_card(offer.CardReference, false);
		m_label_amount.text = string.Format(AMOUNT_FORMAT, offer.Amount, offer.CardReference.DisplayName);
		// The override shows the count without the offered cards. For example, with 7 in inventory
		// and an offer of 3 it shows 4.
		int count = m_widget_card_slot_inventory.Inventory.Count - offer.Amount;
		m_widget_card_slot_inventory.CountOverride = count;
	}

	public override void on_confirm()
	{
		// Input is disabled first, so the popup can't be used while the flyoffs play.
		NGUITools.FindInParents<PopupBase>(gameObject).disable_input(this);
		if(m_offer.Amount > 0)
			StartCoroutine(show_card_flyoffs_coroutine(m_offer.Amount, m_widget_card_slot_inventory.Inventory.Count));
	}

	public override void pool_resources()
	{ m_widget_card_slot_inventory.reset(); }

	private IEnumerator show_card_flyoffs_coroutine(int num_cards_received, int amount_after)
	{
		Choreography.Options options = new Choreography.Options();
		options.ChoreographyOrigin = m_widget_card_slot_inventory.Transform;
		options.BezierOptions.End = UIManager.HUDBottom.ButtonCardsFlyoffTarget;
		MonoBehaviourSingleton<FlyoffManager>.Instance.show_flyoffs<FlyoffPopupCard>(options, num_cards_received);
		float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.get_flyoff_duration<FlyoffPopupCard>(1);
		yield return new WaitForSeconds(flyoff_duration);
		// Counts up from the pre-offer value. With amount_after 7 and 3 cards received it starts
		// at 4 and shows 5, 6 and 7, one per spawn delay. Math.Max keeps the shown count from
		// going below zero.
		int amount = amount_after - num_cards_received;
		for(int i = 0; i < num_cards_received; i++)
		{
			amount++;
			m_widget_card_slot_inventory.CountOverride = Math.Max(0, amount);
			yield return MonoBehaviourSingleton<FlyoffManager>.Instance.SpawnDelayWaitForSeconds;
		}
		NGUITools.FindInParents<PopupBase>(gameObject).dismiss();
	}
}
