/*
 * Shows one arena as a pooled widget: its cards laid out in a grid, the trophy threshold, level
 * and name labels, and a preview model tinted grey when the local player has not reached that
 * arena. Awake collects the card slots from the grid's direct children and a child particle
 * system, so populate has to run after Awake. populate stores the arena and redraws everything.
 * Both return_to_pool and each redraw hand the current preview back to its pool first.
 */
using UnityEngine;

public class WidgetArena : ResourceBase
{
  /*================
  * Private Fields - serialized
  *================*/
  [SerializeField] private Transform m_anchor_arena_preview;
  [SerializeField] private UIGrid m_grid_deck;
  [SerializeField] private GameObject m_parent_selected;
  [SerializeField] private GameObject m_parent_trophies;
  [SerializeField] private UILabel m_label_trophies;
  [SerializeField] private UILabel m_label_arena_id;
  [SerializeField] private UILabel m_label_arena_name;

  /// <summary>
  /// Tint for the arena preview when the arena is locked; white is used when it is unlocked.
  /// </summary>
  [SerializeField] private Color m_color_locked = new Color(0.5f, 0.5f, 0.5f, 1.0f);
  /// <summary>
  /// The grid switches from 4 to 5 columns once 13 or more cards are shown; for example, 12 cards
  /// keep 4 per line and 13 use 5.
  /// </summary>
  [SerializeField] private int m_grid_default_column_limit = 4;
  [SerializeField] private int m_grid_extended_column_limit = 5;
  [SerializeField] private int m_grid_extended_item_threshold = 13;

  /*================
  * Private Fields - NOT serialized
  *================*/
  private Arena m_arena;
  private WidgetCardSlot[] m_card_slots;
  private WidgetArenaPreview m_widget_arena_preview;
  private ParticleSystem m_ftue_effect;


  /*================
  * Properties
  *================*/
  public int ArenaID {
    get {
      return m_arena.ID;
    }
  }

  public ParticleSystem FTUEEffect
  {
    get
    {
      return m_ftue_effect;
    }
  }

  /*================
  * Public Methods
  *================*/
  public void populate(Arena arena)
  {
    m_arena = arena;
    show_arena(arena);
  }

  public override void return_to_pool()
  {
    pool_arena_preview();
    base.return_to_pool();
  }

  public void on_info_button_clicked()
  {
    MonoBehaviourSingleton<PopupManager>.Instance.get<PopupArenaInfo>().show(m_arena);
  }

  /*================
  * Private Methods
  *================*/
  private void pool_arena_preview()
  {
    if (null != m_widget_arena_preview)
    {
      m_widget_arena_preview.return_to_pool();
      m_widget_arena_preview = null;
    }
  }

  private void show_arena(Arena arena)
  {
    var i = 0;
    var player_profile = Main.PlayerProfileManager.LocalProfile;
    // An arena is locked when its ID is above the profile's current arena ID; for example, a
    // profile at 3 viewing arena 4 sees it locked.
    var is_locked = player_profile.ArenaID < arena.ID;

    // Slots are filled in order. The loop stops early when the slots run out or a card key has no
    // reference, so later cards are not shown and i counts only the filled slots.
    foreach (var card in arena.ArenaCards)
    {
      if (false == m_card_slots.is_index_valid(i))
        break;

      var slot = m_card_slots[i];
      var card_reference = Main.CardManager.get_card_reference(card.Key);
      if (card_reference == null)
        break;

      NGUITools.SetActive(slot, true);
      slot.set_card(card_reference);
      slot.IsCardLocked = is_locked;
      ++i;
    }

    m_grid_deck.maxPerLine = i >= m_grid_extended_item_threshold ? m_grid_extended_column_limit : m_grid_default_column_limit;

    // Clears and hides every slot after the last filled one, so a reused widget does not keep
    // cards from a previous arena.
    for (; i < m_card_slots.Length; ++i)
    {
      m_card_slots[i].set_card(null);
      NGUITools.SetActive(m_card_slots[i], false);
    }

    m_grid_deck.Reposition();
    // A negative start value hides the trophy group, although the label text is still set.
    NGUITools.SetActive(m_parent_trophies, arena.TrophyRangeStart >= 0);
    m_label_trophies.text = arena.TrophyRangeStart.ToString() + "+";

    m_label_arena_id.text = arena.DisplayArenaLevel;
    m_label_arena_name.text = arena.Name;

    // The old preview is pooled before a new one is created, so repeated populate calls do not
    // pile up instances. If no resource ID is found, the method returns with no preview and skips
    // the final activation.
    pool_arena_preview();
    var resource_id = ResourceRecords.Instance.get_resource_id(arena.ArenaPreviewResourcePath);
    if (resource_id == null)
      return;

    m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>(resource_id, m_anchor_arena_preview);
    m_widget_arena_preview.gameObject.SetActive(true);
    m_widget_arena_preview.set_color(is_locked ? m_color_locked : Color.white);
    NGUITools.SetActive(this, true);
  }

  /// <summary>
  /// Only toggles the selection group; the widget's own active state is unchanged.
  /// </summary>
  public void set_active(bool is_active)
  {
    NGUITools.SetActive(m_parent_selected, is_active);
  }

  /*================
  * MonoBehaviour Messages
  *================*/
  private void Awake()
  {
    // Slots come back in sorted order, and that order decides where each card lands in show_arena.
    m_card_slots = GameHelper.get_sorted_components_in_direct_children<WidgetCardSlot>(m_grid_deck, false);
    m_ftue_effect = this.GetComponentInChildren<ParticleSystem>(true);
  }
}
