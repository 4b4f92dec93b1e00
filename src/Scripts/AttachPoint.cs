/*
 * Holds a mount point as a local offset and rotation relative to a transform, and parents other
 * objects onto it. The transform comes from the constructor or, for serialized instances, from a
 * lookup under a root by path. Position, Rotation and attach all read it through the Transform
 * property. Without a transform, Position and Rotation fall back to the stored local values and
 * attach does nothing.
 */
using UnityEngine;

[System.Serializable]
public class AttachPoint
{
	[SerializeField] private AttachPointType m_attach_point_type = AttachPointType.Invalid;
	[SerializeField] private string m_path = null;
	[SerializeField] private Vector3 m_local_position = Vector3.zero;
	[SerializeField] private Quaternion m_local_rotation = Quaternion.identity;
	[SerializeField] private Transform m_root = null;
	private Transform m_transform;

	public AttachPoint(AttachPointType attach_point_type, Transform transform)
	{
		m_attach_point_type = attach_point_type;
		m_transform = transform;
	}

	public AttachPointType AttachPointType { get { return m_attach_point_type; } }

	// for runtime
	public Transform Transform
	{
		get
		{
			// root and path are related to editor setup and will not exist in built game
			if (m_root != null && m_transform == null && !string.IsNullOrEmpty(m_path))
			{
				// The lookup runs only while nothing is cached, so later reads skip it once Find
				// succeeds; a failed Find leaves the transform null and is retried on the next
				// read.
				m_transform = m_root.Find(m_path);
			}

			return m_transform;
		}
	}

	public Vector3 LocalPosition
	{
		get { return m_local_position; }
		set { m_local_position = value; }
	}

	public Quaternion LocalRotation
	{
		get { return m_local_rotation; }
		set { m_local_rotation = value; }
	}

	public Vector3 Position
	{
		// For example, a transform at (1, 0, 0) with no rotation and unit scale, and an offset of
		// (0, 2, 0), gives (1, 2, 0).
		get { return Transform != null ? Transform.TransformPoint(m_local_position) : m_local_position; }
	}

	public Quaternion Rotation
	{
		get
		{
			Quaternion parent = Transform != null ? Transform.rotation : Quaternion.identity;
			Quaternion transformed = parent * m_local_rotation;

			return transformed;
		}
	}

	public void attach(Transform transform)
	{
		if (transform == null || Transform == null)
		{
			return;
		}

		// The parent is set first so the local values that follow are taken relative to this
		// point's transform.
		transform.parent = Transform;
		transform.localPosition = m_local_position;
		transform.localRotation = m_local_rotation;
	}

	public void attach(GameObject game_object)
	{
		if (game_object == null)
		{
			return;
		}

		attach(game_object.transform);
	}

	public void attach(MonoBehaviour behaviour)
	{
		if (behaviour == null)
		{
			return;
		}

		attach(behaviour.transform);
	}
}
