// Stand-in for NGUI's UIPanel (and UIDrawCall, which it names its clipping modes after): a group of widgets with a depth, an alpha
// and an optional clipping rectangle (base region, offset, softness) whose size and world corners it reports. Nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	[HideInInspector][SerializeField] float mAlpha = 1f;
	[HideInInspector][SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[HideInInspector][SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[HideInInspector][SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[HideInInspector][SerializeField] Vector2 mClipOffset = Vector2.zero;
	[HideInInspector][SerializeField] int mDepth = 0;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }
	public bool hasClipping { get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; } }

	/// <summary>The clipping rectangle: centre (x, y) and size (z, w) in the panel's space.</summary>
	public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
	public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	/// <summary>The shown rectangle: the clipping region moved by the offset, or the screen (in the root's units) centred on the panel.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = GetViewSize();
			if (mClipping != UIDrawCall.Clipping.None)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
			return new Vector4(0f, 0f, size.x, size.y);
		}
	}

	/// <summary>What the clipping shader gets: centre, then half the size.</summary>
	public Vector4 drawCallClipRange { get { Vector4 cr = finalClipRegion; cr.z *= 0.5f; cr.w *= 0.5f; return cr; } }

	/// <summary>The shown rectangle's corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - 0.5f * cr.z, y0 = cr.y - 0.5f * cr.w;
			float x1 = x0 + cr.z, y1 = y0 + cr.w;
			Transform t = cachedTransform;
			return new[] { t.TransformPoint(new Vector3(x0, y0, 0f)), t.TransformPoint(new Vector3(x0, y1, 0f)), t.TransformPoint(new Vector3(x1, y1, 0f)), t.TransformPoint(new Vector3(x1, y0, 0f)) };
		}
	}

	public Vector2 GetViewSize()
	{
		if (mClipping != UIDrawCall.Clipping.None)
			return new Vector2(mClipRange.z, mClipRange.w);
		UIRoot root = NGUITools.FindInParents<UIRoot>(cachedTransform);
		float adjustment = root != null ? root.GetPixelSizeAdjustment(Screen.height) : 1f;
		return new Vector2(Screen.width * adjustment, Screen.height * adjustment);
	}

	/// <summary>The offset that brings the box (min, max), in the panel's space, inside the shown rectangle.</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float offsetX = cr.z * 0.5f, offsetY = cr.w * 0.5f;
		return NGUIMath.ConstrainRect(min, max, new Vector2(cr.x - offsetX, cr.y - offsetY), new Vector2(cr.x + offsetX, cr.y + offsetY));
	}

	public override void SetRect(float x, float y, float width, float height)
	{
		int finalWidth = Mathf.Max(2, (Mathf.FloorToInt(width + 0.5f) >> 1) << 1);
		int finalHeight = Mathf.Max(2, (Mathf.FloorToInt(height + 0.5f) >> 1) << 1);
		baseClipRegion = new Vector4(Mathf.FloorToInt(x + 0.5f), Mathf.FloorToInt(y + 0.5f), finalWidth, finalHeight);
	}

	/// <summary>The panel that holds the object: the nearest one on it or above it.</summary>
	public static UIPanel Find(Transform trans)
	{
		return NGUITools.FindInParents<UIPanel>(trans);
	}
}

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }

	public int renderQueue = 3000;
}
