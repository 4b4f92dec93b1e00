/*
 * Lets the player step through arenas with next and previous buttons, limited to MIN_ARENA up to
 * the local profile's current arena. OnEnable starts at the profile's own arena. set_value stores
 * the choice, and refresh updates the labels and turns the buttons on or off.
 */
using System.Linq;
using UnityEngine;

public class WidgetArenaSetting : MonoBehaviour
{
  public Arena Value { get; private set; }
  private const int MIN_ARENA = 1;

  [SerializeField] private UIButton m_button_next;
  [SerializeField] private UIButton m_button_previous;
  [SerializeField] private UILabel m_label_arena_name;
  [SerializeField] private UILabel m_label_arena_level;

  public void set_value(Arena arena)
  {
    Value = arena;
    refresh();
  }

  public void on_clan_region_browse_click()
  {
    MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanRegion>().show(UIShowSource.Untracked);
  }

  private void OnEnable()
  {
    // Looks the arena up by ID. If none matches, Value becomes null and refresh leaves the labels
    // and buttons unchanged.
    var index = Main.PlayerProfileManager.LocalProfile.ArenaID;
    var arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == index);
    set_value(arena);
  }

  public void on_arena_next_click()
  {
    var arenas = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas;
    var arena = arenas.FirstOrDefault(x => x.ID == Value.ID);
    // The new list index is checked against MIN_ARENA and the profile's arena ID, as well as the
    // list bounds. For example, a profile arena of 3 allows indices 1 to 3, so stepping never
    // reaches index 0.
    var index = arenas.IndexOf(arena) + 1;
    var max_arena_id = Main.PlayerProfileManager.LocalProfile.ArenaID;
    if (!MathHelper.within_inclusive(index, MIN_ARENA, max_arena_id) || !arenas.is_index_valid(index))
      return;

    set_value(arenas[index]);
    refresh();
  }

  public void on_arena_previous_click()
  {
    var arenas = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas;
    var arena = arenas.FirstOrDefault(x => x.ID == Value.ID);
    var index = arenas.IndexOf(arena) - 1;
    var max_arena_id = Main.PlayerProfileManager.LocalProfile.ArenaID;
    if (!MathHelper.within_inclusive(index, MIN_ARENA, max_arena_id) || !arenas.is_index_valid(index))
      return;

    set_value(arenas[index]);
    refresh();
  }

  public void refresh()
  {
    if (null == Value)
      return;

    m_label_arena_name.text = Value.Name;
    m_label_arena_level.text = Value.DisplayArenaLevel;

    var max_arena_id = Main.PlayerProfileManager.LocalProfile.ArenaID;
    if (null != Value)
    {
      // Next is disabled at the profile's arena ID, and previous is disabled at arena ID 1.
      m_button_next.IsAvailable = Value.ID != max_arena_id;
      m_button_previous.IsAvailable = Value.ID != MIN_ARENA;
    }
  }
}
