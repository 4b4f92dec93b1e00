/*
 * Displays one in-app purchase pack: its description, relative value, a countdown to expiration,
 * an available or sold-out state, and a row of ContentSlot entries that each show one card, chest
 * or currency item. populate clears every slot, then fills the slots from pack.Contents by index.
 * refresh toggles the purchased state, restarts the countdown and replays chest animations. A
 * successful purchase and OnDisable both call reset, so pooled chest and resource widgets go back
 * to their pools. A product that is not a ProductIAPPack hides the whole widget.
 */
using System.Linq;
using UnityEngine;

public class WidgetProductPack : WidgetProductIAP {
	public override void localize_strings() {
		base.localize_strings();

		for (var i = 0; i < m_content_slots.Length; ++i) {
			m_content_slots[i].localize_strings();
		}
	}

	public override void populate(object data) {
		base.populate(data);
		// ContentSlot.populate stops at the first matching content type and leaves the other
		// fields as they were, so clearing first keeps content from a previous pack from lingering
		// beside the new one.
		reset();
		
		var pack = Product as ProductIAPPack;
		if (pack == null) {
			NGUITools.SetActive(gameObject, false);
			return;
		}

		if (string.IsNullOrEmpty(pack.Description)) {
			NGUITools.SetActive(m_label_description, false);
		} else {
			NGUITools.SetActive(m_label_description, true);
			m_label_description.text = pack.Description;
		}

		m_label_relative_value.text = string.Format("x{0}", pack.RelativeValue);

		// Contents is read by slot position, so it must hold at least as many entries as
		// m_content_slots; a purchased pack leaves the slots empty.
		if (!pack.HasBeenPurchased) {
			var content = pack.Contents;
			for (var i = 0; i < m_content_slots.Length; ++i) {
				m_content_slots[i].populate(content[i]);
			}
		}
	}

	public override void refresh() {
		base.refresh();

		if (Product == null || !Product.IsAvailable) {
			NGUITools.SetActive(gameObject, false);
			return;
		}
		NGUITools.SetActive(gameObject, true);

		// Unity starts coroutines only on active objects. StopAllCoroutines keeps repeated
		// refreshes from running several countdowns at once, and the restart reads a fresh
		// expiration value.
		if (gameObject.activeInHierarchy) {
			StopAllCoroutines();
			StartCoroutine(timer_coroutine());
		}

		var pack = Product as ProductIAPPack;
		// The available and sold-out displays are mutually exclusive, and the price label is
		// hidden once the pack is bought.
		NGUITools.SetActive(m_display_available, !pack.HasBeenPurchased);
		NGUITools.SetActive(m_display_sold_out, pack.HasBeenPurchased);
		NGUITools.SetActive(m_label_price, !pack.HasBeenPurchased);

		if (!pack.HasBeenPurchased) {
			for (var i = 0; i < m_content_slots.Length; ++i) {
				m_content_slots[i].refresh();
			}
		}
	}

	public override void on_purchase_click() {
		var pack = Product as ProductIAPPack;
		if (pack.HasBeenPurchased) {
			UIBase.show_error_flyoff(m_parent_ui, Localization.Get("ERROR_OFFER_ALREADY_PURCHASED"));
			return;
		}

		base.on_purchase_click();
	}

	protected override void on_purchase_successful() {
		base.on_purchase_successful();

		// Switches to the sold-out state without waiting for a refresh, then releases the content
		// widgets, since a purchased pack shows no contents.
		NGUITools.SetActive(m_display_available, false);
		NGUITools.SetActive(m_display_sold_out, true);
		NGUITools.SetActive(m_label_price, false);
		reset();
	}

	void reset() {
		for (var i = 0; i < m_content_slots.Length; ++i) {
			m_content_slots[i].reset();
		}
	}

	/// <summary>
	/// Reads SecondsUntilExpiration once and subtracts 0.5 after each UIManager.WAIT_FOR_TIMER
	/// yield. For example, 2 seconds shows 2, 1.5, 1 and 0.5, then the loop ends and the labels
	/// show 0. Both timer labels are optional and get the same text.
	/// </summary>
	System.Collections.IEnumerator timer_coroutine() {
		string timer_text = null;
		var product_pack	= Product as ProductIAPPack;
		var seconds			= product_pack.SecondsUntilExpiration;
		while (seconds > 0) {
			timer_text = StringDefinitions.build_timer(seconds);
			if (m_label_timer != null) {
				m_label_timer.text = timer_text;
			}
			if (m_label_timer_sold_out != null) {
				m_label_timer_sold_out.text = timer_text;
			}
			yield return UIManager.WAIT_FOR_TIMER;
			seconds -= 0.5f;
		}
		timer_text = StringDefinitions.build_timer(0.0);
		if (m_label_timer != null) {
			m_label_timer.text = timer_text;
		}
		if (m_label_timer_sold_out != null) {
			m_label_timer_sold_out.text = timer_text;
		}
	}

