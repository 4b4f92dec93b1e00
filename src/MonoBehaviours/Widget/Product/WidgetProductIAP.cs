/*
 * Real-money product widget. refresh writes the premium-currency amount the product grants before
 * the base refresh, and set_price_text shows the store's display price and appraisal instead of a
 * resource price. A click checks connectivity and that the balance cannot overflow an int, then
 * subscribes to the IAPHelper purchase events, starts the base purchase and raises
 * on_purchase_click_event. The initiated event disables the parent UI's input; failure or a
 * matching success removes the listeners and restores input, and success also dismisses the parent
 * if it is a popup.
 */
using UnityEngine;
using System;

public class WidgetProductIAP : WidgetProductBase
{
    public static event Action<WidgetProductIAP> on_purchase_click_event;

    [SerializeField] protected UILabel m_label_appraisal;

    [SerializeField] protected bool m_show_resource_name;

    public ProductIAP Product { get { return Data as ProductIAP; } }

    public override bool is_product_valid(ProductBase product)
    {
        return product is ProductIAP;
    }

    public override void refresh()
    {
        if (Product == null)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        double amount = Product.get_amount(PlayerResourceType.CurrencyPremium);
        if (m_label_amount != null)
        {
            // With m_show_resource_name off, an amount of 500 shows as plain "500"; with it on,
            // build_string formats the amount together with the premium resource.
            m_label_amount.text = m_show_resource_name ? StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, amount, 0, 2, true) : amount.ToString();
            NGUITools.SetActive(m_label_amount, true);
        }

        // base.refresh stops coroutines, sets the title and calls this class's set_price_text.
        base.refresh();
    }

    public override void on_purchase_click()
    {
        if (!NetworkStateManager.isConnected)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupNoInternet>().show();
            return;
        }

        // balance > int.MaxValue − amount means balance + amount would pass 2,147,483,647; e.g. a
        // balance of 2,147,483,000 with a 1,000 pack is refused.
        if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(Product.PlayerResourceType) > int.MaxValue - Product.get_amount(PlayerResourceType.CurrencyPremium))
        {
            string message = Localization.Format("DESCRIPTION_PLAYER_RESOURCE_OVERFLOW", StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[PlayerResourceType.CurrencyPremium]);
            MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), message);
            return;
        }
        // Listeners are attached before the purchase starts.
        add_listeners();
        purchase();
        if (on_purchase_click_event != null)
        {
            on_purchase_click_event(this);
        }
    }

    protected override void set_price_text()
    {
        if (Product == null)
        {
            return;
        }
        if (m_label_price != null)
        {
            m_label_price.text = Product.DisplayPrice;
        }
        if (m_label_appraisal == null)
        {
            return;
        }
        m_label_appraisal.text = Product.Appraisal;
    }

    protected virtual void on_purchase_successful()
    {
        if (m_button_purchase != null)
        {
            m_button_purchase.isEnabled = true;
        }
        // Pairs with disable_input in the initiated listener.
        m_parent_ui.enable_input(this);
        if (m_parent_ui is PopupBase)
        {
            m_parent_ui.dismiss();
        }
    }

    private void add_listeners()
    {
        // Removing first keeps repeated clicks from subscribing the same handlers twice.
        remove_listeners();
        IAPHelper.on_purchase_failed_event += on_purchase_failed_listener;
        IAPHelper.on_purchase_initiated_event += on_purchase_initiated_listener;
        IAPHelper.on_purchase_successful_event += on_purchase_successful_listener;
    }

    private void remove_listeners()
    {
        IAPHelper.on_purchase_failed_event -= on_purchase_failed_listener;
        IAPHelper.on_purchase_initiated_event -= on_purchase_initiated_listener;
        IAPHelper.on_purchase_successful_event -= on_purchase_successful_listener;
    }

    private void on_purchase_failed_listener(string sku)
    {
        // Any failure, whatever its sku, ends this widget's purchase flow and restores input.
        remove_listeners();
        if (m_button_purchase != null)
        {
            m_button_purchase.isEnabled = true;
        }
        m_parent_ui.enable_input(this);
    }

    private void on_purchase_initiated_listener(string sku)
    {
        m_parent_ui.disable_input(this);
    }

    private void on_purchase_successful_listener(IAPOffer offer)
    {
        // Success for another offer is ignored, and the listeners stay attached.
        if (Product == null || Product.Offer != offer)
        {
            return;
        }
        remove_listeners();
        on_purchase_successful();
    }

    private void on_initialized_listener()
    {
        // Unsubscribes itself, so the prices are refilled only once.
        IAPHelper.on_initialized_event -= on_initialized_listener;
        set_price_text();
    }

    protected override void Awake()
    {
        base.Awake();
        // When the plugin is already initialized, refresh can set the price text directly and no
        // listener is added.
        if (!IAPHelper.PluginInitialized)
        {
            IAPHelper.on_initialized_event += on_initialized_listener;
        }
    }
}
