using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the receipts of real-money purchases until the game server has consumed them (then IAPManager deletes them):
/// pending (not validated yet), valid (waiting to be consumed) and invalid (the purchase failed or its proof did not hold).
/// Pending and valid receipts are money the player paid, so they are saved with the game's state and survive a restart;
/// invalid ones are kept for the session only.
/// </summary>
public class IAPReceiptManager : Singleton<IAPReceiptManager>
{
	#region Constants
	private const string SAVE_KEY_RECEIPTS = "IAPReceiptManager::Receipts";
	#endregion

	#region Events
	/// <summary>(receipt, its offer) A receipt was found valid: it waits to be consumed by the game server.</summary>
	public static event Action<IAPReceipt, IAPOffer> on_receipt_validated_event;
	/// <summary>A receipt was found invalid, or its purchase failed.</summary>
	public static event Action<IAPReceipt> on_receipt_invalidated_event;
	#endregion

	#region Fields
	private readonly List<IAPReceipt> m_receipts = new List<IAPReceipt>();
	#endregion

	#region Constructors
	private IAPReceiptManager()
	{
		load();
	}
	#endregion

	#region Properties
	public IEnumerable<IAPReceipt> all_pending_receipts
	{
		get { return get_receipts(IAPReceiptValidator.ValidationStatus.NOT_VALIDATED); }
	}

	public IEnumerable<IAPReceipt> all_valid_unconsumed_receipts
	{
		get { return get_receipts(IAPReceiptValidator.ValidationStatus.VALID); }
	}

	public IEnumerable<IAPReceipt> all_invalid_unconsumed_receipts
	{
		get { return get_receipts(IAPReceiptValidator.ValidationStatus.INVALID); }
	}
	#endregion

	#region Public
	/// <summary>The receipt with that id, or null.</summary>
	public IAPReceipt find_receipt(string receipt_id)
	{
		if (string.IsNullOrEmpty(receipt_id))
		{
			return null;
		}

		return m_receipts.Find(x => x.receipt_id == receipt_id);
	}

	/// <summary>Keeps the receipt (replacing one with the same id).</summary>
	public void add_receipt(IAPReceipt receipt)
	{
		if (receipt == null || string.IsNullOrEmpty(receipt.receipt_id))
		{
			return;
		}

		m_receipts.RemoveAll(x => x.receipt_id == receipt.receipt_id);
		m_receipts.Add(receipt);
		save();
	}

	/// <summary>Records the receipt's validation and tells the listeners: validated with its offer, or invalidated.</summary>
	public void set_validation_status(IAPReceipt receipt, IAPReceiptValidator.ValidationStatus status, IAPOffer offer)
	{
		if (receipt == null)
		{
			return;
		}

		if (!m_receipts.Contains(receipt))
		{
			m_receipts.Add(receipt);
		}

		receipt.validation_status = status;
		save();

		switch (status)
		{
			case IAPReceiptValidator.ValidationStatus.VALID:
				if (on_receipt_validated_event != null)
				{
					on_receipt_validated_event(receipt, offer);
				}
				break;

			case IAPReceiptValidator.ValidationStatus.INVALID:
				if (on_receipt_invalidated_event != null)
				{
					on_receipt_invalidated_event(receipt);
				}
				break;
		}
	}

	/// <summary>Forgets the receipts with those ids (consumed, or given up).</summary>
	public void delete_receipts(IEnumerable<string> receipt_ids)
	{
		if (receipt_ids == null)
		{
			return;
		}

		HashSet<string> ids = new HashSet<string>(receipt_ids);
		if (m_receipts.RemoveAll(x => ids.Contains(x.receipt_id)) > 0)
		{
			save();
		}
	}
	#endregion

	#region Private
	private IEnumerable<IAPReceipt> get_receipts(IAPReceiptValidator.ValidationStatus status)
	{
		return m_receipts.FindAll(x => x.validation_status == status);
	}

	private void load()
	{
		m_receipts.Clear();

		string json = SaveSystem.get_string(SAVE_KEY_RECEIPTS, string.Empty);
		List<object> saved_receipts = json.list_from_json();
		if (saved_receipts == null)
		{
			return;
		}

		for (int i = 0; i < saved_receipts.Count; i++)
		{
			IAPReceipt receipt = IAPReceipt.from_dictionary(saved_receipts[i] as Dictionary<string, object>);
			if (receipt != null && receipt.validation_status != IAPReceiptValidator.ValidationStatus.INVALID)
			{
				m_receipts.Add(receipt);
			}
		}
	}

	private void save()
	{
		List<object> saved_receipts = new List<object>(m_receipts.Count);
		for (int i = 0; i < m_receipts.Count; i++)
		{
			if (m_receipts[i].validation_status != IAPReceiptValidator.ValidationStatus.INVALID)
			{
				saved_receipts.Add(m_receipts[i].to_dictionary());
			}
		}

		SaveSystem.set_string(SAVE_KEY_RECEIPTS, saved_receipts.to_json());
	}
	#endregion
}
