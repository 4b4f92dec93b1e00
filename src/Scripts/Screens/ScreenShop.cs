using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen Shop.
/// </summary>
public class ScreenShop : ScreenScrollable
{
	//--------------------------------------------------------------------------
	//
	//
	// Boolean Flags for this Class
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// <see langword="private"/> <see langword="const"/> <see langword="int"/> ARENA_UNLOCK_LEVEL
	/// = 1;.
	/// </summary>
	/// 
	private const int ARENA_UNLOCK_LEVEL = 1;
	/// <summary>
	/// <see langword="private"/> <see langword="const"/> <see langword="string"/>
	/// DID_SHOW_FTUE_SCROLL_SAVE_KEY = "ScreenShop::DidShowFTUEScroll";.
	/// </summary>
	/// 
	private const string DID_SHOW_FTUE_SCROLL_SAVE_KEY = "ScreenShop::DidShowFTUEScroll";
	//--------------------------------------------------------------------------
	//
	//
	// Variables for this Class
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// [SerializeField] <see langword="private"/> <see langword="float"/> m_ftue_scroll_delay;.
	/// </summary>
	/// 
	[SerializeField]
	private float m_ftue_scroll_delay;
	
	/// <summary>
	/// [SerializeField] <see langword="private"/> UILabel m_label_unlock_level;.
	/// </summary>
	/// 
	[SerializeField]
	private UILabel m_label_unlock_level;
	/// <summary>
	/// [SerializeField] <see langword="private"/> UnityEngine.GameObject m_parent_locked;.
	/// </summary>
	/// 
	[SerializeField]
	private GameObject m_parent_locked;
	/// <summary>
	/// [SerializeField] <see langword="private"/> UnityEngine.GameObject m_parent_unlocked;.
	/// </summary>
	/// 
	[SerializeField]
	private GameObject m_parent_unlocked;
	/// <summary>
	/// <see langword="private"/> <see langword="bool"/> m_is_data_dirty;.
	/// </summary>
	/// 
	private bool m_is_data_dirty;
	
