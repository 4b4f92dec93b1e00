/*
 * One card slot inside a card row. Populating with null data, or with data whose Card is null,
 * hides the slot; otherwise the slot shows the card. The two-argument overload also marks the slot
 * selected when its ID equals selected_id.
 */
using UnityEngine;

public class WidgetScrollableCard : WidgetScrollable
{
    #region FIELDS

    [SerializeField]
    private WidgetCardSlotInventory m_slot = null;

    private CardInventory m_data;

    #endregion
    #region PROPERTIES

    public override ISortable Data
    {
        get { return m_data; }
    }

    #endregion
    #region METHODS

    public void populate(CardInventory data, string selected_id)
    {
        populate(data);

        m_slot.set_selected(data.ID == selected_id);
    }

    public void populate(CardInventory data)
    {
        m_data = data;

        CardReferenceBase card = null;
        if (m_data != null)
        {
            card = m_data.Card;
        }

        if (card == null)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        NGUITools.SetActive(gameObject, true);

        m_slot.set_card(card, false);
    }

    public override void populate(object data)
    {
        // Anything that is not a CardInventory becomes null and hides the slot.
        populate(data as CardInventory);
    }

    public override void refresh()
    {
        // should never need to be refreshed
    }

    #endregion
}
