using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's side of the app store (wrapped by IAPHelper): the IAP catalog's offers, purchases through the store
/// (AppStore), their receipts (IAPReceiptManager, IAPReceiptValidator) and the catalog's sales.
///
/// A purchase that the store completes makes a receipt (the store's transaction id and proof), which is validated and then
/// waits, valid and unconsumed, until the game server consumes it (ProductManager, ShopConsumeIAP) and the game deletes it
/// (delete_receipts), which also finishes the transaction at the store. A purchase that the store does not complete
/// (cancelled, not paid, unknown product) makes an invalid receipt, so that the game offers to retry it (PopupPurchaseFailed).
///
/// The catalog is src/Resources/Data/IAP/IAPOffers.json: "offers" (see IAPOffer) and "sales" (see IAPSale).
/// </summary>
public class IAPManager : Singleton<IAPManager>
{
	#region Constants
	private const string CATALOG_PATH = "Data/IAP/IAPOffers";
	private const string KEY_OFFERS = "offers";
	private const string KEY_SALES = "sales";
	private const string METRICS_KEY_CURRENCY_CODE = "CurrencyCode";
	private const string METRICS_KEY_OFFER_ID = "OfferID";
	private const string METRICS_KEY_OFFER_NAME = "OfferName";
	private const string METRICS_KEY_PRICE = "Price";
	private const string METRICS_KEY_REASON = "Reason";
	private const string METRICS_KEY_USD_PRICE = "USDPrice";
	private const string METRICS_TYPE = "IAP";
	private const string REASON_PURCHASE_IN_PROGRESS = "purchase in progress";
	#endregion

	#region Statics
	private static Action s_on_initialized;
	private static bool s_is_initialized;
	#endregion

	#region Events
	/// <summary>The store answered with its products (prices). A listener added later is called at once.</summary>
	public static event Action on_initialized_event
	{
		add
		{
			s_on_initialized += value;
			if (s_is_initialized && value != null)
			{
				value();
			}
		}
		remove
		{
			s_on_initialized -= value;
		}
	}

	public static event Action<IAPOffer> on_purchase_successful_event;
	/// <summary>(reason) The store did not complete the purchase.</summary>
	public static event Action<string> on_purchase_failed_event;
	/// <summary>(sku) A purchase went to the store.</summary>
	public static event Action<string> on_purchase_initiated_event;
	/// <summary>(previous sale, running sale) Either may be null.</summary>
	public static event Action<IIAPSale, IIAPSale> on_active_sale_changed_event;
	#endregion

	#region Fields
	private readonly List<IAPOffer> m_offers = new List<IAPOffer>();
	private readonly Dictionary<string, IAPOffer> m_offers_by_name = new Dictionary<string, IAPOffer>();
	private readonly Dictionary<string, IAPOffer> m_offers_by_offer_id = new Dictionary<string, IAPOffer>();
	private readonly List<IIAPSale> m_sales = new List<IIAPSale>();
	private IIAPSale m_active_sale;
	private bool m_is_initializing;
	private GameObject m_offer_root;
	#endregion

	#region Properties
	public bool IsInitialized { get; private set; }

	/// <summary>A purchase is at the store, waiting for its answer.</summary>
	public bool PurchaseInProgress { get; private set; }

	/// <summary>The ids of the valid receipts that the game server has not consumed yet.</summary>
	public List<string> all_valid_unconsumed_receipt_ids
	{
		get { return Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts.Select(x => x.receipt_id).ToList(); }
	}
	#endregion

	#region Constructors
	private IAPManager()
	{
		load_catalog();
	}
	#endregion

	#region Public
	/// <summary>Asks the store for the offers' products (prices), validates the receipts that a previous run left pending,
	/// applies the running sale; then, where restore is set, asks the store for the purchases that the game has not finished.</summary>
	public void initialize(bool restore)
	{
		if (IsInitialized || m_is_initializing)
		{
			return;
		}

		m_is_initializing = true;
		List<string> skus = m_offers.Select(x => x.OfferID).ToList();
		AppStore.request_products(skus, products => on_store_products(products, restore));
	}

	public IAPOffer get_offer_by_name(string offer_name)
	{
		IAPOffer offer;
		return offer_name != null && m_offers_by_name.TryGetValue(offer_name, out offer) ? offer : null;
	}

	public IAPOffer get_offer_by_offer_id(string offer_id)
	{
		IAPOffer offer;
		return offer_id != null && m_offers_by_offer_id.TryGetValue(offer_id, out offer) ? offer : null;
	}

