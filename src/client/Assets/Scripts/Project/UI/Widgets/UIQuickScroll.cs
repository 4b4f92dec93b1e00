/*
 * Runs the quick-scroll buttons for a scrollable list. Each frame, the top or bottom button fades
 * in while the user interacts and that end's item is not visible, and both fade out after an idle
 * period. Clicking a button scrolls the list to its first or last item and plays the scroll-bar
 * tween forward until the list reports it stopped moving.
 */
using UnityEngine;

public class UIQuickScroll : MonoBehaviour
{
    /// <summary>
    /// Seconds after the last drag or button press before both buttons fade out.
    /// </summary>
    public const float IDLE_THRESHOLD = 3.0f;
    public const float FADE_SECONDS = 0.01f;
    /// <summary>
    /// FADE_HERTZ is 100 alpha per second. At 60 fps one frame adds about 1.67, which the clamp
    /// limits to 1, so a fade completes in about a frame.
    /// </summary>
    public const float FADE_HERTZ = 1.0f / FADE_SECONDS;

    [SerializeField] private UIScrollableBase m_scrollable_base;
    [SerializeField] private UITweener m_tween_scroll_bar;
    [SerializeField] private UIWidget m_widget_alpha_top;
    [SerializeField] private UIWidget m_widget_alpha_bottom;

    private UIButton m_button_top;
    private UIButton m_button_bottom;
    /// <summary>
    /// Starting at -IDLE_THRESHOLD makes time_passed equal the threshold at time 0, which is not
    /// below it, so the buttons begin hidden.
    /// </summary>
    private float m_last_interaction_time = -IDLE_THRESHOLD;

    public void on_quick_scroll_top_click()
    {
        var data = m_scrollable_base.Data;
        if (data != null && data.Count > 0)
        {
            m_scrollable_base.scroll_to_data(data[0]);
            UIHelper.play_tween(m_tween_scroll_bar, true);
            // The tween is reversed in on_stopped_scrolling, which removes this handler when
            // movement ends.
            m_scrollable_base.OnStoppedMoving += on_stopped_scrolling;
        }
    }

    public void on_quick_scroll_bottom_click()
    {
        var data = m_scrollable_base.Data;
        if (data != null && data.Count > 0)
        {
            m_scrollable_base.scroll_to_data(data[data.Count - 1]);
            UIHelper.play_tween(m_tween_scroll_bar, true);
            m_scrollable_base.OnStoppedMoving += on_stopped_scrolling;
        }
    }

    private void on_stopped_scrolling()
    {
        m_scrollable_base.OnStoppedMoving -= on_stopped_scrolling;
        UIHelper.play_tween(m_tween_scroll_bar, false);
    }

    private void refresh_quick_scroll_buttons()
    {
        var data = m_scrollable_base.Data;
        // A null or empty list keeps both buttons fully transparent.
        bool has_enough_data = data != null && data.Count >= 1;
        if (!has_enough_data)
        {
            m_widget_alpha_top.alpha = m_widget_alpha_bottom.alpha = 0.0f;
        }
        else
        {
            if (m_scrollable_base.IsDragging
                || m_button_top.state == UIButtonColor.State.Pressed
                || m_button_bottom.state == UIButtonColor.State.Pressed)
            {
                // Dragging or holding either button restarts the idle clock.
                m_last_interaction_time = Time.unscaledTime;
            }
            float time_passed = Time.unscaledTime - m_last_interaction_time;
            bool is_interacting = time_passed < IDLE_THRESHOLD;
            float amt = Time.deltaTime * FADE_HERTZ;
            float top_delta = -amt;
            float bottom_delta = -amt;

            if (is_interacting)
            {
                // The top button fades in when the first item's widget is missing, is not an
                // IQuickScrollable, or is not visible. The bottom button follows the same rule for
                // the last item.
                IQuickScrollable quick_scrollable_top = m_scrollable_base.get_widget(0) as IQuickScrollable;
                if (quick_scrollable_top == null || !quick_scrollable_top.IsVisible)
                {
                    top_delta = amt;
                }
                IQuickScrollable quick_scrollable_bottom = m_scrollable_base.get_widget(data.Count - 1) as IQuickScrollable;
                if (quick_scrollable_bottom == null || !quick_scrollable_bottom.IsVisible)
                {
                    bottom_delta = amt;
                }
            }
            // Clamped so repeated fading stays within 0 to 1.
            m_widget_alpha_top.alpha = Mathf.Clamp01(m_widget_alpha_top.alpha + top_delta);
            m_widget_alpha_bottom.alpha = Mathf.Clamp01(m_widget_alpha_bottom.alpha + bottom_delta);
        }
    }

    private void OnDisable()
    {
        // Resetting alpha means a re-enabled list starts with the buttons hidden, not at their
        // last opacity.
        m_widget_alpha_top.alpha = 0.0f;
        m_widget_alpha_bottom.alpha = 0.0f;
    }

    private void Update()
    {
        refresh_quick_scroll_buttons();
    }

    private void Awake()
    {
        // The buttons are found under the alpha widgets, so each button's pressed state can count
        // as interaction.
        m_button_top = m_widget_alpha_top.GetComponentInChildren<UIButton>();
        m_button_bottom = m_widget_alpha_bottom.GetComponentInChildren<UIButton>();
    }
}
