using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One real-money offer of the IAP catalog (IAPManager): its name ("currency_premium.tier1", "pack.premium.starter"), the
/// store's product id (OfferID, the sku), its price in US dollars, and its actions, which say what a purchase gives
/// (consumable_info: "CurrencyPremium" -> 80). The price in the player's currency comes from the store once IAPManager is
/// initialized. A sale may disable the offer (OfferEnabled) in favour of a sale offer.
///
/// Catalog entry: "name", "offer_id", "usd_price" (string), "enabled" (bool, true when absent), "consumables" (action
/// name -> value, see IAPOfferActionNameAttribute) and "entitlements" (names of the non-consumable things it unlocks).
/// </summary>
public class IAPOffer
{
	#region Constants
	private const string KEY_CONSUMABLES = "consumables";
	private const string KEY_ENABLED = "enabled";
	private const string KEY_ENTITLEMENTS = "entitlements";
	private const string KEY_NAME = "name";
	private const string KEY_OFFER_ID = "offer_id";
	private const string KEY_USD_PRICE = "usd_price";
	#endregion

	#region Statics
	private static Dictionary<string, Type> s_action_types;
	#endregion

	#region Events
	public event Action<IAPOffer> on_purchase_successful_event;
	/// <summary>(offer, reason)</summary>
	public event Action<IAPOffer, string> on_purchase_failed_event;
	#endregion

	#region Fields
	private readonly List<IAPOfferActionConsumable> m_actions = new List<IAPOfferActionConsumable>();
	private readonly Dictionary<string, int> m_consumable_info = new Dictionary<string, int>();
	private readonly List<string> m_entitlements = new List<string>();
	private GameObject m_game_object;
	#endregion

	#region Properties
	public string Name { get; private set; }

	/// <summary>The store's product id (sku).</summary>
	public string OfferID { get; private set; }

	/// <summary>The price in US dollars, as the catalog writes it ("4.99").</summary>
	public string USDPrice { get; private set; }

	/// <summary>The price as the store shows it, with its currency sign ("$4.99"); empty until the store answered.</summary>
	public string Price { get; private set; }

	/// <summary>The price in the player's currency; 0 until the store answered.</summary>
	public decimal PriceInLocalCurrency { get; private set; }

	/// <summary>ISO 4217 code of the player's currency; empty until the store answered.</summary>
	public string CurrencyCode { get; private set; }

	/// <summary>Offered now: enabled in the catalog, or by the running sale (and not disabled by it).</summary>
	public bool OfferEnabled { get; private set; }

	/// <summary>Enabled in the catalog, whatever the sales.</summary>
	public bool IsEnabledByDefault { get; private set; }

	/// <summary>Consumables that one purchase gives, by action name.</summary>
	public Dictionary<string, int> consumable_info
	{
		get { return m_consumable_info; }
	}
	#endregion

	#region Constructors
	private IAPOffer()
	{
		Price = string.Empty;
		CurrencyCode = string.Empty;
	}
	#endregion

