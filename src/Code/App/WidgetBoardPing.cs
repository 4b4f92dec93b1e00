/*
 * Particle ping on a tile: activate enables it, tints its renderer through a property block that
 * BoardManager picks for the state, and replays the effect.
 */
using UnityEngine;

public class WidgetBoardPing : ResourceBase {
	[SerializeField] private ParticleSystem m_particle_system;
	private ParticleSystemRenderer m_particle_system_renderer;

	public void activate(BoardTileHighlightState state) {		
		gameObject.SetActive(true);

		if(m_particle_system_renderer == null) {
			m_particle_system_renderer = m_particle_system.GetComponent<ParticleSystemRenderer>();
		}

		MaterialPropertyBlock mat = MonoBehaviourSingleton<BoardManager>.Instance.get_material_property_block(state, m_particle_system_renderer.sharedMaterial);
		m_particle_system_renderer.SetPropertyBlock(mat);

		m_particle_system.Play(true);
	}
}
