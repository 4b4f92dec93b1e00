/*
 * Moves this object to a position chosen by the camera aspect ratio. Start sorts the serialized
 * aspect/position pairs in ascending order. set_position then finds the pair that brackets the
 * current aspect and interpolates between their positions, and Update can repeat this every frame.
 * set_offset separately moves a child offset transform.
 */
using System;
using UnityEngine;

public class CameraDolly : MonoBehaviour {

	#region Opcionaly Private Class Data
	[Serializable]
	private class AspectRatioTweenData
	{
		public float            m_aspect_ratio;
		public Vector3            m_dolly_position = MathHelper.VECTOR3_ZERO;
	};
	#endregion

	#region Private Data
	[SerializeField] private Transform m_transform_offset;
	[SerializeField] private AspectRatioTweenData[]        m_aspect_ratio_tween_data = null;
	[SerializeField] private bool                        m_set_position_in_update = false;
	private Transform                                      m_transform = null;
	#endregion

	#region Public Methods
	public void set_offset(Vector3 offset)
	{
		m_transform_offset.localPosition = offset;
	}

	public void set_position()
	{
		Camera camera = Bootstrapper.IsSandbox ? Camera.main : Main.Camera;
		if (camera == null)
		{
			return;
		}

		float aspect = camera.aspect;
		for (int i = 0; i < m_aspect_ratio_tween_data.Length; ++i)
		{
			// The loop stops at the last entry, so an aspect above every entry leaves the position
			// unchanged.
			if (m_aspect_ratio_tween_data.is_index_valid(i + 1) == false)
			{
				return;
			}

			if (m_aspect_ratio_tween_data[i + 1].m_aspect_ratio < aspect)
			{
				continue;
			}

			AspectRatioTweenData from = m_aspect_ratio_tween_data[i];
			AspectRatioTweenData to = m_aspect_ratio_tween_data[i + 1];
			float range = to.m_aspect_ratio - from.m_aspect_ratio;
			// Equal neighbouring aspects give t = 1. Vector3.Lerp clamps t, so an aspect below the
			// first entry takes the first entry's position. Example: aspect 1.5 between 1.33 and
			// 1.78 gives t ≈ 0.38.
			float t = range == 0.0f ? 1.0f : (aspect - from.m_aspect_ratio) / range;
			m_transform.localPosition = Vector3.Lerp(from.m_dolly_position, to.m_dolly_position, t);
			return;
		}
	}
	#endregion

	#region Unity
	private void Start()
	{
		m_transform = transform;
		// The bracket search needs ascending order, and m_transform must be cached before
		// set_position runs.
		Array.Sort(m_aspect_ratio_tween_data, (x, y) => x.m_aspect_ratio.CompareTo(y.m_aspect_ratio));
		set_position();
	}

	public void Update()
	{
		if (m_set_position_in_update)
		{
			set_position();
		}
	}
	#endregion // Unity
}
