/*
 * Makes a material's color flicker around a base color, with random target colors per channel
 * eased toward one frame at a time. A coroutine starts on every enable and never exits on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MeshEffectFlicker : MonoBehaviour
{
	#region CONSTANTS
	private const float TOLERANCE = 0.005f;
	#endregion

	#region EXPOSED_MEMBERS
	[SerializeField] private Material m_material;
	[SerializeField] private Color m_base_color = new Color();
	[SerializeField] [Range( 0.0f, 1.0f )] private float m_delta_r;
	[SerializeField] [Range( 0.0f, 1.0f )] private float m_delta_b;
	[SerializeField] [Range( 0.0f, 1.0f )] private float m_delta_g;
	[SerializeField] [Range( 0.0f, 1.0f )] private float m_dt_min;
	[SerializeField] [Range( 0.0f, 1.0f )] private float m_dt_max;
	#endregion

	#region UNITY
	private IEnumerator flicker_coroutine()
	{
		while( true )
		{
			// Each channel is offset by up to ±delta and kept at zero or above; for example, base
			// 0.5 with delta 0.2 gives a value from 0.3 to 0.7.
			float r = Mathf.Max( 0.0f, m_base_color.r + (m_delta_r * UnityEngine.Random.Range( -1.0f, 1.0f )) );
			float g = Mathf.Max( 0.0f, m_base_color.g + (m_delta_g * UnityEngine.Random.Range( -1.0f, 1.0f )) );
			float b = Mathf.Max( 0.0f, m_base_color.b + (m_delta_b * UnityEngine.Random.Range( -1.0f, 1.0f )) );
			
			// Despite its name, this is a per-frame lerp fraction, not a time: 0.25 closes a
			// quarter of the remaining gap each frame.
			float t = UnityEngine.Random.Range( m_dt_min, m_dt_max );

			// The easing continues only while all three channels are farther than TOLERANCE from
			// their targets, so a new target is chosen once any one channel gets close.
			while( Mathf.Abs( r - m_material.color.r ) > TOLERANCE && Mathf.Abs( g - m_material.color.g ) > TOLERANCE && Mathf.Abs( b - m_material.color.b ) > TOLERANCE )
			{
				m_material.color = new Color( Mathf.Lerp( m_material.color.r, r, t ), Mathf.Lerp( m_material.color.g, g, t ), Mathf.Lerp( m_material.color.b, b, t ) );
				yield return( null );
			}
			// This yield stops the outer loop from spinning within a single frame when a fresh
			// target is already close on some channel.
			yield return( null );
		}
	}
	
	private void OnEnable()
	{
		StartCoroutine( flicker_coroutine() );
	}
	#endregion
}