	/// <summary>Finds the catalog's running sale, enables and disables the offers by it, and tells the listeners when it changed.</summary>
	public void process_sales()
	{
		DateTime now = DateTime.UtcNow;
		IIAPSale active_sale = m_sales.FirstOrDefault(x => x.is_active(now));

		for (int i = 0; i < m_offers.Count; i++)
		{
			IAPOffer offer = m_offers[i];
			bool enabled = offer.IsEnabledByDefault;
			if (active_sale != null)
			{
				if (active_sale.EnabledOfferNames.Contains(offer.Name))
				{
					enabled = true;
				}
				if (active_sale.DisabledOfferNames.Contains(offer.Name))
				{
					enabled = false;
				}
			}
			offer.set_enabled(enabled);
		}

		if (active_sale == m_active_sale)
		{
			return;
		}

		IIAPSale previous_sale = m_active_sale;
		m_active_sale = active_sale;
		if (on_active_sale_changed_event != null)
		{
			on_active_sale_changed_event(previous_sale, active_sale);
		}
	}

	/// <summary>Buys the offer at the store; the answer comes on a later frame.</summary>
	public void purchase(IAPOffer offer, Dictionary<string, string> metrics_data, Dictionary<string, object> purchase_data)
	{
		if (offer == null)
		{
			return;
		}

		// One purchase at a time: the store is busy with the other one, which goes on.
		if (PurchaseInProgress)
		{
			offer.notify_purchase_failed(REASON_PURCHASE_IN_PROGRESS);
			return;
		}

		PurchaseInProgress = true;
		if (on_purchase_initiated_event != null)
		{
			on_purchase_initiated_event(offer.OfferID);
		}

		AppStore.purchase(offer.OfferID,
			store_receipt => on_store_purchase_succeeded(offer, store_receipt, metrics_data, purchase_data),
			reason => on_store_purchase_failed(offer, reason, metrics_data, purchase_data));
	}

	/// <summary>Asks the store for the paid purchases that the game has not finished, and validates those it does not know yet.</summary>
	public void restore_transactions()
	{
		AppStore.restore_transactions(on_store_transactions_restored);
	}

	/// <summary>The game is done with these receipts (consumed by the server, or given up): forgets them and finishes their transactions at the store.</summary>
	public void delete_receipts(IEnumerable<string> receipt_ids)
	{
		if (receipt_ids == null)
		{
			return;
		}

		List<string> ids = receipt_ids.ToList();
		for (int i = 0; i < ids.Count; i++)
		{
			AppStore.finish_transaction(ids[i]);
		}

		Singleton<IAPReceiptManager>.Instance.delete_receipts(ids);
	}
	#endregion

	#region Private
	private void load_catalog()
	{
		m_offer_root = new GameObject("IAPOffers");
		UnityEngine.Object.DontDestroyOnLoad(m_offer_root);

		TextAsset catalog_asset = Resources.Load<TextAsset>(CATALOG_PATH);
		Dictionary<string, object> catalog = catalog_asset != null ? catalog_asset.text.dictionary_from_json() : null;
		if (catalog == null)
		{
			Debug.LogError("IAPManager: no IAP catalog at Resources/" + CATALOG_PATH);
			return;
		}

		List<object> offers;
		if (DictHelper.try_get_object(catalog, KEY_OFFERS, out offers, true))
		{
			for (int i = 0; i < offers.Count; i++)
			{
				IAPOffer offer = IAPOffer.create(offers[i] as Dictionary<string, object>, m_offer_root.transform);
				if (offer == null || m_offers_by_name.ContainsKey(offer.Name) || m_offers_by_offer_id.ContainsKey(offer.OfferID))
				{
					continue;
				}

				m_offers.Add(offer);
				m_offers_by_name[offer.Name] = offer;
				m_offers_by_offer_id[offer.OfferID] = offer;
			}
		}

		List<object> sales;
		if (DictHelper.try_get_object(catalog, KEY_SALES, out sales))
		{
			for (int i = 0; i < sales.Count; i++)
			{
				IAPSale sale = IAPSale.create(sales[i] as Dictionary<string, object>);
				if (sale != null)
				{
					m_sales.Add(sale);
				}
			}
		}
	}

	private void validate_receipt(IAPReceipt receipt)
	{
		IAPOffer offer = get_offer_by_offer_id(receipt.sku);
		IAPReceiptValidator.ValidationStatus status = IAPReceiptValidator.validate(receipt, offer);
		Singleton<IAPReceiptManager>.Instance.set_validation_status(receipt, status, offer);
	}

