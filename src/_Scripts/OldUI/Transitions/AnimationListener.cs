/*
 * Lets an animation start the assigned particle system and, unless the sound type is Invalid, play
 * a sound through the SoundManager singleton.
 */
using UnityEngine;

// to play particle systems from animation clips
public class AnimationListener : MonoBehaviour {
	#region Data
	[SerializeField] private ParticleSystem m_particle_system;
	[SerializeField] private SoundType m_sound_type = SoundType.Invalid;
	#endregion

	public void play_particle_system() {
		m_particle_system.Play();

		if (m_sound_type != SoundType.Invalid) {
			MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_sound_type);
		}
	}
}
