// Stand-in for NGUI's UIScrollView, as this project modified it: scrolls its panel's content (moving the transform and the panel's clip offset
// the other way), keeps the content within the panel (or, after the project's set_y_clamp, its y position within YMin..YMax), and reports
// its bounds and state. Nothing drags it here: Press is the only input, a press and release with no movement.
using System;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
	public enum DragEffect { None, Momentum, MomentumAndSpring }
	public delegate void OnDragNotification();

	/// <summary>The enabled scroll views.</summary>
	public static BetterList<UIScrollView> list = new BetterList<UIScrollView>();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	[NonSerialized] Transform mTrans;
	[NonSerialized] UIPanel mPanel;
	[NonSerialized] Vector3 mMomentum = Vector3.zero;
	[NonSerialized] bool mPressed = false;
	[NonSerialized] bool mCalculatedBounds = false;
	[NonSerialized] Bounds mBounds;
	[NonSerialized] bool mYClamp = false;
	[NonSerialized] float mYMin;
	[NonSerialized] float mYMax;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }
	Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	/// <summary>The box around the content's widgets, in the scroll view's space.</summary>
	public Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, cachedTransform);
			}
			return mBounds;
		}
	}

	public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); } }
	public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); } }
	public bool isDragging { get { return mPressed; } }
	public Vector3 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

	/// <summary>The lowest y position the content may scroll to, once set_y_clamp was called.</summary>
	public float YMin { get { return mYMin; } }
	public float YMax { get { return mYMax; } }

	/// <summary>Keeps the scroll view's y position within min..max when it is restricted, instead of within the content's bounds.</summary>
	public void set_y_clamp(float min, float max)
	{
		mYClamp = true;
		mYMin = min;
		mYMax = max;
	}

	public void InvalidateBounds()
	{
		mCalculatedBounds = false;
	}

	/// <summary>Scrolls back to where the content's pivot (contentPivot) meets the panel's.</summary>
	public void ResetPosition()
	{
		if (!NGUITools.GetActive(this))
			return;
		mCalculatedBounds = false;
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y);
	}

	/// <summary>Keeps the scrolled place after the content changed: NGUI restores it from the scroll bars, which the stand-in's scroll views have none of, so the bounds are measured again.</summary>
	public void UpdatePosition()
	{
		mCalculatedBounds = false;
	}

	/// <summary>Scrolls to the 0..1 place of the content on each axis: (0, 0) top-left, (1, 1) bottom-right.</summary>
	public void SetDragAmount(float x, float y)
	{
		UIPanel p = panel;
		if (p == null)
			return;
		DisableSpring();
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y)
			return;
		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
		float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x);
		float oy = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);
		Vector3 pos = cachedTransform.localPosition;
		if (canMoveHorizontally) { pos.x += clip.x - ox; clip.x = ox; }
		if (canMoveVertically) { pos.y += clip.y - oy; clip.y = oy; }
		cachedTransform.localPosition = pos;
		Vector4 cr = p.baseClipRegion;
		p.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);
	}

	public bool RestrictWithinBounds(bool instant)
	{
		return RestrictWithinBounds(instant, true, true);
	}

	/// <summary>Moves the content back inside the panel (springing there unless instant); true when it had to move.</summary>
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		UIPanel p = panel;
		if (p == null && !mYClamp)
			return false;
		Bounds b = bounds;
		Vector3 constraint = p != null ? p.CalculateConstrainOffset(b.min, b.max) : Vector3.zero;
		Vector3 position = cachedTransform.localPosition;
		if (mYClamp)
			constraint.y = Mathf.Clamp(position.y, mYMin, mYMax) - position.y;
		if (!horizontal) constraint.x = 0f;
		if (!vertical) constraint.y = 0f;
		constraint.z = 0f;
		if (constraint.sqrMagnitude <= 0.1f)
			return false;
		if (!instant && dragEffect == DragEffect.MomentumAndSpring && p != null)
		{
			Vector3 pos = position + constraint;
			SpringPanel.Begin(p.gameObject, new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), pos.z), 8f);
		}
		else
		{
			MoveRelative(constraint);
			mMomentum = Vector3.zero;
		}
		return true;
	}

	/// <summary>Moves the content by that much (the panel's clip offset the other way).</summary>
	public void MoveRelative(Vector3 relative)
	{
		cachedTransform.localPosition += relative;
		UIPanel p = panel;
		if (p != null)
			p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	/// <summary>A press starts a drag (stopping any momentum and spring); the release puts the content back within bounds and reports that it stopped.</summary>
	public void Press(bool pressed)
	{
		if (pressed == mPressed)
			return;
		mPressed = pressed;
		if (pressed)
		{
			mMomentum = Vector3.zero;
			DisableSpring();
			onDragStarted?.Invoke();
			return;
		}
		UIPanel p = panel;
		if (restrictWithinPanel && ((p != null && p.clipping != UIDrawCall.Clipping.None) || mYClamp))
			RestrictWithinBounds(dragEffect == DragEffect.None, canMoveHorizontally, canMoveVertically);
		onDragFinished?.Invoke();
		onStoppedMoving?.Invoke();
	}

	void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null)
			sp.enabled = false;
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
}
