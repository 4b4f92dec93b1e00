using UnityEngine;

/// <summary>
/// Keeps its object at the world position of Target (a widget following something that moves or scrolls).
/// </summary>
public class PositionUpdater : MonoBehaviour
{
	#region Fields
	[SerializeField] private Transform m_target;

	private Transform m_transform;
	#endregion

	#region Properties
	public Transform Target
	{
		get
		{
			return m_target;
		}
		set
		{
			m_target = value;
			update_position();
		}
	}
	#endregion

	#region Private
	private void update_position()
	{
		if (m_target == null)
		{
			return;
		}

		if (m_transform == null)
		{
			m_transform = transform;
		}

		if (m_transform.position != m_target.position)
		{
			m_transform.position = m_target.position;
		}
	}

	private void LateUpdate()
	{
		update_position();
	}
	#endregion
}
