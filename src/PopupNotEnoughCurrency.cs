/*
 * Shows a popup when the player lacks some amount of a currency, offering a trip to the shop or,
 * for soft currency, an exchange of premium currency to cover the gap. show(...) stores the
 * requested change data, its type, source, card id and callback, then calls the base show, which
 * leads to on_show_start and refresh. refresh computes the shortfall and builds either the premium
 * or the soft layout. The soft layout first asks PlayerResourceManager for a conversion price;
 * on_get_currency_conversion stores it and refreshes again to display it. A successful exchange,
 * or no shortfall at purchase time, ends in finish, which runs the callback and then dismisses.
 */
using SimpleJSON;
using System;
using UnityEngine;

public class PopupNotEnoughCurrency : PopupBase 
{
	public enum Variant
	{
		CurrencySoft,
		CurrencyPremium,
		Product,
	}

	/// <summary>
	/// Raised only by on_get_premium_click, always with Variant.CurrencyPremium; it is null-checked
	/// first, so having no subscribers is fine.
	/// </summary>
	public static event Action<Variant> on_button_click_event;

    [SerializeField]
	private UIButton m_button_soft_for_premium;
    [SerializeField]
	private GameObject m_display_currency_premium_image;
    [SerializeField]
	private GameObject m_display_currency_soft;
    [SerializeField]
	private GameObject m_display_loading;
    [SerializeField]
	private UILabel[] m_label_description;
    [SerializeField]
	private UILabel[] m_label_title;
    [SerializeField]
	private UILabel[] m_label_price;

	/// <summary>
	/// The amount reported as missing; its type and Amount drive the shortfall in refresh, and
	/// on_soft_for_premium_click replaces it with the exchange price.
	/// </summary>
	private PlayerResourceChangeData m_player_resource_change_data;
	/// <summary>
	/// Selects the layout in refresh; Invalid makes on_show_start dismiss at once.
	/// </summary>
	private PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;
	private PlayerResourceSource m_player_resource_source = PlayerResourceSource.Invalid;
	/// <summary>
	/// Premium cost of covering the shortfall; null means not fetched yet, which makes
	/// refresh_currency_soft request it. show and a decline both clear it.
	/// </summary>
	private PlayerResourceChangeData m_exchange_price;
	private string m_card_id;
    
	private Action m_callback;
	/// <summary>
	/// Requested amount minus held amount, recomputed on every refresh; for example 500 needed with
	/// 320 held gives 180.
	/// </summary>
	private int m_currency_shortfall;
	
	public static bool Pending { get; set; }

	public ProductIAPCurrencyPremium Product { get; private set; }
	public PriceStatus PriceStatus { get; private set; }
	public bool IsDeclined { get; private set; }

	/// <summary>
	/// Pending is cleared only after the popup is actually shown, so a call blocked by an active
	/// tutorial leaves it set for a later check. The parameterless show passes no new change data,
	/// so on_show_start works from the fields as they already stand.
	/// </summary>
	public static bool show_if_pending()
	{
		if (!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}

		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show();
		Pending = false;
		return true;
	}

	public void on_get_premium_click()
	{
		// All popups are dismissed before the shop screen opens.
		MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_NOT_ENOUGH_CURRENCY.Value, UIShowSource.PopupNotEnoughCurrencyButtonPremium);

