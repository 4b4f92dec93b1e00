/*
 * Holds the shared logic for products bought with real money through an IAPOffer that is looked up
 * by product id. setup resets the cached price strings and offer id, then resolves the offer,
 * picks a PriceTier from its USD price and reads the amount the offer grants. Purchase counters
 * are stored through PlayerSettingsManager. purchase sends metrics and price data to the offer,
 * and completion arrives through IAPReceiptManager's receipt-validated event, which leads to
 * on_purchase_successful and finalize_purchase. Display prices are split out of the store's price
 * string on first access and cached until the next setup.
 */
using RESTfulInterfaces;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Assertions;

[Serializable]
public abstract class ProductIAP : ProductBase
{
    /// <summary>
    /// USD price per tier, which setup uses to place the offer's price into a tier.
    /// </summary>
    public static readonly Dictionary<PriceTier, float> USD_PRICE;
    protected const string KEY_CURRENCY_CODE = "currency_code";
    protected const string KEY_OFFER_ID = "offer_id";
    protected const string KEY_PRICE = "price";
    protected const string KEY_USD_PRICE = "usd_price";

    /// <summary>
    /// Key for the total across all products; the per-product counter appends ProductID to it.
    /// </summary>
    protected const string SAVE_KEY_NUM_PURCHASES = "ProductIAP::NumPurchases";
    /// <summary>
    /// Only subclasses' setup assigns this, and IsAvailable returns it unchanged.
    /// </summary>
    protected bool m_is_available;
    protected int m_base_amount;
    protected string m_offer_id;
    protected ProductSource m_product_source = ProductSource.Invalid;

    public static event Action on_purchase_start_event;

