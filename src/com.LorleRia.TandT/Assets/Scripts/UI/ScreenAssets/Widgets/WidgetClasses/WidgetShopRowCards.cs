/*
 * Card row that also shows a countdown to the card reset and plays the new-cards tweens. Once
 * those tweens finish, ProductManager records that the player has viewed the new cards.
 */
using System.Collections.Generic;
using UnityEngine;

public class WidgetShopRowCards : WidgetShopRowBase {
	UITweener[] m_tweens_new_cards;

	public override void populate(WidgetScrollableShop.WidgetData data) {
		base.populate(data);

		if (gameObject.activeInHierarchy) {
			// The countdown reads SecondsUntilCardsReset on each tick for as long as the coroutine
			// runs.
			StartCoroutine(card_timer_coroutine());
		}

		UIHelper.reset_tweens(m_tweens_new_cards, !MonoBehaviourSingleton<ProductManager>.Instance.HasNewCardsToView);
	}

	public override void on_products_updated() {
		try_show_new_cards();
	}

	public override void on_show_new_products() {
		try_show_new_cards();
	}

	void try_show_new_cards() {
		if (MonoBehaviourSingleton<ProductManager>.Instance.HasNewCardsToView) {
			// Marking the cards viewed waits for the tween's delay plus duration; with no tween it
			// happens at once.
			var cards_tween	= UIHelper.play_tweens(m_tweens_new_cards);
			if (cards_tween != null) {
				GameHelper.wait_to_call(this, on_new_cards_tween_complete, cards_tween.delay + cards_tween.duration);
			} else {
				on_new_cards_tween_complete();
			}
		}
	}

	System.Collections.IEnumerator card_timer_coroutine() {
		while (true) {
			m_label_card_timer.text = StringDefinitions.build_timer(MonoBehaviourSingleton<ProductManager>.Instance.SecondsUntilCardsReset);
			yield return UIManager.WAIT_FOR_TIMER;
		}
	}

	void on_new_cards_tween_complete() {
		MonoBehaviourSingleton<ProductManager>.Instance.set_player_viewed_new_cards();
	}
	
	protected override void Awake() {
		base.Awake();
		var tweens = new List<UITweener>();

		// Collects the tweeners on the first child of each product widget, skipping widgets that
		// have no children.
		foreach (var widget in m_widgets_product) {
			var widget_transform = widget.transform;
			if (widget_transform == null || widget_transform.childCount == 0) {
				continue;
			}

			tweens.AddRange(widget_transform.GetChild(0).GetComponents<UITweener>());
		}

		m_tweens_new_cards = tweens.ToArray();
	}
	

	[SerializeField] UILabel m_label_card_timer = null;
}
