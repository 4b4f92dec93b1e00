/*
 * Displays one external offer's reward for the player to claim or open. show(offer) stores the
 * offer, and on_show_start hides all five offer widgets, then picks the one matching the offer's
 * concrete type. It fills that widget, sets the confirm label and records the widget in
 * m_offer_widget. Both the confirm button and back navigation forward to that widget's on_confirm,
 * and dismissal pools every widget's resources.
 */
using UnityEngine;

public class PopupOfferClaimReward : PopupBase
{
    [SerializeField]
    private UILabel m_label_confirm;
    [SerializeField]
    private WidgetOfferCards m_widget_offer_cards;
    [SerializeField]
    private WidgetOfferChest m_widget_offer_chest;
    [SerializeField]
    private WidgetOfferLootDrop m_widget_offer_loot_drop;
    [SerializeField]
    private WidgetOfferPlayerCurrencyPremium m_widget_offer_player_currency_premium;
    [SerializeField]
    private WidgetOfferPlayerCurrencySoft m_widget_offer_player_currency_soft;

    private ExternalOfferBase m_offer;
    /// <summary>
    /// Set by the chosen show_ method; an offer that matches no type leaves it unchanged.
    /// </summary>
    private WidgetOfferBase m_offer_widget;

    public void on_confirm_click()
    {
        m_offer_widget.on_confirm();
    }

    public void show(ExternalOfferBase offer)
    {
        m_offer = offer;

        show();
    }

    /// <summary>
    /// Back navigation confirms the reward instead of closing, and only when no input-disable
    /// requests remain after validation; it returns false in every case.
    /// </summary>
    public override bool navigate_backwards()
    {
        validate_disable_input_requests();

        if (m_disable_input_requests.Count <= 0)
        {
            m_offer_widget.on_confirm();
        }

        return false;
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        // Everything is hidden first, so a widget from an earlier offer does not stay visible.
        NGUITools.SetActive(m_widget_offer_cards, false);
        NGUITools.SetActive(m_widget_offer_chest, false);
        NGUITools.SetActive(m_widget_offer_loot_drop, false);
        NGUITools.SetActive(m_widget_offer_player_currency_premium, false);
        NGUITools.SetActive(m_widget_offer_player_currency_soft, false);

        // Types are checked in this order; an offer matching none leaves every widget hidden.
        if (m_offer is ExternalOfferCards)
        {
            show_cards();
        }
        else if (m_offer is ExternalOfferChest)
        {
            show_chest();
        }
        else if (m_offer is ExternalOfferCurrencyPremium)
        {
            show_currency_premium();
        }
        else if (m_offer is ExternalOfferCurrencySoft)
        {
            show_currency_soft();
        }
        else if (m_offer is ExternalOfferLootDrop)
        {
            show_loot_drop();
        }
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        // Every widget is pooled, not only the one shown.
        m_widget_offer_cards.pool_resources();
        m_widget_offer_chest.pool_resources();
        m_widget_offer_loot_drop.pool_resources();
        m_widget_offer_player_currency_premium.pool_resources();
        m_widget_offer_player_currency_soft.pool_resources();
    }

    private void show_cards()
    {
        ExternalOfferCards offer = m_offer as ExternalOfferCards;

        // Cards and both currencies use LABEL_CLAIM, while chest and loot drop use LABEL_OPEN.
        m_label_confirm.text = Localization.Get("LABEL_CLAIM");
        m_widget_offer_cards.populate(offer);

        m_offer_widget = m_widget_offer_cards;
    }

    private void show_chest()
    {
        ExternalOfferChest offer = m_offer as ExternalOfferChest;

        m_label_confirm.text = Localization.Get("LABEL_OPEN");
        m_widget_offer_chest.populate(offer);

        m_offer_widget = m_widget_offer_chest;
    }

    private void show_currency_premium()
    {
        ExternalOfferCurrencyPremium offer = m_offer as ExternalOfferCurrencyPremium;

        m_label_confirm.text = Localization.Get("LABEL_CLAIM");
        m_widget_offer_player_currency_premium.populate(offer);

        m_offer_widget = m_widget_offer_player_currency_premium;
    }

    private void show_currency_soft()
    {
        ExternalOfferCurrencySoft offer = m_offer as ExternalOfferCurrencySoft;

        m_label_confirm.text = Localization.Get("LABEL_CLAIM");
        m_widget_offer_player_currency_soft.populate(offer);

        m_offer_widget = m_widget_offer_player_currency_soft;
    }

    private void show_loot_drop()
    {
        ExternalOfferLootDrop offer = m_offer as ExternalOfferLootDrop;

        m_label_confirm.text = Localization.Get("LABEL_OPEN");
        m_widget_offer_loot_drop.populate(offer);

        m_offer_widget = m_widget_offer_loot_drop;
    }
}
