/*
 * Plays groups of particle systems and UI tweens, where each group is a serialized Settings entry
 * with its own start delay. play runs a range of entries and returns the time at which the longest
 * of them ends. With looping on, play instead repeats that range from a coroutine, waiting that
 * time plus a random extra between runs, and returns 0. A flag set in Awake and OnDisable and
 * cleared in OnEnable decides whether entries marked local-disabled-only may play.
 */
using UnityEngine;

public class TweenController : MonoBehaviour
{
	/// <summary>
	/// One group: play activates and restarts its particles and plays its tweens together.
	/// </summary>
	[System.Serializable]
	internal class Settings
	{
		[SerializeField]
		private ParticleSystem[] m_particles;
		[SerializeField]
		private UITweener[] m_tweens;
		[SerializeField]
		private bool m_particle_clear;
		[SerializeField]
		private float m_delay;
		[SerializeField]
		private bool m_forward = true;
		[SerializeField]
		private bool m_reset = true;
		[SerializeField]
		private bool m_particle_set_inactive = true;
		[SerializeField]
		private bool m_local_disabled_only = true;

		internal float Delay
		{
			get
			{
				return m_delay;
			}
		}

		internal float Duration
		{
			get
			{
				return UIHelper.get_tween_duration(m_tweens);
			}
		}

		internal bool LocalDisabledOnly
		{
			get
			{
				return m_local_disabled_only;
			}
		}

		internal void init()
		{
			if (m_particle_set_inactive)
			{
				NGUITools.SetActive(m_particles, false);
			}
		}

		internal void play()
		{
			// The particles are activated first because UIHelper.play_particles only restarts
			// systems whose object is active in the hierarchy.
			NGUITools.SetActive(m_particles, true);
			UIHelper.play_particles(m_particles);
			UIHelper.play_tweens(m_tweens, m_forward, m_reset);
		}

		internal void reset(bool reset_to_end)
		{
			stop_particles();
			UIHelper.reset_tweens(m_tweens, reset_to_end);
		}

		internal void stop_particles()
		{
			UIHelper.stop_particles(m_particles, m_particle_clear);
			if (m_particle_set_inactive)
			{
				NGUITools.SetActive(m_particles, false);
			}
		}
	}

	[SerializeField]
	private bool m_play_on_enable = true;
	[SerializeField]
	private bool m_looping;
	[SerializeField]
	private float m_loop_delay_min;
	[SerializeField]
	private float m_loop_delay_max;
	[SerializeField]
	private Settings[] m_setttings;

	private Transform m_transform;
	/// <summary>
	/// Awake and OnDisable set this to whether the parent is active in the hierarchy, or to true
	/// when there is no parent. After a disable, true means this object was switched off while its
	/// parent stayed active.
	/// </summary>
	private bool m_locally_disabled;

	public float Duration
	{
		get
		{
			// Sums each entry's tween length and ignores entry delays, unlike play, which returns
			// the latest end time.
			float duration = 0;
			for (int i = 0; i < m_setttings.Length; i++)
			{
				duration += Mathf.Max(m_setttings[i].Duration, 0);
			}

			return duration;
		}
	}

	public bool is_index_valid(int index = 0)
	{
		return m_setttings.is_index_valid(index);
	}

	public float play_index(int index = 0, float delay = 0)
	{
		if (!is_index_valid(index))
		{
			return 0.0f;
		}
		float animation_time = exec(m_setttings[index]);
		return Mathf.Max(animation_time, delay);
	}

	public float play(int index = 0)
	{
		return play(index, m_setttings.Length - 1);
	}

	public float play(int start_index, int end_index)
	{
		if (m_looping)
		{
			StartCoroutine(play_coroutine(start_index, end_index));
			return 0;
		}
		else
		{
			return play_internal(start_index, end_index);
		}
	}

	public void reset(bool reset_to_end = false)
	{
		StopAllCoroutines();
		for (int i = 0; i < m_setttings.Length; i++)
		{
			m_setttings[i].reset(reset_to_end);
		}
	}

	private float exec(Settings settings)
	{
		if (settings == null)
		{
			return 0.0f;
		}

		if (settings.LocalDisabledOnly && !m_locally_disabled)
		{
			return 0.0f;
		}

		if (settings.Delay == 0.0f)
		{
			settings.play();
			return settings.Duration;
		}
		else
		{
			// Delays count from this call, not from the end of earlier entries, so this entry ends
			// at Delay + Duration.
			GameHelper.wait_to_call(this, settings.play, settings.Delay, false);
			return settings.Delay + settings.Duration;
		}
	}

	private float play_internal(int start_index, int end_index)
	{
		// delay keeps the running maximum. Example: entry 0 with Delay 0 and Duration 1 gives 1;
		// entry 1 with Delay 0.5 and Duration 2 gives max(2.5, 1) = 2.5, which is the result.
		float delay = 0;
		for (int index = start_index; index <= end_index; index++)
		{
			delay = play_index(index, delay);
		}

		return delay;
	}

	private System.Collections.IEnumerator play_coroutine(int start_index, int end_index)
	{
		while (true)
		{
			float delay = play_internal(start_index, end_index);
			delay += UnityEngine.Random.Range(m_loop_delay_min, m_loop_delay_max);
			yield return new WaitForSeconds(delay);
		}
	}

	void OnEnable()
	{
		// play runs before the flag is cleared, so local-disabled-only entries still play on this
		// enable but are skipped by later play calls.
		if (m_play_on_enable)
		{
			play();
		}

		m_locally_disabled = false;
	}

	void OnDisable()
	{
		if (m_transform == null || m_transform.parent == null)
		{
			m_locally_disabled = true;
		}
		else
		{
			m_locally_disabled = m_transform.parent.gameObject.activeInHierarchy;
		}

		for (int i = 0; i < m_setttings.Length; i++)
		{
			if (m_setttings[i] != null)
			{
				m_setttings[i].stop_particles();
			}
		}
	}

	void Awake()
	{
		m_transform = transform;
		if (m_transform == null || m_transform.parent == null)
		{
			m_locally_disabled = true;
		}
		else
		{
			m_locally_disabled = m_transform.parent.gameObject.activeInHierarchy;
		}

		for (int i = 0; i < m_setttings.Length; i++)
		{
			if (m_setttings[i] != null)
			{
				m_setttings[i].init();
			}
		}
	}
}