		if (on_button_click_event != null)
		{
			on_button_click_event(Variant.CurrencyPremium);
		}
	}

	public void on_dismiss_click()
	{
		IsDeclined = true;
		m_exchange_price = null;

		dismiss();
	}

	public void on_soft_for_premium_click()
	{
		// Prices at or above SHOP_CONFIRM_THRESHOLD go through confirm_purchase first; for
		// example, with a threshold of 100, a price of 150 asks for confirmation, while 60 buys at
		// once.
		if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_exchange_price))
		{
			if (m_exchange_price.Amount >= ABVariables.SHOP_CONFIRM_THRESHOLD.Value)
			{
				confirm_purchase(StringDefinitions.DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL[PlayerResourceType.CurrencySoft], m_exchange_price, ShowSource);
			}
			else
			{
				purchase();
			}
		}
		else
		{
			// Without enough premium currency, the popup turns into a not-enough-premium popup for
			// the exchange price. The callback is dropped, so the original action is not run
			// afterwards.
			m_player_resource_type = PlayerResourceType.CurrencyPremium;
			m_player_resource_change_data = m_exchange_price;
			m_exchange_price = null;
			m_callback = null;
			refresh();
		}
	}

    public Variant get_active_variant()
    {
        // Every other type, Invalid included, reports CurrencyPremium.
        if (m_player_resource_type == PlayerResourceType.CurrencySoft)
        {
            return Variant.CurrencySoft;
        }
        return Variant.CurrencyPremium;
    }
    
	public void show(PlayerResourceChangeData player_resource_change_data, PlayerResourceSource player_resource_source = PlayerResourceSource.Invalid, string card_id = null, UIShowSource source = UIShowSource.Untracked, Action callback = null)
	{
		// Per-show state is reset before the base show, so on_show_start sees this call's data and
		// a soft-currency popup fetches a fresh price.
		PriceStatus = PriceStatus.Invalid;
		IsDeclined = false;

		m_exchange_price = null;
		m_player_resource_type = player_resource_change_data.PlayerResourceType;
		m_player_resource_change_data = player_resource_change_data;

		m_callback = callback;
		m_player_resource_source = player_resource_source;
		m_card_id = card_id;

		show(source);
	}

    protected override void on_show_start()
	{
		base.on_show_start();

		if (m_player_resource_type == PlayerResourceType.Invalid)
		{
			dismiss();
			return;
		}

		refresh();
	}

    /// <summary>
    /// A positive shortfall triggers an exchange of premium currency for the requested data, which
    /// finishes in on_exchange_currency. Otherwise the player already holds enough, and finish runs
    /// directly.
    /// </summary>
    protected override void purchase()
    {
        if (m_currency_shortfall > 0)
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.exchange_currency(PlayerResourceType.CurrencyPremium, m_player_resource_change_data, m_player_resource_source, on_exchange_currency, m_card_id);
        }
        else
        {
            finish();
        }
    }

    private void refresh()
    {
        Product = null;
        m_currency_shortfall = m_player_resource_change_data.Amount - MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(m_player_resource_change_data.PlayerResourceType);

        NGUITools.SetActive(m_display_currency_premium_image, false);
        NGUITools.SetActive(m_display_currency_soft, false);

        // The title names the plural of the current type, so it follows a switch to premium.
        UIHelper.set_text(m_label_title, Localization.Format("TITLE_NOT_ENOUGH", StringDefinitions.DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL[m_player_resource_type]));

        if (m_player_resource_type == PlayerResourceType.CurrencyPremium)
        {
            refresh_currency_premium();
        }
        else if (m_player_resource_type == PlayerResourceType.CurrencySoft)
        {
            refresh_currency_soft();
        }
    }

    private void refresh_currency_premium()
    {
        NGUITools.SetActive(m_display_currency_premium_image, true);

        UIHelper.set_text(m_label_description, Localization.Get("DESCRIPTION_NOT_ENOUGH_CURRENCY_PREMIUM"));
    }

    /// <summary>
    /// Steps run in order: bail out when there is no data or no shortfall left, request the price
    /// on the first pass, then show the price and affordability on the pass after the callback.
    /// </summary>
    private void refresh_currency_soft()
    {
        NGUITools.SetActive(m_display_currency_soft, true);

        if (m_player_resource_change_data == null)
        {
            dismiss();
            return;
        }

        if (m_currency_shortfall <= 0)
        {
            dismiss();
            return;
        }

        if (m_exchange_price == null)
        {
            // The exchange button stays hidden behind the loading display until the price arrives.
            NGUITools.SetActive(m_button_soft_for_premium, false);
            NGUITools.SetActive(m_display_loading, true);
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_currency_conversion(PlayerResourceType.CurrencyPremium, m_player_resource_change_data, on_get_currency_conversion);
            return;
        }

        NGUITools.SetActive(m_button_soft_for_premium, true);
        NGUITools.SetActive(m_display_loading, false);

        UIHelper.set_text(m_label_price, m_exchange_price.Amount.ToString());

        // PriceStatus is set only here, and the button's availability mirrors it.
        PriceStatus = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_exchange_price) ? PriceStatus.Affordable : PriceStatus.NotAffordable;
        m_button_soft_for_premium.IsAvailable = PriceStatus == PriceStatus.Affordable;
    }

    private void on_get_currency_conversion(PlayerResourceChangeData cost, PlayerResourceChangeData receive_amount)
    {
        // A response that arrives after the popup has closed is ignored, and a null cost dismisses
        // the popup. Otherwise refresh now takes the display branch, because m_exchange_price is
        // set.
        if (!IsShowing)
        {
            return;
        }

        if (cost == null)
        {
            dismiss();
            return;
        }

        m_exchange_price = cost;
        refresh();
    }

    private void on_exchange_currency(PlayerResourceChangeData cost, PlayerResourceChangeData receive_amount)
    {
        finish();
    }

    private void finish()
    {
        // The callback runs before dismiss.
        if (m_callback != null)
        {
            m_callback();
        }

        dismiss();
    }
}