	#region Public
	/// <summary>The offer of that catalog entry, its actions on a child of parent; null where the entry lacks its name or id.</summary>
	public static IAPOffer create(Dictionary<string, object> data, Transform parent)
	{
		IAPOffer offer = new IAPOffer();
		string name;
		string offer_id;
		if (!DictHelper.try_get_object(data, KEY_NAME, out name, true) || string.IsNullOrEmpty(name)
			|| !DictHelper.try_get_object(data, KEY_OFFER_ID, out offer_id, true) || string.IsNullOrEmpty(offer_id))
		{
			return null;
		}

		offer.Name = name;
		offer.OfferID = offer_id;

		string usd_price;
		offer.USDPrice = DictHelper.try_get_object(data, KEY_USD_PRICE, out usd_price, true) ? usd_price : string.Empty;

		bool enabled;
		offer.IsEnabledByDefault = !DictHelper.try_get_bool(data, KEY_ENABLED, out enabled) || enabled;
		offer.OfferEnabled = offer.IsEnabledByDefault;

		List<object> entitlements;
		if (DictHelper.try_get_object(data, KEY_ENTITLEMENTS, out entitlements))
		{
			for (int i = 0; i < entitlements.Count; i++)
			{
				string entitlement = entitlements[i] as string;
				if (!string.IsNullOrEmpty(entitlement))
				{
					offer.m_entitlements.Add(entitlement);
				}
			}
		}

		Dictionary<string, object> consumables;
		if (DictHelper.try_get_object(data, KEY_CONSUMABLES, out consumables))
		{
			offer.m_game_object = new GameObject(name);
			if (parent != null)
			{
				offer.m_game_object.transform.parent = parent;
			}

			foreach (KeyValuePair<string, object> consumable in consumables)
			{
				offer.add_action(consumable.Key, Convert.ToString(consumable.Value, CultureInfo.InvariantCulture));
			}
		}

		return offer;
	}

	/// <summary>Whether a purchase also unlocks something for good (besides its consumables).</summary>
	public bool has_entitlements()
	{
		return m_entitlements.Count > 0;
	}

	/// <summary>Buys the offer through the store (IAPManager); metrics_data goes to analytics, purchase_data with the receipt.</summary>
	public void purchase(Dictionary<string, string> metrics_data, Dictionary<string, object> purchase_data)
	{
		IAPManager.Instance.purchase(this, metrics_data, purchase_data);
	}

	/// <summary>The store's listing of the product: its price in the player's currency.</summary>
	public void apply_store_product(AppStoreProduct product)
	{
		if (product == null || product.Sku != OfferID)
		{
			return;
		}

		Price = product.PriceString ?? string.Empty;
		PriceInLocalCurrency = product.Price;
		CurrencyCode = product.CurrencyCode ?? string.Empty;
	}

	public void set_enabled(bool enabled)
	{
		OfferEnabled = enabled;
	}

	/// <summary>The store completed a purchase of the offer: its actions unlock what they give, and the listeners hear of it.</summary>
	public void notify_purchase_successful()
	{
		for (int i = 0; i < m_actions.Count; i++)
		{
			m_actions[i].unlock_from_purchase();
		}

		if (on_purchase_successful_event != null)
		{
			on_purchase_successful_event(this);
		}
	}

	public void notify_purchase_failed(string reason)
	{
		if (on_purchase_failed_event != null)
		{
			on_purchase_failed_event(this, reason);
		}
	}
	#endregion

	#region Private
	private void add_action(string action_name, string value)
	{
		Type action_type;
		if (!get_action_types().TryGetValue(action_name, out action_type))
		{
			Debug.LogWarning(string.Format("IAPOffer {0}: no offer action named {1}", Name, action_name));
			return;
		}

		IAPOfferActionConsumable action = m_game_object.AddComponent(action_type) as IAPOfferActionConsumable;
		if (action == null || !action.initialize(value))
		{
			return;
		}

		m_actions.Add(action);
		m_consumable_info[action_name] = action.get_num_consumables();
	}

	/// <summary>The offer action types of the game, by the name that their IAPOfferActionNameAttribute gives.</summary>
	private static Dictionary<string, Type> get_action_types()
	{
		if (s_action_types != null)
		{
			return s_action_types;
		}

		s_action_types = new Dictionary<string, Type>();
		foreach (Type type in typeof(IAPOfferActionConsumable).Assembly.GetTypes())
		{
			if (type.IsAbstract || !typeof(IAPOfferActionConsumable).IsAssignableFrom(type))
			{
				continue;
			}

			object[] attributes = type.GetCustomAttributes(typeof(IAPOfferActionNameAttribute), false);
			if (attributes.Length > 0)
			{
				s_action_types[((IAPOfferActionNameAttribute)attributes[0]).Name] = type;
			}
		}

		return s_action_types;
	}
	#endregion
}
