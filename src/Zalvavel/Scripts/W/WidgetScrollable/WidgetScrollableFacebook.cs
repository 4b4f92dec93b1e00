/*
 * Shows one selectable entry as a toggle plus message text, keeping the toggle and
 * WidgetData.IsSelected in step in both directions. refresh pushes the stored flag onto the
 * toggle, and on_widget_toggle copies a user change back into the data.
 */
using UnityEngine;
using System.Collections;

public class WidgetScrollableFacebook : WidgetScrollable
{
	private const string AGREEMENT = "Agreement";
	private const string KEY_ACCEPT = "PHRASE_ACCEPT";
	private const string KEY_REQUEST = "PHRASE_REQUEST";
	private const string KEY_SEND = "PHRASE_SEND";

	[SerializeField] UIToggle m_toggle;
	[SerializeField] UILabel m_lable_message;
	[SerializeField] UITexture m_texture_portrait;
	[SerializeField] WidgetPlayerResourceChangeData m_widget_player_resource;

	private WidgetData m_data = null;

	public class WidgetData : ISortable
	{
		private string m_message = string.Empty;
		
		public PlayerResourceChangeData PlayerResource { get; private set; }
		public int SortWeight { get; private set; }
		public bool IsSelected { get; set; }
		
		public WidgetData()
		{
		}
		
		public string DisplayName
		{
			get { return string.Empty; }
		}
	
		public string ObjectName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// The message label reads its text from here, so ToString returns the stored message.
		/// </summary>
		public override string ToString()
		{
			return m_message;
		}

		private void build_player_resource(PlayerResourceType player_resource_type = PlayerResourceType.Invalid)
		{
		}
		
		private void compute_sort_weight()
		{
		}
	}

	public override ISortable Data
	{
		get { return m_data; }
	}
	
	public bool IsSelected
	{
		get { return m_toggle.value; }
		// Writes the data first, then the toggle, so both agree afterward.
		set { m_data.IsSelected = value; m_toggle.value = value; }
	}
	
	public override void populate(object data)
	{
		// Input of any other type casts to null and hides the widget.
		m_data = data as WidgetData;
		if (m_data == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		refresh();
	}

	public override void refresh()
	{
		if (m_data == null)
		{
			return;
		}

		m_lable_message.text = m_data.ToString();
		IsSelected = m_data.IsSelected;
	}

	public void on_widget_toggle()
	{
		// Needs populate to have set m_data before the toggle fires.
		m_data.IsSelected = m_toggle.value;
	}

	private IEnumerator picture_coroutine()
	{
		yield break;
	}
}
