using UnityEngine;

/// <summary>
/// Measures the frame rate from the unscaled frame times: FPS over the last sample window, the average since the
/// counter was added, and the lowest windowed FPS seen (float.MaxValue until the first window is complete).
/// </summary>
public class FPSCounter : MonoBehaviour
{
	#region Constants
	private const float SAMPLE_DURATION = 0.5f;
	#endregion

	#region Members
	private float m_sample_time;
	private int m_sample_frames;
	private float m_total_time;
	private int m_total_frames;
	#endregion

	#region Properties
	public float FPS { get; private set; }
	public float AverageFPS { get; private set; }
	public float LowestFPS { get; private set; } = float.MaxValue;
	#endregion

	#region Lifetime Events
	private void Update()
	{
		float delta_time = Time.unscaledDeltaTime;
		if (delta_time <= 0f)
		{
			return;
		}

		m_total_time += delta_time;
		++m_total_frames;
		AverageFPS = m_total_frames / m_total_time;

		m_sample_time += delta_time;
		++m_sample_frames;
		if (m_sample_time >= SAMPLE_DURATION)
		{
			FPS = m_sample_frames / m_sample_time;
			LowestFPS = Mathf.Min(LowestFPS, FPS);

			m_sample_time = 0f;
			m_sample_frames = 0;
		}
	}
	#endregion
}
