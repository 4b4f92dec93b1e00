/*
 * Tile highlight widget that BoardTile shows, recolours per state and hides.
 */
using UnityEngine;

public class WidgetBoardTileHighlight : ResourceBase {		
	private MeshRenderer[] m_mesh_renderers;
	private TweenScale m_tween_scale;

	public void deactivate_highlight() {		
		gameObject.SetActive(false);
	}

	public void activate() {		
		// Returns early when already visible, so activating it again does not restart the scale
		// tween.
		if(gameObject.activeInHierarchy) {
			return;
		}

		if(m_tween_scale != null) {
			m_tween_scale.ResetToBeginning();
			m_tween_scale.PlayForward();
		}

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Each child MeshRenderer cached in Awake gets a property block from BoardManager for this
	/// state and its shared material.
	/// </summary>
	public void set_state(BoardTileHighlightState state) {
		foreach(MeshRenderer m_renderer in m_mesh_renderers) {
			MaterialPropertyBlock mat = MonoBehaviourSingleton<BoardManager>.Instance.get_material_property_block(state, m_renderer.sharedMaterial);
			m_renderer.SetPropertyBlock(mat);
		}
	}

	public override void return_to_pool() {
		base.return_to_pool();
		deactivate_highlight();
	}

	protected virtual void Awake() {
		m_mesh_renderers = GetComponentsInChildren<MeshRenderer>();
		m_tween_scale = GetComponent<TweenScale>();
	}

}
