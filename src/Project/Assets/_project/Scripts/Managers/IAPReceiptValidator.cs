using System.Collections.Generic;

/// <summary>
/// Checks a purchase's receipt before the game asks its server to consume it: the store's proof must be there, read as the
/// store's receipt, and name the purchase's sku and transaction; the sku must be an offer of the game. The server checks the
/// purchase with the store again when it consumes the receipt (ShopConsumeIAP).
/// </summary>
public static class IAPReceiptValidator
{
	#region Enums
	public enum ValidationStatus
	{
		NOT_VALIDATED = 0,
		VALID = 1,
		INVALID = 2
	}
	#endregion

	#region Constants
	private const string KEY_SKU = "sku";
	private const string KEY_STORE = "store";
	private const string KEY_TRANSACTION_ID = "transaction_id";
	#endregion

	#region Public
	/// <summary>The receipt's status for that offer (the offer of the receipt's sku, null where the game has none).</summary>
	public static ValidationStatus validate(IAPReceipt receipt, IAPOffer offer)
	{
		if (receipt == null)
		{
			return ValidationStatus.INVALID;
		}

		receipt.send_count++;

		if (offer == null || offer.OfferID != receipt.sku || string.IsNullOrEmpty(receipt.store_receipt))
		{
			return ValidationStatus.INVALID;
		}

		Dictionary<string, object> proof = receipt.store_receipt.dictionary_from_json();
		if (proof == null)
		{
			return ValidationStatus.INVALID;
		}

		string store;
		string sku;
		string transaction_id;
		if (!DictHelper.try_get_object(proof, KEY_STORE, out store) || string.IsNullOrEmpty(store)
			|| !DictHelper.try_get_object(proof, KEY_SKU, out sku) || sku != receipt.sku
			|| !DictHelper.try_get_object(proof, KEY_TRANSACTION_ID, out transaction_id) || transaction_id != receipt.receipt_id)
		{
			return ValidationStatus.INVALID;
		}

		return ValidationStatus.VALID;
	}
	#endregion
}
