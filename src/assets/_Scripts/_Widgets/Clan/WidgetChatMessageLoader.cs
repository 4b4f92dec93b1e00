/*
 * Creates a chat row for a ChatMessageBase. ChatManager maps the message type to a resource, which
 * ResourceManager creates under the anchor; the row is then activated and populated. Any other
 * item returns null.
 */
using UnityEngine;

public class WidgetChatMessageLoader : WidgetTableLoader
{
	protected override WidgetTableScrollable create_widget_visual(ISortable data)
	{
		ChatMessageBase message = data as ChatMessageBase;
		if (message == null)
		{
			return null;
		}

		ResourceID resource_id = MonoBehaviourSingleton<ChatManager>.Instance.get_resource_id(message.MessageType);
		WidgetTableScrollable widget_visual = ResourceManager.create<WidgetTableScrollable>(resource_id, m_anchor_widget, true);
		widget_visual.gameObject.SetActive(true);
		widget_visual.populate(data);
		return widget_visual;
	}
}
