using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One row of a UIScrollableTable. The row holds an item of the table's data and takes a placeholder height until
/// it is visible; then it creates the item's visual (create_widget_visual) under m_anchor_widget, takes the visual's
/// height and tells the table (on_loader_create_finished_event). It tells the table when it scrolls in or out of
/// view (on_loader_visibility_changed_event), and when expire() has collapsed it away (on_loader_expire_finished_event).
/// Loaders and their visuals are pooled resources.
/// </summary>
public abstract class WidgetTableLoader : ResourceBase, IScrollable
{
	#region Events
	public event Action<WidgetTableLoader> on_loader_create_finished_event;
	public event Action<WidgetTableLoader> on_loader_expire_finished_event;
	public event Action<WidgetTableLoader, bool> on_loader_visibility_changed_event;
	#endregion

	#region Fields
	[SerializeField] protected Transform m_anchor_widget;
	[SerializeField] private UIWidget m_widget;
	[SerializeField] private float m_expire_duration = 0.25f;

	protected WidgetTableScrollable m_widget_visuals;

	private Coroutine m_coroutine_create;
	private Coroutine m_coroutine_expire;
	private Transform m_transform;
	private int m_default_ui_widget_height = -1;
	#endregion

	#region Properties
	/// <summary>The item of the table's data this row shows.</summary>
	public ISortable Data { get; private set; }

	/// <summary>The row's height before its visual is created.</summary>
	public int DefaultUIWidgetHeight
	{
		get
		{
			if (m_default_ui_widget_height < 0)
			{
				m_default_ui_widget_height = m_widget != null ? m_widget.height : 0;
			}
			return m_default_ui_widget_height;
		}
	}

	/// <summary>Creating its visual or collapsing away.</summary>
	public bool IsBusy
	{
		get { return m_coroutine_create != null || m_coroutine_expire != null; }
	}

	public bool IsExpiring { get; private set; }

	public bool IsVisible { get; private set; }

	public Transform Transform
	{
		get
		{
			if (m_transform == null)
			{
				m_transform = transform;
			}
			return m_transform;
		}
	}

	/// <summary>The widget that gives the row its size in the table.</summary>
	public UIWidget UIWidget
	{
		get { return m_widget; }
	}

	public WidgetTableScrollable WidgetVisuals
	{
		get { return m_widget_visuals; }
	}
	#endregion

	#region Public
	/// <summary>
	/// Gives the row an item to show. A new item drops the old visual (the new one is made once the row is visible);
	/// the same item refreshes the visual. forwards: the table is moving on through its data, so the row grows
	/// downwards from its top; rows put in before the others grow upwards from their bottom.
	/// </summary>
	public void populate(ISortable data, bool forwards = true)
	{
		if (m_widget != null)
		{
			m_widget.pivot = forwards ? UIWidget.Pivot.Top : UIWidget.Pivot.Bottom;
		}

		if (data == Data && m_widget_visuals != null)
		{
			m_widget_visuals.populate(data);
			return;
		}

		release_visuals();
		Data = data;
		IsExpiring = false;
		refresh_visibility();
		try_create_visuals();
	}

	/// <summary>Collapses the row away (its item is gone); the table removes it once on_loader_expire_finished_event fires.</summary>
	public void expire()
	{
		if (IsExpiring)
		{
			return;
		}

		IsExpiring = true;
		stop_create();
		if (!gameObject.activeInHierarchy)
		{
			finish_expire();
			return;
		}
		m_coroutine_expire = StartCoroutine(expire_coroutine());
	}

	public override void return_to_pool()
	{
		stop_create();
		if (m_coroutine_expire != null)
		{
			StopCoroutine(m_coroutine_expire);
			m_coroutine_expire = null;
		}

		release_visuals();
		Data = null;
		IsExpiring = false;
		IsVisible = false;
		on_loader_create_finished_event = null;
		on_loader_expire_finished_event = null;
		on_loader_visibility_changed_event = null;
		if (m_widget != null)
		{
			m_widget.alpha = 1.0f;
			m_widget.height = DefaultUIWidgetHeight;
		}

		base.return_to_pool();
	}
	#endregion

