using UnityEngine;

/// <summary>
/// One description of an owned card in its info popup (the primary or the secondary one) at the card's level and, when
/// an upgrade is ready and changes it, at the next level. Hidden for a card the player does not own or without that
/// description.
/// </summary>
public class WidgetCardDescription : MonoBehaviour
{
	#region Fields
	[SerializeField] private UILabel m_label_description;
	[SerializeField] private UILabel m_label_description_upgraded;
	[SerializeField] private GameObject m_parent_upgraded;
	#endregion

	#region Methods
	public void populate(CardInventory inventory, bool is_primary)
	{
		string description = inventory != null ? get_description(inventory.Card, is_primary) : null;
		if (string.IsNullOrEmpty(description))
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		NGUITools.SetActive(gameObject, true);
		if (m_label_description != null)
		{
			m_label_description.text = description;
		}

		string description_upgraded = inventory.CanUpgrade ? get_description(inventory.UpgradedCard, is_primary) : null;
		bool show_upgraded = !string.IsNullOrEmpty(description_upgraded) && description_upgraded != description;
		NGUITools.SetActive(m_parent_upgraded, show_upgraded);
		if (m_label_description_upgraded != null)
		{
			m_label_description_upgraded.text = show_upgraded ? description_upgraded : string.Empty;
		}
	}

	private static string get_description(CardReferenceBase card, bool is_primary)
	{
		if (card == null)
		{
			return null;
		}
		return is_primary ? card.DescriptionPrimary : card.DescriptionSecondary;
	}
	#endregion
}
