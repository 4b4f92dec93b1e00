/*
 * Shop entry for a video offer. populate casts the product to four offer subtypes and activates
 * and fills only the displays whose casts succeed. refresh shows the available, pending or
 * unavailable state and starts a countdown to the offer's end. The static ExternalOfferManager
 * event is subscribed in Awake and removed in OnDestroy, and it triggers refresh while the widget
 * is active. Clicking a completed offer shows the wait until the next one.
 */
using UnityEngine;

public class WidgetProductVideoOffer : WidgetProductBase {
	private ProductVideoOfferBase m_product;
	private ProductVideoOfferCards m_product_cards;
	private ProductVideoOfferChest m_product_chest;
	private ProductVideoOfferCurrencyPremium m_product_currency_premium;
	private ProductVideoOfferCurrencySoft m_product_currency_soft;

	public override void localize_strings() {
		base.localize_strings();

		// Relocalizes only the displays whose typed product was set by the last populate.
		if (m_product_cards != null) {
			m_display_cards.localize_strings(m_product_cards);
		}

		if (m_product_chest != null) {
			m_display_chest.localize_strings(m_product_chest);
		}

		if (m_product_currency_premium != null) {
			m_display_currency_premium.localize_strings(m_product_currency_premium);
		}

		if (m_product_currency_soft != null) {
			m_display_currency_soft.localize_strings(m_product_currency_soft);
		}
	}

	public void on_offer_pending_info_click(ProductBase product) {
		// Toggles the info panel and plays its tweens only when it has just opened.
		NGUITools.SetActive(m_display_offer_info, !m_display_offer_info.activeSelf);
		if (m_display_offer_info.activeSelf) {
			UIHelper.play_tweens(m_display_offer_info);
		}
	}

	public override bool is_product_valid(ProductBase product) {
		return product is ProductVideoOfferBase;
	}

	public override void populate(object data) {
		// A null product leaves the previous product and displays untouched.
		if (data == null) {
			return;
		}
		m_product					= data as ProductVideoOfferBase;
		m_product_cards				= data as ProductVideoOfferCards;
		m_product_chest				= data as ProductVideoOfferChest;
		m_product_currency_premium	= data as ProductVideoOfferCurrencyPremium;
		m_product_currency_soft		= data as ProductVideoOfferCurrencySoft;

		NGUITools.SetActive(m_display_cards, m_product_cards != null);
		NGUITools.SetActive(m_display_chest, m_product_chest != null);
		NGUITools.SetActive(m_display_currency_premium, m_product_currency_premium != null);
		NGUITools.SetActive(m_display_currency_soft, m_product_currency_soft != null);

		if (m_product_cards != null) {
			m_display_cards.populate(m_product_cards);
		}

		if (m_product_chest != null) {
			m_display_chest.populate(m_product_chest);
		}

		if (m_product_currency_premium != null) {
			m_display_currency_premium.populate(m_product_currency_premium);
		}

		if (m_product_currency_soft != null) {
			m_display_currency_soft.populate(m_product_currency_soft);
		}

		base.populate(data);
	}
	
	public override void refresh() {
		base.refresh();

		if (m_product == null) {
			return;
		}

		NGUITools.SetActive(m_display_offer_available, !m_product.IsComplete);
		// The pending display needs both the confirmation-required variable and pending shop
		// offers, whether or not this offer is complete.
		NGUITools.SetActive(m_display_offer_pending, ABVariables.VIDEO_AWARD_CONFIRMATION_REQUIRED.Value && MonoBehaviourSingleton<ExternalOfferManager>.Instance.HasPendingShopOffers);
		NGUITools.SetActive(m_display_offer_unavailable, m_product.IsComplete);

		StartCoroutine(timer_coroutine());
	}

	public override void on_purchase_click() {
		if (m_product == null) {
			return;
		}

		if (m_product.IsComplete) {
			// Shows the same remaining time, OfferEndTime minus Main.CurrentTime, that the
			// countdown labels use.
			var wait_time = StringDefinitions.build_timer(m_product.OfferEndTime - Main.CurrentTime, 4);
			UIBase.show_error_flyoff(m_parent_ui, Localization.Format("DESCRIPTION_OFFERWALL_WAIT_FOR_NEXT_OFFER", wait_time));
			return;
		}

		purchase();
	}

	protected override void Awake() {
		base.Awake();
		ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		ExternalOfferManager.on_external_offers_updated_event -= on_external_offers_updated_listener;
	}

	/// <summary>
	/// refresh starts a coroutine, which Unity allows only on an object that is active in the
	/// hierarchy, so inactive widgets skip the update.
	/// </summary>
	void on_external_offers_updated_listener() {
		if (gameObject.activeInHierarchy) {
			refresh();
		}
	}

	/// <summary>
	/// Never ends on its own. Each tick recomputes the remaining time from Main.CurrentTime instead
	/// of counting down, and passes it to UIHelper.set_text with the label array.
	/// </summary>
	System.Collections.IEnumerator timer_coroutine() {
		while (true) {
			if (m_product != null) {
				UIHelper.set_text(m_label_offer_time, StringDefinitions.build_timer(m_product.OfferEndTime - Main.CurrentTime, 4));
			}
			yield return UIManager.WAIT_FOR_TIMER;
		}
	}

	[SerializeField] WidgetVideoOfferCards					m_display_cards					= null;
	[SerializeField] WidgetVideoOfferChest					m_display_chest					= null;
	[SerializeField] WidgetVideoOfferCurrencyPremium		m_display_currency_premium		= null;
	[SerializeField] WidgetVideoOfferCurrencySoft			m_display_currency_soft			= null;
	[SerializeField] GameObject								m_display_offer_available		= null;
	[SerializeField] GameObject								m_display_offer_info			= null;
	[SerializeField] GameObject								m_display_offer_pending			= null;
	[SerializeField] GameObject								m_display_offer_unavailable		= null;
	[SerializeField] UILabel[]								m_label_offer_time				= null;
}
