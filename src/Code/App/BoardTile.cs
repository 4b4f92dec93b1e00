/*
 * Per-tile view controller for the board: it holds the tile's grid position and the requested
 * crosshair, highlight and outline states, and turns them into pooled widgets. Most widgets are
 * created lazily by getters from prefab references on BoardManager and parented to this tile,
 * while crosshairs go under the board UI root instead. Callers set the state properties and then
 * call set_highlight. That method compares each state with the value it last applied, so widgets
 * are only touched when something changed. pool_objects returns every widget to its pool, and
 * reset clears the states without touching any widget until the next set_highlight.
 */
using UnityEngine;

public class BoardTile : MonoBehaviour {
	/// <summary>
	/// Local offset of -0.001 on z given to the ping and the three highlight widgets when they are
	/// created.
	/// </summary>
	private static readonly Vector3 HIGHLIGHT_OUTLINE_POSITION = new Vector3(0, 0, -0.001f);

	[SerializeField] private Transform m_widget_anchor;
	[SerializeField] private Transform m_widget_preview_anchor;
	[SerializeField] private Transform m_loot_drop_anchor;

	/// <summary>
	/// Cached in Awake, and every lazily created widget is parented to it, so none of the getters
	/// may run before Awake.
	/// </summary>
	private Transform m_transform;

	//PRIVATE HELPERS TO TRACK CURRENT CROSSHAIR WIDGET
	private WidgetBoardTileCrosshair m_crosshair_enemy;
	private WidgetBoardTileCrosshair m_crosshair_local;

	//PRIVATE HELPER TO WATCH FOR STATE CHANGES - CROSSHAIR
	private BoardTileHighlightState m_crosshair_state_previous;

	// UI
	private WidgetBoardPing m_widget_ping;

	//UI
	private WidgetBoardTileHighlight m_highlight_selected;
	private WidgetBoardTileHighlight m_highlight_target;
	private WidgetBoardTileHighlightOutline m_highlight_outline;

	//PRIVATE HELPERS TO WATCH FOR STATE CHANGES
	private BoardTileHighlightState m_highlight_selected_state_previous;
	private BoardTileHighlightState m_highlight_target_state_previous;

	//UI
	private WidgetBoardMoveIndicator m_move_indicator;

	//UI
	private WidgetBoardTaunt m_widget_taunt_enemy_center;
	private WidgetBoardTaunt m_widget_taunt_enemy_range;
	private WidgetBoardTaunt m_widget_taunt_local_center;
	private WidgetBoardTaunt m_widget_taunt_local_range;


	public IntVector2 BoardPosition { get; set; }
	/// <summary>
	/// Requested states; setting them has no visible effect until set_highlight runs (or
	/// set_crosshair, for CrossHairState).
	/// </summary>
	public BoardTileHighlightState CrossHairState { get; set; }
	public BoardTileHighlightState HighlightSelectedState { get; set; }
	public BoardTileHighlightState HighlightTargetState { get; set; }
	/// <summary>
	/// Created in Awake and mutated in place by reset; set_highlight reads its HighlightState and
	/// passes the whole object to the outline widget.
	/// </summary>
	public BoardTileHighlightOutlineData HighlightOutlineStateData { get; set; }

	public Transform LootDropAnchor { get { return m_loot_drop_anchor; } }

	public Transform Transform { get { return m_transform; } }
	public Transform WidgetAnchor { get { return m_widget_anchor; } }

