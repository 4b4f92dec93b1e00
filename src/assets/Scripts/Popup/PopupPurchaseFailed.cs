/*
 * Retry popup for receipts whose processing timed out. Bad receipts wait in a static queue that
 * PopupProcessing fills, and show_if_pending takes them off one at a time. Retry needs a network
 * connection, a receipt that maps to a product, and room for the premium currency. When these
 * hold, it re-runs that product's IAP purchase once and dismisses.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupPurchaseFailed : PopupBase
{
	private static Queue<IAPReceipt> m_pending_bad_receipts = new Queue<IAPReceipt>(2);

	private IAPReceipt m_receipt;

	// Public.
	public static void add_pending_bad_receipt(IAPReceipt receipt)
	{
		m_pending_bad_receipts.Enqueue(receipt);
	}

	public static void clear_pending_receipts()
	{
		m_pending_bad_receipts.Clear();
	}

	/// <summary>
	/// Returns true while this popup is already active, so callers treat it as occupied, not as
	/// nothing pending.
	/// </summary>
	public static bool show_if_pending()
	{
		var popups = MonoBehaviourSingleton<PopupManager>.Instance;
		if (popups.is_active<PopupPurchaseFailed>())
		{
			return true;
		}

		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>())
		{
			return false;
		}

		if (m_pending_bad_receipts.Count < 1)
		{
			return false;
		}

		popups.get<PopupPurchaseFailed>()
			.show(m_pending_bad_receipts.Dequeue());
		return true;
	}

	// Interface.
	public void show(IAPReceipt receipt)
	{
		// The receipt must be set before show, since on_retry_click reads it and on_dismiss_start
		// clears it.
		m_receipt = receipt;
		show(UIShowSource.Untracked);
	}

	public void on_retry_click()
	{
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>()
				.show(null, UIShowSource.Untracked);
			return;
		}

		if (m_receipt == null)
		{
			dismiss();
			return;
		}

		var product = MonoBehaviourSingleton<ProductManager>.Instance.get_product_from_receipt(m_receipt);
		if (product == null)
		{
			dismiss();
			return;
		}

		var premium_this_transaction = product.get_amount(PlayerResourceType.CurrencyPremium);
		var total_premium = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(product.PlayerResourceType);
		// The comparison is written as total > MaxValue − amount so that total + amount is never
		// computed and cannot overflow. Example: with MaxValue 2147483647, total 2147483000 and a
		// 1000 purchase, the limit is 2147482647, so the error is shown.
		if (total_premium > (int.MaxValue - premium_this_transaction))
		{
			var resource_name = StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[PlayerResourceType.CurrencyPremium];
			var description = Localization.Format("DESCRIPTION_PLAYER_RESOURCE_OVERFLOW", new object[] { resource_name });
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>()
				.show(Localization.Get("TITLE_ERROR"), description, null, UIShowSource.Untracked);
			return;
		}

		product.purchase(ProductSource.IAP, 1);
		dismiss();
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		m_receipt = null;
	}
}
