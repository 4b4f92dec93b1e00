/*
 * Static facade over IAPManager.Instance. The first read of IAPManagerInstance caches the manager
 * and subscribes to its static events. Those events are re-raised through this class's own events,
 * while PluginInitialized and IsSaleActive are recorded along the way. Subscription is lazy, so
 * handlers on this class get nothing until some member touches the manager, such as
 * PurchaseInProgress, process_sales, restore_transactions or an offer lookup. The
 * restore-transaction events accept handlers and discard them.
 */
using System;
using UnityEngine;

public static class IAPHelper
{
	public static event Action on_initialized_event;
	public static event Action<IAPOffer> on_purchase_successful_event;
	public static event Action<string> on_purchase_failed_event;
	public static event Action<string> on_purchase_initiated_event;
	public static event Action<string> OnRestoreTransactionsFailedEvent
	{
		// Empty accessors drop any handler, so it is never called.
		add { }
		remove { }
	}
	public static event Action OnRestoreTransactionsFinishedEvent
	{
		add { }
		remove { }
	}
	
	public static event Action<IIAPSale, IIAPSale> on_active_sale_changed_event;
	
	public static bool PluginInitialized
	{ get; private set; }
	
	public static bool IsSaleActive
	{ get; private set; }

	private static IAPManager m_iap_manager_instance = null;
	private static IAPManager IAPManagerInstance
	{
		get
		{
			if (m_iap_manager_instance == null)
			{
				m_iap_manager_instance = IAPManager.Instance;
				// Subscribing here ties event forwarding to the first access that caches the
				// manager.
				init(m_iap_manager_instance);
			}
			
			return m_iap_manager_instance;
		}
	}

	public static bool PurchaseInProgress
	{
		get
		{
			return IAPManagerInstance.PurchaseInProgress;
		}
	}

	private static void init(IAPManager iap_manager)
	{
		IAPManager.on_initialized_event += on_initialized_listener;
		IAPManager.on_purchase_successful_event += on_purchase_successful_listener;
		IAPManager.on_purchase_failed_event += on_purchase_failed_listener;
		IAPManager.on_purchase_initiated_event += on_purchase_initiated_listener;
		IAPManager.on_active_sale_changed_event += on_active_sale_changed_listener;
	}
	
	public static void process_sales()
	{
		IAPManagerInstance.process_sales();
	}
	
	public static void restore_transactions()
	{
		IAPManagerInstance.restore_transactions();
	}

	public static IAPOffer get_offer_by_id(string offer_id)
	{
		var result = IAPManagerInstance.get_offer_by_offer_id(offer_id);
		
		if (result == null)
		{
			Debug.LogError(string.Format("No offer for {0} in IAPManagerInstance", offer_id));
			return null;
		}
		
		return result;
	}
	
	public static IAPOffer get_offer_by_name(string offer_name, string override_name = null)
	{
		var result = IAPManagerInstance.get_offer_by_name(offer_name);
		
		if (result == null)
		{
			Debug.LogError(string.Format("No offer for {0} in IAPManagerInstance", offer_name));
			return null;
		}
		
		if (result.OfferEnabled)
		{
			return result;
		}
		
		// Not enabled, attempt to return override.
		if (string.IsNullOrEmpty(override_name))
		{
			return result;
		}
		
		result = IAPManagerInstance.get_offer_by_name(override_name);
		return result;
	}
	
	public static bool is_on_sale(string offer_name, string sale_name)
	{
		var parent_offer = IAPManagerInstance.get_offer_by_name(offer_name);
		
		// A sale counts only when the parent offer exists and is disabled, and the sale offer
		// exists and is enabled.
		if (parent_offer == null || parent_offer.OfferEnabled)
		{
			return false; 
		}
		
		var sale_offer = IAPManagerInstance.get_offer_by_name(sale_name);
		
		if (sale_offer != null && sale_offer.OfferEnabled)
		{
			return true;
		}
		
		return false;
	}
	

	
	private static void on_initialized_listener()
	{
		// Set before forwarding, so handlers already see PluginInitialized as true.
		PluginInitialized = true;
		
		if (on_initialized_event != null)
		{
			on_initialized_event.Invoke();
		}
	}
	
	private static void on_purchase_successful_listener(IAPOffer offer)
	{
		if (on_purchase_successful_event != null)
		{
			on_purchase_successful_event.Invoke(offer);
		}
	}
	
	private static void on_purchase_failed_listener(string reason)
	{
		if (on_purchase_failed_event != null)
		{
			on_purchase_failed_event.Invoke(reason);
		}
	}
	
	private static void on_purchase_initiated_listener(string sku)
	{
		if (on_purchase_initiated_event != null)
		{
			on_purchase_initiated_event.Invoke(sku);
		}
	}
	
	private static void on_active_sale_changed_listener(IIAPSale old_sale, IIAPSale new_sale)
	{
		// Updated before forwarding, so handlers see the new value.
		IsSaleActive = new_sale != null;
		
		if (on_active_sale_changed_event != null)
		{
			on_active_sale_changed_event.Invoke(old_sale, new_sale);
		}
	}
}
