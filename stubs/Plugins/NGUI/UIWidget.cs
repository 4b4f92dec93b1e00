// Stand-in for NGUI's UIWidget: a rectangle of the interface that holds its colour, alpha, size, depth and pivot and reports them back; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	[HideInInspector][SerializeField] protected Color mColor = Color.white;
	[HideInInspector][SerializeField] protected Pivot mPivot = Pivot.Center;
	[HideInInspector][SerializeField] protected int mWidth = 100;
	[HideInInspector][SerializeField] protected int mHeight = 100;
	[HideInInspector][SerializeField] protected int mDepth = 0;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;

	/// <summary>The draw call that renders the widget: none, since nothing is drawn.</summary>
	[System.NonSerialized] public UIDrawCall drawCall;
	[System.NonSerialized] UIPanel mPanel;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }
	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	/// <summary>Shown: enabled, active and not faded out.</summary>
	public bool isVisible { get { return NGUITools.GetActive(this) && finalAlpha > 0.001f; } }

	public int width
	{
		get { return mWidth; }
		set { if (keepAspectRatio != AspectRatioSource.BasedOnHeight) SetDimensions(Mathf.Max(value, minWidth), mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { if (keepAspectRatio != AspectRatioSource.BasedOnWidth) SetDimensions(mWidth, Mathf.Max(value, minHeight)); }
	}

	/// <summary>The panel the widget belongs to (the nearest one above it).</summary>
	public UIPanel panel { get { if (mPanel == null) mPanel = UIPanel.Find(cachedTransform); return mPanel; } }

	/// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth, y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	/// <summary>The rectangle's size in local space.</summary>
	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			for (int i = 0; i < 4; ++i)
				corners[i] = cachedTransform.TransformPoint(corners[i]);
			return corners;
		}
	}

	void SetDimensions(int w, int h)
	{
		mWidth = w;
		mHeight = h;
		if (keepAspectRatio == AspectRatioSource.BasedOnWidth)
			mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
		else if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
			mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
		else
			aspectRatio = mWidth / (float)mHeight;
	}

	public override void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		float fx = Mathf.Lerp(x, x + width, po.x);
		float fy = Mathf.Lerp(y, y + height, po.y);
		int finalWidth = Mathf.FloorToInt(width + 0.5f);
		int finalHeight = Mathf.FloorToInt(height + 0.5f);
		if (po.x == 0.5f) finalWidth = ((finalWidth >> 1) << 1);
		if (po.y == 0.5f) finalHeight = ((finalHeight >> 1) << 1);
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.FloorToInt(fx + 0.5f);
		pos.y = Mathf.FloorToInt(fy + 0.5f);
		cachedTransform.localPosition = pos;
		SetDimensions(Mathf.Max(finalWidth, minWidth), Mathf.Max(finalHeight, minHeight));
	}

	/// <summary>Snaps the position to whole pixels and the scale to 1 (the subclasses also take their content's own size).</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		cachedTransform.localPosition = new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z));
		Vector3 ls = cachedTransform.localScale;
		cachedTransform.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}

	/// <summary>Fits the object's box collider to the widget's rectangle.</summary>
	public void ResizeCollider()
	{
		if (!NGUITools.GetActive(this))
			return;
		Vector3[] c = localCorners;
		Vector3 center = (c[0] + c[2]) * 0.5f;
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null)
		{
			box.center = center;
			box.size = new Vector3(mWidth, mHeight, 0f);
			return;
		}
		BoxCollider2D box2d = GetComponent<BoxCollider2D>();
		if (box2d != null)
		{
			box2d.offset = center;
			box2d.size = new Vector2(mWidth, mHeight);
		}
	}

	public override void ParentHasChanged()
	{
		base.ParentHasChanged();
		mPanel = null;
	}
}
