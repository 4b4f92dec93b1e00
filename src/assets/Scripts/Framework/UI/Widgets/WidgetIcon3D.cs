/*
 * Shows a given object as a child of this widget and spins it about the Y axis each frame.
 */
using UnityEngine;

public class WidgetIcon3D : MonoBehaviour
{
  [SerializeField] private float m_rotation_speed;

  private Transform m_transform;

  public float RotationSpeed
  {
    get { return m_rotation_speed; }
    set { m_rotation_speed = value; }
  }

  public void init(GameObject obj)
  {
    clear();

    if (obj == null)
    {
      return;
    }

    obj.transform.add_child_to_parent(m_transform);
    // Applies the root's layer to all of its children.
    NGUITools.SetLayer(obj, obj.layer);

    SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>();

    foreach (SpriteRenderer r in renderers)
    {
      // Example: with 3 renderers, each sorting order drops by 4.
      r.sortingOrder -= (renderers.Length + 1);
    }
  }

  public void clear()
  {
    if (m_transform == null)
    {
      m_transform = transform;
    }

    foreach (Transform t in m_transform)
    {
      Destroy(t.gameObject);
    }
  }

  private void Update()
  {
    if (m_transform != null && m_rotation_speed != 0.0F)
    {
      // Rotation is applied per frame and is not scaled by frame time.
      m_transform.Rotate(0, m_rotation_speed, 0);
    }
  }
}
