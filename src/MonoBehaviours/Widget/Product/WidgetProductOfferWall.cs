/*
 * Offer-wall shop widget. refresh shows the active or inactive event display and shows the consume
 * display when premium offers are ready, otherwise the view display. It disables the purchase
 * button during the offer-wall cooldown and, for a non-endless offer wall, starts a coroutine that
 * keeps the countdown text current. The offer wall is read from ProductManager each time, not from
 * the populated data. A click buys straight away with no confirmation, and external-offer updates
 * and the end of the cooldown trigger a refresh while the widget is enabled.
 */
using UnityEngine;
using System.Collections;

public class WidgetProductOfferWall : WidgetProductBase
{
    [SerializeField] GameObject m_display_event_active;
    [SerializeField] GameObject m_display_event_inactive;
    [SerializeField] UILabel m_label_event_active_timer;
    [SerializeField] UILabel m_label_event_inactive_description;
    [SerializeField] GameObject[] m_display_offer_consume;
    [SerializeField] GameObject m_display_offer_view;
   
    public override bool is_product_valid(ProductBase product) { return product is ProductOfferWall; }

    public override void localize_strings()
    {
        base.localize_strings();
        ProductOfferWall product = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
        if (product != null && !MonoBehaviourSingleton<ProductManager>.Instance.IsOfferWallEventAvailable)
        {
            // Time left is the expired-but-visible end time minus the current time.
            string time_remaining = StringDefinitions.build_timer(product.OfferWallEventTimeExpiredButVisible - Main.CurrentTime, 4);
            m_label_event_inactive_description.text = Localization.Format("DESCRIPTION_OFFERWALL_04", time_remaining);
        } 
    }

    public override void on_purchase_click()
    {
        purchase();
    }

    public void on_inactive_click()
    {
        MonoBehaviourSingleton<FlyoffManager>.Instance.show_text_flyoff<FlyoffScreenTextUpLarge>(Localization.Get("DESCRIPTION_OFFERWALL_EVENT_HAS_ENDED"));
    }

    public override void refresh()
    {
        base.refresh();
        ProductManager product_manager = MonoBehaviourSingleton<ProductManager>.Instance;
        NGUITools.SetActive(m_display_event_active, product_manager.IsOfferWallEventAvailable);
        NGUITools.SetActive(m_display_event_inactive, !product_manager.IsOfferWallEventAvailable);
        // The consume display ignores whether the event is active, while the view display needs an
        // active event and zero ready offers; e.g. inactive with 2 ready shows the inactive and
        // consume displays only.
        NGUITools.SetActive(m_display_offer_consume, MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume > 0);
        NGUITools.SetActive(m_display_offer_view, product_manager.IsOfferWallEventAvailable && MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumOfferWallPremiumOffersReadyToConsume == 0);
        // Set on every refresh, so this overwrites any enabled state left by purchase or the base
        // listeners.
        m_button_purchase.isEnabled = !MonoBehaviourSingleton<ExternalOfferManager>.Instance.IsOfferWallCooldownActive;

        ProductOfferWall product = product_manager.ProductOfferWall;
        if (product != null && !product.IsEndless)
        {
            NGUITools.SetActive(m_label_event_active_timer, true);
            // base.refresh stopped the previous timer coroutine, so each refresh leaves one timer
            // running.
            StartCoroutine(timer_coroutine());
        }
        else
        {
            NGUITools.SetActive(m_label_event_active_timer, false);
        }
    }

    public void on_claim_now_click()
    {
        MonoBehaviourSingleton<PopupManager>.Instance.get<PopupOfferWall>().show_claim();
    }

    public void on_missing_gems_click()
    {
        MonoBehaviourSingleton<UIManager>.Instance.open_url(TapjoyAdapter.SupportURL);
    }

    private IEnumerator timer_coroutine()
    {
        // Runs until the next refresh's StopAllCoroutines or until the object is deactivated.
        while (true)
        {
            ProductOfferWall offer_wall = MonoBehaviourSingleton<ProductManager>.Instance.ProductOfferWall;
            if (offer_wall != null)
            {
                // While the event is active, the countdown label is updated; once inactive, the
                // same inactive description that localize_strings writes is rewritten instead.
                if (MonoBehaviourSingleton<ProductManager>.Instance.IsOfferWallEventAvailable)
                {
                    m_label_event_active_timer.text = StringDefinitions.build_timer(offer_wall.OfferWallEventTimeRemaining, 4);
                }
                else
                {
                    string time_remaining = StringDefinitions.build_timer(offer_wall.OfferWallEventTimeExpiredButVisible - Main.CurrentTime, 4);
                    m_label_event_inactive_description.text = Localization.Format("DESCRIPTION_OFFERWALL_04", time_remaining);
                }
            }
            // Waits the shared UIManager timer interval between updates.
            yield return UIManager.WAIT_FOR_TIMER;
        }
    }

    private void on_external_offers_updated_listener()
    {
        refresh();
    }

    private void on_offer_wall_show_cooldown_ended_listener()
    {
        refresh();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ExternalOfferManager.on_external_offers_updated_event += on_external_offers_updated_listener;
        ExternalOfferManager.on_offer_wall_show_cooldown_ended_event += on_offer_wall_show_cooldown_ended_listener;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        ExternalOfferManager.on_external_offers_updated_event -= on_external_offers_updated_listener;
        ExternalOfferManager.on_offer_wall_show_cooldown_ended_event -= on_offer_wall_show_cooldown_ended_listener;
    }
}
