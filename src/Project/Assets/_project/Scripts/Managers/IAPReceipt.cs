using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The record of one real-money purchase of an IAP offer, kept (IAPReceiptManager) until the game server consumed it:
/// a paid purchase holds the store's transaction id (receipt_id) and proof (store_receipt); a purchase that the store did
/// not complete holds an id of its own, the reason, and is invalid at once. purchase_data is what the game sent with the
/// purchase (the server's offer id, the price shown, ...).
/// </summary>
public class IAPReceipt
{
	#region Constants
	private const string FAILED_RECEIPT_ID_PREFIX = "failed-";
	private const string KEY_FAILURE_REASON = "failure_reason";
	private const string KEY_PURCHASE_DATA = "purchase_data";
	private const string KEY_PURCHASE_TIME = "purchase_time";
	private const string KEY_RECEIPT_ID = "receipt_id";
	private const string KEY_SEND_COUNT = "send_count";
	private const string KEY_SKU = "sku";
	private const string KEY_STORE_RECEIPT = "store_receipt";
	private const string KEY_VALIDATION_STATUS = "validation_status";
	#endregion

	#region Fields
	public string receipt_id;
	public string sku;
	/// <summary>How many times the receipt was submitted for validation.</summary>
	public int send_count;
	public IAPReceiptValidator.ValidationStatus validation_status = IAPReceiptValidator.ValidationStatus.NOT_VALIDATED;
	/// <summary>The store's proof of payment (empty for a purchase the store did not complete).</summary>
	public string store_receipt;
	/// <summary>Why the store did not complete the purchase (empty for a paid one).</summary>
	public string failure_reason;
	public Dictionary<string, object> purchase_data;
	public DateTime purchase_time;
	#endregion

	#region Constructors
	private IAPReceipt()
	{
	}
	#endregion

	#region Public
	/// <summary>The receipt of a purchase that the store completed (paid), or restored.</summary>
	public static IAPReceipt create_paid(string transaction_id, string sku, string store_receipt, Dictionary<string, object> purchase_data)
	{
		IAPReceipt receipt = new IAPReceipt();
		receipt.receipt_id = transaction_id;
		receipt.sku = sku;
		receipt.store_receipt = store_receipt;
		receipt.failure_reason = string.Empty;
		receipt.purchase_data = purchase_data != null ? new Dictionary<string, object>(purchase_data) : new Dictionary<string, object>();
		receipt.purchase_time = DateTime.UtcNow;
		return receipt;
	}

	/// <summary>The record of a purchase that the store did not complete (cancelled, not paid, unknown product).</summary>
	public static IAPReceipt create_failed(string sku, string reason, Dictionary<string, object> purchase_data)
	{
		IAPReceipt receipt = new IAPReceipt();
		receipt.receipt_id = FAILED_RECEIPT_ID_PREFIX + Guid.NewGuid().ToString("N");
		receipt.sku = sku;
		receipt.store_receipt = string.Empty;
		receipt.failure_reason = reason ?? string.Empty;
		receipt.purchase_data = purchase_data != null ? new Dictionary<string, object>(purchase_data) : new Dictionary<string, object>();
		receipt.purchase_time = DateTime.UtcNow;
		return receipt;
	}

	/// <summary>The receipt saved as that data (to_dictionary), or null where the data is not a receipt.</summary>
	public static IAPReceipt from_dictionary(Dictionary<string, object> data)
	{
		IAPReceipt receipt = new IAPReceipt();
		if (!DictHelper.try_get_object(data, KEY_RECEIPT_ID, out receipt.receipt_id, true) || string.IsNullOrEmpty(receipt.receipt_id)
			|| !DictHelper.try_get_object(data, KEY_SKU, out receipt.sku, true))
		{
			return null;
		}

		DictHelper.try_get_int(data, KEY_SEND_COUNT, out receipt.send_count);
		DictHelper.try_get_enum(data, KEY_VALIDATION_STATUS, out receipt.validation_status);
		if (!DictHelper.try_get_object(data, KEY_STORE_RECEIPT, out receipt.store_receipt))
		{
			receipt.store_receipt = string.Empty;
		}
		if (!DictHelper.try_get_object(data, KEY_FAILURE_REASON, out receipt.failure_reason))
		{
			receipt.failure_reason = string.Empty;
		}
		if (!DictHelper.try_get_object(data, KEY_PURCHASE_DATA, out receipt.purchase_data))
		{
			receipt.purchase_data = new Dictionary<string, object>();
		}
		string purchase_time;
		if (!DictHelper.try_get_object(data, KEY_PURCHASE_TIME, out purchase_time)
			|| !DateTime.TryParse(purchase_time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out receipt.purchase_time))
		{
			receipt.purchase_time = DateTime.MinValue;
		}
		return receipt;
	}

	public Dictionary<string, object> to_dictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_RECEIPT_ID] = receipt_id;
		data[KEY_SKU] = sku;
		data[KEY_SEND_COUNT] = send_count;
		data[KEY_VALIDATION_STATUS] = validation_status.ToString();
		data[KEY_STORE_RECEIPT] = store_receipt;
		data[KEY_FAILURE_REASON] = failure_reason;
		data[KEY_PURCHASE_DATA] = purchase_data;
		data[KEY_PURCHASE_TIME] = purchase_time.ToString("o", CultureInfo.InvariantCulture);
		return data;
	}
	#endregion
}
