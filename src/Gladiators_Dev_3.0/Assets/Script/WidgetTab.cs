using System;
using UnityEngine;

/// <summary>
/// A tab button of a screen's tab bar: shows its label, looks selected while it is the current tab, and calls
/// back when clicked.
/// </summary>
public class WidgetTab : MonoBehaviour
{
	#region Fields
	[SerializeField] private UILabel m_label;
	[SerializeField] private GameObject m_display_current;
	[SerializeField] private GameObject m_display_not_current;

	private Action m_on_click;
	private bool m_is_current;
	#endregion

	#region Public
	/// <summary>Sets the tab's label and what a click on it does.</summary>
	public void populate(string label, Action on_click)
	{
		if (m_label != null)
		{
			m_label.text = label;
		}
		m_on_click = on_click;
	}

	/// <summary>Shows the tab as the current one or not.</summary>
	public void set_current(bool is_current)
	{
		m_is_current = is_current;
		NGUITools.SetActive(m_display_current, is_current);
		NGUITools.SetActive(m_display_not_current, !is_current);
	}

	/// <summary>The tab's button: switches to it unless it is already the current one.</summary>
	public void on_click()
	{
		if (m_is_current || m_on_click == null)
		{
			return;
		}
		m_on_click();
	}
	#endregion

	#region Private
	private void OnClick()
	{
		on_click();
	}
	#endregion
}
