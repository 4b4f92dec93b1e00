/*
 * Every frame copies the local position of a transform, looked up once in Awake from UIManager by
 * m_type, onto this object.
 */
using UnityEngine;

public class TweenReferencePosition : MonoBehaviour
{
	[SerializeField]
	private TweenReferencePositionType m_type;

	private Transform m_target;
	private Transform m_transform;

	void Awake()
	{
		m_target = UIManager.Instance.get_tween_reference_target(m_type);
		m_transform = transform;
	}

	void Update()
	{
		m_transform.localPosition = m_target.localPosition;
	}
}
