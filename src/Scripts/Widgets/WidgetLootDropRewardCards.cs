/*
 * Shows a card reward as an amount label, a name and up to one filled slot per card.
 */
using UnityEngine;

public class WidgetLootDropRewardCards : ResourceBase
{
	[SerializeField]
	private WidgetCardSlot[] m_card_slots;
	[SerializeField]
	private UILabel m_label_amount;
	[SerializeField]
	private UILabel m_label_name;
	
	public void populate(LootDropRewardCards reward)
	{
		m_label_amount.text = string.Format("{0}x", reward.Amount);
		m_label_amount.color = Color.white;
		m_label_name.text = reward.Card.DisplayName;
		CardReferenceBase card_reference = Main.CardManager.get_card_reference(reward.Card.BaseID);
		// Fills min(slot count, amount) slots. For example, 3 slots and an amount of 5 fill all 3,
		// while an amount of 2 fills 2.
		for (int i = 0; i < m_card_slots.Length && i < reward.Amount; i++)
			m_card_slots[i].set_card(card_reference, false);
	}

	public override void return_to_pool()
	{
		// Every slot is reset, not only the ones filled.
		for (int i = 0; i < m_card_slots.Length; i++)
			m_card_slots[i].reset();
		base.return_to_pool();
	}
}
