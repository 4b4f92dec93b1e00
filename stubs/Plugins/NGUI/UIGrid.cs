// Stand-in for NGUI's UIGrid: lays its (active) children out in cells of cellWidth x cellHeight, maxPerLine to a line, in sibling order or sorted
// (by name, position, or onCustomSort), when it starts and on the Update after repositionNow; then calls onReposition. The project added
// m_child_prefix (the name prefix of its numbered children) and GetComponentsInDirectChildren.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }
	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public string m_child_prefix = "";

	public OnReposition onReposition;
	/// <summary>The order of the children when sorting is Custom (or None: setting it is enough here, since no prefab sets the sorting).</summary>
	public Comparison<Transform> onCustomSort;

	[NonSerialized] bool mReposition = false;

	/// <summary>Setting it repositions the children on the next Update.</summary>
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	/// <summary>The children to lay out (the active ones when hideInactive), in layout order.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
		{
			if (!hideInactive || t.gameObject.activeSelf)
				list.Add(t);
		}
		return Sort(list, sorting, onCustomSort);
	}

	internal static List<Transform> Sort(List<Transform> list, Sorting sorting, Comparison<Transform> custom)
	{
		Comparison<Transform> comparison = null;
		if (sorting == Sorting.Alphabetic) comparison = (a, b) => string.CompareOrdinal(a.name, b.name);
		else if (sorting == Sorting.Horizontal) comparison = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x);
		else if (sorting == Sorting.Vertical) comparison = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y);
		else comparison = custom;
		return comparison == null ? list : list.OrderBy(t => t, Comparer<Transform>.Create(comparison)).ToList();
	}

	/// <summary>The components of type T on the direct children, in sibling order.</summary>
	public T[] GetComponentsInDirectChildren<T>(bool includeInactive = false) where T : Component
	{
		List<T> found = new List<T>();
		foreach (Transform t in transform)
		{
			T comp = t.GetComponent<T>();
			if (comp != null && (includeInactive || t.gameObject.activeSelf))
				found.Add(comp);
		}
		return found.ToArray();
	}

	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();
		int x = 0, y = 0, maxX = 0, maxY = 0;
		foreach (Transform t in list)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, depth) : new Vector3(cellWidth * y, -cellHeight * x, depth);
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (pivot != UIWidget.Pivot.TopLeft)
		{
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			float fx, fy;
			if (arrangement == Arrangement.Horizontal)
			{
				fx = Mathf.Lerp(0f, maxX * cellWidth, po.x);
				fy = Mathf.Lerp(-maxY * cellHeight, 0f, po.y);
			}
			else
			{
				fx = Mathf.Lerp(0f, maxY * cellWidth, po.x);
				fy = Mathf.Lerp(-maxX * cellHeight, 0f, po.y);
			}
			foreach (Transform t in list)
				t.localPosition -= new Vector3(fx, fy, 0f);
		}
		onReposition?.Invoke();
	}

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		if (mReposition)
			Reposition();
		enabled = false;
	}
}
