/*
 * Shop entry for a product paid with an in-game player resource. refresh shows the soft or premium
 * price icon along with the amount and price text, and on_purchase_click runs its checks before it
 * calls purchase.
 */
using UnityEngine;

public class WidgetProductPlayerResource : WidgetProductBase {
	[SerializeField] protected GameObject[]		m_icons_price_soft		= null;
	[SerializeField] protected GameObject		m_icon_price_premium	= null;

	public ProductStandardPlayerResource Product { get { return Data as ProductStandardPlayerResource; } }

	public override bool is_product_valid(ProductBase product) {
		return product is ProductStandardPlayerResource;
	}
	
	public override void refresh() {
		base.refresh();

		if (Product == null) {
			NGUITools.SetActive(gameObject, false);
			return;
		}
		Product.refresh();

		for (var i = 0; i < m_icons_price_soft.Length; ++i) {
			if (m_icons_price_soft[i] != null) {
				m_icons_price_soft[i].SetActive(Product.Price.PlayerResourceType == PlayerResourceType.CurrencySoft);
			}
		}
		if (m_icon_price_premium != null) {
			m_icon_price_premium.SetActive(Product.Price.PlayerResourceType == PlayerResourceType.CurrencyPremium);
		}

		if (m_label_amount != null) {
			m_label_amount.text = StringDefinitions.double_to_string(Product.Amount.Amount);
		}
		set_price_text();
	}
	
	public override void on_purchase_click() {
		// The checks run in order. First, the grant must not push the player's amount past
		// int.MaxValue: granting 1000 while holding more than int.MaxValue minus 1000 shows an
		// overflow error. Second, the price must be affordable; if not, the not-enough-currency
		// popup opens with purchase as its continuation.
		if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(Product.Amount.PlayerResourceType) > int.MaxValue - Product.Amount.Amount) {
			var message	= Localization.Format("DESCRIPTION_PLAYER_RESOURCE_OVERFLOW", StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[Product.Amount.PlayerResourceType]);
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), message);
			return;
		}

		if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(Product.Price)) {
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show(Product.Price, PlayerResourceSource.Invalid, null, ProductShowSource, purchase);
			return;
		}

		// A premium price at or above ABVariables.SHOP_CONFIRM_THRESHOLD goes through
		// confirm_purchase instead of buying at once.
		if (Product.Price.PlayerResourceType == PlayerResourceType.CurrencyPremium && Product.Price.Amount >= ABVariables.SHOP_CONFIRM_THRESHOLD.Value) {
			
			confirm_purchase(Product.Price);
			return;
		}

		purchase();
	}

	protected override void set_price_text() {
		if (Product == null || m_label_price == null) {
			return;
		}
		m_label_price.text = StringDefinitions.double_to_string(Product.Price.Amount);
	}
}
