/*
 * Plays particle systems by hand so an effect can be stretched or squeezed to fit a requested
 * duration. on_spawned rewinds each active system and sets LifeSpan to the longest start lifetime
 * plus delay, added to the longest duration. It also sets a time scale. Update advances its own
 * scaled clock, writes it into each system's time, and calls on_complete once the clock reaches
 * LifeSpan.
 */
using UnityEngine;

public class VisualEffectTimeScaled : VisualEffectBase
{
	private float m_current_time = 0.0f;
	private float m_time_scale = 1.0f;

	public override bool on_spawned (float duration_override = -1)
	{
		m_current_time = 0.0f;
		float max_time = 0.0f;
		float property_max_time = 0.0f;

		for (int i = 0, count = m_particle_systems.Length; i < count; ++i)
		{
			ParticleSystem ps = m_particle_systems[i];

			if (ps == null)
			{
				continue;
			}
			
			if (ps.gameObject.activeInHierarchy)
			{
				ps.time = 0;

				// Only the constant part of start lifetime and start delay is read.
				property_max_time = Mathf.Max(property_max_time, ps.main.startLifetime.constant + ps.main.startDelay.constant);
				max_time = Mathf.Max(max_time, ps.main.duration);
			}
		}

		LifeSpan = property_max_time + max_time;
		m_time_scale = 1.0f;

		if (duration_override > 0.0f)
		{
			// For example, max_time 2, property_max_time 1 and an override of 6 give a scale of
			// 0.5, so the 3-second effect plays over 6 seconds.
			m_time_scale = (max_time + property_max_time) / duration_override;
		}

		return true;
	}

	private void Update ()
	{
		// While the world is paused the clock stays put and the particles hold their frame.
		if (Main.IsWorldPaused)
		{
			return;
		}

		if (m_current_time >= LifeSpan)
		{
			return;
		}
		
		m_current_time += Time.deltaTime * m_time_scale;

		for (int i = m_particle_systems.Length, count = 0; count < i; ++count)
		{
			ParticleSystem ps = m_particle_systems[count];

			if (ps == null)
			{
				continue;
			}

			// A system is no longer written once its time passes its own duration plus delay plus
			// lifetime.
			if (ps.time < ps.main.duration + ps.main.startDelay.constant + ps.main.startLifetime.constant)
			{
				ps.time = m_current_time;
			}
		}
		
		if (m_current_time >= LifeSpan)
		{
			on_complete();
		}
	}
}
