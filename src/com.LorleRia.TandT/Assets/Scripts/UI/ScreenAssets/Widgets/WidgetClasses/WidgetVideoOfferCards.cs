/*
 * Shows a video offer's cards: an amount label, a rarity name that uses the stack form unless the
 * amount is exactly 1, and card slots filled with one card reference at level 1.
 */
using UnityEngine;

public class WidgetVideoOfferCards : MonoBehaviour {
	readonly CardReferenceSpell		m_card_reference_spell			= new CardReferenceSpell();
	readonly CardReferenceTower		m_card_reference_tower			= new CardReferenceTower();
	readonly CardReferenceUnit		m_card_reference_unit			= new CardReferenceUnit();

	public void localize_strings(ProductVideoOfferCards product) {
		string rarity = null;
		if (product.Amount == 1) {
			rarity = StringDefinitions.DISPLAY_NAMES_RARITY_CARD[product.CardDefinition.Rarity];
		} else {
			rarity = StringDefinitions.DISPLAY_NAMES_RARITY_CARD_STACK[product.CardDefinition.Rarity];
		}

		m_label_rarity.text = rarity;
	}
	
	public void populate(ProductVideoOfferCards product) {
		var amount = product.Amount;
		m_label_amount.text	= string.Format("x{0}", amount);

		var definition		= product.CardDefinition;
		// Keeps one reference object per card type and reuses it; unknown card types fall back to
		// the unit reference.
		CardReferenceBase reference;
		switch (definition.CardType) {
			case CardType.Spell:
				reference	= m_card_reference_spell;
				break;
			case CardType.Tower:
				reference	= m_card_reference_tower;
				break;
			case CardType.Unit:
				reference	= m_card_reference_unit;
				break;
			default:
				reference	= m_card_reference_unit;
				break;
		}
		reference.CardDefinition	= definition;
		reference.Level				= 1;
		var index = 0;
		var total = m_widget_card_slots.Length;
		// Fills the lesser of amount and slot count, then clears the rest. For example, 3 slots
		// with amount 5 fill all three; with amount 2 they fill two and clear one.
		if (total <= amount) {
			for (; index < total; ++index) {
				m_widget_card_slots[index].set_card(reference, true);
			}
		} else {
			for (; index < amount; ++index) {
				m_widget_card_slots[index].set_card(reference, true);
			}
			for (; index < total; ++index) {
				m_widget_card_slots[index].set_card(null);
			}
		}

		localize_strings(product);
	}

	[SerializeField] UILabel			m_label_amount				= null;
	[SerializeField] UILabel			m_label_rarity				= null;
	[SerializeField] WidgetCardSlot[]	m_widget_card_slots			= null;
}
