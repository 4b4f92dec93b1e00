// Stand-in for NGUI's NGUIMath: pivot offsets, the bounds of the widgets under a transform, and the spring and constraint math of scroll views and spring panels.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>Where the pivot sits in the rectangle: (0, 0) bottom-left, (1, 1) top-right.</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
	{
		return CalculateRelativeWidgetBounds(trans, trans, considerInactive);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateRelativeWidgetBounds(relativeTo, content, false);
	}

	/// <summary>The box, in relativeTo's local space, around the corners of every widget under content (content included); zero when there is none.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		Vector3 min = Vector3.zero, max = Vector3.zero;
		bool isSet = false;
		if (relativeTo != null && content != null)
			Encapsulate(relativeTo, content, considerInactive, ref min, ref max, ref isSet);
		return isSet ? new Bounds((min + max) * 0.5f, max - min) : new Bounds(Vector3.zero, Vector3.zero);
	}

	static void Encapsulate(Transform relativeTo, Transform content, bool considerInactive, ref Vector3 min, ref Vector3 max, ref bool isSet)
	{
		if (!considerInactive && !content.gameObject.activeInHierarchy)
			return;
		UIWidget w = content.GetComponent<UIWidget>();
		if (w != null && (considerInactive || w.enabled))
		{
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 v = relativeTo.InverseTransformPoint(corner);
				if (!isSet)
				{
					isSet = true;
					min = max = v;
				}
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
		}
		for (int i = 0; i < content.childCount; ++i)
			Encapsulate(relativeTo, content.GetChild(i), considerInactive, ref min, ref max, ref isSet);
	}

	/// <summary>How far a spring of that strength goes toward its target in deltaTime (0 to 1).</summary>
	public static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		float cumulative = 0f;
		for (int i = 0; i < ms; ++i)
			cumulative = Mathf.Lerp(cumulative, 1f, deltaTime);
		return cumulative;
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>The offset that brings the rectangle (min, max) inside the area, or centres what is larger than the area.</summary>
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x;
		float contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x;
		float areaY = maxArea.y - minArea.y;
		if (contentX > areaX) { float diff = contentX - areaX; minArea.x -= diff; maxArea.x += diff; }
		if (contentY > areaY) { float diff = contentY - areaY; minArea.y -= diff; maxArea.y += diff; }
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}
}
