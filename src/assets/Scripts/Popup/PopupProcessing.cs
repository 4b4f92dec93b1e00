/*
 * Blocking popup shown while an in-app purchase is in progress or receipts are still waiting. It
 * polls once a second and dismisses when nothing is pending. After a two-minute timeout, every
 * pending and unconsumed receipt ID is added to a static set and saved under a fixed key, and one
 * of those receipts is queued for PopupPurchaseFailed. The set persists across sessions, so
 * has_pending_receipts ignores those receipts from then on. setup must run before any other static
 * member, because the set starts out null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Use for timer to give up and save receipt ID
public class PopupProcessing : PopupBase
{
	// Constants.
	public const char DELIMITER_CHAR = '|';
	public const string DELIMITER_STRING = "|";
	/// <summary>
	/// Timed-out IDs are stored as one string joined with DELIMITER_STRING and split back with
	/// DELIMITER_CHAR, so the two constants must stay the same character.
	/// </summary>
	public const string SAVE_KEY_TIMED_OUT_RECEIPT_IDS = "PopupProcessing::TimedOutReceiptIDs";
	public const float TIMEOUT_SECONDS = 120f;

	[SerializeField]
	private UILabel m_label_processing;

	private static HashSet<string> s_timed_out_receipt_ids = null;

	private float m_timeout_end;
	private readonly WaitForSeconds m_wait_poll = new WaitForSeconds(1f);

	// Sigma.
	public static string[] TimedOutReceiptIDs { get { return s_timed_out_receipt_ids.ToArray(); } }

	// Public.
	public static void setup()
	{
		var saved_receipt_ids_string = SaveSystem.get_string(SAVE_KEY_TIMED_OUT_RECEIPT_IDS, string.Empty);
		if (string.IsNullOrEmpty(saved_receipt_ids_string))
		{
			s_timed_out_receipt_ids = new HashSet<string>();
		}
		else
		{
			// A saved value such as "a|b" becomes the set {a, b}; duplicates collapse.
			s_timed_out_receipt_ids = new HashSet<string>(saved_receipt_ids_string.Split(DELIMITER_CHAR));
		}
	}

	/// <summary>
	/// Returns true only when it actually shows the popup; it never shows over the loading screen.
	/// </summary>
	public static bool show_if_pending()
	{
		var screens = MonoBehaviourSingleton<ScreenManager>.Instance;
		if (screens.is_active<ScreenLoading>())
		{
			return false;
		}

		if (!has_pending_purchases())
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupProcessing>()
			.show();
		return true;
	}

	private static bool has_pending_purchases()
	{
		return IAPHelper.PurchaseInProgress || has_pending_receipts();
	}

	/// <summary>
	/// Both the pending list and the valid unconsumed list are checked; a receipt counts only if
	/// its ID has not timed out.
	/// </summary>
	private static bool has_pending_receipts()
	{
		var pending_receipts = Singleton<IAPReceiptManager>.Instance.all_pending_receipts;
		foreach (var receipt in pending_receipts)
		{
			if (!s_timed_out_receipt_ids.Contains(receipt.receipt_id))
			{
				return true;
			}
		}

		var unconsumed_receipts = Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts;
		foreach (var receipt in unconsumed_receipts)
		{
			if (!s_timed_out_receipt_ids.Contains(receipt.receipt_id))
			{
				return true;
			}
		}

		return false;
	}

	// Popup.
	public override bool navigate_backwards()
	{
		return false;
	}

	// Show/Dismiss.
	protected override void add_listeners()
	{
		base.add_listeners();
		IAPHelper.on_purchase_failed_event += on_purchase_failed_listener;
		IAPReceiptManager.on_receipt_invalidated_event += on_receipt_invalidated_listener;
		ProductManager.on_receipt_consume_failed_event += on_receipt_consume_failed_listener;
		ProductManager.on_receipt_consume_succeeded_event += on_receipt_consume_succeeded_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		IAPHelper.on_purchase_failed_event -= on_purchase_failed_listener;
		IAPReceiptManager.on_receipt_invalidated_event -= on_receipt_invalidated_listener;
		ProductManager.on_receipt_consume_failed_event -= on_receipt_consume_failed_listener;
		ProductManager.on_receipt_consume_succeeded_event -= on_receipt_consume_succeeded_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// The deadline is set after the coroutine starts, which is fine because the coroutine
		// waits a full second before its first read of m_timeout_end.
		StartCoroutine(poll_coroutine());
		m_timeout_end = Time.unscaledTime + TIMEOUT_SECONDS;
	}

	private IEnumerator poll_coroutine()
	{
		while (true)
		{
			yield return m_wait_poll;

			// Once past the deadline, this branch runs on every later tick until
			// has_pending_purchases turns false. Re-adding IDs already in the set leaves it
			// unchanged.
			if (m_timeout_end < Time.unscaledTime)
			{
				var pending_receipts = Singleton<IAPReceiptManager>.Instance.all_pending_receipts;
				foreach (var receipt in pending_receipts)
				{
					s_timed_out_receipt_ids.Add(receipt.receipt_id);
				}

				var unconsumed_receipts = Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts;
				foreach (var receipt in unconsumed_receipts)
				{
					s_timed_out_receipt_ids.Add(receipt.receipt_id);
				}

				SaveSystem.set_string(SAVE_KEY_TIMED_OUT_RECEIPT_IDS, string.Join(DELIMITER_STRING, s_timed_out_receipt_ids.ToArray()));

				// Prefers the first pending receipt and otherwise the first unconsumed one. If
				// both lists are empty, null is queued, and PopupPurchaseFailed's retry then just
				// dismisses.
				PopupPurchaseFailed.add_pending_bad_receipt(pending_receipts.FirstOrDefault() ?? unconsumed_receipts.FirstOrDefault());
			}

			if (!has_pending_purchases())
			{
				dismiss();
				break;
			}
		}
	}

	private void on_purchase_failed_listener(string reason)
	{
		// Only dismiss if there are no more pending receipts. Consumed receipts usually fail in via this event.
		if (!has_pending_receipts())
		{
			dismiss();
		}
	}

	/// <summary>
	/// Any receipt invalidation or consume result closes the popup outright, whichever receipt it
	/// concerns.
	/// </summary>
	private void on_receipt_invalidated_listener(IAPReceipt receipt)
	{
		dismiss();
	}

	private void on_receipt_consume_failed_listener(IAPReceipt receipt)
	{
		dismiss();
	}

	private void on_receipt_consume_succeeded_listener(IAPReceipt receipt)
	{
		dismiss();
	}
}
