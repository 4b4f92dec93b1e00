/*
 * Unit card widget that fills its attack range, damage, HP and move range labels from the card
 * reference each time one is set.
 */
using UnityEngine;

public class WidgetCardUnit : WidgetCardExternalBase
{
	[SerializeField]
	private UILabel m_label_attack_range;

	[SerializeField]
	private UILabel m_label_damage;

	[SerializeField]
	private UILabel m_label_hp;

	[SerializeField]
	private UILabel m_label_move_range;

	public CardReferenceUnit CardReferenceUnit { get; private set; }

	protected override void set_card_reference(CardReferenceBase card_reference)
	{
		base.set_card_reference(card_reference);
		CardReferenceUnit = CardReference as CardReferenceUnit;
		// A null or non-unit reference hides the whole widget and leaves the labels unchanged.
		if (CardReferenceUnit == null)
		{
			NGUITools.SetActive(this, false);
			return;
		}
		m_label_attack_range.text = CardReferenceUnit.AttackRange.ToString();
		m_label_damage.text = CardReferenceUnit.AttackDamageAll.ToString();
		m_label_hp.text = CardReferenceUnit.HP.ToString();
		m_label_move_range.text = CardReferenceUnit.MoveRange.ToString();
	}
}
