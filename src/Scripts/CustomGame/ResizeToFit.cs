/*
 * Resizes this object's UIRect to the widget bounds of the object raising on_resize_event, plus
 * padding on each side. Example: bounds 0,0 to 100,50 with padding 10 give x -10, y -10, width 120
 * and height 70.
 */
using UnityEngine;

public class ResizeToFit : MonoBehaviour
{
    [SerializeField] private float m_pad_left;
    [SerializeField] private float m_pad_top;
    [SerializeField] private float m_pad_right;
    [SerializeField] private float m_pad_bottom;
    [SerializeField] private GameObject m_source;
    private ITriggerResize m_trigger_resize;
    private UIRect m_target;

    private void Awake()
    {
        m_trigger_resize = m_source.GetComponent<ITriggerResize>();
        m_trigger_resize.on_resize_event += on_resize_listener;
        m_target = this.GetComponent<UIRect>();
    }

    private void OnDestroy()
    {
        m_trigger_resize.on_resize_event -= on_resize_listener;
    }

    public void on_resize_listener(Transform source)
    {
        // Bounds are taken relative to the target's parent, so the values match the target's own
        // coordinate space.
        Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(m_target.transform.parent, source.transform);
        float x = bound.min.x - m_pad_left;
        float y = bound.min.y - m_pad_bottom;
        float width = bound.max.x - bound.min.x + m_pad_left + m_pad_right;
        float height = bound.max.y - bound.min.y + m_pad_top + m_pad_bottom;

        m_target.SetRect(x, y, width, height);
    }
}
