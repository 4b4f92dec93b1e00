/*
 * Shows the arenas as a scrolling list of pooled WidgetArena items, either as a plain view or as
 * an animated move from one arena to another. show(old, new) records the pair before showing.
 * on_show_start then rebuilds the widgets from ArenaManager and does one of two things. It either
 * snaps to the old arena and springs to the new one after a delay, or loads the profile and snaps
 * to the player's arena. Widgets go back to the pool on each show and on disable. After a spring
 * toward a higher arena, the target's FTUE effect plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScreenArenas : ScreenBase
{
	/// <summary>
	/// Set to the new arena by show(old, new) and by reset_arena_id_last_seen.
	/// </summary>
	public static int ArenaIdLastSeen { get; private set; }
	public static event Action<int, int> on_new_arena_shown_event; // Old arena, New arena

	[SerializeField]
	private UIGrid m_grid;

	[SerializeField]
	private UIScrollView m_scroll_view;

	[SerializeField]
	private float m_scroll_strength = 6f;

	[SerializeField]
	private float m_delay_transition_scroll = 1f;

	private List<WidgetArena> m_widget_arenas = new List<WidgetArena>();

	private bool m_is_transitioning_to_higher_arena;

	private UIPanel m_scroll_panel;

	private WidgetArena m_scroll_target;

	private SpringPanel m_spring_panel;

	private WaitForSeconds m_wait_transition_scroll;

	/// <summary>
	/// A value of -1 means no transition is pending; only show(old, new) sets these, and
	/// on_show_start clears them once used.
	/// </summary>
	private int m_transition_arena_level_before = -1;
	private int m_transition_arena_level_after = -1;

	public static void reset_arena_id_last_seen(int arena_id)
	{
		ArenaIdLastSeen = arena_id;
	}

	public void show(int old_arena, int new_arena)
	{
		ScreenArenas.ArenaIdLastSeen = new_arena;
		m_transition_arena_level_before = old_arena;
		m_transition_arena_level_after = new_arena;
		// The fields are set before show() so that on_show_start, which runs from it, sees the
		// transition pair.
		this.show();

		if (ScreenArenas.on_new_arena_shown_event != null)
		{
			ScreenArenas.on_new_arena_shown_event(old_arena, new_arena);
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		m_scroll_target = null;
		m_scroll_panel = m_scroll_view.GetComponent<UIPanel>();

		// Pooling empties the list, so the loop below creates one fresh widget per arena on every
		// show.
		pool_arena_widgets();

		while (m_widget_arenas.Count < MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.Count)
		{
			m_widget_arenas.Add(UIPrefabReferences.instantiate<WidgetArena>(false, m_grid.transform, true));
		}

		for (int i = 0; i < MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.Count; ++i)
		{
			Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas[i];
			// Filled in reverse: with 3 arenas, arena 0 goes into widget index 2 and arena 2 into
			// index 0.
			WidgetArena widget_arena = m_widget_arenas[m_widget_arenas.Count - 1 - i];
			widget_arena.populate(arena);
		}

		if (m_transition_arena_level_before != -1 && m_transition_arena_level_after != -1)
		{
			for (int i = 0; i < m_widget_arenas.Count; ++i)
			{
				WidgetArena widget_arena = m_widget_arenas[i];
				bool before = widget_arena.ArenaID == m_transition_arena_level_before;
				bool after = widget_arena.ArenaID == m_transition_arena_level_after;
				// Only the destination widget is marked active, even though the view starts on the
				// old arena.
				widget_arena.set_active(after);

				if (before)
				{
					StartCoroutine(snap_to_arena_coroutine(widget_arena));
				}
				else if (after)
				{
					// Compares arena IDs: before 2 and after 3 gives true, which later lets
					// on_scroll_finished play the FTUE effect.
					StartCoroutine(scroll_to_arena_coroutine(widget_arena, m_transition_arena_level_before < m_transition_arena_level_after));
				}
			}

			// Cleared so that a later ordinary show takes the profile path.
			m_transition_arena_level_before = m_transition_arena_level_after = -1;
		}
		else
		{
			Main.PlayerProfileManager.get_profile(on_profile_loaded);
		}

		m_grid.Reposition();
		m_scroll_view.UpdatePosition();
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
	}

	private void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		if (!IsShowing)
		{
			return;
		}

		// Picks the first arena whose card table holds the slot's base ID; a card in no arena is
		// ignored.
		Arena containing_arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ArenaCards.ContainsKey(slot.CardReference.BaseID));
		if (containing_arena == null)
		{
			return;
		}

		PlayerProfile profile = Main.PlayerProfileManager.LocalProfile;
		// A card from an arena above the player's max level shows that arena's locked text instead
		// of the info popup.
		if (profile.MaxArenaLevel < containing_arena.ID)
		{
			this.show_error_flyoff(containing_arena.DescriptionCardLocked);
		}
		else
		{
			PopupCardInfo popup_card_info = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>();
			popup_card_info.show(slot.CardReference);
		}
	}

	private void on_profile_loaded(PlayerProfile profile)
	{
		for (int i = 0; i < m_widget_arenas.Count; ++i)
		{
			WidgetArena widget_arena = m_widget_arenas[i];
			bool is_active = widget_arena.ArenaID == profile.ArenaID;
			widget_arena.set_active(is_active);

			if (is_active)
			{
				StartCoroutine(snap_to_arena_coroutine(widget_arena));
			}
		}
	}

	private IEnumerator snap_to_arena_coroutine(WidgetArena widget_arena)
	{
		// Waits one frame so the grid reposition done in on_show_start has laid out the widgets
		// before measuring.
		yield return null;
		// Moving the panel by minus the widget's local y and shifting clipOffset by that y brings
		// the widget to the panel origin; a widget at y -400 gives panel y 400 and clipOffset y
		// -400.
		Vector3 new_offset = new Vector3(0, m_scroll_panel.transform.InverseTransformPoint(widget_arena.transform.position).y, 0);
		Vector3 new_position = new Vector3(0, -new_offset.y, 0);
		m_scroll_panel.transform.localPosition = new_position;
		m_scroll_panel.clipOffset = new_offset;
	}

	private IEnumerator scroll_to_arena_coroutine(WidgetArena widget_arena, bool is_higher_arena)
	{
		m_scroll_target = widget_arena;
		// Uses the delay built once in Awake from m_delay_transition_scroll.
		yield return m_wait_transition_scroll;

		Vector3 new_position = m_scroll_panel.transform.InverseTransformPoint(widget_arena.transform.position);
		new_position.Set(0, -new_position.y, 0);

		m_is_transitioning_to_higher_arena = is_higher_arena;
		// The reference is kept so that OnDisable can halt an in-flight spring.
		m_spring_panel = SpringPanel.Begin(m_scroll_panel.cachedGameObject, new_position, m_scroll_strength);
		m_spring_panel.onFinished = on_scroll_finished;
	}

	private void pool_arena_widgets()
	{
		while (m_widget_arenas.Count > 0)
		{
			WidgetArena widget_arena = m_widget_arenas[m_widget_arenas.Count - 1];
			widget_arena.return_to_pool();
			m_widget_arenas.Remove(widget_arena);
		}
	}

	private void OnDisable()
	{
		if (m_spring_panel != null)
		{
			// Stops a running spring so it no longer moves the panel after the screen is disabled.
			m_spring_panel.enabled = false;
		}

		pool_arena_widgets();
	}

	private void on_scroll_finished()
	{
		// The effect plays only after a scroll toward a higher arena, and only while a target is
		// set.
		if (m_scroll_target == null || !m_is_transitioning_to_higher_arena)
		{
			return;
		}

		m_scroll_target.FTUEEffect.gameObject.SetActive(true);
		m_scroll_target.FTUEEffect.Play();
	}

	protected override void Awake()
	{
		base.Awake();
		m_wait_transition_scroll = new WaitForSeconds(m_delay_transition_scroll);
	}
}
