/*
 * In Awake, sets each listed component's enabled property, found by reflection, to whether the
 * application is playing; types without it are skipped.
 */
using System.Reflection;

using UnityEngine;

public class ConditionalEnabler : MonoBehaviour
{
	[SerializeField] private Component[] m_disable_in_edit_mode = null;

	void Awake()
	{
		if (m_disable_in_edit_mode == null)
		{
			return;
		}

		for (int i = m_disable_in_edit_mode.Length, ic = 0; ic < i; ++ic)
		{
			Component component = m_disable_in_edit_mode[ic];
			PropertyInfo property_info = component.GetType().GetProperty("enabled");

			if (property_info != null)
			{
				property_info.SetValue(component, Application.isPlaying, /*index*/ null);
			}
		}
	}
}
