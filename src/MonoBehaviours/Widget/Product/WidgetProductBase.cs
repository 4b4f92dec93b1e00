/*
 * Base for shop product widgets. populate stores a ProductBase, attaches its visual, toggles the
 * best-deal and popular badges and calls refresh, which sets purchase-button availability, title
 * and price. Subclasses supply the validity check and click handling. purchase disables the
 * button, re-enables it after five seconds or on a purchased or failed event, and buys one unit.
 * While enabled, the widget listens for purchase results and for changes to the resource that
 * prices a ProductStandard; localization events are heard from Awake until OnDestroy.
 */
using UnityEngine;

public abstract class WidgetProductBase : WidgetScrollable
{
    [SerializeField] protected ProductSource m_product_source = ProductSource.Invalid;
    [SerializeField] protected Transform m_widget_attach;
    [SerializeField] protected GameObject m_display_best_deal;
    [SerializeField] protected GameObject m_display_most_popular;
    [SerializeField] protected GameObject m_display_sale;
    [SerializeField] protected UILabel m_label_title;
    [SerializeField] protected UILabel m_label_price;
    [SerializeField] protected UILabel m_label_amount;
    [SerializeField] protected UIButton m_button_purchase;

    protected UIBase m_parent_ui;
    /// <summary>
    /// Set only by populate; null when the data passed there was not a ProductBase.
    /// </summary>
    ProductBase m_data;
    protected GameObject m_game_object;

    public virtual UIShowSource ProductShowSource { get { return UIShowSource.Untracked; } }

    public override ISortable Data { get { return m_data; } }
    public Transform TransformPurchase { get { return m_button_purchase.transform; } }
    public Transform TransformWidgetAttach { get { return m_widget_attach; } }

    public abstract bool is_product_valid(ProductBase product);

    public virtual void localize_strings()
    {
        if (m_data != null && m_label_title != null)
        {
            m_label_title.text = m_data.DisplayName;
        }
    }

    public override void populate(object data)
    {
        m_data = data as ProductBase;
        // Non-product data hides the widget and leaves m_data null, so refresh, localize_strings
        // and the resource listener do nothing.
        if (m_data == null)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }
        NGUITools.SetActive(gameObject, true);
        // The attached visual is kept in m_game_object so subclasses can adjust it after
        // base.populate returns.
        m_game_object = UIHelper.attach_widget(m_data.WidgetID, m_widget_attach);
        m_parent_ui = NGUITools.FindInParents<UIBase>(gameObject);

        NGUITools.SetActive(m_display_best_deal, m_data.IsBestDeal);
        NGUITools.SetActive(m_display_most_popular, m_data.IsPopular);

        // refresh is virtual, so a subclass override runs here, before the subclass's own populate
        // code after its base call.
        refresh();
    }

    public override void refresh()
    {
        // Stops every coroutine on this widget, including ones a subclass started, so a subclass
        // that needs a running coroutine must restart it after calling base.refresh.
        StopAllCoroutines();
        if (m_data == null)
        {
            return;
        }
        ProductStandard product_standard = m_data as ProductStandard;
        if (m_button_purchase != null && product_standard != null)
        {
            // Availability follows whether the player holds the price of a single unit in the
            // price's resource type; only ProductStandard data touches the button here.
            m_button_purchase.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(product_standard.Price.PlayerResourceType, product_standard.calculate_price(1));
        }
        localize_strings();
        set_price_text();
    }

    public abstract void on_purchase_click();

    protected virtual void purchase()
    {
        if (m_button_purchase != null)
        {
            m_button_purchase.isEnabled = false;
            // Turns the button back on after 5 seconds even if no purchase result event arrives.
            GameHelper.wait_to_call(this, delegate ()
            {
                m_button_purchase.isEnabled = true;
            }, 5f);
        }
        // Always buys one unit, tagged with the serialized product source.
        m_data.purchase(m_product_source, 1);
    }

    protected virtual void confirm_purchase(PlayerResourceChangeData price)
    {
        string price_string = StringDefinitions.build_string(price, 0, 2, true);
        string confirm_description = Localization.Format("DESCRIPTION_CONFIRM_PURCHASE", m_data.DisplayName, price_string);
        // The confirm action is purchase; no cancel action is passed.
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>().show(Localization.Get("TITLE_PURCHASE"), confirm_description, purchase, null, ProductShowSource);
    }

    protected virtual void set_price_text()
    {
        ProductStandard product_standard = m_data as ProductStandard;
        if (product_standard == null)
        {
            return;
        }
        // Shows the one-unit price with group separators and no decimals, e.g. 1500 becomes
        // "1,500" in an English culture.
        m_label_price.text = product_standard.calculate_price(1).ToString("N0");
    }

    private void on_purchased_listener(ProductBase product, ProductSource source)
    {
        // This event fires for any product, so any purchase result, not only this widget's,
        // re-enables the button.
        if (m_button_purchase != null)
        {
            m_button_purchase.isEnabled = true;
        }
    }

    private void on_purchase_failed_listener(ProductBase product, ProductSource source)
    {
        if (m_button_purchase != null)
        {
            m_button_purchase.isEnabled = true;
        }
    }

    private void on_resource_changed_listener(PlayerResource resource, int delta, PlayerResourceSource source)
    {
        ProductStandard product_standard = m_data as ProductStandard;
        // Refreshes only when the changed resource is the one this product is priced in.
        if (product_standard == null || product_standard.Price.PlayerResourceType != resource.PlayerResourceType)
        {
            return;
        }
        refresh();
    }

    private void on_localize_strings_listener()
    {
        localize_strings();
    }

    protected virtual void OnDisable()
    {
        ProductBase.on_purchased_event -= on_purchased_listener;
        ProductBase.on_purchase_failed_event -= on_purchase_failed_listener;
        PlayerResource.on_resource_changed_event -= on_resource_changed_listener;
        // Re-enabling here means a widget disabled in the middle of a purchase comes back with a
        // clickable button.
        if (m_button_purchase != null)
        {
            m_button_purchase.isEnabled = true;
        }
    }

    protected virtual void OnEnable()
    {
        ProductBase.on_purchased_event += on_purchased_listener;
        ProductBase.on_purchase_failed_event += on_purchase_failed_listener;
        PlayerResource.on_resource_changed_event += on_resource_changed_listener;
    }

    protected virtual void Awake()
    {
        // Subscribed in Awake rather than OnEnable, so the subscription stays while the widget is
        // inactive, until OnDestroy removes it.
        UIManager.on_localize_strings_event += on_localize_strings_listener;
    }

    protected virtual void OnDestroy()
    {
        UIManager.on_localize_strings_event -= on_localize_strings_listener;
    }
}
