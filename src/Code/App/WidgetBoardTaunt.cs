/*
 * Particle taunt effect; activate stops and then replays it, so it restarts from the beginning.
 */
using UnityEngine;

public class WidgetBoardTaunt : ResourceBase {
	[SerializeField] private ParticleSystem m_particle_system;

	public void activate() {
		if(!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		m_particle_system.Stop(true);
		m_particle_system.Play(true);
	}

}
