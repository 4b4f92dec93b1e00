/*
 * A button that fires separate press, release and drag-out event lists instead of a click. A
 * release fires only if the press was accepted and the pointer did not drag out. Disabling the
 * button while such a press is held also fires the release events.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIButtonHold : UIButton
{
	[SerializeField]
	List<EventDelegate> m_on_press_events = new List<EventDelegate>();
	[SerializeField]
	List<EventDelegate> m_on_release_events = new List<EventDelegate>();
	[SerializeField]
	List<EventDelegate> m_on_drag_out_events = new List<EventDelegate>();

	bool m_has_dragged_out = false;
	bool m_has_been_pressed = false;

	public List<EventDelegate> OnPressEvents
	{
		get
		{
			return m_on_press_events;
		}
	}

	public List<EventDelegate> OnReleaseEvents
	{
		get
		{
			return m_on_release_events;
		}
	}

	public List<EventDelegate> OnDragOutEvents
	{
		get
		{
			return m_on_drag_out_events;
		}
	}

	protected override void OnClick()
	{
		// intentionally does nothing since this button uses OnPress.
	}

	protected override void OnPress(bool is_pressed)
	{
		base.OnPress(is_pressed);

		// The press is ignored while UIButton.current is set, as it is while execute_delegates
		// runs, and while the button is disabled.
		if (UIButton.current != null || !isEnabled)
		{
			return;
		}
		else if (is_pressed)
		{
			if (IsAvailable)
			{
				m_has_been_pressed = true;
				m_has_dragged_out = false;
				execute_delegates(m_on_press_events);
			}
			else
			{
				// An unavailable button plays its unavailable tweens and fires onUnavailableClick
				// instead of the press events.
				NGUITools.play_tweens(unavailableTweens, true, true);
				execute_delegates(onUnavailableClick);
			}
		}
		else if (m_has_been_pressed && !m_has_dragged_out)
		{
			m_has_been_pressed = false;
			execute_delegates(m_on_release_events);
		}
	}

	protected override void OnDragOut()
	{
		if (m_has_been_pressed)
		{
			m_has_dragged_out = true;
			execute_delegates(m_on_drag_out_events);
		}

		base.OnDragOut();
	}

	protected override void OnDisable()
	{
		if (m_has_been_pressed && !m_has_dragged_out)
		{
			execute_delegates(m_on_release_events);
		}

		m_has_dragged_out = false;
		m_has_been_pressed = false;
		base.OnDisable();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		m_has_dragged_out = false;
		m_has_been_pressed = false;
	}

	private void execute_delegates(List<EventDelegate> events)
	{
		// UIButton.current is this button only while the delegates run.
		current = this;
		EventDelegate.Execute(events);
		current = null;
	}
}
