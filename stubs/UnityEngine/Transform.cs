// Stand-in for Unity's Transform: the parent and children of a GameObject, its local position, rotation and scale, and their world values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		private Transform m_parent;
		private readonly List<Transform> m_children = new List<Transform>();
		private Vector3 m_local_position = new Vector3(0f, 0f, 0f);
		private Quaternion m_local_rotation = Quaternion.identity;
		private Vector3 m_local_scale = new Vector3(1f, 1f, 1f);

		public bool hasChanged { get; set; } = true;

		#region Hierarchy
		public Transform parent
		{
			get { return m_parent == null || m_parent.m_destroyed ? null : m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform new_parent, bool worldPositionStays)
		{
			if (ReferenceEquals(new_parent, m_parent))
				return;
			Vector3 world_position = position;
			Quaternion world_rotation = rotation;
			m_parent?.m_children.Remove(this);
			m_parent = new_parent;
			new_parent?.m_children.Add(this);
			// Only world position and rotation are kept here, whereas Unity's SetParent with
			// worldPositionStays true also changes the local scale so the world scale stays the
			// same.
			if (worldPositionStays)
			{
				position = world_position;
				rotation = world_rotation;
			}
			hasChanged = true;
			if (gameObject != null && !gameObject.m_destroyed)
				gameObject.refresh_active_state();
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public int GetSiblingIndex()
		{
			// A transform without a parent gives 0 in this stub, where Unity gives its index among
			// the scene's root objects.
			return m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// Without a parent this stub does nothing, whereas Unity reorders the object among the
			// scene's root objects.
			if (m_parent == null)
				return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public bool IsChildOf(Transform ancestor)
		{
			for (Transform node = this; node != null; node = node.parent)
			{
				if (node == ancestor)
					return true;
			}
			return false;
		}

		/// <summary>The child found by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string path)
		{
			Transform node = this;
			foreach (string part in path.Split('/'))
			{
				node = node.m_children.Find(child => child.name == part);
				if (node == null)
					return null;
			}
			return node;
		}

		public IEnumerator GetEnumerator()
		{
			return children_snapshot().GetEnumerator();
		}

		internal Transform[] children_snapshot()
		{
			return m_children.ToArray();
		}
		#endregion

		#region Local values
		public Vector3 localPosition
		{
			get { return m_local_position; }
			set { m_local_position = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_local_rotation; }
			set { m_local_rotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_local_scale; }
			set { m_local_scale = value; hasChanged = true; }
		}

		internal void copy_locals_from(Transform other)
		{
			m_local_position = other.m_local_position;
			m_local_rotation = other.m_local_rotation;
			m_local_scale = other.m_local_scale;
		}
		#endregion

		#region World values
		public Vector3 position
		{
			get { return parent == null ? m_local_position : parent.TransformPoint(m_local_position); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? m_local_rotation : parent.rotation * m_local_rotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parent == null ? m_local_scale : scale(parent.lossyScale, m_local_scale); }
		}

		public Vector3 forward
		{
			get { return rotation * new Vector3(0f, 0f, 1f); }
		}

		public void SetPositionAndRotation(Vector3 new_position, Quaternion new_rotation)
		{
			position = new_position;
			rotation = new_rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = m_local_rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.World)
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			else
				localRotation = m_local_rotation * Quaternion.AngleAxis(angle, axis);
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 local = m_local_position + m_local_rotation * scale(m_local_scale, point);
			return parent == null ? local : parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = parent == null ? point : parent.InverseTransformPoint(point);
			return unscale(Quaternion.Inverse(m_local_rotation) * (local - m_local_position));
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 local = parent == null ? vector : parent.InverseTransformVector(vector);
			return unscale(Quaternion.Inverse(m_local_rotation) * local);
		}

		private static Vector3 scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		private Vector3 unscale(Vector3 v)
		{
			return new Vector3(divide(v.x, m_local_scale.x), divide(v.y, m_local_scale.y), divide(v.z, m_local_scale.z));
		}

		private static float divide(float value, float by)
		{
			return by == 0f ? 0f : value / by;
		}
		#endregion
	}
}
