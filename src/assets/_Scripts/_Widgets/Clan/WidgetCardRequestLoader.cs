/*
 * Creates a WidgetCardRequest row under the loader's anchor for a CardRequest item, activates it
 * and fills it; any other item gets null.
 */
using UnityEngine;

public class WidgetCardRequestLoader : WidgetTableLoader
{
	protected override WidgetTableScrollable create_widget_visual(ISortable data)
	{
		if (data as CardRequest == null)
		{
			return null;
		}

		WidgetTableScrollable widget_visual = UIPrefabReferences.instantiate<WidgetCardRequest>(m_anchor_widget);
		widget_visual.gameObject.SetActive(true);
		widget_visual.populate(data);
		return widget_visual;
	}
}
