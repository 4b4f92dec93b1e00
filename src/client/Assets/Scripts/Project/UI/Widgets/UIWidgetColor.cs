/*
 * Tints a whole hierarchy by this widget's color. Awake records each child widget's color and each
 * label's effect color. OnUpdate multiplies those stored values by the current color whenever it
 * changes, so a TweenColor on this object fades every child together.
 */
using UnityEngine;

public class UIWidgetColor : UIWidget
{
    private UIWidget[] m_widgets;
    private UILabel[] m_labels;
    private Color[] m_colors_original;
    private Color[] m_effect_colors_original;
    private TweenColor m_tween;
    private Color m_color_current = Color.white;

    public void play_tween(bool forward)
    {
        UIHelper.play_tween(m_tween, forward);
    }

    public void reset_tween()
    {
        UIHelper.stop_tween_and_reset(m_tween);
    }

    /// <summary>
    /// Replaces the stored base color so later tints multiply the new value; a widget not in the
    /// hierarchy is ignored. The new color appears only on the next color change.
    /// </summary>
    public void set_original_color(UIWidget widget, Color color)
    {
        for (int index = 0; index < m_widgets.Length; ++index)
        {
            // compare with == to handle unity null
            if (widget == m_widgets[index])
            {
                m_colors_original[index] = color;
                break;
            }
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        Color color_new = color;
        // Returns early while the color is unchanged, so children are not rewritten every frame.
        if (color_new == m_color_current)
            return;

        m_color_current = color_new;

        for (int index = 0; index < m_widgets.Length; ++index)
        {
            // This widget is skipped because its own color drives the tint. Original (1,0,0,1)
            // times color (0.5,0.5,0.5,1) gives (0.5,0,0,1).
            if (m_widgets[index] == this)
                continue;
            m_widgets[index].color = m_colors_original[index] * m_color_current;
        }

        for (int index = 0; index < m_labels.Length; ++index)
        {
            m_labels[index].effectColor = m_effect_colors_original[index] * m_color_current;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        m_tween = GetComponent<TweenColor>();
        // Inactive children are included, and the result contains this widget itself, hence the
        // skip in OnUpdate.
        m_widgets = gameObject.GetComponentsInChildren<UIWidget>(true);
        m_labels = gameObject.GetComponentsInChildren<UILabel>(true);
        m_colors_original = new Color[m_widgets.Length];
        m_effect_colors_original = new Color[m_labels.Length];
        m_color_current = color;
        for (int widget_index = 0; widget_index < m_widgets.Length; ++widget_index)
        {
            m_colors_original[widget_index] = m_widgets[widget_index].color;
        }

        for (int widget_index = 0; widget_index < m_labels.Length; ++widget_index)
        {
            m_effect_colors_original[widget_index] = m_labels[widget_index].effectColor;
        }
    }
}
