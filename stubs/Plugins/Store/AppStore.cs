// Stand-in for the platform's app store (Google Play / App Store billing) that the game's IAPManager calls: the products listed in the store's
// console (list_product) with their prices, purchases and restores, each answered on a later frame; a purchase once the person has had the store's
// purchase sheet for a while. A purchase answers UNPAID (it fails as cancelled by the person) unless a test's own code paid for it beforehand
// (pay_next_purchase, which nothing outside the tests calls); a paid one succeeds with a receipt that the store can verify for a server
// (verify_receipt) and that stays restorable until the game finishes (consumes) it.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class AppStore
{
	public const string CURRENCY_CODE = "USD";
	public const string REASON_CANCELLED = "cancelled";
	public const string REASON_UNKNOWN_PRODUCT = "unknown product";
	/// <summary>How long the person has the store's purchase sheet before it answers (the game waits in the meantime).</summary>
	public const float PURCHASE_SHEET_SECONDS = 1f;

	private static readonly Dictionary<string, AppStoreProduct> s_products = new Dictionary<string, AppStoreProduct>();
	// Paid purchases by transaction id, and those that the game has not finished (consumed) yet.
	private static readonly Dictionary<string, AppStoreReceipt> s_paid = new Dictionary<string, AppStoreReceipt>();
	private static readonly List<AppStoreReceipt> s_unfinished = new List<AppStoreReceipt>();
	private static int s_paid_ahead;
	private static int s_transactions;

	/// <summary>Lists a product in the store's console (what the developer sets up for the app), priced in US dollars.</summary>
	public static void list_product(string sku, string title, decimal usd_price)
	{
		s_products[sku] = new AppStoreProduct
		{
			Sku = sku,
			Title = title,
			Price = usd_price,
			PriceString = "$" + usd_price.ToString("0.00", CultureInfo.InvariantCulture),
			CurrencyCode = CURRENCY_CODE
		};
	}

	/// <summary>The listed products among those skus (unknown skus are left out), on a later frame.</summary>
	public static void request_products(IEnumerable<string> skus, Action<List<AppStoreProduct>> on_products)
	{
		List<AppStoreProduct> found = new List<AppStoreProduct>();
		foreach (string sku in skus)
		{
			if (s_products.TryGetValue(sku, out AppStoreProduct product))
				found.Add(product);
		}
		StandInPump.later(() => on_products(found));
	}

	/// <summary>Buys the product: on a later frame, on_success with the receipt where it was paid for, else on_failure with the reason.</summary>
	public static void purchase(string sku, Action<AppStoreReceipt> on_success, Action<string> on_failure)
	{
		if (!s_products.ContainsKey(sku))
		{
			StandInPump.later(() => on_failure(REASON_UNKNOWN_PRODUCT));
			return;
		}
		bool paid = s_paid_ahead > 0;
		if (paid)
			s_paid_ahead--;
		StandInPump.later(() =>
		{
			if (!paid)
			{
				Debug.Log("AppStore: purchase of " + sku + " cancelled (not paid)");
				on_failure(REASON_CANCELLED);
				return;
			}
			string transaction_id = "TX" + (++s_transactions).ToString("D6", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			AppStoreReceipt receipt = new AppStoreReceipt
			{
				Sku = sku,
				TransactionID = transaction_id,
				Receipt = StandInJson.write(new Dictionary<string, object>
				{
					{ "store", "AppStore" },
					{ "sku", sku },
					{ "transaction_id", transaction_id },
					{ "purchase_time", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) }
				})
			};
			s_paid[transaction_id] = receipt;
			s_unfinished.Add(receipt);
			Debug.Log("AppStore: purchase of " + sku + " paid, transaction " + transaction_id);
			on_success(receipt);
		}, PURCHASE_SHEET_SECONDS);
	}

	/// <summary>The paid purchases that the game has not finished yet, on a later frame.</summary>
	public static void restore_transactions(Action<List<AppStoreReceipt>> on_restored)
	{
		List<AppStoreReceipt> restored = new List<AppStoreReceipt>(s_unfinished);
		StandInPump.later(() => on_restored(restored));
	}

	/// <summary>The game delivered the purchase (consumed it): it is no longer restored.</summary>
	public static void finish_transaction(string transaction_id)
	{
		s_unfinished.RemoveAll(receipt => receipt.TransactionID == transaction_id);
	}

	/// <summary>For a server stand-in: whether the receipt is one this store issued for a paid purchase (the store's receipt validation).</summary>
	public static bool verify_receipt(string receipt)
	{
		foreach (AppStoreReceipt paid in s_paid.Values)
		{
			if (paid.Receipt == receipt)
				return true;
		}
		return false;
	}

	/// <summary>For a server stand-in: the sku of the paid purchase of that transaction (the store's transaction lookup), or null where none was paid.</summary>
	public static string paid_sku(string transaction_id)
	{
		return transaction_id != null && s_paid.TryGetValue(transaction_id, out AppStoreReceipt receipt) ? receipt.Sku : null;
	}

	/// <summary>For a test's own code only: the person pays for the next purchase (each call pays for one more).</summary>
	public static void pay_next_purchase()
	{
		s_paid_ahead++;
	}
}
