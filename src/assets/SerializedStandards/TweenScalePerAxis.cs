/*
 * A UITweener that evaluates three inspector-hidden curves at the tween factor on each update and
 * uses each result to blend one axis of the scale between From and To. Value reads and writes
 * localScale through a cached transform. With UpdateTable on, it also asks the nearest parent
 * UITable to reposition after each update.
 */
using UnityEngine;

/// <summary>
/// Tween the object's scale, with a separate curve per axis.
/// </summary>

[AddComponentMenu("NGUI/Tween/Tween Scale Per Axis")]
public class TweenScalePerAxis : UITweener
{
	[SerializeField]
	private bool m_update_table = false;

	[HideInInspector]
	[SerializeField]
	private AnimationCurve m_animation_curve_x = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	private Transform m_trans;
	[HideInInspector]
	[SerializeField]
	private AnimationCurve m_animation_curve_y = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	[HideInInspector]
	[SerializeField]
	private AnimationCurve m_animation_curve_z = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	[SerializeField]
	private Vector3 m_from = Vector3.one;
	[SerializeField]
	private Vector3 m_to = Vector3.one;

	/// <summary>
	/// Found on the first update that has UpdateTable on, then kept.
	/// </summary>
	private UITable m_table;

	public AnimationCurve AnimationCurveX
	{
		get
		{
			return m_animation_curve_x;
		}
		set
		{
			m_animation_curve_x = value;
		}
	}

	public AnimationCurve AnimationCurveY
	{
		get
		{
			return m_animation_curve_y;
		}
		set
		{
			m_animation_curve_y = value;
		}
	}

	public AnimationCurve AnimationCurveZ
	{
		get
		{
			return m_animation_curve_z;
		}
		set
		{
			m_animation_curve_z = value;
		}
	}

	public Transform CachedTransform
	{
		get
		{
			if (m_trans == null)
			{
				m_trans = transform;
			}
			return m_trans;
		}
	}

	/// <summary>
	/// Tween's start value.
	/// </summary>

	public Vector3 From
	{
		get
		{
			return m_from;
		}
		set
		{
			m_from = value;
		}
	}

	/// <summary>
	/// Tween's end value.
	/// </summary>

	public Vector3 To
	{
		get
		{
			return m_to;
		}
		set
		{
			m_to = value;
		}
	}

	public bool UpdateTable
	{
		get
		{
			return m_update_table;
		}
		set
		{
			m_update_table = value;
		}
	}

	/// <summary>
    /// Tween's current value.
    /// </summary>

    public Vector3 Value
	{
		get
		{
			return CachedTransform.localScale;
		}
		set
		{
			CachedTransform.localScale = value;
		}
	}

	/// <summary>
	/// Tween the value.
	/// </summary>

	protected override void OnUpdate(float factor, bool isFinished)
	{
		float x_animation = m_animation_curve_x.Evaluate(factor);
		float y_animation = m_animation_curve_y.Evaluate(factor);
		float z_animation = m_animation_curve_z.Evaluate(factor);

		Vector3 value = new Vector3();
		// Curve results are not clamped, so values outside 0..1 push the scale past From or To.
		// Example: From.x 1, To.x 2 and a curve value of 0.25 give 0.75 * 1 + 0.25 * 2 = 1.25.
		value.x = ((1 - x_animation) * m_from.x) + (x_animation * m_to.x);
		value.y = ((1 - y_animation) * m_from.y) + (y_animation * m_to.y);
		value.z = ((1 - z_animation) * m_from.z) + (z_animation * m_to.z);
		Value = value;

		// The parent search runs once. If no UITable is found, the flag is turned off so later
		// updates skip the search, and the scale set above still applies.
		if (m_update_table)
		{
			if (m_table == null)
			{
				m_table = NGUITools.FindInParents<UITable>(gameObject);
				if (m_table == null)
				{
					m_update_table = false;
					return;
				}
			}

			// Asks the table to reposition its children on its next update.
			m_table.repositionNow = true;
		}
	}

	/// <summary>
	/// Set 'From' to the current value.
	/// </summary>

	[ContextMenu("Set 'From' to current value")]
	public override void SetStartToCurrentValue() { m_from = Value; }

	/// <summary>
	/// Set 'To' to the current value.
	/// </summary>

	[ContextMenu("Set 'To' to current value")]
	public override void SetEndToCurrentValue() { m_to = Value; }

	/// <summary>
	/// Assume the 'from' value.
	/// </summary>

	[ContextMenu("Assume value of 'From'")]
	void SetCurrentValueToStart() { Value = m_from; }

	/// <summary>
	/// Assume the 'to' value.
	/// </summary>

	[ContextMenu("Assume value of 'To'")]
	void SetCurrentValueToEnd() { Value = m_to; }
}
