/*
 * Base class for battle tutorial steps. On show it looks up the tutorial battle and may darken the
 * board and parts of the battle UI. show_event takes the triggering TutorialEvent, snaps the step
 * to the triggered tile, darkens, and can show the event's character. Darkening follows the
 * m_darken_* flags, and on_dismiss undoes it only if an event arrived or quick-play darkening ran,
 * then optionally resumes the tutorial. Because steps are pooled, the event, tile and battle set
 * during a show are reset in on_dismiss.
 */
using UnityEngine;


public class TutorialStepBattleBase : TutorialStepBase
{
	public TutorialEvent TutorialEvent { get; protected set; }
	public virtual bool AutoShowEventCharacter { get { return true; } }
	public virtual bool DismissesWithCharacter { get { return true; } }
	protected override bool UsePool { get { return true; } }

	[SerializeField]
	protected bool m_darken_on_show_quick_play;

	[SerializeField]
	protected bool m_darken_board;

	[SerializeField]
	protected bool m_darken_end_turn;

	[SerializeField]
	protected bool m_darken_hand;

	[SerializeField]
	protected bool m_darken_header;

	[SerializeField]
	protected bool m_darken_mana_coin;

	[SerializeField]
	protected bool m_darken_mana_counter;

	[SerializeField]
	protected bool m_darken_round_counter;

	[SerializeField]
	protected bool m_darken_tower_card;

	[SerializeField]
	protected bool m_continue_tutorial_on_dismiss;

	[SerializeField]
	protected GameObject m_display_inverted;

	[SerializeField]
	protected GameObject m_display_uninverted;

	[SerializeField]
	protected float m_tutorial_arrow_delay = 8.0f;

	[SerializeField]
	protected Transform m_tutorial_arrow_anchor;

	[SerializeField]
	protected Transform m_tutorial_arrow_anchor_inverted;

	protected BattleTutorial m_battle;
	protected bool m_darken_on_show;
	protected IntVector2 m_focused_tile;
	protected WidgetSnapToTile[] m_widgets_snap_to_tile;

	/// <summary>
	/// The board flag darkens the camera view and turns off tile highlights. Any of the listed UI
	/// flags darkens the matching screen parts. The unit on the given tile is then lifted out of
	/// the darkness, but only when the board itself was darkened.
	/// </summary>
	protected void darken(IntVector2 tile = null)
	{
		if (m_darken_board)
		{
			MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(999999f);
			MonoBehaviourSingleton<BoardManager>.Instance.toggle_highlights(false);
		}

		// m_darken_end_turn and m_darken_mana_coin alone do not trigger UI darkening; they only
		// take effect alongside one of the flags tested here.
		if (m_darken_hand || m_darken_tower_card || m_darken_header || m_darken_mana_counter || m_darken_round_counter || m_darken_board)
		{
			ScreenBattle screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();

			screen.darken_ui(true, m_darken_end_turn, m_darken_hand, m_darken_tower_card, m_darken_header, m_darken_mana_coin, m_darken_mana_counter, m_darken_round_counter, m_darken_board);
		}

		if (tile != null && m_darken_board)
		{
			WorldObjectUnit world_object_unit = MonoBehaviourSingleton<WorldObjectManager>.Instance.get_world_object(tile);

			if (world_object_unit != null)
				undarken_unit(world_object_unit);
		}
	}

	public virtual void show_event(TutorialEvent tutorial_event)
	{
		if (tutorial_event == null)
			return;

		// Stored so subclasses and on_dismiss can tell whether an event was shown.
		TutorialEvent = tutorial_event;

		IntVector2 board_position = tutorial_event.Trigger.TriggeredTile;

		// Tile snapping applies only to Custom placement, because other placements were already
		// put at a tooltip anchor in show.
		if (board_position != null && m_placement == TooltipPlacement.Custom)
			snap_to_tile(board_position);

		darken(board_position);
		reposition_snap_to_tile_widgets();

		// Reads m_tutorial, which show assigns, so the step must have been shown first.
		if (AutoShowEventCharacter)
			MonoBehaviourSingleton<TutorialManager>.Instance.show_character(tutorial_event.Character, m_tutorial.TransformPanel, null);
	}

