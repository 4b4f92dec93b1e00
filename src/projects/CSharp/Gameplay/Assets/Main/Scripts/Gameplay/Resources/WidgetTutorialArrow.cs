/*
 * Exposes this resource's Transform through a property that caches it on first read.
 */
using UnityEngine;

public class WidgetTutorialArrow : ResourceBase
{
	private Transform m_transform;

	public Transform Transform
	{
		get
		{
			if (m_transform == null)
			{
				m_transform = transform;
			}

			return m_transform;
		}
	}
}
