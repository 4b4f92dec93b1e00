using System;
using System.Collections.Generic;

/// <summary>
/// A shop product bought with the game's own currencies (cards, chests, gold), through the game server (ShopBuyItem).
/// The spend is predicted while the request is out and the server's totals replace the prediction when it answers;
/// subclasses apply what the purchase gave (finalize_purchase) and may predict more (on_purchase_request / resolve_predictions).
///
/// Product data (one entry of the shop info's lists): "package_id", "title" (ProductBase), "price" (int, the unit price)
/// and "currency" (the server id of the price's currency, soft currency when absent).
/// Request (ShopBuyItem): "category" (Category), "package_id" (ProductID), "amount", "price" (the total the player was
/// shown), "currency". Reply: "currencies" (the new totals), what the subclass reads, and optionally "shop_info" (the shop
/// after the purchase, as ShopInfo answers it).
/// </summary>
public abstract class ProductStandard : ProductBase
{
	#region Constants
	private const string KEY_AMOUNT = "amount";
	private const string KEY_CATEGORY = "category";
	private const string KEY_CURRENCY = "currency";
	private const string KEY_ID = "id";
	private const string KEY_PACKAGE_ID = "package_id";
	private const string KEY_PRICE = "price";
	private const string KEY_TYPE = "type";
	#endregion

	#region Fields
	protected PlayerResourceChangeData m_price = new PlayerResourceChangeData(PlayerResourceType.CurrencySoft, 0);

	private string m_setup_key;
	private Dictionary<RESTfulServerCallBase, int> m_unresolved_price_predictions = new Dictionary<RESTfulServerCallBase, int>(2);
	#endregion

	#region Properties
	/// <summary>The shop category that the server files the product under ("Cards", "Chest", "Gold").</summary>
	public abstract string Category { get; }

	/// <summary>The price of one unit.</summary>
	public PlayerResourceChangeData Price
	{
		get
		{
			int unit_price = calculate_price(1);
			return unit_price == m_price.Amount ? m_price : new PlayerResourceChangeData(m_price.PlayerResourceType, unit_price);
		}
	}

	/// <summary>Set once the player has seen the product in the shop; cleared when the shop offers another product in its place.</summary>
	public bool WasAvailable { get; set; }

	/// <summary>Available, and not yet seen by the player.</summary>
	public bool IsNewlyAvailable
	{
		get { return IsAvailable && !WasAvailable; }
	}
	#endregion

	#region Public
	/// <summary>The price of that many units.</summary>
	public virtual int calculate_price(int amount)
	{
		return m_price.Amount * Math.Max(0, amount);
	}

	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		if (product_data != null)
		{
			setup_price(product_data);

			string setup_key = build_setup_key(product_data);
			if (setup_key != m_setup_key)
			{
				m_setup_key = setup_key;
				WasAvailable = false;
			}
		}

		base.setup(index, product_data, widget_id);
	}

	public override void purchase(ProductSource source, int amount = 1)
	{
		if (amount < 1 || !IsAvailable)
		{
			purchase_failed(source);
			return;
		}

		int price = calculate_price(amount);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_CATEGORY] = Category;
		data[KEY_PACKAGE_ID] = ProductID;
		data[KEY_AMOUNT] = amount;
		data[KEY_PRICE] = price;
		data[KEY_CURRENCY] = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_server_id(m_price.PlayerResourceType);

		RESTfulServerCallBase call = RESTfulServerCallManager.send(RESTfulActionType.ShopBuyItem, data, relay => on_buy_item_result(relay, source));
		if (call == null)
		{
			purchase_failed(source);
			return;
		}

		on_purchase_request(call);
	}

	public override void shutdown()
	{
		foreach (KeyValuePair<RESTfulServerCallBase, int> prediction in m_unresolved_price_predictions)
		{
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(m_price.PlayerResourceType, prediction.Value);
		}
		m_unresolved_price_predictions.Clear();
	}
	#endregion

	#region Protected
	/// <summary>Applies what the purchase gave from the server's reply (the currencies are applied already); false when the reply lacks it.</summary>
	protected virtual bool finalize_purchase(Dictionary<string, object> data)
	{
		return data != null && data.ContainsKey(PlayerResourceManager.KEY_CURRENCIES);
	}

	/// <summary>The request is out: shows the spend at once, until the server answers with the real totals.</summary>
	protected virtual void on_purchase_request(RESTfulServerCallBase call)
	{
		int amount;
		if (!DictHelper.try_get_int(call.Data, KEY_AMOUNT, out amount))
		{
			return;
		}

		int price = calculate_price(amount);
		m_unresolved_price_predictions[call] = price;
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(m_price.PlayerResourceType, -price);
	}

	/// <summary>The server answered the request: takes back what on_purchase_request predicted.</summary>
	protected virtual void resolve_predictions(RESTfulServerCallBase call)
	{
		int price;
		if (call == null || !m_unresolved_price_predictions.TryGetValue(call, out price))
		{
			return;
		}

		m_unresolved_price_predictions.Remove(call);
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(m_price.PlayerResourceType, price);
	}
	#endregion

	#region Private
	private void setup_price(Dictionary<string, object> product_data)
	{
		PlayerResourceType price_type = m_price.PlayerResourceType;
		string currency;
		if (DictHelper.try_get_object(product_data, KEY_CURRENCY, out currency))
		{
			PlayerResourceType parsed_type = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_player_resource_type_from_server_id(currency);
			if (parsed_type != PlayerResourceType.Invalid)
			{
				price_type = parsed_type;
			}
		}

		int price;
		if (!DictHelper.try_get_int(product_data, KEY_PRICE, out price))
		{
			price = 0;
		}

		m_price = new PlayerResourceChangeData(price_type, price);
	}

	private static string build_setup_key(Dictionary<string, object> product_data)
	{
		object id;
		object package_id;
		object type;
		product_data.TryGetValue(KEY_ID, out id);
		product_data.TryGetValue(KEY_PACKAGE_ID, out package_id);
		product_data.TryGetValue(KEY_TYPE, out type);
		return string.Format("{0}|{1}|{2}", id, package_id, type);
	}

	private void on_buy_item_result(GCServerRelay relay, ProductSource source)
	{
		RESTfulServerCallBase call = relay as RESTfulServerCallBase;
		resolve_predictions(call);

		if (!RESTfulServerCallManager.validate_response(call, PlayerResourceManager.KEY_CURRENCIES))
		{
			purchase_failed(source);
			return;
		}

		MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(call.ResponseData, transpose_source(source));

		if (!finalize_purchase(call.ResponseData))
		{
			purchase_failed(source);
			return;
		}

		// The shop after the purchase (a card's stock), where the server sent it.
		if (call.ResponseData.ContainsKey(ProductManager.KEY_SHOP_INFO))
		{
			MonoBehaviourSingleton<ProductManager>.Instance.apply_data(call.ResponseData);
		}

		finalize_purchase(source);
	}
	#endregion
}
