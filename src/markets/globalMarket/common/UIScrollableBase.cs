/*
 * Base for scroll lists built on an NGUI UIScrollView assigned in the inspector. Subclasses supply
 * the data list, widget lookup and scroll-to behaviour. The base passes drag events and dragging
 * state straight through from the scroll view, and setup caches the scroll view's transform and
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIScrollableBase : ResourceBase
{
	[SerializeField]
	protected UIScrollView m_scroll_view;

	protected UIPanel m_panel;

	protected Transform m_scroll_view_transform;

	/// <summary>
	/// Handlers are attached to the scroll view itself, so m_scroll_view must be assigned before
	/// anything subscribes.
	/// </summary>
	public event UIScrollView.OnDragNotification OnDragStarted
	{
		add
		{
			m_scroll_view.onDragStarted += value;
		}
		remove
		{
			m_scroll_view.onDragStarted -= value;
		}
	}

	public event UIScrollView.OnDragNotification OnStoppedMoving
	{
		add
		{
			m_scroll_view.onStoppedMoving += value;
		}
		remove
		{
			m_scroll_view.onStoppedMoving -= value;
		}
	}

	public bool IsDragging => m_scroll_view.isDragging;

	public abstract IList<ISortable> Data { get; }

	public abstract void scroll_to_data(ISortable data);

	public abstract IScrollable get_widget(ISortable data);

	public abstract IScrollable get_widget(int data_index);

	/// <summary>
	/// Must run before m_panel or m_scroll_view_transform are read; the grid override calls it
	/// first.
	/// </summary>
	public virtual void setup()
	{
		m_scroll_view_transform = m_scroll_view.transform;
		m_panel = m_scroll_view.GetComponent<UIPanel>();
	}

	/// <summary>
	/// Called after a widget transform is moved so each UIButtonOffset on it re-latches at the new
	/// position.
	/// </summary>
	protected static void latch_button_offset_position(Component component)
	{
		UIButtonOffset[] components = component.GetComponents<UIButtonOffset>();
		for (int i = 0; i < components.Length; i++)
		{
			components[i].latch_position();
		}
	}
}
