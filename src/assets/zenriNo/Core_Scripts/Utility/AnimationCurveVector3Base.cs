/*
 * Interpolates between two vectors with a separate easing curve for each axis.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationCurveVector3Base
{
#region SERIALIZED_MEMBERS
	[SerializeField] private AnimationCurve m_x;
	[SerializeField] private AnimationCurve m_y;
	[SerializeField] private AnimationCurve m_z;
#endregion

	public AnimationCurveVector3Base() { }

	public Vector3 interpolate( Vector3 start, Vector3 end, float t )
	{
		// The unclamped lerp lets curve values above 1 or below 0 overshoot past end or before
		// start.
		float x = Mathf.LerpUnclamped( start.x, end.x, m_x.Evaluate( t ) );
		float y = Mathf.LerpUnclamped( start.y, end.y, m_y.Evaluate( t ) );
		float z = Mathf.LerpUnclamped( start.z, end.z, m_z.Evaluate( t ) );

		return( new Vector3( x, y, z ) );
	}
}