	/// <summary>
	/// <see langword="private"/> <see langword="bool"/> m_is_ftue_scrolling;.
	/// </summary>
	/// 
	private bool m_is_ftue_scrolling;
	/// <summary>
	/// <see langword="private"/> ISortable m_snap_data;.
	/// </summary>
	/// 
	private ISortable m_snap_data;
	/// <summary>
	/// <see langword="private"/> <see langword="string"/> m_target_sub_string =
	/// string.Empty;.
	/// </summary>
	/// 
	private string m_target_sub_string = string.Empty;
	//--------------------------------------------------------------------------
	//
	//
	// Functions for this Class
	//
	//
	//--------------------------------------------------------------------------
	/// <summary>
	/// <see langword="public"/> <see langword="static"/> <see langword="bool"/>
	/// HasRevealedNewProducts.
	/// </summary>
	/// 
	/// <value>The has revealed new products.</value>
	public static bool HasRevealedNewProducts { get; private set; }
	/// <summary>
	/// <see langword="public"/> <see langword="static"/> <see langword="bool"/> IsLocked.
	/// </summary>
	/// 
	/// <value>The is locked.</value>
	public static bool IsLocked { get; set; }
	/// <summary>
	/// <see langword="private"/> <see langword="bool"/> DidShowFTUEScroll.
	/// </summary>
	/// 
	/// <value>The did show FTUE scroll.</value>
	private bool DidShowFTUEScroll
	{
		get
		{
			// Stored in player settings, so the FTUE scroll plays once per saved profile, not once
			// per session; a missing key reads as false, so a fresh profile sees it.
			return Main.PlayerSettingsManager.get_bool(DID_SHOW_FTUE_SCROLL_SAVE_KEY, false);
	}
	set
	{
			Main.PlayerSettingsManager.set_bool(key: DID_SHOW_FTUE_SCROLL_SAVE_KEY, value: value);
	}
}
/// <summary>
/// <see langword="public"/> <see langword="override"/> <see langword="bool"/>
/// navigate_backwards().
/// </summary>
/// 
/// <returns>The navigate backwards.</returns>
public override bool navigate_backwards()
{
	// Back navigation is refused while input is disabled, such as during the FTUE scroll or a
	// purchase flyoff, so the screen cannot be left mid-animation.
	return !InputDisabled;
}
/// <summary>
/// <see langword="public"/> <see langword="void"/> show(string product_sub_string,
/// UIShowSource source).
/// </summary>
/// 
/// <param name="product_sub_string"><see langword="string"/>.</param>
/// <param name="source">UIShowSource.</param>
public void show(string product_sub_string, UIShowSource source = UIShowSource.Untracked)
{
	// The target is stored before the branch so that on_show_start can still pick it up when the
	// screen is not yet showing.
	m_target_sub_string = product_sub_string;
	// A null or empty target closes the shop instead of opening it.
	if (string.IsNullOrEmpty(value: m_target_sub_string))
	{
		dismiss();
		return;
	}
	// Already showing means no show cycle will run, so snap now; otherwise on_show_start snaps
	// after rebuilding the data.
	if (IsShowing)
	{
		snap_to_target();
	}
	else
	{
		show(source: source);
	}
}
/// <summary>
/// <see langword="public"/> <see langword="override"/> <see langword="void"/> refresh().
/// </summary>
/// 
public override void refresh()
{
	// Exactly one of the locked and unlocked parents is active at any time.
	NGUITools.SetActive(go: m_parent_locked, state: IsLocked);
	NGUITools.SetActive(go: m_parent_unlocked, state: !IsLocked);
	// Un-Locked.
	if (!IsLocked)
	{
		// -1 means no position to restore; is_index_valid rejects it below, so nothing snaps.
		int snap_index = -1;
		if (m_scrollable_base.Data != null)
		{
			// Prefer the row holding the last purchased product, set by on_purchased_listener,
			// else the row nearest the current scroll. The index is read from the old data before
			// any rebuild, and m_snap_data is consumed once.
			snap_index = m_scrollable_base.Data.IndexOf(item: m_snap_data ?? m_scrollable_base.ClosestData);
			m_snap_data = null;
		}
		// Full rebuild only when marked dirty or when there is nothing to show; otherwise the
		// existing rows are just redrawn.
		if (m_is_data_dirty || m_scrollable_base.Data == null || m_scrollable_base.Data.Count == 0)
		{
			fetch_data(snap_index: snap_index);
		}
		else
		{
			m_scrollable_base.refresh();
		}
		// If fetch_data_coroutine had to wait for ProductManager setup, Data is still the old list
		// here; the coroutine snaps again with the same index after the rebuild.
		if (ListExtensions.is_index_valid<ISortable>(m_scrollable_base.Data, snap_index))
		{
			m_scrollable_base.snap_to_data(data: m_scrollable_base.Data[index: snap_index]);
		}
	}
	// Locked.
	else
	{
		// The locked view only shows the requirement, formatted with ARENA_UNLOCK_LEVEL.
		m_label_unlock_level.text = Localization.Format("PHRASE_AT_ARENA", ARENA_UNLOCK_LEVEL);
	}
}
/// <summary>
/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
/// on_data_available(ISortable[] data).
/// </summary>
/// 
/// <param name="data">ISortable[].</param>
protected override void on_data_available(ISortable[] data)
{
	base.on_data_available(data: data);
	// Data was just replaced, so later refreshes only redraw until something marks it dirty again.
	m_is_data_dirty = false;
}
/// <summary>
/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
/// on_show_start().
/// </summary>
/// 
protected override void on_show_start()
{
	base.on_show_start();
	// Cleared on every show so the reveal runs again; on_show_new_products sets it back to true.
	HasRevealedNewProducts = false;
	// Forces a rebuild on every show, so products that changed while hidden are picked up.
	m_is_data_dirty = true;
	refresh();
	if (!IsLocked)
	{
		// Snap To Target.
		if (string.IsNullOrEmpty(value: m_target_sub_string) && MonoBehaviourSingleton<ProductManager>.Instance.HasNewPack)
		{
			m_target_sub_string = "pack.premium";
		}
		// A target wins over the FTUE scroll, which then stays pending for a later show because
		// its flag is not set.
		if (!string.IsNullOrEmpty(value: m_target_sub_string))
		{
			snap_to_target();
		}
		// Did Not See FTUE Scroll.
		else if (!DidShowFTUEScroll)
		{
			StartCoroutine(routine: ftue_scroll_coroutine());
		}
		else
		{
			GameHelper.wait_to_call(mono_behaviour: this, callback: force_redraw, delay: 0f);
		}
		// Wait To Show New Product.
		GameHelper.wait_to_call_while(mono_behaviour: this,
			callback: on_show_new_products,
			predicate: () => MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning && m_is_ftue_scrolling);
		// Update.
		MonoBehaviourSingleton<NoticeManager>.Instance.LastShopCardsNoticeTime = Main.CurrentTime;
		// Pack timers are started only when the shop is shown unlocked.
		MonoBehaviourSingleton<ProductManager>.Instance.activate_pack_timers();
	}
}
/// <summary>
/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
/// on_dismiss_start().
/// </summary>
/// 
protected override void on_dismiss_start()
{
	base.on_dismiss_start();
	// Nothing has been fetched yet, so there are no products to mark.
	if (m_scrollable_base.Data == null)
	{
		return;
	}
	// Set Products.
	for (int i = 0; i < m_scrollable_base.Data.Count; i++)
	{
		// Every row in Data is built by fetch_data_coroutine as a WidgetData.
		WidgetScrollableShop.WidgetData shop_data = m_scrollable_base.Data[index: i] as WidgetScrollableShop.WidgetData;
		for (int j = 0; j < shop_data.Products.Count; j++)
		{
			ProductStandard product_standard = shop_data.Products[index: j] as ProductStandard;
			if (product_standard != null)
			{
				// Only ProductStandard entries carry WasAvailable; other product types in the row
				// are skipped.
				product_standard.WasAvailable = true;
			}
		}
	}
}
/// <summary>
/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
/// add_listeners().
/// </summary>
/// 
protected override void add_listeners()
{
	// Each subscription here has a matching removal in remove_listeners; keep both lists in step.
	// on_purchased_listener is added in Awake instead, so purchases are seen while hidden.
	base.add_listeners();
	// External Offers.
	ExternalOfferManager.on_external_offers_add_ended_event +=
		on_external_offers_add_ended_listener;
	ExternalOfferManager.on_external_offers_add_started_event +=
		on_external_offers_add_started_listener;
	ExternalOfferManager.on_external_offers_show_offer_wall_ended_event +=
		on_external_offers_show_offer_wall_ended_listener;
	ExternalOfferManager.on_external_offers_show_offer_wall_started_event +=
		on_external_offers_show_offer_wall_started_listener;
	ExternalOfferManager.on_external_offers_show_video_ended_event +=
		on_external_offers_show_video_ended_listener;
	ExternalOfferManager.on_external_offers_show_video_started_event +=
		on_external_offers_show_video_started_listener;
	ExternalOfferManager.on_external_offers_s2s_ended_event += on_external_offers_s2s_ended_listener;
	ProductManager.on_products_updated_event += on_products_updated_listener;
	PlayerResource.on_currency_premium_changed_event += on_currency_premium_changed_listener;
}
/// <summary>
/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
/// remove_listeners().
/// </summary>
/// 
protected override void remove_listeners()
{
	base.remove_listeners();
	ExternalOfferManager.on_external_offers_add_ended_event -=
		on_external_offers_add_ended_listener;
	ExternalOfferManager.on_external_offers_add_started_event -=
		on_external_offers_add_started_listener;
	ExternalOfferManager.on_external_offers_show_offer_wall_ended_event -=
		on_external_offers_show_offer_wall_ended_listener;
	ExternalOfferManager.on_external_offers_show_offer_wall_started_event -=
		on_external_offers_show_offer_wall_started_listener;
	ExternalOfferManager.on_external_offers_show_video_ended_event -=
		on_external_offers_show_video_ended_listener;
	ExternalOfferManager.on_external_offers_show_video_started_event -=
		on_external_offers_show_video_started_listener;
	ExternalOfferManager.on_external_offers_s2s_ended_event -= on_external_offers_s2s_ended_listener;
	ProductManager.on_products_updated_event -= on_products_updated_listener;
	PlayerResource.on_currency_premium_changed_event -= on_currency_premium_changed_listener;
}
/// <summary>
/// <see langword="protected"/> <see langword="override"/> <see langword="void"/>
/// fetch_data().
/// </summary>
/// 
protected override void fetch_data()
{
	// -1 restores no scroll position after the rebuild.
	StartCoroutine(routine: fetch_data_coroutine(snap_index: -1));
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> fetch_data(<see langword="int"/>
/// snap_index).
/// </summary>
/// 
/// <param name="snap_index"><see langword="int"/>.</param>
private void fetch_data(int snap_index)
{
	StartCoroutine(routine: fetch_data_coroutine(snap_index: snap_index));
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> fetch_data<T>(List<T> products, List<WidgetScrollableShop.WidgetData> data).
/// </summary>
/// 
/// <param name="products">List&lt;T&gt;.</param>
/// <param name="data">List&lt;WidgetScrollableShop.WidgetData&gt;.</param>
/// 
/// <typeparam name="T"></typeparam>
private void fetch_data<T>(List<T> products, List<WidgetScrollableShop.WidgetData> data) where T : ProductBase
{
	// Packs the available products of one type into rows of up to get_max_products<T>() each and
	// keeps a trailing partial row. With a max of 3, seven available products give rows of 3, 3
	// and 1.
	WidgetScrollableShop.WidgetData shop_data = null;
	int product_count = products.Count;
	for (int i = 0; i < product_count; i++)
	{
		T product = products[index: i];
		// Skip.
		if (!product.IsAvailable)
		{
			// Unavailable products take no slot.
			continue;
		}
		// Add.
		if (shop_data == null)
		{
			shop_data = new WidgetScrollableShop.WidgetData();
		}
		shop_data.add_product(product: product);
		// Premium IAP currency products never close a row on the count check, so all of them share
		// one row; with a max of 3, five such products make one row of 5.
		bool is_iap_premium_product = product as ProductIAPCurrencyPremium != null;
		if (shop_data.Products.Count == WidgetScrollableShop.get_max_products<T>() &&
			!is_iap_premium_product)
		{
			data.Add(item: shop_data);
			shop_data = null;
		}
	}
	// Add.
	if (product_count > 0 && products[index: 0] is ProductCard)
	{
		// Video offers go only after a list whose first entry is a ProductCard. They join the last
		// open row without the max check, so that row can exceed it, and an empty card list gets
		// none.
		List<ProductVideoOfferBase> video_offers = MonoBehaviourSingleton<ProductManager>.Instance.
			get_available_products_video_offers();
		for (int i = 0; i < video_offers.Count; i++)
		{
			if (shop_data == null)
			{
				shop_data = new WidgetScrollableShop.WidgetData();
			}
			shop_data.add_product(product: video_offers[index: i]);
		}
	}
	// Flushes the partial row, including one that holds only video offers.
	if (shop_data != null)
	{
		data.Add(item: shop_data);
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> force_redraw().
/// </summary>
/// 
private void force_redraw()
{
	// Force UI to update by moving the scroll view while paused (frozen).
	m_scrollable_base.move_scroll_view_transform(dy: 1f, is_local: false);
	// Net movement is zero: the pair returns the view to where it was while still counting as a
	// move.
	m_scrollable_base.move_scroll_view_transform(dy: -1f, is_local: false);
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> on_show_new_products().
/// </summary>
/// 
private void on_show_new_products()
{
	// Runs once the wait set up in on_show_start ends; every widget is expected to be a
	// WidgetScrollableShop.
	for (int i = 0; i < m_scrollable_base.Widgets.Length; i++)
	{
		WidgetScrollableShop widget = m_scrollable_base.Widgets[i] as WidgetScrollableShop;
		widget.on_show_new_products();
	}
	// Update.
	HasRevealedNewProducts = true;
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> snap_to_target().
/// </summary>
/// 
private void snap_to_target()
{
	// Returning here leaves m_target_sub_string unconsumed, so it is still used on a later
	// unlocked show.
	if (IsLocked)
	{
		return;
	}
	WidgetScrollableShop.WidgetData data = null;
	if (!string.IsNullOrEmpty(value: m_target_sub_string))
	{
		data = get_data(sub_string: m_target_sub_string);
	}
	// Consumed so a later show does not snap to it again; a target that matches nothing still
	// schedules the call, with null data.
	m_target_sub_string = string.Empty;
	// The lambda captures the row found now, not one looked up when the call fires.
	GameHelper.wait_to_call(mono_behaviour: this,
		callback: () => { m_scrollable_base.snap_to_data(data: data); },
		delay: 0f);
}
/// <summary>
/// <see langword="private"/> WidgetScrollableShop.WidgetData get_data(ProductBase product).
/// </summary>
/// 
/// <returns>The data.</returns>
/// <param name="product">Product.</param>
private WidgetScrollableShop.WidgetData get_data(ProductBase product)
{
	// Matches by reference and returns the first row containing the product; null when there is no
	// data or no match.
	if (m_scrollable_base.Data == null)
	{
		return null;
	}
	// Iterate.
	for (int i = 0; i < m_scrollable_base.Data.Count; i++)
	{
		WidgetScrollableShop.WidgetData data = m_scrollable_base.Data[index: i] as WidgetScrollableShop.WidgetData;
		for (int j = 0; j < data.Products.Count; j++)
		{
			if (data.Products[index: j] == product)
			{
				return data;
			}
		}
	}
	return null;
}
/// <summary>
/// <see langword="private"/> WidgetScrollableShop.WidgetData get_data(<see langword="string"/> sub_string).
/// </summary>
/// 
/// <returns>The data.</returns>
/// <param name="sub_string"><see langword="string"/>.</param>
private WidgetScrollableShop.WidgetData get_data(string sub_string)
{
	// Case-sensitive ordinal substring match on IAP offer Name or OfferID, or on the ProductID of
	// standard and offer-wall products. The first hit in Data order wins, and that order is the
	// weight sort.
	if (m_scrollable_base.Data == null)
	{
		return null;
	}
	// Iterate.
	for (int i = 0; i < m_scrollable_base.Data.Count; i++)
	{
		WidgetScrollableShop.WidgetData data = m_scrollable_base.Data[index: i] as WidgetScrollableShop.WidgetData;
		for (int j = 0; j < data.Products.Count; j++)
		{
			ProductIAP product_iap = data.Products[index: j] as ProductIAP;
			if (product_iap != null && product_iap.Offer != null)
			{
				if (product_iap.Offer.Name.Contains(value: sub_string) ||
					product_iap.Offer.OfferID.Contains(value: sub_string))
				{
					return data;
				}
			}
			ProductStandard product_standard = data.Products[index: j] as ProductStandard;
			if (product_standard != null && product_standard.ProductID.Contains(value: sub_string))
			{
				return data;
			}
			ProductOfferWall product_offer_wall = data.Products[index: j] as ProductOfferWall;
			if (product_offer_wall != null && product_offer_wall.ProductID.Contains(value: sub_string))
			{
				return data;
			}
		}
	}
	return null;
}
/// <summary>
/// <see langword="private"/> WidgetProductBase fetch_widget(ProductBase product).
/// </summary>
/// 
/// <returns>The widget.</returns>
/// <param name="product">Product.</param>
private WidgetProductBase fetch_widget(ProductBase product)
{
	// Returns null when no current shop widget shows the product.
	for (int i = 0; i < m_scrollable_base.Widgets.Length; i++)
	{
		// Cast.
		WidgetScrollableShop widget_shop = m_scrollable_base.Widgets[i] as WidgetScrollableShop;
		WidgetProductBase widget_product = widget_shop.fetch_widget(product: product);
		if (widget_product != null)
		{
			return widget_product;
		}
	}
	return null;
}
/// <summary>
/// <see langword="private"/> IEnumerator fetch_data_coroutine(<see langword="int"/>
/// snap_index = -1).
/// </summary>
/// 
/// <returns>The data coroutine.</returns>
/// <param name="snap_index"><see langword="int"/>.</param>
private IEnumerator fetch_data_coroutine(int snap_index = -1)
{
	// No product list is read before ProductManager is set up; the loading indicator is turned on
	// only when that wait is actually needed.
	if (!MonoBehaviourSingleton<ProductManager>.Instance.IsSetup)
	{
		show_loading(show: true);
		yield return new WaitUntil(() => MonoBehaviourSingleton<ProductManager>.Instance.IsSetup);
	}
	List<ProductCard> products_card = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_card();
	List<ProductChest> products_chest = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_chest();
	List<ProductStandardCurrencySoft> products_currency_soft = MonoBehaviourSingleton<ProductManager>.Instance.
		get_available_products_currency_soft();
	List<ProductIAPCurrencyPremium> products_iap_vanilla = MonoBehaviourSingleton<ProductManager>.Instance.
		get_available_products_iap_currency_premium();
	List<ProductIAPPack> products_iap_pack = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_iap_pack();
	List<ProductOfferWall> products_offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_offer_wall();
	// Used only as the list's starting capacity; rows usually number fewer than products since one
	// row holds several.
	int product_count = products_card.Count +
		products_chest.Count +
		products_currency_soft.Count +
		products_iap_pack.Count +
		products_iap_pack.Count +
		products_offer_wall.Count;
	List<WidgetScrollableShop.WidgetData> data = new List<WidgetScrollableShop.WidgetData>(capacity: product_count);
	// Row order on screen comes from the weight sort below, not from the order of these calls.
	fetch_data(products: products_card, data: data);
	fetch_data(products: products_chest, data: data);
	fetch_data(products: products_currency_soft, data: data);
	fetch_data(products: products_iap_vanilla, data: data);
	fetch_data(products: products_offer_wall, data: data);
	// Every IAP pack gets a row of its own and is never grouped.
	int num_packs = products_iap_pack.Count;
	for (int i = 0; i < num_packs; i++)
	{
		ProductIAPPack product = products_iap_pack[index: i];
		// Skip.
		if (!product.IsAvailable)
		{
			continue;
		}
		// Add.
		WidgetScrollableShop.WidgetData shop_data = new WidgetScrollableShop.WidgetData();
		shop_data.add_product(product: product);
		data.Add(item: shop_data);
	}
	SortingHelper.sort<WidgetScrollableShop.WidgetData>(data, SortType.Weight, true);
	on_data_available(data: data.ToArray());
	// Restores the pre-rebuild scroll position; an index past the new row count is ignored.
	if (ListExtensions.is_index_valid<ISortable>(m_scrollable_base.Data, snap_index))
	{
		m_scrollable_base.snap_to_data(data: m_scrollable_base.Data[index: snap_index]);
	}
}
/// <summary>
/// <see langword="private"/> IEnumerator ftue_scroll_coroutine().
/// </summary>
/// 
/// <returns>The scroll coroutine.</returns>
private IEnumerator ftue_scroll_coroutine()
{
	// Wait.
	m_is_ftue_scrolling = true;
	// m_is_ftue_scrolling is raised before this yield so the reveal wait set up in on_show_start
	// already sees it.
	yield return null;
	// Disable.
	disable_input(requester: this);
	// Snap To End.
	int last_index = m_scrollable_base.Data.Count - 1;
	// Needs at least one row: with none, last_index is -1. Snaps to the last row, waits
	// m_ftue_scroll_delay seconds, then scrolls back to the first.
	yield return m_scrollable_base.snap_to_index(index:last_index);
	// Wait.
	yield return new WaitForSeconds(seconds: m_ftue_scroll_delay);
	// Scroll To Start.
	m_scrollable_base.scroll_to_data(data: ListExtensions.first<ISortable>(m_scrollable_base.Data));
	// Wait For Scroll.
	while (m_scrollable_base.IsAutoScrolling)
	{
		// Input stays off until the auto-scroll back to the start has finished.
		yield return null;
	}
	// Enable.
	enable_input(requester: this);
	// Update.
	m_is_ftue_scrolling = false;
	// Persisted only once the whole sequence has run.
	DidShowFTUEScroll = true;
}
/// <summary>
/// <see langword="private"/> IEnumerator on_purchased_coroutine(ProductBase product).
/// </summary>
/// 
/// <returns>The purchased coroutine.</returns>
/// <param name="product">Product.</param>
private IEnumerator on_purchased_coroutine(ProductBase product)
{
	yield return null;
	if (product is ProductStandard)
	{
		yield return StartCoroutine(routine: product_standard_coroutine(product_standard: product as ProductStandard));
	}
	yield return null;
	// Rebuild after any flyoff so rows reflect the purchase; refresh then returns to the purchased
	// product's row through m_snap_data.
	m_is_data_dirty = true;
	refresh();
}
/// <summary>
/// <see langword="private"/> IEnumerator product_standard_coroutine(ProductStandard
/// product_standard).
/// </summary>
/// 
/// <returns>The standard coroutine.</returns>
/// <param name="product_standard">Product standard.</param>
private IEnumerator product_standard_coroutine(ProductStandard product_standard)
{
	// Null Check.
	if (product_standard == null)
	{
		yield break;
	}
	// Find Widget.
	WidgetProductBase widget_product = fetch_widget(product: product_standard);
	if (widget_product == null)
	{
		yield break;
	}
	ProductStandardCurrencySoft product_standard_player_resource =
		product_standard as ProductStandardCurrencySoft;
	PlayerResourceType player_resource_type;
	double amount;
	// Player Resource.
	if (product_standard_player_resource != null)
	{
		player_resource_type = product_standard_player_resource.Amount.PlayerResourceType;
		amount = product_standard_player_resource.Amount.Amount;
	}
	// Un-Supported.
	else
	{
		// Only soft-currency products whose widget is currently found get a flyoff; everything
		// else ends without an animation.
		yield break;
	}
	float delay = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(requestor: this,
	player_resource_type: player_resource_type,
	amount: amount,
	delay: 0f,
	start: widget_product.TransformWidgetAttach);
	// Input is blocked for the flyoff duration returned by show_popup_resource_flyoffs.
	disable_input(requester: this);
	yield return new WaitForSeconds(seconds: delay);
	enable_input(requester: this);
}
/// <summary>
/// <see langword="private"/> <see langword="void"/>
/// on_external_offers_add_ended_listener(<see langword="bool"/> success).
/// </summary>
/// 
/// <param name="success"><see langword="bool"/>.</param>
private void on_external_offers_add_ended_listener(bool success)
{
	// Only a failure ends the wait from this event; on success it stays until another ended event,
	// such as the s2s one, stops it.
	if (IsShowing && !success)
	{
		stop_waiting_for_response(success: success);
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> on_external_offers_add_started_listener().
/// </summary>
/// 
private void on_external_offers_add_started_listener()
{
	// Skipped while a wait is already running, so no second wait is started.
	if (IsShowing && !IsWaitingForResponse)
	{
		refresh_button_list();
		start_waiting_for_response();
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/>
/// on_external_offers_show_offer_wall_ended_listener(<see langword="bool"/> success).
/// </summary>
/// 
/// <param name="success"><see langword="bool"/>.</param>
private void on_external_offers_show_offer_wall_ended_listener(bool success)
{
	if (IsShowing)
	{
		stop_waiting_for_response(success: success);
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/>
/// on_external_offers_show_offer_wall_started_listener().
/// </summary>
/// 
private void on_external_offers_show_offer_wall_started_listener()
{
	if (IsShowing)
	{
		refresh_button_list();
		start_waiting_for_response();
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/>
/// on_external_offers_show_video_ended_listener(<see langword="bool"/> success).
/// </summary>
/// 
/// <param name="success"><see langword="bool"/>.</param>
private void on_external_offers_show_video_ended_listener(bool success)
{
	// Only a failure ends the wait here, as with the add-ended event.
	if (IsShowing && !success)
	{
		stop_waiting_for_response(success: success);
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/>
/// on_external_offers_show_video_started_listener().
/// </summary>
/// 
private void on_external_offers_show_video_started_listener()
{
	if (IsShowing && !IsWaitingForResponse)
	{
		refresh_button_list();
		start_waiting_for_response();
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/>
/// on_external_offers_s2s_ended_listener(ExternalOfferBase offer, <see langword="bool"/>
/// success).
/// </summary>
/// 
/// <param name="offer">ExternalOfferBase.</param>
/// <param name="success"><see langword="bool"/>.</param>
private void on_external_offers_s2s_ended_listener(ExternalOfferBase offer, bool success)
{
	if (IsShowing)
	{
		stop_waiting_for_response(success: success);
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> on_products_updated_listener().
/// </summary>
/// 
private void on_products_updated_listener()
{
	// Hidden screens ignore updates; on_show_start rebuilds on the next show anyway.
	if (!IsShowing)
	{
		return;
	}
	// Update.
	m_is_data_dirty = true;
	refresh();
	for (int i = 0; i < m_scrollable_base.Widgets.Length; i++)
	{
		WidgetScrollableShop widget = m_scrollable_base.Widgets[i] as WidgetScrollableShop;
		widget.on_products_updated();
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/>
/// on_currency_premium_changed_listener(<see langword="int"/> amount, <see langword="int"/>
/// delta, PlayerResourceSource source).
/// </summary>
/// 
/// <param name="amount"><see langword="int"/>.</param>
/// <param name="delta"><see langword="int"/>.</param>
/// <param name="source">PlayerResourceSource.</param>
private void on_currency_premium_changed_listener(int amount,
	int delta,
	PlayerResourceSource source)
{
	if (IsShowing)
	{
		// Only a redraw unless the data was marked dirty.
		refresh();
	}
}
/// <summary>
/// <see langword="private"/> <see langword="void"/> on_purchased_listener(ProductBase product,
/// ProductSource source).
/// </summary>
/// 
/// <param name="product">ProductBase.</param>
/// <param name="source">ProductSource.</param>
private void on_purchased_listener(ProductBase product, ProductSource source)
{
	// Priority.
	m_snap_data = get_data(product: product);
	// m_snap_data is set even while hidden, so the next refresh scrolls to the purchased product's
	// row.
	if (!IsShowing)
	{
		return;
	}
	// Product Standard.
	StartCoroutine(routine: on_purchased_coroutine(product: product));
}
/// <summary>
/// <see langword="protected"/> <see langword="override"/> <see langword="void"/> Awake().
/// </summary>
/// 
protected override void Awake()
{
	base.Awake();
	// Subscribed in Awake rather than add_listeners, so purchases made while the screen is hidden
	// still set the snap target.
	ProductBase.on_purchased_event += on_purchased_listener;
}
}
