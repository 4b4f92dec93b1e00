/*
 * Table loader that builds each inbox row from the prefab InboxManager chooses for the message
 * type.
 */
using UnityEngine;

public class WidgetInboxMessageLoader : WidgetTableLoader
{
	protected override WidgetTableScrollable create_widget_visual(ISortable data)
	{
		InboxMessageBase message = data as InboxMessageBase;
		// Data that is not an inbox message gets no widget.
		if(message == null) return null;
		ResourceID res = MonoBehaviourSingleton<InboxManager>.Instance.get_resource_id(message.MessageType);
		WidgetTableScrollable widget = ResourceManager.create<WidgetTableScrollable>(res,
			m_anchor_widget, true);
		widget.gameObject.SetActive(true);
		widget.populate(data);
		return widget;
	}
}
