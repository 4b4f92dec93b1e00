/*
 * Runs a three-state toggle: true shows the active sprite, false shows the inactive sprite, and
 * null hides both and plays the tween in reverse. A click flips the state to false when it is true
 * and to true otherwise, then runs the configured change delegates with Current pointing at this
 * toggle.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIToggleTriState : UIWidgetContainer
{
    /// <summary>
    /// Non-null only while change delegates run, so handlers can tell which toggle fired.
    /// </summary>
    public static UIToggleTriState Current { get; private set; }

    [SerializeField] private UIWidget m_sprite_active;
    [SerializeField] private UIWidget m_sprite_inactive;
    [SerializeField] private UITweener m_tween;
    [SerializeField] private List<EventDelegate> m_on_change_events = new List<EventDelegate>();

    private bool? m_is_active;

    public List<EventDelegate> OnChangeEvents { get { return m_on_change_events; } }

    public bool? State
    {
        get { return m_is_active; }
        set { set(value); }
    }

    public bool IsColliderEnabled
    {
        get
        {
            Collider _3d = GetComponent<Collider>();
            if (_3d != null)
                return _3d.enabled;

            Collider2D _2d = GetComponent<Collider2D>();
            if (_2d != null)
                return _2d.enabled;

            return false;
        }
    }

    private void OnClick()
    {
        if (enabled == false
            || IsColliderEnabled == false
            || UICamera.currentTouchID == -2)
            return;

        // State != true maps true to false, and both false and null to true.
        State = State != true;

        // If a delegate triggers another click, that click still changes state, but it does not
        // run delegates again.
        if (Current == null)
        {
            Current = this;

            if (EventDelegate.IsValid(m_on_change_events))
                EventDelegate.Execute(m_on_change_events);

            Current = null;
        }
    }

    public void set(bool? state)
    {
        // A change is skipped only when both states have equal values. Setting null while already
        // null still hides both sprites and plays the tween backward.
        bool is_same_state = (m_is_active.HasValue
                              && m_is_active.Value == state.GetValueOrDefault()
                              && state.HasValue);
        if (is_same_state)
            return;

        var previous_state = m_is_active;
        m_is_active = state;

        if (m_is_active.HasValue)
        {
            // The forward tween plays only when leaving the null state, not when switching between
            // true and false.
            if (previous_state.HasValue == false)
                UIHelper.play_tween(m_tween, true);

            NGUITools.SetActive(m_sprite_active, m_is_active.Value);
            NGUITools.SetActive(m_sprite_inactive, !m_is_active.Value);
        }
        else
        {
            NGUITools.SetActive(m_sprite_active, false);
            NGUITools.SetActive(m_sprite_inactive, false);
            UIHelper.play_tween(m_tween, false);
        }
    }
}