	/// <summary>
	/// Created on first use from BoardManager's prefab reference; pool_objects nulls the field, so
	/// the next use creates a new one.
	/// </summary>
	private WidgetBoardPing WidgetPing {
		get {
			if(m_widget_ping == null) {
				m_widget_ping = ResourceManager.create<WidgetBoardPing>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetPing, m_transform);
				m_widget_ping.transform.localPosition = HIGHLIGHT_OUTLINE_POSITION;
			}
			return m_widget_ping;
		}
	}

	/// <summary>
	/// Falls back to the main widget anchor when no preview anchor is assigned.
	/// </summary>
	public Transform WidgetPreviewAnchor { get { return m_widget_preview_anchor == null ? m_widget_anchor : m_widget_preview_anchor; } }

	/// <summary>
	/// Each taunt getter creates its widget on first access, parented to this tile with no position
	/// offset.
	/// </summary>
	public WidgetBoardTaunt WidgetTauntEnemyCenter {
		get {
			if(m_widget_taunt_enemy_center == null) {
				m_widget_taunt_enemy_center = ResourceManager.create<WidgetBoardTaunt>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntEnemyCenter, m_transform);
			}
			return m_widget_taunt_enemy_center;
		}
	}

	public WidgetBoardTaunt WidgetTauntEnemyRange {
		get {
			if(m_widget_taunt_enemy_range == null) {
				m_widget_taunt_enemy_range = ResourceManager.create<WidgetBoardTaunt>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntEnemyRange, m_transform);
			}
			return m_widget_taunt_enemy_range;
		}
	}

	public WidgetBoardTaunt WidgetTauntLocalCenter {
		get {
			if(m_widget_taunt_local_center == null) {
				m_widget_taunt_local_center = ResourceManager.create<WidgetBoardTaunt>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntLocalCenter, m_transform);
			}
			return m_widget_taunt_local_center;
		}
	}

	public WidgetBoardTaunt WidgetTauntLocalRange {
		get {
			if(m_widget_taunt_local_range == null) {
				m_widget_taunt_local_range = ResourceManager.create<WidgetBoardTaunt>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetTauntLocalRange, m_transform);
			}
			return m_widget_taunt_local_range;
		}
	}
	
	/// <summary>
	/// Like WidgetPing, each highlight getter creates its widget on first access and moves it to
	/// HIGHLIGHT_OUTLINE_POSITION.
	/// </summary>
	private WidgetBoardTileHighlight HighlightSelected {
		get {
			if(m_highlight_selected == null) {
				m_highlight_selected = ResourceManager.create<WidgetBoardTileHighlight>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetHighlightSelected, m_transform);
				m_highlight_selected.transform.localPosition = HIGHLIGHT_OUTLINE_POSITION;
			}
			return m_highlight_selected;
		}
	}

	private WidgetBoardTileHighlight HighlightTarget {
		get {
			if(m_highlight_target == null) {
				m_highlight_target = ResourceManager.create<WidgetBoardTileHighlight>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetHighlightTarget, m_transform);
				m_highlight_target.transform.localPosition = HIGHLIGHT_OUTLINE_POSITION;
			}
			return m_highlight_target;
		}
	}

	private WidgetBoardTileHighlightOutline HighlightOutline {
		get {
			if(m_highlight_outline == null) {
				m_highlight_outline = ResourceManager.create<WidgetBoardTileHighlightOutline>(MonoBehaviourSingleton<BoardManager>.Instance.WidgetHighlightOutline, m_transform);
				m_highlight_outline.transform.localPosition = HIGHLIGHT_OUTLINE_POSITION;
			}
			return m_highlight_outline;
		}
	}

	public void ping(BoardTileHighlightState state) {
		WidgetPing.activate(state);
	}

	/// <summary>
	/// The crosshair is handled first, then the selected and target highlights, each only when its
	/// state differs from the last applied value.
	/// </summary>
	public void set_highlight() {
		set_crosshair();

		//SELECTED
		if(m_highlight_selected_state_previous != HighlightSelectedState) {
			// A non-None state activates the widget (creating it if needed) and recolours it. None
			// hides the widget only if it already exists, because the check reads the field and
			// not the getter, so no widget is created just to be hidden.
			if(HighlightSelectedState != BoardTileHighlightState.None) {
				HighlightSelected.activate();
				HighlightSelected.set_state(HighlightSelectedState);
			} else if(m_highlight_selected != null) {
				HighlightSelected.deactivate_highlight();
			}
			m_highlight_selected_state_previous = HighlightSelectedState;
		}

		//TARGET
		if(m_highlight_target_state_previous != HighlightTargetState) {
			if(HighlightTargetState != BoardTileHighlightState.None) {
				HighlightTarget.activate();
				HighlightTarget.set_state(HighlightTargetState);
			} else if(m_highlight_target != null) {
				HighlightTarget.deactivate_highlight();
			}
			m_highlight_target_state_previous = HighlightTargetState;
		}

		//OUTLINE - always set
		if(HighlightOutlineStateData.HighlightState != BoardTileHighlightState.None) {
			HighlightOutline.activate(HighlightOutlineStateData);
			HighlightOutline.set_state(HighlightOutlineStateData.HighlightState);
		} else if(m_highlight_outline != null) {
			HighlightOutline.deactivate_highlight();
		}
	}

	/// <summary>
	/// Replaces any current indicator, so a tile shows at most one, and a null resource id just
	/// clears it. angle is the z rotation in degrees passed to WidgetBoardMoveIndicator.show.
	/// </summary>
	public void show_move_indicator(ResourceID indicator_resource_id, float angle) {
		reset_move_indicator();

		if(indicator_resource_id == null) {
			return;
		}

		m_move_indicator = ResourceManager.create<WidgetBoardMoveIndicator>(indicator_resource_id, m_transform);
		if(m_move_indicator == null) {
			return;
		}

		m_move_indicator.show(angle);
	}

	/// <summary>
	/// Each created widget goes back to its pool and its field is nulled, so later getter calls
	/// build fresh widgets.
	/// </summary>
	public void pool_objects() {
		if(m_crosshair_enemy != null) {
			m_crosshair_enemy.return_to_pool();
			m_crosshair_enemy = null;
		}
		if(m_crosshair_local != null) {
			m_crosshair_local.return_to_pool();
			m_crosshair_local = null;
		}
		if(m_widget_ping != null) {
			m_widget_ping.return_to_pool();
			m_widget_ping = null;
		}
		if(m_highlight_selected != null) {
			m_highlight_selected.return_to_pool();
			m_highlight_selected = null;
		}
		if(m_highlight_target != null) {
			m_highlight_target.return_to_pool();
			m_highlight_target = null;
		}
		if(m_highlight_outline != null) {
			m_highlight_outline.return_to_pool();
			m_highlight_outline = null;
		}
		if(m_widget_taunt_enemy_center != null) {
			m_widget_taunt_enemy_center.return_to_pool();
			m_widget_taunt_enemy_center = null;
		}
		if(m_widget_taunt_enemy_range != null) {
			m_widget_taunt_enemy_range.return_to_pool();
			m_widget_taunt_enemy_range = null;
		}
		if(m_widget_taunt_local_center != null) {
			m_widget_taunt_local_center.return_to_pool();
			m_widget_taunt_local_center = null;
		}
		if(m_widget_taunt_local_range != null) {
			m_widget_taunt_local_range.return_to_pool();
			m_widget_taunt_local_range = null;
		}

		reset_move_indicator();
	}

	/// <summary>
	/// Highlights and crosshairs stay on screen until the next set_highlight sees these None
	/// states; only the move indicator is removed at once.
	/// </summary>
	public void reset() {
		CrossHairState = BoardTileHighlightState.None;
		HighlightSelectedState = BoardTileHighlightState.None;
		HighlightTargetState = BoardTileHighlightState.None;
		// Mutates the shared outline data object rather than replacing it, so its neighbour flags
		// keep their values.
		HighlightOutlineStateData.HighlightState = BoardTileHighlightState.None;

		reset_move_indicator();
	}

	public void reset_move_indicator() {
		if(m_move_indicator != null) {
			m_move_indicator.return_to_pool();
			m_move_indicator = null;
		}
	}

	/// <summary>
	/// Runs only when CrossHairState changed. An existing crosshair is kept only if the new state
	/// still matches its type, and then a new one is made for Buff or Enemy. Example: going from
	/// Enemy to Buff returns the enemy crosshair and creates a buff one, while any other state
	/// leaves none.
	/// </summary>
	public void set_crosshair() {
		if(m_crosshair_state_previous != CrossHairState) {
			if(m_crosshair_enemy != null && CrossHairState != BoardTileHighlightState.Enemy) {
				m_crosshair_enemy.return_to_pool();
				m_crosshair_enemy = null;
			}

			if(m_crosshair_local != null && CrossHairState != BoardTileHighlightState.Buff) {
				m_crosshair_local.return_to_pool();
				m_crosshair_local = null;
			}

			if(CrossHairState == BoardTileHighlightState.Buff) {
				// Crosshairs sit under UIManager.BoardUIRoot, not under the tile, and are placed
				// once at the anchor's screen position, so they do not move with the tile
				// afterwards.
				m_crosshair_local = UIPrefabReferences.instantiate<WidgetBoardTileCrosshairBuff>(false, UIManager.BoardUIRoot);
				m_crosshair_local.transform.position = GameHelperTacticz.screen_position(WidgetAnchor);
				m_crosshair_local.activate();
			} else if(CrossHairState == BoardTileHighlightState.Enemy) {
				m_crosshair_enemy = UIPrefabReferences.instantiate<WidgetBoardTileCrosshairEnemy>(false, UIManager.BoardUIRoot);
				m_crosshair_enemy.transform.position = GameHelperTacticz.screen_position(WidgetAnchor);
				m_crosshair_enemy.activate();
			}

			m_crosshair_state_previous = CrossHairState;
		}

	}

	/// <summary>
	/// Must run before any getter or set_highlight, since those read the cached transform and the
	/// outline data created here.
	/// </summary>
	void Awake() {
		m_transform = transform;
		HighlightOutlineStateData = new BoardTileHighlightOutlineData();
	}
}
