/*
 * Popup for buying a chest product, built on the shared chest popup. Purchase checks currency
 * first, then asks for confirmation when the price is at or above an A/B threshold, and otherwise
 * buys at once. refresh adds the price label and button availability to the base refresh.
 */
using UnityEngine;

public class PopupProductChest : PopupChestBase
{
	[SerializeField]
	private UIButton m_button_purchase;

	[SerializeField]
	private UILabel m_label_price;

	private ProductChest m_product;

	// Interface.
	public void on_purchase_click()
	{
		if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_product.Price))
		{
			// If currency is short, the not-enough-currency popup is given purchase as its
			// follow-up, which skips the confirmation threshold.
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>()
				.show(m_product.Price, PlayerResourceSource.Invalid, null, UIShowSource.Untracked, purchase);
		}
		else if (m_product.Price.Amount >= ABVariables.SHOP_CONFIRM_THRESHOLD.Value)
		{
			confirm_purchase(m_product.DisplayName, m_product.Price, ShowSource);
		}
		else
		{
			purchase();
		}
	}

	public void show(ProductChest product)
	{
		if (product == null)
		{
			return;
		}

		m_product = product;
		// m_chest_definition is set before show so the base popup can display the chest.
		m_chest_definition = product.Chest;
		show();
	}

	// Refresh.
	protected override void refresh()
	{
		base.refresh();

		m_label_price.text = m_product.Price.Amount.ToString();
		m_button_purchase.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_product.Price);
	}

	protected override void purchase()
	{
		// The popup dismisses before the purchase is made.
		dismiss();
		m_product.purchase(ProductSource.Shop, 1);
	}
}
