/*
 * Shop popup for buying copies of one card, one at a time or in bulk. Each purchase is first
 * predicted on the product so the UI updates at once. A coroutine sends the real purchase only
 * after taps stop for m_purchase_buffer_threshold seconds, grouping rapid taps into one call.
 * OnDisable flushes whatever is still pending. refresh rebuilds labels, buttons and a pooled stack
 * of card widgets from the product's inventory and the player's predicted card count.
 * check_purchase_limits plays sold-out tweens or dismisses once the level's card cap is reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupProductCard : PopupBase
{
	[SerializeField]
	private UIButton m_button_purchase_bulk;

	[SerializeField]
	private UIButton m_button_purchase_single;

	[SerializeField]
	private WidgetCardSlotInventory m_card_slot;

	[SerializeField]
	private Transform[] m_card_stack_anchors;

	[SerializeField]
	private GameObject m_display_new;

	[SerializeField]
	private GameObject[] m_display_price_premium;

	[SerializeField]
	private GameObject[] m_display_price_soft;

	[SerializeField]
	private GameObject m_display_sold_out;

	[SerializeField]
	private UILabel m_label_price_bulk;

	[SerializeField]
	private UILabel m_label_price_one;

	[SerializeField]
	private UILabel m_label_purchase_bulk;

	[SerializeField]
	private UILabel m_label_stock;

	[SerializeField]
	private UILabel m_label_title;

	[SerializeField]
	private ParticleSystem m_particle_system_new_card;

	/// <summary>
	/// Seconds of tap inactivity before buffered purchases are sent; each new tap pushes the
	/// deadline forward.
	/// </summary>
	[SerializeField]
	private float m_purchase_buffer_threshold = 0.25f;

	private ProductCard m_product;
	private UITweener[] m_tweens_sold_out;

	private float m_pending_purchase_expire_time;
	private List<WidgetCardExternalBase> m_card_stack = new List<WidgetCardExternalBase>();

	// Interface.
	public void on_purchase_bulk()
	{
		try_purchase(calculate_bulk_amount(m_product));
	}

	public void on_purchase_single()
	{
		try_purchase(1);
	}

	/// <summary>
	/// A null product leaves the popup hidden, but m_product is still overwritten.
	/// </summary>
	public void show(ProductCard product)
	{
		m_product = product;
		if (product != null)
		{
			show();
		}
	}

	// Show/Dismiss.
	protected override void add_listeners()
	{
		base.add_listeners();
		ProductBase.on_purchased_event += on_purchased_listener;
		ProductBase.on_purchase_failed_event += on_purchase_failed_listener;
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		ProductBase.on_purchased_event -= on_purchased_listener;
		ProductBase.on_purchase_failed_event -= on_purchase_failed_listener;
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_clicked_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		NGUITools.SetActive(m_particle_system_new_card, true);
		m_particle_system_new_card.Stop();
		m_particle_system_new_card.Clear();

		// The buffer coroutine starts before the card check, so it also runs briefly if the popup
		// dismisses right away.
		StartCoroutine(buffer_purchases_coroutine());

		// The card slot must be set before refresh, because refresh reads m_card_slot.CardSize for
		// the stacked cards.
		if (!m_card_slot.set_card(m_product.CardReference)) // This will return false if the card cannot be found, i.e. quest rewards.
		{
			dismiss();
			return;
		}

		refresh();
		UIHelper.reset_tweens(m_tweens_sold_out, m_product.Inventory == 0);
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		// Pooled stack cards go back to the pool on dismiss, so the next show rebuilds the stack
		// from empty.
		while (m_card_stack.Count > 0)
		{
			var card_stack = m_card_stack.pop();
			card_stack.return_to_pool();
		}
	}

	protected override void purchase()
	{
		purchase(1);
	}

	// Purchase.
	private void try_purchase(int amount)
	{
		var price = m_product.calculate_price(amount);
		var currency_cost = new PlayerResourceChangeData(m_product.Price.PlayerResourceType, price);
		if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(currency_cost))
		{
			predict_purchase(amount, price);
		}
		else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>()
				.show(currency_cost, PlayerResourceSource.CardPurchase, m_product.CardDefinition.BaseID, UIShowSource.Untracked, () => predict_purchase(amount, price));
		}
	}

	private void predict_purchase(int amount, int price)
	{
		var base_id = m_product.CardDefinition.BaseID;
		var is_in_inventory = Main.CardManager.Inventory.ContainsKey(base_id);
		var predicted_count = Main.CardManager.get_predicted_card_count(base_id);
		// The unlocked flyoff and particles play only when the player has neither an inventory
		// entry nor any predicted copies, so they are tied to the first copy.
		if (!is_in_inventory && predicted_count < 1 && ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value)
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("PHRASE_UNLOCKED", false));
			m_particle_system_new_card.Play();
		}
		m_product.predict_purchase(amount, price);

		// Resetting the deadline on every prediction is what makes taps group together: the
		// coroutine waits until this time has passed.
		m_pending_purchase_expire_time = Time.unscaledTime + m_purchase_buffer_threshold;

		refresh();
		check_purchase_limits();
	}

	private void purchase(int amount)
	{
		m_product.purchase(ProductSource.Shop, amount);
	}

	private void refresh()
	{
		var bulk_amount = calculate_bulk_amount(m_product);
		var price = m_product.calculate_price(1);
		var bulk_price = m_product.calculate_price(bulk_amount);
		var price_type = m_product.Price.PlayerResourceType;

		int card_count, card_level;
		bool in_inventory;
		var max_allowed_cards = calculate_max_allowed_cards(m_product, out card_count, out card_level, out in_inventory);

		NGUITools.SetActive(m_display_new, !in_inventory && card_count < 1 && ABVariables.TUTORIAL_NEW_CARD_UX_ACTIVE.Value);
		NGUITools.SetActive(m_display_price_premium, price_type == PlayerResourceType.CurrencyPremium);
		NGUITools.SetActive(m_display_price_soft, price_type == PlayerResourceType.CurrencySoft);
		NGUITools.SetActive(m_button_purchase_bulk, m_product.Inventory > 0);
		NGUITools.SetActive(m_button_purchase_single, m_product.Inventory > 0);
		NGUITools.SetActive(m_display_sold_out, m_product.Inventory == 0);

		// The stack shows one fewer card than the stock, capped at the anchor count. Example:
		// stock 5 with 3 anchors gives 3 cards; stock 1 or 0 gives none.
		var stack_size = Mathf.Clamp(m_product.Inventory - 1, 0, m_card_stack_anchors.Length);
		// Extra cards are popped first, then missing ones are created from the current count
		// upward, so each anchor index is matched to one stack card.
		while (m_card_stack.Count > stack_size)
		{
			var card = m_card_stack.pop();
			card.return_to_pool();
		}

		for (var index = m_card_stack.Count; index < stack_size; index++)
		{
			var anchor = m_card_stack_anchors[index];
			var card = WidgetCardExternalBase.create(m_product.CardReference, anchor, false);
			// A create that returns null is skipped, so the stack can end up shorter than
			// stack_size, and the next refresh tries again.
			if (card != null)
			{
				card.ColliderEnabled = false;
				card.IsDragEnabled = false;
				card.LocalScale = m_card_slot.CardSize;
				card.set_mana_cost_display_active(false);
				m_card_stack.Add(card);
			}
		}

		m_button_purchase_bulk.isEnabled = card_count < max_allowed_cards; // Should be the level cap.
		m_button_purchase_single.isEnabled = card_count < max_allowed_cards; // Should be the level cap.
		m_button_purchase_bulk.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(price_type, bulk_price);
		m_button_purchase_single.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(price_type, price);

		m_label_price_bulk.text = bulk_price.ToString();
		m_label_price_one.text = price.ToString();
		m_label_purchase_bulk.text = Localization.Format("PHRASE_PURCHASE_BULK_CARDS", new object[] { bulk_amount });
		m_label_stock.text = m_product.Inventory.ToString();
		m_label_title.text = m_product.DisplayName;
	}

	/// <summary>
	/// The cap uses the owned level, or level 1 when the card is not in the inventory; card_count
	/// comes from the predicted count, so buffered purchases are included.
	/// </summary>
	private static int calculate_max_allowed_cards(ProductCard product, out int card_count, out int level, out bool in_inventory)
	{
		var base_id = product.CardDefinition.BaseID;
		card_count = Main.CardManager.get_predicted_card_count(base_id);

		CardInventory card_inventory;
		in_inventory = Main.CardManager.Inventory.TryGetValue(base_id, out card_inventory);
		if (in_inventory)
		{
			level = card_inventory.Level;
		}
		else
		{
			level = 1;
		}
		var max_allowed_cards = product.CardReference.CardDefinition.calculate_max_allowed_cards_for_level(level);
		return max_allowed_cards;
	}

	/// <summary>
	/// Limited by both stock and the remaining cap. Example: cap 10, predicted count 4, stock 3
	/// gives min(3, 6) = 3. It can be zero or negative when the count already meets the cap.
	/// </summary>
	private static int calculate_bulk_amount(ProductCard product)
	{
		int card_count, card_level;
		bool in_inventory;
		var max_allowed_cards = calculate_max_allowed_cards(product, out card_count, out card_level, out in_inventory);
		var remaining_allowed_purchases = max_allowed_cards - card_count;
		var bulk_amount = Mathf.Min(product.Inventory, remaining_allowed_purchases);
		return bulk_amount;
	}

	// Events.
	private void on_card_slot_clicked_listener(WidgetCardSlot slot)
	{
		if (IsShowing && slot == m_card_slot)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>()
				.show(slot.CardReference, show_inventory_buttons: false);
		}
	}

	private void on_purchased_listener(ProductBase product, ProductSource source)
	{
		// Purchase events from other products, or arriving while hidden, are ignored.
		if (!IsShowing || product != m_product)
		{
			return;
		}

		refresh();
		check_purchase_limits();
	}

	private void check_purchase_limits()
	{
		if (m_product.Inventory == 0)
		{
			UIHelper.play_tweens(m_tweens_sold_out);
		}
		else
		{
			int card_count, card_level;
			bool in_inventory;
			var max_allowed_cards = calculate_max_allowed_cards(m_product, out card_count, out card_level, out in_inventory);
			if (max_allowed_cards <= card_count)
			{
				dismiss();
			}
		}
	}

	private void on_purchase_failed_listener(ProductBase product, ProductSource source)
	{
		if (IsShowing)
		{
			refresh();
		}
	}

	// Deferred purchases. Fewer network and encryption operations if bulk buying.
	private IEnumerator buffer_purchases_coroutine()
	{
		while (true)
		{
			while (m_product.PendingPurchaseAmount < 1)
			{
				yield return null;
			}

			while (Time.unscaledTime < m_pending_purchase_expire_time)
			{
				yield return null;
			}
			
			make_pending_purchases();
		}
	}

	private void make_pending_purchases()
	{
		purchase(m_product.PendingPurchaseAmount);
		// Clearing the deadline lets the next buffered batch wait only for its own prediction's
		// deadline.
		m_pending_purchase_expire_time = 0f;
	}

	/// <summary>
	/// Pending predicted purchases are sent when the popup is disabled, so a dismiss inside the
	/// buffer window still completes them.
	/// </summary>
	private void OnDisable()
	{
		if (m_product != null && m_product.PendingPurchaseAmount > 0)
		{
			make_pending_purchases();
		}
	}

	// UnityEngine.
	protected override void Awake()
	{
		base.Awake();
		// The sold-out tweens are cached once from the sold-out display's children for reuse on
		// show and sell-out.
		m_tweens_sold_out = m_display_sold_out.GetComponentsInChildren<UITweener>();
	}
}
