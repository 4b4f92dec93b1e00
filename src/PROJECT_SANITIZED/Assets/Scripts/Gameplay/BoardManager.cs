/*
 * Maps cells of a 7-column, 5-row board to world and screen positions, and drives tile highlights,
 * move-path previews, taunt pulses, a trail line and the tint flicker on targeted units. setup
 * subscribes listeners to battle and input events, and most of them follow one pattern:
 * reset_all_tiles clears tile states, helpers write new per-tile states, then set_all_tiles works
 * out outline neighbours and applies the states. Tiles are stored by physical column; on an
 * inverted board get_tile, board_to_world and world_to_board mirror the column, while
 * get_unconverted_tile does not. The selected tile, the flickering units, the last card drag cell
 * and the taunt coroutine are shared state that several listeners update and clear.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A scene singleton: Awake registers the instance and builds the highlight property blocks. setup
/// must be called before any lookup or listener runs, because the tile grid, the raycast plane and
/// the cached taunt waits are only filled there.
/// </summary>
public class BoardManager : MonoBehaviourSingleton<BoardManager>
{
  /// <summary>
  /// Shader property names that Awake writes into each highlight entry's property block.
  /// </summary>
  public const string BASE_COLOR = "_BaseColor";
  public const string TINT_COLOR = "_TintColor";
  /// <summary>
  /// Board size; 7 × 5 gives the 35 entries setup reads from m_board_tile_list.
  /// </summary>
  public const int TOTAL_ROWS = 5;
  public const int TOTAL_COLUMNS = 7;
  public const int TOTAL_TILES = 35;
  /// <summary>
  /// Absolute world height given to both trail end points in show_trail, replacing the tiles' own
  /// y.
  /// </summary>
  public const float TRAIL_Y_OFFSET = 0.1f;

  /// <summary>
  /// World anchor of the tile stored at [0,0]. board_to_world and world_to_board measure offsets
  /// from it, and setup builds the raycast plane through it.
  /// </summary>
  [SerializeField] private Transform m_origin_tile;
  /// <summary>
  /// Read column by column in setup: entry col * 5 + row becomes m_board_tiles[col, row]. For
  /// example, entry 12 is column 2, row 2.
  /// </summary>
  [SerializeField] private BoardTile[] m_board_tile_list;
  /// <summary>
  /// get_material_property_block finds a group by the shared material of its first entry, then
  /// finds an entry in that group by highlight state.
  /// </summary>
  [SerializeField] private List<HighlightGroupData> m_highlight_group_data;
  /// <summary>
  /// Matched against the index after inversion, in get_unit_global_spawn_position_offset.
  /// </summary>
  [SerializeField] private WorldObjectBoardPositionOffsetData[] m_unit_global_position_offsets;
  /// <summary>
  /// Minimum seconds between taunt pulses; taunt_sequence_coroutine exits at once if less time has
  /// passed since m_taunt_time.
  /// </summary>
  [SerializeField] private float m_taunt_cooldown;
  /// <summary>
  /// Colour passed to stop_tint_flicker whenever a unit leaves the flicker set.
  /// </summary>
  [SerializeField] private Color m_color_tint_flicker_stop = Color.white;
  [SerializeField] private Color m_color_tint_flicker_enemy_start = Color.red;
  [SerializeField] private Color m_color_tint_flicker_enemy_end = Color.white;
  [SerializeField] private Color m_color_tint_flicker_buff_start = Color.cyan;
  [SerializeField] private Color m_color_tint_flicker_buff_end = Color.white;
  [SerializeField] private float m_color_tint_flicker_period = 0.5f;
  /// <summary>
  /// setup turns this and the interval below into cached WaitForSeconds objects, so edits made
  /// after setup do not change the taunt timing.
  /// </summary>
  [SerializeField] private float m_taunt_local_to_enemy_delay = 0.75f;
  [SerializeField] private float m_taunt_sequence_interval = 4f;
  [SerializeField] private LineRenderer m_trail;
  /// <summary>
  /// Multiplies the on-screen length of the trail to give the texture tiling along it.
  /// </summary>
  [SerializeField] private float m_trail_texture_scale = 1f;
  [SerializeField] private ResourceID m_widget_highlight_outline;
  [SerializeField] private ResourceID m_widget_highlight_selected;
  [SerializeField] private ResourceID m_widget_highlight_target;
  [SerializeField] private ResourceID m_widget_move_indicator_corner;
  [SerializeField] private ResourceID m_widget_move_indicator_end_cap;
  [SerializeField] private ResourceID m_widget_move_indicator_straight;
  [SerializeField] private ResourceID m_widget_ping;
  [SerializeField] private ResourceID m_widget_taunt_enemy_center;
  [SerializeField] private ResourceID m_widget_taunt_enemy_range;
  [SerializeField] private ResourceID m_widget_taunt_local_center;
  [SerializeField] private ResourceID m_widget_taunt_local_range;

  /// <summary>
  /// Indexed [column, row] in stored, uninverted order; get_tile mirrors the column before reading
  /// it on an inverted board.
  /// </summary>
  private BoardTile[,] m_board_tiles = new BoardTile[TOTAL_COLUMNS, TOTAL_ROWS];
  /// <summary>
  /// When false, the idle and selection builders clear the board instead of writing highlight
  /// states.
  /// </summary>
  private bool m_highlights_enabled = true;
  /// <summary>
  /// Logical path of the move being previewed. reset_move_indicator walks it to clear the
  /// indicators, then sets it back to null.
  /// </summary>
  private List<IntVector2> m_move_preview_path;
  /// <summary>
  /// Units currently tinted. Drag updates diff against this list so that units already flickering
  /// are not restarted.
  /// </summary>
  private List<WorldObjectUnit> m_flickering_targets = new List<WorldObjectUnit>();
  /// <summary>
  /// Plane through the origin tile, facing along that tile's back axis; screen_to_world intersects
  /// camera rays with it.
  /// </summary>
  private Plane m_plane = new Plane();
  /// <summary>
  /// Tile under a dragged unit, or the tile of the selected unit; null when there is neither.
  /// </summary>
  private BoardTile m_selected_tile;
  /// <summary>
  /// Last drag cell handled for a card, compared in on_card_drag_listener to drop repeated events.
  /// </summary>
  private IntVector2 m_selected_card_last_drag;
  private Coroutine m_taunt_sequence_coroutine;
  /// <summary>
  /// Time.time of the latest taunt pulse. The cooldown check subtracts it from the current time.
  /// </summary>
  private float m_taunt_time;
  private WaitForSeconds m_wait_for_seconds_taunt_local_to_enemy_delay;
  private WaitForSeconds m_wait_for_seconds_taunt_sequence_interval;

  public Vector3 BoardOffset
  {
    get { return m_origin_tile.position; }
  }

  public bool IsBoardInverted
  {
    get
    {
      // False when there is no battle manager or no battle yet, so lookups before a battle use
      // uninverted columns.
      return Main.BattleManager != null && Main.BattleManager.Battle != null && Main.BattleManager.Battle.IsBoardInverted;
    }
  }

  public ResourceID WidgetHighlightOutline
  {
    get { return m_widget_highlight_outline; }
  }

  public ResourceID WidgetHighlightSelected
  {
    get { return m_widget_highlight_selected; }
  }

  public ResourceID WidgetHighlightTarget
  {
    get { return m_widget_highlight_target; }
  }

  public ResourceID WidgetPing
  {
    get { return m_widget_ping; }
  }

  public ResourceID WidgetTauntEnemyCenter
  {
    get { return m_widget_taunt_enemy_center; }
  }

  public ResourceID WidgetTauntEnemyRange
  {
    get { return m_widget_taunt_enemy_range; }
  }

  public ResourceID WidgetTauntLocalCenter
  {
    get { return m_widget_taunt_local_center; }
  }

  public ResourceID WidgetTauntLocalRange
  {
    get { return m_widget_taunt_local_range; }
  }

  /// <summary>
  /// The Conditional attributes remove calls to this method from builds that define neither DEBUG
  /// nor UNITY_EDITOR. Zeroing m_taunt_time lets the cooldown pass unless the game has run for less
  /// than m_taunt_cooldown seconds.
  /// </summary>
  [System.Diagnostics.Conditional("DEBUG")]
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public void debug_taunt_sequence()
  {
    m_taunt_time = 0;
    taunt_sequence();
  }

  public static float get_angle(Direction from, Direction to)
  {
    // Angle in degrees between the two vectors from get_vector. North to East gives acos(0) = 90,
    // North to South gives acos(-1) = 180, and equal directions give 0. An unlisted direction maps
    // to the zero vector, so its dot is 0 and the result is 90.
    return Mathf.Rad2Deg * Mathf.Acos(Vector3.Dot(get_vector(from), get_vector(to)));
  }

  public static Quaternion get_rotation(Direction from, Direction to)
  {
    // Rotation that turns the first direction's vector onto the second's, using the same mapping
    // as get_vector.
    return Quaternion.FromToRotation(get_vector(from), get_vector(to));
  }

  /// <summary>
  /// North is -z and East is -x. This agrees with board_to_world: rows grow along +z, so north is
  /// the lower row, and columns grow along -x, so east is the higher column, the same convention
  /// set_highlight_outline_data uses.
  /// </summary>
  public static Vector3 get_vector(Direction direction)
  {
    switch (direction)
    {
      case Direction.North:
        return Vector3.back;

      case Direction.South:
        return Vector3.forward;

      case Direction.East:
        return Vector3.left;

      case Direction.West:
        return Vector3.right;

      default:
        return Vector3.zero;
    }
  }

  /// <summary>
  /// Removes only the move-path indicators; tile highlight states are left as they are.
  /// </summary>
  public void clear_preview()
  {
    reset_move_indicator();
  }

  public void setup()
  {
    // The plane's normal is the origin tile's back axis in world space, so the plane lies in the
    // tile surface whatever the tile's rotation.
    m_plane = new Plane(m_origin_tile.rotation * Vector3.back, m_origin_tile.position);

    int column_index = 0;
    int array_index = 0;
    // Column-major fill: the inner loop walks the 5 rows, so the list index advances by 5 per
    // column. The list must hold at least 35 tiles.
    for (; column_index < TOTAL_COLUMNS; ++column_index)
    {
      for (int row_index = 0; row_index < TOTAL_ROWS; ++row_index)
      {
        m_board_tiles[column_index, row_index] = m_board_tile_list[array_index++];
        // Each tile records its stored coordinates; get_all_tiles yields these values.
        m_board_tiles[column_index, row_index].BoardPosition = new IntVector2(column_index, row_index);
      }
    }

    // The waits are cached once so the taunt coroutine can yield the same objects on every loop.
    // Before setup they are null, and yielding null waits only one frame.
    m_wait_for_seconds_taunt_local_to_enemy_delay = new WaitForSeconds(m_taunt_local_to_enemy_delay);
    m_wait_for_seconds_taunt_sequence_interval = new WaitForSeconds(m_taunt_sequence_interval);

    // In sandbox mode no event is subscribed, so none of the listeners below run and highlights
    // change only through the public methods.
    if (Bootstrapper.IsSandbox)
      return;

    // Static events; each listener below turns one battle or input event into a highlight refresh
    // or a visual.
    Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
    Battle.on_battle_over_event += on_battle_over_listener;
    Battle.on_battle_quit_event += on_battle_quit_listener;
    Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
    Battle.on_battle_turn_end_event += on_battle_turn_end_listener;

    BattleEventBase.on_battle_event_preview_event += on_battle_event_preview_listener;
    BattleTutorial.on_battle_tutorial_force_move_event += on_battle_tutorial_force_move_listener;

    CardActionPlay.on_card_action_resolve_event += on_card_action_resolve_listener;

    ScreenBattle.on_card_deselect_event += on_card_deselect_listener;
    ScreenBattle.on_card_drag_event += on_card_drag_listener;
    ScreenBattle.on_card_select_event += on_card_select_listener;
    ScreenBattle.on_unit_board_release_event += on_unit_board_release_listener;
    ScreenBattle.on_unit_deselect_event += on_unit_deselect_listener;
    ScreenBattle.on_unit_drag_event += on_unit_drag_listener;
    ScreenBattle.on_unit_select_event += on_unit_select_listener;

    UnitActionBase.on_unit_action_begin_event += on_unit_action_begin_listener;
    UnitActionBase.on_unit_action_complete_event += on_unit_action_complete_listener;

    WidgetCardBase.on_card_play_action_response_event += on_card_play_action_response_listener;
  }

  /// <summary>
  /// Mirrors only the column and keeps the row. On an inverted board (1,3) becomes (5,3).
  /// </summary>
  public IntVector2 convert_board_index_for_inversion(IntVector2 index)
  {
    IntVector2 index_converted = new IntVector2(convert_board_index_for_inversion(index.Col), index.Row);
    return index_converted;
  }

  public int convert_board_index_for_inversion(int col)
  {
    // Inverted columns map to 7 - col - 1, so 0 and 6 swap, 2 and 4 swap, and 3 stays. Applying
    // the mapping twice gives back the original column.
    return (IsBoardInverted ? TOTAL_COLUMNS - col - 1 : col);
  }

  /// <summary>
  /// Reads the splash range and row-only flag, or 0 and false with no splash, then defers the
  /// actual flash by delay through GameHelper.wait_to_call. The index is checked now and again when
  /// the deferred call runs.
  /// </summary>
  public void flash_tiles(VisualEffectTileFlashType flash_type, IntVector2 board_position, CardAbilityReferenceSplash splash_ability, float delay)
  {
    if (flash_type == VisualEffectTileFlashType.Invalid)
      return;

    if (is_valid_index(board_position) == false)
      return;

    int aoe_range = 0;
    bool aoe_row_only = false;
    if (splash_ability != null)
    {
      aoe_range = splash_ability.Range;
      aoe_row_only = splash_ability.TargetRowOnly;
    }

    GameHelper.wait_to_call(this, () => { flash_tiles(flash_type, board_position, aoe_range, aoe_row_only); }, delay);
  }

  /// <summary>
  /// Same as the ability overload, but takes the range and row-only flag from a splash card effect.
  /// </summary>
  public void flash_tiles(VisualEffectTileFlashType flash_type, IntVector2 board_position, CardEffectReferenceSplash splash_effect, float delay)
  {
    if (flash_type == VisualEffectTileFlashType.Invalid)
      return;

    if (is_valid_index(board_position) == false)
      return;

    int aoe_range = 0;
    bool aoe_row_only = false;
    if (splash_effect != null)
    {
      aoe_range = splash_effect.Range;
      aoe_row_only = splash_effect.TargetRowOnly;
    }

    GameHelper.wait_to_call(this, () => { flash_tiles(flash_type, board_position, aoe_range, aoe_row_only); }, delay);
  }

  public void flash_tiles(VisualEffectTileFlashType flash_type, IntVector2 board_position, int aoe_range, bool aoe_row_only)
  {
    if (flash_type == VisualEffectTileFlashType.Invalid)
      return;

    if (is_valid_index(board_position) == false)
      return;

    // A range of 0 or below flashes only the target tile. A larger range flashes either a straight
    // line along the row or the diamond from get_tiles, depending on the row-only flag.
    if (aoe_range <= 0)
    {
      BoardTile tile = get_tile(board_position);

      // Intentionally we are using a position vector that does NOT account for inversion as any card action spawned that this would be called from
      // are in board inverted space so their positions are already inverted inside of UnitManager. Trying to account for inversion here would double the invert and break the visuals.
      MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(flash_type, tile.Transform.position);
    }
    else
    {
      IEnumerable<IntVector2> tiles_index;
      if (aoe_row_only == true)
        tiles_index = get_tiles_row_only(board_position, aoe_range);
      else
        tiles_index = get_tiles(board_position, aoe_range);

      foreach (IntVector2 index in tiles_index)
      {
        BoardTile tile = get_tile(index);
        if (tile == null)
          continue;

        // Intentionally we are using a position vector that does NOT account for inversion as any card action spawned that this would be called from
        // are in board inverted space so their positions are already inverted inside of UnitManager. Trying to account for inversion here would double the invert and break the visuals.
        MonoBehaviourSingleton<VisualEffectsManager>.Instance.spawn_visual_effect(flash_type, tile.Transform.position);
      }
    }
  }

  /// <summary>
  /// Null for an invalid index; on an inverted board the column is mirrored before the lookup.
  /// </summary>
  public Transform get_tile_transform(IntVector2 index)
  {
    if (is_valid_index(index) == false)
      return null;

    return get_tile(index).Transform;
  }

  /// <summary>
  /// Yields every on-board cell within Manhattan distance radius of center, center included, in
  /// logical coordinates. Example radius 1 at (3,2): column 2 gives (2,2), column 3 gives
  /// (3,1),(3,2),(3,3), column 4 gives (4,2), five cells. Radius 0 yields only center; a negative
  /// radius yields nothing. The iterator is lazy and is re-evaluated on each enumeration.
  /// </summary>
  public IEnumerable<IntVector2> get_tiles(IntVector2 center, int radius)
  {
    int row_mod = 0;
    for (int col = center.Col - radius; col <= center.Col + radius; ++col)
    {
      for (int row = center.Row - row_mod; row <= center.Row + row_mod; ++row)
      {
        BoardTile tile = get_tile(col, row);
        if (tile == null)
          continue;

        yield return new IntVector2(col, row);
      }

      // row_mod grows by one on each column left of center. From the center column onward it
      // shrinks, which gives the diamond its lower half.
      if (col < center.Col)
        row_mod += 1;
      else
        row_mod -= 1;
    }
  }

  /// <summary>
  /// Cells from center.Col - radius to center.Col + radius on center's row, skipping off-board
  /// ones. Example radius 2 at (1,4): (0,4),(1,4),(2,4),(3,4).
  /// </summary>
  public IEnumerable<IntVector2> get_tiles_row_only(IntVector2 center, int radius)
  {
    for (int col = center.Col - radius; col <= center.Col + radius; ++col)
    {
      IntVector2 position = new IntVector2(col, center.Row);
      BoardTile tile = get_tile(position);
      if (tile == null)
        continue;

      yield return position;
    }
  }

  /// <summary>
  /// Like the other anchor getters below: null for an invalid index, otherwise the named transform
  /// of the (mirrored) tile.
  /// </summary>
  public Transform get_loot_drop_anchor_from_index(IntVector2 index)
  {
    if (is_valid_index(index) == false)
      return null;

    return get_tile(index).LootDropAnchor;
  }

  public Transform get_widget_anchor_from_index(IntVector2 index)
  {
    if (is_valid_index(index) == false)
      return null;

    return get_tile(index).WidgetAnchor;
  }

  public Transform get_widget_preview_anchor_from_index(IntVector2 index)
  {
    if (is_valid_index(index) == false)
      return null;

    return get_tile(index).WidgetPreviewAnchor;
  }

  /// <summary>
  /// Checks array bounds without mirroring. Mirroring maps columns 0..6 onto 0..6, so the result is
  /// the same for logical and stored indices.
  /// </summary>
  public bool is_valid_index(IntVector2 index)
  {
    return (index != null &&
      ArrayExtensions.is_index_valid_multi_dimensional(m_board_tiles, index.Col, index.Row));
  }

  /// <summary>
  /// Each column steps one unit along -x and each row one unit along +z from the origin tile.
  /// Uninverted (2,3) gives origin + (-2, 0, 3); inverted, column 2 becomes 4, giving origin + (-4,
  /// 0, 3).
  /// </summary>
  public Vector3 board_to_world(IntVector2 position_board, float y_offset = 0)
  {
    int col = convert_board_index_for_inversion(position_board.Col);
    return new Vector3(-col, y_offset, position_board.Row) + m_origin_tile.position;
  }

  /// <summary>
  /// Null when the camera ray misses the board plane or the hit lies outside the board.
  /// </summary>
  public IntVector2 screen_to_board(Vector3 position)
  {
    Vector3? position_world = screen_to_world(position);
    return (position_world != null) ? world_to_board(position_world.Value) : null;
  }

  public Vector3? screen_to_world(Vector3 position)
  {
    Ray ray = Main.Camera.ScreenPointToRay(position);
    float distance;
    // Plane.Raycast returns false when the ray is parallel to the plane or the plane lies behind
    // the ray, so no point is produced.
    if (!m_plane.Raycast(ray, out distance))
      return null;
    return ray.GetPoint(distance);
  }

  /// <summary>
  /// Inverse of board_to_world: rounds the offset to the nearest cell, range-checks it in stored
  /// columns, then mirrors the column on an inverted board. Offset (-2.4, 0, 3.6) gives column 2,
  /// row 4; inverted, the result is (4,4).
  /// </summary>
  public IntVector2 world_to_board(Vector3 position_world)
  {
    position_world -= m_origin_tile.position;
    int col = Mathf.RoundToInt(-position_world.x);
    int row = Mathf.RoundToInt(position_world.z);

    if (col < 0 || col >= TOTAL_COLUMNS || row < 0 || row >= TOTAL_ROWS)
      return null;

    if (IsBoardInverted == true)
      col = TOTAL_COLUMNS - col - 1;

    return new IntVector2(col, row);
  }

  public Vector3 get_unit_global_spawn_position_offset(IntVector2 index)
  {
    // converting it here so that we match any entries that use inverted coordinates and normal coordinates
    // since we don't specify the board position in the data we can't do this ScriptableObject side
    index = convert_board_index_for_inversion(index);
    // The first entry with that position wins; with no entry the unit gets no offset.
    WorldObjectBoardPositionOffsetData data = m_unit_global_position_offsets.FirstOrDefault(x => x.BoardPosition == index);
    if (data == null)
      return MathHelper.VECTOR3_ZERO;

    return data.PositionOffset;
  }

  /// <summary>
  /// Null when no group's first entry uses key, or when that group has no entry for state. The
  /// blocks exist only after Awake.
  /// </summary>
  public MaterialPropertyBlock get_material_property_block(BoardTileHighlightState state, Material key)
  {
    HighlightGroupData group_data = m_highlight_group_data.FirstOrDefault(x => x.Data[0].m_shared_material == key);
    if (group_data == null)
      return null;

    HighlightData data = group_data.Data.FirstOrDefault(x => x.m_highlight_state == state);
    if (data == null)
      return null;

    return data.m_material_property_block;
  }

  /// <summary>
  /// Clears every tile state and the move preview, then applies the empty states.
  /// </summary>
  public void force_clear_highlights()
  {
    reset_all_tiles();
    set_all_tiles();
  }

  /// <summary>
  /// A range below 1 returns before anything is cleared, so current highlights stay. Otherwise only
  /// the diamond around center is outlined. Range 1 at (0,0) outlines (0,0),(0,1),(1,0), because
  /// cells at column -1 and row -1 are skipped.
  /// </summary>
  public void force_highlight_range(IntVector2 center, int range, BoardTileHighlightState state)
  {
    if (range < 1)
      return;

    reset_all_tiles();

    IEnumerable<IntVector2> indices = get_tiles(center, range);
    foreach (IntVector2 index in indices)
    {
      BoardTile tile = get_tile(index);
      tile.HighlightOutlineStateData.HighlightState = state;
    }

    set_all_tiles();
  }

  public void show_trail(IntVector2 start_board_position, IntVector2 end_board_position)
  {
    // Returns without change if the trail or either end point is null.
    if (m_trail == null || start_board_position == null || end_board_position == null)
      return;

    Transform start_tile_transform = get_tile_transform(start_board_position);
    Transform end_tile_transform = get_tile_transform(end_board_position);

    Vector3 start_position = start_tile_transform.position;
    Vector3 end_position = end_tile_transform.position;
    start_position.y = TRAIL_Y_OFFSET;
    end_position.y = TRAIL_Y_OFFSET;

    // Index 1 holds the start and index 0 the end, so the line runs from the destination back to
    // the source.
    m_trail.SetPosition(1, start_position);
    m_trail.SetPosition(0, end_position);

    // The tiling along the line follows the on-screen distance between the two tiles times
    // m_trail_texture_scale. A line that looks longer on screen repeats the texture more times.
    float screen_distance = Vector3.Distance(start_tile_transform.screen_position(), end_tile_transform.screen_position());
    Vector2 trail_material_scale = new Vector2(1f, screen_distance * m_trail_texture_scale);
    
    // This line will error if the trail is in a scene other than Gameplay due to shared material instantation, but the error message isn't particularly helpful either
    // and the material won't be instantiated until the LineRenderer renders.
    m_trail.material.SetTextureScale("_TextureMain", trail_material_scale);
    m_trail.enabled = true;
  }

  /// <summary>
  /// Stores the flag, then rebuilds highlights for whatever the battle screen has selected: the
  /// unit first, otherwise the card with no drag cell, otherwise idle highlights. With no battle
  /// screen only the flag changes.
  /// </summary>
  public void toggle_highlights(bool enable)
  {
    m_highlights_enabled = enable;

    ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
    if (screen_battle == null)
      return;

    if (screen_battle.SelectedUnit != null)
      update_selected_unit_highlights(screen_battle.SelectedUnit);
    else if (screen_battle.SelectedCard != null)
      update_selected_card_highlights(screen_battle.SelectedCard, null);
    else
    {
      reset_all_tiles();
      update_idle_highlights();
      set_all_tiles();
    }
  }

  public void dismiss_trail()
  {
    if (m_trail != null)
      m_trail.enabled = false;
  }

  /// <summary>
  /// Yields each tile's stored BoardPosition. On an inverted board get_tile(col,row) fetches the
  /// mirrored tile, and mirroring its position again yields the logical cell, so all 35 positions
  /// come out either way.
  /// </summary>
  private IEnumerable<IntVector2> get_all_tiles()
  {
    for (int col = 0; col < TOTAL_COLUMNS; ++col)
    {
      for (int row = 0; row < TOTAL_ROWS; ++row)
      {
        BoardTile tile = get_tile(col, row);
        if (tile == null)
          continue;

        yield return tile.BoardPosition;
      }
    }
  }

  /// <summary>
  /// Takes logical coordinates and mirrors the column before the array lookup; out-of-range
  /// coordinates give null.
  /// </summary>
  private BoardTile get_tile(int col, int row)
  {
    col = convert_board_index_for_inversion(col);
    return get_unconverted_tile(col, row);
  }

  private BoardTile get_unconverted_tile(IntVector2 tile_index)
  {
    if (tile_index == null)
      return null;

    return get_unconverted_tile(tile_index.Col, tile_index.Row);
  }

  /// <summary>
  /// Plain array lookup in stored coordinates, null when out of range. Used where the column is
  /// already mirrored or where physical adjacency matters, as in the outline neighbour checks.
  /// </summary>
  private BoardTile get_unconverted_tile(int col, int row)
  {
    if (ArrayExtensions.is_index_valid_multi_dimensional(m_board_tiles, col, row) == false)
      return null;

    return m_board_tiles[col, row];
  }

  private BoardTile get_tile(IntVector2 tile_index)
  {
    if (tile_index == null)
      return null;

    return get_tile(tile_index.Col, tile_index.Row);
  }

  /// <summary>
  /// State of the ping shown where a card resolves. Outside a battle the result is None; on the
  /// opponent's turn it is Enemy. Spells aimed at opponents or at All* targets give Enemy, and
  /// Self* targets give Local. Other cards and target types fall back to the unit on the cell: no
  /// unit gives None, so no ping; a local unit gives Local; any other unit gives Enemy.
  /// </summary>
  private BoardTileHighlightState get_highlight_state(IntVector2 position, CardActionPlay play_action)
  {
    if (Main.BattleManager.IsInBattle == false)
      return BoardTileHighlightState.None;

    if (Main.BattleManager.Battle.IsLocalPlayerTurn == false)
      return BoardTileHighlightState.Enemy;

    // this assignment masks a list of cases we might not want to default to highlighting unit positions.
    CardReferenceSpell card_reference_spell = play_action.CardReference as CardReferenceSpell;
    if (card_reference_spell != null)
    {
      switch (card_reference_spell.TargetType)
      {
        case TargetType.AllAny:
        case TargetType.AllTowers:
        case TargetType.AllTroops:
          return BoardTileHighlightState.Enemy;
        case TargetType.OpponentAllAny:
        case TargetType.OpponentAllTroops:
        case TargetType.OpponentAny:
        case TargetType.OpponentMultiAny:
        case TargetType.OpponentMultiTroops:
        case TargetType.OpponentRandomAny:
        case TargetType.OpponentRandomTroops:
        case TargetType.OpponentTower:
        case TargetType.OpponentTroop:
          return BoardTileHighlightState.Enemy;
        case TargetType.SelfAllAny:
        case TargetType.SelfAllTroops:
        case TargetType.SelfAny:
        case TargetType.SelfMultiAny:
        case TargetType.SelfMultiTroops:
        case TargetType.SelfRandomAny:
        case TargetType.SelfRandomTroops:
        case TargetType.SelfTower:
        case TargetType.SelfTroop:
          return BoardTileHighlightState.Local;
      }
    }

    // default case to show an indicator for existing units.
    UnitBase unit = Main.BattleManager.Battle.UnitManager.get_unit(position);

    if (unit == null)
      return BoardTileHighlightState.None;
    
    return (unit.Owner.BattlePlayerType == BattlePlayerType.Local ? BoardTileHighlightState.Local : BoardTileHighlightState.Enemy);
  }

  /// <summary>
  /// Clears the old preview, then draws one indicator per path cell. Paths shorter than two cells
  /// draw nothing.
  /// </summary>
  private void preview_move(UnitActionMove move_action)
  {
    reset_move_indicator();
    if (move_action == null || move_action.Path == null || move_action.Path.Count < 2)
      return;

    // Keeps the logical path so reset_move_indicator, which mirrors again through get_tile, clears
    // the same tiles.
    m_move_preview_path = move_action.Path;
    IntVector2 current = null;
    IntVector2 previous = null;
    // A three-cell window in stored coordinates. Each step shifts next into current and current
    // into previous, so the angle helpers see the directions as drawn on the physical board.
    IntVector2 next = convert_board_index_for_inversion(m_move_preview_path[0]);

    for (int i = 0; i < m_move_preview_path.Count; ++i)
    {
      ResourceID prefab = null;
      float angle = 0;

      previous = current;
      current = next;
      // null past the last cell marks the destination.
      next = (i < m_move_preview_path.Count - 1 ? convert_board_index_for_inversion(m_move_preview_path[i + 1]) : null);

      BoardTile tile = get_unconverted_tile(current);
      // tiles shouldn't be null at this point, but maybe for some reason they are so check.
      if (tile == null)
        continue;

      // Start
      if (previous == null)
      {
        prefab = m_widget_move_indicator_end_cap;
        angle = WidgetBoardMoveIndicator.get_start_endcap_angle(current, next);
      }
      // Destination
      else if (next == null)
      {
        prefab = m_widget_move_indicator_end_cap;
        angle = WidgetBoardMoveIndicator.get_destination_endcap_angle(previous, current);
      }
      // Middle tiles
      else if (previous.Col == next.Col || previous.Row == next.Row)
      {
        // Previous and next sharing a column or a row means the path runs straight through
        // current. In path (1,1),(2,1),(2,2), cell (2,1) has previous (1,1) and next (2,2), which
        // share neither, so it gets a corner piece.
        prefab = m_widget_move_indicator_straight;
        angle = WidgetBoardMoveIndicator.get_straight_angle(previous, current);
      }
      // Corners
      else
      {
        prefab = m_widget_move_indicator_corner;
        angle = WidgetBoardMoveIndicator.get_corner_angle(previous, current, next);
      }

      tile.show_move_indicator(prefab, angle);
    }
  }

  /// <summary>
  /// Stops any running sequence first, so at most one taunt coroutine runs at a time.
  /// </summary>
  private void taunt_sequence()
  {
    if (m_taunt_sequence_coroutine != null)
      StopCoroutine(m_taunt_sequence_coroutine);

    m_taunt_sequence_coroutine = StartCoroutine(taunt_sequence_coroutine());
  }

  /// <summary>
  /// The loop never ends on its own. StopCoroutine in taunt_sequence and in the deselect,
  /// battle-over and quit listeners ends it.
  /// </summary>
  private IEnumerator taunt_sequence_coroutine()
  {
    if (Main.BattleManager.IsInBattle == false)
      yield break;

    // If the last pulse was less than m_taunt_cooldown seconds ago, the sequence does not start at
    // all.
    if ((Time.time - m_taunt_time) < m_taunt_cooldown)
      yield break;

    while (true)
    {
      // Stamped on each loop, so the cooldown is measured from the latest pulse rather than from
      // selection.
      m_taunt_time = Time.time;

      List<UnitBase> local = new List<UnitBase>();
      List<UnitBase> enemy = new List<UnitBase>();

      // The lists are rebuilt on every loop, so spawns and deaths since the last pulse are picked
      // up. Only units carrying a taunt ability are counted.
      foreach (KeyValuePair<int, UnitBase> kvp in Main.BattleManager.Battle.UnitManager.SpawnedUnits)
      {
        if (kvp.Value.Abilities.FirstOrDefault(x => x is CardAbilityReferenceTaunt) == null)
          continue;

        if (kvp.Value.Owner.BattlePlayerType == BattlePlayerType.Local)
          local.Add(kvp.Value);
        else
          enemy.Add(kvp.Value);
      }

      // Local taunters pulse first, enemy ones after the delay, then the cycle waits out the
      // interval. With the defaults of 0.75 and 4 seconds, pulses fall at t, t+0.75, t+4.75 and
      // t+5.5.
      show_taunt_range(local);

      yield return m_wait_for_seconds_taunt_local_to_enemy_delay;

      show_taunt_range(enemy);

      yield return m_wait_for_seconds_taunt_sequence_interval;
    }
  }

  private void show_taunt_range(List<UnitBase> taunt_units)
  {
    foreach (UnitBase unit in taunt_units)
      show_taunt_range(unit);
  }

  /// <summary>
  /// Activates the center widget on the unit's tile and the range widget on every cell of the
  /// radius-TauntRange diamond, which also contains the center cell. The widget set is chosen by
  /// owner. A TauntRange of 0 or a unit off the board shows nothing.
  /// </summary>
  private void show_taunt_range(UnitBase unit)
  {
    if (unit == null)
      return;

    int radius = unit.TauntRange;
    if (radius == 0)
      return;

    BoardTile tile = get_tile(unit.BoardPosition);
    if (tile == null)
      return;

    // center of the taunt unit is always red
    if (unit.Owner.BattlePlayerType == BattlePlayerType.Local)
      tile.WidgetTauntLocalCenter.activate();
    else
      tile.WidgetTauntEnemyCenter.activate();

    // pulse through the "range" of the unit
    foreach (IntVector2 index in get_tiles(unit.BoardPosition, radius))
    {
      BoardTile target_tile = get_tile(index);

      if (unit.Owner.BattlePlayerType == BattlePlayerType.Local)
        target_tile.WidgetTauntLocalRange.activate();
      else
        target_tile.WidgetTauntEnemyRange.activate();
    }
  }

  /// <summary>
  /// Calls pool_objects on all 35 tiles; runs when a battle ends or is quit.
  /// </summary>
  private void pool_tile_objects()
  {
    BoardTile[,] board_tiles = m_board_tiles;
    int cols = board_tiles.GetLength(0);
    int rows = board_tiles.GetLength(1);
    BoardTile tile;

    for (int i = 0; i < cols; ++i)
    {
      for (int j = 0; j < rows; ++j)
      {
        tile = board_tiles[i, j];
        tile.pool_objects();
      }
    }
  }

  /// <summary>
  /// Passes the stop colour and flicker period to every tinted unit, then empties the list.
  /// </summary>
  public void stop_flicker_objects()
  {
    m_flickering_targets.ForEach(x => x.stop_tint_flicker(m_color_tint_flicker_stop, m_color_tint_flicker_period));
    m_flickering_targets.Clear();
  }

  /// <summary>
  /// Clears the move preview first, then resets each tile. Callers then write new states and finish
  /// with set_all_tiles, which applies them.
  /// </summary>
  private void reset_all_tiles()
  {
    reset_move_indicator();

    BoardTile[,] board_tiles = m_board_tiles;
    int cols = board_tiles.GetLength(0);
    int rows = board_tiles.GetLength(1);
    BoardTile tile;

    for (int i = 0; i < cols; ++i)
    {
      for (int j = 0; j < rows; ++j)
      {
        tile = board_tiles[i, j];
        tile.reset();
      }
    }
  }

  /// <summary>
  /// Does nothing when no preview is stored. It mirrors through get_tile as preview_move did, then
  /// drops the path so a second call does nothing.
  /// </summary>
  private void reset_move_indicator()
  {
    if (m_move_preview_path == null)
      return;

    for (int i = 0; i < m_move_preview_path.Count; ++i)
    {
      BoardTile tile = get_tile(m_move_preview_path[i]);
      tile.reset_move_indicator();
    }

    m_move_preview_path = null;
  }

  /// <summary>
  /// Handles a unit dragged over board_position, or released when reset_only is true. Repeated drag
  /// events over the same tile return early once m_selected_tile has been updated.
  /// </summary>
  private void update_unit_drag_highlights(WorldObjectUnit unit, IntVector2 board_position, bool reset_only)
  {
    BoardTile previous = m_selected_tile;
    m_selected_tile = get_tile(board_position);

    if (m_selected_tile == previous && reset_only == false)
      return;

    // Dragging a tower previews its tower card as a spell, but only for the local tower while the
    // local player can play that card. In every tower case the unit logic below is skipped.
    if (unit.Unit.UnitType == UnitType.Tower)
    {
      if (unit.Unit.Owner.BattlePlayerType == BattlePlayerType.Local && Main.BattleManager.Battle.get_player(BattlePlayerType.Local).CanPlayTowerCard)
      {
        reset_all_tiles();
        set_spell_target_highlights(unit.Unit.Owner.TowerCard, board_position, unit.Unit.Owner.BattlePlayerType);
        set_all_tiles();
      }

      return;
    }

    // Normal unit attack splash damage.
    int splash_damage_range = 0;
    bool root_row_only = false;
    // Only a splash ability that fires in one of the three attack phases widens the attack
    // preview; splash in any other phase leaves range 0.
    CardAbilityReferenceSplash splash_ability = unit.Unit.Abilities.FirstOrDefault(x => x is CardAbilityReferenceSplash) as CardAbilityReferenceSplash;
    if (splash_ability != null)
    {
      if (splash_ability.Phase == PhaseType.Attack || splash_ability.Phase == PhaseType.AttackStart || splash_ability.Phase == PhaseType.AttackDone)
      {
        splash_damage_range = splash_ability.Range;
        root_row_only = splash_ability.TargetRowOnly;
      }
    }

    BoardTile[,] board_tiles = m_board_tiles;
    int cols = board_tiles.GetLength(0);
    int rows = board_tiles.GetLength(1);
    BoardTile tile;

    // Clears only the selected layer, keeping the outline and target states from the unit
    // selection.
    for (int i = 0; i < cols; ++i)
    {
      for (int j = 0; j < rows; ++j)
      {
        tile = board_tiles[i, j];
        tile.HighlightSelectedState = BoardTileHighlightState.None;
      }
    }

    // With no tile under the drag, or on release, the selection is dropped, all flicker stops and
    // the cleared state is applied.
    if (m_selected_tile == null || reset_only == true)
    {
      m_selected_tile = null;
      stop_flicker_objects();

      set_all_tiles();
      return;
    }

    List<IntVector2> indices = new List<IntVector2>();
    UnitBase target = Main.BattleManager.Battle.UnitManager.get_unit(board_position);
    // check_attack returning None means the dragged unit may attack whatever stands on the cell.
    bool can_attack_target = (Main.BattleManager.Battle.UnitManager.check_attack(unit.Unit, target) == PlayerActionError.None);
    List<WorldObjectUnit> new_flicker_targets = new List<WorldObjectUnit>();

    // A unit that can still move and cannot attack the cell marks it as a move destination.
    // Otherwise a unit with attacks left marks its attack footprint; splash range 1 at (4,2) turns
    // (3,2),(4,1),(4,2),(4,3),(5,2) Enemy. A unit that can do neither marks nothing and ends with
    // no flicker targets.
    if (unit.Unit.can_move(false) == true && can_attack_target == false)
      m_selected_tile.HighlightSelectedState = BoardTileHighlightState.Local;
    else if (unit.Unit.AttackCount > 0)
    {
      BoardTileHighlightState state = BoardTileHighlightState.Enemy;

      if (splash_damage_range <= 0)
      {
        m_selected_tile.HighlightSelectedState = state;
        indices.Add(board_position);
      }
      else
      {
        IEnumerable<IntVector2> tile_indices;
        if (root_row_only == true)
          tile_indices = get_tiles_row_only(board_position, splash_damage_range);
        else
          tile_indices = get_tiles(board_position, splash_damage_range);
        foreach (IntVector2 index in tile_indices)
        {
          BoardTile temp_tile = get_tile(index);
          if (temp_tile == null)
            continue;

          temp_tile.HighlightSelectedState = state;
          indices.Add(index);
        }
      }

      // Only units owned by a different player than the dragged unit are added to the flicker set.
      foreach (IntVector2 index in indices)
      {
        target = Main.BattleManager.Battle.UnitManager.get_unit(index);
        if (target != null)
        {
          WorldObjectUnit unit_world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(target);
          if (unit_world_object != null && unit.OwnerType != target.Owner.BattlePlayerType)
            new_flicker_targets.Add(unit_world_object);
        }
      }
    }

    // find new objects to flicker
    foreach (WorldObjectUnit new_flicker_object in new_flicker_targets)
    {
      // Units already flickering are skipped so their tint animation is not restarted on every
      // drag step.
      if (m_flickering_targets.Contains(new_flicker_object) == true)
        continue;

      new_flicker_object.start_tint_flicker(m_color_tint_flicker_enemy_start, m_color_tint_flicker_enemy_end, m_color_tint_flicker_period);
    }

    // stop any objects which should no longer flicker
    List<WorldObjectUnit> objects_to_stop = m_flickering_targets.FindAll(x => new_flicker_targets.Contains(x) == false);
    objects_to_stop.ForEach(x => x.stop_tint_flicker(m_color_tint_flicker_stop, m_color_tint_flicker_period));

    // The new set replaces the old one, becoming the baseline for the next drag step's diff.
    m_flickering_targets = new_flicker_targets;

    set_all_tiles();
  }

  // sets the highlights based on the prior settings that have been setup.
  private void set_all_tiles()
  {
    Battle battle = Main.BattleManager.Battle;
    // battle may be NULL when exiting the game through the battle, but we don't need to set any tiles since we're already
    // destroyed but the unity object hasn't finished being torn down.
    if (battle == null || battle.BattleState >= BattleState.Quit)
      return;

    // Outline neighbour flags are worked out from the new states before any tile applies them, so
    // each tile's outline can join its neighbours.
    set_all_highlight_outline_data();

    BoardTile[,] board_tiles = m_board_tiles;
    int cols = board_tiles.GetLength(0);
    int rows = board_tiles.GetLength(1);
    BoardTile tile;

    for (int i = 0; i < cols; ++i)
    {
      for (int j = 0; j < rows; ++j)
      {
        tile = board_tiles[i, j];
        tile.set_highlight();
      }
    }
  }

  /// <summary>
  /// Outlines each valid move cell as Local; cells off the board are skipped.
  /// </summary>
  private void set_all_movement_highlight(UnitBase unit)
  {
    foreach (IntVector2 position in unit.ValidMovePositions)
    {
      BoardTile tile = get_tile(position);
      if (tile == null)
        continue;

      tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Local;
    }
  }

  /// <summary>
  /// Runs the neighbour pass for these four outline states only; tiles in any other state are not
  /// visited.
  /// </summary>
  private void set_all_highlight_outline_data()
  {
    set_all_highlight_outline_data(BoardTileHighlightState.Buff);
    set_all_highlight_outline_data(BoardTileHighlightState.Local);
    set_all_highlight_outline_data(BoardTileHighlightState.Enemy);
    set_all_highlight_outline_data(BoardTileHighlightState.MoveAttack);
  }

  /// <summary>
  /// Works in stored coordinates, so neighbours are the physically adjacent tiles even on an
  /// inverted board.
  /// </summary>
  private void set_all_highlight_outline_data(BoardTileHighlightState outline_state)
  {
    for (int col = 0; col < TOTAL_COLUMNS; col++)
    {
      for (int row = 0; row < TOTAL_ROWS; row++)
      {
        BoardTile tile = get_unconverted_tile(col, row);
        if (tile.HighlightOutlineStateData.HighlightState == outline_state)
          set_highlight_outline_data(tile, col, row, outline_state);
      }
    }
  }

  /// <summary>
  /// Sets eight flags, each true when that neighbour exists and has the same outline state. North
  /// is row - 1, south row + 1, east column + 1 and west column - 1; cells beyond the edge count as
  /// different. A Local tile (3,2) with a Local (3,1) and a None (4,2) gets MatchingNorth true and
  /// MatchingEast false.
  /// </summary>
  private void set_highlight_outline_data(BoardTile tile, int col, int row, BoardTileHighlightState outline_state)
  {
    BoardTile n = get_unconverted_tile(col, row - 1);
    tile.HighlightOutlineStateData.MatchingNorth = (n != null && n.HighlightOutlineStateData.HighlightState == outline_state);

    BoardTile s = get_unconverted_tile(col, row + 1);
    tile.HighlightOutlineStateData.MatchingSouth = (s != null && s.HighlightOutlineStateData.HighlightState == outline_state);

    BoardTile e = get_unconverted_tile(col + 1, row);
    tile.HighlightOutlineStateData.MatchingEast = (e != null && e.HighlightOutlineStateData.HighlightState == outline_state);

    BoardTile w = get_unconverted_tile(col - 1, row);
    tile.HighlightOutlineStateData.MatchingWest = (w != null && w.HighlightOutlineStateData.HighlightState == outline_state);

    BoardTile ne = get_unconverted_tile(col + 1, row - 1);
    tile.HighlightOutlineStateData.MatchingNorthEast = (ne != null && ne.HighlightOutlineStateData.HighlightState == outline_state);

    BoardTile nw = get_unconverted_tile(col - 1, row - 1);
    tile.HighlightOutlineStateData.MatchingNorthWest = (nw != null && nw.HighlightOutlineStateData.HighlightState == outline_state);

    BoardTile se = get_unconverted_tile(col + 1, row + 1);
    tile.HighlightOutlineStateData.MatchingSouthEast = (se != null && se.HighlightOutlineStateData.HighlightState == outline_state);

    BoardTile sw = get_unconverted_tile(col - 1, row + 1);
    tile.HighlightOutlineStateData.MatchingSouthWest = (sw != null && sw.HighlightOutlineStateData.HighlightState == outline_state);
  }

  /// <summary>
  /// For a local unit on its own turn, each valid attack cell gets a target and a crosshair. The
  /// attack-range outline appears only once the unit can no longer move but still has attacks and
  /// no forced move is pending. Enemy units outline a threat zone of MoveRange + AttackRange: move
  /// 2 and attack 1 at (5,2) outline the radius-3 diamond. A local unit off turn gets no outline.
  /// </summary>
  private void set_all_attack_highlights_unit(UnitBase unit)
  {
    IEnumerable<IntVector2> positions = null;

    BoardTileHighlightState state = BoardTileHighlightState.Enemy;
    positions = unit.ValidAttackPositions;

    // we want tiles show the outline even if the unit is out of action.
    Battle battle = Main.BattleManager.Battle;
    int range = 0;
    if (unit.Owner.BattlePlayerType == BattlePlayerType.Local && battle.IsLocalPlayerTurn == true)
    {
      foreach (IntVector2 position in positions)
      {
        BoardTile tile = get_tile(position);
        if (tile == null)
          continue;

        tile.HighlightTargetState = state;
        tile.CrossHairState = state;
      }

      if (unit.can_move(false) == false &&
        unit.AttackCount > 0 &&
        battle.HasForcedMove == false)
      {
        range = unit.AttackRange;
      }
    }

    if (unit.Owner.BattlePlayerType == BattlePlayerType.Enemy)
    {
      // invert the logic above, previously we were visualizing the attacks using the original convention
      // attack range, rather than the sum of the movement and attack range
      range = unit.MoveRange + unit.AttackRange;
    }

    if (range > 0)
    {
      foreach (IntVector2 position in get_tiles(unit.BoardPosition, range))
      {
        BoardTile tile = get_tile(position);
        tile.HighlightOutlineStateData.HighlightState = state;
      }
    }
  }

  /// <summary>
  /// The attack cell of each move-then-attack option gets the MoveAttack target state and an Enemy
  /// crosshair.
  /// </summary>
  private void set_all_move_attack_highlights(UnitBase unit)
  {
    foreach (MoveAttackPosition move_attack_pos in unit.ValidMoveAttackPositions)
    {
      BoardTile tile = get_tile(move_attack_pos.AttackPosition);
      if (tile == null)
        continue;

      tile.HighlightTargetState = BoardTileHighlightState.MoveAttack;
      tile.CrossHairState = BoardTileHighlightState.Enemy;
    }
  }

  /// <summary>
  /// Outlines each valid play cell as Local. The drag tile is marked selected only when its outline
  /// is Local, which after the callers' reset comes from the loop above. A null drag cell gives no
  /// drag tile.
  /// </summary>
  private void set_unit_deploy_highlights(CardReferenceBase card, IntVector2 drag_board_position)
  {
    BoardTile drag_tile = get_tile(drag_board_position);

    foreach (IntVector2 position in card.ValidCardPlayLocations)
    {
      BoardTile tile = get_tile(position);
      tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Local;
    }

    if (drag_tile != null && drag_tile.HighlightOutlineStateData.HighlightState == BoardTileHighlightState.Local)
      drag_tile.HighlightSelectedState = BoardTileHighlightState.Local;
  }

  /// <summary>
  /// Builds the whole spell preview: the outline area, target markers on valid units, and, while
  /// the card is over a cell, the selected area and unit flicker. A null drag cell shows outline
  /// and targets only and stops all flicker. owner is the card's player: Enemy spells skip that
  /// player's units and Buff spells skip everyone else's.
  /// </summary>
  private void set_spell_target_highlights(CardReferenceSpell spell, IntVector2 drag_board_position, BattlePlayerType owner)
  {
    CardReferenceTower tower_card_reference = spell as CardReferenceTower;

    // bail out for enemy moves, we shouldn't show anything at all.
    if (tower_card_reference == null && Main.BattleManager.Battle.IsLocalPlayerTurn == false)
      return;

    // unit deploy is a special case using an entirely different range mechanism.
    if (tower_card_reference != null && tower_card_reference.TargetType == TargetType.Spawn)
    {
      set_unit_deploy_highlights(spell, drag_board_position);
      return;
    }

    // Target types with no mapping give None, and that None is written into the outline states
    // below.
    BoardTileHighlightState state = get_spell_highlight_state(spell.TargetType);
    List<UnitBase> target_units = new List<UnitBase>();

    // is_valid_play means the drag cell is a legal play cell, or the spell targets the opposing
    // tower. Range-based means the spell acts on the whole outline at once; when both hold, every
    // outline cell is also marked selected.
    bool is_valid_play = is_valid_card_play(spell, drag_board_position);
    bool using_range_based_selection = should_select_outline_range(spell);
    IEnumerable<IntVector2> positions_highlight_outline = get_highlight_outline_positions(spell, owner);
    CardEffectReferenceHeal card_effect_heal = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceHeal) as CardEffectReferenceHeal;
    foreach (IntVector2 position in positions_highlight_outline)
    {
      BoardTile tile = get_tile(position);
      if (tile == null)
        continue;

      if (is_valid_play == true && using_range_based_selection == true)
        tile.HighlightSelectedState = state;

      tile.HighlightOutlineStateData.HighlightState = state;

      // On the opponent's turn the outline is drawn but no unit is marked as a target.
      if (Main.BattleManager.Battle.IsLocalPlayerTurn == false)
        continue;

      UnitBase unit = Main.BattleManager.Battle.UnitManager.get_unit(position);
      if (unit == null)
        continue;

      if (state == BoardTileHighlightState.Enemy && unit.Owner.BattlePlayerType == owner)
        continue;

      if (state == BoardTileHighlightState.Buff && unit.Owner.BattlePlayerType != owner)
        continue;

      // Towers are not marked for spells carrying a heal effect.
      if (card_effect_heal != null && unit.UnitType == UnitType.Tower)
        continue;

      if (is_valid_target(unit, spell.TargetType) == false)
        continue;

      target_units.Add(unit);
    }

    // Targets are marked in a second pass so the unit filter above sees the outline loop finish
    // first; the tile comes from the unit's own position.
    foreach (UnitBase unit in target_units)
    {
      BoardTile tile = get_tile(unit.BoardPosition);
      tile.HighlightTargetState = state;
      tile.CrossHairState = state;
    }

    // only check for flicker colors and AOE indicators when we are dragging a card around
    bool should_stop_flickering = true;
    // The flicker and area logic below needs a drag cell; without one, should_stop_flickering
    // stays true.
    if (drag_board_position != null)
    {
      // The valid range-based case already marked its selection above; every other drag works out
      // the area around the drag cell.
      if (is_valid_play == false || using_range_based_selection == false)
      {
        List<WorldObjectUnit> new_flicker_targets = new List<WorldObjectUnit>();

        IEnumerable<IntVector2> positions_selected_aoe = get_highlight_selected_positions(spell, drag_board_position);
        bool drag_tile_in_aoe = positions_selected_aoe.Contains(drag_board_position);
        // Nothing is selected unless the drag cell lies inside its own area. A tower card's area
        // can centre on the tower, so a drag outside that area shows no selection.
        if (drag_tile_in_aoe == true)
        {
          foreach (IntVector2 position in positions_selected_aoe)
          {
            BoardTile tile = get_tile(position);
            if (tile == null)
              continue;

            tile.HighlightSelectedState = state;

            // skip showing any indicators on units outside of the valid positions, this happens with some effects which
            // target the entire row, or otherwise, outside of the card play positions.
            UnitBase unit = Main.BattleManager.Battle.UnitManager.get_unit(position);
            if (unit != null && spell.ValidCardPlayLocations.Contains(position) == true)
            {
              WorldObjectUnit unit_world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit);
              if (unit_world_object != null && is_valid_target(unit, spell.TargetType) == true)
                new_flicker_targets.Add(unit_world_object);
            }
          }
        }

        // find new objects to flicker
        foreach (WorldObjectUnit new_flicker_object in new_flicker_targets)
        {
          if (m_flickering_targets.Contains(new_flicker_object) == true)
            continue;

          // Buff spells use the buff colours; every other state uses the enemy colours.
          Color start = get_flicker_color_start(state);
          Color end = get_flicker_color_end(state);

          new_flicker_object.start_tint_flicker(start, end, m_color_tint_flicker_period);
        }

        // stop any objects which should no longer flicker
        List<WorldObjectUnit> stop_flicker_objects = m_flickering_targets.FindAll(x => new_flicker_targets.Contains(x) == false);
        stop_flicker_objects.ForEach(x => x.stop_tint_flicker(m_color_tint_flicker_stop, m_color_tint_flicker_period));

        // Replaces the old set after the diff, so the next drag step compares against the units
        // flickering now.
        m_flickering_targets = new_flicker_targets;
        should_stop_flickering = false;
      }
    }

    if (should_stop_flickering == true)
      stop_flicker_objects();
  }

  /// <summary>
  /// Unit filter per target type. Spawn and Performer match no unit, while types not listed, such
  /// as AllAny, match every unit. OpponentTroop matches only an enemy unit that is not a tower.
  /// </summary>
  private bool is_valid_target(UnitBase unit, TargetType target_type)
  {
    bool is_local = (unit.Owner.BattlePlayerType == BattlePlayerType.Local);
    bool is_enemy = !is_local;
    bool is_tower = (unit.UnitType == UnitType.Tower);

    switch (target_type)
    {
      case TargetType.OpponentTower:
        return is_enemy && is_tower;
      case TargetType.OpponentTroop:
        return is_enemy && is_tower == false;
      case TargetType.OpponentAny:
      case TargetType.OpponentMultiAny:
      case TargetType.OpponentRandomAny:
      case TargetType.OpponentAllAny:
        return is_enemy;
      case TargetType.OpponentMultiTroops:
      case TargetType.OpponentRandomTroops:
      case TargetType.OpponentAllTroops:
        return is_enemy && is_tower == false;
      case TargetType.AllTroops:
        return is_tower == false;
      case TargetType.AllTowers:
        return is_tower == true;
      case TargetType.SelfTower:
        return is_local && is_tower == true;
      case TargetType.SelfTroop:
      case TargetType.SelfMultiTroops:
      case TargetType.SelfRandomTroops:
      case TargetType.SelfAllTroops:
        return is_local && is_tower == false;
      case TargetType.SelfAny:
      case TargetType.SelfMultiAny:
      case TargetType.SelfRandomAny:
      case TargetType.SelfAllAny:
        return is_local;
      case TargetType.Spawn:
      case TargetType.Performer:
        return false;
    }

    return true;
  }

  /// <summary>
  /// Chooses the outline area. Opponent-tower spells and spells with a serial effect cover all 35
  /// cells. Tower cards centre a diamond on the owner's tower, checking effects in a fixed order:
  /// heal uses TargetRange, splash uses the splash range, damage uses TargetRange when it is 0 or
  /// more, and modify-property with a negative TargetRange covers the board. The first match wins.
  /// Everything else falls back to the card's valid play cells.
  /// </summary>
  private IEnumerable<IntVector2> get_highlight_outline_positions(CardReferenceSpell spell, BattlePlayerType owner)
  {
    if (spell.TargetType == TargetType.OpponentTower)
      return get_all_tiles();

    // there's only one serial card: Mana Leak.
    // This logic used to be based on the target count, but the real logic is probably around the serial card effect so we should
    // check for serial card effect instead.
    CardEffectReferenceSerial card_effect_serial = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceSerial) as CardEffectReferenceSerial;
    if (card_effect_serial != null)
      return get_all_tiles();

    // spell cards oriented towards the tower can have various effects that are multi target and not played by
    // or on the tower only when the effect is active.
    CardReferenceTower tower_reference_spell = spell as CardReferenceTower;
    if (tower_reference_spell != null)
    {
      UnitBase tower = Main.BattleManager.Battle.UnitManager.get_tower(owner);

      // Special case for any card on tower cards with healing effects
      CardEffectReferenceHeal card_effect_heal = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceHeal) as CardEffectReferenceHeal;
      if (card_effect_heal != null)
      {
        // for now just healing is the only card which uses the target range offsets off the target leader.
        return get_tiles(tower.BoardPosition, tower_reference_spell.TargetRange);
      }

      // Special case for any card on tower cards with splash effects
      CardEffectReferenceSplash card_effect_splash = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceSplash) as CardEffectReferenceSplash;
      if (card_effect_splash != null)
      {
        return get_tiles(tower.BoardPosition, card_effect_splash.Range);
      }

      // Special case for any card on tower cards which have an Area of Effect from the target.
      CardEffectReferenceDamage card_effect_damage = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceDamage) as CardEffectReferenceDamage;
      if (card_effect_damage != null && tower_reference_spell.TargetRange >= 0)
      {
        return get_tiles(tower.BoardPosition, tower_reference_spell.TargetRange);
      }

      // special case for cards which use the target range and position off the tower instead of the targeted unit(s).
      CardEffectReferenceModifyProperty card_effect_modify_property = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceModifyProperty) as CardEffectReferenceModifyProperty;
      if (card_effect_modify_property != null && tower_reference_spell.TargetRange < 0)
        return get_all_tiles();
    }

    return spell.ValidCardPlayLocations;
  }

  /// <summary>
  /// The selected area under a drag. For tower cards it centres on the local player's tower:
  /// opponent-tower targeting selects the whole board, a splash uses its range, and a negative
  /// TargetCount uses TargetRange. Otherwise it centres on the drag cell: a diamond or, if
  /// row-only, a line of the splash range; without splash, radius 0 gives only the drag cell.
  /// Row-only range 2 at (3,1) gives (1,1) to (5,1).
  /// </summary>
  private IEnumerable<IntVector2> get_highlight_selected_positions(CardReferenceSpell spell, IntVector2 board_position)
  {
    CardReferenceTower reference_tower_spell = spell as CardReferenceTower;
    CardEffectReferenceSplash card_effect_splash = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceSplash) as CardEffectReferenceSplash;

    if (reference_tower_spell != null)
    {
      UnitBase tower = Main.BattleManager.Battle.UnitManager.get_tower(BattlePlayerType.Local);

      if (reference_tower_spell.TargetType == TargetType.OpponentTower)
        return get_all_tiles();

      if (card_effect_splash != null)
        return get_tiles(tower.BoardPosition, card_effect_splash.Range);

      if (reference_tower_spell.TargetCount < 0)
        return get_tiles(tower.BoardPosition, reference_tower_spell.TargetRange);
    }

    // Tower was a special case above, this one is for units and some warlord powers since warlords all generate fake decks composed
    // of card references to real cards, but since there is no card effect on the warlord power itself the card reference does not have
    // a CardReferenceTower, but there is a card effect reference splash on the real reference.
    int splash_damage_range = 0;
    if (card_effect_splash != null)
    {
      splash_damage_range = card_effect_splash.Range;
      if (card_effect_splash.TargetRowOnly == true)
        return get_tiles_row_only(board_position, splash_damage_range);
    }

    return get_tiles(board_position, splash_damage_range);
  }

  /// <summary>
  /// False with no drag cell and true for opponent-tower spells wherever they are dropped.
  /// Otherwise true only when a valid play cell equals the drag cell.
  /// </summary>
  private bool is_valid_card_play(CardReferenceSpell spell, IntVector2 board_position)
  {
    if (board_position == null)
      return false;

    if (spell.TargetType == TargetType.OpponentTower)
      return true;

    IntVector2 position = spell.ValidCardPlayLocations.FirstOrDefault(x => x == board_position);
    if (position == null)
      return false;

    return true;
  }

  /// <summary>
  /// Decides whether the spell acts on its whole outline at once. It is false for tower cards aimed
  /// at the opponent's tower, true for other opponent-tower spells and false for anything with a
  /// heal effect. In all other cases it is true only when TargetCount is negative.
  /// </summary>
  private bool should_select_outline_range(CardReferenceSpell spell)
  {
    CardReferenceTower tower_reference_spell = spell as CardReferenceTower;
    if (tower_reference_spell != null && tower_reference_spell.TargetType == TargetType.OpponentTower)
      return false;

    if (spell.TargetType == TargetType.OpponentTower)
      return true;

    CardEffectReferenceHeal card_effect_heal = spell.Effects.FirstOrDefault(x => x is CardEffectReferenceHeal) as CardEffectReferenceHeal;
    if (card_effect_heal != null)
      return false;

    if (spell.TargetCount < 0)
      return true;

    return false;
  }

  private Color get_flicker_color_start(BoardTileHighlightState state)
  {
    if (state == BoardTileHighlightState.Buff)
      return m_color_tint_flicker_buff_start;

    return m_color_tint_flicker_enemy_start;
  }

  private Color get_flicker_color_end(BoardTileHighlightState state)
  {
    if (state == BoardTileHighlightState.Buff)
      return m_color_tint_flicker_buff_end;

    return m_color_tint_flicker_enemy_end;
  }

  /// <summary>
  /// Opponent and All* targets read as Enemy, Self* and Performer as Buff, and Spawn as Local; any
  /// other type gives None.
  /// </summary>
  private BoardTileHighlightState get_spell_highlight_state(TargetType target_type)
  {
    switch (target_type)
    {
      case TargetType.OpponentTroop:
      case TargetType.OpponentAny:
      case TargetType.OpponentMultiTroops:
      case TargetType.OpponentMultiAny:
      case TargetType.OpponentRandomTroops:
      case TargetType.OpponentRandomAny:
      case TargetType.OpponentAllTroops:
      case TargetType.OpponentAllAny:
      case TargetType.OpponentTower:
      case TargetType.AllTroops:
      case TargetType.AllTowers:
      case TargetType.AllAny:
        return BoardTileHighlightState.Enemy;
      case TargetType.SelfTroop:
      case TargetType.SelfAny:
      case TargetType.SelfMultiTroops:
      case TargetType.SelfMultiAny:
      case TargetType.SelfRandomTroops:
      case TargetType.SelfRandomAny:
      case TargetType.SelfAllTroops:
      case TargetType.SelfAllAny:
      case TargetType.SelfTower:
      case TargetType.Performer:
        return BoardTileHighlightState.Buff;
      case TargetType.Spawn:
        return BoardTileHighlightState.Local;
    }

    return BoardTileHighlightState.None;
  }

  /// <summary>
  /// Every tile is outlined Buff. While the drag is over a board cell, every tile is also selected
  /// Buff; a null or off-board drag gives only the outline.
  /// </summary>
  private void set_mana_coin_highlights(IntVector2 board_position)
  {
    BoardTile selected_tile = get_tile(board_position);

    BoardTile[,] board_tiles = m_board_tiles;
    int cols = board_tiles.GetLength(0);
    int rows = board_tiles.GetLength(1);
    BoardTile tile;
    for (int i = 0; i < cols; ++i)
    {
      for (int j = 0; j < rows; ++j)
      {
        tile = board_tiles[i, j];
        tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Buff;

        if (selected_tile != null)
          tile.HighlightSelectedState = BoardTileHighlightState.Buff;
      }
    }
  }

  /// <summary>
  /// Marks local units that are ready to act with a Local target state. Earlier Local targets are
  /// cleared first, while other target states stay. With highlights disabled or no active battle
  /// screen nothing changes. On the opponent's turn or outside a battle only the clearing happens.
  /// </summary>
  private void update_idle_highlights()
  {
    if (m_highlights_enabled == false)
      return;

    ScreenBattle screen_battle = MonoBehaviourSingleton<ScreenManager>.Instance.get_active<ScreenBattle>();
    if (screen_battle == null)
      return;

    WorldObjectUnit ignored_unit = screen_battle.SelectedUnit;

    BoardTile[,] tiles = m_board_tiles;
    int cols = tiles.GetLength(0);
    int rows = tiles.GetLength(1);
    BoardTile tile;
    for (int col = 0; col < cols; ++col)
    {
      for (int row = 0; row < rows; ++row)
      {
        tile = tiles[col, row];
        if (tile.HighlightTargetState == BoardTileHighlightState.Local)
          tile.HighlightTargetState = BoardTileHighlightState.None;
      }
    }

    // when we are not in a battle or it is the opponents turn, bail out
    if (Main.BattleManager.IsInBattle == false || Main.BattleManager.Battle.IsLocalPlayerTurn == false)
      return;

    foreach (KeyValuePair<int, UnitBase> kvp in Main.BattleManager.Battle.UnitManager.SpawnedUnits)
    {
      UnitBase unit = kvp.Value;

      if (unit.Owner.BattlePlayerType != BattlePlayerType.Local)
        continue;

      if (unit.IsBusy == true)
        continue;

      // While a unit is selected, only that unit can keep its ready marker.
      if (ignored_unit != null && unit != ignored_unit.Unit)
        continue;

      // bail out of any unit that can neither move nor attack
      if (unit.can_move(false) == false && unit.can_attack(false) == false)
        continue;

      // do not show highlights for the unit if it can not cast the card
      if (unit.UnitType == UnitType.Tower)
      {
        // A tower is marked only when its owner can cast the tower card right now.
        if (unit.Owner.can_cast_card(unit.Owner.TowerCard) != PlayerActionError.None)
          continue;

        // Tower card heroes only highlight their own tower when the go back in hand.
        if (screen_battle.PlayerHand.IsTowerCardVisible == false)
          continue;
      }

      tile = get_tile(unit.BoardPosition);
      tile.HighlightTargetState = BoardTileHighlightState.Local;
    }
  }

  /// <summary>
  /// Rebuilds highlights for the selected or dragged card; tower card widgets return at once and
  /// leave the tiles untouched. A null card, as sent on deselect, clears the board back to idle
  /// markers and stops flicker.
  /// </summary>
  private void update_selected_card_highlights(WidgetCardBase card, IntVector2 drag_board_position)
  {
    if (card is WidgetCardTower)
      return;

    // Stored before any early return so on_card_drag_listener can drop repeated events for this
    // cell.
    m_selected_card_last_drag = drag_board_position;

    reset_all_tiles();

    // With highlights disabled the cleared board is still applied, so no earlier states stay
    // visible.
    if (m_highlights_enabled == false)
    {
      set_all_tiles();
      return;
    }

    update_idle_highlights();

    WidgetCardExternalBase card_external = card as WidgetCardExternalBase;
    if (card_external != null)
    {
      CardReferenceUnit unit_card_reference = card_external.CardReference as CardReferenceUnit;
      if (unit_card_reference != null)
        set_unit_deploy_highlights(unit_card_reference, drag_board_position);

      CardReferenceSpell spell_card_reference = card_external.CardReference as CardReferenceSpell;
      if (spell_card_reference != null)
        set_spell_target_highlights(spell_card_reference, drag_board_position, BattlePlayerType.Local);
    }
    else
      stop_flicker_objects();

    WidgetCardManaCoin card_mana_coin = card as WidgetCardManaCoin;
    // Mana coin cards add their board-wide Buff highlight on top of what was written above.
    if (card_mana_coin != null)
      set_mana_coin_highlights(drag_board_position);

    set_all_tiles();
  }

  /// <summary>
  /// Rebuilds highlights for the selected unit, starting from idle markers. A local unit on its
  /// turn gets its own outline if actions remain, plus move cells and move-attack cells; off turn
  /// it gets move cells only. Towers show their tower card as a spell with no drag cell; other
  /// units get attack highlights.
  /// </summary>
  private void update_selected_unit_highlights(WorldObjectUnit unit)
  {
    reset_all_tiles();

    update_idle_highlights();

    if (m_highlights_enabled == false || unit == null)
    {
      m_selected_tile = null;
      set_all_tiles();
      return;
    }

    m_selected_tile = get_tile(unit.Unit.BoardPosition);

    if (unit.OwnerType == BattlePlayerType.Local)
    {
      if (Main.BattleManager.Battle.IsLocalPlayerTurn == true)
      {
        if (unit.Unit.has_remaining_actions(false))
          m_selected_tile.HighlightOutlineStateData.HighlightState = BoardTileHighlightState.Local;

        if (unit.Unit.can_move(false) == true)
          set_all_movement_highlight(unit.Unit);

        if (unit.Unit.can_move_attack(false) == true)
          set_all_move_attack_highlights(unit.Unit);
      }
      else
      {
        // any adjacent squares can have their tile highlight visible
        set_all_movement_highlight(unit.Unit);
      }
    }

    if (unit.Unit.UnitType == UnitType.Tower)
    {
      // An enemy tower always previews its card; the local tower only when the local player can
      // play it.
      if (unit.Unit.Owner.BattlePlayerType != BattlePlayerType.Local || Main.BattleManager.Battle.get_player(BattlePlayerType.Local).CanPlayTowerCard)
        set_spell_target_highlights(unit.Unit.Owner.TowerCard, null, unit.Unit.Owner.BattlePlayerType);
    }
    else
      set_all_attack_highlights_unit(unit.Unit);

    set_all_tiles();
  }

  /// <summary>
  /// Pings the cell where a card play resolved, coloured by get_highlight_state. No position, or a
  /// None state, shows nothing.
  /// </summary>
  private void on_card_action_resolve_listener(CardActionPlay play_action)
  {
    IntVector2 position = play_action.Position;
    if (position == null)
      return;

    BoardTileHighlightState state = get_highlight_state(position, play_action);
    if (state == BoardTileHighlightState.None)
      return;

    BoardTile tile = get_tile(position);
    if (tile != null)
      tile.ping(state);
  }

  private void on_battle_event_preview_listener(BattleEventBase battle_event)
  {
    // Only move events are previewed; other preview events are ignored.
    if (battle_event is UnitActionMove)
      preview_move(battle_event as UnitActionMove);
  }

  private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting)
  {
    // Only a reconnect refreshes here. The idle markers are recomputed on top of the current tile
    // states without a reset.
    if (is_reconnecting == false)
      return;

    update_idle_highlights();
    set_all_tiles();
  }

  private void on_battle_turn_begin_listener(Battle battle, BattleEventTurnBegin turn_begin_event)
  {
    // Idle markers are refreshed only when the local player's turn begins.
    if (battle.PlayerActive.BattlePlayerType != BattlePlayerType.Local)
      return;

    reset_all_tiles();
    update_idle_highlights();
    set_all_tiles();
  }

  private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
  {
    // Any turn end stops flicker and clears all tiles.
    stop_flicker_objects();

    reset_all_tiles();
    set_all_tiles();
  }

  /// <summary>
  /// Clears tint, highlights and tile widgets and forgets the last card drag, then stops the taunt
  /// pulse so it does not run after the battle.
  /// </summary>
  private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
  {
    stop_flicker_objects();

    reset_all_tiles();
    set_all_tiles();

    pool_tile_objects();

    m_selected_card_last_drag = null;

    if (m_taunt_sequence_coroutine != null)
    {
      StopCoroutine(m_taunt_sequence_coroutine);
      m_taunt_sequence_coroutine = null;
    }
  }

  /// <summary>
  /// Same cleanup as battle over, except that flicker and the last drag cell are left as they are.
  /// </summary>
  private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
  {
    reset_all_tiles();
    set_all_tiles();
    pool_tile_objects();

    if (m_taunt_sequence_coroutine != null)
    {
      StopCoroutine(m_taunt_sequence_coroutine);
      m_taunt_sequence_coroutine = null;
    }
  }

  private void on_battle_tutorial_force_move_listener(ForcedMove forced_move, TutorialIndicatorType indicator_type)
  {
    // Replays the highlight update for what the battle screen has selected, so the cells match the
    // tutorial's forced move.
    if (forced_move.Unit != null)
      update_selected_unit_highlights(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().SelectedUnit);
    else if (forced_move.Card != null)
      update_selected_card_highlights(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().SelectedCard, null);
  }

  private void on_card_deselect_listener(WidgetCardBase card)
  {
    update_selected_card_highlights(null, null);
  }

  private void on_card_drag_listener(WidgetCardBase card, IntVector2 board_position)
  {
    // Skips the rebuild while the card stays over the same cell as the last handled drag.
    if (m_selected_card_last_drag == board_position)
      return;

    update_selected_card_highlights(card, board_position);
  }

  private void on_card_select_listener(WidgetCardBase card)
  {
    update_selected_card_highlights(card, null);
  }

  private void on_unit_board_release_listener(WorldObjectUnit unit, IntVector2 board_position)
  {
    // Acts only if a dragged unit had a tile under it; the release clears the drag selection and
    // flicker.
    if (unit == null || m_selected_tile == null)
      return;

    update_unit_drag_highlights(unit, board_position, true);
  }

  /// <summary>
  /// Taunt actions pulse their range, and a selected acting unit has its selection highlights
  /// cleared. An attack pings its target cell Enemy; a move pings its destination Local or Enemy by
  /// owner. Idle markers are then refreshed and applied.
  /// </summary>
  private void on_unit_action_begin_listener(UnitActionBase action)
  {
    if (action is UnitActionTaunt)
      show_taunt_range(action.Unit);

    WorldObjectUnit unit_world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(action.Unit);
    if (unit_world_object != null && unit_world_object.IsSelected == true)
      reset_all_tiles();

    IntVector2 targeted_position = null;
    BoardTileHighlightState state = BoardTileHighlightState.None;
    UnitActionAttack unit_action_attack = action as UnitActionAttack;
    if (unit_action_attack != null)
    {
      targeted_position = unit_action_attack.TargetPosition;
      state = BoardTileHighlightState.Enemy;
    }
    else if (action is UnitActionMove)
    {
      targeted_position = (action as UnitActionMove).TargetPosition;
      state = (action.Unit.Owner.BattlePlayerType == BattlePlayerType.Local ? BoardTileHighlightState.Local : BoardTileHighlightState.Enemy);
    }

    if (targeted_position != null)
    {
      BoardTile targeted_tile = get_tile(targeted_position);
      if (targeted_tile != null)
        targeted_tile.ping(state);
    }

    update_idle_highlights();
    set_all_tiles();
  }

  /// <summary>
  /// After a spawn, or after a move by a unit that has a taunt range and is not itself taunted, the
  /// taunt range is shown. A selected unit gets its full selection highlights rebuilt; otherwise
  /// only the idle markers refresh.
  /// </summary>
  private void on_unit_action_complete_listener(UnitActionBase action)
  {
    UnitBase unit = action.Unit;

    if (action is UnitActionSpawn)
      show_taunt_range(unit);

    // if a non taunted unit completes a move then it is likely getting into taunt range
    if ((action as UnitActionMove) != null && unit.IsTaunted == false && unit.TauntRange > 0)
      show_taunt_range(unit);

    WorldObjectUnit unit_world_object = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(unit);
    if (unit_world_object != null && unit_world_object.IsSelected == true)
    {
      update_selected_unit_highlights(unit_world_object);
      return;
    }

    update_idle_highlights();
    set_all_tiles();
  }

  private void on_card_play_action_response_listener(WidgetCardBase card, PlayerActionError error)
  {
    // Any response to a card play, success or error, ends the drag tint.
    stop_flicker_objects();
  }

  private void on_unit_deselect_listener()
  {
    // Clears the selection, returns the board to idle markers and stops the taunt pulse started on
    // selection.
    m_selected_tile = null;

    reset_all_tiles();
    update_idle_highlights();
    set_all_tiles();

    if (m_taunt_sequence_coroutine != null)
    {
      StopCoroutine(m_taunt_sequence_coroutine);
      m_taunt_sequence_coroutine = null;
    }
  }

  private void on_unit_drag_listener(WorldObjectUnit unit, IntVector2 board_position)
  {
    update_unit_drag_highlights(unit, board_position, false);
  }

  private void on_unit_select_listener(WorldObjectUnit unit)
  {
    // Needs a battle with a unit manager. Selecting a unit starts the taunt pulse, which the
    // cooldown may skip, then builds that unit's highlights.
    if (Main.BattleManager.Battle.UnitManager == null)
      return;

    taunt_sequence();

    update_selected_unit_highlights(unit);
  }

  /// <summary>
  /// Inspector data: each group holds entries for one shared material, one entry per highlight
  /// state.
  /// </summary>
  [Serializable]
  private class HighlightGroupData
  {
    public List<HighlightData> Data;
  }

  [Serializable]
  private class HighlightData
  {
    public BoardTileHighlightState m_highlight_state;
    public Material m_shared_material;
    /// <summary>
    /// Created in Awake from the two colours below, so a value set here before Awake is replaced.
    /// </summary>
    public MaterialPropertyBlock m_material_property_block;
    public Color m_color_base = new Color();
    public Color m_color_tint = new Color();
  }

  /// <summary>
  /// Registers the singleton and gives each highlight entry a new property block holding its base
  /// and tint colours. get_material_property_block returns these filled blocks from then on.
  /// </summary>
  private void Awake()
  {
    MonoBehaviourSingleton<BoardManager>.Instance = this;

    // instantiate all property blocks and set them into array
    foreach (HighlightGroupData group_data in m_highlight_group_data)
    {
      foreach (HighlightData data in group_data.Data)
      {
        data.m_material_property_block = new MaterialPropertyBlock();
        data.m_material_property_block.SetColor(BASE_COLOR, data.m_color_base);
        data.m_material_property_block.SetColor(TINT_COLOR, data.m_color_tint);
      }
    }
  }
}
