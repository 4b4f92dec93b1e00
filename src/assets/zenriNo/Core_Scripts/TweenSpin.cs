/*
 * Spins a transform about its local Z axis while the tween runs, with one full turn per tween
 * duration scaled by the tween factor.
 */
using UnityEngine;

public class TweenSpin : UITweener
{
	#region EXPOSED_MEMBERS
	[SerializeField] private bool m_clockwise;
	#endregion

	#region MEMBERS
	private Transform m_transform;
	#endregion

	#region API
	public override void ResetToBeginning()
	{
		base.ResetToBeginning();
		m_transform.localRotation = Quaternion.identity;
	}
	#endregion

	#region DELEGATES
	protected override void OnUpdate( float factor, bool is_finished )
	{
		if( is_finished ){ return; }
		if( m_transform == null ){ return; }

		// With duration 2 and factor 1, this gives 180 degrees per second, negated when clockwise;
		// a duration of 0 is treated as 1.
		m_transform.Rotate( 0.0f, 0.0f, ((m_clockwise) ? -1 : 1) * 360.0f * Time.deltaTime / ((duration > 0.0f) ? duration : 1.0f) * factor );
	}
	#endregion

	#region UNITY
	private void Awake()
	{
		m_transform = transform;
	}
	#endregion
}
