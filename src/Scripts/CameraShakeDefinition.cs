/*
 * Inspector values for one shake: world and UI intensities, duration and device vibration, read by
 * CameraShaker.
 */
using UnityEngine;

[System.Serializable]
public class CameraShakeDefinition
{
	/// <summary>
	/// The slider ranges match the caps CameraShaker clamps to.
	/// </summary>
	[SerializeField, Range(0f, CameraShaker.MAX_SHAKE_INTENSITY_WORLD)] private float m_shake_intensity = 0f;
	[SerializeField, Range(0f, CameraShaker.MAX_SHAKE_INTENSITY_UI)] private float m_shake_intensity_ui = 0f;
	[SerializeField] private float m_shake_duration = 0f;
	[SerializeField] private bool m_vibrate = false;

	public float Duration { get { return m_shake_duration; } }
	public float IntensityUI { get { return m_shake_intensity_ui; } }
	public float IntensityWorld { get { return m_shake_intensity; } }
	public bool Vibrate { get { return m_vibrate; } }
}
