/*
 * Shows a chest offer with its model, arena name and chest name. Confirming dismisses the popup
 * and opens the chest-open screen with the offer's reward.
 */
using UnityEngine;
using System.Linq;

public class WidgetOfferChest : WidgetOfferBase
{
	[SerializeField]
	private Transform m_anchor;
	[SerializeField]
	private UILabel m_label_arena_name;
	[SerializeField]
	private UILabel m_label_chest_name;

	private WidgetChest m_widget_chest;
	private ExternalOfferChest m_offer;

	public void populate(ExternalOfferChest offer)
	{
		NGUITools.SetActive(this, true);
		m_offer = offer;
		// Any chest from an earlier populate goes back to the pool before a new one is created.
		pool_resources();
		m_widget_chest = WidgetChest.create(offer.Chest.ChestType, m_anchor);
		// The arena is matched by ID to get its display level.
		Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == offer.Chest.Arena);
		m_label_arena_name.text = arena.DisplayArenaLevel;
		m_label_chest_name.text = StringDefinitions.DISPLAY_NAMES_CHEST[offer.Chest.ChestType];
	}

	public override void on_confirm()
	{
		NGUITools.FindInParents<PopupBase>(gameObject).dismiss();
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenChestOpen>().show(m_offer.ChestReward);
	}

	public override void pool_resources()
	{
		if(m_widget_chest != null)
		{
			m_widget_chest.return_to_pool();
			m_widget_chest = null;
		}
	}
}
