/*
 * Shows one language option and reports clicks through a static event shared by every instance,
 * passing the option's SettingLanguage.
 */
using UnityEngine;
using System;

public class WidgetScrollableSettingLanguage : WidgetScrollable
{
	[SerializeField] UILabel m_label_language;
	
	private SettingLanguage m_data = null;

	/// <summary>
	/// Static, so handlers receive clicks from every row.
	/// </summary>
	public static Action<SettingLanguage> on_language_clicked_event = null;

	public override ISortable Data
	{
		get { return m_data; }
	}
	
	public override void populate(object data)
	{
		m_data = data as SettingLanguage;
		NGUITools.SetActive(gameObject, m_data != null);
		if (m_data == null) { return; }
		m_label_language.text = m_data.DisplayName;
	}
	
	public override void refresh()
	{
	}
	
	public void OnClick()
	{
		// Raised only when a handler is set; m_data is null if populate received nothing usable.
		if (on_language_clicked_event != null)
		{
			on_language_clicked_event(m_data);
		}
	}
}
