/*
 * Shows a text tooltip at an anchor and hides it again, either on request or after a delay. show
 * marks it as showing, activates it, plays its tweens forward, moves it to the anchor's screen
 * position and schedules dismiss. dismiss plays the tweens backward. Only when they finish does it
 * deactivate the object, raise the static dismiss event and clear Anchor.
 */
using System;
using UnityEngine;

public abstract class TooltipBase : ResourceBase
{
    public const float DISMISS_DELAY = 6f;
    
    public static event Action<TooltipBase> on_tooltip_dismiss_event;
    
    public TooltipAnchor Anchor { get; private set; }
    public bool IsShowing { get; private set; }
    public string Text { get { return m_label.text; } }
    
    [SerializeField] private UILabel m_label = null;

    private Transform m_transform;
    private UITweener[] m_tweens;

    public void show(string text, TooltipAnchor anchor, float dismiss_delay = DISMISS_DELAY)
    {
        IsShowing = true;
        Anchor = anchor;
        NGUITools.SetActive(this, true);
        UIHelper.play_tweens(m_tweens, true, true);

        var position = anchor.ScreenPosition;
        // Keeps the tooltip's own depth, so only x and y follow the anchor.
        position.z = m_transform.position.z;
        m_transform.position = position;

        if (m_label != null)
        {
            m_label.text = text;
        }

        // A delay of zero or less, such as -1, leaves the tooltip up until dismiss is called.
        if (dismiss_delay > 0f)
        {
            GameHelper.wait_to_call(this, dismiss, dismiss_delay, false);
        }
    }

    public void dismiss()
    {
        IsShowing = false;
        var tween = UIHelper.play_tweens(m_tweens, false, false);
        
        if (tween != null)
        {
            // Waits the tween's delay plus duration, e.g. 0.1 + 0.3 = 0.4 seconds, before the
            // tooltip is deactivated.
            GameHelper.wait_to_call(this, on_dismiss_complete, tween.delay + tween.duration, false);
        }
        else
        {
            on_dismiss_complete();
        }
    }

    private void on_dismiss_complete()
    {
        NGUITools.SetActive(this, false);
        
        if (on_tooltip_dismiss_event != null)
        {
            on_tooltip_dismiss_event(this);
        }
        
        // Cleared only after the event, so listeners can still read Anchor.
        Anchor = null;
    }

    private void Awake()
    {
        m_transform = transform;
        m_tweens = GetComponentsInChildren<UITweener>();
    }
}
