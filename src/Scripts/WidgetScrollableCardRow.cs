/*
 * One row of card slots in a scrollable list. WidgetData carries a slice of an inventory list plus
 * the selected card ID. populate hands each card to the slot at the same index among the grid's
 * children, which Awake caches, and clears the slots left over. A row must therefore hold no more
 * cards than the grid has slot children.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class WidgetScrollableCardRow : WidgetScrollable
{
    #region CLASSES

    public class WidgetData : ISortable
    {
        /// 
        /// Container for list of cards 
        /// 
        public List<CardInventory> Cards
        {
            get;
            private set;
        }

        /// 
        /// The card that is selected
        /// 
        public string SelectedCardID
        {
            get;
            private set;
        }

        #region ISortable

        public int SortWeight
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public string ObjectName
        {
            get;
            private set;
        }

        #endregion

        public WidgetData()
        {
            
        }

        public WidgetData(List<CardInventory> cards, int start_index, int count)
        {
            // Add cards
            add_cards(cards, start_index, count);
        }

        public void add_cards(List<CardInventory> cards, int start_index, int max_count)
        {
            // Takes at most max_count cards and stops at the end of the source list. Example: with
            // 10 cards, start_index 8 and max_count 4, count is 2, so entries 8 and 9 are copied.
            int count = Mathf.Min(max_count, cards.Count - start_index);
            // The list is made only on the first call, and later calls append to it, so a row can
            // be built from several slices.
            if (Cards == null)
                Cards = new List<CardInventory>(count);
            for (int i = 0; i < count; i++)
            {
                CardInventory card = cards[start_index + i];
                Cards.Add(card);
            }
        }

        public void set_selected(string selected_card_id)
        {
            SelectedCardID = selected_card_id;
        }
    }

    #endregion
    #region FIELDS

    [SerializeField]
    private UIGrid m_grid = null;

    private WidgetScrollableCardRow.WidgetData m_data;
    private WidgetScrollableCard[] m_widgets_card;

    #endregion
    #region PROPERTIES

    /// 
    /// Data contained by this widget
    /// 
    public override ISortable Data
    {
        get { return m_data; }
    }

    #endregion
    #region METHODS

    /// 
    /// Populate the widget with given data
    /// 
    /// data from this widget
    public override void populate(object data)
    {
        // The same data object is not redrawn, so in-place changes to a WidgetData already shown,
        // such as set_selected, do not appear until different data is passed.
        if (m_data != null && m_data == data)
        {
            return;
        }

        m_data = data as WidgetScrollableCardRow.WidgetData;

        // no data
        if (m_data == null || m_data.Cards.Count == 0)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        // populate visible slots
        NGUITools.SetActive(gameObject, true);
        for (int i = 0; i < m_data.Cards.Count; i++)
        {
            m_widgets_card[i].populate(m_data.Cards[i], m_data.SelectedCardID);
        }

        // empty remaining slots
        for (int i = m_data.Cards.Count; i < m_widgets_card.Length; i++)
        {
            // Null makes the slot hide itself.
            m_widgets_card[i].populate(null);
        }
    }

    public override void refresh()
    {
        for (int i = 0; i < m_widgets_card.Length; ++i)
        {
            m_widgets_card[i].refresh();
        }
    }

    /// 
    /// Cache off the references to widgets
    /// 
    private void Awake()
    {
        // Slots are read once, in sorted order, so index i here matches card i of the data.
        m_widgets_card = GameHelper.get_sorted_components_in_direct_children<WidgetScrollableCard>(m_grid, true);
    }

    #endregion
}
