/*
 * One row of emblem cells in a scrollable list, built the same way as the card row. WidgetData
 * holds a slice of emblems and the selected emblem, and takes its sort key from the emblems it
 * contains. populate fills the cells in child order and snaps each cell's selection to whether it
 * holds SelectedEmblem. Cells left over are hidden and deselected.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class WidgetScrollableClanEmblemRow : WidgetScrollable
{
    #region CLASSES

    public class WidgetData : ISortable
    {
        #region PROPERTIES

        /// 
        /// Container for list of emblems 
        /// 
        public List<ClanEmblem> Emblems
        {
            get;
            private set;
        }

        #endregion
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

        /// <summary>
        /// The only property with a public setter, so the selection can change after the row is
        /// built.
        /// </summary>
        public ClanEmblem SelectedEmblem
        {
            get;
            set;
        }

        #endregion

        public WidgetData()
        {
            // Starts at int.MaxValue so the minimum taken in add_emblems works; a row with no
            // emblems keeps this value.
            SortWeight = int.MaxValue;
        }

        public WidgetData(ClanEmblem[] emblems, int start_index, int count, ClanEmblem selected_emblem) : this()
        {
            // Add emblems
            add_emblems(emblems, start_index, count);
            SelectedEmblem = selected_emblem;
        }

        public void add_emblems(ClanEmblem[] emblems, int start_index, int max_count)
        {
            // Example: with 20 emblems, start_index 16 and max_count 5, count is 4.
            int count = Mathf.Min(max_count, emblems.Length - start_index);
            if (Emblems == null)
                Emblems = new List<ClanEmblem>(count);
            for (int i = 0; i < count; i++)
            {
                ClanEmblem card = emblems[start_index + i];
                Emblems.Add(card);
            }
            
            // Recomputed over every emblem held, including those from earlier calls. Example:
            // weights 7, 3 and 9 give SortWeight 3, and both names become "3".
            for (int i = 0; i < Emblems.Count; ++i)
            {
                SortWeight = Mathf.Min(SortWeight, Emblems[i].SortWeight);
            }
            DisplayName = ObjectName = SortWeight.ToString();
        }
    }

    #endregion
    #region FIELDS

    [SerializeField]
    private UIGrid m_grid = null;

    private WidgetScrollableClanEmblemRow.WidgetData m_data;
    private WidgetScrollableClanEmblem[] m_widgets_emblem;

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
        // The same object is not redrawn, so a changed SelectedEmblem on a row already shown needs
        // different data before it takes effect.
        if (m_data != null && m_data == data)
        {
            return;
        }

        m_data = data as WidgetScrollableClanEmblemRow.WidgetData;

        // no data
        if (m_data == null || m_data.Emblems.Count == 0)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        // populate visible slots
        NGUITools.SetActive(gameObject, true);
        for (int i = 0; i < m_data.Emblems.Count; i++)
        {
            m_widgets_emblem[i].populate(m_data.Emblems[i]);
            // Immediate selection avoids replaying the tween each time the row is filled.
            m_widgets_emblem[i].select(m_data.Emblems[i] == m_data.SelectedEmblem, true);
        }

        // empty remaining slots
        for (int i = m_data.Emblems.Count; i < m_widgets_emblem.Length; i++)
        {
            m_widgets_emblem[i].populate(null);
            m_widgets_emblem[i].select(false, true);
        }
    }

    public override void refresh()
    {
        for (int i = 0; i < m_widgets_emblem.Length; ++i)
        {
            m_widgets_emblem[i].refresh();
        }
    }

    /// 
    /// Cache off the references to widgets
    /// 
    private void Awake()
    {
        // Cells are cached once, in sorted order; a row needs no more emblems than there are
        // cells.
        m_widgets_emblem = GameHelper.get_sorted_components_in_direct_children<WidgetScrollableClanEmblem>(m_grid, true);
    }

    #endregion
}
