// Stand-in for NGUI's legacy UIAnchor: places its object at a side or corner of the screen (in the units of its UIRoot), plus a relative and
// a pixel offset; with runOnlyOnce it does so once and turns itself off.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;
	public bool runOnlyOnce = true;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

	void Update()
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		float adjustment = root != null ? root.pixelSizeAdjustment : 1f;
		float w = Screen.width * adjustment, h = Screen.height * adjustment;
		float x = side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft ? -0.5f : side == Side.BottomRight || side == Side.Right || side == Side.TopRight ? 0.5f : 0f;
		float y = side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight ? -0.5f : side == Side.TopLeft || side == Side.Top || side == Side.TopRight ? 0.5f : 0f;
		Vector3 point = new Vector3((x + relativeOffset.x) * w + pixelOffset.x, (y + relativeOffset.y) * h + pixelOffset.y, 0f);
		if (root != null)
			point = root.transform.TransformPoint(point);
		transform.position = new Vector3(point.x, point.y, transform.position.z);
		if (runOnlyOnce)
			enabled = false;
	}
}