	protected override void OnDisable() {
		base.OnDisable();
		reset();
	}

	/// <summary>
	/// Wired in the inspector. After reset and populate, at most one of the three content fields is
	/// set.
	/// </summary>
	[System.Serializable]
	class ContentSlot {
		[SerializeField] Transform		m_anchor_resource		= null;
		[SerializeField] Transform		m_anchor_chest			= null;
		[SerializeField] WidgetCardSlot	m_card_slot				= null;
		[SerializeField] UILabel		m_label_bottom			= null;
		[SerializeField] UILabel		m_label_top				= null;

		Animation						m_animation				= null;
		PackContentCard					m_content_card			= null;
		PackContentChest				m_content_chest			= null;
		PackContentCurrency				m_content_currency		= null;
		WidgetChest						m_widget_chest			= null;
		GameObject						m_widget_resource		= null;

		public void localize_strings() {
			if (m_content_card != null) {
				if (m_label_bottom != null) {
					m_label_bottom.text = m_content_card.CardDefinition.DisplayName;
				}
				if (m_label_top != null) {
					m_label_top.text	= string.Format("x{0}", m_content_card.Amount);
				}
			}
			if (m_content_chest != null) {
				var chest = m_content_chest.Chest;
				if (chest != null) {
					if (m_label_bottom != null) {
						m_label_bottom.text = chest.DisplayName;
					}
				}

				// The top label shows the level of the arena whose ID matches the chest's arena,
				// and is made visible only when such an arena exists.
				var arena = chest == null ? null : MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == chest.Arena);
				if (arena != null && m_label_top != null) {
					m_label_top.text = arena.DisplayArenaLevel;
					NGUITools.SetActive(m_label_top, true);
				}
			}
			if (m_content_currency != null) {
				if (m_label_bottom != null) {
					m_label_bottom.text = StringDefinitions.build_string(m_content_currency.Amount);
				}
			}
		}

		/// <summary>
		/// Tries card, then chest, then currency content. Any other content type, or a chest
		/// content whose Chest is null, leaves the slot without a widget.
		/// </summary>
		public void populate(PackContentBase content) {
			m_content_card = content as PackContentCard;
			if (m_content_card != null) {
				m_card_slot.set_card(m_content_card.CardReference);
				localize_strings();
				return;
			}

			m_content_chest = content as PackContentChest;
			if (m_content_chest != null) {
				var chest = m_content_chest.Chest;
				if (chest == null) {
					return;
				}
				m_widget_chest = WidgetChest.create(chest.ChestType, m_anchor_chest);
				// The Animation is looked up on the chest anchor once and cached; refresh plays it
				// only while a chest widget exists.
				if (m_animation == null) {
					m_animation = m_anchor_chest.GetComponent<Animation>();
				}

				localize_strings();
				refresh();
				return;
			}

			m_content_currency = content as PackContentCurrency;
			if (m_content_currency != null) {
				// Currency content hides the top label. The resource widget comes from
				// ResourceManager under the resource anchor and is returned to the pool in reset.
				NGUITools.SetActive(m_label_top, false);
				var product		= m_content_currency.DisplayProduct;
				m_widget_resource = ResourceManager.create(product.WidgetID, m_anchor_resource, true);
				NGUITools.SetActive(m_widget_resource, true);
				localize_strings();
			}
		}

		public void refresh() {
			if (m_animation != null && m_widget_chest != null) {
				m_animation.Play();
			}
		}

		public void reset() {
			if (m_card_slot != null) {
				m_card_slot.set_card(null);
			}
			if (m_widget_chest != null) {
				m_widget_chest.return_to_pool();
				m_widget_chest = null;
			}
			if (m_widget_resource != null) {
				ResourceManager.return_to_pool(m_widget_resource);
				m_widget_resource = null;
			}

			m_content_card = null;
			m_content_chest = null;
			m_content_currency = null;
		}
	}

	[SerializeField] ContentSlot[]	m_content_slots			= null;
	[SerializeField] GameObject[]	m_display_available		= null;
	[SerializeField] GameObject		m_display_sold_out		= null;
	[SerializeField] UILabel		m_label_description		= null;
	[SerializeField] UILabel		m_label_relative_value	= null;
	[SerializeField] UILabel		m_label_timer			= null;
	[SerializeField] UILabel		m_label_timer_sold_out	= null;
}