	private void track_purchase_event(string event_name, IAPOffer offer, Dictionary<string, string> metrics_data, string reason)
	{
		Dictionary<string, string> data = metrics_data != null ? new Dictionary<string, string>(metrics_data) : new Dictionary<string, string>();
		data[METRICS_KEY_OFFER_ID] = offer.OfferID;
		data[METRICS_KEY_OFFER_NAME] = offer.Name;
		data[METRICS_KEY_USD_PRICE] = offer.USDPrice;
		data[METRICS_KEY_PRICE] = offer.PriceInLocalCurrency.ToString(CultureInfo.InvariantCulture);
		data[METRICS_KEY_CURRENCY_CODE] = offer.CurrencyCode;
		if (!string.IsNullOrEmpty(reason))
		{
			data[METRICS_KEY_REASON] = reason;
		}

		MetricEventData event_data = new MetricEventData(event_name, METRICS_TYPE, data);
		if (Metrics.MetricsWrapper != null)
		{
			Metrics.MetricsWrapper.track_metric_event(event_data, MetricsLevel.BASIC);
		}
		else
		{
			Singleton<Metrics>.Instance.track_metric_event(event_data, MetricsLevel.BASIC);
		}
	}
	#endregion

	#region Store Callbacks
	private void on_store_products(List<AppStoreProduct> products, bool restore)
	{
		for (int i = 0; i < products.Count; i++)
		{
			IAPOffer offer = get_offer_by_offer_id(products[i].Sku);
			if (offer != null)
			{
				offer.apply_store_product(products[i]);
			}
		}

		m_is_initializing = false;
		IsInitialized = true;
		process_sales();

		// Receipts that a previous run saved before it could validate them.
		List<IAPReceipt> pending_receipts = Singleton<IAPReceiptManager>.Instance.all_pending_receipts.ToList();
		for (int i = 0; i < pending_receipts.Count; i++)
		{
			validate_receipt(pending_receipts[i]);
		}

		s_is_initialized = true;
		if (s_on_initialized != null)
		{
			s_on_initialized();
		}

		if (restore)
		{
			restore_transactions();
		}
	}

	private void on_store_purchase_succeeded(IAPOffer offer, AppStoreReceipt store_receipt, Dictionary<string, string> metrics_data, Dictionary<string, object> purchase_data)
	{
		PurchaseInProgress = false;

		IAPReceipt receipt = IAPReceipt.create_paid(store_receipt.TransactionID, store_receipt.Sku, store_receipt.Receipt, purchase_data);
		Singleton<IAPReceiptManager>.Instance.add_receipt(receipt);

		track_purchase_event("Purchased", offer, metrics_data, null);
		offer.notify_purchase_successful();
		if (on_purchase_successful_event != null)
		{
			on_purchase_successful_event(offer);
		}

		validate_receipt(receipt);
	}

	private void on_store_purchase_failed(IAPOffer offer, string reason, Dictionary<string, string> metrics_data, Dictionary<string, object> purchase_data)
	{
		PurchaseInProgress = false;

		track_purchase_event("PurchaseFailed", offer, metrics_data, reason);
		offer.notify_purchase_failed(reason);
		if (on_purchase_failed_event != null)
		{
			on_purchase_failed_event(reason);
		}

		// The failed purchase's record, so that the game shows the failure and offers to retry it.
		IAPReceipt receipt = IAPReceipt.create_failed(offer.OfferID, reason, purchase_data);
		Singleton<IAPReceiptManager>.Instance.set_validation_status(receipt, IAPReceiptValidator.ValidationStatus.INVALID, offer);
	}

	private void on_store_transactions_restored(List<AppStoreReceipt> store_receipts)
	{
		for (int i = 0; i < store_receipts.Count; i++)
		{
			AppStoreReceipt store_receipt = store_receipts[i];

			// Known already: waiting for its validation or its consumption.
			if (Singleton<IAPReceiptManager>.Instance.find_receipt(store_receipt.TransactionID) != null)
			{
				continue;
			}

			IAPReceipt receipt = IAPReceipt.create_paid(store_receipt.TransactionID, store_receipt.Sku, store_receipt.Receipt, null);
			Singleton<IAPReceiptManager>.Instance.add_receipt(receipt);
			validate_receipt(receipt);
		}
	}
	#endregion
}
