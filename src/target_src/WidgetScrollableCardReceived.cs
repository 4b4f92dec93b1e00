/*
 * Shows one received-cards entry as a count such as "x3" next to the entry's display name; null
 * data hides the row.
 */
using UnityEngine;

public class WidgetScrollableCardReceived : WidgetScrollable
{
	[SerializeField] UILabel m_label_num_cards;
	[SerializeField] UILabel m_label_player_name;

	private CardReceived m_data = null;

	public override ISortable Data
	{
		get { return m_data; }
	}
	
	public override void populate(object data)
	{
		// m_data is assigned before the null check, so refresh reads the cast value.
		m_data = data as CardReceived;
		NGUITools.SetActive(gameObject, data != null);
		if (data == null) { return; }
		refresh();
	}

	public override void refresh()
	{
		m_label_num_cards.text = string.Format("x{0}", m_data.NumReceived);
		m_label_player_name.text = m_data.DisplayName;
	}
}