	/// <summary>
	/// An invalid index clears m_focused_tile and leaves the position unchanged. Otherwise the step
	/// moves to the tile anchor's screen position while keeping its own z. Rows above 2 activate
	/// the inverted display, so row 3 or higher is inverted and rows 0 to 2 are not.
	/// </summary>
	public virtual void snap_to_tile(IntVector2 board_position)
	{
		if (!MonoBehaviourSingleton<BoardManager>.Instance.is_valid_index(board_position))
		{
			m_focused_tile = null;
			return;
		}

		m_focused_tile = board_position;
		Transform anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_widget_anchor_from_index(board_position);
		Vector3 screen_position = anchor != null ? GameHelperTacticz.screen_position(anchor) : Vector2.zero;
		screen_position.z = m_transform.position.z;
		m_transform.position = screen_position;

		if (m_display_inverted != null)
		{
			NGUITools.SetActive(m_display_inverted, board_position.Row > 2);
			NGUITools.SetActive(m_display_uninverted, !m_display_inverted.activeSelf);
		}
		else
			NGUITools.SetActive(m_display_uninverted, true);
	}

	protected override void on_show()
	{
		base.on_show();

		// In sandbox m_battle is not looked up and stays as it was, null after any earlier
		// dismiss.
		if (!Bootstrapper.IsSandbox)
			m_battle = Main.BattleManager.Battle as BattleTutorial;

		if (m_tutorial_arrow_anchor != null)
			GameHelper.wait_to_call(this, show_arrow, m_tutorial_arrow_delay);

		// Quick-play darkening needs the flag, a tutorial battle and QuickPlay mode. The result is
		// kept so on_dismiss knows to undarken even without an event.
		m_darken_on_show = m_darken_on_show_quick_play && m_battle != null && m_battle.GameMode == GameMode.QuickPlay;

		if (m_darken_on_show)
			darken();
	}

	protected override void on_dismiss()
	{
		base.on_dismiss();

		// continue_tutorial runs only when a battle was found. m_battle is then cleared so the
		// pooled step does not carry the old battle into its next show.
		if (m_battle != null)
		{
			if (m_continue_tutorial_on_dismiss)
				m_battle.continue_tutorial();

			m_battle = null;
		}

		if (m_tutorial_arrow_anchor != null)
			MonoBehaviourSingleton<TutorialManager>.Instance.dismiss_arrow();

		// The undarken branches mirror darken's conditions, so only what darken could have changed
		// is restored.
		if (TutorialEvent != null || m_darken_on_show)
		{
			if (m_darken_board)
			{
				MonoBehaviourSingleton<BattleCameraController>.Instance.undarken_screen();
				MonoBehaviourSingleton<BoardManager>.Instance.toggle_highlights(true);
			}

			if (m_darken_hand || m_darken_tower_card || m_darken_header || m_darken_mana_counter || m_darken_round_counter || m_darken_board)
			{
				ScreenBattle screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();

				screen.darken_ui(false);
			}
		}
		
		// Reset so a pooled step starts its next show without an old tile or event.
		m_focused_tile = null;
		TutorialEvent = null;
	}

	/// <summary>
	/// Re-darkens the screen with this unit passed as the exception, then undarkens the unit's info
	/// widget if the battle screen returns one.
	/// </summary>
	protected void undarken_unit(WorldObjectUnit world_object_unit)
	{
		if (world_object_unit == null)
			return;
		
		MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen(999999f, world_object_unit);
		ScreenBattle screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>();
		WidgetBoardUnitInfo widget_unit_info = screen.get_widget_unit_info(world_object_unit.Unit);

		if (widget_unit_info != null)
			widget_unit_info.darken(false);
	}

	protected void reposition_snap_to_tile_widgets()
	{
		for (int i = 0; i < m_widgets_snap_to_tile.Length; i++)
			m_widgets_snap_to_tile[i].snap_to_tile(null);
	}

	private void show_arrow()
	{
		// Picks the inverted anchor when snap_to_tile last activated the inverted display.
		Transform anchor = m_display_inverted != null && m_display_inverted.activeSelf ? m_tutorial_arrow_anchor_inverted : m_tutorial_arrow_anchor;

		MonoBehaviourSingleton<TutorialManager>.Instance.show_arrow(m_transform, anchor);
	}

	protected override void Awake()
	{
		base.Awake();

		// Collected once here; reposition_snap_to_tile_widgets iterates this array on every
		// show_event.
		m_widgets_snap_to_tile = GetComponentsInChildren<WidgetSnapToTile>();
	}
}
