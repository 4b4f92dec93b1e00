using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The project's popup list (a fork of NGUI's UIPopupList) used by the debug menu: a click opens a drop-down list of
/// the items, one label each; pressing an item makes it the value, which runs onChange, and closes the list.
/// </summary>
public class GCPopupList : MonoBehaviour
{
	#region Types
	/// <summary>One item's label in the open drop-down list: a press on it selects the item.</summary>
	private class GCPopupListItem : MonoBehaviour
	{
		public GCPopupList PopupList;
		public string Text;

		private void OnPress(bool is_pressed)
		{
			if (is_pressed && PopupList != null)
			{
				PopupList.select_item(Text);
			}
		}
	}
	#endregion

	#region Fields
	/// <summary>The entries of the list, in order.</summary>
	public List<string> items = new List<string>();

	/// <summary>Run when an item becomes the value.</summary>
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private UIAtlas m_atlas;
	[SerializeField] private string m_background_sprite = string.Empty;
	[SerializeField] private int m_font_size = 16;
	[SerializeField] private Vector2 m_padding = new Vector2(4.0f, 4.0f);
	[SerializeField] private int m_depth = 100;

	private string m_value;
	private GameObject m_drop_down_list;
	private UISprite m_background;
	private readonly List<UILabel> m_labels = new List<UILabel>();
	#endregion

	#region Properties
	/// <summary>The selected item. Setting an item (not null) that differs from the current one runs onChange.</summary>
	public string value
	{
		get
		{
			return m_value;
		}
		set
		{
			if (m_value == value)
			{
				return;
			}
			m_value = value;
			if (m_value != null)
			{
				EventDelegate.Execute(onChange);
			}
		}
	}

	public bool isOpen
	{
		get { return m_drop_down_list != null; }
	}

	/// <summary>The open drop-down list (its children are the item labels); null while closed.</summary>
	public GameObject DropDownList
	{
		get { return m_drop_down_list; }
	}

	/// <summary>The width of the drop-down list's background (0 while closed).</summary>
	public float background_width
	{
		get { return m_background != null ? m_background.width : 0.0f; }
	}
	#endregion

	#region Public
	/// <summary>Opens the drop-down list of the items, or closes it when open.</summary>
	public void OnClick()
	{
		if (isOpen)
		{
			Close();
		}
		else
		{
			open();
		}
	}

	public void Close()
	{
		if (m_drop_down_list == null)
		{
			return;
		}

		GameObject drop_down_list = m_drop_down_list;
		m_drop_down_list = null;
		m_background = null;
		m_labels.Clear();
		drop_down_list.SetActive(false);
		Destroy(drop_down_list);
	}

	/// <summary>The world position of the label of the item at index in the open list (the list's own position while closed).</summary>
	public Vector3 get_label_position(int index)
	{
		if (m_labels.Count == 0)
		{
			return transform.position;
		}
		return m_labels[Mathf.Clamp(index, 0, m_labels.Count - 1)].transform.position;
	}

	/// <summary>Selects an item of the open list, as pressing its label does, and closes the list.</summary>
	public void select_item(string item)
	{
		if (!isOpen || !items.Contains(item))
		{
			return;
		}

		Close();
		value = item;
	}
	#endregion

	#region Private
	private void open()
	{
		m_drop_down_list = new GameObject("Drop-down List");
		Transform list_transform = m_drop_down_list.transform;
		list_transform.SetParent(transform, false);

		m_background = m_drop_down_list.AddComponent<UISprite>();
		m_background.atlas = m_atlas;
		m_background.spriteName = m_background_sprite;
		m_background.pivot = UIWidget.Pivot.TopLeft;
		m_background.depth = m_depth;

		float line_height = m_font_size + m_padding.y;
		int widest = 0;
		for (int i = 0; i < items.Count; ++i)
		{
			GameObject item_object = new GameObject(items[i]);
			item_object.transform.SetParent(list_transform, false);
			item_object.transform.localPosition = new Vector3(m_padding.x, -(m_padding.y + i * line_height), 0.0f);

			UILabel label = item_object.AddComponent<UILabel>();
			label.pivot = UIWidget.Pivot.TopLeft;
			label.depth = m_depth + 1;
			label.text = items[i];
			label.height = m_font_size;
			label.width = Mathf.Max(label.minWidth, Mathf.CeilToInt(items[i].Length * m_font_size * 0.5f));
			widest = Mathf.Max(widest, label.width);
			m_labels.Add(label);
			NGUITools.AddWidgetCollider(item_object);

			GCPopupListItem item = item_object.AddComponent<GCPopupListItem>();
			item.PopupList = this;
			item.Text = items[i];
		}

		m_background.width = Mathf.CeilToInt(widest + m_padding.x * 2.0f);
		m_background.height = Mathf.CeilToInt(items.Count * line_height + m_padding.y);
	}

	private void OnDisable()
	{
		Close();
	}
	#endregion
}
