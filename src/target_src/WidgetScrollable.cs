/*
 * Base for scrollable list items: subclasses expose their sort data and implement populate and
 * refresh.
 */
using UnityEngine;

public abstract class WidgetScrollable : MonoBehaviour, IScrollable
{
	[SerializeField] Transform m_center;
	
	public abstract ISortable Data { get; }
	
	public Transform Center
	{
		// Falls back to the item's own transform when no center is assigned.
		get { return (m_center != null) ? m_center : transform; }
	}
	
	public abstract void populate(object data);
	public abstract void refresh();
}
