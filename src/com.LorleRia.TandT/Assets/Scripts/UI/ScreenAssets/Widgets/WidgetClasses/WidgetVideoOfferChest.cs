/*
 * Shows a video offer chest. populate returns any earlier pooled chest widget before creating a
 * new one at the anchor, and OnDisable returns it too. The labels show the chest's arena level and
 * name.
 */
using System.Linq;
using UnityEngine;

public class WidgetVideoOfferChest : MonoBehaviour {
	WidgetChest						m_widget_chest				= null;

	public void localize_strings(ProductVideoOfferChest product) {
		// Expects the arena list to contain the chest's arena ID.
		var arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == product.Chest.Arena);
		m_label_arena.text				= arena.DisplayArenaLevel;

		m_label_name.text				= StringDefinitions.DISPLAY_NAMES_CHEST[product.Chest.ChestType];
	}

	public void populate(ProductVideoOfferChest product) {
		pool_chest();
		m_widget_chest					= WidgetChest.create(product.Chest.ChestType, m_anchor);

		localize_strings(product);
	}

	void OnDisable() {
		pool_chest();
	}

	void pool_chest() {
		if (m_widget_chest != null) {
			m_widget_chest.return_to_pool();
			m_widget_chest					= null;
		}
	}

	[SerializeField] Transform	m_anchor			= null;
	[SerializeField] UILabel	m_label_arena		= null;
	[SerializeField] UILabel	m_label_name		= null;
}