	#region Protected
	/// <summary>Makes the visual of an item under m_anchor_widget; null when the item is not of this loader's kind.</summary>
	protected abstract WidgetTableScrollable create_widget_visual(ISortable data);

	protected virtual void Awake()
	{
		m_transform = transform;
		if (m_anchor_widget == null)
		{
			m_anchor_widget = m_transform;
		}
		m_default_ui_widget_height = m_widget != null ? m_widget.height : 0;
	}

	protected virtual void Update()
	{
		refresh_visibility();
		try_create_visuals();
	}
	#endregion

	#region Private
	private void refresh_visibility()
	{
		bool is_visible = m_widget != null ? m_widget.isVisible : gameObject.activeInHierarchy;
		if (is_visible == IsVisible)
		{
			return;
		}

		IsVisible = is_visible;
		if (on_loader_visibility_changed_event != null)
		{
			on_loader_visibility_changed_event(this, is_visible);
		}
	}

	private void try_create_visuals()
	{
		if (!IsVisible || Data == null || IsExpiring || m_widget_visuals != null || m_coroutine_create != null || !gameObject.activeInHierarchy)
		{
			return;
		}
		m_coroutine_create = StartCoroutine(create_coroutine());
	}

	private IEnumerator create_coroutine()
	{
		// One row a frame: let the table place the row before its visual is made.
		yield return null;

		ISortable data = Data;
		WidgetTableScrollable visuals = data != null ? create_widget_visual(data) : null;
		m_coroutine_create = null;
		if (visuals == null || data != Data || IsExpiring)
		{
			if (visuals != null)
			{
				visuals.return_to_pool();
			}
			yield break;
		}

		m_widget_visuals = visuals;
		if (m_widget != null)
		{
			int height = get_visuals_height(visuals);
			if (height > 0)
			{
				m_widget.height = height;
			}
		}

		if (on_loader_create_finished_event != null)
		{
			on_loader_create_finished_event(this);
		}
	}

	private IEnumerator expire_coroutine()
	{
		float start_time = Time.time;
		int start_height = m_widget != null ? m_widget.height : 0;
		while (m_expire_duration > 0.0f && Time.time - start_time < m_expire_duration)
		{
			float t = Mathf.Clamp01((Time.time - start_time) / m_expire_duration);
			if (m_widget != null)
			{
				m_widget.alpha = 1.0f - t;
				m_widget.height = Mathf.RoundToInt(Mathf.Lerp(start_height, 0.0f, t));
			}
			yield return null;
		}

		m_coroutine_expire = null;
		finish_expire();
	}

	private void finish_expire()
	{
		release_visuals();
		if (on_loader_expire_finished_event != null)
		{
			on_loader_expire_finished_event(this);
		}
	}

	private void stop_create()
	{
		if (m_coroutine_create != null)
		{
			StopCoroutine(m_coroutine_create);
			m_coroutine_create = null;
		}
	}

	private void release_visuals()
	{
		if (m_widget_visuals == null)
		{
			m_widget_visuals = null;
			return;
		}

		WidgetTableScrollable visuals = m_widget_visuals;
		m_widget_visuals = null;
		visuals.return_to_pool();
		if (m_widget != null)
		{
			m_widget.height = DefaultUIWidgetHeight;
		}
	}

	/// <summary>The visual's height: its own widget's, else the bounds of the widgets under it.</summary>
	private static int get_visuals_height(WidgetTableScrollable visuals)
	{
		UIWidget widget = visuals.GetComponent<UIWidget>();
		if (widget != null)
		{
			return widget.height;
		}
		return Mathf.RoundToInt(NGUIMath.CalculateRelativeWidgetBounds(visuals.transform).size.y);
	}
	#endregion
}
