/*
 * Exposes a tooltip's inspector-set placement and type, plus the screen position of the transform
 * cached in Awake.
 */
using UnityEngine;

public class TooltipAnchor : MonoBehaviour
{
    public TooltipPlacement Placement { get { return m_placement; } }
    /// <summary>
    /// Reads the transform cached in Awake, so this property must not be read before Awake has run.
    /// </summary>
    public Vector3 ScreenPosition { get { return m_transform.screen_position(); } }
    public TooltipType TooltipType { get { return m_tooltip_type; } }

    [SerializeField] private TooltipPlacement m_placement;
    [SerializeField] private TooltipType m_tooltip_type;
    private Transform m_transform;

    private void Awake()
    {
        m_transform = transform;
    }
}
