/*
 * Plays a completion effect. Instant play snaps every tween to its end, with no sound or
 * particles. Otherwise it plays the sound after a delay, runs the tweens and the particles, and
 * once the particle length has passed it hides the particles and raises
 * on_particles_complete_event. reset rewinds the tweens.
 */
using UnityEngine;

public class WidgetComplete : MonoBehaviour
{
	[SerializeField] private SoundType m_sound_complete = SoundType.Invalid;
	[SerializeField] private float m_sound_complete_delay;
	[SerializeField] private ParticleSystem[] m_particles_complete;
	[SerializeField] private UITweener[] m_tweens_complete;

	public static event System.Action<WidgetComplete> on_particles_complete_event;

	public void play(bool instant)
	{
		NGUITools.SetActive(gameObject, true);
		if (instant)
		{
			foreach (UITweener tween in m_tweens_complete)
			{
				tween.Sample(1.0f, true);
			}
		}
		else
		{
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_sound_complete, m_sound_complete_delay);

			UIHelper.play_tweens(m_tweens_complete, true);

			NGUITools.SetActive(m_particles_complete, true);
			float particle_length = UIHelper.play_particles(m_particles_complete);
			GameHelper.wait_to_call(this, on_particles_complete, particle_length);
		}
	}

	public void reset()
	{
		UIHelper.reset_tweens(m_tweens_complete);
	}

	private void on_particles_complete()
	{
		NGUITools.SetActive(m_particles_complete, false);
		if (on_particles_complete_event != null)
		{
			on_particles_complete_event(this);
		}
	}
}