    /** The USD price.*/
    public PriceTier PriceTier { get; private set; }
    public static int NumPurchasesAll
    {
        get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_PURCHASES); }
        private set { Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_PURCHASES, value); }
    }

    public override bool IsAvailable
    {
        get
        {
            return m_is_available;
        }
    }
    /** Combination of the DisplayPricePrefix and the DisplayPriceAmount.*/
    public string DisplayPrice
    {
        get
        {
            // The prefix comes first, then a space only when the prefix is longer than one
            // character, then the amount: "€" and "1,99" give "€1,99", while "CHF" and "5.00" give
            // "CHF 5.00". When both parts are empty, the LABEL_BUY text is shown instead.
            string s = string.Format("{0}{1}{2}", DisplayPricePrefix, DisplayPricePrefix.Length > 1 ? " " : string.Empty, DisplayPriceAmount);
            if (string.IsNullOrEmpty(s))
            {
                return Localization.Get("LABEL_BUY");
            }
            return s;
        }
    }

    /** Contains solely the amount portion of the LocalizedPriceString. Eg "$0.99" would become just "0.99".*/
    public string DisplayPriceAmount
    {
        get
        {
            // An empty or null cache triggers a fetch; if the offer has no price, the value stays
            // empty and is fetched again on each access.
            if (string.IsNullOrEmpty(m_display_price_amount))
            {
                fetch_display_price();
            }
            return m_display_price_amount;
        }
    }
    /** Contains solely the prefix portion of the LocalizedPriceString. Eg "$0.99" would become just "$".*/
    public string DisplayPricePrefix
    {
        get
        {
            if (string.IsNullOrEmpty(m_display_price_prefix))
            {
                fetch_display_price();
            }
            return m_display_price_prefix;
        }
    }
    protected string m_display_price_appraisal = string.Empty;
    protected string m_display_price_amount = string.Empty;
    protected string m_display_price_prefix = string.Empty;

    public string Appraisal
    {
        get
        {
            if (string.IsNullOrEmpty(m_display_price_appraisal))
            {
                // Rounds the value of the base amount up to a whole unit and subtracts 0.01: 100
                // units at 0.0123 each gives 1.23, then 2, then 1.99. The point becomes a comma
                // when DisplayPrice uses commas, and the result is cached until setup clears it.
                double translate_price = m_base_amount * MonoBehaviourSingleton<ProductManager>.Instance.calculate_price_per_currency_premium();
                translate_price = Math.Ceiling(translate_price) - 0.01;
                m_display_price_appraisal = string.Format("{0}{1}{2}", DisplayPricePrefix, DisplayPricePrefix.Length > 1 ? " " : string.Empty, translate_price.ToString("0.00"));
                if (DisplayPrice.Contains(","))
                    m_display_price_appraisal = m_display_price_appraisal.Replace('.', ',');
            }
            return m_display_price_appraisal;
        }
    }
    public IAPOffer Offer
    {
        // Looked up by product id on every access; setup treats a null result as no offer.
        get { return IAPHelper.get_offer_by_id(m_product_id); }
    }
    public string OfferID
    {
        get { return m_offer_id; }
    }

    public virtual PlayerResourceType PlayerResourceType
    {
        get { return PlayerResourceType.Invalid; }
    }

    public int NumPurchases
    {
        // Per-product counter stored under the global key with ProductID appended.
        get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_PURCHASES + ProductID); }
        private set { Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_PURCHASES + ProductID, value); }
    }
    protected abstract string OfferKey
    {
        get;
    }

    public abstract IAPReward build_iap_reward();

    static ProductIAP()
    {
        var usd_price_dict = new Dictionary<PriceTier, float>(new EnumEqualityComparer<PriceTier>());
        usd_price_dict.Add(PriceTier.One, 0.99f);
        usd_price_dict.Add(PriceTier.Two, 1.99f);
        usd_price_dict.Add(PriceTier.Five, 4.99f);
        usd_price_dict.Add(PriceTier.Ten, 9.99f);
        usd_price_dict.Add(PriceTier.Twenty, 19.99f);
        usd_price_dict.Add(PriceTier.TwentyFive, 24.99f);
        usd_price_dict.Add(PriceTier.Fifty, 49.99f);
        usd_price_dict.Add(PriceTier.Hundred, 99.99f);
        USD_PRICE = usd_price_dict;

        on_purchase_start_event = null;
    }

    public override void setup(int index, Dictionary<string, object> product_data, ResourceID widget_id)
    {
        base.setup(index, product_data, widget_id);
        patch();

        // The listener is removed before any early return so that repeated setup never leaves a
        // duplicate or stale subscription; it is added back only when an offer exists.
        IAPReceiptManager.on_receipt_validated_event -= on_receipt_validated_listener;
        m_offer_id = null;
        // Null caches force the price strings and appraisal to be rebuilt on their next access.
        m_display_price_appraisal = null;
        m_display_price_amount = null;
        m_display_price_prefix = null;

        if (Offer == null)
        {
            return;
        }
        IAPReceiptManager.on_receipt_validated_event += on_receipt_validated_listener;

        // float.TryParse overwrites price and writes 0 when the USD string does not parse, so an
        // unparseable price stays at tier One.
        var price = USD_PRICE[PriceTier.One];
        PriceTier = PriceTier.One;
        if (!float.TryParse(Offer.USDPrice, out price))
        {
        }

        // Keeps the last tier visited whose USD price does not exceed the offer's price and stops
        // at the first tier that does; visiting One, Two, Five, Ten with a price of 4.99 settles
        // on Five.
        foreach (PriceTier tier in Enum.GetValues(typeof(PriceTier)))
        {
            if (USD_PRICE[tier] > price)
            {
                break;
            }

            PriceTier = tier;
        }

        // The amount stored under the subclass's OfferKey is what get_amount returns and what the
        // rewards grant.
        var consumable_info = Offer.consumable_info;
        if (!consumable_info.TryGetValue(OfferKey, out m_base_amount)
            && !Offer.has_entitlements())
        {
        }

        // The offer id is read only when an offer exists, and it is sent with every purchase
        // request.
        DictHelper.try_get_object<string>(product_data, KEY_OFFER_ID, out m_offer_id);
    }

    private void patch()
    {
        // Both counter keys are copied before any code reads them.
        Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_PURCHASES);
        Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_PURCHASES + ProductID);
    }

    public override void purchase(ProductSource source, int amount = 1)
    {
        if (on_purchase_start_event != null)
        {
            on_purchase_start_event();
        }

        // The source is kept so that on_purchase_successful can finalize with the source that
        // started the purchase.
        m_product_source = source;
        var metrics_data = new Dictionary<string, string>();
        add_metrics_data(metrics_data);

        Dictionary<string, object> purchase_data = new Dictionary<string, object>
        {
            {KEY_CURRENCY_CODE,  Offer.CurrencyCode},
            {KEY_PRICE,  Offer.PriceInLocalCurrency.ToString()},
            {KEY_USD_PRICE,  Offer.USDPrice},
            {KEY_OFFER_ID,  m_offer_id},
        };

        Offer.purchase(metrics_data, purchase_data);
    }

    public int get_amount(PlayerResourceType player_resource_type = PlayerResourceType.CurrencyPremium)
    {
        return m_base_amount;
    }

    protected virtual void add_metrics_data(Dictionary<string, string> metrics_data)
    {
        MonoBehaviourSingleton<GameMetrics>.Instance.build_progression_data(metrics_data);
    }

    /// <summary>
    /// Adds the purchase to the global total and uses IAP as the source when no purchase call
    /// recorded one, then finalizes.
    /// </summary>
    protected virtual void on_purchase_successful()
    {
        NumPurchasesAll++;
        if (m_product_source == ProductSource.Invalid)
            m_product_source = ProductSource.IAP;

        finalize_purchase(m_product_source);
    }

    private void on_receipt_validated_listener(IAPReceipt receipt, IAPOffer offer)
    {
        // Every set-up product listens to the same event, so receipts for other offers are ignored
        // here.
        if (offer != Offer)
        {
            return;
        }
        on_purchase_successful();
    }

    private void fetch_display_price()
    {
        // The editor shows the USD price and other builds show the store's price; with no offer or
        // no price, every cache is set to empty.
        string price = Offer == null ? string.Empty : Application.isEditor ? Offer.USDPrice : Offer.Price;
        if (string.IsNullOrEmpty(price))
        {
            m_display_price_appraisal = string.Empty;
            m_display_price_amount = string.Empty;
            m_display_price_prefix = string.Empty;
            return;
        }

        var prefix = new StringBuilder(price.Length);
        var amount = new StringBuilder(price.Length);

        // Digits, '.' and ',' form the amount. Other characters before the first of them form the
        // prefix, and any after it are dropped, so "1,99 €" gives the amount "1,99" and an empty
        // prefix.
        for (var i = 0; i < price.Length; i++)
        {
            var character = price[i];
            if (char.IsDigit(character) || character == '.' || character == ',')
            {
                amount.Append(character);
            }
            else if (amount.Length == 0)
            {
                prefix.Append(character);
            }
        }

        m_display_price_amount = amount.ToString();
        m_display_price_prefix = prefix.ToString();
    }
}
