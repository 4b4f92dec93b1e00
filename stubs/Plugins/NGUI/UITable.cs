// Stand-in for NGUI's UITable: lays its (active) children out by the size of their widgets, columns to a row (0: all in one row), going
// down or up, with padding, when it starts and at the LateUpdate after repositionNow; then calls onReposition. With the project's
// animateSmoothly the children spring to their places over time instead of jumping there.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public enum Direction { Down, Up }
	public delegate void OnReposition();

	public int columns = 0;
	public Direction direction = Direction.Down;
	public UIGrid.Sorting sorting = UIGrid.Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	public bool animateSmoothly = false;

	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	[NonSerialized] bool mReposition = false;

	/// <summary>Setting it repositions the children at the next LateUpdate.</summary>
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
		{
			if (!hideInactive || t.gameObject.activeSelf)
				list.Add(t);
		}
		return UIGrid.Sort(list, sorting, onCustomSort);
	}

	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int count = children.Count;
		int cols = columns > 0 ? columns : Math.Max(1, count);
		int rows = columns > 0 ? (count + columns - 1) / columns : 1;
		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Math.Max(1, rows)];
		for (int i = 0; i < count; ++i)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(children[i], !hideInactive);
			Vector3 scale = children[i].localScale;
			Vector3 min = new Vector3(b.min.x * scale.x, b.min.y * scale.y, b.min.z * scale.z);
			Vector3 max = new Vector3(b.max.x * scale.x, b.max.y * scale.y, b.max.z * scale.z);
			bounds[i] = new Bounds((min + max) * 0.5f, max - min);
			// Each column and row spans its cells' boxes and the origin, as NGUI's encapsulation does.
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], Mathf.Max(max.x, 0f) - Mathf.Min(min.x, 0f));
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], Mathf.Max(max.y, 0f) - Mathf.Min(min.y, 0f));
		}
		float xOffset = 0f, yOffset = 0f;
		for (int i = 0; i < count; ++i)
		{
			Transform t = children[i];
			Bounds b = bounds[i];
			Vector3 pos = t.localPosition;
			pos.x = xOffset + b.extents.x - b.center.x + padding.x;
			pos.y = direction == Direction.Down ? -yOffset - b.extents.y - b.center.y - padding.y : yOffset + b.extents.y - b.center.y + padding.y;
			xOffset += colWidth[i % cols] + padding.x * 2f;
			if ((i + 1) % cols == 0)
			{
				xOffset = 0f;
				yOffset += rowHeight[i / cols] + padding.y * 2f;
			}
			if (animateSmoothly)
				SpringPosition.Begin(t.gameObject, pos, 15f);
			else
			{
				SpringPosition sp = t.GetComponent<SpringPosition>();
				if (sp != null) sp.enabled = false;
				t.localPosition = pos;
			}
		}
		onReposition?.Invoke();
	}

	protected virtual void Start()
	{
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
		enabled = false;
	}

	protected virtual void LateUpdate()
	{
		if (mReposition)
			Reposition();
		enabled = false;
	}
}
