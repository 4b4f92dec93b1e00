/*
 * Manages a growing list of card slot widgets laid out in a UIGrid, along with the grid's sort
 * order. Slots are created a row at a time on demand. The chosen sort method is kept through
 * SaveSystem and installed as the grid's custom comparator, and reposition lays out the grid again
 * and moves the parent below an anchor. Toggling walks through Mana, Arena and Rarity in turn.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class WidgetInventoryGroup<T> where T : WidgetCardSlot
{
  [SerializeField] public UIGrid m_grid;
  [SerializeField] public Transform m_parent;
  [SerializeField] public Transform m_anchor_default;
  [SerializeField] public float m_anchor_offset = 475.0F;
  [SerializeField] public Transform m_anchor;
  [SerializeField] public UILabel m_sort_label;
  [NonSerialized] public List<T> m_widget_card_slots = new List<T>();
  public Type m_widget_card_slot_type;

  private readonly string SORT_METHOD_SAVE_KEY;

  public WidgetInventoryGroup()
  {
    // GetType gives the runtime type, so each concrete group type saves its own sort choice.
    SORT_METHOD_SAVE_KEY = GetType().ToString() + "::SortMethod";
  }

  public bool IsControllersEnabled
  {
    set
    {
      foreach (T widget_card_slot in m_widget_card_slots)
      {
        // Only slots that are WidgetCardSlotInventory are affected; other slot types are skipped.
        WidgetCardSlotInventory widget_card_slot_inventory = widget_card_slot as WidgetCardSlotInventory;

        if (widget_card_slot_inventory == null)
        {
          continue;
        }

        widget_card_slot_inventory.IsControllerEnabled = value;
      }
    }
  }

  public bool IsCardShakeEnabled
  {
    set
    {
      foreach (T widget_card_slot in m_widget_card_slots)
      {
        WidgetCardSlotInventory widget_card_slot_inventory = widget_card_slot as WidgetCardSlotInventory;

        if (widget_card_slot_inventory == null)
        {
          continue;
        }

        widget_card_slot_inventory.IsCardShakeEnabled = value;
      }
    }
  }

  public InventorySortMethod SortMethod
  {
    get
    {
      // Sorting by mana is the default when nothing has been saved.
      return SaveSystem.get_enum<InventorySortMethod>(SORT_METHOD_SAVE_KEY, InventorySortMethod.Mana);
    }

    private set
    {
      SaveSystem.set_enum<InventorySortMethod>(SORT_METHOD_SAVE_KEY, value);
    }
  }

  public void init()
  {
    // Applies the saved choice, which also repositions the grid.
    set_sort_method(SortMethod);
  }

  public T get_widget_card_slot(int index)
  {
    if (m_widget_card_slots.is_index_valid(index))
    {
      return m_widget_card_slots[index];
    }

    var last_instance = default(T);
    // Creates enough slots to finish the current grid row, or a whole new row when the last one is
    // full. Example: maxPerLine 4 with 6 slots gives 4 - 2 = 2 new slots; with 8 slots it gives 4
    // new slots.
    int missing_instances = m_grid.maxPerLine - m_widget_card_slots.Count % m_grid.maxPerLine;

    for (int i = 0; i < missing_instances; ++i)
    {
      T widget_card_slot = UIPrefabReferences.instantiate<T>(false, m_grid.transform);
      m_widget_card_slots.Add(widget_card_slot);

      if (last_instance == null)
      {
        last_instance = widget_card_slot;
      }
    }

    // This is the first slot created, which sits at the old Count, so it matches the requested
    // index only when the index equals that Count.
    return last_instance;
  }

  public void clear_slots(int index)
  {
    // Indices here are always below Count, so no slots are created.
    for (; index < m_widget_card_slots.Count; ++index)
    {
      get_widget_card_slot(index).set_card(null, false);
    }
  }

  public void reposition()
  {
    m_grid.Reposition();

    if (m_anchor == null)
    {
      return;
    }

    Transform target_anchor = m_anchor;
    List<Transform> children = null;

    UIGrid anchor_grid = m_anchor.GetComponent<UIGrid>();

    if (anchor_grid != null)
    {
      children = anchor_grid.GetChildList();

      if (children.Count > 0)
      {
        // With a grid anchor, the group sits below the grid's last child rather than below the
        // anchor itself.
        target_anchor = children.last();
      }
    }

    // Zeroing the parent first makes the converted point independent of where an earlier call left
    // it, so repeated calls don't drift.
    m_parent.transform.localPosition = MathHelper.VECTOR3_ZERO;
    Vector3 position = m_parent.transform.InverseTransformPoint(target_anchor.transform.position);
    // Only the height is kept: for example, an anchor at local y -300 places the parent at y -775
    // with the default offset of 475.
    position.Set(0, position.y - m_anchor_offset, 0);
    m_parent.transform.localPosition = position;
  }

  public void set_sort_method(InventorySortMethod sort_method)
  {
    string sort_label = string.Empty;

    // A value outside these three cases leaves the comparator as it was and the label empty, but
    // it is still saved.
    switch (sort_method)
    {
    case InventorySortMethod.Mana:
      m_grid.onCustomSort = on_sort_by_mana;
      sort_label = Localization.Get("PHRASE_SORT_BY_MANA");
      break;
    case InventorySortMethod.Arena:
      m_grid.onCustomSort = on_sort_by_arena;
      sort_label = Localization.Get("PHRASE_SORT_BY_ARENA");
      break;
    case InventorySortMethod.Rarity:
      m_grid.onCustomSort = on_sort_by_rarity;
      sort_label = Localization.Get("PHRASE_SORT_BY_RARITY");
      break;
    }

    SortMethod = sort_method;

    if (m_sort_label != null)
    {
      m_sort_label.text = sort_label;
    }

    // Repositioning lays the grid out again with the new comparator in place.
    reposition();
  }

  public void toggle_sort_method()
  {
    switch (SortMethod)
    {
    case InventorySortMethod.Mana:
      set_sort_method(InventorySortMethod.Arena);
      break;
    case InventorySortMethod.Arena:
      set_sort_method(InventorySortMethod.Rarity);
      break;
    case InventorySortMethod.Rarity:
      set_sort_method(InventorySortMethod.Mana);
      break;
    }
  }

  private int on_sort(Transform x, Transform y, InventorySortMethod sort_method)
  {
    WidgetCardSlot slot_x = x.GetComponent<WidgetCardSlot>();
    WidgetCardSlot slot_y = y.GetComponent<WidgetCardSlot>();

    // Slots without a card sort after slots with one, so empty slots collect at the end.
    if (slot_x == null || slot_x.CardReference == null)
    {
      return 1;
    }

    if (slot_y == null || slot_y.CardReference == null)
    {
      return -1;
    }

    switch (sort_method)
    {
    case InventorySortMethod.Arena: return sort_by_arena(slot_x, slot_y);
    case InventorySortMethod.Rarity: return sort_by_rarity(slot_x, slot_y);
    default: return sort_by_mana(slot_x, slot_y);
    }
  }

  private int on_sort_by_mana(Transform x, Transform y)
  {
    return on_sort(x, y, InventorySortMethod.Mana);
  }

  private int on_sort_by_arena(Transform x, Transform y)
  {
    return on_sort(x, y, InventorySortMethod.Arena);
  }

  private int on_sort_by_rarity(Transform x, Transform y)
  {
    return on_sort(x, y, InventorySortMethod.Rarity);
  }

  private int sort_by_mana(WidgetCardSlot slot_x, WidgetCardSlot slot_y)
  {
    if (slot_x.CardReference.ManaCost == slot_y.CardReference.ManaCost)
    {
      // Equal mana falls back to the id of the first arena whose cards include this base id. When
      // either card is in no arena, or both share one, the display name decides.
      Arena arena_x = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ArenaCards.ContainsKey(slot_x.CardReference.BaseID));
      Arena arena_y = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ArenaCards.ContainsKey(slot_y.CardReference.BaseID));

      if (arena_x == null || arena_y == null || arena_x.ID == arena_y.ID)
      {
        return string.Compare(slot_x.CardReference.DisplayName, slot_y.CardReference.DisplayName);
      }

      return arena_x.ID.CompareTo(arena_y.ID);
    }

    return slot_x.CardReference.ManaCost.CompareTo(slot_y.CardReference.ManaCost);
  }

  private int sort_by_arena(WidgetCardSlot slot_x, WidgetCardSlot slot_y)
  {
    // Orders by arena id, then rarity, then display name; a card in no arena is treated as tied on
    // arena.
    Arena arena_x = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ArenaCards.ContainsKey(slot_x.CardReference.BaseID));
    Arena arena_y = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ArenaCards.ContainsKey(slot_y.CardReference.BaseID));

    if (arena_x == null || arena_y == null || arena_x.ID == arena_y.ID)
    {
      if (slot_x.CardReference.Rarity == slot_y.CardReference.Rarity)
      {
        return string.Compare(slot_x.CardReference.DisplayName, slot_y.CardReference.DisplayName);
      }

      return slot_x.CardReference.Rarity.CompareTo(slot_y.CardReference.Rarity);
    }

    return arena_x.ID.CompareTo(arena_y.ID);
  }

  private int sort_by_rarity(WidgetCardSlot slot_x, WidgetCardSlot slot_y)
  {
    // Orders by rarity, then mana cost, then display name.
    if (slot_x.CardReference.Rarity == slot_y.CardReference.Rarity)
    {
      if (slot_x.CardReference.ManaCost == slot_y.CardReference.ManaCost)
      {
        return string.Compare(slot_x.CardReference.DisplayName, slot_y.CardReference.DisplayName);
      }

      return slot_x.CardReference.ManaCost.CompareTo(slot_y.CardReference.ManaCost);
    }

    return slot_x.CardReference.Rarity.CompareTo(slot_y.CardReference.Rarity);
  }
}
