/*
 * Shop offer for copies of one card, whose per-copy price rises with how many copies were already
 * bought from the starting stock. Purchases are predicted locally before the server answers:
 * predict_purchase adds to the pending totals and shifts card count, currency and shown inventory.
 * on_purchase_request moves the pending totals into a pooled PurchasePrediction keyed by the
 * server call. resolve_predictions reverses that call's deltas. finalize_purchase applies the card
 * inventory from the server reply, and shutdown returns outstanding predictions to the pool.
 */
using System;
using System.Collections.Generic;

public class ProductCard : ProductStandard
{
	/// <summary>
	/// Amount and price totals captured for one server call.
	/// </summary>
	private class PurchasePrediction
	{
		public int Amount
		{
			get;
			set;
		}

		public int Price
		{
			get;
			set;
		}
	}

	private const string KEY_BULK_PRICE = "bulk_price";

	private const string KEY_CARD_INVENTORY = "cardInventory";

	private const string KEY_ID = "id";

	private const string KEY_INVENTORY = "inventory";

	private const string KEY_STARTING_INVENTORY = "startingInventory";

	private PlayerResourceChangeData m_bulk_price;

	private int m_inventory;

	private int m_inventory_delta_prediction;

	/// <summary>
	/// Resolved predictions are returned here and reused instead of being reallocated.
	/// </summary>
	private List<PurchasePrediction> m_pool_purchase_prediction = new List<PurchasePrediction>(2);

	private Dictionary<RESTfulServerCallBase, PurchasePrediction> m_unresolved_predictions = new Dictionary<RESTfulServerCallBase, PurchasePrediction>(2);

	public static event Action<ProductCard, int> on_shop_card_purchased_event;

	public static event Action<ProductCard> on_shop_card_purchase_prediction_event;

	public CardDefinitionExternalBase CardDefinition
	{
		get;
		private set;
	}

	/// <summary>
	/// Totals of predict_purchase calls since the last request; zeroed when a request captures
	/// them.
	/// </summary>
	public int PendingPurchaseAmount
	{
		get;
		set;
	}

	public int PendingPurchasePrice
	{
		get;
		set;
	}

	public int StartingInventory
	{
		get;
		private set;
	}

	public override string Category => "Cards";

	/// <summary>
	/// Server stock plus the local delta, which is negative while predicted purchases are
	/// unresolved: stock 10 with 2 predicted gives 8.
	/// </summary>
	public int Inventory => m_inventory + m_inventory_delta_prediction;

	public override bool IsAvailable => CardDefinition != null;

	public CardReferenceBase CardReference
	{
		get
		{
			if (Main.CardManager.Inventory.TryGetValue(CardDefinition.BaseID, out CardInventory inventory))
			{
				return inventory.Card;
			}
			return Main.CardManager.get_card_reference(CardDefinition.BaseID, 1);
		}
	}

	public PlayerResourceChangeData PriceBulk => m_bulk_price;

	/// <summary>
	/// purchased = StartingInventory − Inventory, and each copy costs base + purchased × addend
	/// before purchased increments. E.g. starting 10, Inventory 8, base 20, addend 5 and amount 3:
	/// 30 + 35 + 40 = 105. An unknown rarity gives base −1 and addend 0, so the total is −amount;
	/// an amount of 0 or less gives 0.
	/// </summary>
	public override int calculate_price(int amount)
	{
		int purchased = StartingInventory - Inventory;
		int base_cost;
		int cost_addend;
		switch (CardDefinition.Rarity)
		{
		case CardRarity.Common:
			base_cost = ABVariables.SHOP_CARD_PURCHASES_COMMON_BASE_COST.Value;
			cost_addend = ABVariables.SHOP_CARD_PURCHASES_COMMON_COST_ADDEND.Value;
			break;
		case CardRarity.Rare:
			base_cost = ABVariables.SHOP_CARD_PURCHASES_RARE_BASE_COST.Value;
			cost_addend = ABVariables.SHOP_CARD_PURCHASES_RARE_COST_ADDEND.Value;
			break;
		case CardRarity.Epic:
			base_cost = ABVariables.SHOP_CARD_PURCHASES_EPIC_BASE_COST.Value;
			cost_addend = ABVariables.SHOP_CARD_PURCHASES_EPIC_COST_ADDEND.Value;
			break;
		case CardRarity.Legendary:
			base_cost = ABVariables.SHOP_CARD_PURCHASES_LEGENDARY_BASE_COST.Value;
			cost_addend = ABVariables.SHOP_CARD_PURCHASES_LEGENDARY_COST_ADDEND.Value;
			break;
		default:
			base_cost = -1;
			cost_addend = 0;
			break;
		}
		int total = 0;
		for (int i = 0; i < amount; i++)
		{
			total += base_cost + purchased * cost_addend;
			purchased++;
		}
		return total;
	}

