/*
 * Keeps the client's shop catalogue. It asks the server for shop info and builds reusable product
 * objects for cards, chests, soft currency, premium-currency IAPs, IAP packs, one offer wall, one
 * shop video offer and one welcome-back video offer, then gives each a sort weight that places
 * packs and the offer wall between sections. setup subscribes listeners and sets the card reset
 * time. load sends the first ShopInfo request once the card, chest and profile managers are set
 * up, and on_shop_info_result applies the data, marks IsSetup, raises on_loaded_event and starts a
 * coroutine that refreshes once IsExpectingShopUpdate turns true outside battle. Each shop result
 * also sends valid unconsumed IAP receipts to the server. Returned rewards are held as pending
 * until consume_pending_iap_rewards grants them, and an error status schedules a 30 second retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProductManager : MonoBehaviourSingleton<ProductManager>, IServerDataManager
{
    /// <summary>
    /// Top-level key of the ShopInfo response. validate_response checks for it, and apply_data does
    /// nothing when it is missing.
    /// </summary>
    public const string KEY_SHOP_INFO = "shop_info";
    
    /// <summary>
    /// Keys read from the shop_info dictionary or written into requests; each string has to match
    /// what the server sends or expects.
    /// </summary>
    const string KEY_CARDS = "cards";
    const string KEY_CARDS_FLIPPED = "cards_flipped";
    const string KEY_CHESTS = "chests";
    const string KEY_COOLDOWN = "cooldown";
    const string KEY_CURRENCY_SOFT = "gold";
    const string KEY_EVENT_INFO = "event_info";
    const string KEY_FORCE_SUNDAY = "force_sunday";
    const string KEY_FORMULA_VALUES = "formula_values";
    const string KEY_GUIDS = "guids";
    const string KEY_IAP = "iap";
    const string KEY_OFFERS = "offers";
    const string KEY_OFFER_ID = "offer_id";
    const string KEY_OFFER_WALL = "offer_wall";
    const string KEY_OFFER_TYPE = "offer_type";
    const string KEY_PRESET = "preset";
    const string KEY_RANDOM = "random";
    const string KEY_STATUS = "status";
    const string KEY_UPDATE_CARD_PREFERENCE = "update_card_preference";
    const string KEY_VIDEO_OFFER = "video_offer";
    const string KEY_WEIGHTS = "weights";
    const string KEY_WELCOME_BACK_VIDEO_OFFER = "welcome_back_video_offer";
    
    /// <summary>
    /// The retry wait and m_consume_retry_time both come from this value, so
    /// SecondsUntilConsumeRetry matches the real wait.
    /// </summary>
    const float CONSUME_RETRY_DELAY = 30f;
    /// <summary>
    /// One static WaitForSeconds instance is reused by every retry coroutine instead of allocating
    /// a new one each time.
    /// </summary>
    static readonly YieldInstruction WAIT_FOR_CONSUME_RETRY = new WaitForSeconds(CONSUME_RETRY_DELAY);

    /// <summary>
    /// Sections are spaced by hundreds and products add their list index to the section base, so
    /// the third card product gets 200 + 2 = 202. Packs use base + 50 and the offer wall uses base
    /// + 60, so a pack placed BelowCards gets 250, after the cards and before the chests at 300.
    /// Sections stay in order only while each holds fewer than 50 products.
    /// </summary>
    const int SORT_WEIGHT_BOTTOM = 600;
    const int SORT_WEIGHT_VIDEO = 210;
    const int SORT_WEIGHT_CARDS = 200;
    const int SORT_WEIGHT_CHESTS = 300;
    const int SORT_WEIGHT_CURRENCY_PREMIUM = 400;
    const int SORT_WEIGHT_CURRENCY_SOFT = 500;
    const int SORT_WEIGHT_PACK_OFFSET = 50;
    const int SORT_WEIGHT_OFFER_WALL_OFFSET = 60;
    const int SORT_WEIGHT_TOP = 100;

    /// <summary>
    /// Widget ids are matched to currency products by their index in the server data; an index past
    /// the end of the array gives a null widget.
    /// </summary>
    [SerializeField] ResourceID[] m_widget_ids_currency_premium = null;
    [SerializeField] ResourceID[] m_widget_ids_currency_soft = null;

    /// <summary>
    /// Lets refresh_products keep at most one ShopInfo request in flight; on_shop_info_result
    /// clears it before anything else.
    /// </summary>
    bool m_is_refreshing_products;

    // video
    ProductVideoOfferBase m_welcome_back_video_offer;

    /// <summary>
    /// Unscaled time at which the retry coroutine calls consume_valid_iaps again; read by
    /// SecondsUntilConsumeRetry.
    /// </summary>
    float m_consume_retry_time;
    /// <summary>
    /// Non-null while a consume retry is waiting; the result handlers check it so they never start
    /// a second retry.
    /// </summary>
    Coroutine m_coroutine_consume_iaps;
    /// <summary>
    /// Handle of the coroutine that waits for the shop data to go stale; each successful shop
    /// result stops and replaces it.
    /// </summary>
    Coroutine m_coroutine_refresh_products;
    /// <summary>
    /// True while a ShopConsumeIAP request is in flight, so consume_valid_iaps cannot send the same
    /// receipts twice.
    /// </summary>
    bool m_pending_iap_consumption;
    /// <summary>
    /// Product lists are kept between refreshes; setup_products reuses their objects in place
    /// instead of rebuilding them.
    /// </summary>
    List<ProductCard> m_products_card = new List<ProductCard>();
    List<ProductChest> m_products_chest = new List<ProductChest>();
    List<ProductStandardCurrencySoft> m_products_currency_soft = new List<ProductStandardCurrencySoft>();
    List<ProductIAPCurrencyPremium> m_products_iap_currency_premium = new List<ProductIAPCurrencyPremium>();
    List<ProductIAPPack> m_products_iap_pack = new List<ProductIAPPack>();
    // offer wall
    List<ProductOfferWall> m_products_offer_wall = new List<ProductOfferWall>();
    List<ProductVideoOfferBase> m_products_video_offer = new List<ProductVideoOfferBase>();
    /// <summary>
    /// Rewards returned by the server, keyed by receipt id, waiting to be granted by
    /// consume_pending_iap_rewards.
    /// </summary>
    Dictionary<string, IAPReward> m_pending_iap_rewards = new Dictionary<string, IAPReward>(2);
    /// <summary>
    /// Earliest future expiry among available packs. DateTime.MaxValue means no pending expiry, so
    /// IsExpectingShopUpdate never fires on it.
    /// </summary>
    DateTime m_next_pack_expire_time = DateTime.MaxValue;
    /// <summary>
    /// Built in Awake because its predicate refers to this instance.
    /// </summary>
    WaitUntil m_wait_until_is_expecting_shop_update;
    /// <summary>
    /// Raised with false when a ShopInfo response fails validation, and with true only for the
    /// first successful load.
    /// </summary>
    public event Action<IServerDataManager, bool> on_loaded_event;
    /// <summary>
    /// Raised after each successful shop info result and after offer timers are activated.
    /// </summary>
    public static event Action on_products_updated_event = null;
    public static event Action<IAPReceipt> on_receipt_consume_succeeded_event = null;
    public static event Action<IAPReceipt> on_receipt_consume_failed_event = null;

    /// <summary>
    /// Inverse of the server's cards_flipped flag; set to false once ShopSetCardsFlipped succeeds.
    /// </summary>
    public bool HasNewCardsToView { get; private set; }
    public bool IsSetup { get; private set; }
    /// <summary>
    /// Set to Main.Midnight in setup and after every successful shop result; compared against
    /// Main.CurrentTime.
    /// </summary>
    public double NextCardsResetTime { get; private set; }
    /// <summary>
    /// Holds the event_info block; when a response lacks it, the previous value is kept.
    /// </summary>
    public Dictionary<string, object> PackMetricsData { get; private set; }
    public Dictionary<string, Dictionary<string, object>> DebugCardFormulaValues { get; private set; }
    public Dictionary<string, Dictionary<string, object>> DebugCardWeights { get; private set; }
    public DateTime DebugPackPresetCooldownEnd { get; private set; }
    public DateTime DebugPackRandomCooldownEnd { get; private set; }
    /// <summary>
    /// Goes negative once the cooldown has passed, and very negative when the end was set to
    /// DateTime.MinValue because the server gave no time.
    /// </summary>
    public double DebugPackPresetCooldownSecondsRemaining { get { return (DebugPackPresetCooldownEnd - Main.Date).TotalSeconds; } }
    public double DebugPackRandomCooldownSecondsRemaining { get { return (DebugPackRandomCooldownEnd - Main.Date).TotalSeconds; } }
    /// <summary>
    /// Returns 0 when no retry is scheduled. A retry started at unscaled time 100 has a retry time
    /// of 130, so at 112 this returns 18.
    /// </summary>
    public float SecondsUntilConsumeRetry { get { return m_coroutine_consume_iaps == null ? 0f : m_consume_retry_time - Time.unscaledTime; } }

    // pack
    public bool HasNewPack
    {
        // True while any pack has not started its timer; activate_pack_timers sends exactly those
        // packs to the server.
        get { return m_products_iap_pack.Any(x => !x.IsTimerActive); }
    }

    /// <summary>
    /// Polled every frame by the refresh WaitUntil. It returns true on the first sign of stale
    /// data: the card reset time has passed, the earliest pack expiry has passed, the shop video
    /// offer has ended, or a non-endless offer wall is past its expired-but-visible time.
    /// </summary>
    public bool IsExpectingShopUpdate
    {
        get
        {
            // cards
            if (Main.CurrentTime > NextCardsResetTime)
            { return true; }

            if (Main.Date > m_next_pack_expire_time)
                return true;

            // video offer
            ProductVideoOfferBase product_video_offer = ProductVideo;
            if (product_video_offer != null && Main.CurrentTime > product_video_offer.OfferEndTime)
            { return true; }

            ProductOfferWall product_offer_wall = ProductOfferWall;
            // refresh once the event has expired
            if (product_offer_wall != null && !product_offer_wall.IsEndless && Main.CurrentTime > product_offer_wall.OfferWallEventTimeExpiredButVisible)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// An endless offer wall is always available; otherwise the current time must lie strictly
    /// between the event start and end times.
    /// </summary>
    public bool IsOfferWallEventAvailable
    {
        get
        {
            ProductOfferWall product_offer_wall = ProductOfferWall;

            if (product_offer_wall == null)
            { return false; }

            if (product_offer_wall.IsEndless)
            { return true; }

            return Main.CurrentTime > product_offer_wall.OfferWallEventStartTime
                && Main.CurrentTime < product_offer_wall.OfferWallEventEndTime;
        }
    }

    /// <summary>
    /// Visibility follows the product's own IsAvailable, which is separate from the event time
    /// window checked above.
    /// </summary>
    public bool IsOfferWallEventVisible
    {
        get
        {
            ProductOfferWall product_offer_wall = ProductOfferWall;
            return product_offer_wall == null ? false : product_offer_wall.IsAvailable;
        }
    }

    #region Video
    /// <summary>
    /// Needs at least one shop video from ExternalOfferManager as well as a video offer that is not
    /// complete.
    /// </summary>
    public bool IsVideoOfferAvailable
    {
        get
        {
            ProductVideoOfferBase product_video_offer = ProductVideo;
            return MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumVideosAvailableShop > 0 && product_video_offer != null && !product_video_offer.IsComplete;
        }
    }
    #endregion Video

    /// <summary>
    /// load waits on these three managers; while any is not set up, load returns without sending a
    /// request.
    /// </summary>
    public bool IsReadyToLoad
    {
        get { return Main.CardManager.IsSetup && MonoBehaviourSingleton<ChestManager>.Instance.IsSetup && Main.PlayerProfileManager.IsSetup; }
    }

    /// <summary>
    /// One day earlier than the next reset: 24 * 60 * 60 = 86400 is subtracted, in the same units
    /// as NextCardsResetTime.
    /// </summary>
    public double LastCardsResetTime
    {
        get { return NextCardsResetTime - (24 * 60 * 60); }
    }

    /// <summary>
    /// setup_offer_wall clears the list and adds at most one product, so this returns that product
    /// or null.
    /// </summary>
    public ProductOfferWall ProductOfferWall
    {
        get { return m_products_offer_wall.Count > 0 ? m_products_offer_wall.first() : null; }
    }

    /// <summary>
    /// setup_video_offers also keeps at most one entry, so this returns it or null.
    /// </summary>
    public ProductVideoOfferBase ProductVideo
    {
        get { return m_products_video_offer.Count > 0 ? m_products_video_offer.first() : null; }
    }

    /// <summary>
    /// Returns the second premium-currency product in list order, so at least two must have been
    /// set up.
    /// </summary>
    public ProductIAPCurrencyPremium ProductVideoCurrencyPremiumTarget
    {
        get { return m_products_iap_currency_premium[1]; }
    }

    /// <summary>
    /// Returns the second soft-currency product in list order, so at least two must have been set
    /// up.
    /// </summary>
    public ProductStandardCurrencySoft ProductVideoCurrencySoftTarget
    {
        get { return m_products_currency_soft[1]; }
    }

    /// <summary>
    /// Clamped so the result never goes below zero once the reset time has passed.
    /// </summary>
    public double SecondsUntilCardsReset
    {
        get { return Math.Max(0, NextCardsResetTime - Main.CurrentTime); }
    }

    public bool HasPurchasedProductIAP
    {
        get
        {
            return false;
        }
        private set { }
    }

    #region Debug
    /// <summary>
    /// The Conditional attributes remove calls to this method unless the development or staging
    /// symbol is defined. It asks the server to clear the preset offer cooldown, then fetches the
    /// cooldowns again to update DebugPackPresetCooldownEnd and DebugPackRandomCooldownEnd.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    public void debug_clear_pack_preset_cooldown()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data[KEY_OFFER_TYPE] = KEY_PRESET;
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopClearShopOfferCooldown, data, x =>
        {
            // refresh cooldowns
            debug_refresh_pack_cooldowns();
        });
    }

    /// <summary>
    /// Same as the preset version, but clears the random offer cooldown.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    public void debug_clear_pack_random_cooldown()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data[KEY_OFFER_TYPE] = KEY_RANDOM;
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopClearShopOfferCooldown, data, x =>
        {
            // refresh cooldowns
            debug_refresh_pack_cooldowns();
        });
    }

    /// <summary>
    /// Asks for card formula values and weights; debug_on_card_weight_result fills the debug
    /// dictionaries and calls callback.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    public void debug_fetch_card_weights(Action callback = null)
    {
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopCardWeights, x =>
        {
            debug_on_card_weight_result(x, callback);
        });
    }

    /// <summary>
    /// Forces a server-side shop refresh, optionally as if it were Sunday, then asks for shop info
    /// again; refresh_products does nothing until the first load has finished.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    public void debug_refresh_products(bool force_sunday = false)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data[KEY_FORCE_SUNDAY] = force_sunday;
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopForceRefresh, data, x =>
        {
            refresh_products();
        });
    }

    /// <summary>
    /// Forces the server to reroll random pack offers, then refreshes the local products.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    public void debug_force_random_pack_refresh()
    {
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopForceRandomOfferRefresh, x =>
        {
            refresh_products();
        });
    }

    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    public void debug_reset_purchase_history()
    {
    }

    /// <summary>
    /// Uses the same force-refresh action as debug_refresh_products, but sends
    /// update_card_preference as the string "true", then refreshes products.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    public void debug_update_card_weights(Action callback = null)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data[KEY_UPDATE_CARD_PREFERENCE] = "true";
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopForceRefresh, data, x =>
        {
            refresh_products();
        });
    }
    #endregion Debug

    /// <summary>
    /// Entry point for the first load. It does nothing once set up or while dependencies are not
    /// ready, so the caller must call it again later. It does not set m_is_refreshing_products, so
    /// refresh_products stays blocked by IsSetup until the result arrives.
    /// </summary>
    public void load()
    {
        if (IsSetup || !IsReadyToLoad)
        { return; }

        RESTfulServerCallManager.send(RESTfulActionType.ShopInfo, on_shop_info_result);
    }

    /// <summary>
    /// Subscribes listeners and seeds the card reset time. IsSetup stays false here; only the first
    /// successful shop result sets it.
    /// </summary>
    public void setup()
    {
        if (IsSetup)
        { return; }

        NextCardsResetTime = Main.Midnight;

        add_listeners();
    }

    /// <summary>
    /// Unsubscribes, clears IsSetup so load can run again, stops both coroutines and shuts down
    /// every product. The lists themselves are kept, so a later apply_data reuses the same objects.
    /// </summary>
    public void shutdown()
    {
        remove_listeners();

        IsSetup = false;
        // Cleared so SecondsUntilConsumeRetry reads 0 and a later error can schedule a new retry
        // after the coroutines are stopped.
        m_coroutine_consume_iaps = null;
        StopAllCoroutines();

        for (int i = 0; i < m_products_card.Count; ++i)
        { m_products_card[i].shutdown(); }

        for (int i = 0; i < m_products_chest.Count; ++i)
        { m_products_chest[i].shutdown(); }

        for (int i = 0; i < m_products_currency_soft.Count; ++i)
        { m_products_currency_soft[i].shutdown(); }

        for (int i = 0; i < m_products_iap_currency_premium.Count; ++i)
        { m_products_iap_currency_premium[i].shutdown(); }

        for (int i = 0; i < m_products_offer_wall.Count; ++i)
        { m_products_offer_wall[i].shutdown(); }

        for (int i = 0; i < m_products_video_offer.Count; ++i)
        { m_products_video_offer[i].shutdown(); }

        for (int i = 0; i < m_products_iap_pack.Count; ++i)
        { m_products_iap_pack[i].shutdown(); }
    }

    /// <summary>
    /// Sends the offer id of every pack whose timer is not yet active, one dictionary per pack.
    /// Nothing is sent when the list is empty or every timer is already running.
    /// on_activate_offers_timer_result applies the returned expiry times.
    /// </summary>
    public void activate_pack_timers()
    {
        int count = m_products_iap_pack.Count;

        if (count == 0)
        { return; }

        List<object> real_pack_objects = new List<object>();

        for (int i = 0; i < count; ++i)
        {
            ProductIAPPack pack = m_products_iap_pack[i];

            if (!pack.IsTimerActive)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data[KEY_OFFER_ID] = pack.OfferID;
                real_pack_objects.Add(data);
            }
        }

        if (real_pack_objects.Count == 0)
        { return; }

        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        // The list of offer dictionaries is serialized to a JSON string and sent as one value, not
        // as a nested list.
        dictionary[KEY_OFFERS] = real_pack_objects.to_json();
        RESTfulServerCallManager.send(RESTfulActionType.ShopActivateOffersTimer, dictionary, on_activate_offers_timer_result);
    }

    #region IAPs
    /// <summary>
    /// Grants a reward only once: the entry is removed before consume runs, so a second call with
    /// the same receipt id finds nothing and returns.
    /// </summary>
    public void consume_pending_iap_rewards(string receipt_id)
    {
        if (m_pending_iap_rewards.Count == 0 || string.IsNullOrEmpty(receipt_id))
        { return; }

        IAPReward reward;

        if (!m_pending_iap_rewards.TryGetValue(receipt_id, out reward))
        { return; }

        // remove the pending reward
        m_pending_iap_rewards.Remove(receipt_id);

        // grant it
        reward.consume();
    }

    /// <summary>
    /// Sends all valid unconsumed receipt ids from IAPManager in a single ShopConsumeIAP request.
    /// It returns at once while a request is in flight. A scheduled retry is cancelled because this
    /// call replaces it.
    /// </summary>
    void consume_valid_iaps()
    {
        if (m_pending_iap_consumption)
        { return; }

        if (m_coroutine_consume_iaps != null)
        {
            StopCoroutine(m_coroutine_consume_iaps);
            m_coroutine_consume_iaps = null;
        }

        List<string> receipt_ids = IAPManager.Instance.all_valid_unconsumed_receipt_ids;

        if (receipt_ids == null || receipt_ids.Count == 0)
        { return; }

        Dictionary<string, object> data = new Dictionary<string, object>();
        data[KEY_GUIDS] = receipt_ids;

        // Set just before sending; on_consume_iap_result clears it whatever the response is.
        m_pending_iap_consumption = true;
        RESTfulServerCallManager.send(RESTfulActionType.ShopConsumeIAP, data, on_consume_iap_result);
    }
    #endregion IAPs

    /// <summary>
    /// Pushes a language change into every product in every category list.
    /// </summary>
    public void localize_strings()
    {
        for (int i = 0; i < m_products_card.Count; ++i)
        { m_products_card[i].localize_strings(); }

        for (int i = 0; i < m_products_chest.Count; ++i)
        { m_products_chest[i].localize_strings(); }

        for (int i = 0; i < m_products_currency_soft.Count; ++i)
        { m_products_currency_soft[i].localize_strings(); }

        for (int i = 0; i < m_products_iap_currency_premium.Count; ++i)
        { m_products_iap_currency_premium[i].localize_strings(); }

        for (int i = 0; i < m_products_offer_wall.Count; ++i)
        { m_products_offer_wall[i].localize_strings(); }

        for (int i = 0; i < m_products_video_offer.Count; ++i)
        { m_products_video_offer[i].localize_strings(); }

        for (int i = 0; i < m_products_iap_pack.Count; ++i)
        { m_products_iap_pack[i].localize_strings(); }
    }

    /// <summary>
    /// Refreshes each card product and returns only the available ones in a new list, so callers
    /// can change the result without touching the stored list. The other get_available_products_
    /// methods follow the same pattern.
    /// </summary>
    public List<ProductCard> get_available_products_card()
    {
        int count = m_products_card.Count;
        List<ProductCard> products = new List<ProductCard>(count);

        for (int i = 0; i < count; ++i)
        {
            m_products_card[i].refresh();

            if (m_products_card[i].IsAvailable)
            { products.Add(m_products_card[i]); }
        }

        return products;
    }

    public List<ProductChest> get_available_products_chest()
    {
        int count = m_products_chest.Count;
        List<ProductChest> products = new List<ProductChest>(count);

        for (int i = 0; i < count; ++i)
        {
            m_products_chest[i].refresh();

            if (m_products_chest[i].IsAvailable)
            { products.Add(m_products_chest[i]); }
        }

        return products;
    }

    public List<ProductIAPCurrencyPremium> get_available_products_iap_currency_premium()
    {
        int count = m_products_iap_currency_premium.Count;
        List<ProductIAPCurrencyPremium> products = new List<ProductIAPCurrencyPremium>(count);

        for (int i = 0; i < count; ++i)
        {
            m_products_iap_currency_premium[i].refresh();

            if (m_products_iap_currency_premium[i].IsAvailable)
            {
                products.Add(m_products_iap_currency_premium[i]);
            }
        }

        return products;
    }

    public List<ProductIAPPack> get_available_products_iap_pack()
    {
        int count = m_products_iap_pack.Count;
        List<ProductIAPPack> products = new List<ProductIAPPack>(count);

        for (int i = 0; i < count; ++i)
        {
            m_products_iap_pack[i].refresh();

            if (m_products_iap_pack[i].IsAvailable)
            {
                products.Add(m_products_iap_pack[i]);
            }
        }

        return products;
    }

    public List<ProductStandardCurrencySoft> get_available_products_currency_soft()
    {
        int count = m_products_currency_soft.Count;
        List<ProductStandardCurrencySoft> products = new List<ProductStandardCurrencySoft>(count);

        for (int i = 0; i < count; ++i)
        {
            m_products_currency_soft[i].refresh();

            if (m_products_currency_soft[i].IsAvailable)
            { products.Add(m_products_currency_soft[i]); }
        }

        return products;
    }

    /// <summary>
    /// Linear search by ProductID. T must be one of the exact element types that get_products maps;
    /// any other type gets no list back.
    /// </summary>
    public T get_product<T>(string product_id) where T : ProductBase
    {
        List<T> products = get_products<T>();

        for (int i = 0, count = products.Count; i < count; ++i)
        {
            T product = products[i];

            if (product.ProductID == product_id)
            { return product; }
        }

        return null;
    }

    public List<ProductOfferWall> get_available_products_offer_wall()
    {
        int count = m_products_offer_wall.Count;
        List<ProductOfferWall> products = new List<ProductOfferWall>(count);

        for (int i = 0; i < count; ++i)
        {
            m_products_offer_wall[i].refresh();

            if (m_products_offer_wall[i].IsAvailable)
            { products.Add(m_products_offer_wall[i]); }
        }

        return products;
    }

    /// <summary>
    /// Returns the welcome-back offer only when ExternalOfferManager reports a welcome-back video
    /// and the offer exists and is not complete; otherwise returns null. Unlike the shop list, the
    /// offer is not refreshed here.
    /// </summary>
    public ProductVideoOfferBase get_available_product_welcome_back_video_offer()
    {
        ProductVideoOfferBase product = null;
        if (MonoBehaviourSingleton<ExternalOfferManager>.Instance.NumVideosAvailableWelcomeBack > 0 &&
           m_welcome_back_video_offer != null &&
           !m_welcome_back_video_offer.IsComplete)
        {
            product = m_welcome_back_video_offer;
        }
        return product;
    }

    /// <summary>
    /// Only one should be active at a time...
    /// </summary>
    public List<ProductVideoOfferBase> get_available_products_video_offers()
    {
        // The video offer list holds at most one entry, so the result is empty or has one item.
        int count = m_products_video_offer.Count;
        List<ProductVideoOfferBase> products = new List<ProductVideoOfferBase>(count);

        for (int i = 0; i < count; ++i)
        {
            m_products_video_offer[i].refresh();

            if (m_products_video_offer[i].IsAvailable)
            { products.Add(m_products_video_offer[i]); }
        }

        return products;
    }
    
    /// <summary>
    /// Looks up a pending reward without removing it; consume_pending_iap_rewards removes and
    /// grants it.
    /// </summary>
    public IAPReward get_pending_iap_rewards(string receipt_id)
    {
        IAPReward reward;

        if (m_pending_iap_rewards.TryGetValue(receipt_id, out reward))
        { return reward; }

        return null;
    }
    
    /// <summary>
    /// Price per premium-currency unit, computed from the first premium-currency product by
    /// calculate_price_per_product_iap.
    /// </summary>
    public double calculate_price_per_currency_premium()
    {
        // Assume the X premium currency option is charged at a certain money value.
        ProductIAPCurrencyPremium product = m_products_iap_currency_premium.first();
        return calculate_price_per_product_iap(product);
    }

    /// <summary>
    /// True if the player has enough for the price of any product in the category; T has the same
    /// exact-type rule as get_product.
    /// </summary>
    public bool can_afford_any<T>() where T : ProductStandard
    {
        List<T> products = get_products<T>();

        for (int i = 0, count = products.Count; i < count; ++i)
        {
            if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(products[i].Price))
            { return true; }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds every category from the shop_info block. The order matters: all products are set up
    /// before the packs and the offer wall are sorted, because the sorts read every pack's position
    /// and expiry. Localization runs after setup so new objects also get text. cards_flipped is
    /// read through the indexer without a check, so shop_info must contain it.
    /// </summary>
    public void apply_data(Dictionary<string, object> data)
    {
        Dictionary<string, object> shop_info_data;

        if (!DictHelper.try_get_object(data, KEY_SHOP_INFO, out shop_info_data))
        { return; }

        // event_info is optional; PackMetricsData keeps its old value when it is missing.
        Dictionary<string, object> event_info;
        if (DictHelper.try_get_object(shop_info_data, KEY_EVENT_INFO, out event_info, false))
        {
            PackMetricsData = event_info;
        }

        // A category whose key is missing from shop_info keeps its current list unchanged.
        setup_products(m_products_card, KEY_CARDS, shop_info_data, SORT_WEIGHT_CARDS);
        setup_products(m_products_chest, KEY_CHESTS, shop_info_data, SORT_WEIGHT_CHESTS);
        setup_products(m_products_currency_soft, KEY_CURRENCY_SOFT, shop_info_data, SORT_WEIGHT_CURRENCY_SOFT, m_widget_ids_currency_soft);
        setup_products(m_products_iap_currency_premium, KEY_IAP, shop_info_data, SORT_WEIGHT_CURRENCY_PREMIUM, m_widget_ids_currency_premium);
        // Packs first get weights from the top base; sort_iap_packs then replaces them by shop
        // position.
        setup_products(m_products_iap_pack, KEY_OFFERS, shop_info_data, SORT_WEIGHT_TOP);
        setup_offer_wall(shop_info_data);
        setup_video_offers(shop_info_data);

        //welcome back offer
        Dictionary<string, object> welcome_back_video_offer_data;
        // The lookup leaves the data null when the key is missing, and that null is passed on, so
        // the previous welcome-back offer is always replaced.
        DictHelper.try_get_object(shop_info_data, KEY_WELCOME_BACK_VIDEO_OFFER, out welcome_back_video_offer_data, false);
        setup_welcome_back_video_offer(welcome_back_video_offer_data);

        // sort after all the products have been added
        sort_iap_packs();
        sort_offer_wall();

        localize_strings();
        // The server reports whether the cards were flipped, so new cards are present exactly when
        // that flag is false.
        HasNewCardsToView = !Convert.ToBoolean(shop_info_data[KEY_CARDS_FLIPPED]);
    }

    /// <summary>
    /// Runs only after the first load and never while a ShopInfo request is in flight. Listeners,
    /// debug calls and the refresh coroutine all come through here.
    /// </summary>
    public void refresh_products()
    {
        if (!IsSetup || m_is_refreshing_products)
        { return; }

        m_is_refreshing_products = true;
        RESTfulServerCallManager.send(RESTfulActionType.ShopInfo, on_shop_info_result);
    }

    public void set_player_viewed_new_cards()
    {
        RESTfulServerCallManager.send(RESTfulActionType.ShopSetCardsFlipped, on_player_viewed_new_cards_result);
    }

    /// <summary>
    /// Maps the exact type T to its backing list; the as-cast succeeds because T equals the element
    /// type. Any other type, such as ProductIAP, returns null.
    /// </summary>
    List<T> get_products<T>() where T : ProductBase
    {
        if (typeof(T) == typeof(ProductStandardCurrencySoft))
        { return m_products_currency_soft as List<T>; }

        if (typeof(T) == typeof(ProductIAPCurrencyPremium))
        { return m_products_iap_currency_premium as List<T>; }

        if (typeof(T) == typeof(ProductIAPPack))
        { return m_products_iap_pack as List<T>; }

        if (typeof(T) == typeof(ProductCard))
        { return m_products_card as List<T>; }

        if (typeof(T) == typeof(ProductChest))
        { return m_products_chest as List<T>; }

        if (typeof(T) == typeof(ProductOfferWall))
        { return m_products_offer_wall as List<T>; }

        if (typeof(T) == typeof(ProductVideoOfferBase))
        { return m_products_video_offer as List<T>; }

        return null;
    }

    /// <summary>
    /// Resume and receipt validation try to consume receipts; an arena change or a shop
    /// notification reloads the shop.
    /// </summary>
    void add_listeners()
    {
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
        Main.PlayerProfileManager.on_arena_level_changed_event += on_arena_level_changed_listener;
        RESTfulNotificationManager.on_get_restful_notifications_event += on_get_restful_notifications_listener;
        IAPReceiptManager.on_receipt_validated_event += on_receipt_validated_listener;
    }

    /// <summary>
    /// Must mirror add_listeners exactly so shutdown leaves no handler subscribed.
    /// </summary>
    void remove_listeners()
    {
        SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
        Main.PlayerProfileManager.on_arena_level_changed_event -= on_arena_level_changed_listener;
        RESTfulNotificationManager.on_get_restful_notifications_event -= on_get_restful_notifications_listener;
        IAPReceiptManager.on_receipt_validated_event -= on_receipt_validated_listener;
    }

    /// <summary>
    /// Fetches the preset and random pack cooldown end times into the debug properties.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    void debug_refresh_pack_cooldowns()
    {
        RESTfulServerCallManager.send(RESTfulActionType.DebugShopGetShopOfferCooldown, x =>
        {
            debug_on_get_shop_offer_cooldown_result(x);
        });
    }

    /// <summary>
    /// Returns 0 when the product or its display price is missing, when it grants no premium
    /// currency, or when the price amount cannot be parsed. Otherwise it divides the price by the
    /// premium amount: 4.99 for 500 units gives 0.00998.
    /// </summary>
    double calculate_price_per_product_iap(ProductIAP product)
    {
        if (product == null || string.IsNullOrEmpty(product.DisplayPrice))
        { return 0; }

        double amount = product.get_amount(PlayerResourceType.CurrencyPremium);

        if (amount == 0)
        { return 0; } // don't want divide by 0

        // In the editor the store price is not used; the tier-one USD table price is divided by
        // the amount instead.
        if (Application.isEditor)
        { return ProductIAP.USD_PRICE[PriceTier.One] / amount; }

        double price = 0;

        if (!double.TryParse(product.DisplayPriceAmount, out price))
        { return 0; }

        return price / amount;
    }

    /// <summary>
    /// Finds the receipt with this id among IAPReceiptManager's valid unconsumed receipts; returns
    /// null for an empty id or no match.
    /// </summary>
    public IAPReceipt get_receipt_from_id(string receipt_id)
    {
        if (string.IsNullOrEmpty(receipt_id))
        { return null; }

        IAPReceipt receipt = Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts.FirstOrDefault(x => x.receipt_id == receipt_id);

        return receipt;
    }

    /// <summary>
    /// Resolves the receipt's sku to an offer, then searches the packs first and the
    /// premium-currency products second for a product with that same offer.
    /// </summary>
    public ProductIAP get_product_from_receipt(IAPReceipt receipt)
    {
        if (receipt == null)
        { return null; }

        IAPOffer offer = IAPHelper.get_offer_by_id(receipt.sku);

        if (offer == null)
        { return null; }

        ProductIAP product = m_products_iap_pack.Find(x => x.Offer == offer);

        if (product != null)
        { return product; }

        return m_products_iap_currency_premium.Find(x => x.Offer == offer);
    }

    /// <summary>
    /// Applies each server entry to the product at list_index, or to a new one when the list is
    /// shorter. Available products keep their slot and get weight start + data index; unavailable
    /// ones are removed. Trace: list [A,B,C] and data [d0,d1,d2] where d1 is unavailable gives
    /// A=d0, then B is removed, then C=d2, so the result is [A,C] with weights start+0 and start+2.
    /// </summary>
    void setup_products<T>(List<T> product_list, string key, Dictionary<string, object> shop_info_data, int start_sort_weight, ResourceID[] widget_ids = null) where T : ProductBase, new()
    {
        List<object> datas;
        if (!DictHelper.try_get_object(shop_info_data, key, out datas, false))
        { return; }

        // Clears the list when the server sends fewer entries, so no object left over from the
        // last refresh stays past the end of the new data.
        if (datas.Count < product_list.Count)
        { product_list.Clear(); }

        int list_index = 0;

        for (int i = 0; i < datas.Count; ++i)
        {
            Dictionary<string, object> item_data = datas[i] as Dictionary<string, object>;
            // Widget ids follow the data index i, not the list position, so removed products do
            // not shift later widgets.
            ResourceID widget_id = (widget_ids != null && widget_ids.is_index_valid(i)) ? widget_ids[i] : null;

            T product;

            if (product_list.is_index_valid(list_index))
            {
                product = product_list[list_index];
            }
            else
            {
                product = new T();
                product_list.Add(product);
            }

            // setup gets the data index, which can differ from the product's position in the list
            // after removals.
            product.setup(i, item_data, widget_id);

            if (product.IsAvailable)
            { product.SortWeight = start_sort_weight + i; ++list_index; }
            else
            {
                if (product is ProductChest)
                { Debug.Break(); }
                // list_index is not advanced, so the next data entry reuses the object that moves
                // into this slot.
                product_list.Remove(product);
            }
        }
    }

    /// <summary>
    /// Each shop position keeps a counter that starts at its section base + 50 and goes up by one
    /// per pack, so packs sharing a position keep their list order: two BelowCards packs get 250
    /// and 251. Random packs are moved to Bottom (650 and up) when any non-random pack exists. The
    /// pass also finds the earliest future expiry among available packs.
    /// </summary>
    private void sort_iap_packs()
    {
        // Reset first so an expiry from the last data set cannot trigger a refresh after it is
        // gone.
        m_next_pack_expire_time = DateTime.MaxValue;

        bool has_non_random_pack = m_products_iap_pack.Any(x => !x.IsRandom);

        Dictionary<PackShopPosition, int> orders = new Dictionary<PackShopPosition, int>(new EnumEqualityComparer<PackShopPosition>());
        orders.Add(PackShopPosition.Top          , SORT_WEIGHT_TOP              + SORT_WEIGHT_PACK_OFFSET);
        orders.Add(PackShopPosition.BelowCards   , SORT_WEIGHT_CARDS            + SORT_WEIGHT_PACK_OFFSET);
        orders.Add(PackShopPosition.BelowChests  , SORT_WEIGHT_CHESTS           + SORT_WEIGHT_PACK_OFFSET);
        orders.Add(PackShopPosition.BelowCurrencyPremium, SORT_WEIGHT_CURRENCY_PREMIUM + SORT_WEIGHT_PACK_OFFSET);
        orders.Add(PackShopPosition.BelowCurrencySoft, SORT_WEIGHT_CURRENCY_SOFT + SORT_WEIGHT_PACK_OFFSET);
        orders.Add(PackShopPosition.Bottom       , SORT_WEIGHT_BOTTOM           + SORT_WEIGHT_PACK_OFFSET);

        for (int i = 0; i < m_products_iap_pack.Count; ++i)
        {
            ProductIAPPack pack = m_products_iap_pack[i];
            if (has_non_random_pack && pack.IsRandom)
            {
                pack.ShopPosition = PackShopPosition.Bottom;
            }
            
            // Post-increment: the pack takes the counter's current value, and the next pack at the
            // same position gets one more.
            pack.SortWeight = orders[pack.ShopPosition]++;

            if (pack.IsAvailable)
            {
                if (pack.ExpiresAt != null)
                {
                    if (pack.ExpiresAt < m_next_pack_expire_time)
                    {
                        // Expiry times already in the past are skipped; otherwise
                        // IsExpectingShopUpdate would be true at once and trigger another refresh
                        // straight away.
                        if (pack.ExpiresAt.Value > Main.Date)
                            m_next_pack_expire_time = pack.ExpiresAt.Value;
                    }
                }
            }
        }

        // Reorders the pack list by the weights just assigned.
        m_products_iap_pack.sort(SortType.Weight);
    }

    /// <summary>
    /// Always clears the list and calls create, even when offer_wall is missing, so the list ends
    /// with the created product or none.
    /// </summary>
    private void setup_offer_wall(Dictionary<string, object> shop_info_data)
    {
        Dictionary<string, object> event_data;
        DictHelper.try_get_object(shop_info_data, KEY_OFFER_WALL, out event_data, false);

        //single offer wall
        m_products_offer_wall.Clear();
        ProductOfferWall product = ProductOfferWall.create(0, event_data);
        if (product != null)
        {
            m_products_offer_wall.Add(product);
        }
    }
    
    /// <summary>
    /// Like setup_offer_wall, but the single video offer gets a fixed weight of 210, between the
    /// card products and a BelowCards pack at 250.
    /// </summary>
    private void setup_video_offers(Dictionary<string, object> shop_info_data)
    {
        
        Dictionary<string, object> video_offer_data;
        DictHelper.try_get_object(shop_info_data, KEY_VIDEO_OFFER, out video_offer_data, false);

        //single video        
        m_products_video_offer.Clear();
        ProductVideoOfferBase product = ProductVideoOfferBase.create(0, video_offer_data);
        if (product != null)
        {
            product.SortWeight = SORT_WEIGHT_VIDEO;
            m_products_video_offer.Add(product);
        }
    }

    /// <summary>
    /// Replaces the welcome-back offer with whatever create returns for the given data.
    /// </summary>
    public void setup_welcome_back_video_offer(Dictionary<string, object> video_offer_data)
    {
        m_welcome_back_video_offer = ProductVideoOfferBase.create(0, video_offer_data);
    }

    /// <summary>
    /// Same counter scheme as sort_iap_packs but with offset 60, so an offer wall BelowChests gets
    /// 360, after a pack there at 350.
    /// </summary>
    void sort_offer_wall()
    {
        Dictionary<OfferWallShopPosition, int> orders = new Dictionary<OfferWallShopPosition, int>(new EnumEqualityComparer<OfferWallShopPosition>());
        orders.Add(OfferWallShopPosition.Top, SORT_WEIGHT_TOP + SORT_WEIGHT_OFFER_WALL_OFFSET);
        orders.Add(OfferWallShopPosition.BelowCards, SORT_WEIGHT_CARDS + SORT_WEIGHT_OFFER_WALL_OFFSET);
        orders.Add(OfferWallShopPosition.BelowChests, SORT_WEIGHT_CHESTS + SORT_WEIGHT_OFFER_WALL_OFFSET);
        orders.Add(OfferWallShopPosition.BelowCurrencyPremium, SORT_WEIGHT_CURRENCY_PREMIUM + SORT_WEIGHT_OFFER_WALL_OFFSET);
        orders.Add(OfferWallShopPosition.BelowCurrencySoft, SORT_WEIGHT_CURRENCY_SOFT + SORT_WEIGHT_OFFER_WALL_OFFSET);
        orders.Add(OfferWallShopPosition.Bottom, SORT_WEIGHT_BOTTOM + SORT_WEIGHT_OFFER_WALL_OFFSET);

        for (int i = 0; i < m_products_offer_wall.Count; ++i)
        {
            ProductOfferWall pack = m_products_offer_wall[i];
            pack.SortWeight = orders[pack.ShopPosition]++;
        }

        m_products_offer_wall.sort(SortType.Weight);
    }

    #region Coroutines
    /// <summary>
    /// Records when the retry will fire, waits, then clears its own handle before calling
    /// consume_valid_iaps. That call stops any coroutine still held in the handle, so clearing it
    /// first keeps the running coroutine from stopping itself.
    /// </summary>
    IEnumerator consume_iap_coroutine()
    {
        m_consume_retry_time = Time.unscaledTime + CONSUME_RETRY_DELAY;
        yield return WAIT_FOR_CONSUME_RETRY;

        m_coroutine_consume_iaps = null;
        consume_valid_iaps();
    }

    /// <summary>
    /// WaitUntil checks every frame until the shop data is stale and no battle is running. If
    /// refresh_products returns early, no new wait starts until the next successful shop result.
    /// </summary>
    IEnumerator refresh_products_coroutine()
    {
        yield return m_wait_until_is_expecting_shop_update;

        m_coroutine_refresh_products = null;
        refresh_products();
    }
    #endregion Coroutines

    #region Listeners
    /// <summary>
    /// On resume, tries to consume any receipts left from purchases or failed attempts.
    /// </summary>
    void on_application_resume_listener(bool new_session)
    {
        consume_valid_iaps();
    }

    void on_arena_level_changed_listener(int old_arena, int new_arena)
    {
        // re-load for new tier content
        refresh_products();
    }

    /// <summary>
    /// Reloads only when the notification batch contains a shop notification.
    /// </summary>
    void on_get_restful_notifications_listener(RESTfulNotificationsEventData data)
    {
        if (data.has_notification(RESTfulNotificationTypes.Shop))
        { refresh_products(); }
    }

    void on_receipt_validated_listener(IAPReceipt receipt, IAPOffer offer)
    {
        // check for more consume
        consume_valid_iaps();
    }
    #endregion Listeners

    #region Responses
    /// <summary>
    /// Like on_consume_iap_result, but one status is applied to every receipt id and the reward is
    /// built locally from the matching product. A good receipt with no matching product is deleted
    /// without storing a reward; an Error status skips every id and schedules a retry.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    void DEBUG_on_consume_iap_result(List<string> receipt_ids, IAPConsumeStatus status)
    {
        m_pending_iap_consumption = false;
        bool has_error = false;

        List<string> consumed_receipt_ids = new List<string>(receipt_ids.Count);
        List<IAPReceipt> view_receipts = new List<IAPReceipt>(receipt_ids.Count);
        List<IAPReceipt> failed_receipts = new List<IAPReceipt>(receipt_ids.Count);

        foreach (string receipt_id in receipt_ids)
        {
            if (status == IAPConsumeStatus.Error)
            {
                has_error = true;
                continue;
            }

            if (status == IAPConsumeStatus.Bad)
            {
                failed_receipts.Add(get_receipt_from_id(receipt_id));
            }
            else if (status == IAPConsumeStatus.AlreadyConsumed)
            {
                // assume the prior consume step successfully granted the rewards
                // the game may have crashed earlier and a reward was granted without completing, just remove the dirty data
                failed_receipts.Add(get_receipt_from_id(receipt_id));
            }
            else
            {
                // good
                IAPReceipt receipt = get_receipt_from_id(receipt_id);

                ProductIAP product = get_product_from_receipt(receipt);

                if (product == null)
                {
                    // hmm looks like we have deleted this product and now all the unconsumed ones are stuck >.<
                    consumed_receipt_ids.Add(receipt_id);
                    continue;
                }

                view_receipts.Add(receipt);

                // store locally the reward to grant later if player forgets to consume it
                m_pending_iap_rewards[receipt_id] = product.build_iap_reward();
            }

            consumed_receipt_ids.Add(receipt_id);
        }

        // only consume, not purchase
        if (consumed_receipt_ids.Count > 0)
            IAPManager.Instance.delete_receipts(consumed_receipt_ids);

        // on receipt consumed
        for (int i = 0; i < view_receipts.Count; ++i)
        {
            if (on_receipt_consume_succeeded_event != null)
            {
                on_receipt_consume_succeeded_event.Invoke(view_receipts[i]);
            }
        }

        for (int i = 0; i < failed_receipts.Count; ++i)
        {
            if (on_receipt_consume_failed_event != null)
            {
                on_receipt_consume_failed_event.Invoke(failed_receipts[i]);
            }
        }

        // try again later
        if (has_error && m_coroutine_consume_iaps == null)
        {
            m_coroutine_consume_iaps = StartCoroutine(consume_iap_coroutine());
        }
    }

    /// <summary>
    /// Clears the in-flight flag before validating, so later calls can resend even after a bad
    /// response. For each receipt id: Error is skipped and kept for a retry; Bad and
    /// AlreadyConsumed are deleted and reported as failed; any other status stores the server's
    /// reward and is reported as succeeded. Entries with no dictionary or no status are skipped and
    /// kept.
    /// </summary>
    void on_consume_iap_result(object obj)
    {
        m_pending_iap_consumption = false;

        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_GUIDS))
        { return; }

        Dictionary<string, object> receipt_result_dictionary;

        // An empty guids result means nothing was processed, so no events fire and no retry is
        // scheduled.
        if (!DictHelper.try_get_object(response.ResponseData, KEY_GUIDS, out receipt_result_dictionary, true) || receipt_result_dictionary.Count == 0)
        { return; }

        bool has_error = false;

        List<string> consumed_receipt_ids = new List<string>(receipt_result_dictionary.Count);
        List<IAPReceipt> view_receipts = new List<IAPReceipt>(receipt_result_dictionary.Count);
        List<IAPReceipt> failed_receipts = new List<IAPReceipt>(receipt_result_dictionary.Count);

        foreach (KeyValuePair<string, object> kvp in receipt_result_dictionary)
        {
            Dictionary<string, object> reward_results = kvp.Value as Dictionary<string, object>;

            if (reward_results == null)
            { continue; }

            IAPConsumeStatus status = IAPConsumeStatus.Error;
            // An entry without a readable status is neither deleted nor counted as an error, so it
            // stays unconsumed until a later consume call.
            if (!DictHelper.try_get_enum(reward_results, KEY_STATUS, out status, true))
            { continue; }
            if (status == IAPConsumeStatus.Error)
            {
                has_error = true;
                continue;
            }

            if (status == IAPConsumeStatus.Bad)
            {
                failed_receipts.Add(get_receipt_from_id(kvp.Key));
            }
            else if (status == IAPConsumeStatus.AlreadyConsumed)
            {
                // assume the prior consume step successfully granted the rewards
                // the game may have crashed earlier and a reward was granted without completing, just remove the dirty data
                failed_receipts.Add(get_receipt_from_id(kvp.Key));
            }
            else
            {
                // good
                m_pending_iap_rewards[kvp.Key] = new IAPReward(reward_results);
                view_receipts.Add(get_receipt_from_id(kvp.Key));
            }

            consumed_receipt_ids.Add(kvp.Key);
        }

        // Deletion happens once for the whole batch, before any succeeded or failed event is
        // raised.
        if (consumed_receipt_ids.Count > 0)
            IAPManager.Instance.delete_receipts(consumed_receipt_ids);

        // on receipt consumed
        for (int i = 0; i < view_receipts.Count; ++i)
        {
            if (on_receipt_consume_succeeded_event != null)
            {
                on_receipt_consume_succeeded_event.Invoke(view_receipts[i]);
            }
        }

        for (int i = 0; i < failed_receipts.Count; ++i)
        {
            if (on_receipt_consume_failed_event != null)
            {
                on_receipt_consume_failed_event.Invoke(failed_receipts[i]);
            }
        }

        // try again later
        if (has_error && m_coroutine_consume_iaps == null)
        {
            m_coroutine_consume_iaps = StartCoroutine(consume_iap_coroutine());
        }
    }

    /// <summary>
    /// For each offer the server returns, finds the pack by offer id, sets its expiry time, and
    /// lowers the next pack expiry when this one is earlier. Entries with no dictionary, no offer
    /// id or no matching pack are skipped. Listeners are told the products changed.
    /// </summary>
    void on_activate_offers_timer_result(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_OFFERS))
        { return; }

        List<object> offer_objects;

        if (!DictHelper.try_get_object(response.ResponseData, KEY_OFFERS, out offer_objects))
        { return; }

        for (int i = 0; i < offer_objects.Count; ++i)
        {
            Dictionary<string, object> offer_dictionary = offer_objects[i] as Dictionary<string, object>;

            if (offer_dictionary == null)
            { continue; }

            string offer_id;

            if (!DictHelper.try_get_object(offer_dictionary, KEY_OFFER_ID, out offer_id))
            { continue; }

            ProductIAPPack pack = m_products_iap_pack.Find(x => x.OfferID == offer_id);

            if (pack == null)
            { continue; }

            pack.set_expire_time(offer_dictionary);
            if (pack.IsAvailable)
            {
                if (pack.ExpiresAt != null)
                {
                    if (pack.ExpiresAt < m_next_pack_expire_time)
                    {
                        m_next_pack_expire_time = (DateTime)pack.ExpiresAt;
                    }
                }
            }
        }

        if (on_products_updated_event != null)
        { on_products_updated_event.Invoke(); }
    }

    /// <summary>
    /// Empties both debug dictionaries before parsing, so no old values remain even when the
    /// response is partial. After validation passes, callback runs on every exit path; an invalid
    /// response returns without calling it.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    void debug_on_card_weight_result(GCServerRelay obj, Action callback)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;
        // should only receive ok message
        if (!RESTfulServerCallManager.validate_response(response, KEY_FORMULA_VALUES, KEY_WEIGHTS))
        { return; }

        if (DebugCardFormulaValues == null)
        { DebugCardFormulaValues = new Dictionary<string, Dictionary<string, object>>(); }
        else
        { DebugCardFormulaValues.Clear(); }

        if (DebugCardWeights == null)
        { DebugCardWeights = new Dictionary<string, Dictionary<string, object>>(); }
        else
        { DebugCardWeights.Clear(); }

        Dictionary<string, object> weight_dictionary;

        if (!DictHelper.try_get_object(response.ResponseData, KEY_WEIGHTS, out weight_dictionary, false))
        { if (callback != null) { callback(); } return; }

        Dictionary<string, object> card_formula_dictionary;

        if (!DictHelper.try_get_object(response.ResponseData, KEY_FORMULA_VALUES, out card_formula_dictionary, true))
        { if (callback != null) { callback(); } return; }

        // Formula values are nested one level further under cards; the same variable is reused for
        // the inner dictionary.
        if (!DictHelper.try_get_object(card_formula_dictionary, KEY_CARDS, out card_formula_dictionary, true))
        { if (callback != null) { callback(); } return; }

        foreach (KeyValuePair<string, object> kvp in card_formula_dictionary)
        {
            DebugCardFormulaValues[kvp.Key] = kvp.Value as Dictionary<string, object>;
        }

        foreach (KeyValuePair<string, object> kvp in weight_dictionary)
        {
            DebugCardWeights[kvp.Key] = kvp.Value as Dictionary<string, object>;
        }

        if (callback != null)
        { callback(); }
    }

    /// <summary>
    /// A missing preset or random time is stored as DateTime.MinValue.
    /// </summary>
    [System.Diagnostics.Conditional("TACTICZ_DEVELOPMENT")]
    [System.Diagnostics.Conditional("TACTICZ_STAGING")]
    void debug_on_get_shop_offer_cooldown_result(object obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(response, KEY_COOLDOWN))
        { return; }

        Dictionary<string, object> cooldown_dictionary;
        if (!DictHelper.try_get_object(response.ResponseData, KEY_COOLDOWN, out cooldown_dictionary, false))
        { return; }

        DateTime out_time;

        if (DictHelper.try_get_date_time(cooldown_dictionary, KEY_PRESET, out out_time, false))
        {
            DebugPackPresetCooldownEnd = out_time;
        }
        else
        {
            DebugPackPresetCooldownEnd = DateTime.MinValue;
        }

        if (DictHelper.try_get_date_time(cooldown_dictionary, KEY_RANDOM, out out_time, false))
        {
            DebugPackRandomCooldownEnd = out_time;
        }
        else
        {
            DebugPackRandomCooldownEnd = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Clears the refresh flag first so a failed response does not block later refreshes. On
    /// failure it reports false to on_loaded_event and leaves IsSetup unchanged. On success it
    /// applies the data, resets the card time, restarts the stale-data wait, consumes receipts,
    /// timestamps the notification, raises the update event, and on the first success only sets
    /// IsSetup and reports true.
    /// </summary>
    void on_shop_info_result(GCServerRelay obj)
    {
        m_is_refreshing_products = false;
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        // should only receive ok message
        if (!RESTfulServerCallManager.validate_response(response, KEY_SHOP_INFO))
        {
            if (on_loaded_event != null)
            { on_loaded_event.Invoke(this, false); }

            return;
        }

        apply_data(response.ResponseData);

        // Set after apply_data so the new wait compares against the next midnight.
        NextCardsResetTime = Main.Midnight;

        // Stopped first so only one stale-data wait is ever running.
        if (m_coroutine_refresh_products != null)
        { StopCoroutine(m_coroutine_refresh_products); }

        m_coroutine_refresh_products = StartCoroutine(refresh_products_coroutine());

        // apply shop iap logic after apply_data
        consume_valid_iaps();

        // if all loaded ok, timestamp the last received notifications time to stop repeatedly data collection
        MonoBehaviourSingleton<RESTfulNotificationManager>.Instance.timestamp_notification(RESTfulNotificationTypes.Shop, response);

        if (on_products_updated_event != null)
        { on_products_updated_event.Invoke(); }

        // Later refreshes end here, so on_loaded_event reports success only once per setup.
        if (IsSetup)
        { return; }

        IsSetup = true;

        if (on_loaded_event != null)
        { on_loaded_event.Invoke(this, true); }
    }

    void on_player_viewed_new_cards_result(GCServerRelay obj)
    {
        RESTfulServerCallBase response = obj as RESTfulServerCallBase;

        // should only receive ok message
        if (!RESTfulServerCallManager.validate_response(response))
        { return; }

        // Only a validated response clears the flag; on failure the new-cards indicator stays on.
        HasNewCardsToView = false;
    }
    #endregion Responses

    /// <summary>
    /// Registers the singleton instance and builds the WaitUntil once. Its predicate also waits for
    /// any battle to end, so shop refreshes never happen during a battle.
    /// </summary>
    void Awake()
    {
        Instance = this;
        m_wait_until_is_expecting_shop_update = new WaitUntil(() => IsExpectingShopUpdate && !Main.BattleManager.IsInBattle);
    }
}
