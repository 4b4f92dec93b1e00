/*
 * A virtualised vertical list: only a window of WidgetTableLoader widgets exists at a time, and
 * header and footer spacers stand in for the height of rows that are not loaded.
 * update_table_coroutine adds at most one loader per pass, at the top or bottom next to visible
 * rows, and restarts itself until none is needed. Loaders that scroll out of view are folded back
 * into the spacers by consolidate_header and consolidate_footer. Loader visibility,
 * create-finished and expire-finished events drive these passes, along with the table's reposition
 * callback registered while enabled. Subclasses supply create_loader.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UIScrollableTable : UIScrollableBase
{
  /*================
  * Private Fields - Serialized
  *================*/
  [SerializeField] protected UIWidget m_table_footer;
  [SerializeField] protected UIWidget m_table_header;
  [SerializeField] protected UITable m_table;

  /// <summary>
  /// Lower bound on live loaders. Below it, loaders are added whatever their visibility, and
  /// consolidation stops once the count is at or below it.
  /// </summary>
  [SerializeField] protected int m_min_loader_count = 5;

  /*================
  * Private Fields
  *================*/
  protected List<WidgetTableLoader> m_table_loaders = new List<WidgetTableLoader>();

  /// <summary>
  /// Prevents overlapping passes. OnDisable clears it because disabling stops running coroutines
  /// before they can reset it.
  /// </summary>
  private bool m_update_table_coroutine_active = false;

  /// <summary>
  /// The highest source data index used so far; it decides whether a loader is told it is being
  /// filled forwards.
  /// </summary>
  private int m_last_viewed_index = -1;

  protected abstract WidgetTableLoader create_loader();

  /*================
  * Properties
  *================*/
  public bool IsBusy
  {
    get
    {
      return m_table_loaders.Any(x => x.IsBusy);
    }
  }

  public override IScrollable get_widget(ISortable data)
  {
    // Matches each loader's data by reference and returns null when that data is not loaded.
    return m_table_loaders.Find(x => x.Data == data);
  }

  public override IScrollable get_widget(int data_index)
  {
    if (Data.is_index_valid(data_index))
      return get_widget(Data[data_index]);

    return null;
  }

  public override void scroll_to_data(ISortable data)
  {
    if (false == m_scroll_view.canMoveVertically)
      return;

    var widget = get_widget(data) as WidgetTableLoader;
    if (null == widget)
      return;

    var target = widget.Transform.localPosition;
    var panel_game_object = m_panel.cachedGameObject;
    // Springs the panel to the negated local position of the loader, so only rows that are loaded
    // can be scrolled to.
    SpringPanel.Begin(panel_game_object, -target, 16.0f, 0.01f);
  }

  public void reset()
  {
    // Moves the panel back to its top limit, collapses both spacers to zero and pools every
    // loader; the next pass rebuilds from the first data item.
    var start = m_panel.cachedTransform.localPosition;
    if (m_scroll_view.canMoveVertically)
      start.y = m_scroll_view.YMin;

    var panel_game_object = m_panel.cachedGameObject;
    SpringPanel.Begin(panel_game_object, start, 16.0f, 0.01f);

    m_table_footer.height = 0;
    m_table_header.height = 0;

    m_table_loaders.ForEach(x => { pool_loader(x); });
    m_table_loaders.Clear();
  }

  protected IEnumerator update_table_coroutine()
  {
    if (m_update_table_coroutine_active || null == Data || Data.Count == 0)
      yield break;

    m_update_table_coroutine_active = true;
    // The data is checked again after the one-frame wait because it may have been emptied in the
    // meantime.
    yield return null; // wait until next frame to make sure the data has synced with the loaders.

    if (null == Data || Data.Count == 0)
    {
      m_update_table_coroutine_active = false;
      yield break;
    }

    var first_loader = m_table_loaders.first();
    var last_loader = m_table_loaders.last();
    WidgetTableLoader loader = null;
    // For example, a minimum count of 5 with 3 data items requires only 3 loaders.
    var min_loader_count = Mathf.Min(m_min_loader_count, Data.Count);

    // Order of choice: with no loaders, load the first item. Otherwise extend upward if the top
    // loader is visible, or there are too few, and it is not already the first item. Otherwise
    // extend downward on the same terms.
    if (null == first_loader)
    {
      loader = get_loader(false);
      populate_loader(loader, Data.first(), 0);
    }
    else if ((m_table_loaders.Count < min_loader_count || first_loader.IsVisible) && false == first_loader.IsExpiring && first_loader.Data != Data.first())
    {
      loader = get_loader(true);
      populate_loader(loader, first_loader.Data, -1);
    }
    else if ((m_table_loaders.Count < min_loader_count || last_loader.IsVisible) && false == last_loader.IsExpiring && last_loader.Data != Data.last())
    {
      loader = get_loader(false);
      populate_loader(loader, last_loader.Data, 1);
    }

    m_update_table_coroutine_active = false;
    on_table_updated(loader);
    // Each added loader triggers another pass, so the window fills one row per frame. When nothing
    // is added, the view is pulled back inside its bounds unless the user is dragging.
    if (null != loader)
    {
      m_table.repositionNow = true;
      StartCoroutine(update_table_coroutine());
    }
    else if (false == m_scroll_view.isDragging)
      m_scroll_view.RestrictWithinBounds(false, false, true);
  }

  protected virtual void on_table_updated(WidgetTableLoader loader) { }
  protected virtual void refresh_data() { }

  protected void populate_loader(WidgetTableLoader loader, ISortable target_data, int index_delta)
  {
    // Loads the item index_delta steps away from target_data, and does nothing if target_data is
    // gone or that neighbour is out of range; for example, index 4 with delta -1 loads item 3.
    var index = Data.IndexOf(target_data);
    if (index < 0)
      return;

    if (false == Data.is_index_valid(index + index_delta))
      return;

    var data = Data[index + index_delta];
    // For example, extending down from item 4 when the last index is 3 gives forwards true and
    // records 4.
    var forwards = index > m_last_viewed_index;
    loader.populate(data, forwards);
    if (forwards)
      m_last_viewed_index = index;
  }

  protected WidgetTableLoader get_loader(bool insert_into_beginning)
  {
    var loader = create_loader();
    loader.on_loader_visibility_changed_event += on_loader_visibility_changed_listener;
    loader.on_loader_create_finished_event += on_loader_create_finished_listener;
    loader.on_loader_expire_finished_event += on_loader_expire_finished_listener;
    loader.gameObject.SetActive(true);

    // The new loader is placed relative to the spacer on its side, and that spacer shrinks by the
    // loader's height, so the total content height stays about the same.
    if (insert_into_beginning)
    {
      m_table_loaders.Insert(0, loader);
      loader.Transform.SetAsFirstSibling();

      var position = m_table_header.transform.localPosition;
      position.y -= loader.UIWidget.localSize.y;
      loader.Transform.localPosition = position;

      m_table_header.transform.SetAsFirstSibling();
      m_table_header.height -= loader.UIWidget.height;
    }
    else
    {
      m_table_loaders.Add(loader);
      loader.Transform.SetAsLastSibling();

      var position = m_table_footer.transform.localPosition;
      position.y += loader.UIWidget.localSize.y;
      loader.Transform.localPosition = position;

      m_table_footer.transform.SetAsLastSibling();
      m_table_footer.height -= loader.UIWidget.height;
    }
    return loader;
  }

  protected void add_to_footer(WidgetTableLoader loader)
  {
    // Folds the loader back into the spacer by growing it by the loader's height, then pools the
    // loader.
    m_table_footer.height += loader.UIWidget.height;
    remove_loader(loader);
  }

  protected void add_to_header(WidgetTableLoader loader)
  {
    m_table_header.height += loader.UIWidget.height;
    remove_loader(loader);
  }

  protected void remove_from_footer(WidgetTableLoader loader)
  {
    // Once creation finishes, shrinks the spacer by however much the loader grew beyond its
    // default height; for example, default 100 and final 140 shrinks it by 40. The header version
    // works the same way.
    m_table_footer.height -= (loader.UIWidget.height - loader.DefaultUIWidgetHeight);
  }

  protected void remove_from_header(WidgetTableLoader loader)
  {
    m_table_header.height -= (loader.UIWidget.height - loader.DefaultUIWidgetHeight);
  }

  private void pool_loader(WidgetTableLoader loader)
  {
    // Unsubscribes before pooling so a reused loader does not call back into this table.
    loader.on_loader_visibility_changed_event -= on_loader_visibility_changed_listener;
    loader.on_loader_create_finished_event -= on_loader_create_finished_listener;
    loader.on_loader_expire_finished_event -= on_loader_expire_finished_listener;
    loader.return_to_pool();
  }

  protected void remove_loader(WidgetTableLoader loader)
  {
    pool_loader(loader);
    m_table_loaders.Remove(loader);
  }

  protected void consolidate_header()
  {
    // Folds leading loaders into the header while the first and second are both hidden and the
    // first is idle. It recurses until that rule fails or the count reaches the minimum.
    if (m_table_loaders.Count <= m_min_loader_count || m_table_loaders.Count <= 1)
      return;

    var first_loader = m_table_loaders[0];
    var second_loader = m_table_loaders[1];
    if (false == second_loader.IsVisible && false == first_loader.IsVisible && false == first_loader.IsBusy)
    {
      add_to_header(first_loader);
      consolidate_header();
    }
  }

  protected void consolidate_footer()
  {
    // Same rule as consolidate_header, applied to the trailing loaders and the footer.
    if (m_table_loaders.Count <= m_min_loader_count || m_table_loaders.Count <= 1)
      return;

    var last_loader = m_table_loaders[m_table_loaders.Count - 1];
    var second_to_last_loader = m_table_loaders[m_table_loaders.Count - 2];
    if (false == second_to_last_loader.IsVisible && false == last_loader.IsVisible && false == last_loader.IsBusy)
    {
      add_to_footer(last_loader);
      consolidate_footer();
    }
  }

  protected virtual void OnEnable()
  {
    // check if we need to refresh placement of the WidgetTableLoaders in the UIScrollableTable
    m_table.onReposition += on_table_reposition_listener;
  }

  protected virtual void OnDisable()
  {
    m_update_table_coroutine_active = false;
    m_table.onReposition -= on_table_reposition_listener;
  }

  private void on_table_reposition_listener()
  {
    StartCoroutine(update_table_coroutine());
  }

  private void on_loader_visibility_changed_listener(WidgetTableLoader loader, bool is_visible)
  {
    // Ignored while inactive, since coroutines cannot be started on an inactive object.
    if (false == gameObject.activeInHierarchy)
      return;

    if (false == is_visible)
    {
      m_table.repositionNow = true;

      // At or below the minimum count the ends are not consolidated; only a refill pass runs.
      if (m_table_loaders.Count <= m_min_loader_count)
      {
        StartCoroutine(update_table_coroutine());
        return;
      }

      var index = m_table_loaders.IndexOf(loader);
      if (index < 0)
        return;

      consolidate_header();
      consolidate_footer();
      StartCoroutine(update_table_coroutine());
    }
  }

  private void on_loader_create_finished_listener(WidgetTableLoader loader)
  {
    var index = m_table_loaders.IndexOf(loader);
    if (index < 0)
      return;

    // Loaders in the upper half adjust the header and the rest adjust the footer; for example,
    // with 6 loaders at index 2, 4 is greater than 3, so the header is used.
    if (m_table_loaders.Count - index > (m_table_loaders.Count / 2))
      remove_from_header(loader);
    else
      remove_from_footer(loader);

    StartCoroutine(update_table_coroutine());
    m_table.repositionNow = true;
  }

  private void on_loader_expire_finished_listener(WidgetTableLoader loader)
  {
    var index = m_table_loaders.IndexOf(loader);
    if (index < 0)
      return;

    // The expired loader is dropped without growing a spacer, and the data is refreshed
    // afterwards.
    remove_loader(loader);
    StartCoroutine(update_table_coroutine());
    refresh_data();
    m_table.repositionNow = true;
  }

  protected virtual void Awake()
  {
    setup();
  }
}
