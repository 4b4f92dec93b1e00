/*
 * Recycles a fixed pool of widgets, the WidgetScrollable children of the scroll view's UIGrid,
 * over a longer ISortable array. setup or rebuild fills the pool from the start of the data. Every
 * move goes through move_scroll_view_transform, which clamps local y, counter-shifts the panel
 * clip offset and lets evaluate_widget_positions move the widget at one end to the other and
 * repopulate it. m_scroll_index holds the data index of the first pooled widget, and m_limit holds
 * the shift threshold. Coroutine helpers scroll smoothly, step by whole cells or line a widget up
 * with m_center, and each public entry first stops any running coroutine. DirtyCounter and Update
 * decide when the cached closest widget is recomputed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class UIScrollableGrid : UIScrollableBase
{
	private const float DEAD_ZONE = 1f;

	private const int DIRTY_COUNT = 3;

	[SerializeField]
	protected Transform m_center;

	[SerializeField]
	private UIScrollBar m_scroll_bar;

	[SerializeField]
	protected float m_scroll_speed;

	[SerializeField]
	protected float m_scroll_min_dy;

	[SerializeField]
	protected float m_shift_offset;

	[SerializeField]
	protected float m_spring_power;

	[SerializeField]
	protected float m_y_min_offset;

	[SerializeField]
	protected float m_y_max_offset;

	protected ISortable[] m_data;

	private Vector2 m_default_clip_offset = Vector2.zero;

	private bool m_is_line_up_active;

	private bool m_is_setup;

	private Vector3 m_last_position = Vector3.zero;

	private float m_limit;

	private int m_num_data;

	private int m_num_widgets;

	private int m_scan_direction;

	private int m_scroll_index;

	private ISortable m_snap_target;

	private bool m_spring_active;

	protected UIGrid m_widget_grid;

	protected Transform m_widget_grid_transform;

	protected Transform[] m_widget_transforms;

	protected WidgetScrollable[] m_widgets;

	private float m_y_max;

	private float m_y_min;

	private WidgetScrollable m_closest_widget;

	public int CellHeight { get; private set; }

	public int DirtyCounter { get; private set; }

	public float ScrollTimeRemaining { get; private set; }

	public bool IsAutoScrolling { get; private set; }

	public override IList<ISortable> Data => m_data;

	/// <summary>
	/// While DirtyCounter is above zero the closest widget is recomputed on every read, so values
	/// read during motion stay current; once it settles, the cached one is returned.
	/// </summary>
	public WidgetScrollable ClosestWidget
	{
		get
		{
			if (DirtyCounter > 0 || m_closest_widget == null)
			{
				m_closest_widget = calculate_closest_widget();
			}
			return m_closest_widget;
		}
	}

	/// <summary>
	/// Null when no pooled widget is active.
	/// </summary>
	public ISortable ClosestData
	{
		get
		{
			if (!(ClosestWidget != null))
			{
				return null;
			}
			return ClosestWidget.Data;
		}
	}

	public UIPanel Panel => m_panel;

	public Transform GridTransform => m_widget_grid_transform;

	public Transform ScrollViewTransform => m_scroll_view_transform;

	public int ScrollIndex => m_scroll_index;

	public float YMin => m_y_min;

	public float YMax => m_y_max;

	public WidgetScrollable[] Widgets => m_widgets;

	/// <summary>
	/// Calls are compiled out outside the editor. The method keeps the first grid child as a
	/// template and replaces every other child with a clone named with the grid prefix plus a
	/// two-digit index (index 3 gives "03"), so the name sort in setup_widgets restores their
	/// order.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public void editor_update_widgets()
	{
		UIGrid componentInChildren = m_scroll_view.GetComponentInChildren<UIGrid>();
		Transform transform = componentInChildren.transform;
		WidgetScrollable[] sorted_components_in_direct_children = GameHelper.get_sorted_components_in_direct_children<WidgetScrollable>(transform);
		if (sorted_components_in_direct_children.Length == 0)
		{
			return;
		}
		WidgetScrollable widgetScrollable = sorted_components_in_direct_children[0];
		for (int i = 1; i < sorted_components_in_direct_children.Length; i++)
		{
			UnityEngine.Object.DestroyImmediate(sorted_components_in_direct_children[i].gameObject);
			sorted_components_in_direct_children[i] = UnityEngine.Object.Instantiate(widgetScrollable);
			sorted_components_in_direct_children[i].transform.parent = transform;
			GameHelper.reset_locals(sorted_components_in_direct_children[i].transform);
			sorted_components_in_direct_children[i].name = string.Format("{0}{1:00}", componentInChildren.m_child_prefix, i);
		}
		componentInChildren.Reposition();
	}

	/// <summary>
	/// Runs once per instance. The clip offset is captured before any scrolling so setup_widgets
	/// can restore it. CellHeight is the floored absolute grid cell height, so -120.7 gives 120.
	/// </summary>
	public override void setup()
	{
		if (!m_is_setup)
		{
			base.setup();
			m_is_setup = true;
			DirtyCounter = 3;
			m_default_clip_offset = m_panel.clipOffset;
			m_widget_grid = m_scroll_view.GetComponentInChildren<UIGrid>();
			m_widget_grid_transform = m_widget_grid.transform;
			m_widgets = GameHelper.get_sorted_components_in_direct_children<WidgetScrollable>(m_widget_grid_transform);
			CellHeight = Mathf.FloorToInt(Mathf.Abs(m_widget_grid.cellHeight));
			m_scroll_view.onDragStarted += on_drag_started_listener;
			m_scroll_view.onStoppedMoving += on_stopped_moving_listener;
			setup_widgets();
		}
	}

	public void rebuild(ISortable[] data)
	{
		m_data = data;
		setup_widgets();
	}

	/// <summary>
	/// Keeps the first visible item in place when the list changes. m_data must be non-null here,
	/// because Array.IndexOf throws on a null array. A new list shorter than the pool forces a full
	/// rebuild instead.
	/// </summary>
	public void update_data(ISortable[] data)
	{
		if (data.Length < m_num_widgets)
		{
			rebuild(data);
			return;
		}
		// If widget 0's item is no longer found, the index falls back to 0.
		int first_index = Mathf.Max(0, Array.IndexOf(m_data, m_widgets[0].Data));
		// The window would run past the new end, so it is moved back one cell per removed item.
		// With 10 old items, 8 new items, 5 widgets and first_index 5, removed_count is 2 and
		// first_index becomes 3, so items 3..7 are shown.
		if (first_index + m_num_widgets > data.Length)
		{
			int removed_count = m_data.Length - data.Length;
			first_index -= removed_count;
			int direction = ((m_scroll_view.contentPivot != UIWidget.Pivot.Top) ? 1 : (-1));
			float dy = (float)(CellHeight * direction);
			for (int i = 0; i < removed_count; i++)
			{
				m_scroll_index--;
				m_limit += dy;
				// evaluate is false so no widget shift fires while the view and every widget move
				// together by one cell.
				move_scroll_view_transform(dy, is_local: true, evaluate: false);
				for (int j = 0; j < m_num_widgets; j++)
				{
					Transform transform = m_widget_transforms[j];
					transform.localPosition -= new Vector3(0f, dy, 0f);
					latch_button_offset_position(transform);
				}
			}
		}
		m_data = data;
		m_num_data = m_data.Length;
		set_y_min_max();
		int widget_index = 0;
		while (widget_index < m_num_widgets)
		{
			m_widgets[widget_index].populate(m_data[first_index]);
			widget_index++;
			first_index++;
		}
	}

	public void refresh()
	{
		for (int i = 0; i < m_num_widgets; i++)
		{
			m_widgets[i].refresh();
		}
	}

	public void toggle_additional_input(bool available)
	{
		m_scroll_view.enabled = available;
	}

	public override IScrollable get_widget(ISortable data)
	{
		return Array.Find(m_widgets, (WidgetScrollable x) => x.Data == data);
	}

	public override IScrollable get_widget(int data_index)
	{
		if (!m_data.is_index_valid(data_index))
		{
			return null;
		}
		return get_widget(m_data[data_index]);
	}

	/// <summary>
	/// Returns false when the move hit a clamp.
	/// </summary>
	public bool move_scroll_view_transform(float dy, bool is_local, bool evaluate = true)
	{
		DirtyCounter = 3;
		// Local y is taken before the move because the clip offset must follow the net change,
		// including any clamp correction.
		float y = m_scroll_view_transform.localPosition.y;
		if (is_local)
		{
			m_scroll_view_transform.localPosition += new Vector3(0f, dy, 0f);
		}
		else
		{
			m_scroll_view_transform.position += new Vector3(0f, dy, 0f);
		}
		dy = 0f;
		// Clamps local y into [m_y_min, m_y_max]. With m_y_min 0, y 5 and dy -10, y lands at -5,
		// is corrected by +5 and the call returns false.
		if (m_scroll_view_transform.localPosition.y < m_y_min)
		{
			dy = m_y_min - m_scroll_view_transform.localPosition.y;
		}
		else if (m_scroll_view_transform.localPosition.y > m_y_max)
		{
			dy = m_y_max - m_scroll_view_transform.localPosition.y;
		}
		if (dy != 0f)
		{
			m_scroll_view_transform.localPosition += new Vector3(0f, dy, 0f);
		}
		// Counter-shifting the clip offset by the same amount keeps the panel's clipped area fixed
		// on screen while the content moves.
		m_panel.clipOffset -= new Vector2(0f, m_scroll_view_transform.localPosition.y - y);
		if (evaluate)
		{
			evaluate_widget_positions();
		}
		if (m_scroll_bar != null)
		{
			// For example, ScrollIndex 5 of 20 items sets the bar to 0.25.
			m_scroll_bar.value = (Data.Count > 0) ? ((float)ScrollIndex / Data.Count) : 0f;
		}
		return dy == 0f;
	}

	public override void scroll_to_data(ISortable data)
	{
		StopAllCoroutines();
		StartCoroutine(scroll_to_data_coroutine(data));
	}

	public Coroutine snap_to_data(ISortable data)
	{
		StopAllCoroutines();
		return StartCoroutine(snap_to_data_coroutine(data));
	}

	public Coroutine snap_to_index(int index)
	{
		StopAllCoroutines();
		return StartCoroutine(snap_to_index_coroutine(index));
	}

	public Coroutine center_on_transform(Transform target, bool scroll = true, Action callback = null)
	{
		StopAllCoroutines();
		return StartCoroutine(center_on_transform_coroutine(target, scroll, callback));
	}

	private IEnumerator center_on_transform_coroutine(Transform target, bool scroll = true, Action callback = null)
	{
		if (scroll && target != null)
		{
			// The sign of the starting offset lets the loop stop as soon as a step would go past
			// the target instead of oscillating.
			float direction = ((m_center.position.y > target.position.y) ? 1 : (-1));
			while (Mathf.Abs(m_center.position.y - target.position.y) > 0.01f)
			{
				float dy = (m_center.position.y - target.position.y) * m_scroll_speed * Time.deltaTime;
				if (Mathf.Sign(dy) != Mathf.Sign(direction))
				{
					break;
				}
				// Enforces a minimum step of m_scroll_min_dy in the step's own direction so the
				// approach never stalls near the target.
				dy = ((dy < 0f) ? Mathf.Min(dy, 0f - m_scroll_min_dy) : Mathf.Max(dy, m_scroll_min_dy));
				if (!move_scroll_view_transform(dy, is_local: false))
				{
					break;
				}
				yield return null;
			}
		}
		else
		{
			yield return StartCoroutine(line_up_transforms_coroutine(m_center, target));
		}
		callback?.Invoke();
	}

	/// <summary>
	/// Moves at constant speed toward the target until it is the closest widget, then eases it onto
	/// m_center. The loop ends early if a clamp is hit.
	/// </summary>
	private IEnumerator scroll_to_data_coroutine(ISortable data)
	{
		int target_index = Array.IndexOf(m_data, data);
		if (data == null || target_index < 0)
		{
			yield break;
		}
		IsAutoScrolling = true;
		float direction = ((m_scroll_index < target_index) ? 1 : (-1));
		// ClosestWidget is fresh each frame here because every move resets DirtyCounter.
		while (ClosestWidget.Data != data)
		{
			float dy = m_scroll_speed * Time.deltaTime * direction;
			dy = ((dy < 0f) ? Mathf.Min(dy, 0f - m_scroll_min_dy) : Mathf.Max(dy, m_scroll_min_dy));
			if (!move_scroll_view_transform(dy, is_local: false))
			{
				break;
			}
			yield return null;
		}
		yield return StartCoroutine(center_on_transform_coroutine(ClosestWidget.transform));
		IsAutoScrolling = false;
	}

	/// <summary>
	/// Jumps in whole cells inside a single frame, because snap_to_target_coroutine does not yield
	/// in its loop, then lines up. Nothing happens when the item is already closest.
	/// </summary>
	private IEnumerator snap_to_data_coroutine(ISortable data)
	{
		int target_index = Array.IndexOf(m_data, data);
		if (data == null || target_index < 0)
		{
			yield break;
		}
		m_snap_target = null;
		if (ClosestWidget.Data != data)
		{
			IsAutoScrolling = true;
			// With a Bottom pivot, content runs the other way, so the scan direction is flipped.
			m_scan_direction = ((target_index < Array.IndexOf(m_data, ClosestWidget.Data)) ? (-1) : 1);
			if (m_scroll_view.contentPivot == UIWidget.Pivot.Bottom)
			{
				m_scan_direction = -m_scan_direction;
			}
			m_snap_target = data;
			yield return StartCoroutine(snap_to_target_coroutine());
			IsAutoScrolling = false;
		}
	}

	private IEnumerator snap_to_index_coroutine(int index)
	{
		if (m_data.is_index_valid(index) && m_scroll_index != index)
		{
			IsAutoScrolling = true;
			m_scan_direction = ((m_scroll_index < index) ? 1 : (-1));
			if (m_scroll_view.contentPivot == UIWidget.Pivot.Bottom)
			{
				m_scan_direction = -m_scan_direction;
			}
			// Steps one cell at a time within the same frame until the first pooled index matches,
			// or a clamp stops it.
			while (m_scroll_index != index)
			{
				float dy = CellHeight * m_scan_direction;
				if (!move_scroll_view_transform(dy, is_local: true))
				{
					break;
				}
			}
			yield return StartCoroutine(line_up_transforms_coroutine(m_center, ClosestWidget.transform));
			IsAutoScrolling = false;
		}
	}

	/// <summary>
	/// At the first or last data item the direction is forced back inward, so a wrong initial guess
	/// still reaches the target.
	/// </summary>
	private IEnumerator snap_to_target_coroutine()
	{
		while (ClosestWidget.Data != m_snap_target)
		{
			int closest_index = Array.IndexOf(m_data, ClosestWidget.Data);
			if (closest_index == 0)
			{
				m_scan_direction = ((m_scroll_view.contentPivot == UIWidget.Pivot.Top) ? 1 : (-1));
			}
			else if (closest_index == m_data.Length - 1)
			{
				m_scan_direction = ((m_scroll_view.contentPivot == UIWidget.Pivot.Top) ? (-1) : 1);
			}
			float dy = CellHeight * m_scan_direction;
			if (!move_scroll_view_transform(dy, is_local: true))
			{
				break;
			}
		}
		m_snap_target = null;
		yield return StartCoroutine(line_up_transforms_coroutine(m_center, ClosestWidget.transform));
	}

	/// <summary>
	/// Skips if a line-up is already active or either transform is missing. It waits one frame,
	/// then moves by the full world-y gap.
	/// </summary>
	private IEnumerator line_up_transforms_coroutine(Transform destination, Transform source)
	{
		if (m_is_line_up_active || destination == null || source == null)
		{
			yield break;
		}
		yield return null;
		move_scroll_view_transform(destination.position.y - source.transform.position.y, is_local: false);
		bool above = destination.position.y > source.transform.position.y;
		// While the flag is set, this nudges by Time.deltaTime world units per frame until the two
		// transforms cross or a clamp is hit.
		while (m_is_line_up_active)
		{
			if (above)
			{
				if (destination.position.y <= source.transform.position.y)
				{
					break;
				}
			}
			else if (destination.position.y >= source.transform.position.y)
			{
				break;
			}
			if (!move_scroll_view_transform(Time.deltaTime * (float)(above ? 1 : (-1)), is_local: false))
			{
				break;
			}
			yield return null;
		}
		m_is_line_up_active = false;
	}

	/// <summary>
	/// Performs at most one shift per call. The guards stop shifting past either end of the data.
	/// </summary>
	private void evaluate_widget_positions()
	{
		float y = m_scroll_view_transform.localPosition.y;
		// Used when a single cell is taller than the panel; the thresholds lie 1.5 and 0.5 cells
		// below m_limit.
		if ((float)CellHeight > m_panel.height)
		{
			if (y < m_limit - (float)CellHeight * 1.5f && m_scroll_index + m_num_widgets < m_num_data)
			{
				shift_widgets(end: true, 1);
			}
			else if (y >= m_limit - (float)CellHeight * 0.5f - 1f && m_scroll_index > 0)
			{
				shift_widgets(end: false, -1);
			}
		}
		else
		{
			// With CellHeight 100, m_limit 0 and no offset, y above 101 shifts forward and m_limit
			// becomes 100. The backward shift then waits until y is at most 101, which gives a
			// one-cell gap that prevents flicker.
			float lower_limit = m_limit + 1f;
			float upper_limit = m_limit + (float)CellHeight + 1f;
			if (y > upper_limit + m_shift_offset && m_scroll_index + m_num_widgets < m_num_data)
			{
				shift_widgets(end: true, -1);
			}
			else if (y <= lower_limit + m_shift_offset && m_scroll_index > 0)
			{
				shift_widgets(end: false, 1);
			}
		}
		m_last_position = m_scroll_view_transform.localPosition;
	}

	/// <summary>
	/// end takes the first widget and moves it past the last; otherwise the last widget goes before
	/// the first. For example, with 5 widgets and index 0→1, widget 0 receives data[5] and the
	/// arrays rotate left.
	/// </summary>
	private void shift_widgets(bool end, int direction)
	{
		int step = (end ? 1 : (-1));
		m_scroll_index += step;
		WidgetScrollable widgetScrollable = m_widgets[(!end) ? (m_num_widgets - 1) : 0];
		Transform transform = m_widget_transforms[(!end) ? (m_num_widgets - 1) : 0];
		m_limit -= (float)CellHeight * (float)direction;
		transform.localPosition += new Vector3(0f, CellHeight * m_num_widgets, 0f) * direction;
		latch_button_offset_position(transform);
		widgetScrollable.populate(m_data[m_scroll_index + (end ? (m_num_widgets - 1) : 0)]);
		if (end)
		{
			for (int i = 0; i < m_num_widgets - 1; i++)
			{
				m_widgets[i] = m_widgets[i + step];
				m_widget_transforms[i] = m_widgets[i + step].transform;
			}
		}
		else
		{
			for (int i = m_num_widgets - 1; i > 0; i--)
			{
				m_widgets[i] = m_widgets[i + step];
				m_widget_transforms[i] = m_widgets[i + step].transform;
			}
		}
		m_widgets[end ? (m_num_widgets - 1) : 0] = widgetScrollable;
		m_widget_transforms[end ? (m_num_widgets - 1) : 0] = transform;
		// Lets the scroll view recompute its bounds after the widget was moved.
		m_scroll_view.InvalidateBounds();
	}

	private void spring_to_limits()
	{
		// Skipped during snapping so the spring does not fight the cell stepping.
		if (!(m_spring_power == 0f) && m_snap_target == null)
		{
			float dy = 0f;
			float y = m_scroll_view_transform.localPosition.y;
			if (y < 0f)
			{
				// For example, y -50 with spring power 0.2 gives a step of 10.
				dy = (0f - y) * m_spring_power;
			}
			else if (Mathf.Abs(y) > Mathf.Abs(m_y_max))
			{
				dy = (m_y_max - y) * m_spring_power;
			}
			if (Mathf.Abs(dy) > 0.1f)
			{
				m_spring_active = move_scroll_view_transform(dy, is_local: true);
				// Momentum is cleared so the scroll view's own motion does not undo the spring.
				m_scroll_view.currentMomentum = Vector3.zero;
			}
			else
			{
				m_spring_active = false;
			}
		}
	}

	private WidgetScrollable calculate_closest_widget()
	{
		float closest_distance = float.MaxValue;
		WidgetScrollable result = null;
		for (int i = 0; i < m_widgets.Length; i++)
		{
			if (m_widgets[i].gameObject.activeSelf)
			{
				// Compares world y of each widget's Center against m_center; inactive widgets are
				// ignored.
				float distance = Mathf.Abs(m_center.position.y - m_widgets[i].Center.position.y);
				if (distance < closest_distance)
				{
					closest_distance = distance;
					result = m_widgets[i];
				}
			}
		}
		return result;
	}

	private void setup_widgets()
	{
		NGUITools.SetActive(m_widgets, true);
		GameHelper.reset_locals(m_scroll_view_transform);
		m_panel.clipOffset = m_default_clip_offset;
		m_widget_grid.Reposition();
		m_scroll_index = 0;
		m_num_data = ((m_data != null) ? m_data.Length : 0);
		m_num_widgets = m_widgets.Length;
		m_widget_transforms = new Transform[m_num_widgets];
		DirtyCounter = 3;
		// Name order fixes the pool order and matches the names given by editor_update_widgets.
		Array.Sort(m_widgets, (WidgetScrollable x, WidgetScrollable y) => x.name.CompareTo(y.name));
		for (int i = 0; i < m_num_widgets; i++)
		{
			// Widgets beyond the data count are populated with null.
			m_widgets[i].populate((i < m_num_data) ? m_data[i] : null);
			m_widget_transforms[i] = m_widgets[i].transform;
			m_widget_transforms[i].localScale = Vector3.one;
		}
		m_last_position = m_scroll_view_transform.localPosition;
		m_limit = 0f;
		set_y_min_max();
	}

	private void set_y_min_max()
	{
		if (m_scroll_view.contentPivot == UIWidget.Pivot.Top)
		{
			m_y_min = m_y_min_offset;
			// For example, 20 items, 6 widgets and CellHeight 100 give a range up to 1600 plus the
			// offset. A Bottom pivot mirrors this into negative y.
			m_y_max = (float)((m_num_data - m_num_widgets + 2) * CellHeight) + m_y_max_offset;
		}
		else
		{
			m_y_min = (float)((m_num_data - m_num_widgets + 2) * CellHeight * -1) + m_y_min_offset;
			m_y_max = m_y_max_offset;
		}
		m_scroll_view.set_y_clamp(m_y_min, m_y_max);
	}

	private void on_drag_started_listener()
	{
		StopAllCoroutines();
		IsAutoScrolling = false;
		DirtyCounter = 3;
	}

	private void on_stopped_moving_listener()
	{
		DirtyCounter = 3;
	}

	/// <summary>
	/// When the view has moved less than 1 unit, is not being dragged and has no momentum,
	/// DirtyCounter counts down one per frame. After three still frames the closest widget is
	/// cached. Any motion resets the counter and re-runs shifting and spring.
	/// </summary>
	private void Update()
	{
		if (m_scroll_view_transform == null && !m_spring_active)
		{
			return;
		}
		if (Vector3.Distance(m_scroll_view_transform.localPosition, m_last_position) < 1f && !m_scroll_view.isDragging)
		{
			if (m_scroll_view.currentMomentum.sqrMagnitude == 0f)
			{
				if (DirtyCounter > 0)
				{
					if (--DirtyCounter == 0)
					{
						m_closest_widget = calculate_closest_widget();
					}
				}
				return;
			}
		}
		DirtyCounter = 3;
		evaluate_widget_positions();
		spring_to_limits();
	}
}