	/// <summary>
	/// Without "cardInventory" nothing is applied and false is returned; otherwise the event
	/// receives the count returned by apply_inventory_data.
	/// </summary>
	protected override bool finalize_purchase(Dictionary<string, object> data)
	{
		Dictionary<string, object> card_inventory = null;
		if (!DictHelper.try_get_object(data, "cardInventory", out card_inventory, true))
		{
			return false;
		}
		int card_count = Main.CardManager.apply_inventory_data(card_inventory, CardInventorySource.ProductCard, null);
		if (ProductCard.on_shop_card_purchased_event != null)
		{
			ProductCard.on_shop_card_purchased_event(this, card_count);
		}
		return true;
	}

	private PurchasePrediction get_pooled_purchase_prediction()
	{
		PurchasePrediction prediction;
		if (m_pool_purchase_prediction.Count > 0)
		{
			prediction = m_pool_purchase_prediction.pop();
		}
		else
		{
			prediction = new PurchasePrediction();
		}
		return prediction;
	}

	/// <summary>
	/// Storing the totals under the call lets resolve_predictions undo exactly this request, and
	/// zeroing them starts a new batch for later predictions.
	/// </summary>
	protected override void on_purchase_request(RESTfulServerCallBase call)
	{
		PurchasePrediction prediction = get_pooled_purchase_prediction();
		prediction.Amount = PendingPurchaseAmount;
		prediction.Price = PendingPurchasePrice;
		m_unresolved_predictions[call] = prediction;
		PendingPurchaseAmount = 0;
		PendingPurchasePrice = 0;
	}

	/// <summary>
	/// Each delta applied by predict_purchase is reversed with the opposite sign. Calls with no
	/// stored prediction are ignored.
	/// </summary>
	protected override void resolve_predictions(RESTfulServerCallBase call)
	{
		if (m_unresolved_predictions.TryGetValue(call, out PurchasePrediction prediction))
		{
			Main.CardManager.predict_card_count_delta(CardDefinition.BaseID, -prediction.Amount);
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(m_price.PlayerResourceType, prediction.Price);
			m_inventory_delta_prediction += prediction.Amount;
			m_unresolved_predictions.Remove(call);
			m_pool_purchase_prediction.Add(prediction);
		}
	}

	/// <summary>
	/// Card count and shown inventory move by amount and currency by −price immediately, before the
	/// event is raised.
	/// </summary>
	public void predict_purchase(int amount, int price)
	{
		PendingPurchaseAmount += amount;
		PendingPurchasePrice += price;
		Main.CardManager.predict_card_count_delta(CardDefinition.BaseID, amount);
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.predict_resource_amount_delta(Price.PlayerResourceType, -price);
		m_inventory_delta_prediction -= amount;
		if (ProductCard.on_shop_card_purchase_prediction_event != null)
		{
			ProductCard.on_shop_card_purchase_prediction_event(this);
		}
	}

	/// <summary>
	/// CardDefinition is cleared first, so a failed parse leaves the product unavailable. All three
	/// keys are required. A missing "bulk_price" becomes int.MaxValue. The product ID is replaced
	/// by the index in decimal (index 3 gives "3"), overriding "package_id". localize_strings and
	/// refresh run again here because base.setup ran them before the definition was known.
	/// </summary>
	public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
	{
		base.setup(index, product_data, widget_id);
		CardDefinition = null;
		if (product_data != null && DictHelper.contains_all_keys(product_data, new string[] { "id", "inventory", "startingInventory" }) && DictHelper.try_get_object(product_data, "id", out string card_id, true) && DictHelper.try_get_int(product_data, "inventory", out int inventory, true) && DictHelper.try_get_int(product_data, "startingInventory", out int starting_inventory, true))
		{
			if (!DictHelper.try_get_int(product_data, "bulk_price", out int bulk_price, false))
			{
				bulk_price = int.MaxValue;
			}
			m_bulk_price = new PlayerResourceChangeData(m_price.PlayerResourceType, bulk_price);
			CardDefinition = Main.CardManager.get_definition_external(card_id);
			if (CardDefinition != null)
			{
				m_inventory = inventory;
				StartingInventory = starting_inventory;
				m_product_id = index.ToString("D");
				localize_strings();
				refresh();
			}
		}
	}

	/// <summary>
	/// Zeroing the delta and pending totals makes Inventory equal the server stock again.
	/// </summary>
	public override void shutdown()
	{
		foreach (PurchasePrediction prediction in m_unresolved_predictions.Values)
		{
			m_pool_purchase_prediction.Add(prediction);
		}
		m_unresolved_predictions.Clear();
		m_inventory_delta_prediction = 0;
		PendingPurchasePrice = 0;
		PendingPurchaseAmount = 0;
	}

	/// <summary>
	/// Leaves the name unchanged when no card definition is set.
	/// </summary>
	public override void localize_strings()
	{
		if (CardDefinition != null)
		{
			m_display_name_localized = CardDefinition.DisplayName;
		}
	}
}
