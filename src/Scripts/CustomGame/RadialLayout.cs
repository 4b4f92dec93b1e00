/*
 * Editor tool that arranges children in a circle. It keeps only the first child, clones it, and
 * gives each child a prefixed name, a reset transform and a rotation step around z.
 */
using System;
using UnityEngine;

public class RadialLayout : MonoBehaviour
{
    [SerializeField, Range(4,90)] private int m_count;
    [SerializeField] private string m_prefix;
    [SerializeField] private string m_collision_layer;
    [SerializeField] private bool m_clockwise;
    private Transform m_transform;

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void editor_refresh()
    {
        if (m_transform == null)
        {
            m_transform = this.transform;
        }

        // Always deletes child index 1, so every child except the first is removed.
        for (int i = m_transform.childCount - 1, count = 1; i >= count; i--)
        {
            GameObject.DestroyImmediate(m_transform.GetChild(count).gameObject);
        }

        // Clones the first child m_count - 1 times through GameHelper.clone. The next loop then
        // reads children 0 to m_count - 1.
        for(int i = 1; i < m_count; i++)
        {
            Transform child = GameHelper.clone(m_transform.GetChild(0));
        }

        for (int i = 0; i < m_count; i++)
        {
            Transform child = m_transform.GetChild(i).transform;
            child.name = m_prefix + i.ToString("00");
            child.localPosition = Vector3.zero;
            child.localScale = Vector3.one;
            child.rotation = Quaternion.identity;
            // The step is 360 divided by childCount, reversed when clockwise. With 4 children,
            // child 1 gets 90 degrees, or -90 when clockwise.
            child.Rotate(0, 0, ((i * 360f / m_transform.childCount) * (m_clockwise ? -1 : 1)));
            if (!string.IsNullOrEmpty(m_collision_layer))
            {
                Collider collider = child.GetComponentInChildren<Collider>();
                if (collider != null)
                {
                    collider.gameObject.layer = LayerMask.NameToLayer(m_collision_layer); // Ensure any collisions are still on the correct layer.
                }
            }
        }
    }
}
